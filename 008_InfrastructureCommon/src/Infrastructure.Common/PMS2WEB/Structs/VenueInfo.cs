/*
 * Collects a venue's full profile in one value: postal and physical addresses, admin and technical
 * contacts, descriptions, policies, location, prices, images, website colours and payment
 * settings. As a struct with no initializers, its strings, lists and byte arrays start null, its
 * numbers start at 0 and its colours start empty. Copies are separate values, so changing a field
 * on a copy leaves the original unchanged. The lists and image arrays are still shared between
 * copies.
 */
using Infrastructure.Common.Models;
using System.Collections.Generic;
using System.Drawing;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct VenueInfo
    {
        public int VenueID { get; set; }
        public int Rooms { get; set; }
        public string Name { get; set; }
        public string Website { get; set; }
        public string PostalAddress { get; set; }
        public string PostalProv { get; set; }
        public string PostalCode { get; set; }
        public string PostalCity { get; set; }
        public int PostalCountryID { get; set; }
        public string PhysicalAddress { get; set; }
        public string PhysicalProv { get; set; }
        public string PhysicalCode { get; set; }
        public string PhysicalCity { get; set; }
        public int PhysicalCountryID { get; set; }

        public string AdminLastname { get; set; }
        public string AdminFirstname { get; set; }
        public string AdminCell { get; set; }
        public string AdminTell { get; set; }
        public string AdminFax { get; set; }
        public string AdminEmail { get; set; }

        /// <summary>
        /// Technical contact fields are spelled Techical; code that names them must use that
        /// spelling exactly, and renaming them changes any serialized names.
        /// </summary>
        public string TechicalLastname { get; set; }
        public string TechicalFirstname { get; set; }
        public string TechicalCell { get; set; }
        public string TechicalTell { get; set; }
        public string TechicalFax { get; set; }
        public string TechicalEmail { get; set; }

        public int MaxGuests { get; set; }
        /// <summary>
        /// Location is a list of strings; there is no single location field.
        /// </summary>
        public List<string> Location { get; set; }
        public string VenueType { get; set; }
        /// <summary>
        /// Starting prices for single, sharing and dorm stays are decimals and start at 0.
        /// </summary>
        public decimal SinglesFrom { get; set; }
        public decimal SharingFrom { get; set; }
        public decimal DormsFrom { get; set; }
        public string ChildPolicy { get; set; }
        public int StarGrading { get; set; }
        public string WebDescriptionShort { get; set; }
        public string TermsAndConditions { get; set; }
        public string Attractions { get; set; }
        public string EventsActivities { get; set; }
        public List<string> FacilitiesProvided { get; set; }
        public string LanguagesSpoken { get; set; }
        public string TimeArrive { get; set; }
        public string TimeDepart { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Directions { get; set; }
        public string WebCancellationPolicy { get; set; }
        public string DistFromAirport { get; set; }
        public string AirportName { get; set; }

        public List<string> ExtWebsites { get; set; }

        /// <summary>
        /// Each image is a raw byte array, null until loaded; no format is recorded with it.
        /// </summary>
        public byte[] LogoImage { get; set; }
        public byte[] MainImage { get; set; }
        public byte[] SmallImage { get; set; }
        public byte[] RoomsImage { get; set; }
        public byte[] FacilitiesImage { get; set; }

        /// <summary>
        /// DepositPercentage is a float, unlike the decimal prices above.
        /// </summary>
        public float DepositPercentage { get; set; }

        /// <summary>
        /// Colours use System.Drawing.Color, whose default value equals Color.Empty, so IsEmpty is
        /// true until a colour is set.
        /// </summary>
        public Color WebsiteBackgroundColor { get; set; }
        public Color WebsitePanelColor { get; set; }
        public Color WebsitePanelFontColor { get; set; }
        public Color WebsiteGridHeaderColor { get; set; }
        public Color WebsiteGridHeaderFontColor { get; set; }
        public Color WebsiteButtonBackgroundColor { get; set; }
        public Color WebsiteButtonFontColor { get; set; }
        public Color WebsiteButtonHoverBackgroundColor { get; set; }
        public Color WebsiteButtonHoverFontColor { get; set; }

        /// <summary>
        /// Six Loaded flags sit beside the colours: background, venue name, panel, panel font, grid
        /// header and grid header font. The button colours have no flag, and there is no venue name
        /// colour field.
        /// </summary>
        public bool WebsiteBackgroundColorLoaded { get; set; }
        public bool WebsiteVenueNameColorLoaded { get; set; }
        public bool WebsitePanelColorLoaded { get; set; }
        public bool WebsitePanelFontColorLoaded { get; set; }
        public bool WebsiteGridHeaderColorLoaded { get; set; }
        public bool WebsiteGridHeaderFontColorLoaded { get; set; }

        public string BookingComVenueName { get; set; }
        /// <summary>
        /// The company ID is a long, wider than the int IDs above.
        /// </summary>
        public long PayGateCompanyID { get; set; }
        /// <summary>
        /// SaveCancelAsNoShow is a plain flag that is false by default.
        /// </summary>
        public bool SaveCancelAsNoShow { get; set; }
        public string PayGatePassword { get; set; }

    }
}
