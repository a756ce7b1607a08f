/*
 * Holds one attraction for a venue: a name, a type and a decimal distance, whose unit is a text
 * field that defaults to "kilometers"; the ID starts at -1 and the attraction starts active.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class SdlAttractionsModel
    {
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string DistanceUnit { get; set; } = "kilometers";
        public int VenueID { get; set; }
        public decimal Distance { get; set; } = 0.00m;
        public int AttractionID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public int ChannelPropertyID { get; set; } = -1;
        public bool Saved { get; set; }
    }
}
