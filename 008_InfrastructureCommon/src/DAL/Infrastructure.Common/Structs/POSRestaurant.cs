/*
 * Value type describing a POS restaurant link: its ID, tablet name, code, key and auth strings, a
 * product ID and name, and LightSpeed JWT and location strings.
 */
namespace Infrastructure.Common.Structs
{
    public struct POSRestaurant
    {
        public int POSRestaurantID { get; set; }
        public string TabletPOSName { get; set; }
        public string TabletPOSCode { get; set; }

        public string TabletPOSKey { get; set; }

        public string TabletPOSAuth { get; set; }

        public int ProductID { get; set; }

        public string ProductName { get; set; }

        public string LightSpeedJWT { get; set; }

        public string LightSpeedBusinessLocationID { get; set; }
    }
}
