/*
 * Lists storage categories from 1, with Report sharing the value of Reports.
 */
namespace Lordalia.Storage.Domain;

public enum StorageCategory
{
    Reports = 1,
    Attachments = 2,
    Report = Reports
}
