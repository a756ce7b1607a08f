/*
 * Holds a flattened contact and reservation record for a survey: guest counts, contact details,
 * home address, reservation references, booking source, status, stay dates, rate and room, and an
 * ActiveCampaignID with a save flag. Reservation status is kept both as text and as an ID. The
 * DateTime fields are not nullable, so an unset arrival, departure, birth or anniversary date
 * reads DateTime.MinValue.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct SurveyInfo
    {
        /// <summary>
        /// Pax, Adults and Children are separate ints, and nothing in this struct keeps Pax equal
        /// to Adults plus Children, so each must be filled on its own.
        /// </summary>
        public int Pax { get; set; }
        public int Visits { get; set; }
        public int Adults { get; set; }
        public int Children { get; set; }
        public string Email { get; set; }
        public string Title { get; set; }
        public string Mobile { get; set; }
        public string WorkTel { get; set; }
        public string Remarks { get; set; }
        public string LastName { get; set; }
        // Person
        public string FirstName { get; set; }
        // Reference
        public string Reference { get; set; }
        // Nationality
        public string Nationality { get; set; }
        // Register by
        public string BusinessSource { get; set; }
        // Reservation Type
        public string ReservationType { get; set; }
        // Contact Requests
        public string ContactRequests { get; set; }
        // Reservation Reason
        public string ReservationReason { get; set; }
        //ContactID
        public int ContactID { get; set; }
        //ReservationID
        public int ReservationID { get; set; }
        /// <summary>
        /// IDNo, BookedBy and BookedByContact are plain strings with no matching IDs beside them.
        /// </summary>
        public string IDNo { get; set; }
        public string BookedBy { get; set; }
        public string BookedByContact { get; set; }
        //Room No
        public string Room { get; set; }
        // Sur Manual Control
        public bool SurveyManualControl { get; set; }
        // Rate Total
        public decimal RateTotal { get; set; }
        // Arrival
        public DateTime Arrival { get; set; }
        // Departure
        public DateTime Departure { get; set; }
        // DOB
        public DateTime BirthDate { get; set; }
        // Anniversary
        public DateTime AnniversaryDate { get; set; }
        // Rate Name
        public string RateName { get; set; }
        /// <summary>
        /// RoomType is text only, like Room and RateName next to it.
        /// </summary>
        public string RoomType { get; set; }
        // Home Address
        public string HomeAddress { get; set; }
        // Home City
        public string HomeCity { get; set; }
        // Home Province
        public string HomeProvince { get; set; }
        // Home PostalCode
        public string HomePostalCode { get; set; }
        // Home Country
        public string HomeCountry { get; set; }
        // Language
        public string Language { get; set; }
        // Contact Number
        public string ContactNum { get; set; }
        // Reservation Status
        public string ReservationStatus { get; set; }
        //ReservationStatusID
        public int ReservationStatusID { get; set; }
        // Active Campaign
        public string ActiveCampaignID { get; set; }
        /// <summary>
        /// Kept apart from ActiveCampaignID; a default struct leaves it false.
        /// </summary>
        public bool SaveActiveCampaignID { get; set; }
    }
}
