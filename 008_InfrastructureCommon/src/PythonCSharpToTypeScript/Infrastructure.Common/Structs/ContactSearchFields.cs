/*
 * Carries the criteria for a contact search. Text members cover names, numbers, address and email,
 * and integer members hold the IDs for title, countries, nationality, contact type, account and
 * the acting user.
 */
namespace Infrastructure.Common.Structs
{
    public struct ContactSearchFields
    {
        /// <summary>
        /// In default(ContactSearchFields) the strings are null and every ID is zero, so an unset
        /// ID cannot be told apart from an ID of zero.
        /// </summary>
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string PassportNo { get; set; }
        public string TelNumberCell { get; set; }
        public string TelNumberWork { get; set; }
        public string FaxNumberWork { get; set; }
        public string IDNo { get; set; }
        public string CarRegistration1 { get; set; }
        public string Comment { get; set; }
        public int ContactFlag { get; set; }
        public int TitleID { get; set; }
        public int AddressPostalCntryID { get; set; }
        public string AddressPostalProv { get; set; }
        public string AddressPostalCity { get; set; }
        public string AddressPostalAddress { get; set; }
        public string AddressPostalCode { get; set; }
        public string EmailAddress { get; set; }
        public int ContactText1ID { get; set; }
        public int ContactText2ID { get; set; }
        public int NationalityID { get; set; }
        public int CountryID { get; set; }
        public int ContactID { get; set; }
        public int ActiveUserID { get; set; }
        public int ContactTypeID { get; set; }
        public int AccountID { get; set; }
    }
}
