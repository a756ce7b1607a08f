namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Types of Slips available
    /// </summary>
    public enum SlipTypes
    {
        Order = 0,
        Docket = 1,
        Cashup = 2,
        Payout = 3,
        CashDrawer = 4,
        CashupManagement = 5,
        CashUp = Cashup,
    }
}
