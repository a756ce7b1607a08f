/*
 * Builds supplier credit-note documents for the accounting export from returned-goods data, and
 * posts them. SupplierCreditNotes reads goods-received headers that have returns in the export ID
 * range, giving one JObject per order and credit note pair. For each of those it runs a second
 * query for lines grouped by GL account and tax rate, with amounts negated.
 * PostSupplierCreditNotes sends each object to SupplierInvoice/Save. It then stores the returned
 * ID against the same OrderNumber and CreditNoteID pair that the header query joins its order
 * mapping on. The last helpers build SQL fragments: a typed NULL placeholder column and temp
 * tables filled in batches of 1000 rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Logging;
using Infrastructure.Common.Enums;
using CurrencyCodes;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region Purchases / Goods Recieved
        /// <summary>
        /// Returns (false, partial list, empty message) if anything throws; the returned list, not
        /// the argument, carries the results. When pAccountID is above zero, only that supplier is
        /// read, and pDoPost adds the exludeUploaded filter to the returns CTE.
        /// </summary>
        public static async Task<(bool success, List<JObject> pObjList, string message)> SupplierCreditNotes(bool pDoPost, List<JObject> pObjList, int pStartExportID, int pExportID, int pAccountID = -1)
        {
            // Static field, so every caller in the process shares the last value set here.
            mIsPost = pDoPost;
            string message = "";
            JObject docLine = new JObject();
            JObject objClass = new JObject();
            // The incoming list is discarded; callers must use the list in the returned tuple.
            pObjList = new List<JObject>();
            string tableSQL = "";
            try
            {
                // Shared table names are resolved through the cache rather than hard-coded, so the
                // accounts join below targets whichever table the cache names.
                string contactsTable = GarletorCache.GetSharedTableName("SdContacts");
                string accountsTable = GarletorCache.GetSharedTableName("SdAccounts");
                // Get Taxable and Zero Taxable Purchase Items from downloaded data
                tableSQL = @" WITH TM AS (SELECT GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings" +
                        " WITH (NOLOCK) WHERE GarletorPastelMappings.TaxID=" + GarletorCache.ActiveVenue.PastelSupplierTaxID.ToString() +
                        @"), Returns AS (SELECT OrderNumber,CreditNoteID FROM GarletorGoodsReturnedDetail D WITH (NOLOCK) WHERE " +
                        getIDString("D", pStartExportID, pExportID) +
                        (pDoPost ? exludeUploaded("OrderNumber", "D.OrderNumber", "GRV_CreditNoteID", "D.CreditNoteID") : "") +
                        @" GROUP BY OrderNumber,CreditNoteID) SELECT " +
                        "GH.OrderNumber,DateTimeReceived,InvoiceNumber," +
                        "AM.Pastel_Supplier_InternalID,OM.Pastel_InternalID," +
                        "InvoiceAmount,InvTaxTotal,InvoiceTaxPerc," +
                        "TM.Pastel_InternalID,A.AccountNumber," +
                        "GH.SupplierID," +
                        "DeliveryCost,DiscountAmount,AM.InternalGuid,OM.InternalGuid,GH.SupplierID,A.Name,DeliveryCostTaxAmount,DiscountIncTax," +
                        "R.CreditNoteID FROM GarletorGoodsReceivedHeader GH WITH (NOLOCK) LEFT JOIN TM WITH (NOLOCK) ON 1=1 " +
                        "INNER JOIN Returns R ON R.OrderNumber=GH.OrderNumber" +
                        " LEFT JOIN " + accountsTable + " A WITH (NOLOCK) ON A.AccountID = GH.SupplierID" +
                        " LEFT JOIN GarletorPastelMappings AM WITH (NOLOCK) ON AM." +
                        (GarletorCache.ActiveVenue.AccountingSystem == 2 ? "InternalGuid" : "Pastel_Supplier_InternalID") + " IS NOT NULL AND AM.AccountID=GH.SupplierID" +
                        " LEFT JOIN GarletorPastelMappings OM WITH (NOLOCK) ON OM." +
                        (GarletorCache.ActiveVenue.AccountingSystem == 2 ? "InternalGuid" : "Pastel_InternalID") + " IS NOT NULL AND OM.OrderNumber=GH.OrderNumber" +
                        @" AND OM.GRV_CreditNoteID=R.CreditNoteID" +
                        @" WHERE GH.SupplierID IS NOT NULL AND GH.SupplierID <> " + GarletorCache.ActiveVenue.AccountID.ToString() +
                        (pAccountID > 0 ? " AND GH.SupplierID=" + pAccountID.ToString() : "");

                // The Returns CTE groups detail rows by OrderNumber and CreditNoteID, and the
                // INNER JOIN keeps only headers with returns, so an order with two credit notes
                // yields two rows. The TM CTE is joined ON 1=1 to attach the tax mapping to every
                // row. When AccountingSystem is 2, the mapping joins require InternalGuid instead
                // of the numeric ID columns.
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))// Get GRV headers 
                {
                    DB.CreateCommand(tableSQL, null);
                    DB.SetCommandTimeout(0);
                    // Ordinals read below follow the select list: 0 OrderNumber, 1
                    // DateTimeReceived, 2 InvoiceNumber, 3 and 13 supplier mapping ID and Guid, 4
                    // and 14 order mapping ID and Guid, 9 AccountNumber, 10 and 15 SupplierID, 11
                    // DeliveryCost, 12 DiscountAmount, 16 Name, 17 DeliveryCostTaxAmount, 18
                    // DiscountIncTax, 19 CreditNoteID; columns 5 to 8 are not read.
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Rows whose supplier is the venue's own account are skipped here as
                            // well as in the SQL WHERE clause.
                            if (await DB.SQLGetId(SQLdta, 10) != GarletorCache.ActiveVenue.AccountID)
                            {
                                objClass = new JObject();
                                string orderNumber = await DB.SQLGetString(SQLdta, 0);
                                // Rows with a null or empty order number produce no document,
                                // since the line query is keyed on it.
                                if (!string.IsNullOrEmpty(orderNumber))
                                {
                                    objClass["OrderNumber"] = orderNumber;
                                    objClass["Date"] = await DB.SQLGetDateTime(SQLdta, 1);
                                    // The due date is the received date, and the order number
                                    // doubles as the document reference.
                                    objClass["DueDate"] = objClass["Date"];
                                    objClass["Reference"] = objClass["OrderNumber"];
                                    objClass["InvoiceNumber"] = await DB.SQLGetString(SQLdta, 2);
                                    objClass["SupplierId"] = await DB.SQLGetLongId(SQLdta, 3);
                                    objClass["AccID"] = await DB.SQLGetId(SQLdta, 15);
                                    objClass["SupplierName"] = await DB.SQLGetString(SQLdta, 16);
                                    objClass["AccountNumber"] = await DB.SQLGetString(SQLdta, 9);

                                    // A non-empty account number replaces the account name as
                                    // SupplierName.
                                    if (!string.IsNullOrEmpty(((string)objClass["AccountNumber"])))
                                    {
                                        objClass["SupplierName"] = objClass["AccountNumber"];
                                    }
                                    objClass["DeliveryFee"] = await DB.SQLGetDecimal(SQLdta, 11);
                                    // Discount is stored negative, e.g. 12.50 in the table becomes
                                    // -12.50.
                                    objClass["Discount"] = (await DB.SQLGetDecimal(SQLdta, 12)) * -1;
                                    long lSupplierPastelID = await DB.SQLGetLongId(SQLdta, 4);
                                    // Column 4 is the order mapping's ID for this exact credit
                                    // note; zero or negative values are stored as 0.
                                    objClass["ID"] = lSupplierPastelID > 0 ? lSupplierPastelID : (long)0;
                                    objClass["SupplierGuid"] = await DB.SQLGetGuid(SQLdta, 13);
                                    objClass["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 14);
                                    objClass["DeliveryFeeTax"] = await DB.SQLGetDecimal(SQLdta, 17);
                                    objClass["DiscountIncTax"] = await DB.SQLGetBoolean(SQLdta, 18);
                                    objClass["CreditNoteID"] = await DB.SQLGetId(SQLdta, 19);
                                    objClass["Inclusive"] = true;

                                    JArray lines = new JArray();
                                    // Per-order line query: products without a GL code still
                                    // return a row through OUTER APPLY, with null code fields.
                                    // Only mappings with no CloseID are used, and null prices or
                                    // returned quantities count as 0 in the sum.
                                    tableSQL = @"SELECT D.OrderNumber,G.GLAccount,G.GLAccountDescription," +
                                        " D.TaxPerc, SUM((ISNULL(D.UnitPrice" +
                                        ",0) * (ISNULL(D.NumUnitsReturned,0)))),M.Pastel_InternalID,M.InternalGuid FROM " +
                                        "GarletorGoodsReturnedDetail D WITH (NOLOCK) OUTER APPLY(SELECT TOP 1 * FROM GarletorGLCodes" +
                                        " G WITH (NOLOCK) WHERE G.Purchase_ProductID = D.ProductID) G OUTER APPLY(SELECT TOP 1 * FROM " +
                                        "GarletorPastelMappings M WITH (NOLOCK) WHERE M.Purchase_ProductID=G.Purchase_ProductID AND M.CloseID IS NULL) M" +
                                        " WHERE D.OrderNumber IS NOT NULL AND D.OrderNumber = '" + orderNumber.Replace("'", "''") +
                                        "' AND " + getIDString("D", pStartExportID, pExportID) +
                                        @" GROUP BY D.OrderNumber, G.GLAccount, G.GLAccountDescription, D." +
                                        "TaxPerc,M.Pastel_InternalID,M.InternalGuid";
                                    DB.CreateCommand(tableSQL, null);
                                    DB.SetCommandTimeout(0);
                                    using (DbDataReader SQLdata = await DB.ExecuteReader(true))
                                    {
                                        while (await SQLdata.ReadAsync())
                                        {
                                            docLine = new JObject();
                                            docLine["LineType"] = 1;
                                            docLine["Code"] = await DB.SQLGetString(SQLdata, 1);
                                            docLine["Description"] = await DB.SQLGetString(SQLdata, 2);
                                            docLine["Quantity"] = 1;
                                            docLine["SelectionId"] = await DB.SQLGetLongId(SQLdata, 5);
                                            docLine["SelectionGuid"] = await DB.SQLGetGuid(SQLdata, 6);
                                            // Column 4 is the summed exclusive amount and column 3
                                            // the tax percentage of the group.
                                            decimal AmountTotal = Convert.ToDecimal(DBUtils.SQLGetDouble(SQLdata[4]));
                                            double taxPerc = DBUtils.SQLGetDouble(SQLdata[3]);
                                            // Example: 100 at 15 percent gives 100 * 1.15 = 115.
                                            decimal AmountTotalIncTax = AmountTotal * (decimal)((100 + taxPerc) / 100);

                                            // convert the values to a 2 decimal rounded amount 
                                            AmountTotalIncTax = Math.Round(AmountTotalIncTax, 2, MidpointRounding.AwayFromZero);
                                            // Rounding is away from zero, so 2.345 becomes 2.35
                                            // rather than banker's 2.34.
                                            AmountTotal = Math.Round(AmountTotal, 2, MidpointRounding.AwayFromZero);

                                            // Amounts are negated so the document reduces the
                                            // supplier balance: with 100 at 15 percent, Total is
                                            // -115, Exclusive -100 and Tax -15. Quantity is 1, so
                                            // the unit prices equal the totals.
                                            docLine["Total"] = -AmountTotalIncTax;
                                            docLine["UnitPriceInclusive"] = docLine["Total"];
                                            docLine["Exclusive"] = -AmountTotal;
                                            docLine["UnitPriceExclusive"] = docLine["Exclusive"];
                                            docLine["Tax"] = -(AmountTotalIncTax - AmountTotal);
                                            // Each line starts as a zero-rate line using the
                                            // venue's zero-tax item and code NONE.
                                            docLine["TaxPercentageNonDivided"] = 0;
                                            docLine["TaxPercentage"] = 0;
                                            docLine["TaxTypeId"] = GarletorCache.ActiveVenue.PastelZeroTaxItemID;
                                            docLine["TaxTypeCode"] = "NONE";
                                            if ((decimal)docLine["Tax"] > 0)
                                            {
                                                docLine["TaxPercentageNonDivided"] = taxPerc;
                                                // Two forms of the rate are kept: 15 stays 15 in
                                                // TaxPercentageNonDivided and becomes 0.15 here.
                                                docLine["TaxPercentage"] = taxPerc / 100.0;
                                                // The tax type is looked up from the venue's
                                                // purchases tax item and the undivided rate.
                                                docLine["TaxTypeId"] = getTaxTypeID(GarletorCache.ActiveVenue.PastelPurchasesTaxItemID, Convert.ToDouble(docLine["TaxPercentageNonDivided"]));
                                                docLine["TaxTypeCode"] = GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode;
                                            }
                                            lines.Add(docLine);
                                        }
                                    }
                                    // A header is added even when its line query returned no rows,
                                    // leaving Lines as an empty array.
                                    objClass["Lines"] = lines;
                                    pObjList.Add(objClass);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logged without rethrowing; the caller only sees false and an empty message.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Accounting_ExportError, string.Empty, e, false, LordaliaLogCategory.Accounting);
                return (false, pObjList, message);
            }
            return (true, pObjList, message);
        }

        /// <summary>
        /// Posts in list order and stops at the first failed save or mapping; documents posted
        /// before that keep their mappings. Only pExportID is passed on to the web call.
        /// </summary>
        public static async Task<(bool, string)> PostSupplierCreditNotes(List<JObject> pObjList, int pStartExportID, int pExportID, int pAccountID = -1)
        {
            string message = "";
            JObject returnObjClass = new JObject();
            try
            {
                foreach (JObject objClass in pObjList)
                {
                    string apiResultJson = "";
                    (bool res, string api) = await getWebResponse("SupplierInvoice/Save", fixSageQTYBug(objClass), apiResultJson, pExportID, false);
                    if (!res)
                    {
                        // On a failed call the response text becomes the returned message.
                        return (false, api);
                    }
                    // A response that is not JSON, or that has no ID, throws and ends in the catch
                    // block.
                    returnObjClass = JObject.Parse(api);
                    var mapData = initStruct();
                    mapData.UpdateFieldName = "Pastel_InternalID";
                    mapData.Pastel_InternalID = (long)returnObjClass["ID"];
                    mapData.OrderNumber = objClass["OrderNumber"].ToString();
                    // Storing CreditNoteID with OrderNumber lets the header query's order mapping
                    // join find this ID on the next export of the same credit note.
                    mapData.GRV_CreditNoteID = (int)objClass["CreditNoteID"];
                    if (!await addLink(mapData))
                    {
                        return (false, "Could not map object");
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Accounting_ExportError, string.Empty, e, false, LordaliaLogCategory.Accounting);
                return (false, message);
            }
            return (true, message);
        }

        /// <summary>
        /// Keeps a column's position and type when it is excluded, e.g. (false, "X", "INT") gives
        /// CAST(NULL AS INT).
        /// </summary>
        static string postingOnlyColumn(bool pInclude, string pSql, string pSqlType)
        {
            if (!pInclude) return "CAST(NULL AS " + pSqlType + ")";
            return pSql;
        }

        /// <summary>
        /// Drops any earlier #CNInvoices, then inserts in chunks of 1000 because SQL Server allows
        /// at most 1000 rows per VALUES list. For example, 2500 IDs give inserts of 1000, 1000 and
        /// 500. An empty list leaves the table empty, and duplicate IDs break the primary key.
        /// </summary>
        static string creditNoteInvoiceTableSQL(List<int> pInvoiceIDs)
        {
            var createSQL = "IF OBJECT_ID('tempdb..#CNInvoices') IS NOT NULL DROP TABLE #CNInvoices; CREATE TABLE #CNInvoices (InvoiceID INT PRIMARY KEY);";
            for (int i = 0; i < pInvoiceIDs.Count; i += 1000)
            {
                createSQL += " INSERT INTO #CNInvoices (InvoiceID) VALUES " + string.Join(",", pInvoiceIDs.Skip(i).Take(1000).Select(id => "(" + id + ")")) + ";";
            }
            // The trailing space lets the caller append the next statement directly.
            return createSQL + " ";
        }

        static string supplierOrderTableSQL(List<string> pOrderNumbers)
        {
            // COLLATE DATABASE_DEFAULT matches the database's collation, so joins between this
            // tempdb column and normal tables do not conflict.
            var createSQL = "IF OBJECT_ID('tempdb..#GRVOrders') IS NOT NULL DROP TABLE #GRVOrders; CREATE TABLE #GRVOrders (OrderKey INT PRIMARY KEY, OrderNumber NVARCHAR(100) COLLATE DATABASE_DEFAULT);";
            for (int i = 0; i < pOrderNumbers.Count; i += 1000)
            {
                // OrderKey is the list position i + j, so the first order of the second batch gets
                // 1000. Quotes are doubled and the N prefix keeps Unicode order numbers intact.
                createSQL += " INSERT INTO #GRVOrders (OrderKey, OrderNumber) VALUES " + string.Join(",", pOrderNumbers.Skip(i).Take(1000).Select((o, j) => "(" + (i + j) + ",N'" + o.Replace("'", "''") + "')")) + ";";
            }
            return createSQL + " ";
        }
        #endregion
    }
}
