/*
 * Saves a goods-received record in one database transaction. It validates the input, updates or
 * inserts a header row keyed by order number, and inserts the detail rows. It can also update
 * product cost prices, then inserts goods-on-hand rows for stock items and runs a stock
 * recalculation for each. All SQL steps share one IDatabase handler and its transaction, so each
 * command is created, given its parameters and executed before the next one is built. A write that
 * affects no rows rolls back and returns a failure response; exceptions are logged per stage,
 * rethrown, and caught by an outer handler that rolls back.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
//using Infrastructure.Common.Models.Online;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using Logging;
using System.Data;

namespace BelraBex
{
    /// <summary>
    /// Holds only static methods and keeps no state between calls; every database step gets its
    /// handler and transaction passed in or creates its own.
    /// </summary>
    public class GoodsReceivedHandler
    {
        //method to save goods received
        public static async Task<ResponseStruct> SaveGoodsReceivedOnHand(GoodsReceivedOnHandData pGoodsReceivedData)
        {
            // Starts as success with ID -1, and ID is never changed afterwards; later steps
            // overwrite Result, caption and message only when something fails or a purchase order
            // is converted.
            ResponseStruct response = new ResponseStruct { ID = -1, Result = true, CaptionText = "Success", MessageText = "Goods Received Saved Successfully" };
            // Passed by ref so the validator's Result, caption and message end up in this
            // response, and a failed check returns before any database work starts.
            validateSaveData(pGoodsReceivedData, ref response);
            if (!response.Result)
                return response;
            // This check runs before the transaction begins and decides whether the header is
            // updated or inserted; it matches on the order number alone.
            bool exists = await DBUtils.Exists("SdlGoodsReceivedHeader", "WHERE OrderNumber=" + DBUtils.SQLString(pGoodsReceivedData.Header.OrderNumber));
            IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            // Every command below is created on this transaction, so the header, detail and
            // goods-on-hand writes are committed together at the end.
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                //Populate header table
                try
                {
                    string SQLstr = "";
                    // An existing header is overwritten with every field from the input except its
                    // ID, its receive date and its creation date.
                    if (exists)
                        SQLstr = "UPDATE SdlGoodsReceivedHeader SET OrderNumber=" + DBUtils.SQLString(pGoodsReceivedData.Header.OrderNumber) +
                                    ",InvoiceNumber=" + DBUtils.SQLString(pGoodsReceivedData.Header.InvoiceNumber, true) +
                                        ",SupplierID=" + DBUtils.SQLSetIdStr(pGoodsReceivedData.Header.Supplier.AccountID) +
                                        ",VenueAccountNumber=" + DBUtils.SQLString(pGoodsReceivedData.Header.VenueAccountNumber) +
                                        ",ReceivingUserID=" + DBUtils.SQLSetIdStr(pGoodsReceivedData.Header.UserID) +
                                        ",StorageAreaID=" + DBUtils.SQLSetIdStr(pGoodsReceivedData.Header.StorageAreaID) +
                                        ",InvoiceTaxPerc=" + pGoodsReceivedData.Header.TaxPercentage +
                                        ",DiscountAmount=" + pGoodsReceivedData.Header.SupplierDiscount +
                                        ",DiscountIncTax=" + DatabaseHandler.SQLBoolean(pGoodsReceivedData.Header.DiscountInclTax) +
                                        ",DeliveryCost=" + pGoodsReceivedData.Header.DeliveryCost +
                                        ",InvoiceInclTax=" + DatabaseHandler.SQLBoolean(pGoodsReceivedData.Header.InvoiceInclTax) +
                                        ",DeliveryCostInclTax=" + DatabaseHandler.SQLBoolean(pGoodsReceivedData.Header.DeliveryIncludeTax) +
                                        ",DeliveryCostTaxAmount=" + pGoodsReceivedData.Header.DeliveryTaxAmount +
                                        ",CurrencyNumber=" + DBUtils.SQLSetIdStr(pGoodsReceivedData.Header.CurrencyNumber) +
                                        ",ForeignRate=" + pGoodsReceivedData.Header.ForeignRate +
                                        ",SupplierContactID=" + DBUtils.SQLSetIdStr(pGoodsReceivedData.Header.SupplierContactID) +
                                        ",SupplierContactTelNo=" + DBUtils.SQLString(pGoodsReceivedData.Header.ContactTel, true) +
                                        ",SupplierContactCellNo=" + DBUtils.SQLString(pGoodsReceivedData.Header.ContactCell, true) +
                                " WHERE OrderNumber=" + DBUtils.SQLString(pGoodsReceivedData.Header.OrderNumber);
                    else
                    {
                        // The header ID is taken from SdlSequence for this table and written
                        // explicitly into GoodsReceivedHeaderID.
                        int nextID = await SdlSequence.GetNextValue("SdlGoodsReceivedHeader");
                        SQLstr = "INSERT INTO SdlGoodsReceivedHeader (GoodsReceivedHeaderID,OrderNumber,InvoiceNumber,SupplierID,VenueAccountNumber,DateTimeReceived," +
                                "ReceivingUserID,StorageAreaID,InvoiceTaxPerc,DiscountAmount,DiscountIncTax,DeliveryCost,InvoiceInclTax,DeliveryCostInclTax,DeliveryCostTaxAmount,CurrencyNumber,ForeignRate," +
                                "SupplierContactID,SupplierContactTelNo,SupplierContactCellNo,DateCreated)" +
                                " VALUES (" + nextID.ToString() +
                                    "," + DBUtils.SQLString(pGoodsReceivedData.Header.OrderNumber) +
                                    "," + DBUtils.SQLString(pGoodsReceivedData.Header.InvoiceNumber, true) +
                                    "," + DBUtils.SQLSetIdStr(pGoodsReceivedData.Header.Supplier.AccountID) +
                                    "," + DBUtils.SQLString(pGoodsReceivedData.Header.VenueAccountNumber) +
                                    ",@Date" +
                                    "," + DBUtils.SQLSetIdStr(pGoodsReceivedData.Header.UserID) +
                                    "," + DBUtils.SQLSetIdStr(pGoodsReceivedData.Header.StorageAreaID) +
                                    "," + pGoodsReceivedData.Header.TaxPercentage +
                                    "," + pGoodsReceivedData.Header.SupplierDiscount +
                                    "," + DatabaseHandler.SQLBoolean(pGoodsReceivedData.Header.DiscountInclTax) +
                                    "," + pGoodsReceivedData.Header.DeliveryCost +
                                    "," + DatabaseHandler.SQLBoolean(pGoodsReceivedData.Header.InvoiceInclTax) +
                                    "," + DatabaseHandler.SQLBoolean(pGoodsReceivedData.Header.DeliveryIncludeTax) +
                                    "," + pGoodsReceivedData.Header.DeliveryTaxAmount +
                                    "," + DBUtils.SQLSetIdStr(pGoodsReceivedData.Header.CurrencyNumber) +
                                    "," + pGoodsReceivedData.Header.ForeignRate +
                                    "," + DBUtils.SQLSetIdStr(pGoodsReceivedData.Header.SupplierContactID) +
                                    "," + DBUtils.SQLString(pGoodsReceivedData.Header.ContactTel, true) +
                                    "," + DBUtils.SQLString(pGoodsReceivedData.Header.ContactCell, true) +
                                    ",@Date2)";
                    }
                    DB.CreateCommand(SQLstr, dbTran);
                    // @Date fills DateTimeReceived with the delivery date on insert, and @Date2
                    // stamps DateCreated with the current date only when a new header is written.
                    DB.AddParameter("@Date", DbType.DateTime, pGoodsReceivedData.Header.DeliveryDate, ParameterDirection.Input);
                    if (!exists)
                        DB.AddParameter("@Date2", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    int result = await DB.ExecuteNonQuery(); //set the number of records in our header table that got updated
                    // Zero affected rows, for example an UPDATE whose order number no longer
                    // matches, counts as failure: the transaction is rolled back and the method
                    // returns at once, and the finally block still disposes the transaction and
                    // handler.
                    response.Result = (result > 0); //ensure we did save
                    if (!response.Result)
                    {
                        response.CaptionText = "Error saving goods received";
                        response.MessageText = "Could not save goods received header";
                        if (dbTran != null) dbTran.Rollback();
                        return response;
                    }
                }
                catch (Exception ex)
                {
                    // Header errors are logged and rethrown with a stage-specific message, and the
                    // outer catch then handles the rollback.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Stock, "Could not save GRV header", ex);
                    throw new Exception("Could not save GRV header", ex);
                }
                //Populate detail table before populating goods on hand
                try
                {
                    string SQLstr = "";
                    // Only the first detail's order number is checked, inside the transaction. If
                    // detail rows already exist for that order, each new row is inserted with its
                    // own command. Otherwise all rows go into one combined statement built in the
                    // else branch.
                    if (pGoodsReceivedData.Details[0].OrderNumber != null && await DBUtils.Exists("SdlGoodsReceivedDetail", "WHERE OrderNumber=" + DBUtils.SQLString(pGoodsReceivedData.Details[0].OrderNumber), null, DB, dbTran))
                    {
                        for (int i = 0; i < pGoodsReceivedData.Details.Count; i++)
                        {
                            // Each row draws its own GoodsID from SdlSequence before it is
                            // inserted.
                            int nextID = await SdlSequence.GetNextValue("SdlGoodsReceivedDetail");
                            SdhProductModel product = SdhProduct.GetProduct(pGoodsReceivedData.Details[i].ProductID);
                            // ProductTypeID is written to the CategoryID column and SubCategoryID
                            // to SubCategoryID; a product that is not found gives -1 for both.
                            int prodType = product?.ProductTypeID ?? -1;
                            int category = product?.SubCategoryID ?? -1;
                            // Names use the zero-based row index, e.g. @ExpireDate0 and
                            // @ExpireDate1; each command in this loop carries only one row, so the
                            // name only needs to be unique within it.
                            string parmName = string.Format("@ExpireDate{0}", i);
                            DateTime expireDate = pGoodsReceivedData.Details[i].ExpireDate;
                            // Dates outside SqlDateTime's range, such as an unset
                            // default(DateTime), are replaced with today's date so the DateTime
                            // parameter can be stored.
                            if (expireDate < System.Data.SqlTypes.SqlDateTime.MinValue.Value || expireDate > System.Data.SqlTypes.SqlDateTime.MaxValue.Value)
                            {
                                expireDate = DateTime.Today;
                            }

                            SQLstr = "INSERT INTO SdlGoodsReceivedDetail (GoodsID,OrderNumber,ProductID,NumUnitsReceived,UnitPrice,IncludingTaxUnitPrice,TaxPerc," +
                                            "TotUnitsReceived,MeasurementID,GoodsOnHand,Discount,CategoryID,SubCategoryID,ExpireDate) VALUES(" + DBUtils.SQLSetIdStr(nextID) +
                                            "," + DBUtils.SQLString(pGoodsReceivedData.Details[i].OrderNumber) +
                                            "," + DBUtils.SQLSetIdStr(pGoodsReceivedData.Details[i].ProductID) +
                                            "," + pGoodsReceivedData.Details[i].UnitsReceived +
                                            "," + pGoodsReceivedData.Details[i].UnitPrice +
                                            "," + pGoodsReceivedData.Details[i].UnitPriceIncl +
                                            "," + pGoodsReceivedData.Details[i].TaxPercentage +
                                            "," + pGoodsReceivedData.Details[i].TotalUnits +
                                            "," + pGoodsReceivedData.Details[i].MeasurementID +
                                            "," + pGoodsReceivedData.Details[i].TotalGoodsOnHand +
                                            "," + pGoodsReceivedData.Details[i].Discount +
                                            "," + prodType +
                                            "," + category +
                                            "," + parmName + ")";
                            // Each iteration starts a fresh command on the shared handler and
                            // binds its single expiry parameter before executing.
                            DB.CreateCommand(SQLstr, dbTran);
                            DB.AddParameter(parmName, DbType.DateTime, expireDate, ParameterDirection.Input);
                            int result = await DB.ExecuteNonQuery(); //set the number of records in our detail table that got inserted
                            // A zero-row insert at any index rolls back everything written so far
                            // for this save, including the header.
                            response.Result = (result > 0); //ensure we did save
                            if (!response.Result)
                            {
                                response.CaptionText = "Error saving goods received";
                                response.MessageText = "Could not save goods received details";
                                if (dbTran != null) dbTran.Rollback();
                                return response;
                            }
                        }
                    }
                    else
                    {
                        // Builds one INSERT ... SELECT ... UNION ALL SELECT ... statement so every
                        // detail row is inserted by a single command.
                        SQLstr = "INSERT INTO SdlGoodsReceivedDetail (GoodsID,OrderNumber,ProductID,NumUnitsReceived,UnitPrice,IncludingTaxUnitPrice,TaxPerc," +
                                        "TotUnitsReceived,MeasurementID,GoodsOnHand,Discount,CategoryID,SubCategoryID,ExpireDate)";
                        List<KeyValuePair<string, DateTime>> parms = new List<KeyValuePair<string, DateTime>>();
                        int i = 0;
                        foreach (DetailsStruct DS in pGoodsReceivedData.Details)
                        {
                            // i is incremented before use, so names here start at @ExpireDate1;
                            // with three details the parameters are @ExpireDate1 to @ExpireDate3.
                            i++;
                            int nextID = await SdlSequence.GetNextValue("SdlGoodsReceivedDetail");
                            // The product lookup, the -1 fallback and the date clamping match the
                            // per-row branch.
                            SdhProductModel product = SdhProduct.GetProduct(DS.ProductID);
                            int prodType = product?.ProductTypeID ?? -1;
                            int category = product?.SubCategoryID ?? -1;
                            string parmName = string.Format("@ExpireDate{0}", i);
                            DateTime expireDate = DS.ExpireDate;
                            if (expireDate < System.Data.SqlTypes.SqlDateTime.MinValue.Value || expireDate > System.Data.SqlTypes.SqlDateTime.MaxValue.Value)
                            {
                                expireDate = DateTime.Today;
                            }
                            // Names and dates are kept so they can be bound after the whole
                            // command text exists.
                            parms.Add(new KeyValuePair<string, DateTime>(parmName, expireDate));

                            SQLstr += "SELECT " + DBUtils.SQLSetIdStr(nextID) +
                                            "," + DBUtils.SQLString(DS.OrderNumber, true) +
                                            "," + DBUtils.SQLSetIdStr(DS.ProductID) +
                                            "," + DS.UnitsReceived +
                                            "," + DS.UnitPrice +
                                            "," + DS.UnitPriceIncl +
                                            "," + DS.TaxPercentage +
                                            "," + DS.TotalUnits +
                                            "," + DS.MeasurementID +
                                            "," + DS.TotalGoodsOnHand +
                                            "," + DS.Discount +
                                            "," + prodType +
                                            "," + category +
                                            "," + parmName + " UNION ALL ";
                        }
                        // Removes the last ten characters, "UNION ALL " after the final row, so
                        // the statement ends with that row's parameter; validation guarantees at
                        // least one row, so at least one SELECT remains.
                        SQLstr = SQLstr.Substring(0, SQLstr.Length - 10);
                        DB.CreateCommand(SQLstr, dbTran);
                        // Parameters are added only after CreateCommand because AddParameter takes
                        // no command and applies to the handler's current one.
                        for (int y = 0; y < parms.Count; y++)
                            DB.AddParameter(parms[y].Key, DbType.DateTime, parms[y].Value, ParameterDirection.Input);
                        int result = await DB.ExecuteNonQuery(); //set the number of records in our detail table that got inserted
                        // One statement inserts all rows, so any non-zero count is taken as
                        // success.
                        response.Result = (result > 0); //ensure we did save
                        if (!response.Result)
                        {
                            response.CaptionText = "Error saving goods received";
                            response.MessageText = "Could not save goods received details";
                            if (dbTran != null) dbTran.Rollback();
                            return response;
                        }
                    }
                    // Failures above have already returned, so this runs only when the caller
                    // asked for cost prices to be saved, and it runs inside the same transaction.
                    if (response.Result && pGoodsReceivedData.SaveProdCostPrice)
                        await GoodsReceived.UpdateGRVProductCostPrices(pGoodsReceivedData.Details, DB, dbTran);
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Stock, "Could not save GRV details", ex);
                    throw new Exception("Could not save GRV details", ex);
                }
                //now save the products into Goods On Hand
                try
                {
                    // GoodsOnHand entries are processed separately from Details; products that are
                    // not stock items get no on-hand row and no recalculation.
                    foreach (GoodsOnHandModel P in pGoodsReceivedData.GoodsOnHand)
                    {
                        SdhProductModel product = SdhProduct.GetProduct(P.ProductID);
                        if (product.IsStockItem)
                        {
                            int nextID = await SdlSequence.GetNextValue("SdlGoodsOnHand");
                            int goodsID = nextID;
                            // Bulk quantities are scaled before storing: with MeasurementTypeID 1,
                            // 2.5 received becomes 2500; with 2 it is multiplied by 1,000,000; any
                            // other type is left unchanged.
                            if (product.IsBulkProduct)
                            {
                                // if the product is a bulk product, need to convert the recieved amount to milli(mg/ml)
                                if (product.MeasurementTypeID == 1)
                                {
                                    // P belongs to the caller's list, so the scaled quantity is
                                    // still in pGoodsReceivedData.GoodsOnHand after the method
                                    // returns.
                                    P.UnitsReceived = P.UnitsReceived * 1000;
                                }
                                else if (product.MeasurementTypeID == 2)
                                {
                                    P.UnitsReceived = P.UnitsReceived * 1000000;
                                }
                            }
                            else if (product.SalesQuantity > 0)
                            {
                                if (product.MeasurementTypeID == 1 || product.MeasurementTypeID == 2)
                                {
                                    P.UnitsReceived = P.UnitsReceived * product.SalesQuantity;
                                }
                            }
                            // BalanceAvail stores the absolute scaled quantity, e.g. -4 becomes 4,
                            // while NumUnitsReceived keeps the sign.
                            decimal balanceAvail = P.UnitsReceived;
                            if (balanceAvail < 0)
                                balanceAvail *= -1;

                            // Stamps ESDDatePosted on the detail rows inserted above for this
                            // order and product, within the same transaction; it is awaited before
                            // the on-hand command is created because the handler builds and runs
                            // one command at a time.
                            if (SdlCache.Interfaces.ESDDeviceID == 9) //fiscal printer
                            {
                                await UpdateItemEsdPosted(pGoodsReceivedData.Header.OrderNumber, product.ProductID, DB, dbTran);
                            }

                            // Unlike the header, which takes the delivery date, on-hand rows take
                            // the current date as their receive time through @Date.
                            string SQLstr = "INSERT INTO SdlGoodsOnHand (GoodsID,OrderNumber,ProductID,StorageAreaID,NumUnitsReceived,UnitPrice,TaxPerc" +
                                            ",DateTimeReceived,ReceivingUserID,BalanceAvail)" +
                                            " VALUES (" + DBUtils.SQLSetIdStr(goodsID) +
                                            "," + DBUtils.SQLString(P.OrderNumber) +
                                            "," + DBUtils.SQLSetIdStr(P.ProductID) +
                                            "," + DBUtils.SQLSetIdStr(P.StorageAreaID) +
                                            "," + P.UnitsReceived +
                                            "," + P.UnitPrice +
                                            "," + P.TaxPercentage +
                                            ",@Date" +
                                            "," + P.ReceivingUserID +
                                            "," + balanceAvail +
                                            ")";
                            DB.CreateCommand(SQLstr, dbTran);
                            DB.AddParameter("@Date", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                            int result = await DB.ExecuteNonQuery(); //set the number of records in our goods on hand table that got inserted
                            // A zero-row insert here rolls back the header and details as well and
                            // returns the failure response.
                            response.Result = (result > 0); //ensure we did save
                            if (!response.Result)
                            {
                                response.CaptionText = "Error saving goods received";
                                response.MessageText = "Could not save goods into stock";
                                if (dbTran != null) dbTran.Rollback();
                                return response;
                            }

                            // After each on-hand insert, the stored procedure is run for that
                            // product and storage area, so totals are recalculated before the next
                            // entry is processed.
                            DB.CreateCommand("RecalcStockOnHand", dbTran); //sp updates Fields Total & Balance
                            // A zero timeout is passed to the wrapper for this call only; the
                            // command is then switched to stored-procedure mode before its
                            // parameters are added.
                            DB.SetCommandTimeout(0);
                            DB.SetCommandType(CommandType.StoredProcedure);
                            DB.AddParameter("@ProductID", DbType.Int32, P.ProductID, ParameterDirection.Input);
                            DB.AddParameter("@StorageAreaID", DbType.Int32, P.StorageAreaID, ParameterDirection.Input);
                            result = await DB.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Stock, "Could not save GRV on hand", ex);
                    throw new Exception("Could not save GRV on hand", ex);
                }
                // Commit is reached only when every stage has finished without an early return or
                // exception.
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                // The exception is logged with an empty message and not rethrown, so execution
                // continues to the purchase-order step and returns the response as it was last
                // set.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Stock, "", ex);
                //error - rollback
                if (dbTran?.Connection != null)
                    dbTran.Rollback();
            }
            finally
            {
                // Runs on every exit from the try, including the early returns after a rollback,
                // and disposes both the transaction and the handler.
                dbTran?.Dispose();
                DB?.Dispose();
            }
            //update order in goods on hand and remove purchase order from list 
            if (pGoodsReceivedData.ConvertedFromPurchaseOrder)
            {
                await GoodsOnHand.UpdateOrderTotals(pGoodsReceivedData.Header.OrderNumber);
                await PurchaseOrderDetails.RemovePurchaseOrder(pGoodsReceivedData.Header.OrderNumber);
                //save to activity log
                await SdlActivityLog.AddActivity("User Converted Purchase Order '" + pGoodsReceivedData.Header.OrderNumber + "' to a Goods Received.", ActivityCategory.Stock, -1, pGoodsReceivedData.ActiveUserID);
                // Replaces the default success text with the conversion message.
                response.Result = true;
                response.CaptionText = "Success";
                response.MessageText = "Purchase order converted to goods received successfully";
            }
            return response;
        }

        /// <summary>
        /// Convenience overload: opens its own handler, runs the update with no transaction, and
        /// disposes the handler when done.
        /// </summary>
        public static async Task<bool> UpdateItemEsdPosted(string pOrderNumber, int pProductID)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                return await UpdateItemEsdPosted(pOrderNumber, pProductID, DB, null);
        }

        /// <summary>
        /// Sets ESDDatePosted to the current date on every detail row matching the order and
        /// product, and returns true when at least one row changed; a null order number is bound as
        /// an empty string.
        /// </summary>
        public static async Task<bool> UpdateItemEsdPosted(string pOrderNumber, int pProductID, IDatabase DB, DbTransaction tran)
        {
            string SQLstr = $"UPDATE SdlGoodsReceivedDetail SET ESDDatePosted=@ESDDatePosted WHERE OrderNumber=@OrderNumber AND ProductID={pProductID}";
            DB.CreateCommand(SQLstr, tran);
            DB.AddParameter("@ESDDatePosted", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
            DB.AddParameter("@OrderNumber", DbType.String, pOrderNumber ?? "", ParameterDirection.Input);
            int result = await DB.ExecuteNonQuery();
            return result > 0;
        }

        //method to validate save data
        private static void validateSaveData(GoodsReceivedOnHandData pGoodsReceivedData, ref ResponseStruct pResponse)
        {
            // Result is set to false first, so every early return reports failure; only reaching
            // the end sets it back to true.
            pResponse.Result = false;
            try
            {
                // A null Header also fails here because ?. yields null, so such input reports "No
                // order number specified" before the Header check below is reached.
                if (string.IsNullOrEmpty(pGoodsReceivedData.Header?.OrderNumber))
                {
                    pResponse.CaptionText = "Error on goods received";
                    pResponse.MessageText = "No order number specified";
                    return;
                }
                if (pGoodsReceivedData.Header == null)
                {
                    pResponse.CaptionText = "Error on Header";
                    pResponse.MessageText = "No goods received header to save";
                    return;
                }
                if (pGoodsReceivedData.Details == null)
                {
                    pResponse.CaptionText = "Error on Table Details";
                    pResponse.MessageText = "No goods received details to save";
                    return;
                }
                if (pGoodsReceivedData.GoodsOnHand == null)
                {
                    pResponse.CaptionText = "Error on Goods on Hand";
                    pResponse.MessageText = "No goods on hand to save";
                    return;
                }
                if (string.IsNullOrEmpty(pGoodsReceivedData.Header.OrderNumber))
                {
                    pResponse.CaptionText = "Error on Header";
                    pResponse.MessageText = "No header Order number specified";
                    return;
                }
                // At least one detail row is required, because the save reads Details[0] and the
                // combined insert needs at least one SELECT.
                if (pGoodsReceivedData.Details.Count <= 0)
                {
                    pResponse.CaptionText = "Error on Table Details";
                    pResponse.MessageText = "No products to receive";
                    return;
                }
                // ActiveUserID must be positive; it is later written to the activity log when a
                // purchase order is converted.
                if (pGoodsReceivedData.ActiveUserID <= 0)
                {
                    pResponse.CaptionText = "Error on Saving Goods Received";
                    pResponse.MessageText = "No active user, please contact lordalia support";
                    return;
                }
            }
            catch (Exception ex)
            {
                // Validation exceptions are logged and rethrown, so they leave
                // SaveGoodsReceivedOnHand before any transaction is opened.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Stock, "", ex);
                throw new Exception("Error validating GRV data", ex);
            }
            pResponse.Result = true;
        }
    }
}
