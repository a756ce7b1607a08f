/*
 * Holds an account and its agent rates for JSON exchange. Each RateNameModel repeats an
 * mAccountID, and nothing here ties it to the outer AccountID.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class AccountRatesModel
    {
        [JsonProperty("AccountID")]
        public int AccountID { get; set; }
        [JsonProperty("AgentRates")]
        public List<RateNameModel> AgentRates { get; set; }
    }

    public class RateNameModel
    {
        [JsonProperty("mAccountID")]
        public int mAccountID { get; set; }
        [JsonProperty("mRateNameID")]
        public int mRateNameID { get; set; }
        [JsonProperty("mIsDefaultRate")]
        public bool mIsDefaultRate { get; set; }
        [JsonProperty("mName")]
        public string mName { get; set; }
        /// <summary>
        /// This is a double, not a decimal, so arithmetic with decimal amounts needs an explicit
        /// cast.
        /// </summary>
        [JsonProperty("mCommission")]
        public double mCommission { get; set; }
    }
}
