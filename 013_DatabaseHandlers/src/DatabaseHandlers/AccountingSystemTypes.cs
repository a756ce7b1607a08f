namespace DatabaseHandlers
{
    // The venue's accounting system (SdlVenueInfoModel.AccountingSystem) as the export code compares it
    public static class AccountingSystemTypes
    {
        public const int Xero = (int)Infrastructure.Common.Enums.AccountingSystem.Xero;
    }
}
