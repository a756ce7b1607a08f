/*
 * Flat record of one booking. It holds reservation, contact and transaction IDs, a service name, a
 * total amount, an activity date with string start and end times, two tokens and a Saved flag. No
 * property has an initializer, so a new instance has IDs at 0 and strings null.
 */
using System;
namespace Infrastructure.Common.Models
{
    public class ActivitarBookingInfoModel
    {
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public int TransactionID { get; set; }
        public string LordaliaIntegratorReference { get; set; }
        public String ServiceName { get; set; }
        public decimal TotalAmount { get; set; }
        public DateTime ActivityDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string BasketToken { get; set; }
        public string BookingToken { get; set; }
        public bool Saved { get; set; }
    }
}
