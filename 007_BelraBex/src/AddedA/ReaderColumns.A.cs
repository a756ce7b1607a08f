namespace BelraBex
{
    /// <summary>
    /// Column order of SdlAgentRates as SdlAgentRates loads an account's rates.
    /// </summary>
    public enum SDLAgentRateTable
    {
        AgentRateID = 0,
        AccountID = 1,
        RateNameID = 2,
        CommDeducted = 3,
        Commission = 4,
        IsDefaultRate = 5,
        Name = 6
    }

    /// <summary>
    /// Column order of the debtor reservations by status query (SdhDebtor).
    /// </summary>
    public enum tDebtorReservationByStatus
    {
        ReservationID = 0,
        GuestName = 1,
        ProductName = 2,
        DateArrival = 3,
        DateDepart = 4,
        BalanceAmount = 5,
        ReservationStatusID = 6
    }

    /// <summary>
    /// Column order of SxPackageInvoiceDescriptions as PackageInvoiceDescription loads it.
    /// </summary>
    public enum packageInvoiceDescriptions
    {
        PackageInvoiceDescID = 0,
        RateNameID = 1,
        ProductID = 2,
        ProductTypeID = 3,
        InvoiceDescription = 4
    }
}
