/*
 * A division within a country, linked by CountryID and listed in OnlineCountryModel.Divisions.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineDivisionModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int CountryID { get; set; }
    }
}
