/*
 * One detailed cash-up line: product, description, decimal amount and its transaction type from
 * the tranType enum.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct CashUpManagementDetailedStruct
    {
        public string Product { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public tranType TransTypeID { get; set; }
    }
}
