/*
 * Carries reservation search criteria. ArrivalDate, DepartureDate and CreatedDate each have an Add
 * flag, and ReserStatusID sits beside ResStatus. The dates default to DateTime.MinValue and the
 * IDs to zero, so a default value alone does not show whether a criterion is wanted.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct SearchFields
    {
        public bool ResStatus { get; set; }
        public int ReserStatusID { get; set; }
        public bool AddArrival { get; set; }
        public bool AddDeparture { get; set; }
        public bool AddCreated { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool ExcludeCancelledBookings { get; set; }
        public string ReservationText { get; set; }
        public string PersonText { get; set; }
        public decimal AmountText { get; set; }
        public decimal DepositDueAmount { get; set; }
        public int UserID { get; set; }
        public int ProductID { get; set; }
        public int AccountID { get; set; }
    }
}
