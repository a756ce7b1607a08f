/*
 * Holds one accounts-receivable entry with reservation and debtor totals and their ageing
 * breakdowns, as properties with defaults and no behaviour.
 */
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class BrameviaAccReceivableModel
    {
        public int ARTranID { get; set; } = -1;
        public int AccID { get; set; }
        public int PayTypeID { get; set; } = -1;
        public int VenueID { get; set; }
        public int InvID { get; set; }
        public string Comments { get; set; } = string.Empty;
        public int TranID { get; set; } = -1;
        public decimal Amount { get; set; }
        public decimal ResTotal { get; set; }
        public decimal DebtorTotal { get; set; }
        /// <summary>
        /// Set when the object is constructed, by calling Methods.GetCurrentDate, not when it is
        /// saved.
        /// </summary>
        public DateTime DateCreated { get; set; } = Methods.GetCurrentDate();
        public decimal GuestAmount { get; set; }
        /// <summary>
        /// The three collections are not created here and stay null until a caller assigns them.
        /// </summary>
        public List<GuestAgeing> ReservationAgeing { get; set; }
        public mAgeing[] DebtorAgeing { get; set; }
        public List<Debtors> Debtors { get; set; }
        public bool Saved { get; set; }
    }
}
