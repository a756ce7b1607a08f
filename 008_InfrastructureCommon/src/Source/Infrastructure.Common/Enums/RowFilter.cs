/*
 * Row filter choices numbered 1 to 11, so default(RowFilter), which is 0, matches no named member.
 */
namespace Infrastructure.Common.Enums
{
    public enum RowFilter
    {
        Accom = 1,
        Other = 2,
        Payment = 3,
        Expense = 4,
        Purchases = 5,
        Categories = 6,
        AccomCategories = 7,
        PurchCategories = 8,
        SubCategories = 9,
        PurchSubCategories = 10,
        Refunds = 11
    }
}
