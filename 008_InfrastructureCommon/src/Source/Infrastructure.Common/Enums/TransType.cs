namespace Infrastructure.Common.Enums
{
    public enum TransType
    {
        Unspecified = 0,
        Charge = 1,
        Pay = 2,
        Expense = 3,
        Invoice = 4,
        Reservation = 5,
        Refund = 6
    }
}
