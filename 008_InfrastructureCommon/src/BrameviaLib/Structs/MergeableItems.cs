/*
 * Selectable account and contact rows for merging and cleanup, plus a flat GuestInfo record of
 * contact, vehicle, identity and home-address text.
 */
namespace Infrastructure.Common.Structs
{
    #region Cleanup

    public struct MergableAccounts
    {
        public int AccountID { get; set; }
        public string AccountName { get; set; }
        public string CompanyName { get; set; }
        public string AccountNumber { get; set; }
        public string TelNumber { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Because these are structs, list[i].Selected = x does not compile when the element comes
        /// from a List&lt;T&gt;. The element must be read into a variable, changed and written
        /// back.
        /// </summary>
        public bool Selected { get; set; }
    }

    public struct CleanableContacts
    {
        public int ContactID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string CompanyName { get; set; }
        public int AccountID { get; set; }
        public bool Selected { get; set; }
    }

    public struct MergableContacts
    {
        public int ContactID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string IDNumber { get; set; }
        public string TelNumber { get; set; }
        public string Address { get; set; }
        public bool Selected { get; set; }
    }
    #endregion
    public struct GuestInfo
    {
        public string Name { get; set; }
        public string Cell { get; set; }
        public string Tel { get; set; }
        public string ContactText1 { get; set; }
        public string ContactText2 { get; set; }
        public string CarReg1No { get; set; }
        public string CarReg2No { get; set; }
        public string Email { get; set; }
        public string Nationality { get; set; }
        /// <summary>
        /// Visits is a string, not a count, so it must be parsed before any arithmetic.
        /// </summary>
        public string Visits { get; set; }
        public string IDNumber { get; set; }
        public string Passport { get; set; }

        /// <summary>
        /// The home address parts are separate strings, and no combined form is stored.
        /// </summary>
        public string AddressHomeAddress { get; set; }
        public string AddressHomeProv { get; set; }
        public string AddressHomeCity { get; set; }
        public string AddressHomeCode { get; set; }
    }
}
