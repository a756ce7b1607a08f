/*
 * Value type holding an agent account's ID, name and email together with a venue ID and venue
 * name.
 */
namespace Infrastructure.Common.Structs
{
    using Infrastructure.Common;

    //---------------------------------------------------------------------------------
    public struct OnlinePortalAgentAuthStruct
    {
    
        public int AccountID { get; set; }
        public string AccountName { get; set; }
        public int VenueID { get; set; }
        public string VenueName { get; set; }
        public string AccountEmail { get; set; }
    }
}
