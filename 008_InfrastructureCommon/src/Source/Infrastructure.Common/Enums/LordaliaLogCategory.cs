namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Lordalia Logging Subcategories
    /// </summary>
    public enum LordaliaLogCategory
    {
        Default,
        Reservation,
        Availability,
        Rate,
        Error
    }
}
