/*
 * Holds one restaurant's venue and channel property links, its name, opening hours for each
 * weekday, breakfast and dinner flags, and a cuisine list.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdlRestaurantModel
    {
        public int RestaurantID { get; set; } = -1;
        public int VenueID { get; set; }
        public int ChannelPropertyID { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Each day's From and To hours are free-form strings that default to empty; no time format
        /// or ordering between From and To is checked here.
        /// </summary>
        public string MonHoursFrom { get; set; } = string.Empty;
        public string MonHoursTo { get; set; } = string.Empty;
        public string TueHoursFrom { get; set; } = string.Empty;
        public string TueHoursTo { get; set; } = string.Empty;
        public string WedHoursFrom { get; set; } = string.Empty;
        public string WedHoursTo { get; set; } = string.Empty;
        public string ThurHoursFrom { get; set; } = string.Empty;
        public string ThurHoursTo { get; set; } = string.Empty;
        public string FriHoursFrom { get; set; } = string.Empty;
        public string FriHoursTo { get; set; } = string.Empty;
        public string SatHoursFrom { get; set; } = string.Empty;
        public string SatHoursTo { get; set; } = string.Empty;
        public string SunHoursFrom { get; set; } = string.Empty;
        public string SunHoursTo { get; set; } = string.Empty;
        public bool OffersBreakfast { get; set; }
        public bool OffersDinner { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so cuisines can be added without creating the
        /// list first.
        /// </summary>
        public List<string> CuisinesProvided { get; set; } = new List<string>();
        public bool Saved { get; set; }
    }
}
