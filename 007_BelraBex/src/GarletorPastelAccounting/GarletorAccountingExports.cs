/*
 * Builds supplier-invoice documents from goods-received headers and posts them one at a time to an
 * accounting web API. SupplierInvoices reads the headers in one query and turns each into a
 * JObject. Each document gets a Lines array of GL detail lines plus optional delivery-fee and
 * discount lines. Detail lines come either from one query per order or from a single batched query
 * in addSupplierInvoiceDetailLines; both paths shape each row through buildSupplierInvoiceLine.
 * PostSupplierInvoices then sends each document and records the returned ID against its order
 * number, stopping at the first failure.
 */
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrintingService;
using Logging;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
    using DatabaseHandlers.DatabaseInterface;

    namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns a success flag, the built documents and a message; on an exception the error is
        /// logged and the flag is false, with whatever documents were built so far.
        /// </summary>
        public static async Task<(bool, List<JObject> pObjList, string)> SupplierInvoices
            (bool pDoPost, List<JObject> pObjList, int pStartExportID, int pExportID, Int32 pAccountID = -1, bool pBatchLineQueries = false)
        {
            // Posting runs must build each order's lines with its own query, so combining posting
            // with batched line queries is rejected before any state is touched.
            if (pDoPost && pBatchLineQueries)
                throw new ArgumentException("Posting must not batch line queries.", nameof(pBatchLineQueries));

            // Stores the posting flag in the shared static field mIsPost before any query is
            // built.
            mIsPost = pDoPost;
            string message = "";

            JObject docLine = new JObject();
            JObject objClass = new JObject();
            // The incoming list is replaced by a new one, so callers read the documents from the
            // returned tuple, not from the list they passed in.
            pObjList = new List<JObject>();
            string activeSQL = "";
            List<JObject> pendingLineHeaders = new List<JObject>();
            long? cachedSupplierTaxTypeID = null;

            try
            {
                string contactsTableName = GarletorCache.GetSharedTableName("SdContacts");
                string accountsTableName = GarletorCache.GetSharedTableName("SdAccounts");

                // Build headers only; optionally build all lines in one follow-up query to avoid N+1 DB roundtrips.
                activeSQL =
                    " WITH TM AS (SELECT GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.TaxID=" + GarletorCache.ActiveVenue.PastelSupplierTaxID + ") " +
                    "SELECT GH.OrderNumber,DateTimeReceived,InvoiceNumber,AM.Pastel_Supplier_InternalID,OM.Pastel_InternalID,InvoiceAmount,InvTaxTotal,InvoiceTaxPerc,TM.Pastel_InternalID,A.AccountNumber,GH.SupplierID,DeliveryCost,DiscountAmount,AM.InternalGuid,OM.InternalGuid,GH.SupplierID,A.Name,DeliveryCostTaxAmount,DiscountIncTax " +
                    "FROM GarletorGoodsReceivedHeader GH WITH (NOLOCK) LEFT JOIN TM WITH (NOLOCK) ON 1=1 " +
                    "LEFT JOIN " + accountsTableName + " A WITH (NOLOCK) ON A.AccountID = GH.SupplierID " +
                    "LEFT JOIN GarletorPastelMappings AM WITH (NOLOCK) ON AM." + (GarletorCache.ActiveVenue.AccountingSystem == 2 ? "InternalGuid" : "Pastel_Supplier_InternalID") + " IS NOT NULL AND AM.AccountID=GH.SupplierID " +
                    "LEFT JOIN GarletorPastelMappings OM WITH (NOLOCK) ON OM." + (GarletorCache.ActiveVenue.AccountingSystem == 2 ? "InternalGuid" : "Pastel_InternalID") + " IS NOT NULL AND OM.OrderNumber=GH.OrderNumber AND OM.GRV_CreditNoteID IS NULL " +
                    "WHERE GH.SupplierID IS NOT NULL AND GH.SupplierID <> " + GarletorCache.ActiveVenue.AccountID + (pAccountID > 0 ? " AND GH.SupplierID=" + pAccountID : "") + " AND " +
                    getIDString("GH", pStartExportID, pExportID);

                // Only posting runs add the exludeUploaded clause, keyed on the header's order
                // number with GRV_CreditNoteID NULL, matching the OM join's exclusion of
                // credit-note mappings.
                if (pDoPost)
                    activeSQL += exludeUploaded("OrderNumber", "GH.OrderNumber", "GRV_CreditNoteID", "NULL");

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {

                    DB.CreateCommand(activeSQL);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Column 10 is the supplier ID; rows whose supplier is the venue's own
                            // account are skipped, repeating the SQL filter on the same account.
                            if (await DB.SQLGetId(SQLdta, 10) == GarletorCache.ActiveVenue.AccountID)
                                continue;

                            objClass = new JObject();
                            string orderNumber = await DB.SQLGetString(SQLdta, 0);
                            // Headers without an order number produce no document, since the order
                            // number keys the line queries and the posted mapping.
                            if (!string.IsNullOrEmpty(orderNumber))
                            {

                                long externalID;
                                decimal deliveryFee;
                                decimal discount;

                                objClass["OrderNumber"] = orderNumber;
                                objClass["Date"] = await DB.SQLGetDateTime(SQLdta, 1);
                                objClass["DueDate"] = objClass["Date"];
                                objClass["Reference"] = objClass["OrderNumber"];
                                objClass["InvoiceNumber"] = await DB.SQLGetString(SQLdta, 2);
                                objClass["SupplierId"] = await DB.SQLGetLongId(SQLdta, 3);
                                objClass["AccID"] = await DB.SQLGetId(SQLdta, 15);
                                objClass["SupplierName"] = await DB.SQLGetString(SQLdta, 16);
                                objClass["AccountNumber"] = await DB.SQLGetString(SQLdta, 9);

                                // A non-empty account number replaces the supplier name from
                                // column 16.
                                if (!string.IsNullOrEmpty(objClass["AccountNumber"].ToString()))
                                    objClass["SupplierName"] = objClass["AccountNumber"];

                                objClass["DeliveryFee"] = await DB.SQLGetDecimal(SQLdta, 11);
                                // The stored discount amount is negated so the discount line
                                // reduces the invoice; a stored 10.00 becomes -10.00.
                                objClass["Discount"] = await DB.SQLGetDecimal(SQLdta, 12) * -1;
                                externalID = await DB.SQLGetLongId(SQLdta, 4);

                                // Column 4 is the existing mapped ID for this order; any value
                                // that is not positive is sent as 0.
                                objClass["ID"] = externalID > 0 ? externalID : 0;
                                objClass["SupplierGuid"] = await DB.SQLGetGuid(SQLdta, 13);
                                objClass["InternalGuid"] = await DB.SQLGetGuid(SQLdta, 14);
                                objClass["DeliveryFeeTax"] = await DB.SQLGetDecimal(SQLdta, 17);
                                objClass["DiscountIncTax"] = await DB.SQLGetBoolean(SQLdta, 18);

                                objClass["Inclusive"] = true;

                                JArray lines = new JArray();
                                // In batch mode the header is queued and its Lines array, attached
                                // below, is filled later; the same JObject is also added to
                                // pObjList, so the later inserts show up in the returned list.
                                if (pBatchLineQueries)
                                {
                                    pendingLineHeaders.Add(objClass);
                                }
                                else
                                {
                                    // Sums UnitPrice times NumUnitsReceived plus Discount,
                                    // treating nulls as 0, per GL account, tax percentage and
                                    // product mapping; single quotes in the order number are
                                    // doubled for the SQL literal.
                                    activeSQL = "SELECT D.OrderNumber,G.GLAccount,G.GLAccountDescription, D.TaxPerc, SUM((ISNULL(D.UnitPrice,0) * (ISNULL(D.NumUnitsReceived,0))) + ISNULL(D.Discount,0)),M.Pastel_InternalID,M.InternalGuid FROM GarletorGoodsReceivedDetail D WITH (NOLOCK) LEFT OUTER JOIN GarletorGLCodes G WITH (NOLOCK) ON G.Purchase_ProductID = D.ProductID LEFT JOIN GarletorPastelMappings M WITH (NOLOCK) ON M.Purchase_ProductID=G.Purchase_ProductID AND M.CloseID IS NULL WHERE D.OrderNumber IS NOT NULL AND D.OrderNumber = '" + orderNumber.Replace("'", "''") + "' GROUP BY D.OrderNumber, G.GLAccount, G.GLAccountDescription, D.TaxPerc,M.Pastel_InternalID,M.InternalGuid";
                                    DB.CreateCommand(activeSQL);
                                    DB.SetCommandTimeout(0);
                                    using (DbDataReader SQLdata = await DB.ExecuteReader())
                                    {
                                        while (await SQLdata.ReadAsync())
                                        {
                                            lines.Add(await buildSupplierInvoiceLine(DB, SQLdata));
                                        }
                                    }
                                }

                                // The fee is rounded to 2 decimals away from zero, and a fee that
                                // rounds to 0 adds no delivery line.
                                deliveryFee = Math.Round(Utils.JsonExtensions.GetValue<decimal>(objClass["DeliveryFee"]), 2, MidpointRounding.AwayFromZero);
                                if (deliveryFee != 0)
                                {
                                    decimal deliveryFeeTax = Math.Round(Utils.JsonExtensions.GetValue<decimal>(objClass["DeliveryFeeTax"]), 2, MidpointRounding.AwayFromZero);

                                    docLine = new JObject();
                                    docLine["LineType"] = 1;
                                    docLine["Description"] = GarletorCache.ActiveVenue.PastelDeliveryDescription;
                                    docLine["Quantity"] = 1;
                                    docLine["SelectionId"] = GarletorCache.ActiveVenue.PastelDeliveryID;
                                    docLine["SelectionGuid"] = GarletorCache.ActiveVenue.PastelDeliveryGuid;
                                    docLine["GLAccount"] = GarletorCache.ActiveVenue.PastelDeliveryCode;
                                    docLine["Total"] = deliveryFee;
                                    docLine["UnitPriceInclusive"] = docLine["Total"];
                                    // The fee is tax-inclusive, so the exclusive amount is fee
                                    // minus tax; a fee of 115.00 with 15.00 tax gives 100.00
                                    // exclusive.
                                    docLine["Exclusive"] = deliveryFee - deliveryFeeTax;
                                    docLine["UnitPriceExclusive"] = docLine["Exclusive"];
                                    docLine["Tax"] = deliveryFeeTax;
                                    docLine["TaxPercentageNonDivided"] = 0;
                                    docLine["TaxPercentage"] = 0;
                                    docLine["TaxTypeId"] = GarletorCache.ActiveVenue.PastelZeroTaxItemID;
                                    docLine["TaxTypeCode"] = "NONE";
                                    docLine["TaxID"] = -1;

                                    // Zero-tax defaults stay unless the delivery tax is positive;
                                    // then the percentage comes from calcTaxPercentage over tax
                                    // and fee, and TaxPercentage holds it divided by 100.
                                    if (((decimal)docLine["Tax"]) > 0)
                                    {
                                        double taxPerc = SdhTransaction.calcTaxPercentage(deliveryFeeTax, deliveryFee);
                                        docLine["TaxPercentageNonDivided"] = taxPerc;
                                        docLine["TaxPercentage"] = taxPerc / 100;
                                        docLine["TaxID"] = GarletorCache.ActiveVenue.PastelSupplierTaxID;
                                        docLine["TaxTypeId"] = getTaxTypeID(await getSupplierTaxTypeID(), Convert.ToDouble(docLine["TaxPercentageNonDivided"]));
                                        docLine["TaxTypeCode"] = GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode;
                                    }

                                    lines.Add(docLine);
                                }

                                discount = Math.Round(Utils.JsonExtensions.GetValue<decimal>(objClass["Discount"]), 2, MidpointRounding.AwayFromZero);
                                // A discount that rounds to 0 adds no discount line.
                                if (discount != 0)
                                {
                                    decimal taxPerc = Utils.JsonExtensions.GetValue<decimal>(objClass["InvoiceTaxPerc"]);

                                    decimal discountInclusive = discount;
                                    // When DiscountIncTax is false the whole discount counts as
                                    // exclusive, so discountTax is 0 and the line keeps the
                                    // zero-tax defaults below.
                                    decimal discountExclusive = Utils.JsonExtensions.GetValue<bool>(objClass["DiscountIncTax"]) ? (discount - SdhTaxes.CalcTax(discount, taxPerc)) : discount;
                                    decimal discountTax = discountInclusive - discountExclusive;

                                    docLine = new JObject();
                                    docLine["LineType"] = 1;
                                    docLine["Description"] = GarletorCache.ActiveVenue.PastelSupDiscDescription;
                                    docLine["Quantity"] = 1;
                                    docLine["SelectionId"] = GarletorCache.ActiveVenue.PastelSupDiscID;
                                    docLine["SelectionGuid"] = GarletorCache.ActiveVenue.PastelSupDiscGuid;
                                    docLine["GLAccount"] = GarletorCache.ActiveVenue.PastelSupDiscCode;
                                    docLine["Total"] = discountInclusive;
                                    docLine["UnitPriceInclusive"] = docLine["Total"];
                                    docLine["Exclusive"] = discountExclusive;
                                    docLine["UnitPriceExclusive"] = docLine["Exclusive"];
                                    docLine["Tax"] = discountTax;
                                    docLine["TaxID"] = -1;
                                    docLine["TaxPercentageNonDivided"] = 0;
                                    docLine["TaxPercentage"] = 0;
                                    docLine["TaxTypeId"] = GarletorCache.ActiveVenue.PastelZeroTaxItemID;
                                    docLine["TaxTypeCode"] = "NONE";

                                    // The check is for any non-zero value, not a positive one,
                                    // because the negated discount gives a negative tax.
                                    if (((decimal)docLine["Tax"]) != 0)
                                    {
                                        docLine["TaxPercentageNonDivided"] = taxPerc;
                                        docLine["TaxPercentage"] = (taxPerc / 100);
                                        docLine["TaxID"] = GarletorCache.ActiveVenue.PastelSupplierTaxID;
                                        docLine["TaxTypeId"] = getTaxTypeID(await getSupplierTaxTypeID(), Convert.ToDouble(docLine["TaxPercentageNonDivided"]));
                                        docLine["TaxTypeCode"] = GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode;
                                    }

                                    lines.Add(docLine);
                                }

                                objClass["Lines"] = lines;

                                pObjList.Add(objClass);
                            }
                        }
                    }

                    // The batched line query runs only after the header reader is disposed, so it
                    // is the only open reader on the shared DB handle.
                    if (pBatchLineQueries && pendingLineHeaders.Count > 0)
                    {
                        await addSupplierInvoiceDetailLines(DB, pendingLineHeaders);
                    }
                }
                return (true, pObjList, message);
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
            }
            return (false, pObjList, message);
        }

        /// <summary>
        /// Maps the current row of a line query to a document line; both callers' queries share
        /// this layout, with GL account, description, tax percentage, summed amount, mapping ID and
        /// mapping GUID in columns 1 to 6.
        /// </summary>
        private static async Task<JObject> buildSupplierInvoiceLine(IDatabase pDB, DbDataReader pReader)
        {
            JObject docLine = new JObject();
            double taxPerc;
            decimal line;
            decimal total;

            docLine["LineType"] = 1;
            docLine["Code"] = await pDB.SQLGetString(pReader, 1);
            docLine["Description"] = await pDB.SQLGetString(pReader, 2);
            // Each GL group is sent as one unit whose prices equal the group total.
            docLine["Quantity"] = 1;
            docLine["SelectionId"] = await pDB.SQLGetLongId(pReader, 5);
            docLine["SelectionGuid"] = await pDB.SQLGetGuid(pReader, 6);

            // Column 4 is the tax-exclusive sum from the query; column 3 is the line's tax
            // percentage.
            line = Convert.ToDecimal(DBUtils.SQLGetDouble(pReader[4]));
            taxPerc = DBUtils.SQLGetDouble(pReader[3]);
            // Tax is added by percentage and both amounts are rounded separately: an exclusive sum
            // of 200.004 at 15 gives a total of 230.0046, rounded to 230.00, and an exclusive
            // amount of 200.00.
            total = line * (decimal)((100 + taxPerc) / 100);
            total = Math.Round(total, 2, MidpointRounding.AwayFromZero);
            line = Math.Round(line, 2, MidpointRounding.AwayFromZero);

            docLine["Total"] = total;
            docLine["UnitPriceInclusive"] = docLine["Total"];
            docLine["Exclusive"] = line;
            docLine["UnitPriceExclusive"] = docLine["Exclusive"];
            // Tax is taken from the rounded values, so Exclusive plus Tax always equals Total
            // exactly.
            docLine["Tax"] = total - line;

            docLine["TaxPercentageNonDivided"] = 0;
            docLine["TaxPercentage"] = 0;
            docLine["TaxTypeId"] = GarletorCache.ActiveVenue.PastelZeroTaxItemID;
            docLine["TaxTypeCode"] = "NONE";
            if (((decimal)docLine["Tax"]) > 0)
            {
                docLine["TaxPercentageNonDivided"] = taxPerc;
                docLine["TaxPercentage"] = (taxPerc / 100);
                // Detail lines resolve their tax type from PastelPurchasesTaxItemID, while the
                // delivery and discount lines use the result of getSupplierTaxTypeID.
                docLine["TaxTypeId"] = getTaxTypeID(GarletorCache.ActiveVenue.PastelPurchasesTaxItemID, Convert.ToDouble(docLine["TaxPercentageNonDivided"]));
                docLine["TaxTypeCode"] = GarletorCache.ActiveVenue.PastelPurchasesTaxItemCode;
            }

            return docLine;
        }

        /// <summary>
        /// Fills the Lines arrays of all queued headers with one query instead of one query per
        /// order.
        /// </summary>
        private static async Task addSupplierInvoiceDetailLines(IDatabase pDB, List<JObject> pHeaders)
        {
            // Order numbers are de-duplicated with ordinal comparison and each distinct number
            // gets its list index as an integer key; for example, orders A, B, A give keys A=0 and
            // B=1.
            List<string> orderNumbers = pHeaders
                .Select(h => h["OrderNumber"].ToString())
                .Distinct(StringComparer.Ordinal)
                .ToList();
            Dictionary<string, int> orderKeys = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 0; i < orderNumbers.Count; i++)
            {
                orderKeys[orderNumbers[i]] = i;
            }

            // The query joins #GRVOrders and returns its OrderKey, so the prefix from
            // supplierOrderTableSQL must create that table with OrderNumber and OrderKey values
            // matching the indexes in orderKeys.
            string sql = supplierOrderTableSQL(orderNumbers) +
                "SELECT O.OrderKey,G.GLAccount,G.GLAccountDescription, D.TaxPerc, SUM((ISNULL(D.UnitPrice,0) * (ISNULL(D.NumUnitsReceived,0))) + ISNULL(D.Discount,0)),M.Pastel_InternalID,M.InternalGuid " +
                "FROM GarletorGoodsReceivedDetail D WITH (NOLOCK) INNER JOIN #GRVOrders O ON D.OrderNumber = O.OrderNumber " +
                "LEFT OUTER JOIN GarletorGLCodes G WITH (NOLOCK) ON G.Purchase_ProductID = D.ProductID " +
                "LEFT JOIN GarletorPastelMappings M WITH (NOLOCK) ON M.Purchase_ProductID=G.Purchase_ProductID AND M.CloseID IS NULL " +
                "WHERE D.OrderNumber IS NOT NULL GROUP BY O.OrderKey, D.OrderNumber, G.GLAccount, G.GLAccountDescription, D.TaxPerc,M.Pastel_InternalID,M.InternalGuid";

            Dictionary<int, List<JObject>> linesByOrderKey = new Dictionary<int, List<JObject>>();
            pDB.CreateCommand(sql);
            pDB.SetCommandTimeout(0);
            using (DbDataReader SQLdata = await pDB.ExecuteReader())
            {
                while (await SQLdata.ReadAsync())
                {
                    // Rows are grouped by the key in column 0, so rows for one order keep their
                    // query order within that order's list.
                    int orderKey = await pDB.SQLGetId(SQLdata, 0);
                    if (!linesByOrderKey.ContainsKey(orderKey))
                        linesByOrderKey[orderKey] = new List<JObject>();

                    List<JObject> lineList = linesByOrderKey[orderKey];
                    JObject line = await buildSupplierInvoiceLine(pDB, SQLdata);
                    lineList.Add(line);
                }
            }

            foreach (JObject header in pHeaders)
            {
                List<JObject> linesForHeader;
                // The key lookup always succeeds because orderKeys was built from these same
                // headers; headers with no detail rows keep only their delivery and discount
                // lines.
                if (linesByOrderKey.TryGetValue(orderKeys[header["OrderNumber"].ToString()], out linesForHeader))
                {
                    JArray targetLines = (JArray)header["Lines"];
                    for (int i = 0; i < linesForHeader.Count; i++)
                    {
                        // Inserting at index i puts the detail lines ahead of the delivery and
                        // discount lines, which is the same order the per-order path produces.
                        targetLines.Insert(i, linesForHeader[i].DeepClone());
                    }
                }
            }
        }

        /// <summary>
        /// Posts each built document in turn; only pObjList and pExportID are used in the body.
        /// </summary>
        public static async Task<(bool, string)> PostSupplierInvoices(
            List<JObject> pObjList,
            int pStartExportID,
            int pExportID,
            Int32 pAccountID = -1)
        {
            string message = "";
            JObject res = new JObject();

            try
            {
                foreach (JObject docHeader in pObjList)
                {
                    string response = "";
                    (bool success, string responseText) = await getWebResponse("SupplierInvoice/Save", fixSageQTYBug(docHeader), response, pExportID, false);
                    response = responseText;
                    if (!success) return (false, response);

                    // The response must be JSON with a numeric ID; a parse failure or missing ID
                    // ends in the catch block, which logs the error and returns false.
                    res = JObject.Parse(response);

                    AddLinkStruct AddLinkS = initStruct();
                    AddLinkS.UpdateFieldName = "Pastel_InternalID";
                    AddLinkS.Pastel_InternalID = (long)res["ID"];
                    AddLinkS.OrderNumber = docHeader["OrderNumber"].ToString();
                    // The saved ID is linked to the order number through the Pastel_InternalID
                    // field. Documents posted before a failure stay saved and linked, because no
                    // rollback is attempted.
                    if (!await addLink(AddLinkS))
                        return (false, "Could not map object");
                }
                return (true, message);
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
            }
            
            return (false, message);
        }


    }
}
