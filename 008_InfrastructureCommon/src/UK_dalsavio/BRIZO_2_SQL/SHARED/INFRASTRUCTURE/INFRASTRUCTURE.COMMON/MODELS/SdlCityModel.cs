/*
 * Holds a city's ID and name with the IDs of its province and country.
 */
namespace Infrastructure.Common.Models
{
    public class SdlCityModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int ProvinceID { get; set; }
        public int CountryID { get; set; }
    }
}
