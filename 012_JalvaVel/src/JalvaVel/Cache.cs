/*
 * Keeps the active venue's setup data in static fields shared by the whole process. Each list
 * property fetches its data from Legacy2API on first read and holds it until Reset clears it or a
 * setter replaces it. LoadAll fills the lists at once under mLock. The lookup methods (product,
 * tax, expense, levy, payment) scan the cached lists one by one and return -1, an empty string or
 * a blank model when nothing matches. Creating an instance only runs the static Reset and,
 * optionally, LoadAll, so it changes state that every caller sees. The tax methods work out the
 * tax contained in a gross amount and switch to the long-stay rate for qualifying stays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace JalvaVel
{
    /// <summary>
    /// What the desktop applications keep of the active venue: its setup lists, loaded once through the Lordalia API
    /// (Legacy2API) and reloaded after a list is set to null.
    /// </summary>
    public class Cache
    {
        /// <summary>
        /// Reloads the cache: forgets every list, and with pLoadNow loads them again at once.
        /// </summary>
        public Cache(bool pLoadNow)
        {
            // Reset and LoadAll are static, so constructing an instance reloads the cache for the
            // whole process rather than building a per-instance copy.
            Reset();

            if (pLoadNow)
            {
                // Without pLoadNow the lists stay null, and each one is fetched by its property on
                // first read.
                LoadAll();
            }
        }

        /// <summary>
        /// Taken by Reset, LoadAll and the column cache in UIColumnLength; the lazy list getters
        /// read and assign their fields without taking it.
        /// </summary>
        private static readonly object mLock = new object();

        /// <summary>
        /// A value of zero or below means the venue is not yet known, and the ActiveVenueID getter
        /// then tries the config file on each read until it gets a positive ID.
        /// </summary>
        private static int mActiveVenueID = -1;
        /// <summary>
        /// A value of zero or below makes ActiveUserID fall back to the venue's interface user;
        /// Reset does not clear this field or mActiveVenueID.
        /// </summary>
        private static int mActiveUserID = -1;
        private static SdlVenueInfoModel mActiveVenue;
        private static List<SdhTerminalModel> mTerminals;
        private static List<SdlPaymentTypeModel> mPayments;
        private static List<SdhProductModel> mProducts;
        private static List<SdhProductTypeModel> mProductTypes;
        private static List<StorageAreaModel> mStorageAreas;
        private static List<SalesProductTypeModel> mSalesProductTypes;
        private static List<SdlPaymentDevicesModel> mPaymentDevices;
        private static SdlInterfacesModel mInterfaces;
        private static List<SdlLookupElement> mLookupPOSRevenueIDs;
        private static List<TaxInfo> mTaxes;
        private static List<LevyInfo> mLevies;
        private static List<SdlExpenseTypeModel> mExpenseTypes;
        /// <summary>
        /// Column metadata per table name, filled by UIColumnLength; the comparer ignores case, so
        /// table names that differ only in case share one entry.
        /// </summary>
        private static readonly Dictionary<string, List<ColumnModel>> mTableColumns = new Dictionary<string, List<ColumnModel>>(StringComparer.OrdinalIgnoreCase);

        #region Venue and user

        /// <summary>
        /// The venue of this install: VenueID of SemperConfig.json, unless an application sets it.
        /// </summary>
        public static int ActiveVenueID
        {
            get
            {
                // The config is read again whenever the stored ID is zero or below, so a failed
                // read is retried on the next access instead of being kept.
                if (mActiveVenueID <= 0)
                {
                    try
                    {
                        mActiveVenueID = SdlDB.ReadLordaliaConfig().VenueID;
                    }
                    catch
                    {
                        // Any exception while reading the config leaves -1, which callers treat as
                        // no venue.
                        mActiveVenueID = -1;
                    }
                }

                return mActiveVenueID;
            }
            set
            {
                mActiveVenueID = value;
            }
        }

        public static SdlVenueInfoModel ActiveVenue
        {
            get
            {
                // Fetched on first read and kept until Reset sets it back to null; a null result
                // from the API is not kept, so the API is asked again on the next read.
                if (mActiveVenue == null)
                {
                    mActiveVenue = Legacy2API.GetActiveVenue();
                }

                return mActiveVenue;
            }
            set
            {
                mActiveVenue = value;
            }
        }

        /// <summary>
        /// The user the application works as; the venue's interface user until someone logs in.
        /// </summary>
        public static int ActiveUserID
        {
            get
            {
                // Example: before login mActiveUserID is -1, so the venue's InterfaceUserID is
                // returned; once a login sets it to 42, 42 is returned.
                return mActiveUserID > 0 ? mActiveUserID : ActiveVenueInterfaceUserID;
            }
            set
            {
                mActiveUserID = value;
            }
        }

        public static int ActiveVenueInterfaceUserID
        {
            get
            {
                SdlVenueInfoModel lVenue = ActiveVenue;
                // -1 when the venue cannot be loaded.
                return lVenue == null ? -1 : lVenue.InterfaceUserID;
            }
        }

        public static bool ActiveVenueActiveOutsInPOS
        {
            get
            {
                SdlVenueInfoModel lVenue = ActiveVenue;
                return lVenue != null && lVenue.ActiveOutsInPOS;
            }
        }

        public static bool ActiveUserMayExecute(int pFuncRight, Form pForm)
        {
            // Starts false, so an API exception counts as having no right; the error is logged and
            // the user still sees the message below.
            bool lMayExecute = false;
            try
            {
                lMayExecute = Legacy2API.UserAppSecurityExist(ActiveUserID, pFuncRight);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(ActiveVenueID, LordaliaLogType.Error, "", ex);
            }

            if (!lMayExecute)
            {
                // Shown for each denial, including one caused by an exception; with a null form
                // the caption falls back to a fixed text.
                MessageBox.Show(pForm, "You do not have the rights to use this function.", pForm == null ? "Lordalia" : pForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return lMayExecute;
        }

        public static bool IsServerPC()
        {
            string lServer = Legacy2API.GetServerComputerName();
            // Compares the server name from the API, trimmed and ignoring case, with this
            // machine's name; a null or empty server name means this machine is not the server.
            return !string.IsNullOrEmpty(lServer) && string.Equals(lServer.Trim(), System.Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Lists

        public static List<SdhTerminalModel> Terminals
        {
            // Same lazy pattern for each list below: the field is fetched from the API only while
            // it is null, and the setter lets a caller replace it, or set null to force a reload.
            // A null API result is requested again on the next read.
            get { return mTerminals ?? (mTerminals = Legacy2API.LoadAllTerminals()); }
            set { mTerminals = value; }
        }

        public static List<SdlPaymentTypeModel> Payments
        {
            get { return mPayments ?? (mPayments = Legacy2API.LoadAllPaymentTypes()); }
            set { mPayments = value; }
        }

        public static List<SdhProductModel> Products
        {
            // GetPOSProductID clears this field when the API returns a product that is not in the
            // list, so the new product shows up on the next read.
            get { return mProducts ?? (mProducts = Legacy2API.LoadAllProducts()); }
            set { mProducts = value; }
        }

        public static List<SdhProductTypeModel> ProductTypes
        {
            get { return mProductTypes ?? (mProductTypes = Legacy2API.LoadAllProductTypes1()); }
            set { mProductTypes = value; }
        }

        public static List<StorageAreaModel> StorageAreas
        {
            get { return mStorageAreas ?? (mStorageAreas = Legacy2API.LoadAllStorageAreas()); }
            set { mStorageAreas = value; }
        }

        public static List<SalesProductTypeModel> SalesProductTypes
        {
            get { return mSalesProductTypes ?? (mSalesProductTypes = Legacy2API.LoadAllSalesProductTypes()); }
            set { mSalesProductTypes = value; }
        }

        public static List<SdlPaymentDevicesModel> PaymentDevices
        {
            get { return mPaymentDevices ?? (mPaymentDevices = Legacy2API.LoadAllPaymentDevices()); }
            set { mPaymentDevices = value; }
        }

        public static SdlInterfacesModel Interfaces
        {
            get { return mInterfaces ?? (mInterfaces = Legacy2API.LoadInterfaces()); }
            set { mInterfaces = value; }
        }

        public static List<SdlLookupElement> LuLookupPOSRevenueIDs
        {
            get { return mLookupPOSRevenueIDs ?? (mLookupPOSRevenueIDs = Legacy2API.GetLookupPOSRevenueIDs()); }
            set { mLookupPOSRevenueIDs = value; }
        }

        public static List<TaxInfo> Taxes
        {
            get { return mTaxes ?? (mTaxes = Legacy2API.LoadAllTaxes()); }
            set { mTaxes = value; }
        }

        public static List<LevyInfo> Levies
        {
            get { return mLevies ?? (mLevies = Legacy2API.LoadAllLevies()); }
            set { mLevies = value; }
        }

        public static List<SdlExpenseTypeModel> ExpenseTypes
        {
            get { return mExpenseTypes ?? (mExpenseTypes = Legacy2API.LoadAllExpenseTypes()); }
            set { mExpenseTypes = value; }
        }

        /// <summary>
        /// Forgets every list, so that each is loaded again when next used.
        /// </summary>
        public static void Reset()
        {
            // mActiveVenueID and mActiveUserID are left alone, so the chosen venue and the
            // logged-in user survive a reset; only the data loaded for them is dropped.
            lock (mLock)
            {
                mActiveVenue = null;
                mTerminals = null;
                mPayments = null;
                mProducts = null;
                mProductTypes = null;
                mStorageAreas = null;
                mSalesProductTypes = null;
                mPaymentDevices = null;
                mInterfaces = null;
                mLookupPOSRevenueIDs = null;
                mTaxes = null;
                mLevies = null;
                mExpenseTypes = null;
                // Column lengths are dropped too, so UIColumnLength asks the API again for each
                // table.
                mTableColumns.Clear();
            }
        }

        /// <summary>
        /// Loads every list now.
        /// </summary>
        public static void LoadAll()
        {
            // Runs the API calls one after another while holding mLock, so a concurrent Reset
            // waits until the lists are filled; the column cache is not preloaded. If a call
            // throws, the fields assigned before it keep their new values and the later ones are
            // unchanged.
            lock (mLock)
            {
                mActiveVenue = Legacy2API.GetActiveVenue();
                mTerminals = Legacy2API.LoadAllTerminals();
                mPayments = Legacy2API.LoadAllPaymentTypes();
                mProducts = Legacy2API.LoadAllProducts();
                mProductTypes = Legacy2API.LoadAllProductTypes1();
                mStorageAreas = Legacy2API.LoadAllStorageAreas();
                mSalesProductTypes = Legacy2API.LoadAllSalesProductTypes();
                mPaymentDevices = Legacy2API.LoadAllPaymentDevices();
                mInterfaces = Legacy2API.LoadInterfaces();
                mLookupPOSRevenueIDs = Legacy2API.GetLookupPOSRevenueIDs();
                mTaxes = Legacy2API.LoadAllTaxes();
                mLevies = Legacy2API.LoadAllLevies();
                mExpenseTypes = Legacy2API.LoadAllExpenseTypes();
            }
        }

        #endregion

        #region Lookups

        /// <summary>
        /// Returns the name of the first element whose ID matches; a null list or no match gives an
        /// empty string.
        /// </summary>
        public static string Search(int pID, List<SdlLookupElement> pList)
        {
            if (pList != null)
            {
                foreach (SdlLookupElement element in pList)
                {
                    if (element.ID == pID)
                    {
                        return element.name;
                    }
                }
            }

            return "";
        }

        public static SdhProductModel GetProduct(int pProductID)
        {
            // IDs of zero or below return null without reading Products, so they never trigger a
            // load.
            if (pProductID > 0 && Products != null)
            {
                foreach (SdhProductModel prod in Products)
                {
                    if (prod.ProductID == pProductID)
                    {
                        return prod;
                    }
                }
            }

            return null;
        }

        public static string GetProductName(int pProductID)
        {
            SdhProductModel prod = GetProduct(pProductID);
            return prod == null ? "" : prod.Name;
        }

        public static int GetProductTypeID(int pProductID)
        {
            SdhProductModel prod = GetProduct(pProductID);
            // -1 marks an unknown product, following the -1 convention of the other ID lookups.
            return prod == null ? -1 : prod.ProductTypeID;
        }

        public static SdhProductTypeModel GetProductType(int pProductTypeID)
        {
            if (ProductTypes != null)
            {
                foreach (SdhProductTypeModel prodType in ProductTypes)
                {
                    if (prodType.ProductTypeID == pProductTypeID)
                    {
                        return prodType;
                    }
                }
            }

            // No match returns a new default model instead of null, so callers such as
            // GetProductID can read IsAccommodation without a null check.
            return new SdhProductTypeModel();
        }

        /// <summary>
        /// The accommodation product (room) of the given name, -1 when there is none.
        /// </summary>
        public static int GetProductID(string pName)
        {
            if (string.IsNullOrEmpty(pName) || Products == null)
            {
                return -1;
            }

            foreach (SdhProductModel prod in Products)
            {
                // Names are compared trimmed and ignoring case, and only products whose type is
                // accommodation count; a product of another type with the same name is skipped.
                if (prod.Name != null && string.Equals(pName.Trim(), prod.Name.Trim(), StringComparison.OrdinalIgnoreCase)
                    && GetProductType(prod.ProductTypeID).IsAccommodation)
                {
                    return prod.ProductID;
                }
            }

            return -1;
        }

        /// <summary>
        /// The POS product of the given name; the API adds it to the POS sales category when the venue has none.
        /// </summary>
        public static int GetPOSProductID(string pName)
        {
            if (string.IsNullOrEmpty(pName))
            {
                return -1;
            }

            int lProductID = Legacy2API.GetPOSProductID(pName.Trim());
            // When the returned ID is not in the cached product list, the cache is dropped so the
            // next read of Products fetches the list again, including this product.
            if (lProductID > 0 && GetProduct(lProductID) == null)
            {
                mProducts = null;
            }

            return lProductID;
        }

        public static int GetSpaProductID(string pName, ref int pProductTypeID)
        {
            // Unlike GetProductID, this matches any active product whatever its type and returns
            // that type through pProductTypeID, which is left unchanged when nothing matches.
            if (!string.IsNullOrEmpty(pName) && Products != null)
            {
                foreach (SdhProductModel prod in Products)
                {
                    if (prod.IsActive && prod.Name != null && string.Equals(prod.Name.Trim(), pName.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        pProductTypeID = prod.ProductTypeID;
                        return prod.ProductID;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// The expense type of the given name; one is added when the venue has none of that name.
        /// </summary>
        public static int GetPOSExpenseTypeID(string pName)
        {
            if (string.IsNullOrEmpty(pName))
            {
                return -1;
            }

            if (ExpenseTypes != null)
            {
                foreach (SdlExpenseTypeModel expense in ExpenseTypes)
                {
                    if (expense.Name != null && string.Equals(expense.Name.Trim(), pName.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return expense.ExpenseTypeID;
                    }
                }
            }

            // Nothing matched, so a new active expense type is saved with the trimmed name as both
            // name and description.
            SdlExpenseTypeModel lNew = Legacy2API.SaveExpenseType(new SdlExpenseTypeModel() { Name = pName.Trim(), Description = pName.Trim(), IsActive = true });
            if (lNew != null && lNew.ExpenseTypeID > 0)
            {
                // The new type is appended only when the cached list exists; otherwise the next
                // read of ExpenseTypes loads it from the API.
                if (mExpenseTypes != null)
                {
                    mExpenseTypes.Add(lNew);
                }

                return lNew.ExpenseTypeID;
            }

            // -1 when the save returns null or no positive ID.
            return -1;
        }

        public static string GetExpenseTypeName(int pExpenseTypeID)
        {
            if (ExpenseTypes != null)
            {
                foreach (SdlExpenseTypeModel expense in ExpenseTypes)
                {
                    if (expense.ExpenseTypeID == pExpenseTypeID)
                    {
                        return expense.Name;
                    }
                }
            }

            return "";
        }

        public static string GetPaymentTypeName(int pPaymentTypeID)
        {
            if (Payments != null)
            {
                foreach (SdlPaymentTypeModel payment in Payments)
                {
                    if (payment.PaymentTypeID == pPaymentTypeID)
                    {
                        return payment.Name;
                    }
                }
            }

            return "";
        }

        public static int GetLevyID(string pName)
        {
            if (!string.IsNullOrEmpty(pName) && Levies != null)
            {
                foreach (LevyInfo levy in Levies)
                {
                    // Inactive levies are ignored even when the name matches.
                    if (levy.mIsActive && levy.mName != null && string.Equals(levy.mName.Trim(), pName.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return levy.mLevyID;
                    }
                }
            }

            return -1;
        }

        public static string GetSharedTableName(string pTable)
        {
            return Legacy2API.GetSharedTableName(pTable);
        }

        /// <summary>
        /// The length of a text column, for the input boxes.
        /// </summary>
        public static int UIColumnLength(string pTableName, string pColumnName)
        {
            List<ColumnModel> lColumns;
            lock (mLock)
            {
                // Each table's columns are fetched once and cached under mLock; a null API result
                // is stored as an empty list, so the API is not asked about that table again until
                // Reset.
                if (!mTableColumns.TryGetValue(pTableName, out lColumns))
                {
                    lColumns = Legacy2API.TableColumns(pTableName) ?? new List<ColumnModel>();
                    mTableColumns[pTableName] = lColumns;
                }
            }

            // Column names match ignoring case; an unknown column or table gives a length of 0.
            ColumnModel lColumn = lColumns.FirstOrDefault(c => string.Equals(c.Name, pColumnName, StringComparison.OrdinalIgnoreCase));
            return lColumn == null ? 0 : lColumn.Length;
        }

        #endregion

        #region Taxes

        public static int GetDefaultTaxID()
        {
            if (Taxes != null)
            {
                foreach (TaxInfo tax in Taxes)
                {
                    // Returns the first tax in list order that is active and has a name, so the
                    // order of the list decides the default.
                    if (tax.mIsActive && tax.mName != null)
                    {
                        return tax.mTaxID;
                    }
                }
            }

            return -1;
        }

        public static TaxInfo GetTaxInfo(int pTaxID)
        {
            if (Taxes != null)
            {
                foreach (TaxInfo tax in Taxes)
                {
                    // Only active taxes match; an inactive or unknown ID gives a new TaxInfo, and
                    // its percentage is then used in the calculation.
                    if (tax.mIsActive && tax.mTaxID == pTaxID)
                    {
                        return tax;
                    }
                }
            }

            return new TaxInfo();
        }

        /// <summary>
        /// The tax included in an amount at the tax's percentage.
        /// </summary>
        public static decimal CalculateTax(decimal pAmount, int pTaxID)
        {
            // A zero amount returns before the tax is looked up.
            if (pAmount == 0)
            {
                return 0;
            }

            decimal lPercentage = (decimal)GetTaxInfo(pTaxID).mPercentage;
            // Extracts the tax contained in a tax-inclusive amount: 115 at 15% gives 115 × 15 /
            // 115 = 15.
            return (pAmount * lPercentage) / (100 + lPercentage);
        }

        /// <summary>
        /// The tax included in an amount, at the tax's long stay percentage where the stay (or the reservation's stay)
        /// is longer than the tax's rule days, and on the product's RRP where that is higher than the amount.
        /// </summary>
        public static decimal CalculateTax(ref bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDateEffective, int pRateNameID, ref string pTaxLabel, short pQuantity, int pResID = -1, bool pUseLongStayTax = false)
        {
            // Set before the zero check, so a zero amount still reports the caller's long-stay
            // flag.
            pIsLongStay = pUseLongStayTax;
            if (pAmount == 0)
            {
                return 0;
            }

            TaxInfo lTaxInfo = GetTaxInfo(pTaxID);
            decimal lPercentage = (decimal)lTaxInfo.mPercentage;
            SdhProductModel lProduct = GetProduct(pProductID);
            bool lIsAccommodation = lProduct != null && GetProductType(lProduct.ProductTypeID).IsAccommodation;
            // RRP total for the quantity; for example, RRP 100 × quantity 3 = 300, which is
            // compared with pAmount below.
            decimal lRRPAmount = lProduct == null ? 0 : pQuantity * lProduct.RRP;

            // The long-stay rule is considered only when the tax has an active rule and a product
            // is given.
            if (lTaxInfo.mRuleActive && pProductID > 0)
            {
                DateTime lArrival = pDateEffective.Date;
                DateTime lDeparture = pDateEffective.Date;
                // Accommodation products and calls with a reservation take their stay dates from
                // the API; otherwise arrival and departure are both the effective date, which
                // gives a stay of 0 days.
                if (lIsAccommodation || pResID > 0)
                {
                    ArrivalDepartureDateStruct lDates = Legacy2API.GetArrivalDepartureDate(pProductID, pDateEffective, pResID);
                    lArrival = lDates.ArrivalDate;
                    lDeparture = lDates.DepartureDate;
                }

                // The single | evaluates both sides. Example: arriving on the 1st and leaving on
                // the 10th is 9 days, which exceeds rule days of 7; pUseLongStayTax enters the
                // branch whatever the length.
                if (((lDeparture - lArrival).Days > lTaxInfo.mRuleDays) | pUseLongStayTax)
                {
                    if (lIsAccommodation)
                    {
                        pIsLongStay = true;
                        lPercentage = (decimal)lTaxInfo.mRulePercentage;
                    }
                    else if (lTaxInfo.mRuleInclPackages && isPackageRate(pRateNameID))
                    {
                        pIsLongStay = true;
                        lPercentage = (decimal)lTaxInfo.mRulePercentage;
                    }
                }
            }

            // Tax is taken on the larger of the amount and the RRP total; for example, amount 200
            // and RRP total 300 at 15% give 300 × 15 / 115 ≈ 39.13.
            decimal lTaxable = (pProductID > 0 && lRRPAmount > 0 && lRRPAmount > pAmount) ? lRRPAmount : pAmount;
            return (lTaxable * lPercentage) / (100 + lPercentage);
        }

        private static bool isPackageRate(int pRateNameID)
        {
            // Rate IDs of zero or below are never package rates and skip the API call.
            if (pRateNameID <= 0)
            {
                return false;
            }

            // All rate names are fetched from the API on each call; they are not cached.
            List<SdhRateNameModel> lRates = Legacy2API.GetAllRateNames();
            return lRates != null && lRates.Any(r => r.RateNameID == pRateNameID && r.IsPackage);
        }

        #endregion

        #region Application

        public static string GetAppName(ShAppTypes pApp)
        {
            return GetAppName(pApp, false);
        }

        public static string GetAppName(ShAppTypes pApp, bool pShortName)
        {
            // Known application types map to a short code or a full display name; any other value
            // falls back to the enum member's name.
            switch (pApp)
            {
                case ShAppTypes.ShBANK: return pShortName ? "BNK" : "Bank Switch";
                case ShAppTypes.ShBOS: return pShortName ? "BOS" : "BackOffice System";
                case ShAppTypes.CMS: return pShortName ? "CMS" : "Conference Management System";
                case ShAppTypes.ShCSales: return pShortName ? "CSC" : "Casual Sale Component";
                case ShAppTypes.CSS: return pShortName ? "CSS" : "Casual Sale System";
                case ShAppTypes.DBMaint: return pShortName ? "DBM" : "Database Maintenance";
                case ShAppTypes.ShINT: return pShortName ? "INT" : "Interface Manager";
                case ShAppTypes.NB: return pShortName ? "NBInt" : "Nightsbridge Interface";
                case ShAppTypes.RES: return pShortName ? "RES" : "Reservation System";
                case ShAppTypes.ShServer: return pShortName ? "SRV" : "Server Application";
                case ShAppTypes.ShTests: return pShortName ? "TST" : "Test Applications";
                case ShAppTypes.POS: return pShortName ? "POS" : "Point of Sale System";
                case ShAppTypes.POSAdmin: return pShortName ? "POSAdmin" : "Point of Sale Administration";
                default: return pApp.ToString();
            }
        }

        /// <summary>
        /// The venue's database backups in the Database\Backup folder beside the applications, newest first.
        /// </summary>
        public static List<FileInfo> GetBackups(int pVenueID, bool pIsHybridPOS)
        {
            // A venue ID of zero or below means the active venue.
            int lVenueID = pVenueID > 0 ? pVenueID : ActiveVenueID;
            List<FileInfo> lBackups = new List<FileInfo>();

            // The Database\Backup folder sits one level above the application's base directory.
            string lPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Database", "Backup");
            if (Directory.Exists(lPath))
            {
                DirectoryInfo lDirectory = new DirectoryInfo(lPath);
                // Collects .zip and .dat files named "lo", the venue ID and a dash; venue 12
                // matches lo12-*.zip, and the dash keeps venue 1 from matching lo12- files.
                lBackups.AddRange(lDirectory.GetFiles("lo" + lVenueID.ToString() + "-*.zip"));
                lBackups.AddRange(lDirectory.GetFiles("lo" + lVenueID.ToString() + "-*.dat"));

                if (!pIsHybridPOS)
                {
                    // Without pIsHybridPOS, files whose name contains hybridpos in any case are
                    // left out.
                    lBackups = lBackups.Where(f => !f.Name.ToLower().Contains("hybridpos")).ToList();
                }
            }

            // Sorted by creation time, newest first; a missing folder gives an empty list.
            return lBackups.OrderByDescending(f => f.CreationTime).ToList();
        }

        #endregion
    }
}
