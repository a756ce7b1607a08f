using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// The products as the GL code mapping lists them: every product with whether it has transactions not yet
        /// exported (TransExist) and whether it was ever received (Purchased), with its product type's and sub category's
        /// names and states. The stock, purchasing and rewards switches say which of these the mapping screen shows.
        /// </summary>
        public static async Task<List<SdhProductModel>> LoadAllForGLCodes(bool pUsesStock, bool pUsesPurchasing, bool pUsesRewards)
        {
            List<SdhProductModel> products = await LoadAll(true);
            Dictionary<int, SubCategoryModel> subCategories = new Dictionary<int, SubCategoryModel>();
            if (SdlCache.SubCategories != null)
                foreach (SubCategoryModel sub in SdlCache.SubCategories)
                    subCategories[sub.SubCategoryID] = sub;

            foreach (SdhProductModel product in products)
            {
                SdhProductTypeModel type;
                if (SdlCache.ProductTypesDict != null && SdlCache.ProductTypesDict.TryGetValue(product.ProductTypeID, out type))
                {
                    product.ProductTypeType = type.ProductTypeType;
                    product.ProductTypeName = type.Name;
                    product.ProductTypeActive = type.IsActive;
                }
                SubCategoryModel subCategory;
                if (subCategories.TryGetValue(product.SubCategoryID, out subCategory))
                {
                    product.SubCategoryName = subCategory.Name;
                    product.SubCategoryActive = subCategory.IsActive;
                }
            }
            return products;
        }

        /// <summary>
        /// The active stock products that have no cost price (SdlProducts.CostPrice not set or 0); pDoCount: the dashboard
        /// only counts them.
        /// </summary>
        public static async Task<List<int>> GetProductsNoCostPrice(bool pDoCount)
        {
            List<int> productIDs = new List<int>();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand("SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                     " AND StockItem=" + DatabaseHandler.SQLBoolean(true) + " AND ISNULL(CostPrice,0)=0 ORDER BY ProductID");
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                            productIDs.Add(await DB.SQLGetId(SQLdta, 0));
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Errors, "SdhProduct.GetProductsNoCostPrice", ex);
            }
            return productIDs;
        }
    }
}
