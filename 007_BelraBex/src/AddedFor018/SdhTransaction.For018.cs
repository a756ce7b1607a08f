/*
 * Deletes, in one SQL statement, the quote transactions of the chosen products on a quote together
 * with the levy transactions raised on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// Removes the quote's transactions (SdQuoteTransactions) of the given quote products (product and rate), with the levies
        /// raised on them, as SdhQuote.DeleteTransaction removes one (018 DeleteQuoteProductTransactions).
        /// </summary>
        public static async Task<bool> DeleteQuoteProductTransactions(List<SdhQuoteProduct> pModelList, int pQuoteID)
        {
            // Nothing to delete counts as success.
            if (pQuoteID <= 0 || pModelList == null || pModelList.Count == 0)
            {
                return true;
            }

            // For products (5, rate 3) and (8, rate 0) this gives "(ProductID=5 AND RateNameID=3)
            // OR (ProductID=8)"; a rate of 0 or less matches every rate of that product.
            string products = string.Join(" OR ", pModelList.Select(P => "(ProductID=" + P.ProductID + (P.RateNameID > 0 ? " AND RateNameID=" + P.RateNameID : "") + ")"));
            string tranIDs = "SELECT QuoteTransactionID FROM SdQuoteTransactions WHERE QuoteID=" + pQuoteID + " AND (" + products + ")";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The same sub select picks both the product transactions and the levy rows
                    // whose LevySource_TransactionID points at them, so both sets go in one
                    // statement.
                    DB.CreateCommand("DELETE FROM SdQuoteTransactions WHERE QuoteID=" + pQuoteID + " AND (LevySource_TransactionID IN (" + tranIDs + ") OR QuoteTransactionID IN (" + tranIDs + "))");
                    await DB.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any database error comes back wrapped, with the original as the inner exception.
                throw new Exception("Could not delete quote product transactions", ex);
            }
        }
    }
}
