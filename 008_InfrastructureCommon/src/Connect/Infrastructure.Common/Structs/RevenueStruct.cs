/*
 * Amounts for one revenue ID and date, held as confirmed and provisional decimal arrays whose
 * lengths this type does not fix.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct RevenueStruct
    {
        public int RevenueID { get; set; }
        public DateTime RevenueDate { get; set; }
        public Decimal[] ConfirmedAmounts { get; set; }
        public Decimal[] ProvisionalAmounts { get; set; }
    }
}
