namespace BelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using Infrastructure.Common;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;

    /// <summary>
    /// Utility for products handling
    /// </summary>
    public partial class SdhProduct
    {
        #region Methods

        /// <summary>
        /// Validates if a product can be sold by sales department id.
        /// </summary>
        /// <param name="pProductTypeID">product type id</param>
        /// <param name="pSalesDepartmentID">sales department id</param>
        /// <returns>True if sales department could buy such product type; otherwise false</returns>
        public bool MaySellProduct(int pProductTypeID, int pSalesDepartmentID)
        {
            foreach (SdhProductTypeModel productType in SdlCache.ProductTypes)
            {
                if (pProductTypeID == productType.ProductTypeID)
                {
                    return productType.SalesDepartments.Contains(pSalesDepartmentID);
                }
            }

            return false;
        }

        /// <summary>
        /// Loads all sales products by categories.
        /// </summary>
        /// <param name="pCategoryID">Main category id (0 for all)</param>
        /// <param name="pSubCategoryID">Sub-category id (0 for all)</param>
        /// <param name="pIncludeSubCategories">True to include all sub-categories; otherwise false</param>
        /// <returns>Task of list of products</returns>
        public static async Task<List<SdhProductModel>> LoadAllSalesProducts(
            int pCategoryID,
            int pSubCategoryID,
            bool pIncludeSubCategories)
        {
            var salesProducts = await GetSalesProducts(pCategoryID, pSubCategoryID, pIncludeSubCategories);
            return SdlCache.Products.Where(p => salesProducts.Any(sp => sp.ProductID == p.ProductID)).ToList();
        }

        /// <summary>
        /// Gets product max pax.
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <returns>Product max pax</returns>
        public static int GetProductMaxPax(int pProductID)
        {
            var product = GetProduct(pProductID);
            if (product != null && SdlCache.ProductTypes != null)
            {
                foreach (var type in SdlCache.ProductTypes)
                {
                    if (type.ProductTypeID == product.ProductTypeID)
                    {
                        return type.MaxPax;
                    }
                }
            }

            return 0;
        }

        public static async Task<SdhProductModel> SaveWebProduct(SdhProductModel pProduct,int pActiveUserID)
        {
            var productID = GetProductID(pProduct.Name);
            if (productID > 0 && productID != pProduct.ProductID)
            {
                pProduct.ProductID = -2;
                return pProduct;
            }
            SdhProductModel loadedProd = null;
            if (pProduct.ProductID > 0)
            {
                loadedProd = GetProduct(pProduct.ProductID);
            }

            pProduct = await Save(pProduct, null, null);
            if (pProduct.Saved)
            {
                if(loadedProd != null)
                {
                    //log product description edit for VAS info products only
                    if(GetProductTypesType(loadedProd.ProductTypeID) == ProductTypeTypes.Info)
                    {
                        await doProductActivityLogs(pProduct, loadedProd, pActiveUserID);
                    }
                }
                if(pProduct.IsActive == false)
                {
                    var prodCategories = await GetProductSellingCategories(pProduct.ProductID);
                    var proddList = new List<SalesProductsList>();
                    if (prodCategories.Count > 0)
                    {
                        for (int i = 0; i < prodCategories.Count; i++)
                        {
                            proddList.Add(new SalesProductsList()
                            {
                                Description = pProduct.Description,
                                ProductID = pProduct.ProductID,
                                MainCategoryID = pProduct.ProductTypeID,
                                Name = pProduct.Name,
                                SalesCategoryID = prodCategories[i].CategoryID,
                                SalesSubCategoryID = prodCategories[i].SubCategoryID
                            });
                        }
                        await DelinkProductsFromSalesCategory(proddList);
                    }
                }
                return pProduct;
            }
                
            pProduct.ProductID = -1;
            return pProduct;
        }

        #endregion Methods
    }
}
