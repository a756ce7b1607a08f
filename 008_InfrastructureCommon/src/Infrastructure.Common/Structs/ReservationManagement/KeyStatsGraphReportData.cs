/*
 * Bundles the key stats report: two graph series of name/amount items and a list of table rows.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct KeyStatsGraphReportData
    {
        public List<KeyStatsGraphItem> Graph1Items { get; set; }
        public List<KeyStatsGraphItem> Graph2Items { get; set; }
        public List<KeyStatsGraphTableItem> TableItems { get; set; }

    }
}
