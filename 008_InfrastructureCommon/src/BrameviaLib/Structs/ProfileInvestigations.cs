/*
 * One tip tied to a reservation and transaction, with its POS terminal, staff member, decimal
 * amount and paid state. TipPaidTransactionID stays 0 unless assigned.
 */
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Structs
{
    public struct TipInfo
    {
        public int ReservationID { get; set; }
        public int TransactionID { get; set; }
        public System.DateTime DateEffective { get; set; }
        public string POSTerminal { get; set; }
        public decimal Amount { get; set; }
        public string StaffMember { get; set; }
        public bool TipPaid { get; set; }
        public int TipPaidTransactionID { get; set; }
    }
}
