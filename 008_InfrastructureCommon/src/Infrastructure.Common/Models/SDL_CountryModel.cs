/*
 * Holds a country with its divisions and cities; the constructor creates neither list, so both
 * stay null until a caller assigns them.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdlCountryModel
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public int Code { get; set; }

        public bool HasDivisions { get; set; }
        
        public string ProvStateStr { get; set; }

        public List<SdlDivisionModel> Divisions { get; set; }

        public List<SdlCityModel> Cities { get; set; }
        public SdlCountryModel()
        {
        }
    }
}
