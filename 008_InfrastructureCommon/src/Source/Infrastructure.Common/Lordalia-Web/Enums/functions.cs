namespace Infrastructure.Common.Enums
{
    public enum functions
    {
        Unspecified = 0,
        Inhouse = 2,
        Provisional = 3,
        Confirmed = 4,
        Activeout = 5
    }
}
