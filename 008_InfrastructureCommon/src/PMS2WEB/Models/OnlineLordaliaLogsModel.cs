/*
 * Holds one logged row of rates and availability per venue, channel, room, hotel and rate code
 * over a start-to-end date range. Each price category is a decimal array, and AvailableCount sits
 * alongside them. The class is a plain property bag with no logic, so array lengths and any
 * agreement between StartDate, EndDate and those arrays are left to whoever fills it.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models {
    public class OnlineLordaliaLogsModel {
        public int LogID { get; set; }
        public DateTime LogDate { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public int ProductTypeID { get; set; }
        public string RoomCode { get; set; }
        public string HotelCode { get; set; }
        public int RateNameID { get; set; }
        public string RateCode { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal[] Unit { get; set; }
        public decimal[] Single { get; set; }
        public decimal[] Sharing { get; set; }
        public decimal[] ExtraAdult { get; set; }
        public decimal[] Adult4 { get; set; }
        public decimal[] Adult5 { get; set; }
        public decimal[] Adult6 { get; set; }
        public decimal[] Adult7 { get; set; }
        public decimal[] Adult8 { get; set; }
        public decimal[] Adult9 { get; set; }
        public decimal[] Adultpp { get; set; }
        public decimal[] Productpp { get; set; }
        public int AvailableCount { get; set; }
    }
}
