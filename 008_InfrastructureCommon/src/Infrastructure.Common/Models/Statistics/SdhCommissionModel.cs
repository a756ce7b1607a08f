/*
 * Declares an empty model class with no members.
 */
namespace Infrastructure.Common.Models
{
    public class SdhCommissionModel
    {
    }
}
