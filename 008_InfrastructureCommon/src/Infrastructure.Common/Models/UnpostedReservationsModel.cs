/*
 * Carries a reservation's folio, guest and group names, arrival and departure dates, an error
 * message and a posting stage number.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class UnpostedReservationsModel
    {
        public int Folio { get; set; }

        public string GuestName { get; set; }

        public string GroupName { get; set; }

        public DateTime Arrival { get; set; }

        public DateTime Departure { get; set; }

        public string Error { get; set; }

        public int PostingStage { get; set; }
    }
}
