namespace Infrastructure.Common.Enums
{
    public enum transactionType
    {
        Reservations = 0,
        Accounts = 1,
        CasualSales = 3
    }
}
