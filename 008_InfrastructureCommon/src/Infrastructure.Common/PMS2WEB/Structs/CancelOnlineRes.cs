/*
 * Carries a reservation, its venue, add-ons, interface user and log type, plus a Response flag.
 * Because this is a struct, a Response set on a copy is lost unless the value is returned or
 * passed by ref.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.PMS2WEB.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct CancelOnlineRes
    {
        public OnlineReservationModel Reservation { get; set; }
        public APIVenue Venue { get; set; }
        public List<OnlineReservationModel.AddOn> Addons { get; set; }
        public int InterfaceUserID { get; set; }
        public LordaliaLogType LogType { get; set; }
        public bool Response { get; set; }
    }
}
