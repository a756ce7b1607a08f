using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhProduct
    {
        /// <summary>
        /// The active conference products the conference venues section offers (018 LoadConfAccomVenuesFormData), by name.
        /// </summary>
        public static async Task<List<ProductInfo>> GetConferenceProductInfo()
        {
            string sql = "SELECT P.ProductID, P.Name, P.Description, P.ProductTypeID, P.SubCategoryID FROM SdlProducts P WITH (NOLOCK)" +
                         " INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=P.ProductTypeID" +
                         " WHERE P.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                         " AND T.ProductTypeType=" + (int)ProductTypeTypes.Conference +
                         " ORDER BY P.Name";

            List<ProductInfo> products = new List<ProductInfo>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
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
            }
            return products;
        }

        /// <summary>
        /// The active non-accommodation products (018 GetNonAccommodationProducts); with <paramref name="pOnlyCanBeSold"/>
        /// only those that are sold (not marked never sold).
        /// </summary>
        public static List<ProductInfo> GetNonAccommodationProducts(bool pOnlyCanBeSold)
        {
            List<ProductInfo> products = new List<ProductInfo>();
            foreach (SdhProductModel prod in SdlCache.Products)
            {
                if (!prod.IsActive || !SdhProductType.IsTypeNonAccommodation(prod.ProductTypeID))
                    continue;
                if (pOnlyCanBeSold && prod.NeverSold)
                    continue;

                products.Add(new ProductInfo
                {
                    ProductID = prod.ProductID,
                    Name = prod.Name,
                    Description = prod.Description,
                    SalesCategoryID = prod.ProductTypeID,
                    SalesSubCategoryID = prod.SubCategoryID
                });
            }
            return products;
        }

        /// <summary>
        /// The active products the venue offers on its own website (018 GetOwnWebsiteSpecialProducts: the products
        /// the own-website specials can include).
        /// </summary>
        public static List<ProductInfo> GetOwnWebsiteSpecialProducts()
        {
            List<ProductInfo> products = new List<ProductInfo>();
            foreach (SdhProductModel prod in SdlCache.Products)
            {
                if (!prod.IsActive || !prod.OwnWebsiteProduct)
                    continue;

                products.Add(new ProductInfo
                {
                    ProductID = prod.ProductID,
                    Name = prod.Name,
                    Description = prod.Description,
                    SalesCategoryID = prod.ProductTypeID,
                    SalesSubCategoryID = prod.SubCategoryID
                });
            }
            return products;
        }
    }
}
