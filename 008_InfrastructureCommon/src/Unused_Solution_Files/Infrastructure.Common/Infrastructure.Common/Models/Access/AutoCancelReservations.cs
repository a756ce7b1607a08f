/*
 * Settings for automatic reservation cancellation in two stages, a warning and then a
 * cancellation. Each stage has a day count, SMS and email switches, and a subject and message.
 */
namespace Infrastructure.Common.Models
{
    public class AutoCancelReservationsModel
    {
        public int AutoCancelID { get; set; } = -1;
        /// <summary>
        /// ByCreatedDate and both email switches default to true. Both SMS switches default to
        /// false, and both day counts default to 0.
        /// </summary>
        public bool ByCreatedDate { get; set; } = true;
        public int WarningDays { get; set; }
        public bool WarningSMS { get; set; }
        public string WarningSubject { get; set; } = "";
        public string WarningMessage { get; set; } = "";
        public bool WarningEmail { get; set; } = true;
        public int CancelDays { get; set; }
        public bool CancelSMS { get; set; }
        public string CancelSubject { get; set; } = "";
        public string CancelMessage { get; set; } = "";
        public bool CancelEmail { get; set; } = true;
        public bool Saved { get; set; }
    }
}
