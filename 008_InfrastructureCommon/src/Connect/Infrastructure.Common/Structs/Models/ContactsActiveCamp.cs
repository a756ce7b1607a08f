/*
 * Links a contact ID to its ActiveCampaignID string.
 */
namespace Infrastructure.Common.Structs
{
    public struct ContactsActiveCamp
    {
        public string ActiveCampaignID { get; set; }
        public int ContactID { get; set; }
    }
}
