/*
 * Holds a booking being built before it is saved, with its rooms in Rooms. Ids default to -1 and
 * strings to empty, so unset values can be told apart from 0 and null checks are not needed.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class TempBookingModel
    {
        /// <summary>
        /// -1 marks a booking that has no stored id yet. Code that tests for a new booking should
        /// compare against -1, not 0.
        /// </summary>
        public int BookingID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        /// <summary>
        /// Set when each instance is constructed, in local time, not when the booking is stored.
        /// </summary>
        public DateTime DateCreated { get; set; } = DateTime.Now;
        public string ReferenceNumber { get; set; } = string.Empty;

        public int FromVenueID { get; set; } = -1;
        public int FromChannelID { get; set; } = -1;
        public int AccountID { get; set; } = -1;
        public int AgentID { get; set; } = -1;
        /// <summary>
        /// The decimals have no default, so they start at 0.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal DepositAmount { get; set; }

        public bool PayLater { get; set; }

        /// <summary>
        /// Starts as an empty list, unlike TempRoomModel's Guests and Extras, which start null.
        /// </summary>
        public List<TempRoomModel> Rooms { get; set; } = new List<TempRoomModel>();

        public string VCSTerminal { get; set; } = string.Empty;
        public string BookedByName { get; set; } =  string.Empty;
        public string FromGoogleSite { get; set; } = string.Empty;
        public int CreatedByAgentID { get; set; } = -1;
        public int CreatedByOnlinePortalUserID { get; set; } = -1;
        public int AutoCancelID { get; set; } = -1;
        public decimal CommissionPerc { get; set; }
        public decimal CommissionAmount { get; set; }
        public bool CommDeducted { get; set; }
        public string GroupName { get; set; } = string.Empty;

        public string Voucher { get; set; } = string.Empty;

        public bool Saved { get; set; }

    }
}
