/*
 * Packs a Newtonsoft JObject log with its venue ID and log type into one value.
 */
using Infrastructure.Common.Enums;
using Newtonsoft.Json.Linq;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct AddActivityLog
    {
        public JObject Log { get; set; }
        public int VenueID { get; set; }
        public LordaliaLogType LogType { get; set; }
    }
}
