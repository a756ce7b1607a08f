/*
 * Defines a category node for online ordering whose SubCategories list holds nodes of the same
 * type, so the JSON can nest categories to any depth.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class OnlineOrderingIntegrationCategoryModel
    {
        [JsonProperty("CategoryID")]
        public int CategoryID { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("SubCategories")]
        public List<OnlineOrderingIntegrationCategoryModel> SubCategories { get; set; }
    }
}
