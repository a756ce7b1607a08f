using System.Collections.Generic;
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
        /// The active conference products the conference venues section offers (018 LoadConfAccomVenuesFormData), by name.
        /// </summary>
        public static async Task<List<ProductInfo>> GetConferenceProductInfo()
        {
            string sql = "SELECT P.ProductID, P.Name, P.Description, P.ProductTypeID, P.SubCategoryID FROM SdlProducts P WITH (NOLOCK)" +
                         " INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=P.ProductTypeID" +
                         " WHERE P.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                         " AND T.ProductTypeType=" + (int)ProductTypeTypes.Conference +
                         " ORDER BY P.Name";

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                return await readProductInfos(DB);
            }
        }

        /// <summary>
        /// The active non-accommodation products (018 GetNonAccommodationProducts); with <paramref name="pOnlyCanBeSold"/>
        /// only those that are sold (not marked never sold).
        /// </summary>
        public static List<ProductInfo> GetNonAccommodationProducts(bool pOnlyCanBeSold)
        {
            return cachedProductInfos(P => P.IsActive && SdhProductType.IsTypeNonAccommodation(P.ProductTypeID) && !(pOnlyCanBeSold && P.NeverSold));
        }

        /// <summary>
        /// The active products the venue offers on its own website (018 GetOwnWebsiteSpecialProducts: the products
        /// the own-website specials can include).
        /// </summary>
        public static List<ProductInfo> GetOwnWebsiteSpecialProducts()
        {
            return cachedProductInfos(P => P.IsActive && P.OwnWebsiteProduct);
        }
    }
}
