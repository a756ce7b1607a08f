/*
 * A cut-down counterpart of VenueInfo holding name, physical address, capacity, starting prices,
 * short description, directions and images. Each member has the same name and type as a member of
 * VenueInfo. It leaves out the postal address, contacts, colours, policies and payment settings,
 * so an instance carries none of those. Like VenueInfo, it starts with nulls and zeros.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct VenueInfoFiltered
    {
        public int VenueID { get; set; }
        public int Rooms { get; set; }
        public string Name { get; set; }
        public string Website { get; set; }
        public string PhysicalAddress { get; set; }
        public string PhysicalProv { get; set; }
        public string PhysicalCode { get; set; }
        public string PhysicalCity { get; set; }
        public int PhysicalCountryID { get; set; }
        public int MaxGuests { get; set; }
        public List<string> Location { get; set; }
        public string VenueType { get; set; }
        public decimal SinglesFrom { get; set; }
        public decimal SharingFrom { get; set; }
        public decimal DormsFrom { get; set; }
        public int StarGrading { get; set; }
        public string WebDescriptionShort { get; set; }
        public string Directions { get; set; }
        public byte[] LogoImage { get; set; }
        public byte[] MainImage { get; set; }
        public byte[] SmallImage { get; set; }
        public byte[] RoomsImage { get; set; }
        public byte[] FacilitiesImage { get; set; }
    }
}
