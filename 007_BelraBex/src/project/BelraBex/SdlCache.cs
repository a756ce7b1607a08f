/*
 * Keeps process-wide, lazily loaded copies of reference data in static fields: users, products,
 * rates, taxes, lookup lists and venue settings. Each is exposed through a static property whose
 * getter loads it from its data class on first read, blocking on the async load, and whose setter
 * replaces the copy or, when given null, drops it. ResetAll uses reflection to null every writable
 * public static property of class type, so the next read reloads it; the constructor sets the
 * thread culture and then calls ResetAll. Products and product types are also indexed by ID in
 * dictionaries that are rebuilt under locks together with their lists. The remaining static
 * helpers cover rounding, gateway endpoint choice, shared-table qualification, dataset loading,
 * property comparison, stay dates and login logging, and many of them read ActiveVenue or
 * Interfaces, which can trigger those loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Data;
using System.Data.Common;
using System.IO;
using Infrastructure.Common;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Twilio;
using Twilio.Rest.Api.V2010.Account;
using ZXing;
using CurrencyCodes;
using Ionic.Zip;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using Microsoft.CSharp.RuntimeBinder;

namespace BelraBex
{
    //NOTES: To cache every access, meaning to populate when needed. Any changes that and need to be applied to data in upper layer, must have there own helper functions
    // to reflect the changes to the data layer. Contact is a good example.

    public partial class SdlCache
    {
        public const int DefaultContactID = 1;
        //LIST
        private static List<SdlUserModel> mUsers = null;
        //LIST
        private static List<SdhRateNameModel> mRateNames = null;
        //LIST
        private static List<AccountsStruct> mAccounts = null;
        //LIST
        private static List<SdlMarketCategoryModel> mMarketCategories = null;
        //LIST
        private static List<SdlReservationTextThreeModel> mReservationText3s = null;
        //LIST
        private static List<SdhProductTypeModel> mProductTypes = null;
        /// <summary>
        /// Holds the same product types as mProductTypes, keyed by ProductTypeID. It is only
        /// assigned under mProductTypesLock, together with the list, so the two stay in step.
        /// </summary>
        private static Dictionary<int, SdhProductTypeModel> mProductTypesDict = null; // faster
        /// <summary>
        /// Serialises the first load and every replacement of mProductTypes and mProductTypesDict,
        /// so a concurrent reader cannot pair one type list with another list's dictionary.
        /// </summary>
        private static readonly object mProductTypesLock = new object();

        //LIST
        private static List<SdlConferenceTypeModel> mConferenceTypes = null;
        //LIST
        private static List<SalesProductTypeModel> mSalesProductTypes = null;
        //LIST
        private static List<SdlReservationTypeModel> mResTypes = null;
        //LIST
        private static List<SdhProductModel> mProducts = null;
        /// <summary>
        /// Holds the same products as mProducts, keyed by ProductID. It is rebuilt whenever the
        /// list is loaded or set.
        /// </summary>
        private static Dictionary<int, SdhProductModel> mProductsDict = null; // faster
        /// <summary>
        /// Guards both mProducts and mProductsDict during their first load and whenever the
        /// Products setter replaces them.
        /// </summary>
        private static readonly object mProductsLock = new object();
        //LIST
        private static List<SdlReservationStatusModel> mReservationStatuses = null;
        //LIST
        private static List<SdlContactTypeModel> mContactTypes = null;
        //LIST
        private static List<SdlContactText1Model> mContacText1s = null;
        //LIST
        private static List<SdlContactText2Model> mContacText2s = null;
        //LIST
        private static List<SdlCountryModel> mCountries = null;
        //LIST
        private static List<SdlAccountTypeModel> mAccountTypes = null;
        //LIST
        private static List<SdlReferalModel> mReferals = null;
        //LIST
        private static List<SdlPaymentTypeModel> mPaymentTypes = null;
        //LIST
        private static List<SdlExpenseTypeModel> mExpenseTypes = null;
        //LIST
        private static List<SdlMealCategoryModel> mMealCategories = null;

        //LIST
        private static List<LevyInfo> mLevies = null;
        //LIST
        private static List<SdlReservationReasonModel> mReservationReasons = null;
        //LIST
        private static List<SdhProductStatusModel> mProductStatuses = null;
        //LIST
        private static List<SdhBudgetModel> mBudgets = null;
        private static List<SdhBudgetTableModel> mBudgetsTable = null;
        //LIST
        private static List<TableModel> mTables = null;
        //LIST
        private static List<SdhCurrencyModel> mCurrencies = null;
        //LIST
        private static List<TaxInfo> mTaxes = null;
        //LIST
        private static List<AppSecurityInfo> mAppSecurities = null;
        //CLASS
        private static SdhInvoiceLayoutModel mInvoiceLayout = null;
        //LIST
        private static List<SalesDepartmentModel> mSalesDepartments = null;
        //LIST
        private static List<SubCategoryModel> mSubCategories = null;
        //LIST
        private static List<SalesSubCategoryModel> mSalesSubCategories = null;
        //LIST
        private static List<StorageAreaModel> mStorageAreas = null;
        //LIST
        private static List<PredefinedTableModel> mPredefinedTables = null;
        //LIST
        private static List<String> mIssueReasons = null;
        //LIST
        private static List<SdlProductVolumeModel> mProductVolumes = null;
        //LIST
        private static List<SdlProductWeightModel> mProductWeights = null;
        //LIST
        private static List<SdhTerminalModel> mTerminals = null;
        //LIST
        private static List<SdlCashDenominationsModel> mCashDenominations = null;
        //CLASS
        private static SHD2WebCache mSHD2WebCache = null;
        //LIST
        private static List<Infrastructure.Common.Models.SdlPOSRateRulesModel> mPosRateRules = null;
        //LIST
        private static List<SellingOptionsModel> mSellingOptions = null;
        //LIST
        private static List<SdlPaymentDevicesModel> mPaymentDevices = null;
        //CLASS
        private static CurrencyCodes.CurrencyCodes mCurrencyCodes = null;
        //CLASS
        private static SdlInterfacesModel mInterfaces = null;
        //CLASS
        private static SdlVenueInfoModel mActiveVenue = null;


        //CLASS
        private static SdlLookupListModel mLookupTitles = null;
        //CLASS
        private static SdlLookupListModel mLookupTitlesActive = null;
        //CLASS
        private static SdlLookupListModel mLookupPOSRevenueIDs = null;
        //CLASS
        private static SdlLookupListModel mLookupDependantTypes = null;
        //CLASS
        private static SdlLookupListModel mLookupCCardTypes = null;
        //CLASS
        private static SdlLookupListModel mLookupTaskStatuses = null;
        //CLASS
        private static SdlLookupListModel mLookupTaskTypes = null;
        //CLASS
        private static SdlLookupListModel mLookupCampaignStatuses = null;
        //CLASS
        private static SdlLookupListModel mLookupRelationshipTypes = null;
        //CLASS
        private static SdlLookupListModel mLookupLanguages = null;
        //CLASS
        private static SdlLookupListModel mLookupBankAccountTypes = null;
        //CLASS
        private static SdlLookupListModel mLookupEthnicities = null;
        //CLASS
        private static SdlLookupListModel mLookupReligions = null;
        //CLASS
        private static SdlLookupListModel mLookupStatus = null;

        /// <summary>
        /// Interface settings, loaded once by blocking on SdlInterfaces.Load. The banking URL
        /// helpers read CRSAddress from here, so calling them can trigger this load.
        /// </summary>
        public static SdlInterfacesModel Interfaces
        {
            get
            {
                if (mInterfaces == null)
                {
                    // Blocks the calling thread until the async load finishes. Any exception it
                    // throws reaches the caller wrapped in an AggregateException.
                    mInterfaces = SdlInterfaces.Load().Result;
                }
                return mInterfaces;
            }
            set
            {
                mInterfaces = value;
            }
        }

        /// <summary>
        /// Only the first venue record is used. If none exists, an empty SdlVenueInfoModel is
        /// cached instead, so the getter never returns null. A null assigned through the setter
        /// only forces a reload on the next read.
        /// </summary>
        public static SdlVenueInfoModel ActiveVenue
        {
            get
            {
                if (mActiveVenue == null)
                {
                    var tempVar = SdlVenueInfo.LoadAll().Result;
                    // Example: a LoadAll that returns null, an empty list, or a list whose first
                    // item is null each produce a blank model. Later reads then return that blank
                    // model until the property is reset.
                    mActiveVenue = (tempVar != null && tempVar.Count > 0 && tempVar[0] != null) ? tempVar[0] : new SdlVenueInfoModel();
                }
                return mActiveVenue;
            }
            set
            {
                mActiveVenue = value;
            }
        }

        /// <summary>
        /// Forces a fresh read of the venue from the database by clearing the cache and then
        /// calling the getter. Every other user of ActiveVenue sees the new instance afterwards.
        /// </summary>
        public static SdlVenueInfoModel ActiveVenueFromDB { get { ActiveVenue = null; return ActiveVenue; } }

        /// <summary>
        /// Each lookup passes a table name, a key column, a display column, an optional WHERE
        /// clause and an ORDER BY clause. Shared tables go through GetSharedTableName, which can
        /// prefix another database; that call reads ActiveVenue.
        /// </summary>
        public static SdlLookupListModel LuLookupTitles { get { if (mLookupTitles == null) { mLookupTitles = SdlLookupList.Load(GetSharedTableName("SdlTitles") ?? "", "TitleID", "Name", "", "ORDER BY NAME").Result; } return mLookupTitles; } set { mLookupTitles = value; } }
        /// <summary>
        /// Kept separately from LuLookupTitles because it adds an IsActive filter. Clearing or
        /// setting one of the two leaves the other untouched.
        /// </summary>
        public static SdlLookupListModel LuLookupTitlesActive { get { if (mLookupTitlesActive == null) { mLookupTitlesActive = SdlLookupList.Load(GetSharedTableName("SdlTitles") ?? "", "TitleID", "Name", "WHERE IsActive=" + DatabaseHandler.SQLBoolean(true), "ORDER BY Name").Result; } return mLookupTitlesActive; } set { mLookupTitlesActive = value; } }
        /// <summary>
        /// Table names passed as literals here, and in the lines below that do not use
        /// GetSharedTableName, are always read from the current database, never from the contact
        /// database.
        /// </summary>
        public static SdlLookupListModel LuLookupPOSRevenueIDs { get { if (mLookupPOSRevenueIDs == null) { mLookupPOSRevenueIDs = SdlLookupList.Load("SdlPOSRevenueCentres", "POSRevenueID", "Name", "", "ORDER BY Name").Result; } return mLookupPOSRevenueIDs; } set { mLookupPOSRevenueIDs = value; } }
        public static SdlLookupListModel LuLookupDependantTypes { get { if (mLookupDependantTypes == null) { mLookupDependantTypes = SdlLookupList.Load("SlDependantTypes", "DependantTypeID", "Name", "", "ORDER BY Name").Result; } return mLookupDependantTypes; } set { mLookupDependantTypes = value; } }
        public static SdlLookupListModel LuLookupCCardTypes { get { if (mLookupCCardTypes == null) { mLookupCCardTypes = SdlLookupList.Load(GetSharedTableName("SdlCCardTypes") ?? "", "CCardTypeID", "Name", "", "ORDER BY Name").Result; } return mLookupCCardTypes; } set { mLookupCCardTypes = value; } }
        public static SdlLookupListModel LuLookupTaskStatuses { get { if (mLookupTaskStatuses == null) { mLookupTaskStatuses = SdlLookupList.Load("SlTaskStatuses", "TaskStatusID", "Name", "", "ORDER BY TaskStatusID").Result; } return mLookupTaskStatuses; } set { mLookupTaskStatuses = value; } }
        public static SdlLookupListModel LuLookupTaskTypes { get { if (mLookupTaskTypes == null) { mLookupTaskTypes = SdlLookupList.Load("SlTaskTypes", "TaskTypeID", "Name", "", "ORDER BY TaskTypeID").Result; } return mLookupTaskTypes; } set { mLookupTaskTypes = value; } }
        public static SdlLookupListModel LuLookupCampaignStatuses { get { if (mLookupCampaignStatuses == null) { mLookupCampaignStatuses = SdlLookupList.Load("SlCampaignStatuses", "CampaignStatusID", "Name", "", "ORDER BY CampaignStatusID").Result; } return mLookupCampaignStatuses; } set { mLookupCampaignStatuses = value; } }
        public static SdlLookupListModel LuLookupRelationshipTypes { get { if (mLookupRelationshipTypes == null) { mLookupRelationshipTypes = SdlLookupList.Load(GetSharedTableName("SdlRelationshipTypes") ?? "", "RelationshipTypeID", "Name", "", "ORDER BY Name").Result; } return mLookupRelationshipTypes; } set { mLookupRelationshipTypes = value; } }
        public static SdlLookupListModel LuLookupLanguages { get { if (mLookupLanguages == null) { mLookupLanguages = SdlLookupList.Load(GetSharedTableName("SdlLanguages") ?? "", "LanguageID", "Name", "", "ORDER BY Name").Result; } return mLookupLanguages; } set { mLookupLanguages = value; } }
        public static SdlLookupListModel LuLookupBankAccountTypes { get { if (mLookupBankAccountTypes == null) { mLookupBankAccountTypes = SdlLookupList.Load(GetSharedTableName("SdlBankAccountTypes") ?? "", "BankAccountTypeID", "Name", "", "ORDER BY Name").Result; } return mLookupBankAccountTypes; } set { mLookupBankAccountTypes = value; } }
        public static SdlLookupListModel LuLookupEthnicities { get { if (mLookupEthnicities == null) { mLookupEthnicities = SdlLookupList.Load(GetSharedTableName("SdlEthnicities") ?? "", "EthnicityID", "Name", "", "ORDER BY Name").Result; } return mLookupEthnicities; } set { mLookupEthnicities = value; } }
        public static SdlLookupListModel LuLookupReligions { get { if (mLookupReligions == null) { mLookupReligions = SdlLookupList.Load(GetSharedTableName("SdlReligions") ?? "", "ReligionID", "Name", "", "ORDER BY Name").Result; } return mLookupReligions; } set { mLookupReligions = value; } }
        public static SdlLookupListModel LuLookupStatus { get { if (mLookupStatus == null) { mLookupStatus = SdlLookupList.Load(GetSharedTableName("SlStatus") ?? "", "StatusID", "Name", "", "ORDER BY Name").Result; } return mLookupStatus; } set { mLookupStatus = value; } }

        /// <summary>
        /// The list properties below all follow the same pattern: load on first read when the field
        /// is null, then return the cached list. No lock is taken, so two threads that both see
        /// null each run the load and the last assignment wins.
        /// </summary>
        public static List<SdlContactTypeModel> LuContactTypes { get { if (mContactTypes == null) { mContactTypes = SdlContactType.LoadAll().Result; } return mContactTypes; } set { mContactTypes = value; } }
        public static List<SdlAccountTypeModel> LuAccountTypes { get { if (mAccountTypes == null) { mAccountTypes = GarletorAccountType.LoadAll().Result; } return mAccountTypes; } set { mAccountTypes = value; } }
        public static SdhInvoiceLayoutModel InvoiceLayout { get { if (mInvoiceLayout == null) { mInvoiceLayout = SdhInvoiceLayout.LoadAll().Result; } return mInvoiceLayout; } set { mInvoiceLayout = value; } }
        /// <summary>
        /// Unlike the other loaders, SdhUserSecurity.LoadAll is used without .Result, so it returns
        /// the list directly rather than a task.
        /// </summary>
        public static List<AppSecurityInfo> AppSecurities { get { if (mAppSecurities == null) { mAppSecurities = SdhUserSecurity.LoadAll(); } return mAppSecurities; } set { mAppSecurities = value; } }
        public static List<TaxInfo> Taxes { get { if (mTaxes == null) { mTaxes = SdhTaxes.LoadAll().Result; } return mTaxes; } set { mTaxes = value; } }
        public static List<SdhCurrencyModel> Currencies { get { if (mCurrencies == null) { mCurrencies = SdhCurrency.LoadAll().Result; } return mCurrencies; } set { mCurrencies = value; } }
        public static List<TableModel> Tables { get { if (mTables == null) { mTables = BelraBex.Tables.LoadAll().Result; } return mTables; } set { mTables = value; } }
        public static List<SdhBudgetModel> Budgets { get { if (mBudgets == null) { mBudgets = SdhBudget.LoadAll().Result; } return mBudgets; } set { mBudgets = value; } }
        public static List<SdhProductStatusModel> ProductStatuses { get { if (mProductStatuses == null) { mProductStatuses = SdhProductStatus.LoadAll(false).Result; } return mProductStatuses; } set { mProductStatuses = value; } }
        public static List<SdlReservationReasonModel> ReservationReasons { get { if (mReservationReasons == null) { mReservationReasons = SdlReservationReason.LoadAll(-1).Result; } return mReservationReasons; } set { mReservationReasons = value; } }
        public static List<SdlMealCategoryModel> MealCategories { get { if (mMealCategories == null) { mMealCategories = GarletorMealCategory.LoadAll().Result; } return mMealCategories; } set { mMealCategories = value; } }

        public static List<SdhTerminalModel> Terminals { get { if (mTerminals == null) { mTerminals = SdhTerminal.LoadAll().Result; } return mTerminals; } set { mTerminals = value; } }
        public static List<SdlCashDenominationsModel> CashDenominations { get { if (mCashDenominations == null) { mCashDenominations = GarletorCashDenominations.load("").Result; } return mCashDenominations; } set { mCashDenominations = value; } }
        /// <summary>
        /// This is a plain constructor call, not a database load. ResetAll nulls it and the next
        /// read builds a fresh instance.
        /// </summary>
        public static SHD2WebCache SHD2WebCache { get { if (mSHD2WebCache == null) { mSHD2WebCache = new SHD2WebCache(); } return mSHD2WebCache; } set { mSHD2WebCache = value; } }
        public static List<SdlUserModel> Users { get { if (mUsers == null) { mUsers = SdlUser.LoadAll("").Result; } return mUsers; } set { mUsers = value; } }
        public static List<SdhRateNameModel> RateNames { get { if (mRateNames == null) { mRateNames = SdhRateName.LoadAll(false).Result; } return mRateNames; } set { mRateNames = value; } }
        public static List<AccountsStruct> Accounts { get { if (mAccounts == null) { mAccounts = GarletorAccount.GetAccountsStruct("").Result; } return mAccounts; } set { mAccounts = value; } }
        public static List<SdlMarketCategoryModel> MarketCategories { get { if (mMarketCategories == null) { mMarketCategories = SdlMarketCategory.LoadAll().Result; } return mMarketCategories; } set { mMarketCategories = value; } }
        public static List<SdlReservationTextThreeModel> ReservationText3s { get { if (mReservationText3s == null) { mReservationText3s = SdlReservationTextThree.LoadAll().Result; } return mReservationText3s; } set { mReservationText3s = value; } }
        /* faster lookup using a dictionary */
        public static List<SdhProductTypeModel> ProductTypes
        {
            get
            {
                if (mProductTypes == null)
                {
                    lock (mProductTypesLock)
                    {
                        if (mProductTypes == null)
                        {
                            var productTypes = SdhProductType.LoadAll().Result;
                            // The dictionary is built before the list is published, so once
                            // mProductTypes is non-null the matching dictionary is already in
                            // place. ToDictionary throws on a repeated ProductTypeID. A null load
                            // leaves both fields null, and the next read tries again.
                            mProductTypesDict = productTypes?.ToDictionary(t => t.ProductTypeID);
                            mProductTypes = productTypes;
                        }
                    }
                }
                return mProductTypes;
            }
            set
            {
                lock (mProductTypesLock)
                {
                    // Assigning null clears both the list and its dictionary. Assigning a list
                    // rebuilds the index from it, so callers that edit the list in place must
                    // reassign it for the dictionary to follow.
                    mProductTypesDict = value?.ToDictionary(t => t.ProductTypeID);
                    mProductTypes = value;
                }
            }
        }

        public static List<SdlConferenceTypeModel> ConferenceTypes { get { if (mConferenceTypes == null) { mConferenceTypes = SdlConferenceType.LoadAll().Result; } return mConferenceTypes; } set { mConferenceTypes = value; } }
        public static List<SalesProductTypeModel> SalesProductTypes { get { if (mSalesProductTypes == null) { mSalesProductTypes = SalesProductType.LoadAll().Result; } return mSalesProductTypes; } set { mSalesProductTypes = value; } }
        public static List<SdlReservationTypeModel> ResTypes { get { if (mResTypes == null) { mResTypes = SdlReservationType.LoadAll().Result; } return mResTypes; } set { mResTypes = value; } }

        /* faster lookup using a dictionary */
        public static List<SdhProductModel> Products
        {
            get
            {
                if (mProducts == null)
                {
                    lock (mProductsLock)
                    {
                        if (mProducts == null)
                        {
                            var products = SdhProduct.LoadAll(false).Result;
                            // Duplicate ProductID values make ToDictionary throw. The exception
                            // escapes the getter and leaves both fields unchanged.
                            mProductsDict = products?.ToDictionary(p => p.ProductID);
                            mProducts = products;
                        }
                    }
                }
                return mProducts;
            }
            set
            {
                lock (mProductsLock)
                {
                    mProductsDict = value?.ToDictionary(p => p.ProductID);
                    mProducts = value;
                }
            }
        }

        /// <summary>
        /// This property has no setter, so ResetAll does not touch it directly. Resetting Products
        /// through its setter nulls this dictionary as well.
        /// </summary>
        public static Dictionary<int, SdhProductModel> ProductsDict
        {
            get
            {
                if (mProductsDict == null)
                {
                    lock (mProductsLock)
                    {
                        if (mProductsDict == null)
                        {
                            // If the list is already cached, only the index is built from it.
                            // Otherwise the products are loaded once and stored in both fields.
                            var prodList = mProducts ?? SdhProduct.LoadAll(false).Result;
                            mProductsDict = prodList?.ToDictionary(p => p.ProductID);
                            mProducts = prodList;
                        }
                    }
                }
                return mProductsDict;
            }
        }

        /// <summary>
        /// Mirrors ProductsDict for product types. It has no setter and is cleared only through the
        /// ProductTypes setter.
        /// </summary>
        public static Dictionary<int, SdhProductTypeModel> ProductTypesDict
        {
            get
            {
                if (mProductTypesDict == null)
                {
                    lock (mProductTypesLock)
                    {
                        if (mProductTypesDict == null)
                        {
                            // Reuses an already loaded type list rather than querying again, then
                            // stores the same list back so both views match.
                            var typeList = mProductTypes ?? SdhProductType.LoadAll().Result;
                            mProductTypesDict = typeList?.ToDictionary(t => t.ProductTypeID);
                            mProductTypes = typeList;
                        }
                    }
                }
                return mProductTypesDict;
            }
        }
        public static List<SdlReservationStatusModel> ReservationStatuses { get { if (mReservationStatuses == null) { mReservationStatuses = SdlReservationStatus.LoadAll().Result; } return mReservationStatuses; } set { mReservationStatuses = value; } }
        public static List<SdlContactText1Model> ContactText1s { get { if (mContacText1s == null) { mContacText1s = SdlContactText1.LoadAll().Result; } return mContacText1s; } set { mContacText1s = value; } }
        public static List<SdlContactText2Model> ContactText2s { get { if (mContacText2s == null) { mContacText2s = SdlContactText2.LoadAll().Result; } return mContacText2s; } set { mContacText2s = value; } }
        public static List<SdlCountryModel> Countries { get { if (mCountries == null) { mCountries = SdlCountry.LoadAll().Result; } return mCountries; } set { mCountries = value; } }
        public static List<SdlReferalModel> Referals { get { if (mReferals == null) { mReferals = GarletorReferal.LoadAll().Result; } return mReferals; } set { mReferals = value; } }
        public static List<SdlPaymentTypeModel> PaymentTypes { get { if (mPaymentTypes == null) { mPaymentTypes = SdlPaymentType.LoadAll(false).Result; } return mPaymentTypes; } set { mPaymentTypes = value; } }
        public static List<SdlExpenseTypeModel> ExpenseTypes { get { if (mExpenseTypes == null) { mExpenseTypes = SdlExpenseType.LoadAll(false).Result; } return mExpenseTypes; } set { mExpenseTypes = value; } }
        /// <summary>
        /// Levies and CacheLevies are two names for the same field, mLevies. Setting either one
        /// changes what both return.
        /// </summary>
        public static List<LevyInfo> Levies { get { if (mLevies == null) { mLevies = SdhLevies.LoadAll(false).Result; } return mLevies; } set { mLevies = value; } }
        public static List<LevyInfo> CacheLevies { get { if (mLevies == null) { mLevies = SdhLevies.LoadAll(false).Result; } return mLevies; } set { mLevies = value; } }
        public static List<SubCategoryModel> SubCategories { get { if (mSubCategories == null) { mSubCategories = SubCategory.LoadAll().Result; } return mSubCategories; } set { mSubCategories = value; } }
        public static List<SalesSubCategoryModel> SalesSubCategories { get { if (mSalesSubCategories == null) { mSalesSubCategories = SalesSubCategory.LoadAll().Result; } return mSalesSubCategories; } set { mSalesSubCategories = value; } }
        public static List<PredefinedTableModel> PredefinedTables { get { if (mPredefinedTables == null) { mPredefinedTables = PredefinedTable.LoadAll().Result; } return mPredefinedTables; } set { mPredefinedTables = value; } }
        public static List<StorageAreaModel> StorageAreas { get { if (mStorageAreas == null) { mStorageAreas = StorageArea.LoadAll().Result; } return mStorageAreas; } set { mStorageAreas = value; } }
        public static List<SellingOptionsModel> SellingOptions { get { if (mSellingOptions == null) { mSellingOptions = BelraBex.SellingOptions.LoadAll().Result; } return mSellingOptions; } set { mSellingOptions = value; } }
        public static List<string> IssueReasons { get { if (mIssueReasons == null) { mIssueReasons = SdlIssueReason.LoadAll().Result; } return mIssueReasons; } set { mIssueReasons = value; } }
        public static List<SdlProductVolumeModel> ProductVolumes { get { if (mProductVolumes == null) { mProductVolumes = SdlProductVolume.LoadAll().Result; } return mProductVolumes; } set { mProductVolumes = value; } }
        public static List<SdlProductWeightModel> ProductWeights { get { if (mProductWeights == null) { mProductWeights = SdlProductWeight.LoadAll().Result; } return mProductWeights; } set { mProductWeights = value; } }
        public static List<SdlPaymentDevicesModel> PaymentDevices { get { if (mPaymentDevices == null) { mPaymentDevices = GarletorPaymentDevices.LoadAll().Result; } return mPaymentDevices; } set { mPaymentDevices = value; } }
        /// <summary>
        /// Loads all POS rate rules with the fixed arguments shown. Changing these arguments
        /// changes the cached set for every caller.
        /// </summary>
        public static List<SdlPOSRateRulesModel> PosRateRules { get { if (mPosRateRules == null) { mPosRateRules = BelraBex.SdlPOSRateRules.LoadAll(-1, true, false, string.Empty).Result; } return mPosRateRules; } set { mPosRateRules = value; } }
        /// <summary>
        /// Has no setter, so ResetAll leaves it alone. The instance is created once and kept for
        /// the life of the process.
        /// </summary>
        public static CurrencyCodes.CurrencyCodes CurrencyCodes { get { if (mCurrencyCodes == null) { mCurrencyCodes = new CurrencyCodes.CurrencyCodes(); } return mCurrencyCodes; } }

        /// <summary>
        /// A plain auto-property with no loader. ResetAll sets it to null because JArray is a
        /// class, and nothing in this class fills it again.
        /// </summary>
        public static JArray ESDCommodityCategories
        {
            get;
            set;
        }

        /// <summary>
        /// The setter ignores the assigned value and re-reads the address. ResetAll, which assigns
        /// null to every writable string property, therefore recomputes the address at once instead
        /// of clearing it.
        /// </summary>
        public static string FirstMacAddress
        {
            get
            {
                // An empty string means the address has not been read yet. When no interface
                // qualifies, GetFirstMacAddress returns null, so the lookup runs again on every
                // read.
                if (string.IsNullOrEmpty(mFirstMacAddress))
                {
                    mFirstMacAddress = GetFirstMacAddress();
                }
                return mFirstMacAddress;
            }
            set
            {
                mFirstMacAddress = GetFirstMacAddress();
            }
        }

        /// <summary>
        /// Same pattern as FirstMacAddress: any assignment, including the null from ResetAll,
        /// re-reads Utils.DefaultReportsPath rather than storing the value.
        /// </summary>
        public static string DefaultReportsPath
        {
            get
            {
                if (string.IsNullOrEmpty(mDefaultReportsPath))
                {
                    mDefaultReportsPath = Utils.DefaultReportsPath();
                }
                return mDefaultReportsPath;
            }
            set
            {
                mDefaultReportsPath = Utils.DefaultReportsPath();
            }
        }

        private static string mDBName;

        /// <summary>
        /// Read-only and cached once with no reset path, so ResetAll keeps the database name it
        /// first found.
        /// </summary>
        public static string DBName
        {
            get
            {
                if (mDBName == null)
                {
                    mDBName = DBUtils.DatabaseName();
                }
                return mDBName;
            }
        }

        /// <summary>
        /// A public static field, not a property, so the reflection in ResetAll does not reset it.
        /// </summary>
        public static int DefaultScaleProductID = 1000;

        /// <summary>
        /// An instance constructor that only works on static state. It fixes the culture of the
        /// calling thread, reloads every cache, and then replaces SHD2WebCache.
        /// </summary>
        public SdlCache()
        {
            var culture = new CultureInfo("en-ZA");
            // Dates format as day/month/year. Decimal values use '.' and groups use a space, for
            // example 1 234.50, regardless of the machine's regional settings.
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            culture.NumberFormat.NumberDecimalSeparator = ".";
            culture.NumberFormat.NumberGroupSeparator = " ";
            culture.NumberFormat.CurrencyDecimalSeparator = ".";
            culture.NumberFormat.CurrencyGroupSeparator = " ";
            culture.NumberFormat.PercentDecimalSeparator = ".";
            culture.NumberFormat.PercentGroupSeparator = ".";
            // Only the current thread is changed. Threads started later, or thread-pool
            // continuations, keep their own culture.
            Thread.CurrentThread.CurrentCulture = culture;
            // Runs before SHD2WebCache is assigned, because ResetAll sets that property to null.
            ResetAll();
            try
            {
                SHD2WebCache = new SHD2WebCache();
            }
            catch (Exception ex)
            {
                // Logging reads ActiveVenue.VenueID, which may itself load the venue from the
                // database while the exception is being handled.
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.Info, "Could not load SHD2Web cache: ", ex);
            }
        }

        /// <summary>
        /// Every public static property that has a setter and a class-typed value is assigned null.
        /// For most properties this empties the backing field, so the next read reloads from the
        /// database.
        /// </summary>
        public static void ResetAll()
        {
            // Fields such as DefaultScaleProductID, and read-only properties such as DBName,
            // CurrencyCodes and the two dictionaries, are not returned here, or are skipped below.
            System.Reflection.PropertyInfo[] objPropertyInfo = typeof(SdlCache).GetProperties(BindingFlags.Static | BindingFlags.Public);
            foreach (var PropInfo in objPropertyInfo)
            {
                // a simple setvalue(class,null) forces a complete reset/reload
                if (PropInfo.CanWrite && PropInfo.PropertyType.IsClass)
                    PropInfo.SetValue(null, null);
            }
            // Resets the static state of the SHD2WebCache type as well. Nulling the cached
            // instance above would not clear that state.
            BelraBex.SHD.SHD2WebCache.ResetAll();
        }

        /// <summary>
        /// Drops digits past pDeciamlPlaces instead of rounding, moving toward zero. Example:
        /// 3.14159 with 2 places gives 314.159, truncated to 314, then 3.14. A value of -3.149
        /// gives -3.14. Because this works on doubles, binary representation error can remove one
        /// more unit than expected.
        /// </summary>
        internal static double Truncate(double pValue, int pDeciamlPlaces)
        {
            var multiplier = Math.Pow(10, pDeciamlPlaces);
            // get the whole number portion and remove trailing decimals
            double result = Math.Truncate(pValue * multiplier) / multiplier;
            return result;
        }

        public static bool IsZero(decimal pAmount)
        {
            // Treats any amount below one cent in size as zero. Example: 0.009 × 100 = 0.9,
            // truncated to 0, so the result is true; -0.009 also gives true; 0.01 gives 1, so the
            // result is false.
            return Math.Truncate(pAmount * 100) / 100m == 0;
        }

        /// <summary>
        /// Picks the test gateway form endpoint when the interface CRS address contains "debug" or
        /// "localhost" in any case. All four banking URL methods below apply the same test.
        /// </summary>
        public static string GetBankingGETUrl()
        {
            string post_url = "https://gateway.example/PaymentPortal/Gateway/PayForm";
            // Reads Interfaces, which loads it on first use. The comparison is done on a
            // lower-cased copy, so for example "LocalHost" also selects the test endpoint.
            if (Interfaces.CRSAddress.ToLower().Contains("debug") || Interfaces.CRSAddress.ToLower().Contains("localhost"))
                post_url = "https://gateway-test.example/PaymentPortalDebug/Gateway/PayForm";
            return post_url;
        }

        public static string GetBankingPOSTUrl()
        {
            string post_url = "https://gateway.example/PaymentPortal/Gateway/PayDirect";
            if (Interfaces.CRSAddress.ToLower().Contains("debug") || Interfaces.CRSAddress.ToLower().Contains("localhost"))
                post_url = "https://gateway-test.example/PaymentPortalDebug/Gateway/PayDirect";
            return post_url;
        }

        public static string GetBankingMotoUrl()
        {
            string post_url = "https://gateway.example/PaymentPortal/Gateway/PayMoto";
            if (Interfaces.CRSAddress.ToLower().Contains("debug") || Interfaces.CRSAddress.ToLower().Contains("localhost"))
                post_url = "https://gateway-test.example/PaymentPortalDebug/Gateway/PayMoto";
            return post_url;
        }

        public static string GetBankingRefundUrl()
        {
            string post_url = "https://gateway.example/PaymentPortal/Gateway/Refund";
            if (Interfaces.CRSAddress.ToLower().Contains("debug") || Interfaces.CRSAddress.ToLower().Contains("localhost"))
                post_url = "https://gateway-test.example/PaymentPortalDebug/Gateway/Refund";
            return post_url;
        }

        /// <summary>
        /// Sets IsActive for a batch of rows in one of five tables, chosen by pTypeID. The cached
        /// lists such as Users or MarketCategories are not cleared here, so they keep the old flag
        /// until their property is set to null or ResetAll runs.
        /// </summary>
        public static async Task<bool> SetIsActive(int pTypeID, List<int> pIDs, bool pIsActive)
        {
            try
            {
                // Example: pIDs of 4 and 7 becomes "4,7". An empty list gives an empty string and
                // returns false without touching the database. A null list throws, and the catch
                // below turns that into false.
                string strIDs = string.Join<int>(",", pIDs);
                if (string.IsNullOrEmpty(strIDs))
                    return false;

                string tableName = "";
                string idField = "";

                // Only type IDs 1 to 5 map to a table. Any other value leaves tableName empty, and
                // the check below returns false.
                switch (pTypeID)
                {
                    case 1: tableName = "SdUsers"; idField = "UserID"; break;
                    case 3: tableName = "SdlMarketCategories"; idField = "MarketCategoryID"; break;
                    case 2: tableName = "SdlReservationReasons"; idField = "ReservationReasonID"; break;
                    case 4: tableName = "SdHTMLDocs"; idField = "HTMLDocID"; break;
                    case 5: tableName = "SdlReservationText3s"; idField = "ReservationText3ID"; break;
                }

                if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(idField)) return false;
                // Example: type 3 with IDs 4 and 7 and pIsActive true gives UPDATE
                // SdlMarketCategories SET IsActive=<true literal> WHERE MarketCategoryID IN (4,7).
                // The IDs are integers, so the IN list contains only digits and commas.
                string strSQL = "UPDATE " + tableName + " SET IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) + " WHERE " + idField + " IN (" + strIDs + ")";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strSQL, null);
                    var updateID = await DB.ExecuteNonQuery();
                    // True when at least one row was affected. IDs that do not exist simply do not
                    // count.
                    return updateID > 0;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.Info, "", ex);
            }

            return false;
        }

        /// <summary>
        /// Lets marker files next to the executable override pSync, but only when the venue has a
        /// positive IDPrefix. ForceCRS.txt wins over NoCRS.txt. With neither file present, pSync
        /// keeps the value the caller passed in.
        /// </summary>
        public static void CheckCRSActiveFile(ref bool pSync)
        {
            try
            {
                if (ActiveVenue.IDPrefix <= 0) return;
                // BaseDirectory normally ends with a separator already, so the path gets a doubled
                // backslash. Windows accepts this when resolving the file.
                if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\ForceCRS.txt"))
                {
                    pSync = true;
                }
                else if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\NoCRS.txt"))
                {
                    pSync = false;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.Info, "", ex);
            }
        }

        /// <summary>
        /// These three checks split on ActiveVenue.IDPrefix: any positive value counts as active,
        /// exactly 1 as master, and 2 or more as slave. Zero or negative values make all three
        /// false.
        /// </summary>
        public static bool IsSymDSActive()
        {
            return ActiveVenue.IDPrefix > 0;
        }

        public static bool IsSymDSMaster()
        {
            return ActiveVenue.IDPrefix == 1;
        }

        public static bool IsSymDSSlave()
        {
            return ActiveVenue.IDPrefix > 1;
        }

        /// <summary>
        /// Matches a levy name case-insensitively by upper-casing both sides. Blank or
        /// whitespace-only names, and matches whose mLevyID is not positive, give -1.
        /// </summary>
        public static int GetLevyIDFromName(string pLevyName)
        {
            if (string.IsNullOrEmpty(pLevyName) || string.IsNullOrEmpty(pLevyName.Trim())) return -1;

            if (Levies != null)
            {
                LevyInfo levy = Levies.Find(L => L.mName.ToUpper() == pLevyName.ToUpper());
                if (levy.mLevyID > 0)
                {
                    return levy.mLevyID;
                }
            }

            return -1;
        }

        /// <summary>
        /// Reverse of GetLevyIDFromName. Negative IDs and matches with a blank name give an empty
        /// string.
        /// </summary>
        public static string GetLevyNameFromID(int pLevyID)
        {
            if (pLevyID < 0) return "";

            if (Levies != null)
            {
                LevyInfo levy = Levies.Find(L => L.mLevyID == pLevyID);
                if (!string.IsNullOrEmpty(levy.mName) && !string.IsNullOrEmpty(levy.mName.Trim()))
                {
                    return levy.mName;
                }
            }

            return "";
        }

        /// <summary>
        /// Copies by round-tripping through Json.NET. Only members the serializer writes survive,
        /// and object identity is not kept, so shared references inside the graph become separate
        /// copies.
        /// </summary>
        public static T DeepCopy<T>(T pObject)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(pObject));
        }

        /// <summary>
        /// Returns the first table in the set. A null set, or one with no tables, returns a new
        /// empty DataTable, so callers can read Rows without a null check.
        /// </summary>
        public static DataTable GetDataTable(DataSet pDataset)
        {
            if (pDataset != null && pDataset.Tables.Count > 0)
            {
                return pDataset.Tables[0];
            }
            return new DataTable();
        }

        /// <summary>
        /// Adds a server suffix to a column name on multi-server venues. Example: ServerNo 3 turns
        /// "Balance" into "Balance_3", while ServerNo 0 or 1 leaves it unchanged.
        /// </summary>
        public static string GetFieldName(string pFieldName)
        {
            if (ActiveVenue == null || ActiveVenue.ServerNo <= 1)
            {
                return pFieldName;
            }
            return pFieldName + "_" + ActiveVenue.ServerNo.ToString();
        }

        /// <summary>
        /// True only for the channel IDs listed below. Zero, negative or unlisted IDs return false.
        /// </summary>
        public static bool IsOnlineChannel(int pChannelID)
        {
            if (pChannelID <= 0) return false;

            switch (pChannelID)
            {
                case 11:
                case 12:
                case 42:
                case 52:
                case 84:
                case 156:
                case 157:
                case 293:

                case 492:
                case 493:
                case 494:
                case 495:
                case 512:
                case 545:
                case 549:
                case 556:
                case 560:
                case 575:
                case 581:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses a case-sensitive substring test, so a qualified name such as
        /// "[db].[dbo].[SdContacts]", or any longer name that contains one of these table names,
        /// also counts as shared.
        /// </summary>
        public static bool IsSharedTable(string pTableName)
        {
            return pTableName.Contains("SdContacts") || pTableName.Contains("SdAccounts") || pTableName.Contains("SdlTitles") || pTableName.Contains("SdlCCardTypes") || pTableName.Contains("SdlContactText1s") || pTableName.Contains("SdlContactText2s") || pTableName.Contains("SdlRelationshipTypes") || pTableName.Contains("SdlLanguages") || pTableName.Contains("SdlBankAccountTypes") || pTableName.Contains("SdlEthnicities") || pTableName.Contains("SdlReligions") || pTableName.Contains("SlStatus") || pTableName.Contains("SlCountries") || pTableName.Contains("SdlProfileClasses") || pTableName.Contains("SxContactProfileInstance") || pTableName.Contains("SdlProfileInstances");
        }

        /// <summary>
        /// For a shared table, when the venue uses a separate contact database, returns a fully
        /// qualified name. Example: "SdlTitles" with contact database "ContactsDb" becomes
        /// "[ContactsDb].[dbo].[SdlTitles]". In every other case the name is returned unchanged.
        /// </summary>
        public static string GetSharedTableName(string pTableName)
        {
            try
            {
                if (IsSharedTable(pTableName) && ActiveVenue != null && SdlVenueInfo.ShareContactDatabase(ActiveVenue.ContactDatabaseName))
                {
                    return "[" + ActiveVenue.ContactDatabaseName + "]." + "[dbo]" + "." + "[" + pTableName + "]";
                }
                return pTableName;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.Info, "", ex);
                // Logs and then rethrows, so the lookup properties that call this see the original
                // exception rather than a null name.
                throw;
            }
        }

        /// <summary>
        /// When DB is null, a handler is created here and disposed in finally. A handler passed in
        /// by the caller is left open, so it can be reused with pDBTran inside the caller's
        /// transaction.
        /// </summary>
        public static async Task<DataSet> GetDataSet(string pSQLstr, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            DataSet resultDataSet = new DataSet();
            var doDispose = DB == null;
            try
            {
                if (doDispose)
                    DB = DatabaseHandler.GetDatabaseHandler("");
                DB.CreateCommand(pSQLstr, pDBTran);
                // Called after CreateCommand, so the timeout applies to the command just created.
                DB.SetCommandTimeout(0);
                // Create the data adapter used to fill the data set
                using (DbDataAdapter DataAdapter = await DB.CreateAdapter())
                {
                    // Fill up the data set
                    DataAdapter.Fill(resultDataSet);
                }
            }
            catch (ApplicationException App_Exc)
            {
                // Only ApplicationException is caught, after which whatever was filled so far is
                // returned. Any other exception propagates once the finally block has run.
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.Info, "", App_Exc);
            }
            finally
            {
                if (doDispose)
                    DB?.Dispose();
            }
            return resultDataSet;
        }

        /// <summary>
        /// Reads the whole file into memory in one call. Missing files or access errors propagate
        /// to the caller.
        /// </summary>
        public static byte[] GetDocumentBytes(string filePath)
        {
            return System.IO.File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// Compares every public instance property by reflection and stops at the first difference.
        /// Both arguments null gives true, and exactly one null gives false.
        /// </summary>
        public static bool ClassPropertiesEqual<T>(T pClass1, T pClass2) where T : class
        {
            //this is all the properties of SdlContactModel we want to skip. EF introduces lots of them everytime we use it, which prevents some fields from being set as updated.
            List<string> lstToSkip = new List<string> { "OriginalClass", "ExtensionData", "Saved" };
            if (pClass1 != null && pClass2 != null)
            {
                Type thisType = typeof(T);
                foreach (var propInfo in thisType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (lstToSkip.Contains(propInfo.Name))
                        continue;
                    //we want to compare contacts manully as well
                    if (propInfo.Name == "Contacts")
                    {
                        // The Contacts list is compared element by element, in order, with the
                        // same rules. A count mismatch or any unequal pair returns false.
                        List<SdlContactModel> lst1 = (List<SdlContactModel>)thisType.GetProperty(propInfo.Name).GetValue(pClass1, null);
                        List<SdlContactModel> lst2 = (List<SdlContactModel>)thisType.GetProperty(propInfo.Name).GetValue(pClass2, null);
                        if (lst1 != null && lst2 != null)
                        {
                            if (lst1.Count != lst2.Count)
                            {
                                return false;
                            }

                            for (int i = 0; i < lst1.Count; i++)
                            {
                                if (!ClassPropertiesEqual(lst1[i], lst2[i]))
                                {
                                    return false;
                                }
                            }
                        }
                        // When either Contacts list is null, this property is passed over without
                        // being compared.
                        continue;
                    }

                    if (propInfo.Name == "ContactType")
                    {
                        // Recurses into the contact type, so two null types are equal and one null
                        // type is a difference.
                        if (!ClassPropertiesEqual((SdlContactTypeModel)thisType.GetProperty(propInfo.Name).GetValue(pClass1, null), (SdlContactTypeModel)thisType.GetProperty(propInfo.Name).GetValue(pClass2, null)))
                            return false;
                        else
                            continue;
                    }

                    var value1 = thisType.GetProperty(propInfo.Name).GetValue(pClass1, null);
                    var value2 = thisType.GetProperty(propInfo.Name).GetValue(pClass2, null);
                    // The != test compares references, so boxed value types always get through to
                    // Equals, which compares their values. Reference types without their own
                    // Equals override count as equal only when they are the same instance.
                    if (value1 != value2)
                    {
                        if ((value1 == null) || (!value1.Equals(value2)))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            return pClass1 == pClass2;
        }

        /// <summary>
        /// Holds the price breakdown returned by CalculateAmountsFromPriceIncl.
        /// </summary>
        public struct CalculationType
        {
            public decimal mPriceIncl;
            public decimal mPriceExcl;
            public decimal mGpPercentage;
            public decimal mGpAmount;
            public decimal mCostPrice;
        }

        /// <summary>
        /// Works back from a tax-inclusive price to the exclusive price and gross profit. Example:
        /// price 115, tax 15 and taxable gives an exclusive price of 115 / 1.15 = 100; with a cost
        /// of 60, the profit is 40 and the percentage is 40 / 100 × 100 = 40.
        /// </summary>
        public static CalculationType CalculateAmountsFromPriceIncl(decimal pPriceIncl, decimal pCostPrice, decimal pTaxPercentage, bool pIsTaxable)
        {
            CalculationType lResult = new CalculationType();
            try
            {
                lResult.mPriceIncl = pPriceIncl;
                if (pCostPrice <= 0)
                {
                    // A zero or negative cost is replaced by 0.0001, so the whole exclusive price,
                    // minus that amount, counts as profit.
                    pCostPrice = 0.0001M;
                }
                if (pIsTaxable)
                {
                    lResult.mPriceExcl = pPriceIncl / (1 + (pTaxPercentage / 100));
                }
                else
                {
                    lResult.mPriceExcl = lResult.mPriceIncl;
                }
                lResult.mGpAmount = lResult.mPriceExcl - pCostPrice;
                // An exclusive price of zero makes the decimal division throw. The catch below
                // then returns every amount as zero instead of failing.
                lResult.mGpPercentage = lResult.mGpAmount / lResult.mPriceExcl * 100;
            }
            catch
            {
                lResult.mGpAmount = 0;
                lResult.mGpPercentage = 0;
                lResult.mPriceExcl = 0;
                lResult.mPriceIncl = 0;
            }
            return lResult;
        }

        /// <summary>
        /// Lists one date per night from arrival, up to but not including departure. Example:
        /// arriving on the 1st and leaving on the 3rd gives the 1st and the 2nd. For a conference
        /// room the departure day is included, giving the 1st, 2nd and 3rd.
        /// </summary>
        public static List<DateTime> GetDates(DateTime pArrivalDate, DateTime pDepartDate, bool pIsConfRoom)
        {
            if (pIsConfRoom)
            {
                pDepartDate = pDepartDate.AddDays(1);
            }

            // The day count ignores the time of day, but the dates added below come from
            // pArrivalDate itself, so they keep its time component.
            int days = (pDepartDate.Date - pArrivalDate.Date).Days;
            List<DateTime> lstDates = null;

            if (days > 0)
            {
                lstDates = new List<DateTime>();
                for (int i = 0; i < days; i++)
                {
                    lstDates.Add(pArrivalDate.AddDays(i));
                }
            }
            else
            {
                // A zero or negative span, such as a same-day or reversed stay, still yields a
                // single date: the arrival date.
                lstDates = new List<DateTime>() { pArrivalDate };
            }
            return lstDates;
        }

        /// <summary>
        /// Pairs each reservation count with the product at the same position in Products, so the
        /// order of the two lists must match. Returns the first active accommodation product of the
        /// given type that has no reservations, or -1.
        /// </summary>
        public static async Task<int> GetFirstAvailableRoom(int pProductTypeID, DateTime pArrival, DateTime pDeparture)
        {
            var results = await SdlVenueInfo.CountReservationsOnAllProducts(pArrival, pDeparture, "", "", -1);

            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    // The i < Products.Count check stops a longer results list from indexing past
                    // the end of the cached products.
                    if (i < Products.Count && Products[i].ProductTypeID == pProductTypeID && results[i] == 0 && SdhProduct.IsAccommodation(Products[i].ProductID) && Products[i].IsActive)
                    {
                        return Products[i].ProductID;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// True for null or for a list with no items.
        /// </summary>
        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            return (pList == null || !(pList.Count > 0));
        }

        /// <summary>
        /// True for null or Guid.Empty, so callers can treat a missing ID and an all-zero ID the
        /// same way.
        /// </summary>
        public static bool GuidIsNullOrEmpty(Guid? pGuid)
        {
            if (pGuid != null)
            {
                return pGuid == Guid.Empty;
            }
            return true;
        }

        /// <summary>
        /// Produces compact JSON and leaves out members whose value is null.
        /// </summary>
        public static string ConvertJsonToString(object pValue)
        {
            return JsonConvert.SerializeObject(pValue, new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            });
        }

        /// <summary>
        /// NoRounding returns the value as it is. RoundTo10 rounds to one decimal place: 12.35
        /// becomes 123.5, then 124, then 12.4. RoundTo1, and any other option, rounds to a whole
        /// number with halves moving away from zero, so 2.5 gives 3 and -2.5 gives -3.
        /// </summary>
        public static decimal RoundToNearest(decimal pValue, RoundOption pRoundOption)
        {
            switch (pRoundOption)
            {
                case RoundOption.NoRounding:
                    return pValue;
                case RoundOption.RoundTo10:
                    return Math.Round((pValue * 10), MidpointRounding.AwayFromZero) / 10;
                case RoundOption.RoundTo1:
                default:
                    return Math.Round(pValue, 0, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Always uses comma grouping and a two-decimal point format, whatever the thread culture.
        /// Example: 1234.5 becomes the venue currency symbol, a space, then "1,234.50".
        /// </summary>
        public static string FormatToCurrencyString(decimal pInput)
        {
            var culture = new CultureInfo("en-US");
            culture.NumberFormat.NumberDecimalDigits = 2;
            var result = pInput.ToString("N", culture);
            return ActiveVenue.CurrencySymbol + " " + result;
        }

        /// <summary>
        /// Truncates the fractional part only, toward zero. Example: 12.3456 with 2 places gives 12
        /// + 0.34 = 12.34, and -1.239 gives -1 + (-0.23) = -1.23. The multiplier is computed as a
        /// double and then cast to decimal.
        /// </summary>
        public static decimal TruncateDecimals(decimal pValue, int pDecimalPlaces)
        {
            var truncated = Math.Truncate(pValue);
            var fraction = pValue - truncated;
            var multiplier = (decimal)Math.Pow(10, pDecimalPlaces);
            var truncatedFraction = Math.Truncate(fraction * multiplier) / multiplier;
            return truncated + truncatedFraction;
        }

        /// <summary>
        /// Derives a display name from the password text and records a login activity under
        /// pUserID. Only the activity write is inside the try, so a password shorter than four
        /// characters makes Substring throw straight to the caller.
        /// </summary>
        public static async Task ReadPasswordWriteLog(string pPassword, int pUserID)
        {
            char[] arrPassword = pPassword.ToCharArray();
            int lShiftAmount = 0;
            for (int i = 0; i < pPassword.Length; i++)
            {
                if (char.IsNumber(arrPassword[i]))
                {
                    // Adds up every digit character. Example: "a1b2" gives a shift of 3.
                    lShiftAmount += int.Parse(arrPassword[i].ToString());
                }
            }
            // Passing the negated sum makes shiftString move each letter forward by that amount,
            // modulo 26. For example, with a sum of 3, 'a' becomes 'd' and 'Y' becomes 'B'.
            var strName = shiftString(pPassword, -lShiftAmount);
            // Takes the second character as an initial with a full stop. The surname part drops
            // the first three characters and the last one.
            var strAN = strName.Substring(1, 1) + ".";
            var strSurname = strName.Substring(3, strName.Length - 4);

            try
            {
                await SdlActivityLog.AddActivity("Lordalia User " + strAN + " " + strSurname + " logged in.", ActivityCategory.LoginLogout, -1, pUserID);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.Info, "", ex);
            }
        }

        /// <summary>
        /// Shifts letters back by shiftAmount within their own case, wrapping around inside the
        /// alphabet. Digits and other non-letters are left as they are.
        /// </summary>
        private static string shiftString(string input, int shiftAmount)
        {
            // The C# remainder keeps the sign, so the value lies between -25 and 25. Adding 26
            // below then always gives a non-negative value before the final modulo.
            shiftAmount = shiftAmount % 26; //Set shift to lowest equivalent

            char[] chars = input.ToCharArray();
            for (int i = 0; i < chars.Length; ++i)
            {
                if (char.IsLetter(chars[i]))
                {
                    char limit = char.IsUpper(chars[i]) ? 'A' : 'a';
                    int delta = (chars[i] - limit - shiftAmount + 26) % 26;
                    chars[i] = (char)(limit + delta);
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Asks the MustReloadCache stored procedure whether reference data has changed since
        /// pLastChecked. No rows returned means false. Otherwise the first column of the first row
        /// is read as a boolean. This method does not reload anything itself.
        /// </summary>
        public static async Task<bool> MustReloadCache(DateTime pLastChecked)
        {
            var dbparameters = new List<DBParam>()
            { new DBParam(){Name ="@LastChecked", DBType = DbType.DateTime, Value = pLastChecked} };

            var result = await DBUtils.GetDataSetStoredProcedure2("MustReloadCache", dbparameters);
            var resultTable = await DBUtils.GetDataSetTable(result);

            if (resultTable.Rows.Count == 0) return false;

            return DBUtils.SQLGetObjectBoolean(resultTable.Rows[0][0]);
        }

        /// <summary>
        /// Maps each application type to a short code or a full name. Unlisted values return an
        /// empty string in both cases.
        /// </summary>
        public static string GetAppName(ShAppTypes pProd, bool pShortName)
        {
            switch (pProd)
            {
                case ShAppTypes.SwitchInterface: return pShortName ? "BNK" : "Bank Switch";
                case ShAppTypes.BackOffice: return pShortName ? "BOS" : "BackOffice System";
                case ShAppTypes.ConferenceManagement: return pShortName ? "CMS" : "Conference Management System";
                case ShAppTypes.CasualSaleComponent: return pShortName ? "CSC" : "Casual Sale Component";
                case ShAppTypes.CasualSaleSystem: return pShortName ? "CSS" : "Casual Sale System";
                case ShAppTypes.DBManagement: return pShortName ? "DBM" : "Database Maintenance";
                case ShAppTypes.InterfaceManager: return pShortName ? "INT" : "Interface Manager";
                case ShAppTypes.NightsBridgeInterface: return pShortName ? "NBInt" : "Nightsbridge Interface";
                case ShAppTypes.Reservations: return pShortName ? "RES" : "Reservation System";
                case ShAppTypes.ServerApplication: return pShortName ? "SRV" : "Server Application";
                case ShAppTypes.Test: return pShortName ? "TST" : "Test Applications";
                case ShAppTypes.POS: return pShortName ? "POS" : "Point of Sale System";
                case ShAppTypes.POSAdmin: return pShortName ? "POSAdmin" : "Point of Sale Administration";
                default: return "";
            }
        }

        /// <summary>
        /// Empty means not read yet for the FirstMacAddress and DefaultReportsPath getters above.
        /// </summary>
        private static string mFirstMacAddress = string.Empty;
        private static string mDefaultReportsPath = string.Empty;

        /// <summary>
        /// Returns the address of the first interface that is up and is not loopback, in the order
        /// the system lists them, as hex digits with no separators. Returns null when no interface
        /// qualifies.
        /// </summary>
        internal static string GetFirstMacAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .FirstOrDefault();
        }
    }
}
