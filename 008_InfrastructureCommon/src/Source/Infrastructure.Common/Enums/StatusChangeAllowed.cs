namespace Infrastructure.Common.Enums
{
    public enum StatusChangeAllowed
    {
        None = 0,
        CheckOut = 1,
        ActiveOut = 2,
        Allowed = 3,
        // both the check-out and the active-out allowed (CheckOut | ActiveOut)
        Both = Allowed,
    }
}
