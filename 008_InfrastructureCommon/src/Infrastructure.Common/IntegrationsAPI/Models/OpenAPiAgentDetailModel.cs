/*
 * Holds an agent account's settings as JSON: the fields of NNRAgentModel plus tax, active,
 * gratuity and deposit values.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;


namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class OpenAPIAgentModel
    {
        [JsonProperty("mAccountID")]
        public int mAccountID { get; set; }

        [JsonProperty("mAccountTypeID")]
        public int mAccountTypeID { get; set; }

        [JsonProperty("mName")]
        public string mName { get; set; }

        [JsonProperty("mTaxed")]
        public bool mTaxed { get; set; }

        [JsonProperty("mIsActive")]
        public bool mIsActive { get; set; }

        /// <summary>
        /// mDepositPerc is a float, so arithmetic with decimal booking amounts needs an explicit
        /// conversion.
        /// </summary>
        [JsonProperty("mDepositPerc")]
        public float mDepositPerc { get; set; }

        [JsonProperty("mExcludeGratuities")]
        public bool mExcludeGratuities { get; set; }
    }
}
