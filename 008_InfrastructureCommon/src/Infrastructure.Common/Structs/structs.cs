/*
 * Declares value holders whose members are named for rooms, reservations, refunds, payments,
 * reports, stock, searches, payment-device connections and accounting exports. The only behaviour
 * is PaymentDevice's ToString and the starting values set on Reservations. Every type except
 * Reservations is a struct, so assigning one or passing it to a method copies its members. List,
 * array and socket members still point at the same objects after such a copy. A default struct has
 * zero numbers, false flags, null strings, lists and arrays, and DateTime.MinValue dates, and
 * several types nest others, such as the accounting types that gather AccountingTransStruct lists.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Because this is a struct, writing list[i].Count = 5 on a List&lt;AllAvailableRooms&gt; does
    /// not compile, since the indexer returns a copy. Read the element, change it and store it
    /// back. Array elements can be changed in place.
    /// </summary>
    public struct AllAvailableRooms
    {
        public int Count { get; set; }
        public string Rooms { get; set; }
        public string Description { get; set; }
        public int ProductID { get; set; }
    }

    /// <summary>
    /// Holds the same four members as AllAvailableRooms plus ProductTypeID and Is24Hour. Structs
    /// cannot inherit, so the two types are unrelated, and a value of one must be copied member by
    /// member into the other.
    /// </summary>
    public struct AllAvailableWizardRooms
    {
        public int Count { get; set; }
        public string Rooms { get; set; }
        public string Description { get; set; }
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public bool Is24Hour { get; set; }
    } 

    /// <summary>
    /// IsActive defaults to false, so a RefundReservations created without setting it reads as
    /// inactive.
    /// </summary>
    public struct RefundReservations
    {
        public decimal Balance { get; set; }
        public int ReservationID { get; set; }
        public int ConferenceID { get; set; }
	    public int ContactID { get; set; }
	    public int AccountID { get; set; }
	    public int AccountTypeID { get; set; }
	    public string PaymentBy { get; set; }
	    public bool IsActive { get; set; }
    }  

    /// <summary>
    /// A struct may not contain itself directly, but RefundedTrans is a List, which is a reference.
    /// That lets a RefundTransactions value carry further RefundTransactions values nested to any
    /// depth.
    /// </summary>
    public struct RefundTransactions
    {
        public decimal Balance { get; set; }
        /// <summary>
        /// Balance, RefundAmount, CancellationFee, RefundedAmount, AddedCancellationFee,
        /// InvoicedCancellationFee and ProcessedAmount are stored side by side. Nothing here
        /// derives one from another, so whoever fills the struct keeps them consistent.
        /// </summary>
        public decimal RefundAmount { get; set; }
        public decimal CancellationFee { get; set; }
        public decimal RefundedAmount { get; set; }
        public decimal AddedCancellationFee { get; set; }
        public decimal InvoicedCancellationFee { get; set; }
        public decimal ProcessedAmount { get; set; }
        public int TransactionID { get; set; }
        public int ReservationID { get; set; }
        public int ConferenceID { get; set; }
	    public int ContactID { get; set; }
	    public int AccountID { get; set; }
	    public string PaymentBy { get; set; }
        public string Description { get; set; }
	    public int PaymentTypeID { get; set; }
        /// <summary>
        /// Null until assigned. Copying the outer struct leaves both copies sharing one list, so an
        /// item added through either copy appears in both.
        /// </summary>
        public List<RefundTransactions> RefundedTrans { get; set; }
        public int RefundMethod { get; set; }
        public string RefundMethodString { get; set; }
        public string ProcessedBy { get; set; }
        public decimal PaymentAmount { get; set; }
        /// <summary>
        /// An unset LastRefunded reads as DateTime.MinValue, not null, because DateTime is a value
        /// type.
        /// </summary>
        public DateTime LastRefunded { get; set; }
    }  

    /// <summary>
    /// IsConference defaults to false and ReservationStatusID to 0 when the struct is created
    /// without them.
    /// </summary>
    public struct ResInfo
    {
       public int ResID { get; set; }
       public int AccID { get; set; }
       public int ContactID { get; set; } 
       public string ProdName { get; set; }
       public string Name { get; set; }
       public bool IsConference {get; set;}
       public int ReservationStatusID { get; set; }      
    } 

    /// <summary>
    /// mInterval is a double with no unit fixed by the struct, and mDescription is free text kept
    /// beside it.
    /// </summary>
    public struct TimerSpeedStruct
    {
        public double mInterval { get; set; }
        public string mDescription { get; set; }
    }

    public struct toStruct
    {
        public int mReservationID { get; set; }
        public int mAccountID { get; set; }
        public string mName { get; set; }
    }

    public struct AppSecurityInfo
    {
        public int mAppSecuretyID { get; set; }
        public string mName { get; set; }
        public string mDescription { get; set; }
        public string mHeader { get; set; }
    }

    public struct UserAppSecurityInfo
    {
        public int LinkID { get; set; }
        public int UserID { get; set; }
        public int AppSecurityID { get; set; }
    }

    /// <summary>
    /// mIsPayment defaults to false, and mDateCreated to DateTime.MinValue, when not set.
    /// </summary>
    public struct UnallocatedPayment
    {
        public int mTransactionID { get; set; }
        public bool mIsPayment { get; set; }
        public DateTime mDateCreated { get; set; }
        public string mComments { get; set; }
        public decimal mAmount { get; set; }
    }

    /// <summary>
    /// LinkID and InvID are plain integers. The struct does not check that they refer to existing
    /// records.
    /// </summary>
    public struct mPayments
    {
        public int LinkID { get; set; }
        public int InvID { get; set; }
        public DateTime DateCreated { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Desc is free text. PayTypeID is an integer with no enum attached, so any value can be
    /// stored.
    /// </summary>
    public struct mUnallocPay
    {
        public int TranID { get; set; }
        public int PayTypeID { get; set; }
        public DateTime DateCreated { get; set; }
        public string Desc { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Both DateCreated and Amount are kept per row, and Amount is a decimal, so sums of these rows
    /// do not pick up binary rounding error.
    /// </summary>
    public struct mARTrans
    {
        public int ARTransactionID { get; set; }
        public int AccountID { get; set; }
        public int InvoiceID { get; set; }
        public int PayTypeID { get; set; }
        public int UserID { get; set; }
        public DateTime DateCreated { get; set; }
        public decimal Amount { get; set; }
        public string Descrip { get; set; }
    }

    /// <summary>
    /// mResStatusID and mResStatus are held side by side. The struct does not check that the text
    /// matches the ID.
    /// </summary>
    public struct AllDebtors
    {
        public int mResID { get; set; }
        public int mAccountID { get; set; }
        public string mGuestName { get; set; }
        public string mAccountName { get; set; }
        public DateTime mArrivalDate { get; set; }
        public DateTime mDepartureDate { get; set; }
        public decimal mAmount { get; set; }
        public int mResStatusID { get; set; }
        public string mResStatus { get; set; }
    }

    /// <summary>
    /// Both identifiers are strings, so leading zeros and non-digit characters are kept exactly as
    /// given.
    /// </summary>
    public struct MerchantInfo
    {
        public string mMerchantID { get; set; }
        public string mTerminalID { get; set; }
    }

    public struct SupportContact
    {
        public string mName { get; set; }
        public string mTelNumber { get; set; }
    }     

    /// <summary>
    /// The only class in the file. Being a reference type, an instance passed to a method can be
    /// changed by that method, and new instances start from the initializers below rather than from
    /// all-zero values.
    /// </summary>
    public class Reservations
    {
        /// <summary>
        /// mAmount has no initializer and starts at 0.
        /// </summary>
        public decimal mAmount { get; set; }

        /// <summary>
        /// A fresh instance reports -1 for mReservationID rather than 0 until something assigns it.
        /// </summary>
        public int mReservationID { get; set; } = -1;

        /// <summary>
        /// Both strings start empty rather than null, so calls such as mGuestName.Length work on a
        /// new instance.
        /// </summary>
        public string mGuestName { get; set; } = String.Empty;

        public string mProductDetails { get; set; } = String.Empty;

        /// <summary>
        /// Each new instance calls Methods.GetCurrentDate() separately for mArrival and for
        /// mDeparture at construction. The dates are not refreshed afterwards.
        /// </summary>
        public DateTime mArrival { get; set; } = Methods.GetCurrentDate();

        public DateTime mDeparture { get; set; } =  Methods.GetCurrentDate();
    }

    /// <summary>
    /// Balance and VccBalance are separate decimals. IsAllInvoiced and IsContact both default to
    /// false.
    /// </summary>
    public struct BillingAccountDetails
    {
        public int ID { get; set; }
        public decimal Balance { get; set; }
        public bool IsAllInvoiced { get; set; }
        public bool IsContact { get; set; }
        public decimal VccBalance { get; set; }
    } 

    public struct groupDetails
    {
        public int mResID  { get; set; }
        public int mProductID { get; set; }
    }

    /// <summary>
    /// refreshStamp reads as DateTime.MinValue and refreshID as 0 until set.
    /// </summary>
    public struct SdlOneRefresh
    {
        public DateTime refreshStamp { get; set; }
        public int refreshID { get; set; } 
    }     

    /// <summary>
    /// Pairs a Count with a ProductTypeID. A list of these carries one count per type ID, and the
    /// struct itself does not stop duplicates.
    /// </summary>
    public struct availProdTypes
    {
        public int Count { get; set; }
        public int ProductTypeID { get; set; }
    }

    /// <summary>
    /// TipPaid and TipPaid_TransactionID are independent members, so TipPaid can be false while the
    /// ID is nonzero. The same goes for CommissionPaid and IsRefund, which default to false.
    /// </summary>
    public struct GLTransaction
    {
       public int ReservationID { get; set;}
       public DateTime DateArrival { get; set;}
       public DateTime DateDepart { get; set;}
       public string Guest { get; set;}
       public string Company { get; set;}
       public string TransCompany { get; set;}
       public decimal Amount { get; set;}
       public int PaymentTypeID { get; set;}
       public int ExpenseTypeID { get; set;}
       public int ProductID { get; set;}
       public bool TipPaid { get; set;}
       public int TipPaid_TransactionID { get; set;}
       public int LevyID { get; set;}
       public DateTime DateEffective { get; set;}
       public DateTime BankDate { get; set;}
       public int MonthEndID { get; set;}
       public int AccountID { get; set;}
       public bool CommissionPaid { get; set;}
       public bool IsRefund { get; set; }
    }

    /// <summary>
    /// mReportFlagType is an array that is null until assigned, and its length is not fixed by the
    /// struct. Copies of a ReportInfo share the same array.
    /// </summary>
    public struct ReportInfo
    {
        public int mReportID { get; set; }
        public string mName { get; set; }
        public string mDescription { get; set; }
        public string mHeader { get; set; }
        public string[] mReportFlagType { get; set; }
    }

    public struct UserSecInfo
    {
        public int mUserID { get; set; }
        public string mUserName { get; set; }
    }

    /// <summary>
    /// mIsValid defaults to false, so a default dateStruct with month 0 and year 0 reads as
    /// invalid. Neither month nor year is range-checked here.
    /// </summary>
    public struct dateStruct
    {
        public int mMonth { get; set; }
        public int mYear { get; set; }
        public bool mIsValid { get; set; }
        public bool mLinkDays { get; set; }
    }

    public struct ArrivalDepartureDateStruct
    {
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
    }

    
	/// <summary>
	/// GP is stored, not computed from sales, canFee, expenses and levies, so it only agrees with
	/// them if the code filling the row sets it that way.
	/// </summary>
	public struct reportRow
	{
		public int reservationID { get; set; }
		public int accountID { get; set; }
		public DateTime arrive { get; set; }
		public DateTime depart { get; set; }
		public string guest { get; set; }
		public string account { get; set; }
		public string description { get; set; }
		public decimal sales { get; set; }
		public decimal canFee { get; set; }
		public decimal expenses { get; set; }
		public decimal levies { get; set; }
		public decimal GP { get; set; }
	}

	/// <summary>
	/// Pairs a type ID with an amount. cashFlowReportRow uses lists of these for Refunds and Tips,
	/// so one row can carry several amounts keyed by expTypeID.
	/// </summary>
	public struct expenseType
	{
		public int expTypeID { get; set; }
		public decimal amount { get; set; }
	}


	/// <summary>
	/// Refunds and Tips are lists and start null, while the other decimal amounts start at 0.
	/// </summary>
	public struct cashFlowReportRow
	{
		public int reservationID { get; set; }
		public int accountID { get; set; }
		public DateTime arrive { get; set; }
		public DateTime depart { get; set; }
		public string guest { get; set; }
		public string account { get; set; }
		public string description { get; set; }
		public decimal CommPaid { get; set; }
		public decimal CommWriteOff { get; set; }
		public decimal PayRec { get; set; }
		public decimal DepRec { get; set; }
		public List<expenseType> Refunds { get; set; }
		public decimal UnpaidTips { get; set; }
		public decimal RetainedTips { get; set; }
		public List<expenseType> Tips { get; set; }
	}


    /// <summary>
    /// TotOutstanding is stored separately from BalanceGuest and BalanceCompany and is not summed
    /// from them here.
    /// </summary>
    public struct ForecastingGroupStruct
    {
        public int Folio { get; set;}
        public int GroupID { get; set; }
        public string GroupName { get; set; }
        public string BookedBy { get; set; }
        public string Paymentresposibility { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public int Adults { get; set; }
        public int children { get; set; }
        public string Remarks { get; set; }
        public decimal BalanceGuest { get; set; }
        public decimal BalanceCompany { get; set; }
        public decimal TotOutstanding { get; set; }
    }

    public struct DateComboStruct
    {
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// ConfirmedTotal and ProvisionalTotal are stored, not computed from the arrays, and the two
    /// arrays' lengths are not tied to each other.
    /// </summary>
    public struct SdlRevenueStruct
    {
        public DateTime RevenueDate { get; set; }
        public decimal[] ConfirmedAmounts { get; set; }
        public decimal[] ProvisionalAmounts { get; set; }
        public decimal ConfirmedTotal { get; set; }
        public decimal ProvisionalTotal { get; set; }
    }


    /// <summary>
    /// PreviousYearsBedNights holds one PreviousBedNightDetails per year. The struct does not keep
    /// the years unique or ordered.
    /// </summary>
    public struct ReportDetails
    {
        public int ReservationID { get; set; }
        public int ProductID { get; set; }
        public string Description { get; set; }
        public int BedNights { get; set; }
        public int RoomNights { get; set; }
        public decimal NetAmount { get; set; }
        public List<PreviousBedNightDetails> PreviousYearsBedNights { get; set; } 
    }

    public struct PreviousBedNightDetails
    {
        public int Year { get; set; }
        public int BedNights { get; set; }
    }

    /// <summary>
    /// mIsBookBy defaults to false and mAccountTypeID to 0.
    /// </summary>
    public struct ContextMenuItems
    {
        public int mAccountTypeID { get; set; }
        public bool mIsBookBy { get; set; }
        public string mName { get; set; }
    }

    /// <summary>
    /// Units is a decimal, so fractional quantities can be stored. FromStorageAreaID and
    /// ToStorageAreaID are not checked to differ.
    /// </summary>
    public struct StockTransferInfo
    {
        public int UserID { get; set; }
        public int ProductID { get; set; }
        public decimal Units { get; set; }
        public int FromStorageAreaID { get; set; }
        public int ToStorageAreaID { get; set; }
        public DateTime TransferDate { get; set; }
    }

    /// <summary>
    /// ByCreatedDate is a single flag deciding how StartDate and EndDate are meant to be read. The
    /// struct does not check that StartDate precedes EndDate.
    /// </summary>
    public struct StockTransferHistorySearchParams
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool ByCreatedDate { get; set; }
        public int FromStorageAreaID { get; set; }
        public int ToStorageAreaID { get; set; }
        public int UserID { get; set; }
    }

    /// <summary>
    /// Each storage area and the user appear twice, as an ID and as a name. Nothing here keeps the
    /// pairs in step.
    /// </summary>
    public struct StockTransferHistoryInfo
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public int FromStorageAreaID { get; set; }
        public string FromStorageAreaName { get; set; }
        public int ToStorageAreaID { get; set; }
        public string ToStorageAreaName { get; set; }
        public DateTime TransferDate { get; set; }
        public DateTime DateCreated { get; set; }
    }

    /// <summary>
    /// The movement amounts are independent decimals, and StockOnHand is not derived from them
    /// within the struct.
    /// </summary>
    public struct StockVerifyDetails 
    {
        public int ProductID { get; set; }
        public decimal StockOnHand { get; set; }
        public decimal GoodsReceived { get; set; }
        public decimal Sales { get; set; }
        public decimal Issued { get; set; }
        public decimal StockTakeVariance { get; set; }
        public decimal StockLoss { get; set; }
        public decimal ReversedProcess { get; set; }
    }

    /// <summary>
    /// Total is stored alongside Payments, Expenses and Charges, not computed from them.
    /// </summary>
    public struct InvoiceDetailsStruct
    {
        public int InvoiceID { get; set; }
        public decimal Payments { get; set; }
        public decimal Expenses { get; set; }
        public decimal Total { get; set; }
        public decimal Charges { get; set; }
    }

    /// <summary>
    /// Data holds a RecipeStruct by value. Children holds ProductNodeInfo values rather than
    /// RecipeNode values, so the list does not nest further nodes on its own.
    /// </summary>
    public struct RecipeNode
    {
        public string Label { get; set; }
        public RecipeStruct Data { get; set; }
        public List<ProductNodeInfo> Children { get; set; }
    }

    public struct ProductNodeInfo
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public int ProductTypeID { get; set; }
        public decimal Qty { get; set; }
        public decimal Units { get; set; }
        public decimal CostPrice { get; set; }
        public DateTime CostPriceDate { get; set; }
        public int MeasurementTypeID { get; set; }
        public bool IsRecipe { get; set; }
    }

    public struct SRSRoomTypes
    {
        public int ProductTypeID { get; set; }
        public string ProductTypeName { get; set; }
    }

    /// <summary>
    /// Adults and Child1 to Child3 are short, ranging from -32768 to 32767. Assigning an int to
    /// them needs an explicit cast.
    /// </summary>
    public struct SRSReservations
    {
        public int Row_ReservationID { get; set; }
        public int ReservationID { get; set; }
        public int ProductID { get; set; }
        public int ReservationStatusID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public decimal BalanceGuest { get; set; }
        public decimal BalanceCompany { get; set; }
        /// <summary>
        /// Contacts is null until assigned and is shared between copies of the struct.
        /// </summary>
        public List<SRSContact> Contacts { get; set; }
    }

    public struct SRSContact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    /// <summary>
    /// When IsCancelled is false, DateTimeCancelled reads as DateTime.MinValue and
    /// CancelledEmployeeID as 0 unless set.
    /// </summary>
    public struct PurchaseOrderDetailsStruct
    {
        public int GoodsID { get; set; }
        public string OrderNumber { get; set; }
        public int ProductID { get; set; }
        public int MeasurementID { get; set; }
        public decimal UnitsOrdered { get; set; }
        public decimal UnitsReceived { get; set; }
        public decimal PriceIncl { get; set; }
        public DateTime DateTimeRecieved { get; set; }
        public int EmployeeID { get; set; }
        public string Remarks { get; set; }
        public bool IsCancelled { get; set; }
        public DateTime DateTimeCancelled { get; set; }
        public int CancelledEmployeeID { get; set; }
        public bool ExcludeTax { get; set; }
    }

    /// <summary>
    /// The totals, averages and gross-profit figures are stored, not computed from the unit and
    /// price members. GrossProfitPerc has no scale fixed here.
    /// </summary>
    public struct StockCloseProduct
    {
        public int ClosingStockListID { get; set; }
        public int ClosingStockDataID { get; set; }
        public int ProductID { get; set; }
        public int StorageAreaID { get; set; }
        public decimal MasterUnits { get; set; }
        public decimal SmallerUnits { get; set; }
        public decimal TotalMasterAndSmallerUnits { get; set; }
        public decimal TotalCostPriceExcl { get; set; }
        public decimal AverageCostPriceExcl { get; set; }
        public decimal LastCostPriceExcl { get; set; }
        public decimal SellingPriceExcl { get; set; }
        public decimal TotalSellingPriceExcl { get; set; }
        public decimal GrossProfitExcl { get; set; }
        public decimal GrossProfitSmallerUnitExcl { get; set; }
        public decimal GrossProfitPerc { get; set; }
        public decimal GrossProfitPercSmallerUnit { get; set; }
    }

    /// <summary>
    /// FolioNumber defaults to 0 while the three strings default to null, so a partly filled search
    /// value mixes both kinds of empty.
    /// </summary>
    public struct ReservationCheckInOutSearchStruct
    {
        public string RoomNumber { get; set; }
        public int FolioNumber { get; set; }
        public string WebReference { get; set; }
        public string GuestLastName { get; set; }
    }

    /// <summary>
    /// ContactText1 and ContactText2 are free strings with no format fixed by the struct.
    /// </summary>
    public struct APIInfo
    {
        public string Title { get; set; }
        public DateTime Arrival { get; set; }
        public DateTime Departure { get; set; }
        public int ContactID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CellNo { get; set; }
        public string Email { get; set; }
        public string Room { get; set; }
        public int Folio { get; set; }
        public string ContactText1 { get; set; }
        public string ContactText2 { get; set; }
    }

    /// <summary>
    /// ProductCount is stored separately from Products, so it is not kept equal to Products.Count.
    /// Products is null until assigned.
    /// </summary>
    public struct ReserTagInfo
    {
        public int ResID { get; set; }
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public string Name { get; set; }
        public string Room { get; set; }
        public bool IsConference { get; set; }
        public DateTime Arrival { get; set; }
        public DateTime Departure { get; set; }
        public int ProductCount { get; set; }
        public bool IsTentative { get; set; }
        public List<ReservationProductDetails> Products { get; set; } 
    }

    /// <summary>
    /// Four decimal amounts keyed by Adult and Child1 to Child3, all starting at 0.
    /// </summary>
    public struct RateAmmountValuesStruct
    {
        public decimal Adult { get; set; }
        public decimal Child1 { get; set; }
        public decimal Child2 { get; set; }
        public decimal Child3 { get; set; }
    }

    /// <summary>
    /// ESDPrinted, ESDRequireAuthenticationCode and ESDHasNoLineItems are independent flags that
    /// all default to false.
    /// </summary>
    public struct GeneralSearchInvoice
    {
        public int InvoiceNumber { get; set; }
        public string Comments { get; set; }
        public DateTime IssueDate { get; set; }
        public DateTime DateCreated { get; set; }
        public bool IsCancelled { get; set; }
        public bool ESDPrinted { get; set; }
        public bool ESDRequireAuthenticationCode { get; set; }
        public bool ESDHasNoLineItems { get; set; }
    }

    public struct GeneralSearchPerson
    {
        public int ContactID { get; set; }
        public int AccountID { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string CellNumber { get; set; }
    }

    /// <summary>
    /// MainContact is a struct held by value, so it is never null. A booking without a contact set
    /// shows a GeneralSearchPerson with zero IDs and null strings.
    /// </summary>
    public struct GeneralSearchBooking
    {
        public int Folio { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public bool IsCancelled { get; set; }
        public int Pax { get; set; }
        public decimal Balance { get; set; }
        public bool IsConference { get; set; }
        public GeneralSearchPerson MainContact { get; set; }
        public string GroupName { get; set; }
    }

    /// <summary>
    /// Handler and Listener are references, so every copy of this struct points at the same Socket
    /// and TcpListener. Closing one through any copy closes it for all. Assigning Handler on a copy
    /// does not change a copy stored in a collection.
    /// </summary>
    public struct PayDeviceSocketStruct
    {
        public int Port { get; set; }
        public int DeviceID { get; set; }
        public Socket Handler { get; set; }
        public TcpListener Listener { get; set; }
    }

    /// <summary>
    /// Code that turns a PaymentDevice into text, such as string.Format or interpolation, shows
    /// Name. A null Name makes ToString return null, which interpolation prints as empty text.
    /// </summary>
    public struct PaymentDevice
    {
        public string Name { get; set; }
        public int DeviceID { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A large struct: each assignment, method argument or list read copies every member. Its
    /// OrigTran members carry values of another transaction next to this one's own.
    /// </summary>
    public struct AccountingTransStruct
    {
        public string GLCode { get; set; }
        public string GLDescription { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public decimal TaxAmount { get; set; }
        /// <summary>
        /// TaxPercentage is a double while Amount and TaxAmount are decimals. Combining them needs
        /// an explicit conversion, for example Amount * (decimal)TaxPercentage, or the expression
        /// does not compile.
        /// </summary>
        public double TaxPercentage { get; set; }
        public int TransactionID { get; set; }
        public int Section { get; set; }
        public int ExpenseTypeID { get; set; }
        public int PaymentTypeID { get; set; }
        public int ProductID { get; set; }
        public int CategoryID { get; set; }
        public int SubCategoryID { get; set; }
        public int LevyID { get; set; }
        public int ReconID { get; set; }
        public int ReverseReconID { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public int InvoiceID { get; set; }
        public bool IsReversal { get; set; }
        public DateTime EffectiveDate { get; set; }
        public int CreditNoteID { get; set; }
        public bool IsReFund { get; set; }
        public DateTime InvoiceDate { get; set; }
        public bool AdjustNegativeAmount { get; set; }
        public DateTime BankDate { get; set; }
        public DateTime DateChanged { get; set; }
        public DateTime CreatedDate { get; set; }
        public int ReservationID { get; set; }
        public string GuestName { get; set; }
        public string CompanyName { get; set; }
        public bool ExcludeFromOthers { get; set; }
        public int DebtorsDayEnd { get; set; }
        public int InHouseDayEnd { get; set; }
        public int FromSalesReconID { get; set; }
        public int ToSalesReconID { get; set; }
        public int LedgerTypeID { get; set; }
        public string PaymentTypeDescription { get; set; }
        public DateTime ReturnedDate { get; set; }
        public bool IsReturned { get; set; }
        public int TaxID { get; set; }
        public int PosRevenueID { get; set; }
        public int RefundID { get; set; }
        public int CancellationID { get; set; }
        public int LevySourceTranID { get; set; }
        public int OrigTranDebtorsDayEnd { get; set; }
        public int OrigTranReverseReconID { get; set; }
        public DateTime OrigTranEffectiveDate { get; set; }
        public DateTime OrigTranCloseDate { get; set; }
        public int OrigTranReconID { get; set; }
        /// <summary>
        /// Reads as Guid.Empty when not set.
        /// </summary>
        public Guid OrigTranGUID { get; set; }
        public decimal RefundedAmount { get; set; }
        public decimal RefundedNowAmount { get; set; }
        public decimal OrigTranAmount { get; set; }
        public bool Refunded { get; set; }
        public bool CreditNotePaid { get; set; }
        public int CreditNoteInvoiceID { get; set; }
        public bool IsAccom { get; set; }
        public bool OrigTranIsDeposit { get; set; }
    }

    /// <summary>
    /// Twelve decimal balances stored side by side. No balance here is derived from the others.
    /// </summary>
    public struct TBLedgerBalances
    {
        public decimal TBOpeningBalance { get; set; }
        public decimal HotelOpeningBalance { get; set; }
        public decimal OpeningBalance { get; set; }
        public decimal Charges { get; set; }
        public decimal ChargeReversals { get; set; }
        public decimal Expenses { get; set; }
        public decimal ExpenseReversals { get; set; }
        public decimal Payments { get; set; }
        public decimal PaymentReversals { get; set; }
        public decimal Deposits { get; set; }
        public decimal ARAllocatedPayments { get; set; }
        public decimal ARUnAllocatedPayments { get; set; }
    }

    /// <summary>
    /// Bundles a transaction list with one TBLedgerBalances value. The list is null until assigned.
    /// </summary>
    public struct TrialBalanceStruct
    {
        public List<AccountingTransStruct> Transactions { get; set; }

        public TBLedgerBalances LedgerBalances { get; set; }
    }

    /// <summary>
    /// ReportAccountingType has the same name as its enum type, which C# permits. When unset it
    /// holds the enum member whose value is 0, if one exists.
    /// </summary>
    public struct AccountingExportBalances
    {
        public string Debtor { get; set; }
        public decimal OpeningBalance { get; set; }
        public decimal ClosingBalance { get; set; }
        public DateTime CloseDate { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime PrevCloseDate { get; set; }
        public ReportAccountingType ReportAccountingType { get; set; }
    }

    /// <summary>
    /// Amount, RefundAmount and CancellationFee are already strings for display, and AmountNumber
    /// keeps the decimal beside Amount. The struct does not keep the two in step.
    /// </summary>
    public struct AccountingSummaryDepositsModel
    {
        public string Folio { get; set; }
        public string EffectiveDate { get; set; }
        public string BankDate { get; set; }
        public string CaptureDate { get; set; }
        public string Tag { get; set; }
        public string PaymentDescription { get; set; }
        public string GuestName { get; set; }
        public string CompanyName { get; set; }
        public string Amount { get; set; }
        public string RefundAmount { get; set; }
        public string CancellationFee { get; set; }
        public bool FontBold { get; set; }
        public decimal AmountNumber { get; set; }
    }

    /// <summary>
    /// Has the same members as AccountingSummaryDepositsModel, but as a separate struct there is no
    /// conversion between them. Values must be copied member by member.
    /// </summary>
    public struct AccountingManualAdjustmentsModel
    {
        public string Folio { get; set; }
        public string EffectiveDate { get; set; }
        public string BankDate { get; set; }
        public string CaptureDate { get; set; }
        public string Tag { get; set; }
        public string PaymentDescription { get; set; }
        public string GuestName { get; set; }
        public string CompanyName { get; set; }
        public string Amount { get; set; }
        public string RefundAmount { get; set; }
        public string CancellationFee { get; set; }
        public bool FontBold { get; set; }
        public decimal AmountNumber { get; set; }
    }

    public struct DepAppliedAndOutstandingStruct
    {
        public decimal AmountAllocated { get; set; }
        public decimal AmountOutstanding { get; set; }
    }

    /// <summary>
    /// Guests and Accounts are lists of AccountingDebtorStruct, each carrying its own Transactions
    /// list. The same transaction value can therefore appear both here and under a debtor.
    /// </summary>
    public struct AccountingReconStruct
    {
        public int ReconID { get; set; }
        public int MinReconID { get; set; }
        public DateTime ReconDate { get; set; }
        public DateTime PrevReconDate { get; set; }
        public bool IsMonthEnd { get; set; }
        public decimal DepositLedgerOpening { get; set; }
        public decimal InHouseLedgerOpening { get; set; }
        public decimal DebtorLedgerOpening { get; set; }
        public decimal DebtorLedgerClosing { get; set; }
        public decimal OpeningBalance { get; set; }
        public decimal ClosingBalance { get; set; }
        public List<AccountingTransStruct> Transactions { get; set; }
        public List<AccountingDebtorStruct> Guests { get; set; }
        public List<AccountingDebtorStruct> Accounts { get; set; }
    }

    /// <summary>
    /// Balance is stored, not summed from Transactions.
    /// </summary>
    public struct AccountingDebtorStruct
    {
        public string Debtor { get; set; }
        public List<AccountingTransStruct> Transactions { get; set; }
        public decimal Balance { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public int ReservationID { get; set; }
    }

    /// <summary>
    /// SupplierID is a long while AccID and CreditnoteID are int. The same struct is used for both
    /// invoice and credit-note lists in AccountingExportStruct.
    /// </summary>
    public struct AccountingGRVInvoices
    {
        public string SupplierName { get; set; }
        public string SupplierCode { get; set; }
        public string GLCode { get; set; }
        public string Reference { get; set; }
        public string OrderNumber { get; set; }
        public decimal Amount { get; set; }
        public decimal DeliveryFee { get; set; }
        public decimal Discount { get; set; }
        public decimal DeliveryFeeTax { get; set; }
        public bool DiscountIncTax { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TaxPerc { get; set; }
        public DateTime InvoiceDate { get; set; }
        public List<DetailsStruct> Details { get; set; }
        public long SupplierID { get; set; }
        public int AccID { get; set; }
        public int CreditnoteID { get; set; }
    }

    /// <summary>
    /// GRVInvoices and GRVCreditNotes share the AccountingGRVInvoices type, so which list a value
    /// sits in is what separates the two.
    /// </summary>
    public struct AccountingExportStruct
    {
        public List<AccountingTransStruct> Transactions { get; set; }
        public AccountingExportBalances Balances { get; set; }
        public List<AccountingGRVInvoices> GRVInvoices { get; set; }
        public List<AccountingGRVInvoices> GRVCreditNotes { get; set; }
        public DateTime ExportDate { get; set; }
        public int ExportID { get; set; }
        public List<AccountingExportDetailsStruct> Details { get; set; }
    }

    /// <summary>
    /// TaxPerc is a double while Amount is a decimal, so arithmetic between them needs an explicit
    /// cast.
    /// </summary>
    public struct AccountingExportDetailsStruct
    {
        public string GLCode { get; set; }
        public decimal Amount { get; set; }
        public double TaxPerc { get; set; }
    }
}
