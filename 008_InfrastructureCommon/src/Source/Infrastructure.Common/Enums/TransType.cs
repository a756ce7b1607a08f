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
        Refund = 6,
        // the names SdhDebtor gives a debtor's transactions: the product and levy charges (normal), the payments
        // (receipts, deposits) and the expenses
        Normal = Charge,
        ttPayment = Pay,
        Payment = Pay,
        Receipt = Pay,
        Deposit = Pay,
        ttExpense = Expense,
    }
}
