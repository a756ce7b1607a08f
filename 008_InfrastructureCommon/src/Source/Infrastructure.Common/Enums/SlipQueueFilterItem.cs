/*
 * Slip queue filter choices, with All at 0 as the default.
 */
namespace Infrastructure.Common.Enums
{
    public enum SlipQueueFilterItem
    {
        All = 0,
        Slips = 1,
        Dockets = 2,
        CashDrawers = 3,
    }
}
