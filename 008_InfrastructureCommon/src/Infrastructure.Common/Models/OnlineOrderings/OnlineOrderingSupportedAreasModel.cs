/*
 * Carries four string lists of supported countries, provinces, cities and suburbs; each list
 * starts empty rather than null.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class OnlineOrderingSupportedAreasModel
    {
        public List<string> Countries { get; set; } = new List<string>();

        public List<string> Provinces { get; set; } = new List<string>();

        public List<string> Cities { get; set; } = new List<string>();

        public List<string> Suburbs { get; set; } = new List<string>();
    }
}
