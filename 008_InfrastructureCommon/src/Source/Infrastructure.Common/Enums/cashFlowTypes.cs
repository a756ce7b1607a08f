namespace Infrastructure.Common.Enums
{
    public enum cashFlowTypes
    {
        CommPaid = 0,
        CommWriteOff = 1,
        PayRec = 2,
        DepRec = 3,
        Refunds = 4,
        UnpaidTips = 5,
        Tips = 6,
        RetainedTips = 7,
        // the month-end cash flow's kinds by the names the reports (019) give them
        Normal = PayRec,
        Deposit = DepRec,
        RefundPaid = Refunds,
    }
}
