namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Statuses for a Venue
    /// </summary>
    public enum SHDVenueStatuses
    {
        Active = 1,
        SwitchOff = 2,
        NoSupport = 3,
        Cancelled = 4,
    }
}
