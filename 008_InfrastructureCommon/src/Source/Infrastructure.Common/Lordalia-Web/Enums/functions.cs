namespace Infrastructure.Common.Enums
{
    public enum functions
    {
        Unspecified = 0,
        Inhouse = 2,
        Provisional = 3,
        Confirmed = 4,
        Activeout = 5,
        // the debtors' reservation functions by the names SdhDebtors gives them
        SP_DEBTORS_INHOUSE = Inhouse,
        SP_DEBTORS_PROVISIONAL = Provisional,
        SP_DEBTORS_CONFIRMED = Confirmed,
        SP_DEBTORS_ACTIVE_OUT = Activeout,
    }
}
