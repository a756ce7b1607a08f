/*
 * Reversal kinds valued 0 to 3, with All at 0 as the default.
 */
namespace Infrastructure.Common.Enums
{
    public enum ReversalTypes
    {
        All = 0,
        Charges = 1,
        Levies = 2,
        Expenses = 3
    }
}
