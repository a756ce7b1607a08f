using System;
using System.Collections.Generic;
using System.Drawing;

// Types that travel 015 Lordalia.Api -> 017 builders -> HTTP -> 018 WEBAPI -> 007 BelraBex, written from
// what 007 fills in and what 015/017/018 read.
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The code lists of the fiscal device (ZambiaESD.GetCodes, TimsESDInterface): each a code and its name.
    /// </summary>
    public class ESDCodesStruct
    {
        public List<KeyValuePair<string, string>> MeasurementUnits { get; set; } = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> Nations { get; set; } = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> PackagingUnits { get; set; } = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> ProductTypes { get; set; } = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> TaxTypes { get; set; } = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> TLTaxTypes { get; set; } = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> ExciseTaxTypes { get; set; } = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> IPLTaxTypes { get; set; } = new List<KeyValuePair<string, string>>();
        public List<KeyValuePair<string, string>> StockTypes { get; set; } = new List<KeyValuePair<string, string>>();
    }

    /// <summary>
    /// An item classification code of the fiscal device (the device's code list: code, name, description).
    /// </summary>
    public class ESDCodesClassStruct
    {
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
    }

    /// <summary>
    /// An item registered on the fiscal device (the device's item: code, class, name, units, price).
    /// </summary>
    public class ESDItemStruct
    {
        public string ItemCode { get; set; } = "";
        public string ItemClassCode { get; set; } = "";
        public string ItemName { get; set; } = "";
        public string BarCode { get; set; } = "";
        public string PackageUnitCode { get; set; } = "";
        public string QtyUnitCode { get; set; } = "";
        public decimal Price { get; set; }
    }

    /// <summary>
    /// A purchase (or import) line the fiscal device hands out (ZambiaESD.GetImportItems, TimsESDInterface).
    /// </summary>
    public class ESDPurchaseItemStruct
    {
        public long ItemSeq { get; set; }
        public string ItemCode { get; set; } = "";
        public string ItemClassCode { get; set; } = "";
        public string ImportItemStatusCode { get; set; } = "";
        public string ItemName { get; set; } = "";
        public string HSCode { get; set; } = "";
        public string BarCode { get; set; } = "";
        public string DeclarationNo { get; set; } = "";
        public string DeclarationDate { get; set; } = "";
        public string AgentName { get; set; } = "";
        public int CurrencyNumber { get; set; }
        public int Package { get; set; }
        public string PackageUnitCode { get; set; } = "";
        public long Qty { get; set; }
        public string QtyUnitCode { get; set; } = "";
        public decimal Price { get; set; }
        public decimal SupplyAmount { get; set; }
        public decimal DiscountRate { get; set; }
        public decimal DiscountAmount { get; set; }
        public string ExciseTaxCatCode { get; set; } = "";
        public decimal ExciseTaxableAmount { get; set; }
        public decimal ExciseTaxAmount { get; set; }
        public decimal IPLAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalWeight { get; set; }
        public decimal NetWeight { get; set; }
    }

    /// <summary>
    /// A purchase invoice of a supplier as the fiscal device hands it out, with its lines (TimsESDInterface).
    /// </summary>
    public class ESDPurchaseStruct
    {
        public string SupplierTPIN { get; set; } = "";
        public string SupplierName { get; set; } = "";
        public string SupplierBranchID { get; set; } = "";
        public int SupplierInvNo { get; set; }
        public string ReceiptTypeCode { get; set; } = "";
        public string PaymentTypeCode { get; set; } = "";
        public string ConfirmedDate { get; set; } = "";
        public string SalesDate { get; set; } = "";
        public string StockReleaseDate { get; set; } = "";
        public int TotalItemCount { get; set; }
        public decimal TotalTaxableAmount { get; set; }
        public decimal TotalTaxAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public string Remark { get; set; } = "";
        public List<ESDPurchaseItemStruct> Items { get; set; } = new List<ESDPurchaseItemStruct>();
    }

    /// <summary>
    /// A product as the product pickers list it (SdhRateName.LoadRateExtras, GetAccommodationProductsSelection).
    /// </summary>
    public class ProductInfo
    {
        public int ProductID { get; set; } = -1;
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public int SalesCategoryID { get; set; } = -1;
        public int SalesSubCategoryID { get; set; } = -1;
    }

    /// <summary>
    /// A row of the product list of the stock screens (SdhProduct: the product with its category, sub category
    /// and what it is used for).
    /// </summary>
    public class ProductsList
    {
        public int ProductID { get; set; } = -1;
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public int CategoryID { get; set; } = -1;
        public string CategoryName { get; set; } = "";
        public int SubCategoryID { get; set; } = -1;
        public string SubCategoryName { get; set; } = "";
        public bool Sell { get; set; }
        public bool Purchase { get; set; }
        public bool Issue { get; set; }
        public bool Stock { get; set; }
        public bool Bulk { get; set; }
        public bool Recipe { get; set; }
        public bool IsSmallProduct { get; set; }
        public int MasterProductID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
    }

    /// <summary>
    /// An online ordering product as the online ordering screen edits it (GarletorOnlineOrderingProduct.SaveChange).
    /// </summary>
    public class EditedOnlineOrderingProductStruct
    {
        public int OnlineOrderingProductID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public int CategoryID { get; set; } = -1;
        public decimal Price { get; set; }
        public bool IsActive { get; set; } = true;
        public int ImageID { get; set; } = -1;
        public string Base64Image { get; set; }
        public bool ImageChanged { get; set; }
    }

    /// <summary>
    /// The theme of the venue's web pages: the venue's ThemeCSS, ThemeMetadata and ThemeBackground_ImageID.
    /// </summary>
    public class VenueTheme
    {
        public string ThemeCSS { get; set; } = "";
        public string ThemeMetadata { get; set; } = "";
        public int BackgroundImageID { get; set; } = -1;
    }

    /// <summary>
    /// A conference booking with the venues (rooms) it books (SdhConferenceReservation.SaveConferenceReservations,
    /// CopyConference).
    /// </summary>
    public class ConferenceVenuePayload
    {
        public Infrastructure.Common.Models.StructuredReservationModel ConferenceReservation { get; set; }
        public List<ConferenceVenuesStruct> ConferenceVenues { get; set; } = new List<ConferenceVenuesStruct>();
    }

    /// <summary>
    /// The details of an undesirable guest (Sdh_Bilkers, LoyaltyAssistance): the photos travel as base64
    /// (FrontEnd); the BackEnd images stay on the server.
    /// </summary>
    public class DisplayUndesirableMoreInfo
    {
        public int BilkerID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public string VenueName { get; set; } = "";
        public string CaseNumber { get; set; } = "";
        public string Offence { get; set; } = "";
        public string Category { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Nationality { get; set; } = "";
        public string IDNumber { get; set; } = "";
        public string PassPortNumber { get; set; } = "";
        public string Alias1 { get; set; } = "";
        public string Alias2 { get; set; } = "";
        public string Alias3 { get; set; } = "";
        public string Alias4 { get; set; } = "";
        public string Alias5 { get; set; } = "";
        public DateTime DateCreated { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public Bitmap Photo1BackEnd { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public Bitmap Photo2BackEnd { get; set; }
        public string Photo1FrontEnd { get; set; } = "";
        public string Photo2FrontEnd { get; set; } = "";
        public bool Photo1FrontEndChanged { get; set; }
        public bool Photo2FrontEndChanged { get; set; }
    }

    /// <summary>
    /// A row of the undesirables table (LoyaltyAssistance); Response tells whether the list could be read.
    /// </summary>
    public class UndesirablesTable
    {
        public string Name { get; set; } = "";
        public string Surname { get; set; } = "";
        public string Alias1 { get; set; } = "";
        public string Alias2 { get; set; } = "";
        public string Alias3 { get; set; } = "";
        public string Alias4 { get; set; } = "";
        public string Alias5 { get; set; } = "";
        public string Category { get; set; } = "";
        public string Offence { get; set; } = "";
        public string VenueReporting { get; set; } = "";
        public string DateReported { get; set; } = "";
        public string CaseNumber { get; set; } = "";
        public int Tag { get; set; } = -1;
        public ResponseTypeModel Response { get; set; }
    }

    /// <summary>
    /// A product or product type the invoice does not summarise (InvoiceLayout): Type is "product" or
    /// "productType", Tag its ID.
    /// </summary>
    public class InvoiceSetupDoNotSummarizeModel
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string Type { get; set; } = "";
        public int Tag { get; set; } = -1;
    }

    /// <summary>
    /// A reservation of the dashboard's booking analysis (Dashboard.GetReservationDetails).
    /// </summary>
    public class ReservationDetails
    {
        public int Folio { get; set; }
        public int RoomCode { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public string GuestName { get; set; } = "";
        public string CompanyName { get; set; } = "";
        public decimal AccomValue { get; set; }
        public decimal OtherSales { get; set; }
    }

    /// <summary>
    /// The body of POSApp/IsSuperUserPassword: the password to check.
    /// </summary>
    public class POSAppSuperUserPasswordRequest
    {
        public string Password { get; set; } = "";
    }

    /// <summary>
    /// A row of a setup table as the data tables list it (TableSetup.LoadTableSetupList / DoDataTablesSetup):
    /// the row's ID and up to seven display fields.
    /// </summary>
    public struct TableSetupStruct
    {
        public int ID { get; set; }
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public string Field3 { get; set; }
        public string Field4 { get; set; }
        public string Field5 { get; set; }
        public string Field6 { get; set; }
        public string Field7 { get; set; }
    }
}
