/*
 * Holds one downloaded request for a venue, keyed by request ID and request type, that may refer
 * to a reservation and a contact. The fields cover remarks, message and tentative flags, a guest
 * satisfaction score, a payment given by type, amount and effective date, and a product charge
 * given by product, quantity, a daily flag and unit price. Fields that a request leaves unset keep
 * their struct defaults: 0, false, null or DateTime.MinValue.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System;

namespace Infrastructure.Common.Structs
{
    public struct DownloadStruct
    {
        public int RequestID { get; set; }
        public int VenueID { get; set; }
        public int RequestTypeID { get; set; }
        public int ReservationID { get; set; }

        public int ContactID { get; set; }
        public string Remarks { get; set; }
        public bool IsServiceMessage { get; set; }
        public bool SetTentative { get; set; }
        public int GuestSatisfaction { get; set; }
        public int PaymentTypeID { get; set; }
        public decimal PaymentAmount { get; set; }
        public DateTime PaymentDateEffective { get; set; }
        public int ProductID { get; set; }
        public int ProductQty { get; set; }
        public bool ProductChargeDaily { get; set; }
        public decimal ProductUnitPrice { get; set; }
    }
}
