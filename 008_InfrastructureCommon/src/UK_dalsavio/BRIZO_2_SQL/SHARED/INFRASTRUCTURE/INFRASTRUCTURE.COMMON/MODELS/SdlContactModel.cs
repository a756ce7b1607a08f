/*
 * Holds a contact's personal, address, card, bank and tax-buyer details as plain properties; only
 * WebGUID has logic. Unlike the account model, most strings here start null and the IDs start at
 * 0, with only the Buyer fields defaulting to empty or -1. The parameterless constructor leaves
 * VenueID at 0, and the other constructor sets only the venue.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class SdlContactModel
    {
        public SdlContactModel() { }

        public SdlContactModel(int pVenueID) { VenueID = pVenueID; }

        public int ContactID { get; set; }
        public int TitleID { get; set; }
        public int CRSContactID { get; set; }
        public int ContactTypeID { get; set; }
        public string Lastname { get; set; }
        public string Firstname { get; set; }
        public string Nickname { get; set; }
        public string IDNo { get; set; }
        public string PassportNo { get; set; }
        public string CarRegistration1 { get; set; }
        public string CarRegistration2 { get; set; }
        public int CountryID { get; set; }
        public int MarketCategoryID { get; set; }
        public string Comment { get; set; }
        public byte ContactFlag { get; set; }
        public bool HaveAccount { get; set; }
        public bool IsMale { get; set; }
        public bool RedFlag { get; set; }
        /// <summary>
        /// Birthdate and Anniversary are nullable and have separate Known flags that nothing here
        /// ties to them, so read the flag and the value together.
        /// </summary>
        public bool BirthDateKnown { get; set; }
        public DateTime? Birthdate { get; set; }
        public bool AnniversaryKnown { get; set; }
        public DateTime? Anniversary { get; set; }
        public int AccountID { get; set; }
        public int CCardID { get; set; }
        public int BankID { get; set; }
        public int RelationshipTypeID { get; set; }
        public string CompanyName { get; set; }
        public int? ImageID { get; set; }
        public int LanguageID { get; set; }
        public int SecondLanguageID { get; set; }
        public int ReligionID { get; set; }
        public int EthnicityID { get; set; }
        public int StatusID { get; set; }
        public string StatusComment { get; set; }
        public int ContactText1ID { get; set; }
        public int ContactText2ID { get; set; }
        public string TelNumberCell { get; set; }
        public string TelNumberHome { get; set; }
        public string TelNumberWork { get; set; }
        public string FaxNumberHome { get; set; }
        public string FaxNumberWork { get; set; }
        public string AddressHomeAddress { get; set; }
        public string AddressHomeProv { get; set; }
        public string AddressHomeCode { get; set; }
        public string AddressHomeCity { get; set; }
        public string AddressHomeCntry { get; set; }
        public int AddressHomeCntryID { get; set; }
        public string AddressPostalAddress { get; set; }
        public string AddressPostalProv { get; set; }
        public string AddressPostalCode { get; set; }
        public string AddressPostalCity { get; set; }
        public string AddressPostalCntry { get; set; }
        public int AddressPostalCntryID { get; set; }
        public string AddressWorkAddress { get; set; }
        public string AddressWorkProv { get; set; }
        public string AddressWorkCode { get; set; }
        public string AddressWorkCity { get; set; }
        public string AddressWorkCntry { get; set; }
        public int AddressWorkCntryID { get; set; }
        /// <summary>
        /// Nullable backing field for WebGUID; it can hold null, which the getter hides.
        /// </summary>
        private Guid? mWebGuidNo;
        /// <summary>
        /// Never returns null: an unset or null value reads as Guid.Empty, so writing null and
        /// reading back gives Guid.Empty. Callers cannot tell a value that was never assigned from
        /// an explicit empty GUID.
        /// </summary>
        public Guid? WebGUID {
            get
            {
                if (!mWebGuidNo.HasValue)
                    return Guid.Empty; 
                return mWebGuidNo;
            }
            set { mWebGuidNo = value; }
        }
        
        public bool IsCRSContact { get; set; }
        public int VenueID { get; set; }
        public bool IsActive { get; set; }
        public int CCardTypeID { get; set; }
        public string CCardNumber { get; set; }
        public string CCardHolderName { get; set; }
        public string CCardCVVCode { get; set; }
        public int CCardExpMonth { get; set; }
        public int CCardExpYear { get; set; }
        public int BankAccountTypeID { get; set; }
        public string BankName { get; set; }
        public string BankBranchName { get; set; }
        public string BankBranchCode { get; set; }
        public string BankAccountHolder { get; set; }
        public string BankAccountNumber { get; set; }
        public string BankSwiftCode { get; set; }
        public string EmailAddress { get; set; }
        public int ContactReservationCount { get; set; }
        /// <summary>
        /// Nullable, so null is a third state beside true and false.
        /// </summary>
        public bool? ResidentialStatus { get; set; }
        public bool PersonalAuth { get; set; }
        public double GPSLatitude { get; set; }
        public double GPSLongitude { get; set; }
        public bool GuestConsent { get; set; }
        public string ChannelEmailAddress { get; set; }
        /// <summary>
        /// The buyer fields start as empty strings and -1, so unlike the other strings here they
        /// are not null on a new instance.
        /// </summary>
        public string BuyerLPONumber { get; set; } = string.Empty;
        public string BuyerTPIN { get; set; } = string.Empty;
        public int BuyerTPINSource { get; set; } = -1;
        public string BuyerRegName { get; set; } = string.Empty;
        public string BuyerTaxAccName { get; set; } = string.Empty;
        public string BuyerAddress { get; set; } = string.Empty;
        public int BuyerType { get; set; } = -1;
        public int BuyerInvoiceType { get; set; } = -1;
        public string BuyerProjectName { get; set; } = string.Empty;
        public string BuyerCertificateNumber { get; set; } = string.Empty;
        public bool BlockFromPOS { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public SdlContactTypeModel ContactType { get; set; }
        public bool Saved { get; set; }
    }
}
