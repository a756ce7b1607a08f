/*
 * A language with an ID, a name, two- and three-letter codes and an Airbnb locale string.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineLanguageModel
    {
        public int LanguageID { get; set; }
        public string Name { get; set; }
        public string Alpha2Code { get; set; }
        public string Alpha3Code { get; set; }
        public string AirbnbLocale { get; set; }
    }
}
