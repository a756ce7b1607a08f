/*
 * Bundles bed and room occupancy series, each a list of dated points, with a list of table rows.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct OccGraphReportData
    {
        public List<OccGraphItem> BedItems { get; set; }
        public List<OccGraphItem> RoomItems { get; set; }
        public List<OccGraphTableItem> TableItems { get; set; }

    }
}
