/*
 * Stores and reads goods-received records, which are a header per order number plus detail lines,
 * and goods-returned records in a SQL database, and adjusts stock on hand through SdhProduct as
 * receipts are deleted or goods are returned. The outer class lists receipts and returns together,
 * deletes a receipt while reversing its stock, and copies received unit prices into product cost
 * prices. Nested classes save and load headers, save and load detail lines, build display rows,
 * and save returns under a per-order credit note number. Several writers take an optional
 * IDatabase and DbTransaction; when the caller supplies them, commit, rollback and disposal stay
 * with the caller. Order numbers link headers, details, goods on hand and returns, so renames
 * update those tables inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    /// <summary>
    /// Static entry points that work across the goods-received header, detail and returned-detail
    /// tables; the nested classes below hold the per-table operations.
    /// </summary>
    public class GoodsReceived
    {
        /// <summary>
        /// Returns receipts and returns in the date range as one list ordered by receipt date, then
        /// creation date. A supplier ID of zero or less means all suppliers. With pShowReturns set,
        /// only receipts that had a return in the range and credit-note rows are kept.
        /// </summary>
        public static async Task<List<GoodsReceivedListDetails>> GetGoodsReceivedList(int pSupplierID, DateTime pStartDate, DateTime pEndDate, bool pShowReturns)
        {
            List<GoodsReceivedListDetails> listDetails = new List<GoodsReceivedListDetails>();

            try
            {
                // The query works in stages: ReturnOrders holds orders with a return in range;
                // HeaderInfo holds headers with their storage area name and DateCreated cut to the
                // minute; Receipts gives one row per header that has at least one detail line,
                // flagged when any line has an ESD post date; Returns gives one row per order and
                // credit note. The column order must match the reader indexes 0 to 11 below.
                string SQLstr = "WITH ReturnOrders AS (     SELECT DISTINCT OrderNumber     FROM SdlGoodsReturnedDetail WITH (NOLOCK)     WHERE DateReturned >= @StartDate AND DateReturned <= @EndDate ), HeaderInfo AS (     SELECT         head.OrderNumber,         head.DateTimeReceived,         head.SupplierID,         head.InvoiceNumber,         head.ReceivingUserID,         head.ESDDatePosted,         CAST(FORMAT(head.DateCreated, 'yyyy-MM-dd HH:mm') AS DATETIME) AS DateCreated,         S.Name,         head.InvoiceAmount     FROM SdlGoodsReceivedHeader AS head WITH (NOLOCK)     LEFT JOIN SdlStorageAreas S WITH (NOLOCK) ON S.AreaID = head.StorageAreaID " +
                                (pSupplierID <= 0 ? "    WHERE 1=1 " : "    WHERE head.SupplierID = " + DBUtils.SQLObjectGetId(pSupplierID).ToString() + " ") +
                                "), Receipts AS (     SELECT         H.OrderNumber,         H.DateTimeReceived,         H.SupplierID,         H.InvoiceNumber,         H.InvoiceAmount,         H.ReceivingUserID,         ISNULL(R.OrderNumber, '') AS ReturnOrder,         H.ESDDatePosted,         CASE WHEN EXISTS (             SELECT 1 FROM SdlGoodsReceivedDetail D2 WITH (NOLOCK)             WHERE D2.OrderNumber = H.OrderNumber AND D2.ESDDatePosted IS NOT NULL         ) THEN 1 ELSE 0 END AS HasPostedDetails,         H.DateCreated,         H.Name,         '' AS CreditNoteID     FROM HeaderInfo H WITH (NOLOCK)     INNER JOIN SdlGoodsReceivedDetail D WITH (NOLOCK) ON H.OrderNumber = D.OrderNumber     LEFT JOIN ReturnOrders R WITH (NOLOCK) ON H.OrderNumber = R.OrderNumber     WHERE H.DateTimeReceived >= @StartDate AND H.DateTimeReceived <= @EndDate     GROUP BY         H.OrderNumber,         H.DateTimeReceived,         H.SupplierID,         H.InvoiceNumber,         H.ReceivingUserID,         R.OrderNumber,         H.ESDDatePosted,         H.DateCreated,         H.Name,         H.InvoiceAmount ), Returns AS (     SELECT         Ret.OrderNumber,         H.DateTimeReceived,         H.SupplierID,         H.InvoiceNumber,         CAST(-1 * SUM((Ret.NumUnitsReturned * Ret.UnitPrice) * ((100 + Ret.TaxPerc) / 100.0)) AS DECIMAL(18,2)) AS InvoiceAmount,         H.ReceivingUserID,         NULL AS ReturnOrder,         H.ESDDatePosted,         0 AS HasPostedDetails,         MAX(Ret.DateReturned) AS DateCreated,         H.Name,         Ret.CreditNoteID AS CreditNoteID     FROM SdlGoodsReturnedDetail Ret WITH (NOLOCK)     LEFT JOIN HeaderInfo H WITH (NOLOCK) ON Ret.OrderNumber = H.OrderNumber     WHERE Ret.DateReturned >= @StartDate AND Ret.DateReturned <= @EndDate " +
                                (pSupplierID <= 0 ? "" : "    AND H.SupplierID = " + DBUtils.SQLObjectGetId(pSupplierID).ToString() + " ") +
                                "    GROUP BY         Ret.OrderNumber,         H.DateTimeReceived,         H.SupplierID,         H.InvoiceNumber,         H.ReceivingUserID,         H.ESDDatePosted,         H.Name,         Ret.CreditNoteID ) SELECT * FROM Receipts WITH (NOLOCK) UNION ALL SELECT * FROM Returns WITH (NOLOCK) ORDER BY DateTimeReceived, DateCreated;";

                // Start is midnight of the start day and end is one second before midnight after
                // the end day, so the whole end day is included: an end value at 14:00 becomes
                // 23:59:59 that same day.
                List<DBParam> parameters = new List<DBParam>()
                {
                    new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                    new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) }
                };

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    // Parameters are added after CreateCommand, because they attach to the command
                    // it just built.
                    foreach (DBParam param in parameters)
                    {
                        DB.AddParameter(param.Name, param.DBType, param.Value);
                    }

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            GoodsReceivedListDetails item = new GoodsReceivedListDetails();

                            item.OrderNumber = await DB.SQLGetString(SQLdta, 0);
                            item.DateReceived = await DB.SQLGetDateTime(SQLdta, 1);
                            item.AccountID = await DB.SQLGetId(SQLdta, 2);
                            // The account name is looked up for each row from the supplier ID just
                            // read.
                            item.AccountName = GarletorAccount.GetAccountName(item.AccountID);
                            // An invoice number stored as "?" is shown as empty.
                            item.InvoiceNumber = (await DB.SQLGetString(SQLdta, 3)) == "?" ? "" : await DB.SQLGetString(SQLdta, 3);
                            item.InvoiceAmount = await DB.SQLGetDecimal(SQLdta, 4);
                            item.UserID = Convert.ToInt32(await DB.SQLGetId(SQLdta, 5));
                            item.UserName = SdlUser.GetUserFirstLastName(item.UserID);
                            // A receipt counts as returned when the ReturnOrders join gave it a
                            // non-empty order number, meaning a return was dated inside the same
                            // range.
                            item.IsReturned = (await DB.SQLGetString(SQLdta, 6)).Length > 0;
                            item.ESDDatePosted = await DB.SQLGetDateTime(SQLdta, 7);
                            // The HasPostedDetails column is 1 when any detail line of the order
                            // has an ESD post date.
                            item.ESDStockUpdated = (await DB.SQLGetId(SQLdta, 8)) > 0;
                            item.DateCreated = await DB.SQLGetDateTime(SQLdta, 9);
                            item.StorageArea = await DB.SQLGetString(SQLdta, 10);
                            // Receipt rows select an empty string in this column, and return rows
                            // carry the credit note number that grouped them.
                            item.CreditNoteID = await DB.SQLGetId(SQLdta, 11);

                            // Without pShowReturns every row is kept. With it, only receipts
                            // flagged as returned or rows with a positive credit note pass.
                            if (!pShowReturns || item.IsReturned || item.CreditNoteID > 0)
                            {
                                listDetails.Add(item);
                                item = new GoodsReceivedListDetails();    // Clear for next round
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // The failure is logged against the active venue and then rethrown wrapped, so
                // callers see the database error as the inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                throw new Exception("Could not get goods received list data", exp);
            }

            return listDetails;
        }

        /// <summary>
        /// Deletes a receipt in one transaction. It first backs the received quantity of each
        /// detail line out of stock, then removes the header and the detail rows. It returns true
        /// on success and throws on any failure after rolling back.
        /// </summary>
        public static async Task<bool> DeleteGoodsReceived(string pOrderNumber, int pActiveUserID)
        {
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                // The inner join supplies each line's storage area from its header, so only lines
                // whose header still exists have stock reversed.
                string SQLstr = "SELECT ProductID,NumUnitsReceived,StorageAreaID FROM SdlGoodsReceivedDetail WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader WITH (NOLOCK) ON SdlGoodsReceivedDetail.OrderNumber=SdlGoodsReceivedHeader.OrderNumber WHERE SdlGoodsReceivedDetail.OrderNumber=" + DBUtils.SQLString(pOrderNumber, true);
                DB.CreateCommand(SQLstr, dbTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        int productID = await DB.SQLGetId(SQLdta, 0);
                        // A NULL received quantity counts as zero, so it leaves stock unchanged.
                        decimal qty = (await SQLdta.IsDBNullAsync(1)) ? 0 : Convert.ToDecimal(SQLdta[1]);
                        int storageAreaID = await DB.SQLGetId(SQLdta, 2);
                        // The quantity is negated for both quantity arguments: a line of 12
                        // received units passes -12 and -12. Passing DB and dbTran makes the stock
                        // change roll back together with the deletes.
                        SdhProduct.UpdateStockOnHand(productID, storageAreaID, qty * -1, qty * -1, false, pActiveUserID, 0, "", "", -1, DB, dbTran);
                    }
                }

                // The header and detail deletes share the transaction, so neither table is left
                // holding rows for an order the other has lost.
                SQLstr = "DELETE FROM SdlGoodsReceivedHeader WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber, true);
                DB.CreateCommand(SQLstr, dbTran);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();

                SQLstr = "DELETE FROM SdlGoodsReceivedDetail WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber, true);
                DB.CreateCommand(SQLstr, dbTran);
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();

                // The commit comes only after the stock reversals and both deletes have succeeded.
                dbTran.Commit();
            }
            catch (Exception exp)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                // A completed transaction has no Connection, so the check skips Rollback when
                // there is nothing left to undo.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Error deleting Goods received :" + pOrderNumber, exp);
            }
            finally
            {
                // The transaction and connection are created here rather than by the caller, so
                // this method disposes both.
                dbTran?.Dispose();
                DB?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Sets each listed product's cost price to the line's excluding-tax unit price and saves
        /// it on the caller's connection and transaction. A null or empty list does nothing. If a
        /// product appears twice, the later line's price is the one saved last.
        /// </summary>
        public static async Task UpdateGRVProductCostPrices(List<DetailsStruct> pDetails, IDatabase DB, DbTransaction pDBTran)
        {
            if (pDetails == null || pDetails.Count <= 0)
            {
                return;
            }

            try
            {
                foreach (DetailsStruct detail in pDetails)
                {
                    SdhProductModel product = SdhProduct.GetProduct(detail.ProductID);
                    product.CostPrice = detail.UnitPrice;
                    await SdhProduct.Save(product, DB, pDBTran);
                }
            }
            catch (Exception exp)
            {
                // The failure is logged and rethrown; rollback is left to the owner of pDBTran.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                throw new Exception("Could not update grv product Cost Price", exp);
            }
        }

        /// <summary>
        /// Header-level operations keyed by order number: save, rename cascade, totals, lookups and
        /// deletes.
        /// </summary>
        public class GoodsReceivedHeader
        {
            /// <summary>
            /// Saves a header as an update or insert keyed on pOldOrderNumber and returns the same
            /// model with Saved set. If the order number changed, detail and goods-on-hand rows
            /// follow it in the same transaction. A null DB or transaction makes this method open,
            /// commit and dispose its own.
            /// </summary>
            public static async Task<GoodsReceivedHeaderModel> Save(GoodsReceivedHeaderModel pModel, string pOldOrderNumber, IDatabase DB = null, DbTransaction pDBTran = null)
            {
                // Saved is reset first so its value comes only from this call's row count.
                pModel.Saved = false;

                // These flags record which of the connection and transaction this method creates,
                // and so must commit, roll back and dispose.
                bool disposeDB = (DB == null);
                bool disposeDBTran = (pDBTran == null);

                // The existence test runs before this method opens its own connection, and
                // receives the caller's DB and transaction as passed.
                bool exist = await DBUtils.Exists("SdlGoodsReceivedHeader", "WHERE OrderNumber=" + DBUtils.SQLString(pOldOrderNumber), null, DB, pDBTran);
                try
                {
                    string SQLstr = "";

                    // An UPDATE is chosen when a header with the old number exists, or when the
                    // number is unchanged. With an unchanged number and no stored row, the UPDATE
                    // matches nothing and Saved comes back false.
                    if (exist || pOldOrderNumber == pModel.OrderNumber)
                    {
                        // The UPDATE renames the row to the model's order number while matching on
                        // the old one. DateTimeReceived and DateCreated are not in the SET list,
                        // so an edit keeps both.
                        SQLstr = "UPDATE SdlGoodsReceivedHeader SET OrderNumber=" + DBUtils.SQLString(pModel.OrderNumber) +
                                 ",InvoiceNumber=" + DBUtils.SQLString(pModel.InvoiceNumber, true) +
                                 ",SupplierID=" + DBUtils.SQLSetIdStr(pModel.Supplier.AccountID) +
                                 ",VenueAccountNumber=" + DBUtils.SQLString(pModel.VenueAccountNumber) +
                                 ",ReceivingUserID=" + DBUtils.SQLSetIdStr(pModel.UserID) +
                                 ",StorageAreaID=" + DBUtils.SQLSetIdStr(pModel.StorageAreaID) +
                                 ",InvoiceTaxPerc=" + pModel.TaxPercentage.ToString() +
                                 ",DiscountAmount=" + pModel.SupplierDiscount.ToString() +
                                 ",DiscountIncTax=" + DatabaseHandler.SQLBoolean(pModel.DiscountInclTax) +
                                 ",DeliveryCost=" + pModel.DeliveryCost.ToString() +
                                 ",InvoiceInclTax=" + DatabaseHandler.SQLBoolean(pModel.InvoiceInclTax) +
                                 ",DeliveryCostInclTax=" + DatabaseHandler.SQLBoolean(pModel.DeliveryIncludeTax) +
                                 ",DeliveryCostTaxAmount=" + pModel.DeliveryTaxAmount.ToString() +
                                 ",CurrencyNumber=" + DBUtils.SQLSetIdStr(pModel.CurrencyNumber) +
                                 ",ForeignRate=" + pModel.ForeignRate.ToString() +
                                 ",SupplierContactID=" + DBUtils.SQLSetIdStr(pModel.SupplierContactID) +
                                 ",SupplierContactTelNo=" + DBUtils.SQLString(pModel.ContactTel, true) +
                                 ",SupplierContactCellNo=" + DBUtils.SQLString(pModel.ContactCell, true) +
                                 " WHERE OrderNumber=" + DBUtils.SQLString(pOldOrderNumber);
                    }
                    else
                    {
                        // A new header takes its GoodsReceivedHeaderID from the
                        // SdlGoodsReceivedHeader sequence.
                        int next = await SdlSequence.GetNextValue("SdlGoodsReceivedHeader");
                        // @Date fills DateTimeReceived from the model's DeliveryDate, and
                        // @DateCreated stamps the creation time; both are bound further down.
                        SQLstr = "INSERT INTO SdlGoodsReceivedHeader (GoodsReceivedHeaderID,OrderNumber,InvoiceNumber,SupplierID,VenueAccountNumber,DateTimeReceived,ReceivingUserID,StorageAreaID,InvoiceTaxPerc,DiscountAmount,DiscountIncTax,DeliveryCost,InvoiceInclTax,DeliveryCostInclTax,DeliveryCostTaxAmount,CurrencyNumber,ForeignRate,SupplierContactID,SupplierContactTelNo,SupplierContactCellNo,DateCreated) VALUES (" + next.ToString() + "," +
                                 DBUtils.SQLString(pModel.OrderNumber) + "," +
                                 DBUtils.SQLString(pModel.InvoiceNumber, true) + "," +
                                 DBUtils.SQLSetIdStr(pModel.Supplier.AccountID) + "," +
                                 DBUtils.SQLString(pModel.VenueAccountNumber) + ",@Date," +
                                 DBUtils.SQLSetIdStr(pModel.UserID) + "," +
                                 DBUtils.SQLSetIdStr(pModel.StorageAreaID) + "," +
                                 pModel.TaxPercentage.ToString() + "," +
                                 pModel.SupplierDiscount.ToString() + "," +
                                 DatabaseHandler.SQLBoolean(pModel.DiscountInclTax) + "," +
                                 pModel.DeliveryCost.ToString() + "," +
                                 DatabaseHandler.SQLBoolean(pModel.InvoiceInclTax) + "," +
                                 DatabaseHandler.SQLBoolean(pModel.DeliveryIncludeTax) + "," +
                                 pModel.DeliveryTaxAmount.ToString() + "," +
                                 DBUtils.SQLSetIdStr(pModel.CurrencyNumber) + "," +
                                 pModel.ForeignRate.ToString() + "," +
                                 DBUtils.SQLSetIdStr(pModel.SupplierContactID) + "," +
                                 DBUtils.SQLString(pModel.ContactTel, true) + "," +
                                 DBUtils.SQLString(pModel.ContactCell, true) + ",@DateCreated)";
                    }

                    // The connection and transaction are opened only after the SQL text is built.
                    if (disposeDB)
                    {
                        DB = DatabaseHandler.GetDatabaseHandler();
                    }

                    if (disposeDBTran)
                    {
                        pDBTran = await DB.BeginTransaction();
                    }

                    DB.CreateCommand(SQLstr, pDBTran);
                    // @Date is bound on both paths.
                    DB.AddParameter("@Date", DbType.DateTime, pModel.DeliveryDate, ParameterDirection.Input);
                    // Need to be careful not to overwrite local changes in date created after they've been saved once.
                    if (!exist && pOldOrderNumber != pModel.OrderNumber)
                    {
                        // The condition is the exact negation of the UPDATE test, so @DateCreated
                        // is bound only when the INSERT text, which refers to it, was built.
                        DB.AddParameter("@DateCreated", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    }

                    int done = await DB.ExecuteNonQuery();
                    // Saved is true when at least one header row was written.
                    pModel.Saved = (done > 0);

                    if (pOldOrderNumber != pModel.OrderNumber)
                    {
                        // This runs after the header write on the same transaction. Goods-on-hand
                        // and detail rows still under the old number move to the new one, and a
                        // failure there rolls back the header change too.
                        await changeOrderNumber(pOldOrderNumber, pModel.OrderNumber, DB, pDBTran);
                    }

                    // A caller-supplied transaction is left open for the caller to commit.
                    if (disposeDBTran)
                    {
                        pDBTran.Commit();
                    }

                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                    // A caller's transaction is not rolled back here. The wrapped exception lets
                    // the caller decide.
                    if (disposeDBTran)
                    {
                        if (pDBTran?.Connection != null)
                        {
                            pDBTran.Rollback();
                        }
                    }
                    throw new Exception("Could not save Header", exp);
                }
                finally
                {
                    // Only the objects this call created are disposed; the caller's stay usable.
                    if (disposeDBTran)
                    {
                        pDBTran?.Dispose();
                    }
                    if(disposeDB)
                    { 
                        DB?.Dispose();
                    }
                }
                return pModel;
            }

            /// <summary>
            /// Moves goods-on-hand rows and then detail rows from the old order number to the new
            /// one, using the caller's connection and transaction. The header is renamed by Save's
            /// UPDATE. Errors are wrapped, not logged, because Save's handler logs them.
            /// </summary>
            private static async Task changeOrderNumber(string pOldOrderNumber, string pNewOrderNumber, IDatabase pDB, DbTransaction pDBTran)
            {
                try
                {
                    string SQLstr = "UPDATE SdlGoodsOnHand SET OrderNumber=" + DBUtils.SQLString(pNewOrderNumber) + " WHERE OrderNumber=" + DBUtils.SQLString(pOldOrderNumber);
                    pDB.CreateCommand(SQLstr, pDBTran);
                    pDB.AddParameter("@Date", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    await pDB.ExecuteNonQuery();

                    SQLstr = "UPDATE SdlGoodsReceivedDetail SET OrderNumber=" + DBUtils.SQLString(pNewOrderNumber) + " WHERE OrderNumber=" + DBUtils.SQLString(pOldOrderNumber);
                    pDB.CreateCommand(SQLstr, pDBTran);
                    pDB.AddParameter("@Date", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    await pDB.ExecuteNonQuery();
                }
                catch (Exception exp)
                {
                    throw new Exception("Could not update OrderNumber", exp);
                }
            }

            /// <summary>
            /// Writes the invoice total and tax total onto the header. Opens and disposes its own
            /// connection when DB is null, but passes pDBTran through as given. Returns true or
            /// throws; nothing is logged here.
            /// </summary>
            public static async Task<bool> UpdateOrderTotals( string pOrderNumber, double pOrderTotal, double pOrderTaxTotal ,IDatabase DB = null, DbTransaction pDBTran = null)
            {
                bool doDispose = (DB == null);

                string SQLstr = "UPDATE SdlGoodsReceivedHeader SET InvoiceAmount=@InvoiceAmount,InvTaxTotal=@InvTaxTotal WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);
                try
                {
                    if (doDispose)
                    {
                        DB = DatabaseHandler.GetDatabaseHandler();
                    }
                    DB.CreateCommand(SQLstr, pDBTran);
                    // The double totals are sent with DbType.Decimal, so the provider converts
                    // them to the column's decimal type.
                    DB.AddParameter("@InvoiceAmount", DbType.Decimal, pOrderTotal, ParameterDirection.Input);
                    DB.AddParameter("@InvTaxTotal", DbType.Decimal, pOrderTaxTotal, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                    return true;
                }
                catch (Exception exp)
                {
                    throw new Exception("Could not update Header", exp);
                }
                finally
                {
                    if (doDispose)
                    {
                        DB?.Dispose();
                    }
                }
            }

            /// <summary>
            /// Asks the GenerateNewInternalOrderNumber stored procedure for the next internal order
            /// number and returns the first column of its first row. If no row comes back or the
            /// call fails, the failure is logged and "PO1" is returned instead.
            /// </summary>
            public static async Task<string> GenerateNewInternalOrderNumber()
            {
                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand("GenerateNewInternalOrderNumber");
                        DB.SetCommandType(CommandType.StoredProcedure);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                return await DB.SQLGetString(SQLdta, 0);
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                }
                return "PO1";
            }

            /// <summary>
            /// Stamps the header's ESD post date. Returns true when a row was updated. Any
            /// exception is discarded without logging and gives false.
            /// </summary>
            public static async Task<bool> SetESDDatePosted(string pOrderNumber, DateTime pESDDatePosted)
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    try
                    {
                        string SQLstr = "UPDATE SdlGoodsReceivedHeader SET ESDDatePosted=@ESDDatePosted WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);
                        DB.CreateCommand(SQLstr);
                        DB.AddParameter("@ESDDatePosted", DbType.DateTime, pESDDatePosted, ParameterDirection.Input);
                        return await DB.ExecuteNonQuery() > 0;
                    }
                    catch
                    {
                    }
                }
                return false;
            }

            /// <summary>
            /// True when at least one header lists the account as supplier. Database errors are not
            /// caught here.
            /// </summary>
            internal static async Task<bool> HasGRVForAccount(int pAccountID)
            {
                string SQLstr = "SELECT COUNT(OrderNumber) FROM SdlGoodsReceivedHeader WITH (NOLOCK) WHERE SupplierID=" + pAccountID.ToString();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return (await DB.SQLGetId(SQLdta, 0)) > 0;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Deletes only the header row; detail lines and stock are untouched, unlike
            /// DeleteGoodsReceived. Returns true when a row was removed, and false when none
            /// matched or an error was logged.
            /// </summary>
            public static async Task<bool> DeleteGRVHeader(string pOrderNumber)
            {
                try
                {
                    string SQLstr = "DELETE FROM SdlGoodsReceivedHeader WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber, true);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);
                        DB.SetCommandTimeout(0);
                        return await DB.ExecuteNonQuery() > 0;
                    }
                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                }
                return false;
            }

            /// <summary>
            /// Loads a header into a model. When the order is not found, or loading fails and is
            /// logged, the model comes back with its defaults. With pCopyGRV, the order number and
            /// invoice number are blanked and the delivery date is set to now, so the result can
            /// seed a new receipt.
            /// </summary>
            public static async Task<GoodsReceivedHeaderModel> GetGRVHeaderDetails(string pOrderNumber, bool pCopyGRV = false)
            {
                GoodsReceivedHeaderModel header = new GoodsReceivedHeaderModel();
                try
                {
                    string SQLstr = "SELECT OrderNumber,InvoiceNumber,InvoiceTaxPerc,DiscountAmount,SupplierID,VenueAccountNumber,DateTimeReceived,ReceivingUserID,StorageAreaID,DiscountIncTax,DeliveryCost ,InvoiceInclTax ,DeliveryCostInclTax ,CurrencyNumber ,ForeignRate ,SupplierContactID ,SupplierContactTelNo ,SupplierContactCellNo ,ESDDatePosted,InvoiceAmount,InvTaxTotal,DateCreated FROM SdlGoodsReceivedHeader WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                // In copy mode the source's identity fields are cleared, but
                                // supplier, tax, discount and contact details are kept.
                                header.OrderNumber = pCopyGRV ? "" : await DB.SQLGetString(SQLdta, 0);
                                // A stored "?" becomes empty in both modes; otherwise copy mode
                                // also blanks the invoice number.
                                header.InvoiceNumber = (await DB.SQLGetString(SQLdta, 1)) == "?" ? "" : (pCopyGRV ? "" : await DB.SQLGetString(SQLdta, 1));
                                // The tax percentage is rounded to two decimals by formatting and
                                // converting back: 14.9999 becomes "15.00" and then 15.
                                header.TaxPercentage = Convert.ToDouble((await DB.SQLGetDecimal(SQLdta, 2)).ToString("0.00"));
                                header.DeliveryIncludeTax = await DB.SQLGetBoolean(SQLdta, 12);
                                // This opens a second connection while the reader is still open.
                                // It uses the source order number even in copy mode, so the
                                // discount split comes from the source lines.
                                double detailDiscount = await getDetailsDiscount(pOrderNumber);
                                double TotalDiscount =   Convert.ToDouble(await DB.SQLGetDecimal(SQLdta, 3));
                                // The header stores the whole discount including line discounts,
                                // so line discounts with tax added are subtracted to leave the
                                // supplier-level part: a header discount of 20.00 with one line
                                // discount of 10.00 at 15% gives 20.00 - 11.50 = 8.50.
                                header.SupplierDiscount = TotalDiscount - detailDiscount;
                                header.Supplier = await GarletorAccount.Load(await DB.SQLGetId(SQLdta, 4));
                                header.VenueAccountNumber = (await DB.SQLGetString(SQLdta, 5)) == "?" ? "" : await DB.SQLGetString(SQLdta, 5);
                                header.DeliveryDate = pCopyGRV ? Methods.GetCurrentDate() : await DB.SQLGetDateTime(SQLdta, 6);
                                header.UserID = await DB.SQLGetId(SQLdta, 7);
                                header.StorageAreaID = await DB.SQLGetId(SQLdta, 8);
                                header.DiscountInclTax = await DB.SQLGetBoolean(SQLdta, 9);
                                header.DeliveryCost = await DB.SQLGetDecimal(SQLdta, 10);
                                header.CurrencyNumber = await DB.SQLGetId(SQLdta, 13);
                                // The contact is loaded by the stored contact ID and supplies
                                // fallback phone numbers.
                                SdlContactModel contact = await SdlContact.Load(await DB.SQLGetId(SQLdta, 15));
                                header.SupplierContactID = contact.ContactID;
                                // An empty stored work number falls back to the contact's current
                                // number. The cell number below works the same way.
                                header.ContactTel = (await DB.SQLGetString(SQLdta, 16)) == "" ? contact.TelNumberWork : await DB.SQLGetString(SQLdta, 16);
                                header.ContactCell = (await DB.SQLGetString(SQLdta, 17)) == "" ? contact.TelNumberCell : await DB.SQLGetString(SQLdta, 17);
                                header.ESDDatePosted = await DB.SQLGetDateTime(SQLdta, 18);
                                header.InvoiceTotalIncl = await DB.SQLGetDecimal(SQLdta, 19);
                                header.InvoiceTaxTotal = await DB.SQLGetDecimal(SQLdta, 20);
                                header.DateCreated = await DB.SQLGetDateTime(SQLdta, 21);
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Errors are logged, not thrown, so a caller can receive a model that is only
                    // partly filled.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                }

                return header;
            }

            /// <summary>
            /// Sums the detail-line discounts for an order with tax added to each, rounded per line
            /// and in total to two decimals: 10.00 at 15% plus 5.00 at 0% gives 11.50 + 5.00 =
            /// 16.50. A line with zero or negative tax is added unchanged. Errors reach the
            /// caller's handler.
            /// </summary>
            private static async Task<double> getDetailsDiscount(string pOrderNumber)
            {
                double totalDiscount = 0.0;
                string SQLstr = "SELECT Discount, TaxPerc FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            double discount = Convert.ToDouble(await DB.SQLGetDecimal(SQLdta, 0));
                            double taxPerc = Convert.ToDouble(DBUtils.SQLGetDouble(SQLdta[1]));
                            totalDiscount += taxPerc > 0 ? Math.Round(addTax(taxPerc, discount), 2) : discount;
                        }
                    }
                }
                return Math.Round(totalDiscount, 2);
            }

            /// <summary>
            /// Adds a percentage of tax to an excluding-tax amount: 100 at 15 gives 115.
            /// </summary>
            private static double addTax(double pTaxPercentage, double pAmountExcl)
            {
                return pAmountExcl * (1 + pTaxPercentage / 100);
            }

            /// <summary>
            /// True when a header already uses the order number. A failed check is logged and
            /// reported as false, the same answer as "not a duplicate".
            /// </summary>
            public static async Task<bool> IsDupplicateGRVRef(string pOrderNumber)
            {
                try
                {
                    return await DBUtils.Exists("SdlGoodsReceivedHeader", "WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber));
                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                    return false;
                }
            }

            /// <summary>
            /// Renames an order number across header, detail and goods-on-hand rows in one
            /// transaction. Errors are logged and rolled back, not thrown.
            /// </summary>
            public static async Task<bool> UpdateCopyGRVReference(string pOldOrderNumber, string pNewOrderNumber)
            {
                bool updated = false;
                IDatabase DB = DatabaseHandler.GetDatabaseHandler();
                DbTransaction dbTran = await DB.BeginTransaction();
                try
                {
                    string SQLstr = "UPDATE SdlGoodsReceivedHeader SET OrderNumber=" + DBUtils.SQLString(pNewOrderNumber) +
                                    " WHERE OrderNumber=" + DBUtils.SQLString(pOldOrderNumber);
                    DB.CreateCommand(SQLstr, dbTran);
                    DB.SetCommandTimeout(0);
                    int done = await DB.ExecuteNonQuery();
                    // The flag is overwritten after each statement, so the returned value reports
                    // only the last update, the goods-on-hand one: a header and three detail rows
                    // renamed but no goods-on-hand row gives false, even though the changes are
                    // committed.
                    updated = (done > 0);

                    SQLstr = "UPDATE SdlGoodsReceivedDetail SET OrderNumber=" + DBUtils.SQLString(pNewOrderNumber) +
                        " WHERE OrderNumber=" + DBUtils.SQLString(pOldOrderNumber);
                    DB.CreateCommand(SQLstr, dbTran);
                    DB.SetCommandTimeout(0);
                    done = await DB.ExecuteNonQuery();
                    updated = (done > 0);

                    SQLstr = "UPDATE SdlGoodsOnHand SET OrderNumber=" + DBUtils.SQLString(pNewOrderNumber) +
                        " WHERE OrderNumber=" + DBUtils.SQLString(pOldOrderNumber);
                    DB.CreateCommand(SQLstr, dbTran);
                    DB.SetCommandTimeout(0);
                    done = await DB.ExecuteNonQuery();
                    updated = (done > 0);

                    dbTran.Commit();
                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }
                }
                finally
                {
                    dbTran?.Dispose();
                    DB?.Dispose();
                }

                return updated;
            }
        }

        /// <summary>
        /// Detail-line operations: saving lines, loading them for one or many orders, building
        /// display rows, and default rows for a new receipt.
        /// </summary>
        public class GoodsReceivedDetails
        {
            /// <summary>
            /// Inserts the given lines under their order number. An empty list returns false; a
            /// null list throws before any connection is opened. Existing lines are never updated
            /// or deleted here: new lines are appended either way. The connection and transaction
            /// follow the same ownership rules as the header Save.
            /// </summary>
            public static async Task<bool> Save(List<DetailsStruct> pDetails, IDatabase DB = null, DbTransaction pDBTran = null)
            {
                if (pDetails.Count <= 0)
                {
                    return false;
                }

                bool saved = false;
                bool disposeDB = (DB == null);
                bool disposeDBTran = (pDBTran == null);

                // Only the first line's order number is checked, and a null number counts as "no
                // rows yet". This chooses between one batched INSERT and row-by-row INSERTs.
                bool exists = ((pDetails[0].OrderNumber != null) && await DBUtils.Exists("SdlGoodsReceivedDetail", "WHERE OrderNumber=" + DBUtils.SQLString(pDetails[0].OrderNumber), null, DB, pDBTran));

                if (disposeDB)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }

                if (disposeDBTran)
                {
                    pDBTran = await DB.BeginTransaction();
                }

                try
                {
                    if (!exists)
                    {
                        // With no existing lines, every line goes into a single INSERT fed by
                        // SELECTs joined with UNION ALL, so the batch is written in one round
                        // trip.
                        string SQLstr = "INSERT INTO SdlGoodsReceivedDetail (GoodsID,OrderNumber,ProductID,NumUnitsReceived,UnitPrice,IncludingTaxUnitPrice,TaxPerc,TotUnitsReceived,MeasurementID,GoodsOnHand,Discount,CategoryID,SubCategoryID)";
                        foreach (DetailsStruct DS in pDetails)
                        {
                            // Each line takes its own GoodsID from the detail sequence before the
                            // statement runs.
                            int next = await SdlSequence.GetNextValue("SdlGoodsReceivedDetail");

                            // Category and subcategory are copied from the product at save time
                            // and stored on the line.
                            int categoryID = SdhProduct.GetProductTypeID(DS.ProductID);
                            int subCategoryID = SdhProduct.GetSubCategoryID(DS.ProductID);

                            SQLstr += "SELECT " + DBUtils.SQLSetIdStr(next) + "," + DBUtils.SQLString(DS.OrderNumber, true) + "," + DBUtils.SQLSetIdStr(DS.ProductID) + "," + DS.UnitsReceived.ToString() + "," + DS.UnitPrice.ToString() + "," + DS.UnitPriceIncl.ToString() + "," + DS.TaxPercentage.ToString() + "," + DS.TotalUnits.ToString() + "," + DS.MeasurementID.ToString() + "," + DS.TotalGoodsOnHand.ToString() +
                            "," + DS.Discount.ToString() + "," + categoryID.ToString() + "," + subCategoryID.ToString() + " UNION ALL ";
                        }
                        // Removes the last ten characters, "UNION ALL ", so the statement ends
                        // with the final SELECT. The space before them stays and is ignored by
                        // SQL.
                        SQLstr = SQLstr.Substring(0, SQLstr.Length - 10);
                        DB.CreateCommand(SQLstr, pDBTran);
                        int done = await DB.ExecuteNonQuery();
                        // One ExecuteNonQuery covers all lines, so saved is true when any row went
                        // in.
                        saved = (done > 0);

                        if (disposeDBTran)
                        {
                            pDBTran.Commit();
                        }
                        return saved;
                    }

                    // When lines already exist, each one is inserted by its own statement on the
                    // same transaction; saved reflects the last insert.
                    for (int i = 0; i < pDetails.Count; i++)
                    {
                        int next = await SdlSequence.GetNextValue("SdlGoodsReceivedDetail");

                        int categoryID = SdhProduct.GetProductTypeID(pDetails[i].ProductID);
                        int subCategoryID = SdhProduct.GetSubCategoryID(pDetails[i].ProductID);
                        string SQLstr = "INSERT INTO SdlGoodsReceivedDetail (GoodsID,OrderNumber,ProductID,NumUnitsReceived,UnitPrice,IncludingTaxUnitPrice,TaxPerc,TotUnitsReceived,MeasurementID,GoodsOnHand,Discount,CategoryID,SubCategoryID) VALUES(" + DBUtils.SQLSetIdStr(next) + "," +
                                              DBUtils.SQLString(pDetails[i].OrderNumber) + "," +
                                              DBUtils.SQLSetIdStr(pDetails[i].ProductID) + "," +
                                              pDetails[i].UnitsReceived.ToString() + "," +
                                              pDetails[i].UnitPrice.ToString() + "," +
                                              pDetails[i].UnitPriceIncl.ToString() + "," +
                                              pDetails[i].TaxPercentage.ToString() + "," +
                                              pDetails[i].TotalUnits.ToString() + "," +
                                              pDetails[i].MeasurementID.ToString() + "," +
                                              pDetails[i].TotalGoodsOnHand.ToString() + "," +
                                              pDetails[i].Discount.ToString() + "," +
                                              categoryID.ToString() + "," + subCategoryID.ToString()
                                              + ")";

                        DB.CreateCommand(SQLstr, pDBTran);
                        int done = await DB.ExecuteNonQuery();
                        saved = done > 0;
                    }
                    if (disposeDBTran)
                    {
                        pDBTran.Commit();
                    }
                    return saved;
                }
                catch (Exception exp)
                {
                    // Only a transaction this call created is rolled back; the error is rethrown
                    // without logging.
                    if (disposeDBTran)
                    { 
                        if (pDBTran?.Connection != null)
                        {
                            pDBTran.Rollback();
                        }
                    }
                    throw new Exception("Could not update Details", exp);
                }
                finally
                {
                    if (disposeDBTran)
                    {
                        pDBTran?.Dispose();
                    }
                    if(disposeDB)
                    { 
                        DB?.Dispose();
                    }
                }
            }

            /// <summary>
            /// Loads the detail lines of one order. A null or empty order number returns an empty
            /// list without querying, and a NULL received quantity reads as zero.
            /// </summary>
            public static async Task<List<DetailsStruct>> GetGoodsReceivedDetails(string pOrderNumber)
            {
                List<DetailsStruct> details = new List<DetailsStruct>();

                if (string.IsNullOrEmpty(pOrderNumber))
                {
                    return details;
                }

                try
                {
                    string SQLstr = "SELECT ProductID,NumUnitsReceived,UnitPrice,TaxPerc ,TotUnitsReceived,MeasurementID ,GoodsID ,Discount,ExpireDate,ESDDatePosted FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                DetailsStruct detail = new DetailsStruct()
                                {
                                    ProductID = await DB.SQLGetId(SQLdta, 0),
                                    UnitsReceived = await SQLdta.IsDBNullAsync(1) ? 0 : Convert.ToDecimal(SQLdta[1]),
                                    UnitPrice = await DB.SQLGetDecimal(SQLdta, 2),
                                    TaxPercentage = DBUtils.SQLGetDouble(SQLdta[3]),
                                    TotalUnits = await DB.SQLGetDecimal(SQLdta, 4),
                                    MeasurementID = await DB.SQLGetId(SQLdta, 5),
                                    GoodsID = await DB.SQLGetId(SQLdta, 6),
                                    Discount = await DB.SQLGetDecimal(SQLdta, 7),
                                    ExpireDate= await DB.SQLGetDateTime(SQLdta, 8),
                                    ESDDatePosted = await DB.SQLGetDateTime(SQLdta, 9)
                                };

                                details.Add(detail);
                                detail = new DetailsStruct();    // Clear for next round
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                    throw new Exception("Could not get details", exp);
                }

                return details;
            }

            /// <summary>
            /// Loads detail lines, including returned units and categories, for several orders in
            /// one query, ordered by order number. A null or empty list returns an empty list
            /// without querying.
            /// </summary>
            public static async Task<List<DetailsStruct>> LoadGoodsReceivedDetails(List<string> pOrderNumbers)
            {
                List<DetailsStruct> details = new List<DetailsStruct>();

                if (pOrderNumbers == null || pOrderNumbers.Count <= 0)
                {
                    return details;
                }

                try
                {
                    string SQLstr = "SELECT ProductID,NumUnitsReceived,UnitPrice,TaxPerc ,TotUnitsReceived,MeasurementID ,GoodsID ,Discount,OrderNumber,NumUnitsReturned,CategoryID,SubCategoryID FROM SdlGoodsReceivedDetail WITH (NOLOCK) " +
                                    "WHERE OrderNumber IN ( '";

                    // Each number is quoted by the surrounding text, and embedded quotes are
                    // doubled: ["A1", "B'2"] gives IN ( 'A1'  , 'B''2' ). A null entry becomes ''.
                    for (int i = 0; i < pOrderNumbers.Count; i++)
                    {
                        if (i > 0)
                        {
                            SQLstr += "'  , '";
                        }
                        SQLstr += (pOrderNumbers[i] ?? "").Replace("'", "''");
                    }

                    SQLstr += "' ) ORDER BY OrderNumber";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                DetailsStruct detail = new DetailsStruct()
                                {
                                    ProductID = await DB.SQLGetId(SQLdta, 0),
                                    UnitsReceived = await SQLdta.IsDBNullAsync(1) ? 0 : Convert.ToDecimal(SQLdta[1]),
                                    UnitPrice = await DB.SQLGetDecimal(SQLdta, 2),
                                    TaxPercentage = DBUtils.SQLGetDouble(SQLdta[3]),
                                    TotalUnits = await DB.SQLGetDecimal(SQLdta, 4),
                                    MeasurementID = await DB.SQLGetId(SQLdta, 5),
                                    GoodsID = await DB.SQLGetId(SQLdta, 6),
                                    Discount = await DB.SQLGetDecimal(SQLdta, 7),
                                    OrderNumber = await DB.SQLGetString(SQLdta, 8),
                                    UnitsReturned = (await SQLdta.IsDBNullAsync(9)) ? 0 : Convert.ToDecimal(SQLdta[9]),
                                    CategoryID = await DB.SQLGetId(SQLdta, 10),
                                    SubCategoryID = await DB.SQLGetId(SQLdta, 11)
                                };

                                details.Add(detail);
                                detail = new DetailsStruct();    // Clear for next round
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                    throw new Exception("Could not get details", exp);
                }

                return details;
            }

            /// <summary>
            /// Gets current products to be displayed on suppler delivery
            /// </summary>
            /// <param name="pOrderNumber">reference to selected order</param>
            /// <returns></returns>
            public static async Task<List<GoodsTableDisplayDetails>> GetGoodsReceiveTableDetails(string pOrderNumber, bool pCopyGRV, int pCreditNoteID)
            {
                // Builds display rows for an order. With a positive credit note ID, the rows come
                // from that credit note's returns grouped by product; otherwise they are the
                // order's detail lines. Both queries return the same column positions, so one
                // mapping loop serves both.
                List<GoodsTableDisplayDetails> goods = new List<GoodsTableDisplayDetails>();

                try
                {
                    string SQLstr;
                    if (pCreditNoteID > 0)
                    {
                        // In credit-note mode the received quantity comes from the original line
                        // through GoodsID, returned units are summed per product, and discount and
                        // including-tax price are fixed at 0, so the including price is derived
                        // from tax below.
                        SQLstr = @"SELECT 
                         ret.ProductID 
                        ,MIN(det.NumUnitsReceived) AS NumUnitsReceived 
                        ,MIN(ret.UnitPrice) AS UnitPrice
                        ,MIN(ret.TaxPerc) AS TaxPerc 
                        ,MIN(ret.TotUnitsReturned) AS TotUnitsReceived
                        ,MIN(ret.MeasurementID) as MeasurementID
                        ,MIN(ret.GoodsID ) AS GoodsID
                        ,SUM(ret.NumUnitsReturned) AS NumUnitsReturned 
                        ,0 AS Discount
                        ,MIN(ret.ReturnReason) AS ReturnReason
                        ,0 AS IncludingTaxUnitPrice 
                        FROM SdlGoodsReturnedDetail ret WITH (NOLOCK) 
                        LEFT JOIN SdlGoodsReceivedDetail det (NOLOCK) 
                        ON det.GoodsID = ret.GoodsID 
                        WHERE ret.OrderNumber=" + DBUtils.SQLString(pOrderNumber) + " AND ret.CreditNoteID=" + pCreditNoteID.ToString() + "GROUP BY ret.ProductID ";
                    }
                    else
                    {
                        SQLstr = "SELECT ProductID,NumUnitsReceived,UnitPrice,TaxPerc,TotUnitsReceived,MeasurementID,GoodsID,NumUnitsReturned,Discount,'' AS ReturnReason,IncludingTaxUnitPrice FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);
                    }
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                GoodsTableDisplayDetails item = new GoodsTableDisplayDetails();

                                item.ProductID = await DB.SQLGetId(SQLdta, 0);
                                // The product is fetched once for its name and again for its
                                // description.
                                item.ProductName = SdhProduct.GetProduct(item.ProductID).Name;
                                item.ProductDescription = SdhProduct.GetProduct(item.ProductID).Description;

                                MeasurementTypes measurementType = SdhProduct.GetProductMeasurementType(item.ProductID);
                                // Volume products show a cached volume name chosen by the line's
                                // MeasurementID, or "Litre" when there is none; weight products
                                // use "Kilogram" the same way; anything else is shown as units.
                                switch (measurementType)
                                {
                                    case MeasurementTypes.Volume:
                                        item.MeasurementType = "ml";
                                        int temp = await DB.SQLGetId(SQLdta, 5);
                                        item.Measurement = Convert.ToInt32(temp) > 0 ? SdlCache.ProductVolumes.Find(PV => PV.VolumeID == temp).Name : "Litre";
                                        break;
                                    case MeasurementTypes.Weight:
                                        item.MeasurementType = "mg";
                                        temp = await DB.SQLGetId(SQLdta, 5);
                                        item.Measurement = Convert.ToInt32(temp) > 0 ? SdlCache.ProductWeights.Find(PW => PW.WeightID == temp).Name : "Kilogram";
                                        break;
                                    default:
                                        item.MeasurementType = "Units";
                                        item.Measurement = "Units";
                                        break;
                                }

                                double taxPerc = Convert.ToDouble(DBUtils.SQLGetDouble(SQLdta[3]));
                                double unitsReceived = (await SQLdta.IsDBNullAsync(1)) ? 0 : DBUtils.SQLGetDouble(SQLdta[1]);
                                // Copy mode reports zero returned units, so a copied receipt
                                // starts without the source's returns.
                                double unitsReturned = pCopyGRV ? 0 : DBUtils.SQLGetDouble(SQLdta[7]);
                                double discountExcl = (await SQLdta.IsDBNullAsync(8)) ? 0 : DBUtils.SQLGetDouble(SQLdta[8]);
                                // The line discount is stored excluding tax, so the including-tax
                                // figure is derived from the line's tax percentage.
                                double discountIncl = addTax(taxPerc, Convert.ToDouble(discountExcl));
                                double unitPriceExcl = DBUtils.SQLGetDouble(SQLdta[2]);
                                double unitPriceIncl = DBUtils.SQLGetDouble(SQLdta[10]);
                                // A missing or zero stored including price, always the case in
                                // credit-note mode, is rebuilt from the excluding price: 10.00 at
                                // 15% gives 11.50.
                                if (unitPriceIncl <= 0)
                                {
                                    unitPriceIncl = addTax(taxPerc, Convert.ToDouble(unitPriceExcl));
                                }

                                // Receipt line: 4 units at 10.00 with a 2.00 discount at 15% gives
                                // 38.00 excluding and 4 × 11.50 - 2.30 = 43.70 including, so the
                                // tax is 5.70. Credit-note line: 2 returned at 10.00 gives -20.00
                                // and -23.00.
                                double totalExcl = pCreditNoteID > 0 ? -(unitsReturned * unitPriceExcl) : (unitsReceived * unitPriceExcl) - discountExcl;
                                double totalIncl = pCreditNoteID > 0 ? -(unitsReturned * unitPriceIncl) : (unitsReceived * unitPriceIncl) - discountIncl;
                                double taxAmount = totalIncl - totalExcl;

                                item.TaxPerc = taxPerc;
                                item.UnitsReceived = unitsReceived;
                                item.UnitsReturned = unitsReturned;
                                item.UnitPriceExcl = unitPriceExcl;
                                item.UnitPriceIncl = unitPriceIncl;
                                item.TotalUnits = (await SQLdta.IsDBNullAsync(4)) ? 0 : DBUtils.SQLGetDouble(SQLdta[4]);
                                item.TotalExcl = totalExcl;
                                item.TotalIncl = totalIncl;
                                // ExclVat is true when both totals are equal, as with zero tax or
                                // a zero total.
                                item.ExclVat = item.TotalExcl == item.TotalIncl;
                                item.TaxAmount = taxAmount;
                                int temp2 = await DB.SQLGetId(SQLdta, 6);
                                item.GoodsID = temp2;
                                string reason = await DB.SQLGetString(SQLdta, 9);
                                item.ReturnReason = reason;
                                item.DiscountExcl = discountExcl;
                                item.DiscountIncl = discountIncl;

                                goods.Add(item);
                                item = new GoodsTableDisplayDetails();
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Failures are wrapped with the order number and not logged here.
                    throw new Exception("Could not get goods receive details for order number:" + pOrderNumber, exp);
                }

                return goods;
            }

            /// <summary>
            /// True when any line of the order has GoodsOnHand different from TotUnitsReceived,
            /// meaning some received stock no longer sits on hand. Errors are logged and rethrown.
            /// </summary>
            public static async Task<bool> GRVHasConsumed(string pOrderNumber)
            {
                try
                {
                    return (await DBUtils.Exists("SdlGoodsReceivedDetail", "WHERE TotUnitsReceived <> GoodsOnHand AND OrderNumber = " + DBUtils.SQLString(pOrderNumber)));
                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                    throw new Exception("Could not check if grv stock was consumed", exp);
                }
            }


            /// <summary>
            /// Same tax formula as the header class: amount × (1 + percentage / 100).
            /// </summary>
            private static double addTax(double pTaxPercentage, double pAmountExcl)
            {
                return pAmountExcl * (1 + (pTaxPercentage / 100));
            }

            /// <summary>
            /// Gets products to show new database with defaults
            /// </summary>
            /// <param name="pTaxPercentage"></param>
            /// <returns></returns>
            public static async Task<List<GoodsTableDisplayDetails>> GetNewGRVProducts(double pTaxPercentage)
            {
                // Builds one blank display row for each product that qualifies for a new receipt,
                // with the caller's tax percentage, the last received price with tax added, a
                // measurement label and ESD codes. Failures are wrapped and rethrown.
                List<GoodsTableDisplayDetails> products = new List<GoodsTableDisplayDetails>();

                try
                {
                    // LastPrice is the unit price from the most recently received line of the
                    // product, taking the higher price on a tie. The CASE column gives the volume
                    // or weight name whose amount equals the product's sales quantity. The WHERE
                    // conditions on both joined tables keep only products with a matching product
                    // type. Columns are read by position 0 to 13 below.
                    string SQLstr = "SELECT  SDP.ProductID,  SDP.[Name] AS 'ProdName',  SDP.[Description] AS 'ProdDesc',  SDP.ProductTypeID,  SDP.SubCategoryID,  SDP.MeasurementTypeID,  SDP.IsBulkProduct,  SDP.IsSmallProduct,  SDP.SalesQuantity,  SPT.ProductTypeType,  " +
                        " (SELECT TOP 1 detail.UnitPrice FROM SdlGoodsReceivedDetail AS detail WITH (NOLOCK) " +
                        "			  INNER JOIN SdlGoodsReceivedHeader AS header WITH (NOLOCK) " +
                        "			  ON detail.OrderNumber=header.OrderNumber " +
                        "			  WHERE detail.ProductID= SDP.ProductID " +
                        "			  ORDER BY DateTimeReceived DESC, detail.UnitPrice DESC) AS 'LastPrice',  " +
                        @"CASE WHEN SDP.MeasurementTypeID = 0 THEN  
                                        (SELECT 'Units' AS 'Measurement') 
                            WHEN SDP.MeasurementTypeID = 1 THEN 
                                        (SELECT TOP 1 SPV1.[Name] AS 'Measurement' FROM SdlProductVolumes SPV1 WITH (NOLOCK) WHERE SPV1.AmountInML = SDP.SalesQuantity) 
                            WHEN SDP.MeasurementTypeID = 2 THEN 
                                        (SELECT TOP 1 SPW1.[Name] AS 'Measurement' FROM SdlProductWeights SPW1 WITH (NOLOCK) WHERE SPW1.AmountInMG = SDP.SalesQuantity) 
                        END " +
                        ",ESDClassCode,ESDGoodsCode" +
                        " FROM  SdlProducts SDP WITH (NOLOCK) FULL JOIN SdlProductTypes SPT WITH (NOLOCK)	ON SPT.ProductTypeID =  SDP.ProductTypeID  WHERE  " +
                        "SDP.IsActive = 1  AND SDP.CanBePurchased = 1  AND SDP.IsSmallProduct = 0  AND SDP.IsRecipe = 0  AND (SDP.ProductTypeID > 1000 OR SDP.ProductID = 5)  AND SPT.ProductTypeType = 1  ORDER BY SDP.[Name];";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);

                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                GoodsTableDisplayDetails prod = new GoodsTableDisplayDetails();

                                // Each row starts with no quantities, prices or totals, the
                                // caller's tax percentage, and -1 for GoodsID and Index.
                                prod.GoodsID = -1;
                                int temp = await DB.SQLGetId(SQLdta, 0);
                                prod.ProductID = temp;
                                string temp2 = await DB.SQLGetString(SQLdta, 1);
                                prod.ProductName = temp2;
                                temp2 = await DB.SQLGetString(SQLdta, 2);
                                prod.ProductDescription = temp2;
                                prod.MeasurementType = "";
                                prod.Measurement = "";
                                prod.TaxPerc = pTaxPercentage;
                                prod.UnitsReceived = 0.0;
                                prod.UnitsReturned = 0.0;
                                prod.UnitsToReturn = 0.0;
                                prod.UnitPriceExcl = 0.0;
                                prod.UnitPriceIncl = 0.0;
                                prod.TotalUnits = 0.0;
                                prod.TotalUnitsReceived = "0";
                                prod.TotalExcl = 0.0;
                                prod.TotalIncl = 0.0;
                                prod.TaxAmount = 0.0;
                                prod.DiscountIncl = 0;
                                prod.DiscountExcl = 0;
                                prod.ExclVat = false;
                                prod.Visible = true;
                                temp = await DB.SQLGetId(SQLdta, 3);
                                prod.ProductTypeID = temp;
                                temp = await DB.SQLGetId(SQLdta, 4);
                                prod.SubCategoryID = temp;
                                prod.Index = -1;

                                //Get Last Cost Price Incl 
                                double taxPercentage = pTaxPercentage;
                                // The last price was stored excluding tax and is shown with the
                                // caller's tax percentage added: 20.00 at 15% gives 23.00.
                                prod.LastCostPrice =  Convert.ToDecimal(addTax(taxPercentage, Convert.ToDouble(await DB.SQLGetDecimal(SQLdta, 10))));

                                //Get Measurement
                                int measurementTypeID = await DB.SQLGetId(SQLdta, 5);
                                bool isBulkProduct = await DB.SQLGetBoolean(SQLdta, 6);
                                bool isSmallProduct = await DB.SQLGetBoolean(SQLdta, 7);
                                decimal salesQuantity = await DB.SQLGetDecimal(SQLdta, 8);
                                string volumeWeightName = await DB.SQLGetString(SQLdta, 11);
                                // The label comes from the helper below, which uses the bulk and
                                // small flags and the sales quantity.
                                prod.Measurement = getNewGRVProductMeasurement(measurementTypeID, isBulkProduct, isSmallProduct, salesQuantity, volumeWeightName);

                                //Get Measurement Type
                                temp = await DB.SQLGetId(SQLdta, 5);
                                // Type 0 is units, 1 millilitres and 2 milligrams; any other value
                                // leaves MeasurementType empty. A label of "Unspecified" is
                                // swapped for a prompt naming the unit to enter.
                                switch (temp)
                                {
                                    case 0:
                                        prod.MeasurementType = "Units";
                                        break;
                                    case 1:
                                        prod.MeasurementType = "ml";
                                        if (prod.Measurement == "Unspecified")
                                        {
                                            prod.Measurement = "Enter in Litre";
                                        }
                                        break;
                                    case 2:
                                        prod.MeasurementType = "mg";
                                        if (prod.Measurement == "Unspecified")
                                        {
                                            prod.Measurement = "Enter in KG";
                                        }
                                        break;
                                }

                                temp2 = await DB.SQLGetString(SQLdta, 12);
                                prod.ESDClassCode = temp2;

                                temp2 = await DB.SQLGetString(SQLdta, 13);
                                prod.ESDGoodsCode = temp2;

                                products.Add(prod);
                                prod = new GoodsTableDisplayDetails(); // Clear for next round
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    throw new Exception("Could not get new grv products!", exp);
                }

                return products;
            }

            /// <summary>
            /// Turns a sales quantity into a readable label. Weight is held in milligrams: small
            /// products show 2,500,000 as "2.5 kg", 500 as "500 mg" and 250,000 as "250 g". Volume
            /// is held in millilitres: 1,500 shows as "1.5 L" and 330 as "330 ml". Bulk products
            /// show only the unit, and other products take the first cached name with an equal
            /// amount. Anything left unmatched falls through to the bare quantity with up to four
            /// decimals.
            /// </summary>
            private static string getNewGRVProductMeasurement(int pMeasurementTypeID, bool pIsBulkProduct, bool pIsSmallProduct, decimal pSalesQuantity, string pVolumeWeightName)
            {
                MeasurementTypes measurementType = (MeasurementTypes)pMeasurementTypeID;
                switch (measurementType)
                {
                    case MeasurementTypes.Weight:
                        if (pIsBulkProduct)
                        {
                            return "kg";
                        }
                        if (pIsSmallProduct)
                        {
                            if (pSalesQuantity >= 1000000)
                            {
                                return (pSalesQuantity / 1000000).ToString("0.####") + " kg";
                            }
                            if (pSalesQuantity <= 999)
                            {
                                return pSalesQuantity.ToString("0.####") + " mg";
                            }
                            return (pSalesQuantity / 1000).ToString("0.####") + " g";
                        }
                        else
                        {
                            foreach (var weight in SdlCache.ProductWeights.Where(a => ((decimal)a.AmountInMG) == pSalesQuantity))
                            {
                                return weight.Name;
                            }
                        }
                        break;
                    case MeasurementTypes.Volume:
                        if (pIsBulkProduct)
                        {
                            return "L";
                        }
                        if (pIsSmallProduct)
                        {
                            if (pSalesQuantity >= 1000)
                            {
                                return (pSalesQuantity / 1000).ToString("0.####") + " L";
                            }
                            return pSalesQuantity.ToString("0.####") + " ml";
                        }
                        else
                        {
                            foreach (var volume in SdlCache.ProductVolumes.Where(a => ((decimal)a.AmountInML) == pSalesQuantity))
                            {
                                return volume.Name;
                            }
                        }
                        break;
                    case MeasurementTypes.Unit:
                        return "Units";
                }
                return pSalesQuantity.ToString("0.####");
            }
        }

        /// <summary>
        /// Saves goods returned against received lines and loads returned lines for several orders.
        /// </summary>
        public class GoodsReturnedDetails
        {
            /// <summary>
            /// Saves a batch of returns under one credit note number and returns that number. An
            /// empty list returns -1 and a null list throws. Each return row adds to the received
            /// line's returned units, takes stock out of the storage area, and can remove the
            /// goods-on-hand entry, all in one transaction. The activity log entry is written after
            /// commit.
            /// </summary>
            public static async Task<int> Save(List<GoodsReturnDetailsStruct> pDetails, int pActiveUserID)
            {
                if (pDetails.Count <= 0)
                {
                    return -1;
                }

                bool saved = false;
                List<string> productsReturning = new List<string>();
                // The credit note number is worked out once, from the first row's order number,
                // before the transaction, and every row in the batch shares it: an order holding
                // credit notes 1 and 2 gets 3.
                int BatchCreditNoteID = await getNextCreditNoteID(pDetails[0].OrderNumber);
                // Including-tax prices of the received lines are read before the transaction
                // opens, on a separate connection.
                Dictionary<int, decimal> inclUnitPriceByGoodsID = await getGRVInclUnitPrices(pDetails);

                IDatabase DB = DatabaseHandler.GetDatabaseHandler();
                DbTransaction dbTran = await DB.BeginTransaction();
                try
                {
                    for (int i = 0; i < pDetails.Count; i++)
                    {
                        // The return is priced from the received line's including-tax price when
                        // there is one, so the refund matches what was paid.
                        decimal unitPrice = getReturnUnitPrice(pDetails[i], inclUnitPriceByGoodsID);

                        int next = await SdlSequence.GetNextValue("SdlGoodsReturnedDetail");
                        string SQLstr = "INSERT INTO SdlGoodsReturnedDetail (ReturnID,GoodsID,OrderNumber,ProductID,NumUnitsReturned,UnitPrice,TaxPerc,TotUnitsReturned,MeasurementID,GoodsOnHand,ReturnReason,DateReturned,StorageAreaID,CreditNoteID) " +
                                                                                          "VALUES(" + DBUtils.SQLSetIdStr(next) + "," +
                                                                                              pDetails[i].GoodsID.ToString() + ",'" +
                                                                                              (pDetails[i].OrderNumber ?? "").Replace("'", "''") + "'," +
                                                                                              pDetails[i].ProductID.ToString() + "," +
                                                                                              pDetails[i].UnitsReturned.ToString() + "," +
                                                                                              unitPrice.ToString() + "," +
                                                                                              pDetails[i].TaxPercentage.ToString() + "," +
                                                                                              pDetails[i].TotalGoodsOnHand.ToString() + "," +
                                                                                              pDetails[i].MeasurementID.ToString() + "," +
                                                                                              pDetails[i].TotalGoodsOnHand.ToString() + ",'" +
                                                                                              (pDetails[i].ReturnReason ?? "").Replace("'", "''") + "',@Date," +
                                                                                             DBUtils.SQLSetIdStr(pDetails[i].StorageAreaID) + "," +
                                                                                              BatchCreditNoteID.ToString() +
                                                                                          ")";

                        DB.CreateCommand(SQLstr, dbTran);
                        DB.AddParameter("@Date", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                        int item = await DB.ExecuteNonQuery();
                        // When no return row was written, the line's side effects are skipped and
                        // the loop moves on.
                        if (item <= 0)
                        {
                            continue;
                        }

                        // ISNULL lets a line with no earlier returns start from zero: 3 units
                        // already returned plus 2 gives 5.
                        DB.CreateCommand("UPDATE SdlGoodsReceivedDetail SET NumUnitsReturned = (ISNULL(NumUnitsReturned,0) + " + pDetails[i].UnitsReturned.ToString() + ") WHERE GoodsID = " +
                                        pDetails[i].GoodsID.ToString(), dbTran);
                        await DB.ExecuteNonQuery();

                        // The product name, quantity and storage area are collected for the
                        // activity log message.
                        productsReturning.Add(SdhProduct.GetProductName(pDetails[i].ProductID) + " (" + pDetails[i].UnitsReturned.ToString() + " units - " + StorageArea.GetStorageAreaName(pDetails[i].StorageAreaID) + ")");
                        updateStockOnHand(pDetails[i].OrderNumber, pDetails[i].ProductID, pDetails[i].StorageAreaID, pDetails[i].UnitsReturned, unitPrice, pActiveUserID, DB, dbTran);
                        saved = true;

                        // Remove Goods On Hand where all stock is used
                        bool removeProduct = (pDetails[i].TotalGoodsOnHand == pDetails[i].UnitsReturned);
                        // When this row does not return exactly what is on hand, GoodsOnHand
                        // decides, on the same transaction, whether everything is now returned.
                        if (!removeProduct)
                        {
                            removeProduct = await GoodsOnHand.IsAllStockReturned(pDetails[i], DB, dbTran);
                        }

                        if (removeProduct)
                        {
                            await GoodsOnHand.RemoveProductFromGoodsOnHand(pDetails[i], DB, dbTran);
                        }
                    }

                    // Everything commits together, so a failed row undoes every earlier row in the
                    // batch.
                    dbTran?.Commit();
                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }
                    throw new Exception("Could Insert Goods Returned", exp);
                }
                finally
                {
                    dbTran?.Dispose();
                    DB?.Dispose();
                }

                // The log is written only when at least one row was saved, after the connection is
                // disposed, so a logging failure cannot undo the committed returns.
                if (saved)
                {
                    await writeLog(pDetails[0].OrderNumber, productsReturning, pActiveUserID);
                }

                // The credit note number is returned even when no row was inserted.
                return BatchCreditNoteID;
            }

            /// <summary>
            /// With a positive stored including-tax price, the excluding price is derived from it
            /// using the return's tax percentage: 11.50 at 15% gives 10.00, rounded to 12 decimals.
            /// Without one, the return's own UnitPrice is used.
            /// </summary>
            private static decimal getReturnUnitPrice(GoodsReturnDetailsStruct pDetail, Dictionary<int, decimal> pInclUnitPriceByGoodsID)
            {
                decimal includingTaxUnitPrice;
                if (!pInclUnitPriceByGoodsID.TryGetValue(pDetail.GoodsID, out includingTaxUnitPrice) || includingTaxUnitPrice <= 0)
                {
                    return pDetail.UnitPrice;
                }

                decimal taxMultiplier = Decimal.One + ((decimal)pDetail.TaxPercentage / 100m);
                return Math.Round(includingTaxUnitPrice / taxMultiplier, 12);
            }

            /// <summary>
            /// Reads the including-tax unit price of each received line referenced by the returns,
            /// keyed by GoodsID. Only positive, distinct IDs are queried, and none gives an empty
            /// map without a query.
            /// </summary>
            private static async Task<Dictionary<int, decimal>> getGRVInclUnitPrices(List<GoodsReturnDetailsStruct> pDetails)
            {
                Dictionary<int, decimal> inclUnitPriceByGoodsID = new Dictionary<int, decimal>();
                List<int> goodsIDs = pDetails.Where(d => d.GoodsID > 0).Select(d => d.GoodsID).Distinct().ToList();
                if (goodsIDs.Count <= 0)
                {
                    return inclUnitPriceByGoodsID;
                }

                // The IDs are integers, so they are joined into the IN list without quoting.
                string SQLstr = "SELECT GoodsID,IncludingTaxUnitPrice FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE GoodsID IN (" + string.Join(",", goodsIDs) + ")";

                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                inclUnitPriceByGoodsID[await DB.SQLGetId(SQLdta, 0)] = await DB.SQLGetDecimal(SQLdta, 1);
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "Could not get GRV incl unit prices for return", exp);
                    throw new Exception("Could not get GRV incl unit prices for return", exp);
                }

                return inclUnitPriceByGoodsID;
            }

            /// <summary>
            /// Next credit note number for an order: the current maximum plus one, or 1 when the
            /// order has none. It stays -1 only if no row is read. The query runs outside any
            /// transaction.
            /// </summary>
            private static async Task<int> getNextCreditNoteID(string pOrderNumber)
            {
                int newID = -1;
                string SQLstr = "SELECT ISNULL(MAX(CreditNoteID), 0) + 1 AS NextCreditNoteID FROM SdlGoodsReturnedDetail WITH (NOLOCK) WHERE OrderNumber = '" + (pOrderNumber ?? "").Replace("'", "''") + "';";

                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                newID = await DB.SQLGetId(SQLdta, 0);
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    throw new Exception("Could not get new grv credit note id!", exp);
                }

                return newID;
            }

            /// <summary>
            /// Writes one activity entry for the returns. Each product text gets a newline that is
            /// then turned into a comma, so the list ends with a trailing comma, and the order
            /// number is trimmed and upper-cased.
            /// </summary>
            private static async Task writeLog(string pOrderNumber, List<string> pProductsReturning, int pActiveUserID)
            {
                string temp = string.Empty;
                foreach (string item in pProductsReturning)
                {
                    temp += item.ToString() + "\n";
                }
                await SdlActivityLog.AddActivity("Goods Returned for Supplier Ref Number : " + pOrderNumber.Trim().ToUpper() + ", Products : " + temp.Replace('\n', ','), ActivityCategory.GoodsReceived, -1, pActiveUserID);
            }

            /// <summary>
            /// Takes returned units out of stock for the storage area. Products with a non-positive
            /// ID, products that cannot be found, and products that are not stock items are
            /// skipped. The units are passed negated and positive in the two quantity arguments,
            /// with the return price and order number.
            /// </summary>
            private static void updateStockOnHand(string pOrderNumber, int pProductID, int pStorageAreaID, decimal pUnitsReturned, decimal pUnitPrice, int pActiveUserID, IDatabase DB, DbTransaction pDBTran)
            {
                if (pProductID <= 0)
                {
                    return;
                }

                SdhProductModel product = SdhProduct.GetProduct(pProductID);
                if (product == null || product.ProductID <= 0)
                {
                    return;
                }

                if (!product.IsStockItem)
                {
                    return;
                }

                SdhProduct.UpdateStockOnHand(pProductID, pStorageAreaID, pUnitsReturned * -1, pUnitsReturned, false, pActiveUserID, pUnitPrice, pOrderNumber, "", -1, DB, pDBTran);
            }

            /// <summary>
            /// Loads return rows for several orders in one query, ordered by order number, into
            /// DetailsStruct. The IN list is built and quoted the same way as in
            /// LoadGoodsReceivedDetails, and a NULL returned quantity reads as zero.
            /// </summary>
            public static async Task<List<DetailsStruct>> LoadGoodsReturnedDetails(List<string> pOrderNumbers)
            {
                List<DetailsStruct> details = new List<DetailsStruct>();

                if (pOrderNumbers == null || pOrderNumbers.Count <= 0)
                {
                    return details;
                }

                try
                {
                    string SQLstr = "SELECT ProductID,UnitPrice,TaxPerc ,MeasurementID ,GoodsID ,OrderNumber,NumUnitsReturned FROM SdlGoodsReturnedDetail WITH (NOLOCK) " +
                                    "WHERE OrderNumber IN ( '";

                    for (int i = 0; i < pOrderNumbers.Count; i++)
                    {
                        if (i > 0)
                        {
                            SQLstr += "'  , '";
                        }
                        SQLstr += (pOrderNumbers[i] ?? "").Replace("'", "''");
                    }

                    SQLstr += "' ) ORDER BY OrderNumber";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                DetailsStruct detail = new DetailsStruct()
                                {
                                    ProductID = await DB.SQLGetId(SQLdta, 0),
                                    UnitPrice = await DB.SQLGetDecimal(SQLdta, 1),
                                    TaxPercentage = DBUtils.SQLGetDouble(SQLdta[2]),
                                    MeasurementID = await DB.SQLGetId(SQLdta, 3),
                                    GoodsID = await DB.SQLGetId(SQLdta, 4),
                                    OrderNumber = await DB.SQLGetString(SQLdta, 5),
                                    UnitsReturned = await SQLdta.IsDBNullAsync(6) ? 0 : Convert.ToDecimal(SQLdta[6])
                                };

                                details.Add(detail);
                                detail = new DetailsStruct();    // Clear for next round
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GeneralException, "", exp);
                    throw new Exception("Could not get details", exp);
                }

                return details;
            }
        }
    }
}
