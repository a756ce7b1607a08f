/*
 * Holds one cancelled conference for a list, with typed values (ids, dates and the account,
 * contact and cancelling-user models) followed by a block of string fields. The struct keeps the
 * two groups apart: setting DateArrival or CancelDate does not change DateArrivalString or
 * CancelDateString, so whoever fills it must set both.
 */
using Infrastructure.Common.Models;
using System;

namespace Infrastructure.Common.Structs
{
    public struct CancelledConference
    {
        public int ReservationID { get; set; }
        public string GroupName { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime CancelDate { get; set; }
        public SdlAccountModel Account { get; set; }
        public SdlContactModel Contact { get; set; }
        public string CancelReason { get; set; }
        public SdlUserModel CancelUser { get; set; }

        // the cancelled conferences list (SdhReservation.GetCancelledConferenceStruct): the texts as shown
        public string VenueName { get; set; }
        public string ConfTypeName { get; set; }
        /// <summary>
        /// IsPerson, HasResponsible and the other Is/Has fields are strings, not bools, so they
        /// carry whatever text the filler writes and default to null.
        /// </summary>
        public string IsPerson { get; set; }
        public string O_CompanyName { get; set; }
        public string HasResponsible { get; set; }
        public string IsMobilePhone { get; set; }
        public string IsEmail { get; set; }
        public string HasMobilePhone { get; set; }
        public string HasEmail { get; set; }
        public string IsTelephone { get; set; }
        public string HasTelephone { get; set; }
        public string DateArrivalString { get; set; }
        public string DateDepartString { get; set; }
        /// <summary>
        /// NoPersons is text too, so it must be parsed before any arithmetic.
        /// </summary>
        public string NoPersons { get; set; }
        public string ProductName { get; set; }
        public string UserName { get; set; }
        public string CancelDateString { get; set; }
        public string ReferalText { get; set; }
        public string AccountName { get; set; }
        public string AccountEmail { get; set; }
        public string AccountTelephone { get; set; }
        public string AccountFax { get; set; }
        public string AccountURL { get; set; }

    }
}
