/*
 * Describes a split of listed transactions across several accounts for one reservation.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct SplitTransData
    {
        public struct SplitBillAccounts
        {
            public int ContactID { get; set; }
            public int AccountID { get; set; }
            public decimal SplitValue { get; set; }
        }

        public int ReservationID { get; set; }
        public List<SplitBillAccounts> BillAccounts { get; set; }
        /// <summary>
        /// Percentage is one flag for the whole split, not one per account.
        /// </summary>
        public bool Percentage { get; set; }
        public List<int> TransactionIDs { get; set; }


    }
}
