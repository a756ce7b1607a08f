/*
 * Holds one referral source with its channel and venue IDs. ToString returns Name alone, so the
 * referral appears as its name wherever it is displayed.
 */
namespace Infrastructure.Common.PMS2WEB.Models {

    public class OnlineReferralModel {
        public int ChannelID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public int ReferralID { get; set; } = -1;
        public bool Saved { get; set; }
        public int VenueID { get; set; } = -1;

        public override string ToString() {
            return Name;
        }
    }
}
