/*
 * One transaction line for the POS rules: transaction, rule category and subcategory, product,
 * quantity as a short, and unit price.
 */
namespace Infrastructure.Common.Structs
{
    public struct POSRulesTransDetails
    {
        public int TransactionID { get; set; }
        public int PosRuleCategoryID { get; set; }
        public int PosRuleSubCategoryID { get; set; }
        public short Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public int ProductID { get; set; }
    }
}
