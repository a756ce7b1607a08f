/*
 * Gathers lookup and small reference models. First come a generic ID/name element and its list
 * wrapper, then models for market and meal categories, modifier and POS rate rules, notes, payment
 * devices and types, titles, payout reasons, purchase orders, referrals, religions and report
 * favourites. The models only hold data, and PurchaseOrderData groups a header with detail rows.
 * The one outside call is the note's DueDate initializer. Defaults differ between models: many IDs
 * start at -1, some at 0, and some strings start empty while others start null.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// Pairs an int ID with a display name, and val exposes the same ID as an object so callers can
    /// read or write it without knowing its type.
    /// </summary>
    public class SdlLookupElement
    {
        public string name { get; set; }

        /// <summary>
        /// Getting val boxes ID. Setting it casts through dynamic, so a boxed long or double
        /// converts (3.7 becomes 3), while a string or null throws at run time. Because val is
        /// virtual, a subclass can point it at a different field.
        /// </summary>
        public virtual object val { get { return this.ID; } set { this.ID = (int)(dynamic)value; } }

        public int ID { get; set; }

        public bool IsActive { get; set; }

        public SdlLookupElement()
        {
        }

        /// <summary>
        /// The parameter Name fills the lowercase name property. isActive defaults to false, so new
        /// SdlLookupElement(5, "A") is inactive; the parameterless constructor also leaves IsActive
        /// false, with name null.
        /// </summary>
        public SdlLookupElement(int id, string Name, bool isActive = false)
        {
            this.name = Name;
            this.ID = id;
            this.IsActive = isActive;
        }
    }

    public class SdlLookupListModel
    {
        /// <summary>
        /// List starts as an empty list, so Add works on a fresh instance.
        /// </summary>
        public List<SdlLookupElement> List { get; set; } = new List<SdlLookupElement>();
        public SdlLookupListModel() { }
    }

    /// <summary>
    /// SdlMarketCategoryModel has no initializers, so Name starts null and MarketCategoryID starts
    /// at 0.
    /// </summary>
    public class SdlMarketCategoryModel
    {
        public int MarketCategoryID { get; set; }

        public bool IsActive { get; set; }

        public string Name { get; set; }

        public bool Saved { get; set; }
        public SdlMarketCategoryModel()
        { 
        }
    }

    /// <summary>
    /// A new meal category starts with ID -1, an empty Description, and both ChargeOnArrival and
    /// IsActive true.
    /// </summary>
    public class SdlMealCategoryModel
    {
        public int MealCategoryID { get; set; } = -1;

        public string Description { get; set; } = string.Empty;

        public bool ChargeOnArrival { get; set; } = true;

        public bool IsActive { get; set; } = true;

        public bool Saved { get; set; }

        public SdlMealCategoryModel()
        { 
        }
    }

    public class SdlModifierRulesModel
    {
        public int ModifierRuleID { get; set; } = -1;

        public int ActiveRuleID { get; set; } = -1;

        public int ProductID { get; set; } = -1;

        /// <summary>
        /// ValueFrom, ValueTo and the replace values are strings, so any range test or numeric use
        /// needs parsing by the caller; WeekDays is a free string whose format is not enforced
        /// here.
        /// </summary>
        public string ValueFrom { get; set; } = string.Empty;

        public string ValueTo { get; set; } = string.Empty;

        public string ReplaceValueX { get; set; } = string.Empty;

        public string ReplaceValueY { get; set; } = string.Empty;

        public string WeekDays { get; set; } = string.Empty;

        public bool IsActive { get; set; } = true;

        public string Description { get; set; } = string.Empty;

        public bool Saved { get; set; }
        public SdlModifierRulesModel()
        { 
        }
    }

    public class SdlNoteModel
    {
        public int MasterNoteID { get; set; } = -1;

        public int EmployeeGroupID { get; set; } = -1;

        public int UserCreatedID { get; set; } = -1;

        public string EntityText { get; set; } = string.Empty;

        public int NoteEntityID { get; set; } = -1;

        public int AccountID { get; set; } = -1;

        public int QuoteID { get; set; } = -1;

        public int ContactID { get; set; } = -1;

        public int NoteID { get; set; } = -1;

        public string Description { get; set; } = string.Empty;

        public int UserID { get; set; } = -1;

        public int ReservationID { get; set; } = -1;

        /// <summary>
        /// The initializer runs on each construction, so every new note calls
        /// Utilities.Methods.GetCurrentDate for its own value.
        /// </summary>
        public DateTime DueDate { get; set; } = Utilities.Methods.GetCurrentDate();

        public string FirstName { get; set; } = string.Empty;

        public string LastName { get; set; } = string.Empty;

        public string BDCReviewID { get; set; } = string.Empty;

        public int CreatedByOnlinePortalAgentID { get; set; } = -1;

        public string WebResNumber { get; set; } = string.Empty;

        public int OnlinePortalNoteID { get; set; } = -1;

        /// <summary>
        /// FirstEmployeeCompletes, IsReminded and Complete start false, and EmployeeGroupName and
        /// CreatedByName start null, unlike the empty-string fields above.
        /// </summary>
        public bool FirstEmployeeCompletes { get; set; }

        public string EmployeeGroupName { get; set; }

        public bool IsReminded { get; set; }

        public string CreatedByName { get; set; }

        public bool Complete { get; set; }

        public bool Saved { get; set; }
        public SdlNoteModel()
        { 
        }
    }

    public class SdlPaymentDevicesModel
    {
        public int PaymentDeviceID { get; set; } = -1;

        public int PortNumber { get; set; }

        public int Provider { get; set; }

        /// <summary>
        /// ModelID starts at 1, while PaymentDeviceID starts at -1 and Provider and PortNumber
        /// start at 0.
        /// </summary>
        public int ModelID { get; set; } = 1;

        public string Name { get; set; } = string.Empty;

        public string WCStationID { get; set; } = string.Empty;

        public string TJPosID { get; set; } = string.Empty;

        public string DojoTerminalID { get; set; } = string.Empty;

        public string PFDeviceID { get; set; } = string.Empty;

        public bool IsActive { get; set; }

        public string DeviceStatus { get; set; } = string.Empty;

        public bool Saved { get; set; }
        public SdlPaymentDevicesModel() { }
    }

    public class SdlPaymentTypeModel
    {
        public int PaymentTypeID { get; set; } = -1;

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool IsActive { get; set; } = true;

        public bool TransExist { get; set; } = true;

        public bool DispSelection { get; set; } = true;

        public bool PosSelectable { get; set; }

        public bool ShowAsRefund { get; set; }

        /// <summary>
        /// SurchargePercentage is a float, and C# has no implicit float-to-decimal conversion, so
        /// using it with decimal amounts needs a cast; for example, (decimal)2.5f gives 2.5m.
        /// </summary>
        public float SurchargePercentage { get; set; }

        public int SurchargeProductID { get; set; }

        public int CurrencyNumber { get; set; }

        public bool IsCashPayment { get; set; }

        public bool Saved { get; set; }
        public SdlPaymentTypeModel()
        { 
        }
    }

    public class SdlTitleModel
    {
        public int TitleID { get; set; } = -1;

        public string Name { get; set; } = string.Empty;

        public bool IsActive { get; set; } = true;

        public bool Saved { get; set; }
        public SdlTitleModel()
        { 
        }
    }

    public class SdlPayoutReasonModel
    {
        public int PayoutID { get; set; } = -1;

        public string Reason { get; set; } = string.Empty;

        public bool IsActive { get; set; } = true;

        public bool Saved { get; set; }
        public SdlPayoutReasonModel()
        { 
        }
    }

    public class SdlPOSRateRulesModel
    {
        public int POSRateRuleID { get; set; } = -1;

        public int ActiveRuleID { get; set; } = -1;

        public int RateID { get; set; } = -1;

        public int ProductID { get; set; } = -1;

        public int ProductTypeID { get; set; } = -1;

        public int SubCategoryID { get; set; } = -1;

        /// <summary>
        /// The literal "" equals string.Empty, so these strings start empty, like the string fields
        /// in the other models.
        /// </summary>
        public string ValueFrom { get; set; } = "";

        public string ValueTo { get; set; } = "";

        public string ReplaceValue1 { get; set; } = "";

        public string ReplaceValue2 { get; set; } = "";

        /// <summary>
        /// ReplaceValue3 and ReplaceValue4 are decimals that start at 0, while ReplaceValue1 and
        /// ReplaceValue2 are strings.
        /// </summary>
        public decimal ReplaceValue3 { get; set; }

        public decimal ReplaceValue4 { get; set; }

        public string WeekDays { get; set; } = "";

        public string Description { get; set; } = "";

        public string ProductName { get; set; } = "";

        public string CategoryName { get; set; } = "";

        public string SubCategoryName { get; set; } = "";

        public bool IsActive { get; set; } = true;

        public string TerminalNo { get; set; } = "";

        public bool Saved { get; set; }
        public SdlPOSRateRulesModel()
        { 
        }
    }

    public class SdlPurchaseOrderHeaderModel
    {
        public string OrderNumber { get; set; }

        public string InternalOrderNumber { get; set; }

        public DateTime CaptureDateTime { get; set; }

        public DateTime DeliveryDateTime { get; set; }

        /// <summary>
        /// TaxPercentage is a double but the amounts are decimals, and C# will not mix the two
        /// without a cast, as in DiscountAmount * (decimal)TaxPercentage.
        /// </summary>
        public double TaxPercentage { get; set; }

        public decimal DiscountAmount { get; set; }

        public bool DiscountInclTax { get; set; }

        public decimal DeliveryCost { get; set; }

        public bool DeliveryCostInclTax { get; set; }

        public int SupplierID { get; set; }

        public string VenueAccountName { get; set; }

        public int UserID { get; set; }

        public int CompletedIndicator { get; set; }

        public decimal TotalAmount { get; set; }

        public decimal TotalTax { get; set; }

        public int SupplierContactID { get; set; }

        public string SupplierContacTelNo { get; set; }

        public string SupplierContacCellNo { get; set; }

        public int StorageAreaID { get; set; }

        public decimal TotalOrderAmount { get; set; }

        public bool Saved { get; set; }
        public SdlPurchaseOrderHeaderModel()
        { 
        }
    }

    /// <summary>
    /// Because this is a struct, copying it copies the Header and Details references, so both
    /// copies share one header object and one list; a default value has both set to null.
    /// </summary>
    public struct PurchaseOrderData
    {
        public SdlPurchaseOrderHeaderModel Header { get; set; }

        public System.Collections.Generic.List<PurchaseOrderTableSaveStruct> Details { get; set; }

        /// <summary>
        /// OrderNumber appears here, on Header and on each detail row, and nothing ties the three
        /// together.
        /// </summary>
        public string OrderNumber { get; set; }
    }

    public struct PurchaseOrderTableSaveStruct
    {
        public int GoodsID { get; set; }

        public string OrderNumber { get; set; }

        public int ProductID { get; set; }

        public int MeasurementID { get; set; }

        /// <summary>
        /// Units ordered and received are decimals, so fractional quantities fit; DateTimeRecieved
        /// and DateTimeCancelled stay at DateTime.MinValue until set.
        /// </summary>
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
    /// The referral and religion models have the same shape, but SdlReferalModel starts its ID at
    /// -1 while SdlReligionModel starts at 0.
    /// </summary>
    public class SdlReferalModel
    {
        public int ReferalID { get; set; } = -1;

        public string Name { get; set; } = string.Empty;

        public bool IsActive { get; set; }

        public bool Saved { get; set; }
        public SdlReferalModel() { }
    }

    public class SdlReligionModel
    {
        public int ReligionID { get; set; }

        public string Name { get; set; } = string.Empty;

        public bool IsActive { get; set; }

        public bool Saved { get; set; }

        public SdlReligionModel() { }
    }

    public class SdlReportFavoritesModel
    {
        /// <summary>
        /// ReportFavorites has no initializer, so it is null until assigned, unlike List in
        /// SdlLookupListModel.
        /// </summary>
        public List<Structs.ReportStruct> ReportFavorites { get; set; }

        public bool Saved { get; set; }

        public SdlReportFavoritesModel()
        { 
        }
    }
}
