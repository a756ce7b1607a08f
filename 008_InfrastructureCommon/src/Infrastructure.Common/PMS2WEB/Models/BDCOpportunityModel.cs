/*
 * Holds one opportunity record tied to a venue and channel property, with text fields, an optional
 * raw image and named categories. Nothing has an initializer, so strings, the list and Image start
 * null and both IDs start at 0.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class BDCOpportunityModel
    {
        public string OpportunityID { get; set; }
        /// <summary>
        /// Each entry wraps one CategoryName; this list is separate from the single Category
        /// string, and nothing here keeps the two in step.
        /// </summary>
        public List<BDCOppCategoryModel> Categories { get; set; }
        public string Category { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Instructions { get; set; }
        public string CTA { get; set; }
        public string URL { get; set; }
        public string DestinationAPI { get; set; }
        public string Implementation { get; set; }
        public byte[] Image { get; set; }
        public string Action { get; set; }

        public int VenueID { get; set; }
        public int ChannelPropertyID { get; set; }
    }

    public class BDCOppCategoryModel
    {
        public string CategoryName { get; set; }
    }
}
