/*
 * Bundles reservations with their venue and channel ID; SavedReservations is a second list that
 * stays null until assigned.
 */
using Infrastructure.Common.PMS2WEB.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct FunctionSaveReservations
    {
        public List<OnlineReservationModel> Reservations { get; set; }
        public APIVenue Venue { get; set; }
        public int ChannelID { get; set; }
        public List<OnlineReservationModel> SavedReservations { get; set; }
    }
}
