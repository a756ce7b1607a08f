/*
 * Record of one sent message: its text, sender user name, category, delivery and read flags, an
 * Sid string and the target phone number.
 */
using System;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public class CommunicationModel
    {
        public int CommunicationID { get; set; }
        public string Message { get; set; } = "";
        public string UserName { get; set; }
        /// <summary>
        /// DateSent defaults to Methods.GetCurrentDate() at construction. Message starts empty, but
        /// the other strings start null.
        /// </summary>
        public DateTime DateSent { get; set; } = Methods.GetCurrentDate();
        public int CategoryID { get; set; }
        public string CategoryName { get; set; }
        public bool Delivered { get; set; }
        public bool Read { get; set; }
        public string Sid { get; set; }
        public string TelNumber { get; set; }
    }
}
