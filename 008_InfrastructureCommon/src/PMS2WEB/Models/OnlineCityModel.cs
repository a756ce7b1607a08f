/*
 * A city linked by ID to a province and a country; its Name starts as null.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineCityModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int ProvinceID { get; set; }
        public int CountryID { get; set; }
    }
}
