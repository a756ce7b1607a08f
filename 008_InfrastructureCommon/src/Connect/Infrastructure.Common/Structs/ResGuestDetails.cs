/*
 * One guest on a reservation: contact ID, main-account and has-account flags, a title lookup,
 * names, email, mobile and home phones, the contact's reservation count, a red flag, country, two
 * contact-text models and consent. ReservationDetailsFormData holds a list of these as
 * PackedGuests.
 */
using Infrastructure.Common.Models;
using System.ComponentModel.DataAnnotations;

namespace Infrastructure.Common.Structs
{
    public struct ResGuestDetails
    {
        public int ContactID { get; set; }
        public bool IsMainAccount { get; set; }
        public bool HaveAccount { get; set; }
        public SdlLookupElement Title { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string EmailAddress { get; set; }
        public string TelNumberCell { get; set; }
        public string TelNumberHome { get; set; }
        public int ContactReservationCount { get; set; }
        public bool RedFlag { get; set; }
        public SdlCountryModel Country { get; set; }
        public SdlContactText1Model ContactText1 { get; set; }
        public SdlContactText2Model ContactText2 { get; set; }
        public bool Consent { get; set; }
    }
}
