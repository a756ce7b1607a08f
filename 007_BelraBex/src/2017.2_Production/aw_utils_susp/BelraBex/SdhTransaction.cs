/*
 * Reads the transaction rows of one quote, or a single transaction row, from SdQuoteTransactions
 * and maps each row into an SdhTransactionModel. A positive quote id selects all of that quote's
 * rows. Otherwise a positive transaction id selects one row, and with neither the method returns
 * null without querying. Each column is read by its position in the SELECT list, so the SQL text
 * and the reader indices must change together. SdlCache supplies the venue used to build each
 * record and the product descriptions used as fallback comments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Infrastructure.Common.Enums;
using System.Data.Common;
using DatabaseHandlers;

namespace BelraBex
{
    ///<summary>
    /// Class to represent a quotes or reservation transactions
    ///</summary>
    public partial class SdhTransaction
    {
        /// <summary>
        /// This method gets the transaction records of a quote, or a single transaction record, and returns them as data objects.
        /// </summary>
        /// <param name="pQuoteID">QuoteID whose transactions are loaded.</param>
        /// <param name="pTransID">The id of the transaction in the SdQuoteTransactions table</param>
        /// <returns>The transaction records in data objects, or null if there are none</returns>
        public static async System.Threading.Tasks.Task<List<SdhTransactionModel>> GetQuoteTransactions(int pQuoteID, int pTransID = -1)
        {
            // Collects the mapped rows in the order the query's ORDER BY returns them.
            List<SdhTransactionModel> list = new List<SdhTransactionModel>();
            string filter = "";

            // The quote id wins when both ids are given. For example, pQuoteID=0 and pTransID=15
            // filters on QuoteTransactionID=15, while pQuoteID=4 and pTransID=15 ignores the 15.
            // Both ids are ints that are only used when positive, so the text added to the SQL is
            // digits only.
            if (pQuoteID > 0)
                filter = "WHERE SdQuoteTransactions.QuoteID=" + pQuoteID;
            else if (pTransID > 0)
                filter = "WHERE SdQuoteTransactions.QuoteTransactionID=" + pTransID;
            else
                return null;

            // Any failure is rethrown as a new Exception with the original as its inner exception.
            // This covers building the handler, running the query and reading a NULL through a
            // getter that has no null check.
            try
            {
                // Columns 15 (literal 0) and 36 (NULL) are never read; they only keep the later
                // ordinals in place. Column 62 adds this row's Amount to the sum of its levy rows
                // (LevySource_TransactionID pointing here, levy tied to the same RateNameID with
                // LevyRateType not 3). In SQL, SUM over no rows is NULL and NULL plus Amount is
                // NULL. BPayRefund_TransactionID is selected twice, at 25 and 69. The LEFT JOIN
                // supplies ContactID at 71, which is NULL when no SdQuotes row matches. NOLOCK
                // reads without shared locks.
                string sql = "SELECT QuoteTransactionID,SdQuoteTransactions.QuoteID,IsIncome,VenueID,ProductID,SdQuoteTransactions.UserID,AccountID," +
                                    "SdQuoteTransactions.DateCreated,DateEffective,DateChanged,DateCashedUp,ChangeReason,Comments,Amount,InvRecp,0,IsCashSale,PaymentTypeID," +
                                    "Tax1_TaxID,Tax1,IsTransferred,Tomsa_TransactionID,Comm_TransactionID,Package_RateNameID,CreditNoteID,BPayRefund_TransactionID,LevyID," +
                                    "ExpenseTypeID,CommissionPaid,ExportDate,IsOpenBalance,Change_UserID,Quantity,TransferedFrom_ReservationID,PosTabID,Conf_ReservationID," +
                                    "NULL,Refund_Date,Refund_Comment,Refund_UserID,IsPOSPrinted,POSComment,Cancel_TransactionID,Original_AccountID,BankDate,POSRevenueID,PackageGroupID,Adults,Child1,Child2,Child3,LevySource_TransactionID," +
                                     "SdQuoteTransactions.RateNameID,StockUpdated,StockExcluded,Room_ProductID,CostPrice,IsPrePaid,Pastel_ExportID,CreditNote_InvoiceID,WriteOff_InvoiceID,IsLongStay,(SELECT SUM(T.Amount) FROM SdQuoteTransactions T WITH (NOLOCK) WHERE T.LevyID in (SELECT X.LevyID FROM SxRateNameLevy X WITH (NOLOCK) WHERE X.LevyRateType <> 3 AND X.RateNameID = SdQuoteTransactions.RateNameID) AND T.LevySource_TransactionID = SdQuoteTransactions.QuoteTransactionID) + SdQuoteTransactions.Amount,CategoryID,Tip_UserID,RateType,Tip_AccountID,SubCategoryID,ProductTypeType,BPayRefund_TransactionID,Cancellation_TransactionID,SdQuotes.ContactID" +
                                    " FROM SdQuoteTransactions WITH (NOLOCK) LEFT JOIN SdQuotes ON SdQuoteTransactions.QuoteID = SdQuotes.QuoteID " + filter + " ORDER BY ProductID DESC,LevyID DESC,PaymentTypeID DESC,ExpenseTypeID DESC,DateEffective,LevySource_TransactionID,RateNameID";

                // The using block disposes the handler when reading ends or an exception leaves
                // the block.
                using (var lxHandler = DatabaseHandler.GetDatabaseHandler(string.Empty))
                {
                    // The command must be created on the handler before ExecuteReader runs it.
                    lxHandler.CreateCommand(sql);

                    using (DbDataReader lxReader = await lxHandler.ExecuteReader(true))
                    {

                        while (await lxReader.ReadAsync())
                        {

                            // The venue and transaction type given to the constructor are
                            // overwritten by the row values below.
                            SdhTransactionModel record = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Charge);
                            record.TransactionID = lxReader.GetInt32(0);
                            
                            record.ReservationID = await lxHandler.SQLGetId(lxReader, 1);
                            // IsIncome true maps to Charge; false maps to Payment.
                            record.TransactionType = lxReader.GetBoolean(2) ? TransactionTypes.Charge : TransactionTypes.Payment;
                            record.VenueID = await lxHandler.SQLGetId(lxReader, 3);
                            record.ProductID = await lxHandler.SQLGetId(lxReader, 4);
                            record.UserID = await lxHandler.SQLGetId(lxReader, 5);
                            record.AccountID = await lxHandler.SQLGetId(lxReader, 6);
                            record.DateCreated = lxReader.GetDateTime(7);
                            record.DateEffective = lxReader.GetDateTime(8);
                            record.DateChanged = lxReader.GetDateTime(9);
                            
                            // A cash-up date is kept as text in the current culture's DateTime
                            // format, or "" when not cashed up.
                            record.CashUpDate = await lxReader.IsDBNullAsync(10) ? "" : lxReader.GetDateTime(10).ToString();

                            // Nullable text columns become "" and are trimmed, so later checks
                            // never see padding.
                            record.ChangeReason = await lxReader.IsDBNullAsync(11) ? "" : lxReader.GetString(11).Trim();
                            record.Comments = await lxReader.IsDBNullAsync(12) ? "" : lxReader.GetString(12).Trim();
                            record.Amount = lxReader.GetDecimal(13);
                            record.InvRecp = await lxReader.IsDBNullAsync(14) ? "" : lxReader.GetString(14).Trim();
                            record.IsCashSale = lxReader.GetBoolean(16);
                            record.PaymentTypeID = await lxHandler.SQLGetId(lxReader, 17);
                            record.Tax1ID = await lxHandler.SQLGetId(lxReader, 18);
                            record.Tax1 = await lxReader.IsDBNullAsync(19) ? 0 : lxReader.GetDecimal(19);
                            record.IsTransferred = lxReader.GetBoolean(20);
                            record.TomsaTransID = await lxHandler.SQLGetId(lxReader, 21);
                            record.CommTransID = await lxHandler.SQLGetId(lxReader, 22);
                            record.PackageID = await lxHandler.SQLGetId(lxReader, 23);
                            record.CreditNoteID = await lxHandler.SQLGetId(lxReader, 24);
                            record.BPayRefundID = await lxHandler.SQLGetId(lxReader, 25);
                            record.LevyID = await lxHandler.SQLGetId(lxReader, 26);
                            record.ExpenseTypeID = await lxHandler.SQLGetId(lxReader, 27);
                            record.CommissionPaid = await lxReader.IsDBNullAsync(28) ? false : lxReader.GetBoolean(28);

                            // A credit note replaces whatever comment the row had. This runs
                            // before the product-description fallback, so a credit note text
                            // always wins over it.
                            if (record.CreditNoteID > 0)
                                record.Comments = "Credit Note : " + record.CreditNoteID;

                            // A NULL export date becomes SqlDateTime.MinValue, which the caller
                            // can compare against instead of testing for null.
                            record.ExportDate = await lxReader.IsDBNullAsync(29) ? SqlDateTime.MinValue.Value : lxReader.GetDateTime(29);
                            record.IsOpenBalance = lxReader.GetBoolean(30);
                            record.ChangeByUserID = await lxHandler.SQLGetId(lxReader, 31);
                            // GetInt16 expects a smallint and throws on NULL, like the other
                            // direct getters here.
                            record.Quantity = lxReader.GetInt16(32);
                            record.OriginalReservationID = await lxHandler.SQLGetId(lxReader, 33);
                            record.PosTabID = await lxHandler.SQLGetId(lxReader, 34);
                            record.ConfResID = await lxHandler.SQLGetId(lxReader, 35);
                            // Index 36 is skipped because it is the unused NULL placeholder
                            // column.
                            record.RefundDate = await lxReader.IsDBNullAsync(37) ? SqlDateTime.MinValue.Value : lxReader.GetDateTime(37);
                            record.RefundComments = await lxHandler.SQLGetString(lxReader, 38);
                            record.RefundUserID = await lxHandler.SQLGetId(lxReader, 39);
                            record.IsPOSPrinted = lxReader.GetBoolean(40);
                            record.POSComment = await lxHandler.SQLGetString(lxReader, 41);
                            record.CancelTransactionID = await lxHandler.SQLGetId(lxReader, 42);
                            record.OriginalAccountID = await lxHandler.SQLGetId(lxReader, 43);
                            record.BankDate = lxReader.GetDateTime(44);
                            record.POSRevenueID = await lxHandler.SQLGetId(lxReader, 45);
                            record.PackageGroupID = await lxHandler.SQLGetId(lxReader, 46);

                            SdhProductModel product;
                            // A comment that is still empty or blank takes the cached product
                            // description. For example, with Comments "" and ProductID 7 found in
                            // ProductsDict, Comments becomes product 7's description. When the
                            // product is not cached, the comment stays "".
                            if (record.Comments == null || record.Comments.Trim().Length == 0)
                                if (SdlCache.ProductsDict.TryGetValue(record.ProductID, out product))
                                    record.Comments = product.Description;

                            // A NULL guest count becomes 0.
                            record.Adults = await lxReader.IsDBNullAsync(47) ? Convert.ToInt16(0) : lxReader.GetInt16(47);
                            record.Child1 = await lxReader.IsDBNullAsync(48) ? Convert.ToInt16(0) : lxReader.GetInt16(48);
                            record.Child2 = await lxReader.IsDBNullAsync(49) ? Convert.ToInt16(0) : lxReader.GetInt16(49);
                            record.Child3 = await lxReader.IsDBNullAsync(50) ? Convert.ToInt16(0) : lxReader.GetInt16(50);
                            record.LevySource_TransactionID = await lxHandler.SQLGetId(lxReader, 51);
                            record.RateNameID = await lxHandler.SQLGetId(lxReader, 52);
                            record.StockUpdated = await lxReader.IsDBNullAsync(53) ? false : lxReader.GetBoolean(53);
                            record.StockExcluded = await lxReader.IsDBNullAsync(54) ? false : lxReader.GetBoolean(54);
                            record.Room_ProductID = await lxHandler.SQLGetId(lxReader, 55);
                            record.CostPrice = await lxHandler.SQLGetDecimal(lxReader, 56);
                            record.IsPrePaid = lxReader.GetBoolean(57);
                            record.Pastel_ExportID = await lxHandler.SQLGetId(lxReader, 58);
                            record.CreditNote_InvoiceID = await lxHandler.SQLGetId(lxReader, 59);
                            record.WriteOff_InvoiceID = await lxHandler.SQLGetId(lxReader, 60);
                            record.IsLongStay = lxReader.GetBoolean(61);
                            // Takes the levy-inclusive amount computed in the SQL, column 62.
                            record.AmountInclLevies = await lxHandler.SQLGetDecimal(lxReader, 62);
                            record.CategoryID = await lxHandler.SQLGetId(lxReader, 63);
                            record.Tip_UserID = await lxHandler.SQLGetId(lxReader, 64);
                            // A NULL rate type becomes -1; otherwise the byte is widened to int.
                            record.RateType = await lxReader.IsDBNullAsync(65) ? (int)-1 : (int)lxReader.GetByte(65);
                            record.Tip_AccountID = await lxHandler.SQLGetId(lxReader, 66);
                            record.SubCategoryID = await lxHandler.SQLGetId(lxReader, 67);
                            // The byte is cast to the enum without a range check, so an undefined
                            // value is kept as its number.
                            byte type = lxReader.GetByte(68);
                            record.ProductTypeType = (ProductTypeTypes)type;
                            record.RefundID = await lxHandler.SQLGetId(lxReader, 69);
                            record.CancellationID = await lxHandler.SQLGetId(lxReader, 70);
                            // Records built here are flagged as coming from quote transactions.
                            record.IsQoute = true;
                            record.ContactID = await lxHandler.SQLGetId(lxReader, 71);
                            list.Add(record);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                throw new Exception("Could not load the transactions", e);
            }
            // An empty result gives null rather than an empty list, so callers get null both for
            // no rows and for non-positive ids.
            return list.Count > 0 ? list : null;
        }
    }
}
