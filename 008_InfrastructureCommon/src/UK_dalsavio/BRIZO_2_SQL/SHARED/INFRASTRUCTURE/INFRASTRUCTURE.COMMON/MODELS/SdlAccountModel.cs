/*
 * Holds an account's details for a venue as plain properties with no logic: addresses, card and
 * bank details, contacts, tax-buyer fields and credit limits. Most identifiers start at -1 and
 * most strings start empty. GroupCode, VenueReference, the nested AccountType and both lists start
 * null, so code reading a new instance must check those. The active, debtor, taxed and
 * exclude-gratuities flags start true.
 */
using Infrastructure.Common.Constants;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdlAccountModel
    {
        public string GroupCode { get; set; }
        public string VenueReference { get; set; }
        public bool HasCreditLimit { get; set; }
        public int CCardTypeID { get; set; }
        public int BankAccountTypeID { get; set; }
        public string AddressPostalAddress { get; set; } = string.Empty;
        public string AddressPostalProv { get; set; } = string.Empty;
        public string AddressPostalCode { get; set; } = string.Empty;
        public string AddressPostalCity { get; set; } = string.Empty;
        /// <summary>
        /// The two address country IDs and CountryID start at 223 rather than -1, so a new account
        /// carries that country until a caller sets another.
        /// </summary>
        public int AddressPostalCntryID { get; set; } = 223;
        public string AddressPostalCntry { get; set; } = string.Empty;
        public string AddressWorkAddress { get; set; } = string.Empty;
        public string AddressWorkProv { get; set; } = string.Empty;
        public string AddressWorkCode { get; set; } = string.Empty;
        public string AddressWorkCity { get; set; } = string.Empty;
        public int AddressWorkCntryID { get; set; } = 223;
        public string AddressWorkCntry { get; set; } = string.Empty;
        public string CCardNumber { get; set; } = string.Empty;
        public string CCardHolderName { get; set; } = string.Empty;
        public string CCardCVVCode { get; set; } = string.Empty;
        /// <summary>
        /// Card expiry starts at month 1 of 2004 rather than zero, so a new account's expiry fields
        /// already hold a date in the past.
        /// </summary>
        public int CCardExpMonth { get; set; } = 1;
        public int CCardExpYear { get; set; } = 2004;
        public string BankName { get; set; } = string.Empty;
        public string BankBranchName { get; set; } = string.Empty;
        public string BankBranchCode { get; set; } = string.Empty;
        public string BankAccountHolder { get; set; } = string.Empty;
        public string BankAccountNumber { get; set; } = string.Empty;
        public string BankSwiftCode { get; set; } = string.Empty;
        /// <summary>
        /// Guid.Empty until assigned; nothing in this model generates one.
        /// </summary>
        public Guid WebGUID { get; set; } = Guid.Empty;
        public int DefaultContactID { get; set; } = -1;
        public int ResponsibleUserID { get; set; }
        public int DefaultRateNameID { get; set; } = -1;
        public int RealTimeRateNameID { get; set; } = -1;
        public float DepositPercentage { get; set; }
        public bool RedFlag { get; set; }
        public string TelNo { get; set; } = string.Empty;
        public string CellNo { get; set; } = string.Empty;
        public string FaxNo { get; set; } = string.Empty;
        public int AccountID { get; set; } = -1;
        public int AccountTypeID { get; set; } = -1;
        public string AccountNumber { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string MerchantNumber { get; set; } = string.Empty;
        public bool Taxed { get; set; } = true;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int VenueID { get; set; } = -1;
        public string VATRegNumber { get; set; } = string.Empty;
        public string CompanyRegNumber { get; set; } = string.Empty;
        public string Comment { get; set; } = string.Empty;
        public string EmailAddress { get; set; } = string.Empty;
        public string WebURL { get; set; } = string.Empty;
        public int CountryID { get; set; } = 223;
        public bool IsActive { get; set; } = true;
        public bool IsDebtor { get; set; } = true;
        public bool ExcludeGratuities { get; set; } = true;
        public bool IsCreditor { get; set; }
        public string SpecialText { get; set; } = string.Empty;
        public bool BlockPos { get; set; }
        public bool SpecialAutoDisplay { get; set; }
        /// <summary>
        /// Has no initialiser, so it holds its type's default until set.
        /// </summary>
        public sPosAccount StaffPosAccount { get; set; }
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
        public int SupplierInvLayoutID { get; set; } = -1;
        public int CompanySourceID { get; set; } = -1;
        public int CCardID { get; set; } = -1;
        public int BankID { get; set; } = -1;
        /// <summary>
        /// Each limit amount is paired with a Has flag; the amounts start at 0, so it is the flag
        /// that tells an unset limit from a limit of zero.
        /// </summary>
        public decimal CreditLimit { get; set; }
        public SdlAccountTypeModel AccountType { get; set; }
        public int CurrencyNumber { get; set; } = -1;
        public decimal DailyCreditLimit { get; set; }
        public bool HasDailyCreditLimit { get; set; }
        public decimal MaxCreditLimit { get; set; }
        public bool HasMaxCreditLimit { get; set; }
        /// <summary>
        /// Null until assigned, as are OwnerRoomList and AccountType, so enumerate it only after a
        /// null check.
        /// </summary>
        public List<SdlContactModel> AccountContacts { get; set; }
        public bool Saved { get; set; }
        public List<SdhProductModel.OwnerRoomListResponse> OwnerRoomList { get; set; }
        public bool IsForeign { get; set; }
        public bool HasTaxRegNo { get; set; }
    }
}
