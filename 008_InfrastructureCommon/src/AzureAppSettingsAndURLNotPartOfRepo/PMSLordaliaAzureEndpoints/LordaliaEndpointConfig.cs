/*
 * Holds the service endpoint addresses as static strings shared across the process. Initialize
 * fills them once from a LordaliaEndpointManager settings object, and until then each reads as an
 * empty string.
 */
using System.IO;

namespace AzurePortal
{
    public class LordaliaEndpointConfig
    {
        public static string SHDAPI { get; set; } = string.Empty;
        public static string PMS2WEBAPI { get; set; } = string.Empty;
        public static string LogsAPI { get; set; } = string.Empty;
        public static string LordaliaAPI { get; set; } = string.Empty;
        public static string ShortUrlAPI { get; set; } = string.Empty;
        public static string GOS { get; set; } = string.Empty;
        public static string EGuest { get; set; } = string.Empty;

        public static string DocumentViewer { get; set; } = string.Empty;

        /// <summary>
        /// Initializes all endpoint values in sequence
        /// Must be called before trying to read any endpoint value
        /// </summary>
        public static void Initialize(LordaliaEndpointManager pSettings)
        {
            // A null settings object throws before any property is written, so earlier values
            // stay. Values are copied unchecked, so a null property in the settings replaces the
            // empty-string default with null.
            if (pSettings == null) throw new FileLoadException("Could not properly load App-Settings for APIEndpoints");

            SHDAPI = pSettings.SHDAPI;
            PMS2WEBAPI = pSettings.PMS2WEBAPI;
            LogsAPI = pSettings.LogsAPI;
            LordaliaAPI = pSettings.LordaliaAPI;
            ShortUrlAPI = pSettings.ShortUrlAPI;
            GOS = pSettings.GOS;
            EGuest = pSettings.EGuest;
            DocumentViewer = pSettings.DocumentViewer;
        }
    }
}
