/*
 * Provides a class that only groups nested JSON structs. Other files pull its members in with
 * using static. One struct lists the place names that online ordering supports, and the other
 * carries an id, a success flag and caption and message text for a result.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI
{
    public class StructsCollection
    {
        public StructsCollection() { }

        /// <summary>
        /// Each list is null in default(OnlineOrderingSupportedAreasStruct) and when its key is
        /// absent.
        /// </summary>
        public struct OnlineOrderingSupportedAreasStruct
        {
            [JsonProperty("Countries")]
            public List<string> Countries { get; set; }
            [JsonProperty("Provinces")]
            public List<string> Provinces { get; set; }
            [JsonProperty("Cities")]
            public List<string> Cities { get; set; }
            [JsonProperty("Suburbs")]
            public List<string> Suburbs { get; set; }
        }

        /// <summary>
        /// In a default instance Result is false, so an absent Result key reads as a failure.
        /// </summary>
        public struct ResponseStruct
        {
            [JsonProperty("ID")]
            public int ID { get; set; }
            [JsonProperty("Result")]
            public bool Result { get; set; }
            [JsonProperty("CaptionText")]
            public string CaptionText { get; set; }
            [JsonProperty("MessageText")]
            public string MessageText { get; set; }
        }
    }
}
