using System;
using Newtonsoft.Json;

// The OpenAPI models that 015 Lordalia.Api and 017's builders pass on from the venue WEBAPI (018).
namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// A day end of the venue (018 ListDayEnds: its number and date)
    /// </summary>
    public class OpenAPIDayEndModel
    {
        [JsonProperty("No")]
        public int No { get; set; }
        [JsonProperty("Date")]
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A transaction of a day end (018 ListDayEndTransactions); the fields of OpenAPIDayEndTransactionModelV2
    /// </summary>
    public class OpenAPIDayEndTransactionModel : OpenAPIDayEndTransactionModelV2
    {
    }

    /// <summary>
    /// A room type's availability and rate on one date for a rate name and agent (018 RoomRateAvailability:
    /// venue, date range, room type, agent, rate name)
    /// </summary>
    public class OpenAPIRoomRateAvailability
    {
        [JsonProperty("Date")]
        public DateTime Date { get; set; }
        [JsonProperty("RoomTypeID")]
        public int RoomTypeID { get; set; }
        [JsonProperty("RoomTypeName")]
        public string RoomTypeName { get; set; }
        [JsonProperty("RateNameID")]
        public int RateNameID { get; set; }
        [JsonProperty("RateName")]
        public string RateName { get; set; }
        [JsonProperty("AgentID")]
        public int AgentID { get; set; }
        [JsonProperty("Available")]
        public int Available { get; set; }
        [JsonProperty("MaxPax")]
        public int MaxPax { get; set; }
        [JsonProperty("Rate")]
        public decimal Rate { get; set; }
    }
}
