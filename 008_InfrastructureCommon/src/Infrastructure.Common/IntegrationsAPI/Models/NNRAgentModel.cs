/*
 * Carries an account's ID, name and account-type ID as JSON, each property bound by Newtonsoft to
 * a key of the same name.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class NNRAgentModel
    {
        [JsonProperty("mAccountID")]
        public int mAccountID { get; set; }

        [JsonProperty("mName")]
        public string mName { get; set; }

        [JsonProperty("mAccountTypeID")]
        public int mAccountTypeID { get; set; }
    }
}
