/*
 * Describes a country by ID, name and codes, with optional lists of its divisions and cities.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineCountryModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool HasDivisions { get; set; }

        /// <summary>
        /// Divisions and Cities have no initialiser and stay null until assigned, whatever
        /// HasDivisions says.
        /// </summary>
        public List<OnlineDivisionModel> Divisions { get; set; }
        public List<OnlineCityModel> Cities { get; set; }
        public string ProvinceStateString { get; set; }
        public string Alpha2Code { get; set; }
        public string Alpha3Code { get; set; }
        public int Code { get; set; }
    }
}
