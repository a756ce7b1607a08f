/*
 * Struct holding a single accounting summary export model in its itemData field.
 */
namespace Infrastructure.Common.Structs
{
    public struct AccountingSummaryExportPrintingData
    {
        public AccountingSummaryExportModel itemData;
    }
}
