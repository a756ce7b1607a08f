/*
 * Defines several JSON shapes that carry guest data, each with its own key names.
 * OpenAPIPOSTCRSGuestDetailModel nests its address, and OpenAPIPMSGuestModel keeps flat
 * home-address fields. OpenAPIGuestModel nests an OpenAPIAddressModel, OpenAPIWebGuestModel
 * flattens its address and adds two user text fields, and OpenAPIGuestInfoModel holds names only.
 * These classes contain no conversion between the shapes, so code that moves a guest from one to
 * another must map each field itself, for example FirstName to Firstname, or MobileNumber to
 * TelNumberCell or Cell.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// Has the same fields as NNRGuestDetailsModel, except that AddressDetails is of type
    /// OpenAPICRSAddressModel.
    /// </summary>
    public class OpenAPIPOSTCRSGuestDetailModel
    {
        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        [JsonProperty("ETA")]
        public string ETA { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("MobileNumber")]
        public string MobileNumber { get; set; }

        [JsonProperty("IDPassport")]
        public string IDPassport { get; set; }

        [JsonProperty("Nationality")]
        public string Nationality { get; set; }

        [JsonProperty("ModeOfTravel")]
        public string ModeOfTravel { get; set; }

        [JsonProperty("BusinessSource")]
        public string BusinessSource { get; set; }

        [JsonProperty("SpecialRequirements")]
        public string SpecialRequirements { get; set; }

        [JsonProperty("AddressDetails")]
        public OpenAPICRSAddressModel AddressDetails { get; set; }
    }

    /// <summary>
    /// Keys here differ in casing from the other guest shapes, for example Firstname and Lastname.
    /// When reading, Newtonsoft falls back to a case-insensitive match, but when writing it emits
    /// exactly the names given here.
    /// </summary>
    public class OpenAPIPMSGuestModel
    {
        [JsonProperty("ContactID")]
        public int ContactID { get; set; }

        /// <summary>
        /// Identity and passport numbers are split here into IDNo and PassportNo, while
        /// OpenAPIPOSTCRSGuestDetailModel holds a single IDPassport string.
        /// </summary>
        [JsonProperty("IDNo")]
        public string IDNo { get; set; }

        [JsonProperty("PassportNo")]
        public string PassportNo { get; set; }

        [JsonProperty("Firstname")]
        public string Firstname { get; set; }

        [JsonProperty("Lastname")]
        public string Lastname { get; set; }

        [JsonProperty("EmailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("TelNumberCell")]
        public string TelNumberCell { get; set; }

        [JsonProperty("TelNumberHome")]
        public string TelNumberHome { get; set; }

        /// <summary>
        /// Birthdate is a non-nullable DateTime. A missing key leaves DateTime.MinValue, and a JSON
        /// null throws while deserializing.
        /// </summary>
        [JsonProperty("Birthdate")]
        public DateTime Birthdate { get; set; }

        [JsonProperty("AddressHomeAddress")]
        public string AddressHomeAddress { get; set; }

        [JsonProperty("AddressHomeCode")]
        public string AddressHomeCode { get; set; }

        [JsonProperty("AddressHomeCity")]
        public string AddressHomeCity { get; set; }

        [JsonProperty("AddressHomeCntry")]
        public string AddressHomeCntry { get; set; }

        /// <summary>
        /// Nationality comes both as a numeric NationalityID and as text, and nothing here keeps
        /// the two consistent.
        /// </summary>
        [JsonProperty("NationalityID")]
        public int NationalityID { get; set; }

        [JsonProperty("Nationality")]
        public string Nationality { get; set; }
    }


    /// <summary>
    /// Carries both IDPassport and IdentityNumber, plus VenueID and ChannelID. The ID key is a
    /// plain int that defaults to 0 when absent.
    /// </summary>
    public class OpenAPIGuestModel
    {
        [JsonProperty("ID")]
        public int ID { get; set; }

        [JsonProperty("VenueID")]
        public int VenueID { get; set; }

        [JsonProperty("ChannelID")]
        public int ChannelID { get; set; }

        [JsonProperty("IDPassport")]
        public string IDPassport { get; set; }

        [JsonProperty("IdentityNumber")]
        public string IdentityNumber { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        [JsonProperty("ETA")]
        public string ETA { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("MobileNumber")]
        public string MobileNumber { get; set; }

        /// <summary>
        /// The key is spelled TellHome, and OpenAPIWebGuestModel uses the same spelling, so JSON
        /// for both must match it exactly on write.
        /// </summary>
        [JsonProperty("TellHome")]
        public string TellHome { get; set; }

        [JsonProperty("Nationality")]
        public string Nationality { get; set; }

        [JsonProperty("ModeOfTravel")]
        public string ModeOfTravel { get; set; }

        [JsonProperty("BusinessSource")]
        public string BusinessSource { get; set; }

        [JsonProperty("SpecialRequirements")]
        public string SpecialRequirements { get; set; }

        /// <summary>
        /// The DateTime rule for Birthdate applies here too: a JSON null throws, and a missing key
        /// gives DateTime.MinValue.
        /// </summary>
        [JsonProperty("BirthDate")]
        public DateTime BirthDate { get; set; }

        [JsonProperty("AddressDetails")]
        public OpenAPIAddressModel AddressDetails { get; set; }

    }

    /// <summary>
    /// Flattens the address into four string fields instead of a nested object. The passport key is
    /// named PassPortNumber, with a capital P in the middle.
    /// </summary>
    public class OpenAPIWebGuestModel
    {
        [JsonProperty("ContactID")]
        public int ContactID { get; set; }

        [JsonProperty("VenueID")]
        public int VenueID { get; set; }

        [JsonProperty("ChannelID")]
        public int ChannelID { get; set; }

        [JsonProperty("IdentityNumber")]
        public string IdentityNumber { get; set; }

        [JsonProperty("PassPortNumber")]
        public string PassPortNumber { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        [JsonProperty("Email")]
        public string Email { get; set; }

        [JsonProperty("Cell")]
        public string Cell { get; set; }

        [JsonProperty("TellHome")]
        public string TellHome { get; set; }

        [JsonProperty("Nationality")]
        public string Nationality { get; set; }

        [JsonProperty("SpecialRequirements")]
        public string SpecialRequirements { get; set; }

        [JsonProperty("BirthDate")]
        public DateTime BirthDate { get; set; }

        [JsonProperty("Address")]
        public string Address { get; set; }

        [JsonProperty("AddressCode")]
        public string AddressCode { get; set; }

        [JsonProperty("AddressCity")]
        public string AddressCity { get; set; }

        [JsonProperty("AddressCountry")]
        public string AddressCountry { get; set; }

        /// <summary>
        /// UserText1 and UserText2 are free text, and this model fixes no meaning for them.
        /// </summary>
        [JsonProperty("UserText1")]
        public string UserText1 { get; set; }

        [JsonProperty("UserText2")]
        public string UserText2 { get; set; }

    }

    /// <summary>
    /// Nested address used by OpenAPIGuestModel. Compared with NNRVenueAddressModel, it adds
    /// Street, Suburb and CountryCode.
    /// </summary>
    public class OpenAPIAddressModel
    {
        [JsonProperty("Address")]
        public string Address { get; set; }

        [JsonProperty("Street")]
        public string Street { get; set; }

        [JsonProperty("Suburb")]
        public string Suburb { get; set; }

        [JsonProperty("City")]
        public string City { get; set; }

        [JsonProperty("Province")]
        public string Province { get; set; }

        [JsonProperty("Country")]
        public string Country { get; set; }

        [JsonProperty("CountryCode")]
        public string CountryCode { get; set; }

        [JsonProperty("Code")]
        public string Code { get; set; }

    }

    /// <summary>
    /// Holds only the contact ID and name fields; TalvaNorGuestModelV2 has the same four keys.
    /// </summary>
    public class OpenAPIGuestInfoModel
    {
        [JsonProperty("ContactID")]
        public int ContactID { get; set; }
        [JsonProperty("Title")]
        public string Title { get; set; }
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }
        [JsonProperty("LastName")]
        public string LastName { get; set; }
    }

   
}
