/*
 * Carries one online account transaction: the product, levy, payment-type and expense-type IDs,
 * with quantity, amount and description.
 */
namespace Infrastructure.Common.Structs
{
    public struct OnlineAccountTransaction
    {
        public int ProductID { get; set; }

        public int LevyID { get; set; }

        public int PaymentTypeID { get; set; }

        public int ExpenseTypeID { get; set; }

        public int Quantity { get; set; }

        public decimal Amount { get; set; }

        public string Description { get; set; }
    }
}
