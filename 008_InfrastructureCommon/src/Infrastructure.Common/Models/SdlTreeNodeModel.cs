/*
 * Represents one node in a venue's tree, with parent and child links, optional product type,
 * product or package rate references, and display settings such as Seq, image indexes and
 * PruneValue. The venue, parent and reference IDs default to -1 rather than 0.
 */
namespace Infrastructure.Common.Models
{
    public class SdlTreeNodeModel
    {
        public int TreeNodeID { get; set; }
        public int VenueID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int ParentNode { get; set; } = -1;
        public int ChildNode { get; set; }
        public int ProductTypeID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public int PackageRateNameID { get; set; } = -1;
        public bool Error { get; set; }
        public int Seq { get; set; }
        public char PruneValue { get; set; } = '1';
        public short ImageIndex { get; set; }
        public short HoldImageIndex { get; set; }
        public int AppsNotAllowed { get; set; }
        public bool Saved { get; set; }

        public SdlTreeNodeModel()
        {            
        }

        /// <summary>
        /// Sets only VenueID. Every other member keeps its initializer, so ParentNode,
        /// ProductTypeID, ProductID and PackageRateNameID stay -1 and PruneValue stays '1'.
        /// </summary>
        public SdlTreeNodeModel(int pVenueID)
        {
            this.VenueID = pVenueID;
        }
    }
}
