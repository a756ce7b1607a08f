/*
 * A venue and its reservations, with a Type string and a receiving address; this struct does not
 * fix which Type values are allowed.
 */
using Infrastructure.Common.PMS2WEB.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct SendFunctionEmail
    {
        public APIVenue Venue { get; set; }
        public List<OnlineReservationModel> Reservations { get; set; }
        public string Type { get; set; }
        public string ReceivingAddress { get; set; }
    }
}
