/*
 * Holds one contact's record for a channel and venue. It covers names, phone numbers, address,
 * identity and passport numbers, birth and anniversary dates with flags marking whether each is
 * known, card details and free-text fields. The getDisplayName and GetTitleNameSurname methods
 * build display strings from the name parts. The nested Survey struct carries one survey result
 * that links a contact, venue and reservation.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineContactModel
    {
        public int ChannelID { get; set; }
        
        public int Row_ContactID { get; set; }
        public int ContactID { get; set; }
        public int CompanyID { get; set; }
        public int VenueID { get; set; }
        public string IdentityNumber { get; set; }
        public string Position { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string FaxHome { get; set; }
        public string Cell { get; set; }
        public string TellHome { get; set; }
        public string TellWork { get; set; }
        public string Address { get; set; }
        public string AddressCode { get; set; }
        public string AddressCity { get; set; }
        public string AddressProvince { get; set; }
        public string AddressCountry { get; set; }
        /// <summary>
        /// DateTime cannot be null, so an unset BirthDate holds DateTime.MinValue with
        /// BirthDateKnown kept beside it, and AnniversaryDate pairs with its flag the same way.
        /// </summary>
        public DateTime BirthDate { get; set; }
        public bool BirthDateKnown { get; set; }
        public DateTime AnniversaryDate { get; set; }
        public bool AnniversaryDateKnown { get; set; }
        public string CarReg { get; set; }
        public string SpecialRequirements { get; set; }
        public string CCardType { get; set; }
        public string CCardNumber { get; set; }
        public string CCardHolderName { get; set; }
        public string CCardCVVCode { get; set; }
        public int CCardExpMonth { get; set; }
        public int CCardExpYear { get; set; }
        public bool IsBlackListed { get; set; }
        public string UserText1 { get; set; }
        public string UserText2 { get; set; }
        public bool IsCRSContact { get; set; }
        public string Nationality { get; set; }
        public string PassPortNumber { get; set; }
        public string ChannelEmailAddress { get; set; }
        public int OnlinePortalAgentID { get; set; }

        public bool Saved { get; set; }

        /// <summary>
        /// Joins FirstName and LastName with one space, skips any null or empty part, then trims
        /// the result. FirstName "Ann" with a null LastName gives "Ann", and two empty parts give
        /// an empty string.
        /// </summary>
        public string getDisplayName()
        {
            return (("" + (string.IsNullOrEmpty(FirstName) ? "" : (FirstName + " "))) + (string.IsNullOrEmpty(LastName) ? "" : LastName)).Trim();
        }

        /// <summary>
        /// Works like getDisplayName with Title placed in front; Title "Dr", FirstName "" and
        /// LastName "Smith" give "Dr Smith". Trim also removes spaces that the parts carry at the
        /// outer ends.
        /// </summary>
        public string GetTitleNameSurname()
        {
            return (( "" + (string.IsNullOrEmpty(Title) ? "" : (Title + " ")) + 
                (string.IsNullOrEmpty(FirstName) ? "" : (FirstName + " ")) + (string.IsNullOrEmpty(LastName) ? "" : LastName))).Trim();
        }

        /// <summary>
        /// Survey is a value type, so a copy read out of a list and then changed leaves the stored
        /// item untouched until the copy is written back.
        /// </summary>
        public struct Survey
        {
            public int SurveyID { get; set; }
            public int VenueID { get; set; }
            public int ContactID { get; set; }
            public int ReservationID { get; set; }
            public DateTime CompletedDate { get; set; }
            public int Result1 { get; set; }
            public int Result2 { get; set; }
            public int Result3 { get; set; }

            public string Link { get; set; }

            public string ContactNameSurname { get; set; }
            public string VenueName { get; set; }
        }
    }
}
