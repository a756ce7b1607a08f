/*
 * Holds a new and an old reservation together with their venue, log type, channel name and a
 * Response flag.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct FunctionsSaveRes
    {
        public OnlineReservationModel NewRes { get; set; }
        public OnlineReservationModel OldRes { get; set; }
        public APIVenue Venue { get; set; }
        public LordaliaLogType LogType { get; set; }
        public string ChannelName { get; set; }
        public bool Response { get; set; }
    }
}
