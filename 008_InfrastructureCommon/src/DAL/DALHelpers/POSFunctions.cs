/*
 * Plain data shapes for the point-of-sale and accounting side: charge and void results, product
 * and rate records, bulk sync-down and sync-up payloads with their responses, cash-up transfers,
 * and the rows, labels and totals of accounting and trial-balance exports. The types carry no
 * behaviour apart from DailyRevReportCoversData.IsAllZero. Many are structs, so assigning one
 * copies its fields, but a List or class-typed property inside is copied as a reference and stays
 * shared between the copies. No constructor here fills a list, so each list property is null until
 * a caller sets it.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Result of a charge as one value. A default instance has TransID 0, Saved false and both
    /// lists null, so a reader should check ModifierList and Transactions for null before
    /// iterating.
    /// </summary>
    public struct POSChargeResponse
    {
        public List<ModifierDetailsStruct> ModifierList { get; set; }
        public int TransID { get; set; }

        public List<POSTransactionDisplay> Transactions { get; set; }
        public bool Saved { get; set; }
    }

    /// <summary>
    /// One display line per transaction. Total is stored rather than computed: nothing here ties it
    /// to Quantity times UnitPrice, so a line with Quantity 2 and UnitPrice 15 shows 30 only if 30
    /// was assigned to Total.
    /// </summary>
    public class POSTransactionDisplay
    {
        public int TransactionID { get; set; }

        public string Description { get; set; }

        public int Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal Total { get; set; }

        /// <summary>
        /// An unset DateCreated stays at DateTime.MinValue, since this class has no constructor
        /// that sets it.
        /// </summary>
        public DateTime DateCreated { get; set; }

        public bool IsPOSPrinted { get; set; }

        public int Modifier_TransactionID { get; set; }

        public bool PlateControlled { get; set; }

        public bool HasBeenPlated { get; set; }

        public int PaymentTypeID { get; set; }
        public int ExpenseTypeID { get; set; }

        public int LevyID { get; set; }
        public string SellingOptions { get; set; }
        public int PosRateRuleID { get; set; }

        public string ProcessMessage { get; set; }

        public ReturnedTypes ReturnedType { get; set; }

        public int POSRateRuleTransactionID { get; set; }
    }

    /// <summary>
    /// Rate row keyed by product, product type, venue, month and year. Every column from Adult1
    /// down to InvoiceDescription is a string rather than a decimal, so a consumer must parse the
    /// price columns and decide what null or empty means; nothing in this struct validates them.
    /// </summary>
    public struct POSProductRateModel
    {
        public int MonthRateID { get; set; }

        public int ProductID { get; set; }

        public int ProductTypeID { get; set; }

        public int VenueID { get; set; }

        /// <summary>
        /// MonthVal and YearVal are separate ints with no range check, so a value such as month 13
        /// is stored as given.
        /// </summary>
        public int MonthVal { get; set; }

        public int YearVal { get; set; }

        public int RateType { get; set; }

        public int RateNameID { get; set; }

        public bool IsActive { get; set; }

        public bool IsPackage { get; set; }

        public string Adult1 { get; set; }

        public string Adult2 { get; set; }

        public string Adult3 { get; set; }

        public string Adult4 { get; set; }

        public string Adult5 { get; set; }

        public string Adult6 { get; set; }

        public string Adult7 { get; set; }

        public string Adult8 { get; set; }

        public string Adult9p { get; set; }

        public string Child1 { get; set; }

        public string Child2 { get; set; }

        public string Child3 { get; set; }

        public string Unit { get; set; }

        public string Adultpp { get; set; }

        public string Child1pp { get; set; }

        public string Child2pp { get; set; }

        public string Child3pp { get; set; }

        public string Quantity { get; set; }

        public string InvoiceDescription { get; set; }

        /// <summary>
        /// ChargeOnExtra is an int, not a bool, so it can hold more than two values.
        /// </summary>
        public int ChargeOnExtra { get; set; }
    }

    /// <summary>
    /// Product as used at the POS. It shares most fields with ProductSyncModel, adds
    /// SelectedProductTypeID, StockOnHand, PriceText, ProductDisplay, RateType and Price, and lacks
    /// IsActive. No mapping between the two types is defined, so a field added to one is not
    /// carried into the other automatically.
    /// </summary>
    public class POSProductModel
    {
        public int ProductID { get; set; }

        public int SubCategoryID { get; set; }

        public int SubCategoryID2 { get; set; }

        public int SubCategoryID3 { get; set; }

        public int SubCategoryID4 { get; set; }

        public int SubCategoryID5 { get; set; }

        public int ProductTypeID { get; set; }

        /// <summary>
        /// SelectedProductTypeID is stored beside ProductTypeID as an independent value; nothing
        /// here links the two.
        /// </summary>
        public int SelectedProductTypeID { get; set; }

        public decimal StockOnHand { get; set; }

        public bool IsStockItem { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsSmallProduct { get; set; }

        public bool NeverSold { get; set; }

        public bool IsRecipe { get; set; }

        public bool OnlySoldSmallerUnits { get; set; }

        public int MasterProductID { get; set; }

        public int CategoryID2 { get; set; }

        public int CategoryID3 { get; set; }

        public int CategoryID4 { get; set; }

        public int CategoryID5 { get; set; }

        public bool IsPortioned { get; set; }

        public int PortionedProductID { get; set; }

        public bool SoldViaScale { get; set; }

        public int SmallUnitsProductID { get; set; }

        public bool IsBulkProduct { get; set; }

        public int MeasurementTypeID { get; set; }

        public decimal SalesQuantity { get; set; }

        public int ScaleProductID { get; set; }

        public decimal RRP { get; set; }

        /// <summary>
        /// Null until set; an empty list and a null list are different states a reader must handle
        /// separately.
        /// </summary>
        public List<int> SellingOptions { get; set; }
        public bool CanBeSoldAsDouble { get; set; }
        public string PriceText { get; set; }
        public string BarCode { get; set; }
        public ProductDisplayStruct ProductDisplay { get; set; }
        public RateTypeConsts RateType { get; set; }
        /// <summary>
        /// Price and PriceText are stored independently, so nothing keeps the text in step with the
        /// number.
        /// </summary>
        public decimal Price { get; set; }
        public ReturnedTypes ReturnedType { get; set; }
        public bool QuickCharge { get; set; }
    }

    /// <summary>
    /// Catalogue fields of a product for sync. Compared with POSProductModel it drops the stock,
    /// pricing and display members and adds IsActive.
    /// </summary>
    public class ProductSyncModel
    {
        public int ProductID { get; set; }

        public int SubCategoryID { get; set; }

        public int SubCategoryID2 { get; set; }

        public int SubCategoryID3 { get; set; }

        public int SubCategoryID4 { get; set; }

        public int SubCategoryID5 { get; set; }

        public int ProductTypeID { get; set; }

        public bool IsStockItem { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsSmallProduct { get; set; }

        public bool NeverSold { get; set; }

        public bool IsRecipe { get; set; }

        public bool OnlySoldSmallerUnits { get; set; }

        public int MasterProductID { get; set; }

        public int CategoryID2 { get; set; }

        public int CategoryID3 { get; set; }

        public int CategoryID4 { get; set; }

        public int CategoryID5 { get; set; }

        public bool IsPortioned { get; set; }

        public int PortionedProductID { get; set; }

        public bool SoldViaScale { get; set; }

        public int SmallUnitsProductID { get; set; }

        public bool IsBulkProduct { get; set; }

        public int MeasurementTypeID { get; set; }

        public decimal SalesQuantity { get; set; }

        public int ScaleProductID { get; set; }

        public decimal RRP { get; set; }

        public List<int> SellingOptions { get; set; }

        public bool CanBeSoldAsDouble { get; set; }
        
        public string BarCode { get; set; }
        public ReturnedTypes ReturnedType { get; set; }
        public bool QuickCharge { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Holds synced products in two lists of ProductSyncModel. The explicit constructor is empty,
    /// so SalesProducts and Products both start null and must be assigned before items are added.
    /// </summary>
    public class ProductToSyncModel
    {
        public List<ProductSyncModel> SalesProducts { get; set; }
        public List<ProductSyncModel> Products { get; set; }

        public ProductToSyncModel()
        {
        }
    }

    /// <summary>
    /// Gathers many reference sets into one object: lookup lists such as payment types, taxes,
    /// users, rate and modifier rules, the product catalogue through Products, and single objects
    /// for Venue and Interfaces. Each member is independent and null until set, so a payload can
    /// leave any of them out.
    /// </summary>
    public class SyncDownModel
    {
        public List<SdlCashDenominationsModel> CashDenominations { get; set; }

        public List<SdlPaymentTypeModel> PaymentTypes { get; set; }

        public List<SdlPayoutReasonModel> PayoutReasons { get; set; }

        public List<StorageAreaModel> StorageAreas { get; set; }

        public List<TaxInfo> Taxes { get; set; }

        public List<SdlUserModel> Users { get; set; }

        public List<PredefinedTableModel> PreDefinedTables { get; set; }

        public List<SdlLookupElement> Titles { get; set; }

        public List<POSReasonModel> Reasons { get; set; }

        public List<POSTipUserAccountsModel> TipUserAccounts { get; set; }

        public List<SdlPOSRateRulesModel> RateRules { get; set; }

        public List<SdlModifierRulesModel> ModifierRules { get; set; }

        public List<SellingOptionsModel> Modifiers { get; set; }

        public List<SdlPaymentDevicesModel> PaymentDevices { get; set; }

        public List<SdhTerminalModel> Terminals { get; set; }

        public List<SdlCountryModel> Countries { get; set; }

        public List<CategorySequenceModel> CategoriesSequences { get; set; }

        public List<SubCategorySequenceModel> SubCategoriesSequences { get; set; }

        public List<SalesProductTypeModel> Categories { get; set; }

        public List<SalesSubCategoryModel> SubCategories { get; set; }

        /// <summary>
        /// Products is a ProductToSyncModel rather than a list, so it adds a second level whose two
        /// inner lists may each be null.
        /// </summary>
        public ProductToSyncModel Products { get; set; }

        public List<SdlAccountModel> Accounts { get; set; }

        public List<SdhRateNameModel> Rates { get; set; }

        public SdlVenueInfoModel Venue { get; set; }

        public List<PosDeliveryModel> Deliveries { get; set; }

        public List<SdlExpenseTypeModel> ExpenseTypes { get; set; }

        public List<TaxLevyInfo> TaxLevies { get; set; }

        public List<ProductTypeTaxInfo> ProductTypeTaxes { get; set; }

        public List<PosRevenueStruct> POSRevenueCenters { get; set; }

        public List<LevyInfo> Levies { get; set; }
        public List<RateNameLevyInfo> RateNameLevies { get; set; }

        public SdlInterfacesModel Interfaces { get; set; }

        public List<SdhProductTypeModel> ProductTypes { get; set; }

        /// <summary>
        /// The elements are POSProductRateModel structs: reading one from the list yields a copy,
        /// so changing its properties leaves the list unchanged unless the copy is written back by
        /// index.
        /// </summary>
        public List<POSProductRateModel> ProductRates { get; set; }

        public List<UserAppSecurityInfo> UserSecurities { get; set; }

        public List<ProductSequenceModel> ProductsSequences { get; set; }
    }

    /// <summary>
    /// Carries two independent lists, Activities and Tables, either of which may be null.
    /// </summary>
    public class SyncUpModel
    {
        public List<ActivitySyncUpModel> Activities { get; set; }

        public List<TablesSyncUpModel> Tables { get; set; }
    }

    /// <summary>
    /// Pairs one PosTab with its TableTransactions list so a tab and its transactions travel in the
    /// same object.
    /// </summary>
    public class TablesSyncUpModel
    {
        public SdhPosTabModel PosTab { get; set; }

        public List<SdhTransactionModel> TableTransactions { get; set; }
    }

    /// <summary>
    /// Holds two separate timestamps, ActionDate and PosSyncedDate; either stays at
    /// DateTime.MinValue if not set.
    /// </summary>
    public class ActivitySyncUpModel
    {
        public int ActivityID { get; set; }

        public int UserID { get; set; }

        public string Description { get; set; }

        public DateTime ActionDate { get; set; }

        public string UserName { get; set; }

        public int Category { get; set; }

        public int Tag { get; set; }

        public DateTime PosSyncedDate { get; set; }
    }

    /// <summary>
    /// Reports table and activity outcomes with separate flags, so one part can be marked succeeded
    /// while the other is not, with a SyncUpModel kept alongside in SyncData.
    /// </summary>
    public class SyncUpResponseModel
    {
        public SyncUpModel SyncData { get; set; }

        public bool TablesSucceeded { get; set; }

        public bool ActivitiesSucceeded { get; set; }
    }

    /// <summary>
    /// Cash-up data for one UserID and CashupNumber. Tabs, payments and floats are three separate
    /// lists with no link enforced between them.
    /// </summary>
    public class CashupSyncUpModel
    {
        public int CashupNumber { get; set; }

        public DateTime CashupDate { get; set; }

        public List<SdhPosTabModel> PosTabs { get; set; }

        public int UserID { get; set; }

        public List<UserCashupPayments> CashupPayments { get; set; }
        
        public List<UserCashupFloat> CashupFloats { get; set; }
    }

    /// <summary>
    /// CashupSucceeded covers the cash-up as a whole, while SyncedPosTabIDs lists tab IDs one by
    /// one, so a caller can compare them with the PosTabs it sent.
    /// </summary>
    public class SyncUpCashupResponseModel
    {
        public int CashupNumber { get; set; }

        public List<int> SyncedPosTabIDs { get; set; }

        public bool CashupSucceeded { get; set; }
    }

    /// <summary>
    /// Reservation, contact and account IDs with the display names for one room tag.
    /// </summary>
    public struct PostabRoomsTag
    {
        public int ReservationID { get; set; }

        public int ContactID { get; set; }

        public int AccountID { get; set; }

        public string GuestName { get; set; }

        public string GroupName { get; set; }

        public string RoomName { get; set; }

        /// <summary>
        /// A list of structs: changing an element read through the indexer alters only a copy
        /// unless that copy is stored back.
        /// </summary>
        public List<POSReservationProductDetails> UnProcessedProductsDetail { get; set; }
    }

    /// <summary>
    /// One product line on a reservation. UnitPrice and TotalPrice are both stored; nothing here
    /// derives one from the other through Quantity.
    /// </summary>
    public struct POSReservationProductDetails
    {
        public int ProductID { get; set; }

        public int ReservationID { get; set; }

        public int Quantity { get; set; }

        public int TransactionID { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal TotalPrice { get; set; }

        public DateTime EffectiveDate { get; set; }

        public int AccountID { get; set; }

        public int ContactID { get; set; }

        public string RoomName { get; set; }

        public string ProductName { get; set; }

        public bool BlockPOS { get; set; }

        public bool IsPOSPrinted { get; set; }

        public string ProductTypeName { get; set; }
        
        public bool AlreadyConsumed { get; set; }
        public bool MaySwopInPos { get; set; }
    }

    /// <summary>
    /// Void result with the log text and the affected transactions as separate members.
    /// </summary>
    public struct POSVoidResponseStruct
    {
        public string VoidLog { get; set; }

        public List<SdhTransactionModel> Trans { get; set; }
    }

    /// <summary>
    /// ReversedCount is stored apart from DeviceTransactions, so nothing makes it equal to the
    /// list's Count.
    /// </summary>
    public struct POSReverseLateTransResponseStruct
    {
        public int ReversedCount { get; set; }

        public List<SdhTransactionModel> DeviceTransactions { get; set; }
    }

    /// <summary>
    /// Export model for an accounting summary. Totals is a class while this type is a struct, so
    /// two copies of the model share one Totals object and a change through either copy shows in
    /// both.
    /// </summary>
    public struct AccountingSummaryExportModel
    {
        public List<AccountingSummaryExportRow> Rows { get; set; }

        public AccountingSummaryExportLabel Labels { get; set; }
        
        public AccountingSummaryExportTotals Totals { get; set; }

        public AccountingExportStruct ReportData { get; set; }
    }

    public struct DetailExportPrintingData
    {
        public AccountingSummaryExportModel itemData { get; set; }
    }

    /// <summary>
    /// Label strings for the export header, kept separate from the row data.
    /// </summary>
    public struct AccountingSummaryExportLabel
    {
        public string OpenBalanceLabel { get; set; }

        public string CloseBalanceLabel { get; set; }

        public string CloseDateLabel { get; set; }

        public string FromDateLabel { get; set; }

        public string CloseNoLabel { get; set; }
    }

    /// <summary>
    /// SubItemData is a list of lists of rows; the outer list and each inner list can be null
    /// independently.
    /// </summary>
    public struct ExportTrailBalancePrintingData
    {
        public TrailBalanceModel itemData { get; set; }

        public List<List<TrailBalanceRow>> SubItemData { get; set; }
    }

    /// <summary>
    /// ErrorMessage sits beside Rows, so a reader has to check both; the type itself does not tie a
    /// set message to an empty Rows.
    /// </summary>
    public struct TrailBalanceModel
    {
        public List<TrailBalanceRow> Rows { get; set; }

        public TrailBalanceLabel Labels { get; set; }

        public AccountingExportStruct ReportData { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// One accommodation revenue amount per RateNameID, with RateName kept for display.
    /// </summary>
    public struct DailyRevReportAccomRevByRate
    {
        public int RateNameID { get; set; }
        public string RateName { get; set; }
        public decimal RateAccomRevAmount { get; set; }
    }

    /// <summary>
    /// Eighteen decimal counters, six each for breakfast, lunch and dinner: covers, tables,
    /// revenue, product quantity, other revenue and other product quantity.
    /// </summary>
    public struct DailyRevReportCoversData
    {
        public decimal BreakfastCovers { get; set; }
        public decimal BreakfastTables { get; set; }
        public decimal BreakfastRevenue { get; set; }
        public decimal BreakfastProductQTY { get; set; }
        public decimal BreakfastOtherRevenue { get; set; }
        public decimal BreakfastOtherProductQTY { get; set; }
        public decimal LunchCovers { get; set; }
        public decimal LunchTables { get; set; }
        public decimal LunchRevenue { get; set; }
        public decimal LunchProductQTY { get; set; }
        public decimal LunchOtherRevenue { get; set; }
        public decimal LunchOtherProductQTY { get; set; }
        public decimal DinnerCovers { get; set; }
        public decimal DinnerTables { get; set; }
        public decimal DinnerRevenue { get; set; }
        public decimal DinnerProductQTY { get; set; }
        public decimal DinnerOtherRevenue { get; set; }
        public decimal DinnerOtherProductQTY { get; set; }

        /// <summary>
        /// Returns true only when all eighteen fields equal zero, so any non-zero value, including
        /// a negative one, gives false. Decimal equality ignores scale, so 0.00m counts as zero. A
        /// default instance returns true; with LunchCovers set to 2 the chain stops at that seventh
        /// term and returns false. A field added to the struct is not checked unless it is also
        /// added to this expression.
        /// </summary>
        public bool IsAllZero()
        {
            return BreakfastCovers == decimal.Zero && BreakfastTables == decimal.Zero && BreakfastRevenue == decimal.Zero && BreakfastProductQTY == decimal.Zero && BreakfastOtherRevenue == decimal.Zero && BreakfastOtherProductQTY == decimal.Zero &&
                        LunchCovers == decimal.Zero && LunchTables == decimal.Zero && LunchRevenue == decimal.Zero && LunchProductQTY == decimal.Zero && LunchOtherRevenue == decimal.Zero && LunchOtherProductQTY == decimal.Zero &&
                        DinnerCovers == decimal.Zero && DinnerTables == decimal.Zero && DinnerRevenue == decimal.Zero && DinnerProductQTY == decimal.Zero && DinnerOtherRevenue == decimal.Zero && DinnerOtherProductQTY == decimal.Zero;
        }
    }

    /// <summary>
    /// Three IDs grouped as one value.
    /// </summary>
    public struct EmailDocResInfo
    {
        public int ReservationID { get; set; }

        public int ContactID { get; set; }

        public int AccountID { get; set; }
    }

    /// <summary>
    /// CanRefund and AvailableToRefund are stored independently; nothing in the struct checks one
    /// against the other.
    /// </summary>
    public struct RefundPreCheck
    {
        public bool CanRefund { get; set; }

        public decimal AvailableToRefund { get; set; }

        public string RefundDeviceName { get; set; }

        public int RefundDeviceID { get; set; }

        public string RefundCCReference { get; set; }
    }

    /// <summary>
    /// BundlePDFs and ExistingInvoiceIDs are separate lists with no index correspondence enforced
    /// between them.
    /// </summary>
    public struct EmailBundleInvoiceData
    {
        public List<PDFHTMLDoc> BundlePDFs { get; set; }

        public List<int> ExistingInvoiceIDs { get; set; }
    }

    /// <summary>
    /// FileName and DisplayName are kept apart so the stored name and the shown name can differ.
    /// </summary>
    public struct OnlineReportInfo
    {
        public string FileName { get; set; }

        public string DisplayName { get; set; }

        public DateTime CreatedDate { get; set; }
    }

    /// <summary>
    /// A description and RuleID with eight string lists, each null until set.
    /// </summary>
    public struct EntryDetails
    {
        public string Description { get; set; }
        public int RuleID { get; set; }
        public List<string> Companies { get; set; }
        public List<string> Rates { get; set; }
        public List<string> Payments { get; set; }
        public List<string> Expenses { get; set; }
        public List<string> Products { get; set; }
        public List<string> Refunds { get; set; }
        public List<string> Statuses1 { get; set; }
        public List<string> Statuses2 { get; set; }
    }

    /// <summary>
    /// FromDate and ToDate are not checked for order here; UserID is a single ID while Users holds
    /// a list.
    /// </summary>
    public struct CashUpManagementReportParams
    {
        public int UserID { get; set; }
        public List<int> Users { get; set; }
        public List<POSItem> RevCentres { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
    }

    /// <summary>
    /// Per revenue centre: its name, RCID, and the list of users cashed up there.
    /// </summary>
    public struct CashUpManagementReportData
    {
        public string RevenueCentre { get; set; }

        public int RCID { get; set; }

        public List<ManagementUsersDataStruct> UsersCashedUp { get; set; }
    }

    /// <summary>
    /// Wraps the per-centre data with the date range and a flag for the summarized form.
    /// </summary>
    public struct CashUpManagementReportDataParams
    {
        public bool IsSummarizedCashUp { get; set; }
        public List<CashUpManagementReportData> Data { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
    }

    /// <summary>
    /// Trial-balance row whose amounts are already strings, so they are not summed as numbers from
    /// this type. Tag is a TagStruct class, so copies of a row share the same Tag object.
    /// </summary>
    public struct TrailBalanceRow
    {
        public string Debtor { get; set; }

        public string GLCode { get; set; }

        public string GLDescription { get; set; }

        public TagStruct Tag { get; set; }

        public string Folio { get; set; }

        public string EffectiveDate { get; set; }

        public string CaptureDate { get; set; }

        public string BankDate { get; set; }

        public string ExclTax { get; set; }

        public string Tax { get; set; }

        public string InclTax { get; set; }

        public string TaxPercentage { get; set; }

        public string TrailBalanceDR { get; set; }

        public string TrailBalanceCR { get; set; }

        public tranType TransTypeID { get; set; }

        public bool FontBold { get; set; }

        public string SubRowDropDownName { get; set; }

        public string SubRowDropDownGLCode { get; set; }
    }

    public struct TrailBalanceLabel
    {
        public string Date { get; set; }

        public string CloseNumber { get; set; }
    }

    /// <summary>
    /// Summary export row. SubRows is a list of this same struct; because List is a reference type
    /// the struct can contain it, and rows can nest to any depth.
    /// </summary>
    public struct AccountingSummaryExportRow
    {
        public string Debtor { get; set; }

        public string GLCode { get; set; }

        public string GLDescription { get; set; }

        public string Folio { get; set; }

        public string EffectiveDate { get; set; }

        public string BankDate { get; set; }

        public string CaptureDate { get; set; }

        public string ExclTax { get; set; }

        public string Tax { get; set; }

        public string InclTax { get; set; }

        public string TaxPercentage { get; set; }

        public string TotalCredit { get; set; }

        public TagStruct Tag { get; set; }

        public tranType TransTypeID { get; set; }

        public int RowNumber { get; set; }

        public int LoopRows { get; set; }

        public bool FontBold { get; set; }

        public bool RevCentreHeader { get; set; }

        public string SubRowDropDownName { get; set; }

        public List<AccountingSummaryExportRow> SubRows { get; set; }
    }

    /// <summary>
    /// A class, not a struct, despite its name, so it is shared by reference between the rows that
    /// hold it.
    /// </summary>
    public class TagStruct
    {
        public bool DepositsApplied { get; set; }

        public bool DepositsReceived { get; set; }

        public string Description { get; set; }

        public int ReservationID { get; set; }

        public int AccountID { get; set; }

        public int PaymentTypeID { get; set; }

        public bool IsExpense { get; set; }

        public bool IsReversal { get; set; }

        public bool IsDeposit { get; set; }

        public int TransactionID { get; set; }

        public int ReconID { get; set; }
        
        public string GLCode { get; set; }

        /// <summary>
        /// TaxPercentage here is a double, while the row types carry TaxPercentage as a string.
        /// </summary>
        public double TaxPercentage { get; set; }

        public int TaxID { get; set; }

        public string SupplierName { get; set; }

        public string Parent { get; set; }

        public bool IsSalesSection { get; set; }

        public int InvoiceID { get; set; }

        public bool IsPaymentMade { get; set; }

        public bool IsInvoiced { get; set; }

        public bool IsReturned { get; set; }

        public bool IsExpenseSection { get; set; }
        
        public bool IsCreditNote { get; set; }
        public bool ExcludeOthers { get; set; }

        public bool IsPayment { get; set; }

        public int PosRevenueID { get; set; }

        public bool IsAccom { get; set; }
    }

    /// <summary>
    /// A flag paired with a cash-up ID.
    /// </summary>
    public struct CashupcheckModel
    {
        public bool DoCashupChecked { get; set; }

        public int CashUpID { get; set; }
    }

    /// <summary>
    /// Report parameters: a date range, four inclusion or display flags, and the product types to
    /// cover.
    /// </summary>
    public struct IncomeCompProductsReportParams
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool InclComplimentaryTypes { get; set; }

        public bool InclGhostRooms { get; set; }

        public bool InclHourlyRooms { get; set; }

        public bool ShowAmountsVatIncl { get; set; }

        public List<ProductTypeStruct> ProductTypes { get; set; }
    }

    public struct ProductTypeStruct
    {
        public int TypeID { get; set; }

        public string TypeName { get; set; }
    }

    /// <summary>
    /// Decimal totals for the export, unlike the string amounts on the rows, plus two
    /// AccountingExportStruct members for sales and payment data.
    /// </summary>
    public class AccountingSummaryExportTotals
    {
        public decimal RevenueTotal { get; set; }
        public decimal DepositsTotal { get; set; }
        public decimal PaymentsTotal { get; set; }
        public decimal PaymentsMadeTotal { get; set; }
        public decimal OtherTotal { get; set; }
        public decimal SalesTotal { get; set; }
        public decimal CNTotal { get; set; }

        public decimal ExpensesTotal { get; set; }
        public decimal ReturnsTotal { get; set; }
        public decimal LeviesTotal { get; set; }
        public decimal AccomTotal { get; set; }
        public AccountingExportStruct SalesData { get; set; }
        public AccountingExportStruct PaymentData { get; set; }
    }

    /// <summary>
    /// Reservation fields for display, with a separate group reservation ID and group name.
    /// </summary>
    public struct POSFileReservationData
    {
        public string Name { get; set; }
        public int ReservationID { get; set; }
        public int GroupReservationID { get; set; }
        public string LastName { get; set; }
        public string ResStatusDescription { get; set; }
        public string GroupName { get; set; }
    }

    public struct InHouseConfResDataForAllocate
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public struct POSFileAccountData
    {
        public int AccountID { get; set; }
        public string Name { get; set; }
        public string AccountNumber { get; set; }

    }

    /// <summary>
    /// Arrival and departure dates and separate start and end times, all DateTime.
    /// </summary>
    public struct ConfDateForProd
    {
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public struct ConfResIDProdID
    {
        public int ReservationID { get; set; }
        public int ProductID { get; set; }
    }

    /// <summary>
    /// Day-end transaction with two groups of fields, the first running from TransactionID to
    /// ProductName. Both groups carry amount fields (AmountExcl, Tax, Amount and VAT, Nett), and
    /// nothing in the struct keeps them consistent.
    /// </summary>
    public struct DayEndTransactionModel
    {
        public int TransactionID { get; set; }
        public DateTime Created { get; set; }
        public string Code { get; set; }
        public DateTime Effective { get; set; }
        public int VenueID { get; set; }
        public int ReservationID { get; set; }
        public int GuestID { get; set; }
        public string Currency { get; set; }
        public decimal AmountExcl { get; set; }
        public decimal Tax { get; set; }
        public decimal Amount { get; set; }
        public string PaymentType { get; set; }
        public string TransactionType { get; set; }
        public string ProductName { get; set; }
        // the POS day end's transaction list (GarletorMonthEnds.ListDayEndTransactions): the sale as the POS keeps it
        public int ID { get; set; }
        public DateTime TransactionDate { get; set; }
        public DateTime Date { get; set; }
        public DateTime SalesTime { get; set; }
        public int TransactionTypeID { get; set; }
        public int CustomerID { get; set; }
        public int Quantity { get; set; }
        public decimal VAT { get; set; }
        public decimal Nett { get; set; }
        public string CCType { get; set; }
        public string Field2 { get; set; }
        public string Field3 { get; set; }
        public string Field4 { get; set; }
        public string LinkReference { get; set; }
        /// <summary>
        /// Kitchen is stored as an enum rather than an int.
        /// </summary>
        public Infrastructure.Common.Enums.LordaliaKitchenStatuses Kitchen { get; set; }
        public bool IsVoid { get; set; }
        public string User { get; set; }
        public int ContactID { get; set; }
        public string Client { get; set; }
        public string Notify { get; set; }
        public string Account { get; set; }
        public int AccountTypeID { get; set; }
        public string ResNo { get; set; }
        public int ProductID { get; set; }
        public string Product { get; set; }
        public Infrastructure.Common.Enums.ProductTypeTypes ProductType { get; set; }
        public string TableNumber { get; set; }
        public int PaymentTypeID { get; set; }
        public string PPaymentType { get; set; }
        public string PCCType { get; set; }
        public string PMemo { get; set; }
        public string POrderNo { get; set; }
        public string ProductClient { get; set; }
    }


    /// <summary>
    /// Setup type with an IsActive flag and a DisplaySequence int for ordering.
    /// </summary>
    public struct ConfSetupType
    {
        public int ConfSetupTypeID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public int DisplaySequence { get; set; }
    }
}
