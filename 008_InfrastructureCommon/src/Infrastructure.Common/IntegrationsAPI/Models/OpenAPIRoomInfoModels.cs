/*
 * Two room shapes for the integrations API, serialized by Newtonsoft.Json under the names pinned
 * in each JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class OpenAPIWebRoomInfoModel
    {
        /// <summary>
        /// Each JSON name is fixed here, so renaming a C# property does not change its name on the
        /// wire.
        /// </summary>
        [JsonProperty("ID")]
        public int ID { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Description")]
        public string Description { get; set; }
    }

    public class OpenAPIRoomInfoModel
    {
        [JsonProperty("ProductID")]
        public int ProductID { get; set; }
        [JsonProperty("RoomName")]
        public string RoomName { get; set; }
        [JsonProperty("RoomType")]
        public string RoomType { get; set; }
    }
}
