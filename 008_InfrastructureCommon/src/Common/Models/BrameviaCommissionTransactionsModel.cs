using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class BrameviaCommissionTransactionsModel
    {
        public List<CommTransactions>CommissionTransactions { get; set; } = new List <CommTransactions>();
    }
}
