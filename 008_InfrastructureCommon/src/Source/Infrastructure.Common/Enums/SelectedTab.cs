/*
 * Tab identifiers numbered 1 to 8. A zero value matches no tab.
 */
namespace Infrastructure.Common.Enums
{
    public enum SelectedTab
    {
        General = 1,
        Reservations = 2,
        FrontDesk = 3,
        Accounting = 4,
        Admin = 5,
        View = 6,
        Stock = 7,
        ChannelManagement = 8
    }
}
