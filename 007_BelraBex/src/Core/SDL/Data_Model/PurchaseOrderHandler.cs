/*
 * Saves one purchase order, a header row plus its detail rows, inside a single database
 * transaction. SavePurchaseOrderData first calls validateSaveData, which reports problems through
 * the ResponseStruct passed by ref. Only when Result is still true does it open a transaction. It
 * then updates or inserts the header, depending on whether the order number already exists.
 * Details are bulk inserted for a new order, or upserted row by row for an existing one, after
 * which stored rows absent from the input are removed. Failures roll back, and the transaction and
 * database handle are disposed however the method exits.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using Logging;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Holds no state; every call works only from its argument and the database, so calls do not
    /// affect each other through this class.
    /// </summary>
    public class PurchaseOrderHandler
    {
        /// <summary>
        /// Returns a success response when header and details are written and committed. It returns
        /// a failed response (Result false) for invalid input or when a header or detail statement
        /// affects no rows. Exceptions from database work are logged and rethrown wrapped, after a
        /// rollback.
        /// </summary>
        public static async Task<ResponseStruct> SavePurchaseOrderData(PurchaseOrderData pPurchaseOrderData)
        {
            // Starts optimistic; validateSaveData and each statement's row count may flip Result
            // and overwrite the texts before the response is returned.
            ResponseStruct Response = new ResponseStruct { ID = -1, Result = true, CaptionText = "Success", MessageText = "Purchase Order Saved Successfully" };
            
            // Runs before any database call, so a missing order number, header or details returns
            // early without opening a transaction.
            validateSaveData(pPurchaseOrderData, ref Response);

            if (!Response.Result)
            {
                return Response;
            }

            // Looked up outside the transaction and through a separate call, before mDb exists;
            // the detail check further down, by contrast, runs on mDb inside the transaction.
            bool pResult = await DBUtils.Exists("SdlPurchaseOrderHeader", "WHERE OrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.OrderNumber, false));

            // Disposed in the finally block, which also covers the early returns after a rollback.
            IDatabase mDb = DatabaseHandler.GetDatabaseHandler("");
            DbTransaction mDbTransaction = await mDb.BeginTransaction();

            try
            {
                #region Save Header

                string sql;

                try
                {
                    // The UPDATE form is chosen only when a header row already exists for the
                    // top-level order number and the header carries that same number; otherwise a
                    // new header row is inserted.
                    if (pResult && pPurchaseOrderData.OrderNumber == pPurchaseOrderData.Header.OrderNumber)
                    {

                        // Rows are matched by InternalOrderNumber, not OrderNumber; if no row has
                        // that value, ExecuteNonQuery returns 0 and the failure branch below rolls
                        // back.
                        sql = "UPDATE SdlPurchaseOrderHeader SET" + " "
                            + "OrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.Header.OrderNumber, false) + " "
                            + ",InternalOrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.Header.InternalOrderNumber, false) + " "
                            + ",CaptureDateTime=@CaptureDateTime" + " "
                            + ",DeliveryDateTime=@DeliveryDateTime" + " "
                            + ",TaxPercent=" + pPurchaseOrderData.Header.TaxPercentage + " "
                            + ",DiscountAmount=" + pPurchaseOrderData.Header.DiscountAmount + " "
                            + ",DiscountInclTax=" + DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DiscountInclTax) + " "
                            + ",DeliveryCost=" + pPurchaseOrderData.Header.DeliveryCost + " "
                            + ",DeliveryCostInclTax=" + DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DeliveryCostInclTax) + " "
                            + ",VenueAccountName=" + DBUtils.SQLString(pPurchaseOrderData.Header.VenueAccountName, true) + " "
                            + ",SupplierID=" + pPurchaseOrderData.Header.SupplierID + " "
                            + ",SupplierContactID=" + pPurchaseOrderData.Header.SupplierContactID + " "
                            + ",SupplierContacTelNo=" + DBUtils.SQLString(pPurchaseOrderData.Header.SupplierContacTelNo, true) + " "
                            + ",SupplierContacCellNo=" + DBUtils.SQLString(pPurchaseOrderData.Header.SupplierContacCellNo, true) + " "
                            + ",UserID=" + pPurchaseOrderData.Header.UserID + " "
                            + ",CompletedIndicator=" + pPurchaseOrderData.Header.CompletedIndicator + " "
                            + ",TotalAmount=" + pPurchaseOrderData.Header.TotalAmount + " "
                            + ",TotalTax=" + pPurchaseOrderData.Header.TotalTax + " "
                            + ",StorageAreaID=" + pPurchaseOrderData.Header.StorageAreaID + " "
                            + ",TotalOrderAmount=" + pPurchaseOrderData.Header.TotalOrderAmount + " "
                            + "WHERE InternalOrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.Header.InternalOrderNumber, false);

                        
                    }
                    else
                    {

                        // Positional VALUES with no column list, so the order of the values here
                        // must follow the table's column order. A fresh sequence value for
                        // SdlPurchaseOrderHeader is placed between StorageAreaID and
                        // TotalOrderAmount. The update path consumes no sequence value.
                        sql = "INSERT INTO SdlPurchaseOrderHeader VALUES ("
                            + DBUtils.SQLString(pPurchaseOrderData.Header.OrderNumber, false) + "," + DBUtils.SQLString(pPurchaseOrderData.Header.InternalOrderNumber, false) + ","
                            + "@CaptureDateTime,"
                            + "@DeliveryDateTime,"
                            + pPurchaseOrderData.Header.TaxPercentage.ToString() + ","
                            + "@DiscountAmount," + DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DiscountInclTax) + ","
                            + "@DeliveryCost," + DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DeliveryCostInclTax) + ","
                            + DBUtils.SQLString(pPurchaseOrderData.Header.VenueAccountName, true) + ","
                            + pPurchaseOrderData.Header.SupplierID.ToString() + ","
                            + pPurchaseOrderData.Header.SupplierContactID.ToString() + ","
                            + DBUtils.SQLString(pPurchaseOrderData.Header.SupplierContacTelNo, true) + ","
                            + DBUtils.SQLString(pPurchaseOrderData.Header.SupplierContacCellNo, true) + ","
                            + pPurchaseOrderData.Header.UserID.ToString() + ","
                            + pPurchaseOrderData.Header.CompletedIndicator.ToString() + ","
                            + "@TotalAmount," + "@TotalTax,"
                            + "@StorageAreaID," + Convert.ToInt32(await SdlSequence.GetNextValue("SdlPurchaseOrderHeader")) + ","
                            + "@TotalOrderAmount)";
                        
                    }

                    // Both header statement forms share this command setup and the parameter list
                    // that follows.
                    mDb.CreateCommand(sql, mDbTransaction);

                    mDb.AddParameter("@CaptureDateTime", System.Data.DbType.DateTime, pPurchaseOrderData.Header.CaptureDateTime, System.Data.ParameterDirection.Input);
                    mDb.AddParameter("@DeliveryDateTime", System.Data.DbType.DateTime, pPurchaseOrderData.Header.DeliveryDateTime, System.Data.ParameterDirection.Input);
                    mDb.AddParameter("@DiscountAmount", System.Data.DbType.Currency, pPurchaseOrderData.Header.DiscountAmount, System.Data.ParameterDirection.Input);
                    mDb.AddParameter("@DeliveryCost", System.Data.DbType.Currency, pPurchaseOrderData.Header.DeliveryCost, System.Data.ParameterDirection.Input);
                    mDb.AddParameter("@TotalAmount", System.Data.DbType.Currency, pPurchaseOrderData.Header.TotalAmount, System.Data.ParameterDirection.Input);
                    mDb.AddParameter("@TotalTax", System.Data.DbType.Currency, pPurchaseOrderData.Header.TotalTax, System.Data.ParameterDirection.Input);
                    mDb.AddParameter("@StorageAreaID", System.Data.DbType.Int32, pPurchaseOrderData.Header.StorageAreaID, System.Data.ParameterDirection.Input);
                    mDb.AddParameter("@TotalOrderAmount", System.Data.DbType.Currency, pPurchaseOrderData.Header.TotalOrderAmount, System.Data.ParameterDirection.Input);
                    
                    // Success means at least one row affected; zero rows is treated as a save
                    // failure rather than an exception.
                    Response.Result = (await mDb.ExecuteNonQuery()) > 0;
                    if (!Response.Result)
                    {
                        Response.CaptionText = "Error saving purchase order";
                        Response.MessageText = "Could not save purchase order header";
                        // Rolled back here before returning; the finally block still disposes the
                        // transaction and the handle.
                        mDbTransaction.Rollback();
                        return Response;
                    }
                }
                catch (Exception Exc)
                {
                    // Logged here and again by the outer catch, which also performs the rollback.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaDataModel, "", Exc);
                    throw new Exception("Could not save purchase order Header", Exc);
                }

                #endregion

                #region Save Details

                try
                {
                    // Reset so the upsert branch can build its batch by appending to an empty
                    // string.
                    sql = string.Empty;

                    // Existence is tested with the first detail's order number only, and on mDb
                    // within the transaction, so it sees the header just written. When no detail
                    // rows exist yet, every item is inserted.
                    if (!await DBUtils.Exists("SdlPurchaseOrderDetail", "WHERE OrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.Details[0].OrderNumber, false), DB: mDb, pDBTran: mDbTransaction))
                    {
                        //New order - just simple inserts.

                        sql = "INSERT INTO SdlPurchaseOrderDetail ( GoodsID ,OrderNumber ,ProductID ,MeasurementID ,UnitsOrdered ,UnitsReceived ,PriceIncl ,DateTimeRecieved ,EmployeeID ,IsCancelled ,DateTimeCancelled ,CancelledEmployeeID  ,Remarks ,ExcludeVat) ";

                        // Each item gets a new GoodsID from the sequence here; any GoodsID already
                        // on the item is not used in this branch.
                        foreach (PurchaseOrderTableSaveStruct dItem in pPurchaseOrderData.Details)
                        {
                            sql += " SELECT " + DBUtils.SQLSetIdStr(Convert.ToInt32(await SdlSequence.GetNextValue("SdlPurchaseOrderDetail"))) + "," + DBUtils.SQLString(dItem.OrderNumber, true) + ","
                                   + DBUtils.SQLSetIdStr(dItem.ProductID) + ","
                                   + DBUtils.SQLSetIdStr(dItem.MeasurementID) + ","
                                   + dItem.UnitsOrdered.ToString() + ","
                                   + dItem.UnitsReceived.ToString() + ","
                                   + dItem.PriceIncl.ToString() + ",@DateTimeRecieved,"
                                   + DBUtils.SQLSetIdStr(dItem.EmployeeID) + ","
                                   + DatabaseHandler.SQLBoolean(dItem.IsCancelled) + ","
                                   + DBUtils.SQLNull() + ","
                                   + DBUtils.SQLNull() + ","
                                   + DBUtils.SQLString(dItem.Remarks, true) + ","
                                   + DatabaseHandler.SQLBoolean(dItem.ExcludeTax)
                                   + " UNION ALL ";
                        }

                        // Each row ends with the 11-character separator " UNION ALL "; cutting the
                        // last 10 characters removes it and leaves only its leading space. For two
                        // items the text ends "SELECT … UNION ALL SELECT … ".
                        sql = sql.Substring(0, (sql.Length - 10));

                        mDb.CreateCommand(sql, mDbTransaction);

                        // One parameter serves every row, so all inserted details receive the
                        // first item's DateTimeRecieved.
                        mDb.AddParameter("@DateTimeRecieved", System.Data.DbType.DateTime, pPurchaseOrderData.Details[0].DateTimeRecieved, System.Data.ParameterDirection.Input);
                        
                        // A multi-row INSERT … SELECT reports the total inserted, so any positive
                        // count counts as success here.
                        Response.Result = (await mDb.ExecuteNonQuery()) > 0;
                        if (!Response.Result)
                        {
                            Response.CaptionText = "Error saving purchase order";
                            Response.MessageText = "Could not save purchase order details";
                            mDbTransaction.Rollback();
                            return Response;
                        }
                    }
                    else
                    {
                        // Collects the GoodsID of every submitted item, so the DELETE after the
                        // batch can keep exactly these rows.
                        List<int> lGoodsIDs = new List<int>();

                        //Existing order - update each detail, or insert it if it is new

                        foreach (PurchaseOrderTableSaveStruct dItem in pPurchaseOrderData.Details)
                        {
                            int dGoodsID;

                            // Zero or negative marks an item not yet stored, which is given a new
                            // sequence value; positive IDs are kept so they can match an existing
                            // row.
                            if (dItem.GoodsID <= 0)
                            {
                                dGoodsID = Convert.ToInt32(await SdlSequence.GetNextValue("SdlPurchaseOrderDetail"));
                            }
                            else
                            {
                                dGoodsID = dItem.GoodsID;
                            }

                            // Appends one IF EXISTS … ELSE block per item to a single batch that
                            // runs as one command. The UPDATE side changes only quantities, price,
                            // received time, employee, remarks and ExcludeVat, so ProductID,
                            // MeasurementID and IsCancelled of an existing row stay as stored.
                            sql += "IF EXISTS (SELECT GoodsID FROM SdlPurchaseOrderDetail WITH (NOLOCK) WHERE GoodsID=" + DBUtils.SQLSetIdStr(dGoodsID) + ") BEGIN"
                                   + " UPDATE SdlPurchaseOrderDetail SET"
                                   + " UnitsOrdered=" + dItem.UnitsOrdered.ToString()
                                   + " ,UnitsReceived=" + dItem.UnitsReceived.ToString()
                                   + " ,PriceIncl=" + dItem.PriceIncl.ToString()
                                   + " ,DateTimeRecieved=@DateTimeRecieved"
                                   + " ,EmployeeID=" + DBUtils.SQLSetIdStr(dItem.EmployeeID)
                                   + " ,Remarks=" + DBUtils.SQLString(dItem.Remarks, true)
                                   + " ,ExcludeVat=" + DatabaseHandler.SQLBoolean(dItem.ExcludeTax)
                                   + " WHERE GoodsID=" + dGoodsID.ToString();
                            // The update also requires the order number to match, so a GoodsID
                            // that exists under another order is found by IF EXISTS but leaves its
                            // row untouched.
                            sql += " AND OrderNumber=" + DBUtils.SQLString(dItem.OrderNumber, false);
                            sql += " END ELSE BEGIN"
                                   + " INSERT INTO SdlPurchaseOrderDetail ( GoodsID ,OrderNumber ,ProductID ,MeasurementID ,UnitsOrdered ,UnitsReceived ,PriceIncl ,DateTimeRecieved ,EmployeeID ,IsCancelled ,DateTimeCancelled ,CancelledEmployeeID  ,Remarks ,ExcludeVat) VALUES ("
                                   + DBUtils.SQLSetIdStr(dGoodsID) + ","
                                   + DBUtils.SQLString(dItem.OrderNumber, true) + ","
                                   + DBUtils.SQLSetIdStr(dItem.ProductID) + ","
                                   + DBUtils.SQLSetIdStr(dItem.MeasurementID) + ","
                                   + dItem.UnitsOrdered.ToString() + ","
                                   + dItem.UnitsReceived.ToString() + ","
                                   + dItem.PriceIncl.ToString() + ",@DateTimeRecieved,"
                                   + DBUtils.SQLSetIdStr(dItem.EmployeeID) + ","
                                   + DatabaseHandler.SQLBoolean(dItem.IsCancelled) + ","
                                   + DBUtils.SQLNull() + ","
                                   + DBUtils.SQLNull() + ","
                                   + DBUtils.SQLString(dItem.Remarks, true) + ","
                                   + DatabaseHandler.SQLBoolean(dItem.ExcludeTax) + ")"
                                   + " END ";

                            // Recorded whichever path the row takes, so updated and newly inserted
                            // rows both survive the DELETE below.
                            lGoodsIDs.Add(dGoodsID);
                        }

                        mDb.CreateCommand(sql, mDbTransaction);
                        // As in the insert branch, the first detail's DateTimeRecieved is used for
                        // every row in the batch.
                        mDb.AddParameter("@DateTimeRecieved", System.Data.DbType.DateTime, pPurchaseOrderData.Details[0].DateTimeRecieved, System.Data.ParameterDirection.Input);
                        
                        // The count covers all statements in the batch, so the save fails only if
                        // no update or insert affected any row.
                        Response.Result = (await mDb.ExecuteNonQuery()) > 0;
                        if (!Response.Result)
                        {
                            Response.CaptionText = "Error saving purchase order";
                            Response.MessageText = "Could not save purchase order details";
                            mDbTransaction.Rollback();
                            return Response;
                        }

                        //we need to delete items on the list that were not included in the data we got passed

                        sql = "DELETE FROM SdlPurchaseOrderDetail WHERE OrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.Details[0].OrderNumber, true) + " AND GoodsID NOT IN (";

                        // Validation guarantees at least one detail, so the list is never empty.
                        // With GoodsIDs 5, 7 and 12 the text becomes "NOT IN (5,7,12,", and the
                        // TrimEnd below closes it as "NOT IN (5,7,12)".
                        foreach (int lGoodsID in lGoodsIDs)
                        {
                            sql += lGoodsID.ToString() + ",";
                        }

                        sql = sql.TrimEnd(',') + ")";

                        // A new command without parameters; the DELETE needs none.
                        mDb.CreateCommand(sql, mDbTransaction);
                        
                        // The affected count is ignored because deleting nothing is normal when
                        // every stored row was resubmitted.
                        await mDb.ExecuteNonQuery();

                    }
                }
                catch (Exception Exc)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaDataModel, "", Exc);
                    throw new Exception("Could not save purchase order Details", Exc);
                }

                #endregion

                // Reached only when every statement succeeded; the header and details become
                // visible together.
                mDbTransaction.Commit();

                // Result at this point is true, left by the last row-count check.
                return Response;
            }
            catch (Exception Exc)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.LordaliaDataModel, "", Exc);
                // Rolls back only while the transaction is still attached to a connection; after a
                // commit or an earlier rollback it is not.
                if (mDbTransaction?.Connection != null) { mDbTransaction.Rollback(); }
                throw new Exception("Could not save purchase order", Exc);
            }
            finally
            {
                // Runs on every exit path: success, the early returns after rollback, and rethrown
                // exceptions.
                if (mDbTransaction != null)
                {
                    mDbTransaction.Dispose();
                }
                if (mDb != null)
                {
                    mDb.Dispose();
                }
            }

        }

        /// <summary>
        /// Sets Result false first and back to true only at the end, so each early return leaves a
        /// failed response carrying its own caption and message.
        /// </summary>
        private static void validateSaveData(PurchaseOrderData pPurchaseOrderData, ref ResponseStruct pResponse)
        {
            pResponse.Result = false;

            try
            {
                //If there are errors return the error message

                if (string.IsNullOrEmpty(pPurchaseOrderData.OrderNumber) && string.IsNullOrEmpty(pPurchaseOrderData.Header?.OrderNumber))
                {
                    pResponse.CaptionText = "Error on purchase order";
                    pResponse.MessageText = "No order number specified";
                    return;
                }
                if (pPurchaseOrderData.Header == null)
                {
                    pResponse.CaptionText = "Error on Header";
                    pResponse.MessageText = "No purchase order header to save";
                    return;
                }
                // An empty list counts as missing because the save reads Details[0] for the order
                // number and the received time.
                if (pPurchaseOrderData.Details == null || pPurchaseOrderData.Details.Count == 0)
                {
                    pResponse.CaptionText = "Error on Table Details";
                    pResponse.MessageText = "No purchase order details to save";
                    return;
                }
            }
            catch (Exception Exc)
            {
                // Logged with the log type's default value, unlike the save path, which logs as
                // LordaliaDataModel.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, default(LordaliaLogType), "", Exc);
                throw new Exception("Error validating PO data", Exc);
            }

            // Reached only when every check passed.
            pResponse.Result = true;
        }
        
    }
}
