/*
 * Filters a cash-up report by user IDs, cash-up IDs and a terminal number.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public partial struct CashupReportDataPosting
    {
        public List<int> UserIDs { get; set; }
        public List<int> CashupIDs { get; set; }
        public string TerminalNo { get; set; }
    }
}
