/*
 * Reads and writes purchase order header rows in the GarletorPurchaseOrderHeader table. Each
 * method builds SQL text with DBUtils.SQLString and DatabaseHandler.SQLBoolean, opens a handler
 * from DatabaseHandler.GetDatabaseHandler, and maps reader columns by ordinal into
 * PurchaseOrdersStruct, PurchaseOrderInfo, POSupplierDetails or a DateTime. Save chooses between
 * an UPDATE and an INSERT, and UpdateSupplierRef renames an order number in the header and detail
 * tables. Failures are logged through CustomLogger against GarletorCache.ActiveVenue.VenueID. Some
 * methods then rethrow a wrapped exception, others return a default or partly filled result, and
 * CountSupplierRef and GetOrderCaptureDate let exceptions propagate uncaught.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
//using GarletorObjects;
//using CustomExceptions;
using System;
using System.Collections.Generic;
using Logging;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using System.Data.SqlClient;
using Infrastructure.Common.Helpers;
//using Infrastructure.Common.Models.Valencia;

namespace BelraBex
{
    /// <summary>
    /// The class holds no fields, so every call opens and disposes its own database handler and
    /// calls can be made in any order.
    /// </summary>
    public class GarletorPurchaseOrderHeader
    {
        /// <summary>
        /// pOldOrderNumber is the number the header was last stored under. The same model instance
        /// is returned, with Saved set from the affected row count.
        /// </summary>
        public async Task<SdlPurchaseOrderHeaderModel> Save(SdlPurchaseOrderHeaderModel pModel, string pOldOrderNumber)
        {
            // Cleared first so that a statement affecting no rows leaves Saved false.
            pModel.Saved = false;
            string SQL;
            // An UPDATE is chosen only when a row exists under pOldOrderNumber and the caller kept
            // that number. For example, old "PO1" with model "PO1" updates, while old "PO1" with
            // model "PO2", or no row under "PO1", inserts a new row.
            if ((await DBUtils.Exists("GarletorPurchaseOrderHeader", "WHERE OrderNumber=" + DBUtils.SQLString(pOldOrderNumber))) && pOldOrderNumber == pModel.OrderNumber)
            {
                // The row is matched by InternalOrderNumber rather than OrderNumber. OrderNumber
                // is rewritten with the model's value, which on this branch equals the old one.
                // Only the two dates are sent as parameters here.
                SQL = "UPDATE GarletorPurchaseOrderHeader SET" +
               " OrderNumber=" + DBUtils.SQLString(pModel.OrderNumber) +
               " ,InternalOrderNumber=" + DBUtils.SQLString(pModel.InternalOrderNumber) +
               " ,CaptureDateTime=" + "@CaptureDateTime" +
               " ,DeliveryDateTime=" + "@DeliveryDateTime" +
               " ,TaxPercent=" + pModel.TaxPercentage +
               " ,DiscountAmount=" + pModel.DiscountAmount +
               " ,DiscountInclTax=" + DatabaseHandler.SQLBoolean(pModel.DiscountInclTax) +
               " ,DeliveryCost=" + pModel.DeliveryCost +
               " ,DeliveryCostInclTax=" + DatabaseHandler.SQLBoolean(pModel.DeliveryCostInclTax) +
               " ,VenueAccountName=" + DBUtils.SQLString(pModel.VenueAccountName, true) +
               " ,SupplierID=" + pModel.SupplierID +
               " ,SupplierContactID=" + pModel.SupplierContactID +
               " ,SupplierContacTelNo=" + DBUtils.SQLString(pModel.SupplierContacTelNo, true) +
               " ,SupplierContacCellNo=" + DBUtils.SQLString(pModel.SupplierContacCellNo, true) +
               " ,UserID=" + pModel.UserID +
               " ,CompletedIndicator=" + pModel.CompletedIndicator +
               " ,TotalAmount=" + pModel.TotalAmount +
               " ,TotalTax=" + pModel.TotalTax +
               " ,StorageAreaID=" + pModel.StorageAreaID +
               " ,TotalOrderAmount=" + pModel.TotalOrderAmount +
               " WHERE InternalOrderNumber=" + DBUtils.SQLString(pModel.InternalOrderNumber);
            }
            else
            {
                // Each value is turned into its SQL text form before assembly: strings are quoted
                // by SQLString, flags come from SQLBoolean, and numbers use ToString.
                string mOrderNumberStr = DBUtils.SQLString(pModel.OrderNumber);
                string mInternalNumberStr = DBUtils.SQLString(pModel.InternalOrderNumber);
                string lTaxPercentage = pModel.TaxPercentage.ToString();
                string lDiscountInclTax = DatabaseHandler.SQLBoolean(pModel.DiscountInclTax);
                string lDeliveryCostInclTax = DatabaseHandler.SQLBoolean(pModel.DeliveryCostInclTax);
                string lVenueAccountName = DBUtils.SQLString(pModel.VenueAccountName, true);
                string lSupplierID = pModel.SupplierID.ToString();
                string lSupplierContactID = pModel.SupplierContactID.ToString();
                string lTelNum = DBUtils.SQLString(pModel.SupplierContacTelNo, true);
                string lCellNum = DBUtils.SQLString(pModel.SupplierContacCellNo, true);
                string lEmployeeID = pModel.UserID.ToString();

                // The indicator is stored as a number. GetPurchaseOrderList reads 3 as cancelled,
                // 2 as completed, 1 as partial delivery, and anything else as not completed.
                string lcomplete = pModel.CompletedIndicator.ToString();
                // The next value of the "GarletorPurchaseOrderHeader" sequence fills the column
                // between StorageAreaID and TotalOrderAmount. It is not written back to the model,
                // so the caller cannot read it afterwards.
                int lGxmOrderID = await SdlSequence.GetNextValue("GarletorPurchaseOrderHeader");

                // There is no column list, so these 21 values must follow the table's column order
                // exactly. Adding or reordering table columns changes what each position means.
                SQL = "INSERT INTO GarletorPurchaseOrderHeader " +
                "VALUES (" + mOrderNumberStr + "," + mInternalNumberStr + "," + "@CaptureDateTime" + "," + "@DeliveryDateTime" + "," + lTaxPercentage + "," +
                "@DiscountAmount" + "," + lDiscountInclTax + "," + "@DeliveryCost" + "," + lDeliveryCostInclTax + "," + lVenueAccountName + "," + lSupplierID + "," +
                lSupplierContactID + "," + lTelNum + "," + lCellNum + "," + lEmployeeID + "," + lcomplete + "," +
                 "@TotalAmount" + "," + "@TotalTax" + "," + "@StorageAreaID" + "," + lGxmOrderID.ToString() + "," + "@TotalOrderAmount" + ")";
            }
            // The handler is created outside the try so that the finally block can reach it and
            // dispose it.
            var DB = DatabaseHandler.GetDatabaseHandler();
            try
            {
                // The same eight parameters are added whichever statement was built. The INSERT
                // refers to all of them by name.
                DB.CreateCommand(SQL);
                DB.AddParameter("@CaptureDateTime", DbType.DateTime, pModel.CaptureDateTime, ParameterDirection.Input);
                DB.AddParameter("@DeliveryDateTime", DbType.DateTime, pModel.DeliveryDateTime, ParameterDirection.Input);
                DB.AddParameter("@DiscountAmount", DbType.Currency, pModel.DiscountAmount, ParameterDirection.Input);
                DB.AddParameter("@DeliveryCost", DbType.Currency, pModel.DeliveryCost, ParameterDirection.Input);
                DB.AddParameter("@TotalAmount", DbType.Currency, pModel.TotalAmount, ParameterDirection.Input);
                DB.AddParameter("@TotalTax", DbType.Currency, pModel.TotalTax, ParameterDirection.Input);
                DB.AddParameter("@StorageAreaID", DbType.Int32, pModel.StorageAreaID, ParameterDirection.Input);
                DB.AddParameter("@TotalOrderAmount", DbType.Currency, pModel.TotalOrderAmount, ParameterDirection.Input);
                // Saved becomes true when at least one row changed. An UPDATE whose
                // InternalOrderNumber matches nothing returns 0, so Saved stays false and no
                // exception is raised.
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
                return pModel;

            }
            catch (Exception ex)
            {
                // The failure is logged under the PurchaseOrder log type and then rethrown with
                // the original exception kept as the inner exception.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.PurchaseOrder, "", ex, false, LordaliaLogCategory.General);
                throw new Exception("Could not save PO Header", ex);
            }
            finally
            {
                // Runs after both the return and the rethrow, so the handler is released on every
                // path.
                DB?.Dispose();

            }
        }

        /// <summary>
        /// Returns true when any header already carries this internal order number. A database
        /// error is logged and reported as false, so the caller sees the same result as "no
        /// duplicate".
        /// </summary>
        public static async Task<bool> IsInternalRefDupplicate(string pOrderNumber)
        {
            try
            {
                return await DBUtils.Exists("GarletorPurchaseOrderHeader", "WHERE InternalOrderNumber=" + DBUtils.SQLString(pOrderNumber));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.PurchaseOrder, "", ex, false, LordaliaLogCategory.General);
            }
            return false;
        }
        /// <summary>
        /// Sends the rename to the header table and then to the detail table, in that order, on one
        /// handler. It returns true once both statements have run, however many rows they touched,
        /// and throws a wrapped exception on failure.
        /// </summary>
        public static async Task<bool> UpdateSupplierRef(string pOrderNumber, string pNewOrderNumber)
        {
            // The quoted numbers are joined in first. string.Format then fills {0} with each table
            // name, giving two statements that differ only in the table.
            var SQL = "UPDATE {0} SET OrderNumber=" + DBUtils.SQLString(pNewOrderNumber) +
                " WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);
            List<string> SQLs = new List<string>() { string.Format(SQL, "GarletorPurchaseOrderHeader"), string.Format(SQL, "GarletorPurchaseOrderDetail") };
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    foreach (string sql in SQLs)
                    {
                        DB.CreateCommand(sql);
                        // The row count is not checked, so renaming a number that matches nothing
                        // still ends in true.
                        var rows = await DB.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex, false, LordaliaLogCategory.General);
                throw new Exception("Could not Update PurchaseOrder OrderNumber", ex);
            }
            return true;
        }

        /// <summary>
        /// Lists headers newest delivery first. When pCancelled is true it returns only cancelled
        /// orders (indicator 3), otherwise all the rest, and pSupplierID above zero limits the list
        /// to one supplier. Each order number appears once.
        /// </summary>
        public static async Task<List<PurchaseOrdersStruct>> GetPurchaseOrderList(int pSupplierID, bool pCancelled)
        {
            List<PurchaseOrdersStruct> orders = new List<PurchaseOrdersStruct>();
            try
            {
                // Column ordinals are: 0 order number, 1 capture date, 2 supplier name from
                // SdAccounts, 3 internal number, 4 total, 5 person, 6 indicator, 7 order total, 8
                // supplier ID. Column 5 is the creating UserID for open lists and the detail row's
                // CancelledEmployeeID for cancelled ones. The LEFT JOIN yields one row per detail
                // line, or a single row with nulls when there are none.
                var SQL = "SELECT head.OrderNumber,head.CaptureDateTime,(SELECT Name FROM SdAccounts WITH (NOLOCK) WHERE SdAccounts.AccountID = head.SupplierID),head.InternalOrderNumber,head.TotalAmount" +
                    (!pCancelled ? ",head.UserID" : ",detail.CancelledEmployeeID") +
                    ",head.CompletedIndicator,head.TotalOrderAmount,head.SupplierID FROM GarletorPurchaseOrderHeader AS head WITH (NOLOCK) " +
                        "LEFT JOIN GarletorPurchaseOrderDetail AS detail WITH (NOLOCK) ON head.OrderNumber=detail.OrderNumber " +
                        "WHERE head.CompletedIndicator" + (pCancelled ? "=" : "!=") + "3 ";
                // Zero or a negative ID means all suppliers. The @SupplierID parameter is still
                // added below but is only referenced when this clause is appended.
                if (pSupplierID > 0)
                {
                    SQL += "AND head.SupplierID=@SupplierID";
                }
                // The leading space separates this clause from the supplier filter, which ends
                // without one.
                SQL += " ORDER BY head.DeliveryDateTime DESC";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    DB.AddParameter("@SupplierID", DbType.Int32, pSupplierID, ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            bool orderAlreadyThere = false;
                            // The join repeats a header once per detail line, so a linear scan of
                            // the orders collected so far keeps only the first row. For example,
                            // three detail rows for "PO7" give one entry, taken from the first row
                            // read.
                            string mOrderNo = await DB.SQLGetString(SQLdta, 0);
                            for (int i = 0; i < orders.Count; i++)
                            {
                                if (orders[i].Reference.ToString() == mOrderNo)
                                {
                                    orderAlreadyThere = true;
                                    break;
                                }
                            }
                            if (!orderAlreadyThere)
                            {
                                PurchaseOrdersStruct order = new PurchaseOrdersStruct();
                                order.Reference = mOrderNo;
                                order.CaptureDate = await DB.SQLGetDateTime(SQLdta, 1);
                                order.InternalReference = await DB.SQLGetString(SQLdta, 3);
                                order.SupplierName = await DB.SQLGetString(SQLdta, 2);
                                order.Amount = await DB.SQLGetDecimal(SQLdta, 4);
                                // The user ID in column 5 is turned into a display name through
                                // SdlUser.UserDisplayName.
                                order.Employee = SdlUser.UserDisplayName(await DB.SQLGetId(SQLdta, 5));
                                order.SupplierID = await DB.SQLGetId(SQLdta, 8);
                                // Values other than 1, 2 and 3, including 0, map to NotCompleted.
                                switch (await DB.SQLGetId(SQLdta, 6))
                                {
                                    case 3:
                                        order.OrderIndicator = PurchaseOrderIndicator.Cancelled;
                                        break;
                                    case 2:
                                        order.OrderIndicator = PurchaseOrderIndicator.Completed;
                                        break;
                                    case 1:
                                        order.OrderIndicator = PurchaseOrderIndicator.PartialDelivery;
                                        break;
                                    default:
                                        order.OrderIndicator = PurchaseOrderIndicator.NotCompleted;
                                        break;
                                }
                                // A null order total is checked before reading and becomes 0.
                                if(await SQLdta.IsDBNullAsync(7))
                                {
                                    order.TotalOrderAmount = 0;
                                }
                                else
                                {
                                    order.TotalOrderAmount = await DB.SQLGetDecimal(SQLdta, 7);
                                }   
                                orders.Add(order);
                                order = new PurchaseOrdersStruct();
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is only logged, so the caller receives whatever orders were read
                // before the failure and cannot tell the list is incomplete.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex, false, LordaliaLogCategory.General);
            }
            return orders;
        }

        /// <summary>
        /// Fills a PurchaseOrderInfo from the first GarletorGoodsReceivedHeader row with this order
        /// number. If there is no row or an error occurs, the info is returned unfilled.
        /// DeliveryDate is always the current date, not a stored value.
        /// </summary>
        public static async Task<PurchaseOrderInfo> GetGRVPurchaseOrderInfo(string pOrderNo)
        {
            PurchaseOrderInfo info = new PurchaseOrderInfo();
            try
            {
                var SQL = "SELECT InvoiceTaxPerc,DiscountAmount,SupplierID,VenueAccountNumber,ReceivingUserID,DiscountIncTax,DeliveryCost,DeliveryCostInclTax,StorageAreaID,SupplierContactID,SupplierContactTelNo,SupplierContactCellNo FROM GarletorGoodsReceivedHeader WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(pOrderNo);
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // The tax rate is kept as text with two decimals, so 15 becomes
                            // "15.00".
                            info.TaxPercentage = (await DB.SQLGetDecimal(SQLdta, 0)).ToString("0.00");
                            info.SupplierDiscount = await DB.SQLGetDecimal(SQLdta, 1);
                            info.DiscountInclusiveTax = await DB.SQLGetBoolean(SQLdta, 5);
                            info.DeliveryCharges = await DB.SQLGetDecimal(SQLdta, 6);
                            info.DeliveryInclusiveTax = await DB.SQLGetBoolean(SQLdta, 7);
                            // A stored account of "?" is returned as an empty string. Any other
                            // value is passed through unchanged.
                            if (await DB.SQLGetString(SQLdta, 3) == "?")
                            {
                                info.VenueAccount = "";
                            }
                            else
                            {
                                info.VenueAccount = await DB.SQLGetString(SQLdta, 3);
                            }
                            info.SupplierID = await DB.SQLGetId(SQLdta, 2);
                            info.DeliveryDate = Methods.GetCurrentDate();
                            // The receiving user is loaded to supply both the user ID and a
                            // "Firstname Lastname" display string.
                            SdlUserModel orderUser = await SdlUser.Load(await DB.SQLGetId(SQLdta, 4));
                            info.UserID = orderUser.UserID;
                            info.Employee = orderUser.Firstname + " " + orderUser.Lastname;
                            info.StorageAreaID = await DB.SQLGetId(SQLdta, 8);
                            info.SupplierContactID = await DB.SQLGetId(SQLdta, 9);
                            info.ContactTel = await DB.SQLGetString(SQLdta, 10);
                            info.ContactCell = await DB.SQLGetString(SQLdta, 11);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex, false, LordaliaLogCategory.General);
            }
            return info;
        }

        /// <summary>
        /// Loads an existing header into PurchaseOrderInfo. With pCopyOrder true, SupplierRef and
        /// InternalRef stay empty while every other field is copied. A missing row or an error
        /// returns the info unfilled.
        /// </summary>
        public static async Task<PurchaseOrderInfo> GetExistingPurchaseOrderInfo(string pOrderNo, bool pCopyOrder)
        {
            PurchaseOrderInfo info = new PurchaseOrderInfo();
            try
            {
                // Reader ordinals follow this list from 0. StorageAreaID is read at ordinal 16.
                var SQL = "SELECT " +
                    " OrderNumber " +
                    ",InternalOrderNumber " +
                    ",DeliveryDateTime " +
                    ",TaxPercent " +
                    ",DiscountAmount " +
                    ",DiscountInclTax " +
                    ",DeliveryCost " +
                    ",DeliveryCostInclTax " +
                    ",VenueAccountName " +
                    ",SupplierID " +
                    ",SupplierContactID " +
                    ",SupplierContacTelNo " +
                    ",SupplierContacCellNo " +
                    ",UserID " +
                    ",TotalAmount " +
                    ",CompletedIndicator " +
                    ",StorageAreaID " +
                    "FROM GarletorPurchaseOrderHeader WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(pOrderNo);
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            info.SupplierRef = pCopyOrder ? "" : await DB.SQLGetString(SQLdta, 0);
                            info.InternalRef = pCopyOrder ? "" : await DB.SQLGetString(SQLdta, 1);
                            info.DeliveryDate = await DB.SQLGetDateTime(SQLdta, 2);
                            info.TaxPercentage = (await DB.SQLGetDecimal(SQLdta, 3)).ToString("0.00");
                            info.SupplierDiscount = await DB.SQLGetDecimal(SQLdta, 4);
                            info.DiscountInclusiveTax = await DB.SQLGetBoolean(SQLdta, 5);
                            info.DeliveryCharges = await DB.SQLGetDecimal(SQLdta, 6);
                            info.DeliveryInclusiveTax = await DB.SQLGetBoolean(SQLdta, 7);
                            info.VenueAccount = await DB.SQLGetString(SQLdta, 8);
                            info.SupplierID = await DB.SQLGetId(SQLdta, 9);
                            // The contact is loaded by the stored contact ID, and
                            // SupplierContactID is taken from the loaded contact.
                            SdlContactModel contact = await SdlContact.Load(await DB.SQLGetId(SQLdta, 10));
                            info.SupplierContactID = contact.ContactID;
                            // An empty stored number falls back to the contact's work or cell
                            // number. A non-empty stored value is used as it is and is read from
                            // the reader a second time.
                            info.ContactTel = await DB.SQLGetString(SQLdta, 11) == "" ? contact.TelNumberWork : await DB.SQLGetString(SQLdta, 11);
                            info.ContactCell = await DB.SQLGetString(SQLdta, 12) == "" ? contact.TelNumberCell : await DB.SQLGetString(SQLdta, 12);
                            SdlUserModel orderUser = await SdlUser.Load(await DB.SQLGetId(SQLdta, 13));
                            info.UserID = orderUser.UserID;
                            info.Employee = orderUser.Firstname + " " + orderUser.Lastname;
                            info.StorageAreaID = await DB.SQLGetId(SQLdta, 16);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex, false, LordaliaLogCategory.General);
            }
            return info;
        }

        /// <summary>
        /// Despite the name, this returns whether any header has the order number rather than a
        /// count. It has no catch, so database errors reach the caller.
        /// </summary>
        public static async Task<bool> CountSupplierRef(string pCurrentPurchaseOrder)
        {
            return (await DBUtils.Exists("GarletorPurchaseOrderHeader", "WHERE OrderNumber=" + DBUtils.SQLString(pCurrentPurchaseOrder)));
        }

        /// <summary>
        /// Returns the stored capture date, or the current date when no header matches. Errors
        /// propagate.
        /// </summary>
        public static async Task<DateTime> GetOrderCaptureDate(string pOrderNumber)
        {
            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                var SQL = "SELECT CaptureDateTime FROM GarletorPurchaseOrderHeader WITH (NOLOCK) WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);
                DB.CreateCommand(SQL);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        DateTime value = await DB.SQLGetDateTime(SQLdta, 0);
                        // A value earlier than SqlDateTime.MinValue is raised to that minimum, so
                        // the result fits a SQL datetime column.
                        return value < System.Data.SqlTypes.SqlDateTime.MinValue.Value ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : value;
                    }
                }
            }
            return Methods.GetCurrentDate();
        }

        /// <summary>
        /// Returns -1 for both IDs when no header matches. Errors are logged and then rethrown,
        /// wrapped.
        /// </summary>
        public static async Task<POSupplierDetails> GetPOSupplierDetails(string pOrderNumber)
        {
            POSupplierDetails details = new POSupplierDetails();
            details.SupplierContactID = -1;
            details.SupplierID = -1;
            try
            {
                var SQL = "SELECT SupplierContactID, SupplierID " +
                "FROM GarletorPurchaseOrderHeader WITH (NOLOCK) " +
                "WHERE OrderNumber=" + DBUtils.SQLString(pOrderNumber);
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            details.SupplierContactID = await DB.SQLGetId(SQLdta, 0);
                            details.SupplierID = await DB.SQLGetId(SQLdta, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex, false, LordaliaLogCategory.General);
                throw new Exception("Could not get purchase order supplier info", ex);
            }
            return details;
        }
    }
}
