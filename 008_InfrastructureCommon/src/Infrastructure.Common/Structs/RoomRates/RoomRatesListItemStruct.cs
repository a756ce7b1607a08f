/*
 * One rate in the room rates list, with three default flags, names, an expiry date, a linked rate
 * and a rule string.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct RoomRatesListItemStruct
    {
        public int RateNameID { get; set; }
        public bool IsDefaultVenue { get; set; }
        public bool IsDefaultConference { get; set; }
        public bool IsDefaultReservation { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// RoomTypes, Extras and Channels are lists of display strings, null on a default instance.
        /// </summary>
        public List<string> RoomTypes { get; set; }
        public List<string> Extras { get; set; }
        public DateTime ExpiryDate { get; set; }
        public List<string> Channels { get; set; }
        public int LinkedRateID { get; set; }
        public string LinkedRateName { get; set; }
        public string RateRule { get; set; }
        public bool IsPackage { get; set; }
    }
}
