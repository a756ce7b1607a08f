using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Fills a contact's variables into a text the venue writes for its guests (the pre-check-in text).
    /// </summary>
    public static class VariableClass
    {
        /// <summary>
        /// pText with the contact's variables filled in: #Firstname and #Lastname (the message variables of the SMS and
        /// the automated correspondence); without a contact the text is returned as it is.
        /// </summary>
        public static string DoPreCheckInVariables(SdlContactModel pContact, string pText)
        {
            string text = pText ?? string.Empty;
            if (pContact == null)
            {
                return text;
            }

            text = text.Replace("#Firstname", pContact.Firstname ?? string.Empty);
            text = text.Replace("#Lastname", pContact.Lastname ?? string.Empty);
            return text;
        }
    }
}
