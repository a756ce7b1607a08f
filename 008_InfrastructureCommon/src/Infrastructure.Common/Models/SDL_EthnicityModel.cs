/*
 * Holds one ethnicity entry; its ID defaults to 0 and IsActive to false, unlike the models whose
 * IDs start at -1.
 */
namespace Infrastructure.Common.Models
{
    public class SdlEthnicityModel
    {
        public int EthnicityID { get; set; }

        public string Name { get; set; } = string.Empty;

        public bool IsActive { get; set; }

        public bool Saved { get; set; }
        public SdlEthnicityModel() { }
    }
}
