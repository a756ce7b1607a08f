namespace Infrastructure.Common.IntegrationsAPI.Models.Tourvest
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    public class OnlineReservationV2
    {
        /// <summary>
        /// Gets or sets the commission amount.
        /// </summary>
        /// <value>
        /// The commission amount.
        /// </value>
        [JsonProperty("CommissionAmount")]
        public decimal CommissionAmount { get; set; }

        /// <summary>
        /// Gets or sets the hotel id.
        /// </summary>
        /// <value>
        /// The hotel id.
        /// </value>
        [JsonProperty("HotelID")]
        public string HotelID { get; set; }

        /// <summary>
        /// Gets or sets the rooms.
        /// </summary>
        /// <value>
        /// The rooms.
        /// </value>
        [JsonProperty("Rooms")]
        public List<RoomV2> Rooms { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        [JsonProperty("Source")]
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [JsonProperty("ReferenceNumber")]
        public string WebResNumber { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [JsonProperty("Status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the total price.
        /// </summary>
        /// <value>
        /// The total price.
        /// </value>
        [JsonProperty("TotalPrice")]
        public decimal TotalPrice { get; set; }

        /// <summary>
        /// Gets or sets the total tax.
        /// </summary>
        /// <value>
        /// The total tax.
        /// </value>
        [JsonProperty("TotalTax")]
        public decimal TotalTax { get; set; }

        /// <summary>
        /// Gets or sets the remarks.
        /// </summary>
        /// <value>
        /// The remarks.
        /// </value>
        [JsonProperty("Remarks")]
        public string Remarks { get; set; }
    }
}
