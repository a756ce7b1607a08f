/*
 * Names a reservation, contact and account plus the TransactionIDs to reallocate; the list is null
 * until set.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ReAllocateTransData
    {
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public bool IsConference { get; set; }
        public List<int> TransactionIDs { get; set; }
    }
}
