/*
 * Describes a conference room booking for a venue, with guest counts, dates, start and end times,
 * and links to a rate, an account, an agent, a user and a product.
 */
using Infrastructure.Common.Utilities;
using System;

namespace Infrastructure.Common.Models
{
    public class BrameviaConferenceReservationModel
    {
        public BrameviaConferenceReservationModel() {}
        /// <summary>
        /// Sets only the venue and the two time strings; every other property keeps its
        /// initialiser, because initialisers run before this constructor body.
        /// </summary>
        public BrameviaConferenceReservationModel(int pVenueID, string pStartTime, string pEndTime)
        {
            VenueID = pVenueID;
            StartTime = pStartTime;
            EndTime = pEndTime;
        }

        public int ConferenceReservationID { get; set; } = -1;
        public int ConfResID { get; set; } = -1;
        public int RateNameID { get; set; } = -1;
        public int OtherAccID { get; set; } = -1;
        public int AgentID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public int VenueID { get; set; }
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        /// <summary>
        /// All three dates are taken from Methods.GetCurrentDate when the instance is created, so
        /// arrival and departure start at the current date rather than at DateTime.MinValue.
        /// </summary>
        public DateTime DateCreated { get; set; } = Methods.GetCurrentDate();
        public DateTime DateArrival { get; set; } = Methods.GetCurrentDate();
        public DateTime DateDeparture { get; set; } = Methods.GetCurrentDate();
        /// <summary>
        /// The times are kept as strings and stay null when the parameterless constructor is used.
        /// </summary>
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public bool IsActive { get; set; } = true;
        public bool IsConfRoom { get; set; } = true;
        public bool Saved { get; set; }
    }
}
