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
        RetainedTips = 7
    }
}
