/*
 * Records one piece of correspondence sent for a reservation, keeping the recipients both as a
 * list and as a single string.
 */
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class ReservationsCorrespondenceLogModel
    {
        public int LogEntryID { get; set; } = -1;
        public int ReservationID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        public string UserName { get; set; } = string.Empty;
        public string DocumentName { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty list; SentToEmailStr is a separate field and is not built from this
        /// list here.
        /// </summary>
        public List<string> SentToEmail { get; set; } = new List<string>();
        /// <summary>
        /// Defaults to 1, and its text form is kept separately in MethodStr.
        /// </summary>
        public int Method { get; set; } = 1;
        public string EmailBody { get; set; } = string.Empty;
        public DateTime SentDate { get; set; } = Methods.GetCurrentDate();
        public string SentToEmailStr { get; set; } = string.Empty;
        public string MethodStr { get; set; } = string.Empty;
    }
}
