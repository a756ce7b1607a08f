/*
 * Wraps one nested struct describing a reservation report: which reservation and venue, its new
 * departure date and total, the report kind from ReportType, and two flags.
 */
using Infrastructure.Common.Enums;
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineBDCReportingAPIModel
    {
        public struct BComReports
        {
            public string WebResNumber { get; set; }
            public int ReservationID { get; set; }
            public int VenueID { get; set; }
            public DateTime NewDateDepart { get; set; }
            public decimal NewTotal { get; set; }
            public BookingComReportType ReportType { get; set; }
            public bool WaiveNoShowFees { get; set; }
            public bool DoGroup { get; set; }
        }
    }
}
