/*
 * Records a bilker entry tied to a contact and a venue; its string fields start empty rather than
 * null, and its IDs start at 0.
 */
namespace Infrastructure.Common.Models
{
    public class BrameviaBilkersModel
    {
        public int BilkerID { get; set; } 
        public int ContactID { get; set; } 
        public string VenueName { get; set; } = string.Empty;
        public int VenueID { get; set; } 
        public string ContactDetail { get; set; } = string.Empty;
        public string CaseNumber { get; set; } = string.Empty;
        public string Offence { get; set; } = string.Empty;
        public bool Saved { get; set; }
     }
}
