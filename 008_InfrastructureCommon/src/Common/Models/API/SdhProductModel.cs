/*
 * Describes one sellable product: its venue, type, status, pricing, portioning and smaller-unit
 * rules, stock levels, categories, display colours, images, ESD codes and owner commission
 * settings. Most ID properties start at -1 and most strings at empty, so a fresh instance reads as
 * not yet linked to anything. The constructors fill in the venue, product and product-type IDs as
 * far as they are given. Clone gives a shallow copy, and three nested types carry room lists and
 * an admin-contact update, reached as SdhProductModel.OwnerRoomListResponse and so on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Models
{
    public class SdhProductModel
    {
        /// <summary>
        /// RequiredAttribute only rejects null (and empty strings), and an int is never null, so
        /// validation accepts the -1 default; a real venue comes from the constructors or the
        /// caller.
        /// </summary>
        [Required]public int VenueID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        public int ProductTypeID { get; set; } = -1;
        public int ProductStatusID { get; set; } = -1;

        public bool IsActive { get; set; } = true;
        public bool IsTaxable { get; set; } = true;

        public string Postings { get; set; } = string.Empty;

        /// <summary>
        /// Background channels default to 255 each, which Color.FromArgb reads as white, while the
        /// foreground channels further down default to 0, which is black.
        /// </summary>
        public byte BackColorR { get; set; } = 255;
        public byte BackColorG { get; set; } = 255;
        public byte BackColorB { get; set; } = 255;

        public bool ProductTypeActive { get; set; } = true;
        public bool SubCategoryActive { get; set; } = true;

        public bool InternetBlocked { get; set; }
        public bool OnlineOrdering { get; set; }

        public int LocationID { get; set; } = -1;

        /// <summary>
        /// The portion flags below are independent booleans, and nothing here prevents, for
        /// example, NeverSoldAsPortions and OnlySoldAsPortions from both being true, so callers
        /// must keep them consistent.
        /// </summary>
        public int Portions { get; set; }
        public bool IsPortioned { get; set; }
        public bool CanBeSoldAsPortions { get; set; }
        public bool NeverSoldAsPortions { get; set; }
        public bool OnlySoldAsPortions { get; set; }
        public bool CanBeSoldAsDouble { get; set; }

        public bool PermitWithinRecipe { get; set; } = true;
        public int PortionedProductID { get; set; } = -1;

        public decimal ScaleProductPrice { get; set; }
        public int ScaleProductID { get; set; } = -1;
        /// <summary>
        /// The default scale font values of 7 and 3 are used as given; the class does not check
        /// them against any range.
        /// </summary>
        public int ScaleFont1 { get; set; } = 7;
        public int ScaleFont2 { get; set; } = 3;

        public int BookingIntervalID { get; set; }
        /// <summary>
        /// Start and end times are kept as strings and are not parsed or validated here.
        /// </summary>
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public bool MaySwopInPos { get; set; }
        public bool IsBulkProduct { get; set; }
        public int MeasurementID { get; set; }
        public int MealCategoryID { get; set; }

        public bool CanBePurchased { get; set; }

        public string BarCode { get; set; } = string.Empty;
        /// <summary>
        /// Categories 2 to 5 default to -1, while the matching SubCategoryID2 to SubCategoryID5
        /// default to 0, so an unset category and an unset subcategory are shown by different
        /// values.
        /// </summary>
        public int CategoryID2 { get; set; } = -1;
        public int CategoryID3 { get; set; } = -1;
        public int CategoryID4 { get; set; } = -1;
        public int CategoryID5 { get; set; } = -1;

        public decimal Price { get; set; }
        public decimal CostPrice { get; set; }

        public DateTime CostPriceDate { get; set; }

        public int MiniBarStorageAreaID { get; set; }
        public int MiniBarCategoryID { get; set; }
        public int SubCategoryID2 { get; set; }
        public int SubCategoryID3 { get; set; }
        public int SubCategoryID4 { get; set; }
        public int SubCategoryID5 { get; set; }

        public bool OwnWebsiteProduct { get; set; }
        public bool IsSmallProduct { get; set; }

        public decimal SalesQuantity { get; set; }
        public int MeasurementTypeID { get; set; }
        /// <summary>
        /// Like the portion flags, the smaller-unit flags are not kept consistent by the class;
        /// NeverSoldSmallerUnits defaults to true while OnlySoldSmallerUnits and
        /// CanBeSoldSmallerUnits default to false.
        /// </summary>
        public bool OnlySoldSmallerUnits { get; set; }
        public bool CanBeSoldSmallerUnits { get; set; }
        public bool NeverIssued { get; set; } = true;
        public bool IsRecipe { get; set; }
        public bool NeverSold { get; set; }

        public int PackagesOnHand { get; set; }
        public int ReOrderLevel { get; set; }

        public int Responsible_UserID { get; set; } = -1;

        public double ProfitMargin { get; set; }

        public int MasterProductID { get; set; } = -1;

        public int SmallUnitsProductID { get; set; } = -1;
        public bool NeverSoldSmallerUnits { get; set; } = true;
        public bool TransferPackageOnly { get; set; }
        public int NumUnitsInPackage { get; set; }

        public bool IsStockItem { get; set; }

        public int SubCategoryID { get; set; }
        /// <summary>
        /// The three lists are created empty on construction, so they are not null unless a caller
        /// assigns null, and Clone shares them with the copy.
        /// </summary>
        public List<int> SellingOptions { get; set; } = new List<int>();
        public bool ExcludeFromSurveys { get; set; }

        public int DisplaySequence { get; set; }

        public int ImageIndex { get; set; }
        public bool IsHidden { get; set; }
        public bool IsCustomRatePackage { get; set; }
        public byte ForeColorR { get; set; }
        public byte ForeColorG { get; set; }
        public byte ForeColorB { get; set; }

        public DateTime DateCreated { get; set; }

        public int ResponsibleEmployee2ID { get; set; } = -1;
        public int ResponsibleEmployee1ID { get; set; } = -1;

        public decimal CostPerc { get; set; }

        public bool SoldViaScale { get; set; }

        public string PackageName { get; set; } = string.Empty;
        public List<int> StorageAreas { get; set; } = new List<int>();

        public decimal RRP { get; set; }
        /// <summary>
        /// Image1ID to Image4ID and ImageIDs are stored separately; nothing copies one into the
        /// other.
        /// </summary>
        public int Image1ID { get; set; } = -1;
        public int Image2ID { get; set; } = -1;
        public int Image3ID { get; set; } = -1;
        public int Image4ID { get; set; } = -1;
        public List<int> ImageIDs { get; set; } = new List<int>();
        public bool MaySwopForActivity { get; set; }

        /// <summary>
        /// The ESD strings have no initializer, so they start as null, unlike most strings in this
        /// class.
        /// </summary>
        public string ESDGoodsCode { get; set; }
        public bool ESDIsService { get; set; }
        public string ESDCategoryCode { get; set; }
        public string ESDMeasureUnit { get; set; }
        public string ESDName { get; set; }
        public bool ESDInsurance { get; set; }
        public string ESDVATCategoryCode { get; set; }
        public string ESDIPLCategoryCode { get; set; }
        public string ESDTLCategoryCode { get; set; }
        public string ESDExciseCategoryCode { get; set; }
        public string ESDClassCode { get; set; }
        public string ESDOrigin { get; set; }
        public string ESDPackageUnit { get; set; }
        public decimal ESDStockOnHand { get; set; }

        public bool QuickCharge { get; set; }

        /// <summary>
        /// TransExist and Purchased start true, unlike most flags here, which start false.
        /// </summary>
        public bool TransExist { get; set; } = true;

        public bool Purchased { get; set; } = true;

        /// <summary>
        /// ProductType, ProductTypeName, ProductTypeType and ProductTypeID are set independently;
        /// assigning the ProductType object does not update the name, the enum or the ID.
        /// </summary>
        public SdhProductTypeModel ProductType { get; set; }
        public string ProductTypeName { get; set; }
        public ProductTypeTypes ProductTypeType { get; set; }

        public string SubCategoryName { get; set; }

        public bool IsDummy { get; set; }

        public bool Saved { get; set; }

        public float OwnerCommissionPerc { get; set; }
        public int AdminContactID { get; set; } = -1;
        public decimal OwnerCommissionAmount { get; set; }
        public bool OwnerComissionOnAccomOnly { get; set; }
        public int OwnerAccountID { get; set; } = -1;

        public SdhProductModel()
        {
        }

        /// <summary>
        /// Each constructor sets only the IDs it takes, and all other properties keep their
        /// initializers, so new SdhProductModel(5, 12) has ProductTypeID -1.
        /// </summary>
        public SdhProductModel(int pVenueID)
        {
            VenueID = pVenueID;
        }

        public SdhProductModel(int pVenueID, int pProductID)
        {
            VenueID = pVenueID;
            ProductID = pProductID;
        }

        public SdhProductModel(int pVenueID, int pProductID, int pProductTypeID)
        {
            VenueID = pVenueID;
            ProductID = pProductID;
            ProductTypeID = pProductTypeID;
        }

        /// <summary>
        /// MemberwiseClone copies fields one level deep, so the three lists and ProductType are
        /// shared: adding to the clone's SellingOptions also changes the original's. Assign new
        /// lists before editing a clone's collections.
        /// </summary>
        public SdhProductModel Clone()
        {
            return (SdhProductModel)MemberwiseClone();
        }

        /// <summary>
        /// This type is nested only for naming and holds no reference to an enclosing product
        /// instance.
        /// </summary>
        public class OwnerRoomListResponse
        {
            public int RoomID { get; set; } = -1;

            public string RoomName { get; set; } = "";

            public int AdminContactID { get; set; } = -1;

            public float TaxPercentage { get; set; }

            public float Commission { get; set; }

            public bool AccomOnly { get; set; }
        }
        
        public class UnownedRoomListResponse
        {
            public int RoomID { get; set; } = -1;

            public string RoomName { get; set; } = "";

            public string RoomDesc { get; set; } = "";

            public string RoomTypeName { get; set; } = "";
        }

        /// <summary>
        /// Both IDs default to -1, so an input with either field missing carries -1 rather than 0.
        /// </summary>
        public class ProductAdminContactUpdateInput
        {
            public int RoomID { get; set; } = -1;

            public int AdminContactID { get; set; } = -1;
        }
    }
}
