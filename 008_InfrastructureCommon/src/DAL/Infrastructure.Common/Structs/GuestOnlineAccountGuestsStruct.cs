/*
 * Declares two value types. The parameter type carries lists of reservation IDs and contact IDs.
 * The guest type describes one guest row: contact details, send-channel flags, stay and link
 * dates, location and balance.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct GuestOnlineAccountGuestsParams
    {
        public List<int> ResIDs { get; set; }

        public List<int> ContactIDs { get; set; }
    }

    public struct GuestOnlineAccountGuestsStruct
    {
        public int ContactID { get; set; }

        public int ResID { get; set; }

        public string Room { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Cell { get; set; }

        public bool SendSMS { get; set; }

        public bool SendEmail { get; set; }

        public bool SendWhatsApp { get; set; }

        public bool LinkIsActive { get; set; }

        /// <summary>
        /// These dates are nullable, so null marks an absent value; the non-nullable DateTime
        /// fields in other types default to MinValue instead.
        /// </summary>
        public DateTime? DateArrival { get; set; }

        public DateTime? DateDepart { get; set; }

        public DateTime? GOSSent { get; set; }

        public DateTime? GOSLastOpened { get; set; }

        public string LocationName { get; set; }

        public decimal Balance { get; set; }
    }
}
