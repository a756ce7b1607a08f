/*
 * Shapes data read from an integration API: monthly rate tables per rate and room type, and daily
 * availability counts. Each class maps JSON keys one to one onto properties through JsonProperty.
 * Json.NET fills or writes them directly.
 */
using Newtonsoft.Json;
using System;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// One rate entry, keyed by rate name, month rate, room type and a Month and Year pair. Each
    /// occupancy column below is a decimal array, and this class does not check its length or how
    /// it is indexed.
    /// </summary>
    public class APIRateValues
    {
        [JsonProperty("RateNameID")]
        public int RateNameID { get; set; }
        [JsonProperty("MonthRateID")]
        public int MonthRateID { get; set; }
        [JsonProperty("RateName")]
        public string RateName { get; set; }
        [JsonProperty("RoomTypeName")]
        public string RoomTypeName { get; set; }
        [JsonProperty("RoomTypeID")]
        public int RoomTypeID { get; set; }
        /// <summary>
        /// Month and Year are plain ints with no range check. A missing key leaves 0.
        /// </summary>
        [JsonProperty("Month")]
        public int Month { get; set; }
        [JsonProperty("Year")]
        public int Year { get; set; }
        [JsonProperty("RateType")]
        public string RateType { get; set; }
        /// <summary>
        /// Each array is null when its key is absent from the JSON, so readers must test every
        /// column before indexing it.
        /// </summary>
        [JsonProperty("Single")]
        public decimal[] Single { get; set; }
        [JsonProperty("Sharing")]
        public decimal[] Sharing { get; set; }
        [JsonProperty("Adult3")]
        public decimal[] Adult3 { get; set; }
        [JsonProperty("Adult4")]
        public decimal[] Adult4 { get; set; }
        [JsonProperty("Adult5")]
        public decimal[] Adult5 { get; set; }
        [JsonProperty("Adult6")]
        public decimal[] Adult6 { get; set; }
        [JsonProperty("Adult7")]
        public decimal[] Adult7 { get; set; }
        [JsonProperty("Adult8")]
        public decimal[] Adult8 { get; set; }
        [JsonProperty("Adult9p")]
        public decimal[] Adult9p { get; set; }
        [JsonProperty("Child1")]
        public decimal[] Child1 { get; set; }
        [JsonProperty("Child2")]
        public decimal[] Child2 { get; set; }
        [JsonProperty("Child3")]
        public decimal[] Child3 { get; set; }
        [JsonProperty("Unit")]
        public decimal[] Unit { get; set; }
        [JsonProperty("Adultpp")]
        public decimal[] Adultpp { get; set; }
        [JsonProperty("Child1pp")]
        public decimal[] Child1pp { get; set; }
        [JsonProperty("Child2pp")]
        public decimal[] Child2pp { get; set; }
        [JsonProperty("Child3pp")]
        public decimal[] Child3pp { get; set; }
    }

    /// <summary>
    /// Gives a count of available units for one date. A missing Available key reads as 0, which
    /// looks the same as a fully booked date.
    /// </summary>
    public class AvailabilityModel
    {
        [JsonProperty("Date")]
        public DateTime Date { get; set; }

        [JsonProperty("Available")]
        public int Available { get; set; }
    }
}
