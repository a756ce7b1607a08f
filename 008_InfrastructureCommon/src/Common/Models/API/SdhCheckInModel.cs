/*
 * Holds the details collected when a guest checks in on a reservation: identity documents, contact
 * and home address, arrival time, birth date, marketing consent, ten free-text extra answers with
 * ten label strings, ten special requests, and a list of accompanying guests. The class only
 * carries values and has no constructors, defaults or checks. Every string and the guest list
 * therefore start as null, and every number as zero. Callers read and fill the properties
 * directly, and Saved is a plain property that nothing in this class sets.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    public class SdhReservationCheckInModel
    {
        /// <summary>
        /// Photo and PhotoString are independent properties; nothing in the class converts between
        /// them or keeps them consistent.
        /// </summary>
        public int Photo { get; set; }
        public string PhotoString { get; set; }
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public string CarRegistration1 { get; set; }
        public string EmailAddress { get; set; }
        public string AddressHomeAddress { get; set; }
        public string AddressHomeCode { get; set; }
        public string AddressHomeCity { get; set; }
        public string AddressHomeProv { get; set; }
        public string AddressHomeCntry { get; set; }
        public int AddressHomeCntryID { get; set; }
        public int ContactText1ID { get; set; }
        public int ContactText2ID { get; set; }
        public string TelNumberCell { get; set; }
        public string TelNumberHome { get; set; }
        public int CountryID { get; set; }
        public int TitleID { get; set; }
        public string Lastname { get; set; }
        public string Firstname { get; set; }
        public string IDNo { get; set; }
        public string PassportNo { get; set; }
        public int ReservationStatusID { get; set; }
        public string ETA { get; set; }
        public bool Saved { get; set; }
        /// <summary>
        /// BirthDate is a non-nullable DateTime, so an unset birth date reads as DateTime.MinValue
        /// rather than null, and callers must check for that value to tell it from a real date.
        /// </summary>
        public DateTime BirthDate { get; set; }
        public int ReferalID { get; set; }
        /// <summary>
        /// Nullable, so it has three states: true, false, or null when no residential status was
        /// given.
        /// </summary>
        public bool? ResidentialStatus { get; set; }
        public bool MarketingByEmail { get; set; }
        public bool MarketingBySMS { get; set; }
        /// <summary>
        /// The ten AdditionalN values and the ten AdditionalLabelN strings are separate properties
        /// with nothing linking them, so keeping value N beside label N is left to the code that
        /// fills them.
        /// </summary>
        public string Additional1 { get; set; }
        public string Additional2 { get; set; }
        public string Additional3 { get; set; }
        public string Additional4 { get; set; }
        public string Additional5 { get; set; }
        public string Additional6 { get; set; }
        public string Additional7 { get; set; }
        public string Additional8 { get; set; }
        public string Additional9 { get; set; }
        public string Additional10 { get; set; }
        public string AdditionalLabel1 { get; set; }
        public string AdditionalLabel2 { get; set; }
        public string AdditionalLabel3 { get; set; }
        public string AdditionalLabel4 { get; set; }
        public string AdditionalLabel5 { get; set; }
        public string AdditionalLabel6 { get; set; }
        public string AdditionalLabel7 { get; set; }
        public string AdditionalLabel8 { get; set; }
        public string AdditionalLabel9 { get; set; }
        public string AdditionalLabel10 { get; set; }
        public string SpecialReq1 { get; set; }
        public string SpecialReq2 { get; set; }
        public string SpecialReq3 { get; set; }
        public string SpecialReq4 { get; set; }
        public string SpecialReq5 { get; set; }
        public string SpecialReq6 { get; set; }
        public string SpecialReq7 { get; set; }
        public string SpecialReq8 { get; set; }
        public string SpecialReq9 { get; set; }
        public string SpecialReq10 { get; set; }
        /// <summary>
        /// Starts as null, not empty, so code that enumerates it must check for null first.
        /// </summary>
        public List<EGuestAdditionalGuest> AdditionalGuests { get; set; }
    }
}
