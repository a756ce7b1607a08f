/*
 * Activity categories numbered 1 to 8. A zero value, the default, matches no member.
 */
namespace Infrastructure.Common.Enums
{
    public enum SHDActivityCategory
    {
        NewClient = 1,
        StatusChanged = 2,
        ProductsChange = 3,
        ProductAmountChanged = 4,
        HistoryRemarkDeleted = 5,
        VenueDeleted = 6,
        Users = 7,
        System = 8
    }
}
