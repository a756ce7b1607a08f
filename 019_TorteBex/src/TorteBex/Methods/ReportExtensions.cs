using BelraBex;

namespace TorteBex
{
    // HelperClass / SdlCache helpers, called on the value itself (pExport.GetChargesSQLWhere().ToTransactionCondition(), debtor.Balance.IsZero()).
    public static class ReportExtensions
    {
        public static string ToTransactionCondition(this string pWhere)
        {
            return HelperClass.ToTransactionCondition(pWhere);
        }

        public static bool IsZero(this decimal pAmount)
        {
            return SdlCache.IsZero(pAmount);
        }
    }
}
