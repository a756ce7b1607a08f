using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// The active products the product select offers (018 GetProductsForProductSelect): the sales products (not never-sold)
        /// or the purchasable ones, the accommodation or the other products, of the category and sub category asked for, stock
        /// items only for goods received / stock control / stock take, with stock in the storage area when one is given,
        /// leaving out the IDs the caller already has.
        /// </summary>
        public static async Task<List<ProductInfo>> GetProductsForProductSelect(ProductSelectParamStruct pData, bool pIsSalesProducts)
        {
            string sql = "SELECT P.ProductID, P.Name, P.Description, P.ProductTypeID, P.SubCategoryID FROM SdlProducts P WITH (NOLOCK)" +
                         " INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=P.ProductTypeID" +
                         " WHERE P.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                         " AND T.ProductTypeType" + (pData.IsAccommodation ? "=" : "<>") + (int)ProductTypeTypes.Accommodation;
            sql += pIsSalesProducts ? " AND ISNULL(P.NeverSold," + DatabaseHandler.SQLBoolean(false) + ")=" + DatabaseHandler.SQLBoolean(false)
                                    : " AND (P.CanBePurchased=" + DatabaseHandler.SQLBoolean(true) + " OR P.StockItem=" + DatabaseHandler.SQLBoolean(true) + ")";
            if (pData.CategoryID > 0) sql += " AND P.ProductTypeID=@CategoryID";
            if (pData.SubCategoryID > 0) sql += " AND P.SubCategoryID=@SubCategoryID";
            if (pData.GoodsReceived || pData.StockControl || pData.StockTake) sql += " AND P.StockItem=" + DatabaseHandler.SQLBoolean(true);
            if (pData.StorageAreaID > 0) sql += " AND EXISTS(SELECT 1 FROM SdlGoodsOnHand G WITH (NOLOCK) WHERE G.ProductID=P.ProductID AND G.StorageAreaID=@StorageAreaID)";
            List<int> exclude = (pData.ExcludeIDs ?? new List<int>()).Where(ID => ID > 0).ToList();
            if (exclude.Count > 0) sql += " AND P.ProductID NOT IN (" + string.Join(",", exclude) + ")";
            sql += " ORDER BY P.Name";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                if (pData.CategoryID > 0) DB.AddParameter("@CategoryID", DbType.Int32, pData.CategoryID, ParameterDirection.Input);
                if (pData.SubCategoryID > 0) DB.AddParameter("@SubCategoryID", DbType.Int32, pData.SubCategoryID, ParameterDirection.Input);
                if (pData.StorageAreaID > 0) DB.AddParameter("@StorageAreaID", DbType.Int32, pData.StorageAreaID, ParameterDirection.Input);
                return await readProductInfos(DB);
            }
        }

        /// <summary>The products of the command DB holds (ProductID, Name, Description, ProductTypeID, SubCategoryID), as the pickers show them.</summary>
        private static async Task<List<ProductInfo>> readProductInfos(IDatabase DB)
        {
            List<ProductInfo> products = new List<ProductInfo>();
            using (DbDataReader reader = await DB.ExecuteReader())
            {
                while (await reader.ReadAsync())
                {
                    products.Add(new ProductInfo
                    {
                        ProductID = await DB.SQLGetId(reader, 0),
                        Name = await DB.SQLGetString(reader, 1),
                        Description = await DB.SQLGetString(reader, 2),
                        SalesCategoryID = await DB.SQLGetId(reader, 3),
                        SalesSubCategoryID = await DB.SQLGetId(reader, 4),
                    });
                }
            }
            return products;
        }

        /// <summary>The cached products that <paramref name="pWhere"/> keeps, as the pickers show them.</summary>
        private static List<ProductInfo> cachedProductInfos(System.Func<Infrastructure.Common.Models.SdhProductModel, bool> pWhere)
        {
            return SdlCache.Products.Where(pWhere).Select(P => new ProductInfo
            {
                ProductID = P.ProductID,
                Name = P.Name,
                Description = P.Description,
                SalesCategoryID = P.ProductTypeID,
                SalesSubCategoryID = P.SubCategoryID
            }).ToList();
        }
    }
}
