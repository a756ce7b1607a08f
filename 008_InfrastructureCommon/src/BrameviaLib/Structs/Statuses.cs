/*
 * Deposit settings for one reservation. DepositPercentage is a float while DepositAmount is a
 * decimal, so combining the two needs an explicit cast.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct ReservationDepositValues
    {
        public int ReservationID { get; set; }
        public DateTime DepositDate { get; set; }
        public float DepositPercentage { get; set; }
        public decimal DepositAmount { get; set; }
        public bool CustomDeposit { get; set; }
        public int VenueID { get; set; }
        public int DepositDateType { get; set; }
        public int DepositNoDays { get; set; }
    }
}
