/*
 * One transaction as seen in history, with creating and changing user ids plus their names, three
 * dates, an amount and a change reason.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct HistoryTransaction
    {
        public int TransactionID { get; set; }
        public int ReservationID { get; set; }
        public string Description { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime BankDate { get; set; }
        public string Comments { get; set; }
        public DateTime ActionDate { get; set; }
        public decimal Amount { get; set; }
        public int CreatedUserID { get; set; }
        public string CreatedUserName { get; set; }
        public int ChangeUserID { get; set; }
        public string ChangeUserName { get; set; }
        public string ChangeReason { get; set; }
        /// <summary>
        /// ProductID, ExpenseTypeID, PaymentTypeID and LevyID are plain ints that default to 0 when
        /// unset; the struct does not enforce which one applies.
        /// </summary>
        public int ProductID { get; set; }
        public int ExpenseTypeID { get; set; }
        public int PaymentTypeID { get; set; }
        public int LevyID { get; set; }
        public bool IsCancelled { get; set; }
    }
}
