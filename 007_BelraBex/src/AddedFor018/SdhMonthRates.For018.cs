/*
 * One scalar query adds two counts, the matching active SdMonthRates rows and the SdlRateNames row
 * whose ProductIDs list holds the product, so a match in either table gives true.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>Whether the rate name has month rates loaded for the product (an active SdMonthRates row), or lists the product among its own (SdlRateNames.ProductIDs).</summary>
        public static async Task<bool> IsRateLinkedToProduct(int pProductID, int pRateNameID)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Spaces are stripped and the list is wrapped in commas so that "%,7,%" finds
                // product 7 only as a whole item: " 17, 7" becomes ",17,7," and matches, while
                // ",17," does not.
                DB.CreateCommand("SELECT (SELECT COUNT(*) FROM SdMonthRates WITH (NOLOCK) WHERE ProductID=@ProductID AND RateNameID=@RateNameID AND IsActive=" + DatabaseHandler.SQLBoolean(true) + ")" +
                                 " + (SELECT COUNT(*) FROM SdlRateNames WITH (NOLOCK) WHERE RateNameID=@RateNameID AND (',' + REPLACE(ISNULL(ProductIDs,''),' ','') + ',') LIKE @ProductLike)");
                DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
                DB.AddParameter("@RateNameID", DbType.Int32, pRateNameID, ParameterDirection.Input);
                DB.AddParameter("@ProductLike", DbType.String, "%," + pProductID + ",%", ParameterDirection.Input);
                object value = await DB.ExecuteScalar();
                // A null or DBNull result counts as not linked.
                return value != null && value != DBNull.Value && Convert.ToInt32(value) > 0;
            }
        }
    }
}
