/*
 * Cancellation request for a reservation: the acting user, the reason and terminal, two refund
 * slots, each with a type ID, amount and pay-now flag, and two cancellation fees.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct ProcCancelStruct
    {
        public StructuredReservationModel Res { get; set; }
        public int ActiveUserID { get; set; }
        public string CancelReason { get; set; }
        public string TerminalID { get; set; }
        /// <summary>
        /// Fields ending in 1 form the first refund slot and those ending in 2 the second; a slot
        /// left unset keeps 0 and false.
        /// </summary>
        public int RefundTypeID1 { get; set; }
        public decimal RefundAmmount1 { get; set; }
        public bool PayNow1 { get; set; }
        public int RefundTypeID2 { get; set; }
        public decimal RefundAmmount2 { get; set; }
        public bool PayNow2 { get; set; }
        public decimal CancellationFee1 { get; set; }
        public decimal CancellationFee2 { get; set; }
    }
}
