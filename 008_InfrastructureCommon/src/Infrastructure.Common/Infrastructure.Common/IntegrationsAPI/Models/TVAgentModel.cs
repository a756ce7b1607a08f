/*
 * Defines an agent account record whose m-prefixed property names are also the exact JSON keys.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class TVAgentModel
    {
        [JsonProperty("mAccountID")]
        public int mAccountID { get; set; }
        [JsonProperty("mName")]
        public string mName { get; set; }
        [JsonProperty("mAccountTypeID")]
        public int mAccountTypeID { get; set; }
    }
}
