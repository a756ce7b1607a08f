/*
 * Boolean flags for each totals line, all false by default, plus a list of levy IDs. PrintedLevies
 * is null in a default instance, so it must be created before IDs are added, and struct copies
 * share the same list.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct TotalSectionStruct
    {
        public bool TotCharges;
        public bool TotGratuity;
        public bool TotDiscount;
        public bool TotInvTax;
        public bool TotIncl;
        public bool TotInvPayOuts;
        public bool TotPayments;
        public bool BalanceDue;
        public bool AmountIncludes;
        /// <summary>
        /// The current printed levies ID's that are printed
        /// </summary>
        public List<int> PrintedLevies;
        public bool Change;
    }
}
