/*
 * Holds a division tied to a country by CountryID, with a Cities list that stays null until
 * assigned.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdlDivisionModel
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int CountryID { get; set; }

        public List<SdlCityModel> Cities { get; set; }

        public SdlDivisionModel()
        {
        }
    }
}
