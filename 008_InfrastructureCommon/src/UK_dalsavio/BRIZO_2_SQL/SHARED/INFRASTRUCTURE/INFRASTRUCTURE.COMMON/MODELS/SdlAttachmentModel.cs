/*
 * Holds one file attached to an account, reservation, tab, contact or user, as bytes or as string
 * data; each link ID starts at -1.
 */
using Infrastructure.Common.Utilities;
using System;

namespace Infrastructure.Common.Models
{
    public class SdlAttachmentModel
    {
        public int AccountID { get; set; } = -1;
        public string FileName { get; set; } = string.Empty;
        public byte[] FileData { get; set; }
        /// <summary>
        /// Set separately and not derived from FileData, so whoever fills the bytes must keep the
        /// two in step.
        /// </summary>
        public int FileDataLength { get; set; }
        public int AttachmentID { get; set; } = -1;
        public string StringData { get; set; } = string.Empty;
        public int ReservationID { get; set; } = -1;
        public int PosTabID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public int UserID { get; set; } = -1;
        /// <summary>
        /// Stamped from Methods.GetCurrentDate as each instance is constructed.
        /// </summary>
        public DateTime DateCreated { get; set; } = Methods.GetCurrentDate();
        public bool Saved { get; set; }
    }
}
