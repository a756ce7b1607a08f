using Newtonsoft.Json.Linq;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class EfrisESDInterface
    {
        /// <summary>
        /// Whether the EFRIS server (the venue's ESDHostName and ESDPort) answers: asks it for its time (T101,
        /// GetServerTime). pOkay is set to whether it answered; the message says the server time, or why it failed.
        /// </summary>
        public static string Status(ref bool pOkay)
        {
            SdlVenueInfoModel activeVenue = GarletorCache.ActiveVenue;
            JObject dataDescription = new JObject()
            {
                { "codeType", 0 },
                { "encryptCode", 1 },
                { "zipCode", 0 },
            };
            string message;
            JObject result = doRequest(new JObject()
            {
                { "content", null },
                { "dataDescription", dataDescription },
            }, activeVenue, GarletorCache.Interfaces, getUserName(activeVenue.InterfaceUserID), InterfaceCode.GetServerTime, out message);

            if (result == null)
            {
                pOkay = false;
                return string.IsNullOrEmpty(message)
                    ? "No answer from the EFRIS server at " + GarletorCache.Interfaces.ESDHostName + ":" + GarletorCache.Interfaces.ESDPort + "."
                    : message;
            }

            pOkay = true;
            JToken currentTime = result["currentTime"];
            return currentTime == null || string.IsNullOrEmpty(currentTime.ToString())
                ? "The EFRIS server is online."
                : "The EFRIS server is online. Server time: " + currentTime.ToString();
        }
    }
}
