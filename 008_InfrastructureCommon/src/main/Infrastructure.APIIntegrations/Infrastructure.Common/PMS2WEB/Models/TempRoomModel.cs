/*
 * Holds one room of a booking being built, with its dates, guest counts in adult and three child
 * bands, amounts, and the guests and extras attached to it.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class TempRoomModel
    {
        public int RoomID { get; set; }
        public int BookingID { get; set; }
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public int VenueID { get; set; }
        public DateTime DateArrive { get; set; }
        public DateTime DateDepart { get; set; }
        public int Adults { get; set; }
        /// <summary>
        /// Child1 to Child3 are separate head counts, one per child band.
        /// </summary>
        public int Child1 { get; set; }
        public int Child2 { get; set; }
        public int Child3 { get; set; }
        public decimal Amount { get; set; }
        public decimal DepositAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal AdultsAmount { get; set; }
        public decimal ChildrensAmount { get; set; }
        public int RateNameID { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Guests and Extras start null, unlike TempBookingModel.Rooms, so they must be created
        /// before items are added.
        /// </summary>
        public List<TempGuestModel> Guests { get; set; }
        public List<TempExtraModel> Extras { get; set; }
        public bool Saved { get; set; }
    }
}
