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
        TERMINAL = 13,
        // the names the data tables setup (TableSetup.DoDataTablesSetup) gives them
        ttRooms = Rooms,
        ttContacts = Contacts,
        ttAccounts = Accounts,
        ttSuppliers = Suppliers,
        ttDeviceSetup = PaymentDevices,
        // the setup lists of their own (no number in the code: the next free ones, in this order)
        ttGeneralSetup = 14,
        ttContactsSetup = 15,
        ttPOSSetup = 16,
        ttConferenceSetup = 17,
    }
}
