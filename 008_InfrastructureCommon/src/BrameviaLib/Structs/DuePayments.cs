/*
 * One transaction row: its ID, a payment flag, creation time, comments and a decimal amount that
 * avoids binary rounding.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct UnallocatedPayments
    {
        public int mTransactionID { get; set; }
        public bool mIsPayment { get; set; }
        public DateTime mDateCreated { get; set; }
        public string mComments { get; set; }
        public decimal mAmount { get; set; }
    }
}
