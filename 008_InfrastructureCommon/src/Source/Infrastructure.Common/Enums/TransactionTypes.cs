namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Service related transaction types.
    /// </summary>
    public enum TransactionTypes
    {
        Income = 0,
        Expense = 1,
        OpenBalance = 2,
        // Charges and sales are the income transactions (SdTransactions.IsIncome is set for TransactionTypes.Sales);
        // payments are booked as the other kind (a POS device refund is created as TransactionTypes.Expense)
        Charge = Income,
        Sales = Income,
        Sale = Income,
        Revenue = Income,
        Payment = 23,
        Expenses = Expense,
        // not yet set: -1, as the code marks unset IDs
        NotSet = -1,
        NotYetSet = NotSet,
        None = NotSet,
        // no numbers for these in the code: the next ones, in the order listed
        Transaction = 3,
        POS = 4,
        Debit = 5,
        Credit = 6,
        Other = 7,
        RetainedCredit = 8,
        Refund = 9,
        ProductPayment = 10,
        Product = 11,
        PaymentSupplier = 12,
        POSSale = 13,
        POSPayment = 14,
        Normal = 15,
        InvoicePayment = 16,
        INVOICE = Income,
        Gratuity = 17,
        Commission = 18,
        ChargeNonTaxable = 19,
        CashUp = 20,
        Box = 21,
        Account = 22,
        Debits = Debit,
        DEBIT = Debit,
        CREDIT = Credit,
        POSCharge = POS,
        Tip = Gratuity
    }
}
