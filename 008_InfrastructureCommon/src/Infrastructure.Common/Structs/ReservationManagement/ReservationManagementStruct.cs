/*
 * Holds one row of the reservation management list: ids, stay dates, guest and booker, channel,
 * counts, totals, status, deposit and virtual card values, and correspondence flags and dates. As
 * a struct with many fields, every assignment or pass by value copies all of them, and a default
 * instance has ids of 0, null strings and DateTime.MinValue dates.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct ReservationManagementStruct
    {
        public int ReservationID { get; set; }
        public int GroupReservationID { get; set; }
        public string WebNo { get; set; }
        public DateTime Arrive { get; set; }
        public DateTime Depart { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// DaysToArrival is stored, not computed from Arrive, so it goes stale if Arrive changes
        /// and it is not reset.
        /// </summary>
        public int DaysToArrival { get; set; }
        public string Guest { get; set; }
        public string BookedBy { get; set; }
        public int ChannelID { get; set; }
        public string ChannelName { get; set; }
        /// <summary>
        /// Adults, Children and Pax are separate ints; nothing here sums them.
        /// </summary>
        public int Adults { get; set; }
        public int Children { get; set; }
        public decimal Total { get; set; }
        public int ReservationStatusID { get; set; }
        public string ReservationStatus { get; set; }
        public bool Selected { get; set; }
        public decimal DepositRequired { get; set; }
        public decimal DepositPaid { get; set; }
        public bool HasVirtualCardPayment { get; set; }
        public string VirtualCC_CardNumber { get; set; }
        public decimal VirtualCC_MaxAmount { get; set; }
        public decimal VirtualCC_ChargedAmount { get; set; }
        public string VirtualCC_CVV { get; set; }
        /// <summary>
        /// Expiry month and year are strings, so any leading zero is kept as supplied.
        /// </summary>
        public string VirtualCC_ExpireMonth { get; set; }
        public string VirtualCC_ExpireYear { get; set; }
        public DateTime VirtualCC_ChargeStartDate { get; set; }
        public DateTime VirtualCC_ChargeEndDate { get; set; }
        public string CVV { get; set; }
        public string CardType { get; set; }
        public DateTime DepositDate { get; set; }
        public bool DepositOverdue { get; set; }
        public bool DepositInvoiceSent { get; set; }
        /// <summary>
        /// Each sent or received flag has a separate date field below; setting one does not set the
        /// other.
        /// </summary>
        public bool ConfirmationSent { get; set; }
        public bool eGuestSent { get; set; }
        public bool eGuestRecieved { get; set; }
        public bool AutoCancelWarningSent { get; set; }
        public int AutoCancelDaysRemaining { get; set; }
        public bool IsCancelled { get; set; }
        public string GuestEmail { get; set; }
        public int ContactID { get; set; }
        public int PayByAccID { get; set; }
        public int BookedByAccID { get; set; }
        public int CorrespondenceSentTotal { get; set; }
        /// <summary>
        /// ReservationLength is a string, not a number of nights.
        /// </summary>
        public string ReservationLength { get; set; }
        public int Pax { get; set; }
        public DateTime DepositInvoiceSentDate { get; set; }
        public DateTime ConfirmationSentDate { get; set; }
        public DateTime EGuestSentDate { get; set; }
        public DateTime EGuestReceivedDate { get; set; }
        public DateTime PreCheckInSentDate { get; set; }
        public DateTime PreCheckInReceiveDate { get; set; }
        public DateTime AutoCancelDate { get; set; }
    }
}
