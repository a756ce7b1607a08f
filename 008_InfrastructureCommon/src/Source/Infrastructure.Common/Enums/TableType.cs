namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The different Types of Table available on the system
    /// </summary>
    public enum TableType
    {
        Rooms = 0,
        OtherProducts = 1,
        Tables = 2,
        Contacts = 3,
        Accounts = 4,
        CRM = 5,
        Conference = 6,
        Employees = 7,
        DatabaseActivities = 8,
        StockControl = 9,
        Suppliers = 10,
        PaymentDevices = 11,
        OwnerAccounts = 12,
        // the POS terminals (SdlTerminals)
        TERMINAL = 13
    }
}
