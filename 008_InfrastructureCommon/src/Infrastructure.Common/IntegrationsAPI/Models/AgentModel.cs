/*
 * Carries one agent account over JSON. Each JsonProperty fixes the wire key, so a property can be
 * renamed in C# without changing the JSON it reads or writes.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class AgentModel
    {
        /// <summary>
        /// AccountID
        /// </summary>
        [JsonProperty("mAccountID")]
        public int mAccountID { get; set; }

        /// <summary>
        /// AccountName
        /// </summary>
        [JsonProperty("mName")]
        public string mName { get; set; }

        /// <summary>
        /// AccountTypeId
        /// </summary>
        [JsonProperty("mAccountTypeID")]
        public int mAccountTypeID { get; set; }
    }
}
