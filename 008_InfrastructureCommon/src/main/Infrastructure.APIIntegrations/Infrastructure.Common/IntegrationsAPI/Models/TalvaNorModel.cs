/*
 * Shapes the bill and reservation payloads for one integration, in a first version and a V2. In
 * the first version several C# names differ from their JSON keys: Description reads Comments,
 * RoomID reads ProductID and GuestID reads ContactID. In V2 the names match the keys. Both
 * reservation versions share TalvaNorRoomModel, so a change to it affects both.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class TalvaNorBillModel
    {
        /// <summary>
        /// Null when Items is absent. Balance is read as sent, not summed from the items.
        /// </summary>
        [JsonProperty("Items")]
        public List<TalvaNorBillItemModel> Items { get; set; }
        [JsonProperty("Balance")]
        public decimal Balance { get; set; }
    }

    

    public class TalvaNorBillItemModel
    {
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }
        /// <summary>
        /// Reads the JSON key Comments, not Description. Changing the attribute changes which
        /// incoming field fills this property.
        /// </summary>
        [JsonProperty("Comments")]
        public string Description { get; set; }
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        /// <summary>
        /// Reads the JSON key ProductID into RoomID, unlike TalvaNorBillItemModelV2, which uses the
        /// key RoomID.
        /// </summary>
        [JsonProperty("ProductID")]
        public int RoomID { get; set; }
        [JsonProperty("DateEffective")]
        public DateTime DateEffective { get; set; }
    }

    public class TalvaNorReservationModel
    {
        [JsonProperty("Folio")]
        public int Folio { get; set; }
        [JsonProperty("Message")]
        public string Message { get; set; }
        [JsonProperty("Room")]
        public TalvaNorRoomModel Room { get; set; }
        [JsonProperty("Guest")]
        public TalvaNorGuestModel Guest { get; set; }
    }

    public class TalvaNorRoomModel
    {
        [JsonProperty("Name")]
        public string Name { get; set; }
        [JsonProperty("Description")]
        public string Description { get; set; }
    }

    public class TalvaNorGuestModel
    {
        /// <summary>
        /// Maps the JSON key ContactID onto GuestID.
        /// </summary>
        [JsonProperty("ContactID")]
        public int GuestID { get; set; }
        [JsonProperty("Title")]
        public string Title { get; set; }
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }
        [JsonProperty("LastName")]
        public string LastName { get; set; }
    }

    public class TalvaNorReservationModelV2
    {
        [JsonProperty("Folio")]
        public int Folio { get; set; }
        [JsonProperty("Message")]
        public string Message { get; set; }
        [JsonProperty("Room")]
        public TalvaNorRoomModel Room { get; set; }
        [JsonProperty("Guest")]
        public TalvaNorGuestModelV2 Guest { get; set; }
    }

    public class TalvaNorBillModelV2
    {
        [JsonProperty("Items")]
        public List<TalvaNorBillItemModelV2> Items { get; set; }
        [JsonProperty("Balance")]
        public decimal Balance { get; set; }
    }

    /// <summary>
    /// Has the same properties as TalvaNorBillItemModel, but each JSON key equals its property
    /// name, so V1 payloads do not fill Description or RoomID here.
    /// </summary>
    public class TalvaNorBillItemModelV2
    {
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }
        [JsonProperty("Description")]
        public string Description { get; set; }
        [JsonProperty("ReservationID")]
        public int ReservationID { get; set; }
        [JsonProperty("RoomID")]
        public int RoomID { get; set; }
        [JsonProperty("DateEffective")]
        public DateTime DateEffective { get; set; }
    }
}
