/*
 * Carries a currency's name, country, code and number for JSON; each JsonProperty pins the
 * serialized name, so renaming a property keeps the wire name.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineChannelCurrencyModel
    {
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Country")]
        public string Country { get; set; }

        [JsonProperty(PropertyName = "Code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "Number")]
        public string Number { get; set; }
    }
}
