namespace Infrastructure.Common.Enums
{
    public enum TypeSelectionConsts
    {
        Product = 0,
        ProductType = 1,
        PaymentType = 2,
        ExpenseType = 3,
        Levy = 4,
        // the names the reports (019) give them
        Payment = PaymentType,
        Expense = ExpenseType,
    }
}
