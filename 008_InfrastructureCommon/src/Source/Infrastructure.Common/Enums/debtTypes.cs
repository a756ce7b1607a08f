/*
 * Debt classifications 0 to 6, with Unspecified at 0 as the default.
 */
namespace Infrastructure.Common.Enums
{
    public enum debtTypes
    {
        Unspecified = 0,
        Debtor = 1,
        GuestDebtor = 2,
        ProvisionalRes = 3,
        ConfirmedRes = 4,
        InhouseRes = 5,
        ActiveOutRes = 6
    }
}
