namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents details of a language.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Gets or sets the locale used for the language on Airbnb.
        /// </summary>
        public string AirbnbLocale { get; set; }

        /// <summary>
        /// Gets or sets the 2-letter alphabet code of the language.
        /// </summary>
        public string Alpha2Code { get; set; }

        /// <summary>
        /// Gets or sets the 3-letter alphabet code of the language.
        /// </summary>
        public string Alpha3Code { get; set; }

        /// <summary>
        /// Gets or sets the ID of the language.
        /// </summary>
        public int LanguageID { get; set; }

        /// <summary>
        /// Gets or sets the name of the language.
        /// </summary>
        public string Name { get; set; }
    }
}
