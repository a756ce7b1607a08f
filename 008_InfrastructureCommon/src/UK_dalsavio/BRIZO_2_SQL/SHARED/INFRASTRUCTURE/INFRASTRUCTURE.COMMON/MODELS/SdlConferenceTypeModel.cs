/*
 * Holds a venue's conference type: ID, name, venue and an active flag that starts true.
 */
namespace Infrastructure.Common.Models
{
    public class SdlConferenceTypeModel
    {
        public int ConferenceTypeID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; } = true;
        public int VenueID { get; set; }
        public bool Saved { get; set; }
    }
}
