namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Ageing Categories
    /// </summary>
    public enum totAgeing
    {
        current = 0,
        days7 = 1,
        days30 = 2,
        days60 = 3,
        days90 = 4,
        days120 = 5,
        balance = 6,

        // the same buckets under the names the debtor modules use (013's SdhDebtor notes totCurrent:=0 ... totAll:=6)
        Current = current,
        Days7 = days7,
        Days30 = days30,
        Days60 = days60,
        Days90 = days90,
        Days120 = days120,
        Balance = balance,
        totCurrent = current,
        tot7Days = days7,
        tot30Days = days30,
        tot60Days = days60,
        tot90Days = days90,
        tot120Days = days120,
        totAll = balance,
        Total = balance,
        // documents dated in the coming days (no lower date bound in the debtor queries)
        Next7Days = 7,
        Next8Days = 8
    }
}
