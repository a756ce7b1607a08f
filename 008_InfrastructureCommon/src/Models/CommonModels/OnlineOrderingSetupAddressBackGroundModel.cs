/*
 * Holds a background image: its ID (starting at -1), a base64 string and a changed flag.
 */
namespace Infrastructure.Common.Models
{
    public class OnlineOrderingSetupAddressBackGroundModel
    {
        public int BackGroundImageID { get; set; } = -1;
        public string Base64Image { get; set; }
        public bool ImageChanged { get; set; }
    }
}
