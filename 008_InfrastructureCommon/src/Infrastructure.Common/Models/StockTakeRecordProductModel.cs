/*
 * Represents one product line on a stock-take record. It holds product details copied from an
 * SdhProductModel, the units counted, and an optional nested record for the product's smaller
 * unit. The two-argument constructor builds that nested record through the one-argument
 * constructor. Nesting therefore stops at one level, and the nested record's own
 * SmallerUnitProduct is null.
 */
#region

using Infrastructure.Common.Enums;
using Infrastructure.Common.Helpers;

#endregion

namespace Infrastructure.Common.Models
{
    public class StockTakeRecordProductModel
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
		public string Description { get; set; }
		public int MeasurementTypeID { get; set; }
		public string MeasurementType { get; set; }
		public decimal SalesQuantity { get; set; }
		public bool IsBulkProduct { get; set; }
		public bool IsSmallProduct { get; set; }
		public int SmallUnitsProductID { get; set; }

		public StockTakeRecordProductModel SmallerUnitProduct { get; set; }

		public decimal RecordedUnits { get; set; }

		public int ProductTypeID { get; set; }
		public string ProductTypeName { get; set; }
		public int SubCategoryID { get; set; }
		public string SubCategoryName { get; set; }

		/// <summary>
		/// This constructor leaves every property at its type default: strings and
		/// SmallerUnitProduct are null, and numbers are zero.
		/// </summary>
		public StockTakeRecordProductModel()
		{
			
		}

	    /// <summary>
	    /// Copies the product fields and starts RecordedUnits at zero, with no nested record.
	    /// MeasurementType, ProductTypeName and SubCategoryName are not set here and stay null. A
	    /// null pProduct throws on the first read.
	    /// </summary>
	    public StockTakeRecordProductModel(SdhProductModel pProduct)
	    {
		    ProductID = pProduct.ProductID;
		    Name = pProduct.Name;
		    Description = pProduct.Description;
		    MeasurementTypeID = pProduct.MeasurementTypeID;
		    SalesQuantity = pProduct.SalesQuantity;
		    IsBulkProduct = pProduct.IsBulkProduct;
		    IsSmallProduct = pProduct.IsSmallProduct;
		    SmallUnitsProductID = pProduct.SmallUnitsProductID;
		    SmallerUnitProduct = null;
		    RecordedUnits = 0m;
		    ProductTypeID = pProduct.ProductTypeID;
		    SubCategoryID = pProduct.SubCategoryID;
	    }

		public StockTakeRecordProductModel(SdhProductModel pProduct, SdhProductModel pSmallerUnitProduct)
	    {
		    ProductID = pProduct.ProductID;
		    Name = pProduct.Name;
		    Description = pProduct.Description;
		    MeasurementTypeID = pProduct.MeasurementTypeID;
		    SalesQuantity = pProduct.SalesQuantity;
		    IsBulkProduct = pProduct.IsBulkProduct;
		    IsSmallProduct = pProduct.IsSmallProduct;
		    SmallUnitsProductID = pProduct.SmallUnitsProductID;
		    // A null smaller-unit product gives no nested record instead of an exception. The
		    // nested record's RecordedUnits starts at zero, separate from this one.
		    SmallerUnitProduct = pSmallerUnitProduct == null ? null : new StockTakeRecordProductModel(pSmallerUnitProduct);
		    RecordedUnits = 0m;
		    ProductTypeID = pProduct.ProductTypeID;
		    SubCategoryID = pProduct.SubCategoryID;
		}
	}
}
