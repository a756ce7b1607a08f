/*
 * BDCOpportunity holds one opportunity's ID, category, title, description, instructions, CTA, URL,
 * image bytes and destination API, implementation and action strings, tied to a channel property
 * and venue.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace Infrastructure.Common.Structs
{
    public class BDCOpportunity
    {
        public int ChannelPropertyID { get; set; }
        public string OpportunityID { get; set; }
        public string Category { get; set; }
        public string Title { get; set; }
        public int VenueID { get; set; }
        public string Description { get; set; }
        public string Instructions { get; set; }
        public string CTA { get; set; }
        public string URL { get; set; }
        public byte[] Image { get; set; }
        public string DestinationAPI { get; set; }
        public string Implementation { get; set; }
        public string Action { get; set; }

        /// <summary>
        /// Null until assigned; holds BDCOppCategory entries.
        /// </summary>
        public List<BDCOppCategory> Categories { get; set; }
    }
}
