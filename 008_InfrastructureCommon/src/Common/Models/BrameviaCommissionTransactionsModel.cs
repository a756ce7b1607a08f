/*
 * Wraps a list of commission transactions, which starts as an empty list rather than null.
 */
using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhCommissionTransactionsModel
    {
        public List<CommTransactions>CommissionTransactions { get; set; } = new List <CommTransactions>();
    }
}
