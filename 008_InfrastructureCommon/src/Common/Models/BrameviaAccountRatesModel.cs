/*
 * Carries the account rates for one account as a list; AccountID starts at -1 and AgentRates at
 * null.
 */
using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhAccountRatesModel
    {
        public int AccountID { get; set; } = -1;
        public List<AccountRatesInfo> AgentRates { get; set; }
        public bool Saved { get; set; }
    }
}
