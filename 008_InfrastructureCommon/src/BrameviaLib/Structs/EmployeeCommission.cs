/*
 * Decimal commission totals for one employee. Each amount is stored independently, so nothing here
 * keeps CommissionDue consistent with the others.
 */
namespace Infrastructure.Common.Structs
{
    public struct EmployeeCommStruct
    {
        public decimal Sales { get; set; }
        public decimal Expenses { get; set; }
        public decimal Commissionable { get; set; }
        public decimal Commission { get; set; }
        public decimal CCFees { get; set; }
        public decimal CommissionDue { get; set; }
    }
}
