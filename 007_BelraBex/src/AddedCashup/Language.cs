namespace BelraBex
{
    /// <summary>
    /// The program's English texts in the language the venue's data is kept in
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// An English text of the program (the cash-up's department, category and type names) as the venue's data
        /// holds it: the data and the program's texts are English (the database keeps no translations, SdlLanguages
        /// only lists the guests' languages), so the text stays as it is; no text gives an empty one
        /// </summary>
        public static string EnglishToLanguage(this string pEnglishText)
        {
            return pEnglishText ?? string.Empty;
        }
    }
}
