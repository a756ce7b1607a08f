/*
 * Value type collecting the inputs for a new reservation: IDs for the reservation, group folio,
 * user and contacts, the date range and times, billing accounts, selected rooms, rate names and
 * stay flags.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct NewReservationDetails
    {
        public int ReservationID { get; set; }

        public int GroupReservationFolio { get; set; }

        public int ActiveUserID { get; set; }

        public int ContactID { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public AccountsStruct Account { get; set; }

        public AccountsStruct PayByAccount { get; set; }

        public string GroupName { get; set; }

        public List<SelectedRoomsDetails> SelectedRooms { get; set; }

        public int RateNameID { get; set; }

        public int CustomRateNameID { get; set; }

        public bool ChargedMaster { get; set; }

        public bool NoLongStay { get; set; }

        public bool Is24Hours { get; set; }

        /// <summary>
        /// Start and end times are strings, kept apart from the DateTime StartDate and EndDate;
        /// nothing here combines them.
        /// </summary>
        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public int BookedByContactID { get; set; }

        public int PayByContactID { get; set; }
    }
}
