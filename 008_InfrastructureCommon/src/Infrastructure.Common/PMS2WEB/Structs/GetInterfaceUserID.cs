/*
 * Pairs a venue and log type with InterfaceUserID and Response fields, which start at 0 and false.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct GetInterfaceUserID
    {
        public int VenueID { get; set; }
        public LordaliaLogType LogType { get; set; }
        public int InterfaceUserID { get; set; }
        public bool Response { get; set; }
    }
}
