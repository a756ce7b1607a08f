/*
 * Holds a raw response string, lists of new reservations, room infos and venues, and a Response
 * flag; every list stays null until assigned.
 */
using Infrastructure.Common.PMS2WEB.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct GetSuReservations
    {
        public string ResponseText { get; set; }
        public List<OnlineReservationModel> NewResArray { get; set; }
        public List<OnlineRoomTypeModel.RoomInfo> RoomInfos { get; set; }
        public List<APIVenue> Venues { get; set; }
        public bool Response { get; set; }
    }
}
