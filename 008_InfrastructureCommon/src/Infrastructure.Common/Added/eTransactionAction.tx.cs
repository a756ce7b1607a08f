namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// What the admin application asks of a reservation transaction it sends (018 SaveReservationTransaction)
    /// </summary>
    public enum eTransactionAction
    {
        Add,
        Edit,
        Delete
    }
}
