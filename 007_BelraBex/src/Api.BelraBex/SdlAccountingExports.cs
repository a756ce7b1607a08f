/*
 * Builds supplier credit-note documents from goods-returned report data, posts them to an
 * accounting web API and records each returned ID as a mapping link. It also maintains the
 * accounting link data in the database. ClearMBO wipes all accounting settings, export markers and
 * mappings in one transaction. ClearLastExport undoes only the newest export. Other members write
 * the cached venue's accounting IDs back, stamp posting dates, save analysis-category mappings and
 * look up the supplier tax type. Every member reads the shared SdlCache.ActiveVenue, and ClearMBO
 * sets it to null once its transaction has committed.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Data;
using System.Net.Http;
using System.Web;
using Wrapper;
using Infrastructure.Common.Structs;
using Ionic.Zip;
using Infrastructure.Common;
using System.Collections.Concurrent;
using Newtonsoft.Json.Converters;
using System.IO.Compression;
using Ionic.Zlib;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Supplier credit notes to Sage
        /// </summary>
        /// <returns>
        /// First Item true for success. False if export failed.
        /// Second Item will be a list of jobjects that contains the successful Sage request messages.
        /// Third item will be a string Message, that will either contain the datamapper error, or the first rejected object
        /// </returns>
        public static async Task<(bool Success, List<JObject> JObjects, string Message)> SupplierCreditNotesNew(AccountingPostData pData, List<PastelMapping> pMappings, AccountingExportStruct pReportData, List<JObject> pObjList, bool pDoPost = true)
        {
            // Collects the error text from the product-mapping step so that it can be returned if
            // that step fails.
            string message = "";
            // When the venue excludes supplier goods-received data, this returns success with the
            // caller's list unchanged. This happens before that list is replaced below.
            if (SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                return (true, pObjList, "");
            JObject docLine = new JObject();
            JObject objClass = new JObject();
            // The caller's list is discarded here. Every later return hands back only the
            // documents built in this call.
            pObjList = new List<JObject>();
            try
            {
                if (pDoPost)
                {
                    // A mapping with a purchase product but neither a non-empty InternalGuid nor a
                    // positive Pastel_InternalID counts as unmapped. Products is then awaited, and
                    // its third item becomes the message. If it fails, the export stops with that
                    // message, or with a default one when the message is empty.
                    if (pMappings.Exists(M => M.Purchase_ProductID > 0 && M.InternalGuid == Guid.Empty && M.Pastel_InternalID <= 0))
                    {
                        var result = await Products(new JArray(), message, true);
                        message = result.Item3;
                        if (!result.Item1)
                        {
                            if (string.IsNullOrEmpty(message))
                                message = "Could not map GRV products";
                            return (false, pObjList, message);
                        }
                    }
                }
                // Each credit note with at least one detail line becomes one document. Notes whose
                // Details are null or empty are skipped without error.
                for (int i = 0; i < pReportData.GRVCreditNotes.Count; i++)
                {
                    if (!SdlCache.ListIsNullOrEmpty(pReportData.GRVCreditNotes[i].Details))
                    {
                        objClass = new JObject();
                        objClass["OrderNumber"] = pReportData.GRVCreditNotes[i].Reference;
                        objClass["Date"] = pReportData.GRVCreditNotes[i].InvoiceDate;
                        // DueDate copies Date and Reference copies OrderNumber. So the document's
                        // Reference carries the credit note's Reference, and InvoiceNumber carries
                        // the credit note's OrderNumber.
                        objClass["DueDate"] = objClass["Date"];
                        objClass["Reference"] = objClass["OrderNumber"];
                        objClass["InvoiceNumber"] = pReportData.GRVCreditNotes[i].OrderNumber;
                        objClass["SupplierId"] = await getSupplierInternalID(pReportData.GRVCreditNotes[i].SupplierID, pReportData.GRVCreditNotes[i].AccID);
                        objClass["SupplierGuid"] = await getInternalGUID("AccountID", pReportData.GRVCreditNotes[i].AccID.ToString(), true);
                        objClass["SupplierName"] = pReportData.GRVCreditNotes[i].SupplierName;
                        objClass["AccountNumber"] = pReportData.GRVCreditNotes[i].SupplierCode;
                        // When a supplier code is present, it overwrites the supplier name. The
                        // name is only used when the code is empty.
                        if (!string.IsNullOrEmpty(objClass["AccountNumber"].ToString()))
                            objClass["SupplierName"] = objClass["AccountNumber"];
                        objClass["DeliveryFee"] = pReportData.GRVCreditNotes[i].DeliveryFee;
                        objClass["Discount"] = pReportData.GRVCreditNotes[i].Discount;
                        // Looks up an ID already recorded for this credit note's reference. A
                        // positive value means it was linked by an earlier post.
                        long lReference = await getSageID(pReportData.GRVCreditNotes[i].Reference, "OrderNumber", pReportData.GRVCreditNotes[i].CreditnoteID);
                        // A document is built when previewing, when the accounting system is not
                        // 1, or when no earlier ID exists. So with system 1 and posting, credit
                        // notes that are already linked are skipped entirely.
                        if (!pDoPost || SdlCache.ActiveVenue.AccountingSystem != 1 || lReference <= 0)
                        {
                            // ID carries the earlier reference when positive and 0 otherwise. Both
                            // values travel with the document into the save request.
                            objClass["ID"] = lReference > 0 ? lReference : 0;
                            objClass["InternalGuid"] = await getInternalGuid(pReportData.GRVCreditNotes[i].Reference, "OrderNumber");
                            objClass["Inclusive"] = true;
                            // CreditNoteID is kept on the document because the posting loop reads
                            // it back to write the mapping link.
                            objClass["CreditNoteID"] = pReportData.GRVCreditNotes[i].CreditnoteID;
                            JArray lines = new JArray();
                            for (int j = 0; j < pReportData.GRVCreditNotes[i].Details.Count; j++)
                            {
                                // Mappings are matched only by purchase product ID. A detail with
                                // ProductID of 0 or less matches nothing and triggers the abort
                                // below.
                                List<PastelMapping> lMappings = pMappings.Where(M =>
                                {
                                    if (pReportData.GRVCreditNotes[i].Details[j].ProductID > 0)
                                    {
                                        if (M.Purchase_ProductID == pReportData.GRVCreditNotes[i].Details[j].ProductID)
                                            return true;
                                    }
                                    return false;
                                }).ToList();
                                // One unmapped detail aborts the whole export and returns the
                                // documents built so far. Nothing has been posted yet, because
                                // posting starts only after every document is built.
                                if (SdlCache.ListIsNullOrEmpty(lMappings))
                                    return (false, pObjList, "Could not post data, GlAccount not mapped to accounting system");
                                // Net line value is UnitPrice times the units kept (received minus
                                // returned), with Discount added. Example: price 10, received 5,
                                // returned 2, discount 1 gives 10 × 3 + 1 = 31.
                                decimal dBeforeTax = pReportData.GRVCreditNotes[i].Details[j].UnitPrice * (pReportData.GRVCreditNotes[i].Details[j].UnitsReceived - pReportData.GRVCreditNotes[i].Details[j].UnitsReturned) + pReportData.GRVCreditNotes[i].Details[j].Discount;
                                // Gross is net times (100 + rate) / 100. Example: 31 at 15% gives
                                // 31 × 1.15 = 35.65.
                                decimal dAfterTax = dBeforeTax * (decimal)((100 + pReportData.GRVCreditNotes[i].Details[j].TaxPercentage) / 100);
                                // Gross is computed from the unrounded net, then both are rounded
                                // to 2 places with midpoint away from zero. Tax is the difference
                                // of the rounded values, so Exclusive + Tax always equals Total.
                                // Example: 35.65 − 31.00 = 4.65.
                                dAfterTax = Math.Round(dAfterTax, 2, MidpointRounding.AwayFromZero);
                                dBeforeTax = Math.Round(dBeforeTax, 2, MidpointRounding.AwayFromZero);
                                docLine = new JObject();
                                // Each detail becomes one line with quantity 1, so the unit prices
                                // below equal the line totals.
                                docLine["LineType"] = 1;
                                docLine["Description"] = lMappings[0].GLAccountDescription;
                                docLine["Quantity"] = 1;
                                docLine["SelectionId"] = lMappings[0].Pastel_InternalID;
                                docLine["SelectionGuid"] = lMappings[0].InternalGuid;
                                docLine["GLAccount"] = lMappings[0].GLAccount;
                                docLine["Total"] = dAfterTax;
                                docLine["UnitPriceInclusive"] = docLine["Total"];
                                docLine["Exclusive"] = dBeforeTax;
                                docLine["UnitPriceExclusive"] = docLine["Exclusive"];
                                docLine["Tax"] = dAfterTax - dBeforeTax;
                                // Zero-tax settings are the default. They are only replaced when
                                // Tax is positive. A negative line, where more units were returned
                                // than received, keeps the zero-tax codes while still carrying its
                                // negative Tax amount.
                                docLine["TaxPercentageNonDivided"] = 0;
                                docLine["TaxPercentage"] = 0;
                                docLine["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                docLine["TaxTypeCode"] = "NONE";
                                docLine["TaxID"] = -1;
                                if ((decimal)docLine["Tax"] > 0)
                                {
                                    docLine["TaxPercentageNonDivided"] = pReportData.GRVCreditNotes[i].Details[j].TaxPercentage;
                                    // TaxPercentage holds the rate as a fraction and
                                    // TaxPercentageNonDivided holds the whole number. Example: 15
                                    // is stored as 0.15 and 15.
                                    docLine["TaxPercentage"] = pReportData.GRVCreditNotes[i].Details[j].TaxPercentage / 100;
                                    docLine["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
                                    // The tax type is chosen by getTaxTypeID from the mapped
                                    // supplier tax type returned by getSupplierTaxTypeID and the
                                    // line's whole-number rate. This means one database lookup for
                                    // each taxed line.
                                    docLine["TaxTypeId"] = getTaxTypeID(await getSupplierTaxTypeID(), Convert.ToDouble(docLine["TaxPercentageNonDivided"]));
                                    docLine["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;
                                }
                                lines.Add(docLine);
                            }
                            objClass["Lines"] = lines;
                            pObjList.Add(objClass);
                        }
                    }
                }
                // Documents are posted only when pDoPost is set and the accounting system is not
                // 2. For system 2 the built list is returned without being sent.
                if (pDoPost && SdlCache.ActiveVenue.AccountingSystem != 2)
                {
                    foreach (JObject obj in pObjList)
                    {
                        string result = "";
                        // Each document goes through fixSageQTYBug and is then saved to
                        // SupplierInvoice/Save under this export ID. The first failure returns its
                        // response text at once. Documents posted before it stay posted and
                        // linked.
                        var webResponse = await getWebResponse("SupplierInvoice/Save", fixSageQTYBug(obj), result, pData.ExportID);
                        bool success = webResponse.Item1;
                        result = webResponse.Item2;
                        if (!success)
                            return (false, pObjList, result);
                        // The response body is parsed as JSON. Its ID becomes the
                        // Pastel_InternalID link for this order number and credit note, which lets
                        // getSageID find it on a later run.
                        objClass = JObject.Parse(result);
                        var parameters = initStruct();
                        parameters.UpdateFieldName = "Pastel_InternalID";
                        parameters.Pastel_InternalID = (long)objClass["ID"];
                        parameters.OrderNumber = obj["OrderNumber"].ToString();
                        parameters.GRV_CreditNoteID = (int)obj["CreditNoteID"];
                        // If writing the link fails, the export stops. The document has already
                        // been saved remotely at this point.
                        if (!await addLink(parameters))
                        {
                            message = "Could not map object";
                            return (false, pObjList, message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and returned as a failed result with its message.
                // Nothing is rethrown to the caller.
                message = ex.Message;
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Other, "", ex);
                return (false, pObjList, message);
            }
            return (true, pObjList, "");
        }

        /// <summary>
        /// Returns a new, empty list on every call.
        /// </summary>
        public static List<BankTransaction> GetBankTransactions()
        {
            return new List<BankTransaction>();
        }

        /// <summary>
        /// Resets all accounting export state in a single transaction. It clears venue accounting
        /// IDs, clears export markers on transactions, invoices and goods records, deletes all
        /// mappings and export records, and resets month-end and sales-recon export dates. If any
        /// statement fails, everything is rolled back and the error is rethrown.
        /// </summary>
        public static async Task ClearMBO()
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DbTransaction tran = await DB.BeginTransaction();
                    try
                    {
                        // This statement has no WHERE clause, so every row in SdVenues loses its
                        // accounting IDs, Guids and tax codes, not just the active venue.
                        string sqlText = @"UPDATE SdVenues SET
PastelCompanyID = NULL,
PastelCreateItemID = NULL,
PastelCashSaleID = NULL,
PastelSupplierItemID = NULL,
PastelCustomerCatCash = NULL,
PastelCustomerCatGuest = NULL,
PastelCustomerCatCompany = NULL,
PastelGuestControlID = NULL,
PastelZeroTaxItemID = NULL,
PastelAccommodationTaxItemID = NULL,
PastelCashSaleGuid= NULL,
PastelCreateItemGuid= NULL,
PastelSupplierItemGuid= NULL,
PastelDebtorControlGuid= NULL,
PastelAccommodationTaxItemCode= NULL,
PastelPayoutSuppAccountID= NULL,
PastelSupDiscID= NULL,
PastelDeliveryID= NULL,
PastelSupDiscGuid= NULL,
PastelDeliveryGuid= NULL,
PastelDepositID= NULL,
PastelDepositGuid= NULL,
PastelRCDepositID= NULL,
PastelCatDeposit= NULL,
AccountingAnalysisTypeID= NULL,
PastelPurchasesTaxItemCode= NULL,
PastelPurchasesTaxItemID=NULL,
PastelLongStayTaxItemCode=NULL,
PastelLongStayTaxItemID=NULL,
PastelExpensesTaxItemCode=NULL,
PastelExpensesTaxItemID=NULL";
                        DB.CreateCommand(sqlText, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();

                        // Clears TaxTypeID along with the export marker, so exported transactions
                        // also lose their assigned tax type.
                        sqlText = @"UPDATE SdTransactions SET TaxTypeID = NULL, Pastel_ExportID = NULL";
                        DB.CreateCommand(sqlText, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();

                        sqlText = @"UPDATE SxInvoiceTransaction SET Pastel_ExportID = NULL";
                        DB.CreateCommand(sqlText, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();

                        sqlText = @"UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID = NULL";
                        DB.CreateCommand(sqlText, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();

                        sqlText = @"UPDATE SdlGoodsReturnedDetail SET Pastel_ExportID = NULL";
                        DB.CreateCommand(sqlText, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();

                        sqlText = @"UPDATE SdInvoices SET Pastel_ExportID = NULL";
                        DB.CreateCommand(sqlText, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();

                        // Mappings and export records are deleted in the same transaction as the
                        // marker resets. Either all of them change or none do.
                        sqlText = @"DELETE FROM SdlPastelMappings";
                        DB.CreateCommand(sqlText, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();

                        sqlText = @"DELETE FROM SdlAccountingExports";
                        DB.CreateCommand(sqlText, tran);

                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        // Month-end and sales-recon records also get their pending deposit
                        // allocation reset, not just their export date.
                        sqlText = $"UPDATE SdlMonthEnds SET DateExported = NULL, DepStillToAllocate = null";
                        DB.CreateCommand(sqlText, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        sqlText = $"UPDATE SdSalesRecon SET DateExported = NULL, DepStillToAllocate = null";
                        DB.CreateCommand(sqlText, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        // Commit happens only after all ten statements have run without error.
                        tran.Commit();
                    }
                    catch
                    {
                        // Rollback undoes every statement above. The original exception is then
                        // rethrown to the outer handler, which logs it and wraps it.
                        if (tran != null)
                            tran.Rollback();
                        throw;
                    }
                    finally
                    {
                        tran?.Dispose();
                    }
                }
                // The cached venue is cleared only after a successful commit. On failure the
                // exception skips this line, so the cache keeps its values.
                SdlCache.ActiveVenue = null;
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Other, "", ex);
                throw new Exception("Could not update export info", ex);
            }
        }

        /// <summary>
        /// Undoes the newest accounting export and returns its ID. It returns -1 when no row could
        /// be read. IDs of 0 or less cause no changes.
        /// </summary>
        public static async Task<int> ClearLastExport(int pActiveUserID = -1)
        {
            int iExportID = -1;
            string sqlText = "";
            DbTransaction trans = null;
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    trans = await DB.BeginTransaction();
                    // MAX over the export table picks the most recent export, assuming IDs
                    // increase with each export.
                    sqlText = "SELECT MAX(AccountingExportID) FROM SdlAccountingExports WITH (NOLOCK)";
                    DB.CreateCommand(sqlText, trans);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            iExportID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                    if (iExportID > 0)
                    {
                        // When the newest export is 1, the statements run without filters. Every
                        // marker and every export record is cleared, not only those stamped with
                        // 1.
                        if (iExportID == 1)
                        {
                            sqlText = @"UPDATE SdTransactions SET TaxTypeID = NULL, Pastel_ExportID = NULL;";
                            sqlText += "UPDATE SxInvoiceTransaction SET Pastel_ExportID = NULL;";
                            sqlText += "UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID = NULL;";
                            sqlText += "UPDATE SdlGoodsReturnedDetail SET Pastel_ExportID = NULL;";
                            sqlText += "UPDATE SdInvoices SET Pastel_ExportID = NULL;";
                            sqlText += "DELETE FROM SdlAccountingExports;";
                            DB.CreateCommand(sqlText, trans);
                            DB.SetCommandTimeout(0);
                            // The batch is committed only when it reports affected rows. A batch
                            // that changed nothing is rolled back, and both outcomes are logged
                            // with the export ID.
                            if (await DB.ExecuteNonQuery() > 0 && trans != null)
                            {
                                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Close=" + iExportID + " Commit");
                                // An activity entry is recorded only when a positive user ID is
                                // given, and it is written before the commit.
                                if (pActiveUserID > 0)
                                    await SdlActivityLog.AddActivity("User reversed accounting close", ActivityCategory.Report, -1, pActiveUserID);
                                trans.Commit();
                            }
                            else
                            {
                                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Close=" + iExportID + " Rollback");
                                trans.Rollback();
                            }
                        }
                        else
                        {
                            // Otherwise only rows stamped with this export ID are cleared, and
                            // only its export record is deleted. Example: with exports 6 and 7, a
                            // call clears 7 and a second call clears 6, peeling exports off from
                            // newest to oldest.
                            sqlText = @"UPDATE SdTransactions SET TaxTypeID = NULL, Pastel_ExportID = NULL WHERE Pastel_ExportID=" + iExportID + ";";
                            sqlText += "UPDATE SxInvoiceTransaction SET Pastel_ExportID = NULL WHERE Pastel_ExportID=" + iExportID + ";";
                            sqlText += "UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID = NULL WHERE Pastel_ExportID=" + iExportID + ";";
                            sqlText += "UPDATE SdlGoodsReturnedDetail SET Pastel_ExportID = NULL WHERE Pastel_ExportID=" + iExportID + ";";
                            sqlText += "UPDATE SdInvoices SET Pastel_ExportID = NULL WHERE Pastel_ExportID=" + iExportID + ";";
                            sqlText += "DELETE FROM SdlAccountingExports WHERE AccountingExportID=" + iExportID + ";";
                            DB.CreateCommand(sqlText, trans);
                            DB.SetCommandTimeout(0);
                            if (await DB.ExecuteNonQuery() > 0 && trans != null)
                            {
                                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Close=" + iExportID + " Commit");
                                if (pActiveUserID > 0)
                                    await SdlActivityLog.AddActivity("User reversed accounting close", ActivityCategory.Report, -1, pActiveUserID);
                                trans.Commit();
                            }
                            else
                            {
                                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Close=" + iExportID + " Rollback");
                                trans.Rollback();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Other, "", ex);
                throw new Exception("Could not remove last export", ex);
            }
            finally
            {
                // The transaction is disposed whether it was committed, rolled back, or abandoned
                // by an exception.
                if (trans != null)
                    trans.Dispose();
            }
            // The export ID found is returned even when the batch was rolled back, so a caller
            // cannot tell from this value alone whether anything changed.
            return iExportID;
        }




        /// <summary>
        /// Writes the cached venue's accounting IDs, Guids and tax codes back to its SdVenues row.
        /// It returns without doing anything when no venue is cached.
        /// </summary>
        private static async Task saveVenueDetail()
        {
            if (SdlCache.ActiveVenue == null)
                return;
            string sqlText = "";
            try
            {
                // ID fields are rendered with DBUtils.SQLSetIDLongStr and text fields with
                // DBUtils.SQLString. Guid fields are written directly as quoted text.
                sqlText = "UPDATE SdVenues SET ";
                //MBO
                sqlText += "PastelCashSaleID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCashSaleID) + ",PastelCreateItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCreateItemID) + "," +
                    "PastelSupplierItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelSupplierItemID) + ",PastelCustomerCatCash=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCustomerCatCash) + "," +
                    "PastelCustomerCatGuest=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCustomerCatGuest) + ",PastelCustomerCatCompany=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCustomerCatCompany) + "," +
                    "PastelGuestControlID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelGuestControlID) + ",PastelZeroTaxItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelZeroTaxItemID) + "," +
                    "PastelAccommodationTaxItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelAccommodationTaxItemID) + ",PastelPayoutSuppAccountID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelPayoutSuppAccountID) + "," +
                    "PastelSupDiscID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelSupDiscID) + ",PastelDeliveryID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelDeliveryID) + "," +
                    "PastelDepositID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelDepositID) + ",PastelCatDeposit=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCatDeposit) + "," +
                    "PastelRCDepositID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelRCDepositID);
                //API
                sqlText += ",PastelCashSaleGuid='" + SdlCache.ActiveVenue.PastelCashSaleGuid.ToString() + "',PastelCreateItemGuid='" + SdlCache.ActiveVenue.PastelCreateItemGuid.ToString() + "'," +
                    "PastelSupplierItemGuid='" + SdlCache.ActiveVenue.PastelSupplierItemGuid.ToString() + "',PastelDebtorControlGuid='" + SdlCache.ActiveVenue.PastelDebtorControlGuid.ToString() + "'," +
                    "PastelAccommodationTaxItemCode=" + DBUtils.SQLString(SdlCache.ActiveVenue.PastelAccommodationTaxItemCode) +
                    ",PastelSupDiscGuid='" + SdlCache.ActiveVenue.PastelSupDiscGuid.ToString() + "',PastelDeliveryGuid='" + SdlCache.ActiveVenue.PastelDeliveryGuid.ToString() + "'," +
                    "PastelDepositGuid='" + SdlCache.ActiveVenue.PastelDepositGuid.ToString() + "'" +
                    ",AccountingAnalysisTypeID=" + DBUtils.SQLString(SdlCache.ActiveVenue.AccountingAnalysisTypeID) +
                    ",PastelPurchasesTaxItemCode=" + DBUtils.SQLString(SdlCache.ActiveVenue.PastelPurchasesTaxItemCode) +
                    ",PastelPurchasesTaxItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelPurchasesTaxItemID) +
                    ",PastelLongStayTaxItemCode=" + DBUtils.SQLString(SdlCache.ActiveVenue.PastelLongStayTaxItemCode) +
                    ",PastelLongStayTaxItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelLongStayTaxItemID) +
                    ",PastelExpensesTaxItemCode=" + DBUtils.SQLString(SdlCache.ActiveVenue.PastelExpensesTaxItemCode) +
                    ",PastelExpensesTaxItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelExpensesTaxItemID);
                // Only the active venue's row is updated. Compare ClearMBO, which resets every
                // venue.
                sqlText += " WHERE VenueID=" + SdlCache.ActiveVenue.VenueID;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlText);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown wrapped, so callers must handle the exception.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Other, "", ex);
                throw new Exception("Could not update venue info", ex);
            }
        }

        /// <summary>
        /// Stamps the current date on one record: the accounting export, the sales recon or the
        /// month end, chosen by pAccountingType and identified by pExportID.
        /// </summary>
        public static async Task SavePostingDate(int pExportID, ReportAccountingType pAccountingType)
        {
            string sqlText = "";
            try
            {
                switch (pAccountingType)
                {
                    case ReportAccountingType.AccountingExport:
                        sqlText = "UPDATE SdlAccountingExports SET DateExported=@DatePosted WHERE AccountingExportID=" + pExportID;
                        break;
                    case ReportAccountingType.SalesRecon:
                        sqlText = "UPDATE SdSalesRecon SET DateExported=@DatePosted WHERE SalesReconID=" + pExportID;
                        break;
                    case ReportAccountingType.MonthEnd:
                        sqlText = "UPDATE SdlMonthEnds SET DateExported=@DatePosted WHERE MonthEndID=" + pExportID;
                        break;
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlText);
                    DB.SetCommandTimeout(0);
                    // The date comes from Methods.GetCurrentDate and is passed as a parameter
                    // rather than concatenated into the SQL.
                    DB.AddParameter("@DatePosted", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Other, "", ex);
                throw new Exception("Could not update export info", ex);
            }
        }

        /// <summary>
        /// Saves revenue-centre codes first. Then, for accounting systems 1 and 2, it writes one
        /// mapping link per analysis category. It keeps going after a failed link and reports false
        /// with a message. An empty or null list returns true with an empty message.
        /// </summary>
        public static async Task<(bool Success, String Message)> SaveAnalysisMappings(List<AnalysisCategory> pMappings, int pAccountingSystem)
        {
            bool allSaved = true;
            string message = string.Empty;

            if (!SdlCache.ListIsNullOrEmpty(pMappings))
            {
                await SdlGLCode.SaveRevenueCentreCodes(pMappings);

                if (SdlCache.ActiveVenue.AccountingSystem == 2 || SdlCache.ActiveVenue.AccountingSystem == 1)
                {
                    for (int i = 0; i < pMappings.Count; i++)
                    {
                        var parameters = initStruct();
                        // A non-empty InternalGUID takes priority over ID. Guid.Parse throws on
                        // malformed text, and nothing in this method catches that.
                        if (!string.IsNullOrEmpty(pMappings[i].InternalGUID))
                        {
                            parameters.InternalGuid = Guid.Parse(pMappings[i].InternalGUID);
                            parameters.UpdateFieldName = "InternalGuid";
                        }
                        else if (pMappings[i].ID > 0)
                        {
                            parameters.Pastel_InternalID = pMappings[i].ID;
                            parameters.UpdateFieldName = "Pastel_InternalID";
                        }
                        else
                        {
                            // A category with neither a Guid nor a positive ID loses any existing
                            // link for its revenue centre and is skipped.
                            bool lValid = await DBUtils.Exists("SdlPastelMappings", " WHERE PosRevenueID=" + pMappings[i].PosRevenueID);
                            if (lValid)
                                await removeRevCentreLink(pMappings[i].PosRevenueID);
                            continue;
                        }
                        parameters.PosRevenueID = pMappings[i].PosRevenueID;
                        // The category Description is stored in the link's GLAccount field.
                        parameters.GLAccount = pMappings[i].Description;

                        if (await addLink(parameters) == false)
                        {
                            message = "Could not map AnalysisCategory object";
                            allSaved = false;
                        }
                    }
                }
            }
            return (allSaved, message);
        }

        /// <summary>
        /// Returns the mapped internal ID of the first mapping row whose taxID equals the venue's
        /// supplier tax ID. It returns 0 when no row matches or when the query fails, and failures
        /// are logged rather than thrown.
        /// </summary>
        public static async Task<long> getSupplierTaxTypeID()
        {
            long lReference = 0;
            try
            {
                string sqlText = "SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.taxID=" + SdlCache.ActiveVenue.PastelSupplierTaxID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlText);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            lReference = await DB.SQLGetLongId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Other, "", ex);
            }
            return lReference;
        }

    }
}
