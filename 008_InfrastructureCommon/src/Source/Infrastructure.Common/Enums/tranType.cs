namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Transaction Types
    /// </summary>
    public enum tranType
    {
        charges = 0,
        levies = 1,
        payments = 2,
        expenses = 3,
        forex = 4,
        alteredtransactions = 5,
        totalgratuities = 6,
        totalpayments = 7,
        totalalteredtransactions = 8,
        
        totalsales = 9, 
        totalexpenses = 10,

        // the names the cashup, day-end and ledger modules use
        Sales = charges,
        sale = charges,
        Rev = charges,
        // a sale line (not a payment or an expense) of the day-end analysis
        Excl = charges,
        Other = charges,
        Payment = payments,
        Expense = expenses,
        SalesSubTotal = totalsales,
        PaymentSubTotal = totalpayments,
        ExpenseSubTotal = totalexpenses,
        // no number in the code: the next free ones, in this order
        CreditActual = 11,
        Deposit = 12,
        Debtor = 13,
        DebtorPayment = 14,
        DebtorExpense = 15
    }
}
