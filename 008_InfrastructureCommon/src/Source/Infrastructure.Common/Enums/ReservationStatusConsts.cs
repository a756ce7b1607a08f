namespace Infrastructure.Common.Enums
{
    public enum ReservationStatusConsts
    {
        Provisional = 0,
        Confirmed = 1,
        InHouse = 2,
        CheckedOut = 3,
        ActiveOut = 4,
        Blocked = 5
    }
}
