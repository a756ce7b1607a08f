/*
 * Holds one product type's channel, venue, price, quantity limit, levy and tax settings. Its only
 * logic is ToString, which joins Type and Description into one display string.
 */
namespace Infrastructure.Common.PMS2WEB.Models {
    public class OnlineProductTypeModel {
        /// <summary>
        /// New instances start with -1 in ChannelID, ProductTypeID and VenueID, a MaxQuantity of 1
        /// and Taxed set to true.
        /// </summary>
        public int ChannelID { get; set; } = -1;
        public string Description { get; set; } = string.Empty;
        public bool Levy1Applied { get; set; }
        public string Levy1Name { get; set; } = string.Empty;
        public bool Levy2Applied { get; set; }
        public string Levy2Name { get; set; } = string.Empty;
        public int MaxQuantity { get; set; } = 1;
        public decimal Price { get; set; }
        public int ProductsAllocated { get; set; }
        public int ProductTypeID { get; set; } = -1;
        public bool Saved { get; set; }
        public bool Taxed { get; set; } = true;
        public string Type { get; set; } = string.Empty;
        public int VenueID { get; set; } = -1;

        /// <summary>
        /// Gives "Type - Description", e.g. Room and Sea view give "Room - Sea view"; with both
        /// empty it still returns " - ".
        /// </summary>
        public override string ToString() {
            return Type + " - " + Description;
        }
    }
}
