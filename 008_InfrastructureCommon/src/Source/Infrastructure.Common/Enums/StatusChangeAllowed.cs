namespace Infrastructure.Common.Enums
{
    public enum StatusChangeAllowed
    {
        None = 0,
        CheckOut = 1,
        ActiveOut = 2,
        Allowed = 3,
    }
}
