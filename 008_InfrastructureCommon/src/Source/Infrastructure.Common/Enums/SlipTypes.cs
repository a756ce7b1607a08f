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
        // the four-letter codes of the standalone printing queue (StandalonePrintingController): orders, dockets,
        // cash-up, payout, cash drawer and cash management slips
        ORDR = Order,
        DOCK = Docket,
        CPTR = Cashup,
        PTTR = Payout,
        DRWR = CashDrawer,
        CMTR = CashupManagement,
        // the names the slip controllers give them: a table's order (and its order items per printer), its docket,
        // the payout slip, the closing cash-up, and the cash management summary (queued as CashupSummary and
        // printed as CashManagement)
        tableOrder = Order,
        OrderItems = Order,
        tableDocket = Docket,
        payoutSlip = Payout,
        SlipPrinter = Payout,
        CashupClosing = Cashup,
        CashManagement = CashupManagement,
        CashupSummary = CashupManagement,
        // a queue item not yet given a type (no number in the code: the next free one)
        None = 6,
    }
}
