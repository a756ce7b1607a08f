/*
 * Carries one online account's contact, postal, tax and commission details, with a static helper
 * that turns an AccountType into the label text kept in the string Type property. Every string
 * starts empty and the three IDs start at -1, so a fresh instance has no null strings.
 */
using System;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineAccountModel
    {
        /// <summary>
        /// Maps each listed AccountType to its label. Any other value falls through to default and
        /// gets "Travel Agent", the same text as AccountType.TravelAgent, so the result is never
        /// null.
        /// </summary>
        public static string GetAccountTypeText(AccountType pAccountType)
        {
            switch (pAccountType)
            {
                case AccountType.TravelAgent:
                    return "Travel Agent";
                case AccountType.TourOperator:
                    return "Tour Operator";
                case AccountType.IntTourOperator:
                    return "Int. Tour Operator";
                case AccountType.CorporateCompany:
                    return "Corporate Company";
                case AccountType.InternetChannelOrWebsitePortal:
                    return "Internet Channel Or Website Portal";
                default:
                    return "Travel Agent";
            }
        }

        public string Email { get; set; } = string.Empty;
        public string Cell { get; set; } = string.Empty;
        public string Tell { get; set; } = string.Empty;
        public string Fax { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string PostalAddressProvince { get; set; } = string.Empty;
        public string PostalAddressCode { get; set; } = string.Empty;
        public string PostalAddresCity { get; set; } = string.Empty;
        public int Row_AccountID { get; set; } = -1;
        public string CompanyName { get; set; } = string.Empty;
        public int IntegratorID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        /// <summary>
        /// Type holds the label text, not the enum value. The initializer calls GetAccountTypeText,
        /// so a new account reads "Travel Agent".
        /// </summary>
        public string Type { get; set; } = GetAccountTypeText(AccountType.TravelAgent);
        public string PostalAddressCountry { get; set; } = string.Empty;
        public string TaxNumber { get; set; } = string.Empty;
        public string PostalAddress { get; set; } = string.Empty;
        public string EresCompanyNum { get; set; } = string.Empty;
        /// <summary>
        /// These four have no initializer, so a new account starts with both flags false and both
        /// percentages at 0.
        /// </summary>
        public bool TaxRegistered { get; set; }
        public float OnlineCommissionPerc { get; set; }
        public float OnlineDepositPercentage { get; set; }
        public bool DeductFromDeposit { get; set; }
        public bool Saved { get; set; }
    }
}
