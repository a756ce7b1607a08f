/*
 * Posts tax invoices to an accounting web service and records the ID each one receives, builds the
 * SQL batch that fills #TempInvoices with invoice transaction lines, and re-points a product's GL
 * code when its category or sub-category changes. For posting, PostTaxInvoices passes each invoice
 * through fixSageQTYBug, sends it with getWebResponse, and stores the returned ID with addLink.
 * For mapping, the two-argument DoProductMapping checks what changed and calls the five-argument
 * overload. That overload runs updateProdGlCode inside one database transaction, which then calls
 * doInsertPastelMappings. All these paths read venue settings from SdlCache.ActiveVenue:
 * PostSummary shapes the SQL, MapByCategory enables mapping, and VenueID is used for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Logging;
using Infrastructure.Common.Enums;
using Newtonsoft.Json.Linq;
using static BelraBex.SdlCache;
using System.Data.Common;
using Newtonsoft.Json;
using System.Xml.Serialization;
using DatabaseHandlers.DatabaseInterface;
using static BelraBex.SdlAccountingExports;
using System.ComponentModel.Design.Serialization;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Posts invoices one at a time in list order and returns at the first failed post or
        /// failed link with (false, reason). Invoices already handled in that run stay posted and
        /// mapped. An exception, such as a response with no "ID", is logged and returns false with
        /// an empty message.
        /// </summary>
        public static async Task<(bool, string)> PostTaxInvoices(List<JObject> pObjList, int pExportID)
        {
            string message = "";
            JObject postingObject = new JObject();

            try
            {
                // Each object needs a "Lines" array and an "InvoiceID". Invoices with no lines are
                // skipped, so they are neither posted nor mapped.
                foreach (JObject obj in pObjList)
                {
                    //skip if the counts are 0
                    if (obj["Lines"].Count() <= 0)
                        continue;

                    string postingResponse = "";

                    // fixSageQTYBug rewrites the "Lines" of obj in place, so the objects in
                    // pObjList are changed by posting.
                    var (success, webResponse) = await getWebResponse("TaxInvoice/Save", fixSageQTYBug(obj),
                                                                      postingResponse, pExportID);
                    if (success == false)
                        return (false, webResponse);

                    // The response must be a JSON object with a numeric "ID". A parse or cast
                    // failure falls through to the catch block below.
                    postingObject = JObject.Parse(webResponse);

                    //save the mapping updates
                    AddLinkStruct mapStruct = initStruct();
                    // UpdateFieldName names which of the struct's ID fields holds the value,
                    // matching how updateProdGlCode sets it to "Pastel_InternalID" or
                    // "InternalGuid".
                    mapStruct.UpdateFieldName = "Pastel_InternalID";
                    mapStruct.Pastel_InternalID = (Int64)postingObject["ID"];
                    mapStruct.InvoiceID = (int)obj["InvoiceID"];

                    // The link ties the posted document's ID to its InvoiceID, so a failure here
                    // stops the batch even though the invoice was already posted.
                    if (!await addLink(mapStruct))
                        return (false, "Could not map object");
                }
            }
            catch (Exception exception)
            {
                CustomLogger.CreateLog(ActiveVenue.VenueID, LordaliaLogType.Error, "", exception);
                return (false, message);
            }

            return (true, message);
        }

        /// <summary>
        /// Returns one SQL batch. The CTE chain RefundablePaymentTypes, Transactions,
        /// MatchCandidates, BaseResult and CanFees is followed by a single INSERT into
        /// #TempInvoices. CTEs live only for the statement right after them, so the INSERT is
        /// appended to the same string. #TempInvoices must already exist in the session that runs
        /// the batch. Detailed mode inserts one row per transaction with extra columns, while
        /// summary mode groups rows.
        /// </summary>
        private static string getTaxInvoicesSelectSTR(bool pIsDetailedReport, int pStartExportID, int pExportID,
                                                      int pAccountID, bool includeRetainedCredits,
                                                      string pGLCodeJoin, string pTranSelectSTR)
        {

            // The placeholders are {0} (the payment-type constant for refund candidates), {1}
            // (export ID range), {2} (already-uploaded exclusion), {3} (optional account filter),
            // {4}-{8} and {10}-{14} (excluded expense types), {9}/{15} (unallocated/allocated
            // flags), {16} (optional retained-credits clause), {17} (not cancelled), {18} (refund
            // candidates only), {22} (the fixed product ID), and {19}-{21} and {23} (pExportID as
            // upper bound). Because of string.Format, any literal brace added to this SQL must be
            // doubled. In BaseResult the NOT EXISTS keeps only the lowest candidate: with
            // candidates 105 and 110 for one reservation, the row pairs to 105.
            string retVal = string.Format(@"
						;WITH RefundablePaymentTypes AS (SELECT PaymentTypeID  
													FROM SdlPaymentTypes WITH (NOLOCK)
													WHERE ShowRefund = 1)
						,Transactions AS (
											SELECT I.InvoiceID
												,I.DateCreated AS Invoice_DateCreated
												,I.IssueDate
												,I.Comments
												,I.ReservationID
												,I.ContactID
												,I.AccountID
												,I.Pastel_ExportID
												,T.Quantity
												,T.TaxTypeID
												,T.UnitPrice
												,(T.Tax1)
												,(X.Amount) AS InvoicedAmount
												,T.Tax1Perc
												,T.Tax1_TaxID
												,X.IsAllocated
												,T.ReturnedDate
												,CASE 
														WHEN T.PaymentTypeID = {0} AND T.Amount < 0 THEN 1
														WHEN T.PaymentTypeID IS NOT NULL AND R.PaymentTypeID IS NULL THEN 1
														ELSE 0
												 END AS IsRefundCandidate
												,Cancellation_TransactionID
												,X.DateCreated AS DateInvoiced
												,T.DateCreated
												,T.DateEffective
												,T.ProductID
												,T.ExpenseTypeID
												,T.PaymentTypeID
												,T.TransactionID
												,T.BankDate
												,T.LevyID
												,T.MainCategoryID
												,T.MainSubCategoryID
												,T.RevenueCentreID
												,T.TerminalID
												,T.POSTerminalIDs
												,T.Amount
											FROM SdInvoices I WITH (NOLOCK)
											INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.InvoiceID = I.InvoiceID
											INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = X.TransactionID
											LEFT JOIN RefundablePaymentTypes R WITH (NOLOCK) ON R.PaymentTypeID = T.PaymentTypeID
											WHERE {1}
											{2}
											{3}
											AND I.Pastel_ExportID>1
											AND ((T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL)
											OR
											((T.ExpenseTypeID IS NOT NULL)
											AND T.ExpenseTypeID<>{4}
											AND T.ExpenseTypeID<>{5} AND T.ExpenseTypeID<>{6}
											AND T.ExpenseTypeID<>{7} AND T.ExpenseTypeID<>{8}
											AND X.IsAllocated = {9})
											OR
											((T.ExpenseTypeID IS NOT NULL)
											AND T.ExpenseTypeID<>{10}
											AND T.ExpenseTypeID<>{11} AND T.ExpenseTypeID<>{12}
											AND T.ExpenseTypeID<>{13} AND T.ExpenseTypeID<>{14}
											AND X.IsAllocated = {15} AND X.Pastel_ExportID = I.Pastel_ExportID)
											{16}
											) AND T.Cancel_TransactionID IS NULL AND X.IsCancelled={17}
						)
						,MatchCandidates AS (
						SELECT DISTINCT
										ReservationID,
										ISNULL(ContactID, -1) AS ContactID,
										ISNULL(AccountID, -1) AS AccountID,
										TransactionID,
										Pastel_ExportID,
										DateEffective
								FROM Transactions WITH (NOLOCK)
								WHERE IsRefundCandidate = {18} AND Pastel_ExportID <= {19}
						)
						, BaseResult AS (
										SELECT 
										(
											CASE 
													WHEN RT.Cancellation_TransactionID IS NOT NULL THEN RT.Cancellation_TransactionID 
													WHEN (NOT EXISTS (
												SELECT 1 
												FROM MatchCandidates MC2
												WHERE MC2.ReservationID = MC.ReservationID
												AND MC2.ContactID = MC.ContactID
												AND MC2.AccountID = MC.AccountID
												AND MC2.TransactionID < MC.TransactionID
												AND MC2.Pastel_ExportID <= {20}
												)) THEN MC.TransactionID 
											END
										) AS Cancellation_TransactionID
										,RT.TransactionID
										,RT.Pastel_ExportID
										,ISNULL(MC.DateEffective, CT.DateEffective) AS DateEffective
										FROM Transactions RT  WITH (NOLOCK)
										LEFT JOIN MatchCandidates MC WITH (NOLOCK)
														ON MC.ReservationID = RT.ReservationID
														AND MC.ContactID = ISNULL(RT.ContactID, -1)
														AND MC.AccountID = ISNULL(RT.AccountID, -1)
														AND MC.Pastel_ExportID <= {21}
										LEFT JOIN SdTransactions CT WITH (NOLOCK) ON CT.TransactionID=RT.Cancellation_TransactionID
										WHERE RT.ProductID={22} AND RT.Pastel_ExportID <= {23} AND RT.Pastel_ExportID > 1
						)
						, CanFees AS (
							SELECT 
							T.TransactionID
							,(CASE WHEN (T.DateEffective > A.DateClosed) THEN 1 ELSE 0 END) AS OrigTranIsDeposit
							FROM BaseResult T
							CROSS APPLY (SELECT DateClosed FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID=T.Pastel_ExportID) A
						)
					",
										 31,
										 getIDString("I", pStartExportID, pExportID),
										 exludeUploaded("InvoiceID", "I.InvoiceID"),
										 pAccountID > 0 ? " AND I.AccountID=" + pAccountID.ToString() : "", 
										 (int)SDP_PRODUCTS.ACCOMMODATION,
										 (int)SDP_PRODUCTS.ACCOMMODATION_REFUND,
										 (int)SDP_PRODUCTS.CONFERENCE_CHARGE,
										 (int)SDP_PRODUCTS.CONFERENCE_CHARGE_REFUND,
										 (int)SDP_PRODUCTS.SURCHARGE,
										 DatabaseHandlers.DatabaseHandler.SQLBoolean(false),
										 (int)SDP_PRODUCTS.ACCOMMODATION,
										 (int)SDP_PRODUCTS.ACCOMMODATION_REFUND,
										 (int)SDP_PRODUCTS.CONFERENCE_CHARGE,
										 (int)SDP_PRODUCTS.CONFERENCE_CHARGE_REFUND,
										 (int)SDP_PRODUCTS.SURCHARGE,
										 DatabaseHandlers.DatabaseHandler.SQLBoolean(true),
										 includeRetainedCredits ? String.Format(" OR ((T.PaymentTypeID IS NOT NULL) AND (((T.PaymentTypeID={0}) AND (T.ReservationID IS NULL OR T.Amount<0) AND (T.DateEffective<=(SELECT E.DateClosed FROM SdlAccountingExports E WITH (NOLOCK) WHERE E.AccountingExportID=I.Pastel_ExportID)))))", 31) : "", 
										 DatabaseHandlers.DatabaseHandler.SQLBoolean(false),
										 DatabaseHandlers.DatabaseHandler.SQLBoolean(true),
										 pExportID, 
										 pExportID, 
										 pExportID,
										 3,
										 pExportID);

                // The INSERT column list and the SELECT built below must keep the same count and
                // order. Columns are matched by position, not by name.
                retVal += " INSERT INTO #TempInvoices ( InvoiceID,Invoice_DateCreated,IssueDate,Invoice_Comments,ReservationID,Invoice_ContactID,Invoice_AccountID,Pastel_ExportID,GLAccountDescription,Quantity,TaxTypeID,UnitPrice,total,unitexclusive,totalexclusive,tax,Amount,AmountExcl,TaxAmount,Tax1Perc,GLAccount,IsAccom,Tax1_TaxID,IsAllocated,ReturnedDate,OrigTranIsDeposit";

                // These extra target columns match the extra SELECT columns added for detailed
                // reports further down, in the same order.
                if (pIsDetailedReport)
                {
                    retVal += ",DateInvoiced,DateCreated,DateEffective,Tran_Comments,ProductID,Tran_AccountID,Tran_ContactID,ExpenseTypeID,PaymentTypeID,TransactionID,BankDate,LevyID,MainCategoryID,MainSubCategoryID,PosRevenueID,TerminalID,POSTerminalIDs";
                }

                retVal += ")";

                // The GL description is the first non-null of the product, expense-type, levy and
                // payment-type codes. When summarising with PostSummary, the unit price is
                // sum(Amount)/sum(Quantity): amounts 100 and 50 with quantities 1 and 2 give 150/3
                // = 50 per unit.
                retVal += " SELECT T.InvoiceID,Invoice_DateCreated,T.IssueDate,T.Comments,T.ReservationID,T.ContactID,T.AccountID,T.Pastel_ExportID,COALESCE(G1.GLAccountDescription,G2.GLAccountDescription,G3.GLAccountDescription,G4.GLAccountDescription)," + (pIsDetailedReport ? "T.Quantity" : "SUM(T.Quantity) AS Quantity") + ",T.TaxTypeID";

                //check if we post the summaries or not
                if (!pIsDetailedReport && ActiveVenue.PostSummary)
                    retVal += ",(sum(T.Amount)/sum(T.Quantity)),sum(T.Amount),((sum(T.Amount)-sum(Tax1))/sum(T.Quantity)),(sum(T.Amount)-sum(T.Tax1)),sum(T.Tax1)";
                else
                    retVal += ",T.UnitPrice," + (pIsDetailedReport ? "(T.UnitPrice*T.Quantity)" : "sum(T.UnitPrice*T.Quantity)") + " AS total,(T.UnitPrice-T.Tax1)," + (pIsDetailedReport ? "((T.UnitPrice*T.Quantity)-T.Tax1),T.Tax1" : "(sum(T.UnitPrice*T.Quantity)-sum(T.Tax1)),sum(T.Tax1)");

                // Splits the tax-inclusive invoiced amount into exclusive and tax parts as
                // amount*p/(100+p): 115 at 15% gives tax 15 and exclusive 100. The casts make the
                // division decimal rather than integer.
                if (!pIsDetailedReport)
                    retVal += ",sum(InvoicedAmount),(sum(InvoicedAmount)-(sum(InvoicedAmount)*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))),(sum(InvoicedAmount)*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))";
                else
                    retVal += ",InvoicedAmount,(InvoicedAmount-(InvoicedAmount*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))),(InvoicedAmount*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))";

                // GL account uses the same product, expense, levy and payment precedence as the
                // description. IsAccom is filled with 0 for every row.
                retVal += ",T.Tax1Perc,COALESCE(G1.GLAccount,G2.GLAccount,G3.GLAccount,G4.GLAccount),(SELECT 0)";

                retVal += ",T.Tax1_TaxID,T.IsAllocated";

                // Transactions with no CanFees row, which are those outside BaseResult, get
                // OrigTranIsDeposit 0.
                retVal += ",T.ReturnedDate,ISNULL(B.OrigTranIsDeposit,0) AS OrigTranIsDeposit";

                if (pIsDetailedReport)
                {
                    retVal += ",T.DateInvoiced,T.DateCreated,T.DateEffective,T.Comments,T.ProductID,T.AccountID,T.ContactID,T.ExpenseTypeID,T.PaymentTypeID,T.TransactionID,T.BankDate,T.LevyID,T.MainCategoryID,T.MainSubCategoryID,T.RevenueCentreID,T.TerminalID,T.POSTerminalIDs";
                }

                // Each GL code join matches only when its key is set on the transaction. CanFees
                // joins on TransactionID to supply the deposit flag.
                retVal += " FROM Transactions T WITH (NOLOCK) LEFT JOIN SdlGLCodes G1 WITH (NOLOCK) ON (T.ProductID IS NOT NULL AND T.ProductID = G1.ProductID) LEFT JOIN SdlGLCodes G2 WITH (NOLOCK) ON (T.ExpenseTypeID IS NOT NULL AND T.ExpenseTypeID = G2.ExpenseTypeID) LEFT JOIN SdlGLCodes G3 WITH (NOLOCK) ON (T.LevyID IS NOT NULL AND T.LevyID = G3.LevyID) LEFT JOIN SdlGLCodes G4 WITH (NOLOCK) ON (T.PaymentTypeID IS NOT NULL AND T.PaymentTypeID = G4.PaymentTypeID) LEFT JOIN CanFees B WITH (NOLOCK) ON B.TransactionID=T.TransactionID";

                if (!pIsDetailedReport)
                {
                    // Every non-aggregated SELECT column has to appear here. Grouping by
                    // InvoicedAmount, IsAllocated and ReturnedDate keeps lines that differ in
                    // those values as separate rows.
                    retVal += " GROUP BY T.InvoiceID,Invoice_DateCreated,T.IssueDate,T.Comments,T.AccountID,T.ReservationID,T.ContactID,T.Pastel_ExportID,COALESCE(G1.GLAccount,G2.GLAccount,G3.GLAccount,G4.GLAccount),COALESCE(G1.GLAccountDescription,G2.GLAccountDescription,G3.GLAccountDescription,G4.GLAccountDescription),T.Tax1_TaxID";

                    // Without PostSummary the SELECT outputs T.UnitPrice and T.UnitPrice-T.Tax1
                    // unaggregated, so both must be grouped. Lines with different prices therefore
                    // stay separate.
                    if (!SdlCache.ActiveVenue.PostSummary)
                        retVal += ",T.UnitPrice,T.Tax1";

                    retVal += ",T.Tax1Perc,T.TaxTypeID,InvoicedAmount,T.IsAllocated,T.ReturnedDate,T.POSTerminalIDs,T.TerminalID,B.OrigTranIsDeposit";
                }

                retVal += ";";

                return retVal;
        }

        /// <summary>
        /// Returns a SQL expression giving the terminal's RevGroup, for embedding in other queries
        /// under the given table alias. When TerminalID is 'POSAdmin' the terminal is looked up by
        /// POSTerminalIDs instead. Each scalar subquery must yield at most one row, or SQL Server
        /// raises an error.
        /// </summary>
        public static string GetPosRevIDString(string pTransTableAlias = "SdTransactions")
        {
            return "((CASE WHEN (" + pTransTableAlias + ".TerminalID <> 'POSAdmin') THEN (SELECT RevGroup FROM SdPOSTerminals PTS WITH (NOLOCK) WHERE PTS.TerminalNo = " + pTransTableAlias + ".TerminalID) ELSE (SELECT RevGroup FROM SdPOSTerminals PTS WHERE PTS.TerminalNo = " + pTransTableAlias + ".POSTerminalIDs) END))";
        }

        /// <summary>
        /// Runs only when the venue maps by category. With no previous product or no previous type,
        /// the old IDs are passed as -1, which the overload treats as no old code. Otherwise it
        /// acts only when the type or sub-category changed.
        /// </summary>
        public static async Task DoProductMapping(SdhProductModel pProduct, SdhProductModel pOldProduct)
        {
            if (!SdlCache.ActiveVenue.MapByCategory)
                return;

            if (pOldProduct == null || pOldProduct.ProductTypeID <= 0)
            {
                if (pProduct.ProductTypeID > 0)
                    await DoProductMapping(pProduct, pProduct.ProductTypeID, -1, pProduct.SubCategoryID, -1);
            }
            else if (pOldProduct.ProductTypeID != pProduct.ProductTypeID || pOldProduct.SubCategoryID != pProduct.SubCategoryID)
            {
                await DoProductMapping(pProduct, pProduct.ProductTypeID, pOldProduct.ProductTypeID, pProduct.SubCategoryID, pOldProduct.SubCategoryID);
            }
        }

        /// <summary>
        /// Loads the non-POS GL codes and picks, by first match, the entries for the product and
        /// for the new and old category and sub-category. It returns early when none of these has
        /// an account, or when both old/new pairs exist with equal accounts. Any exception,
        /// including a rethrown database failure, is logged here and not passed to the caller.
        /// </summary>
        public static async Task DoProductMapping(SdhProductModel pProduct, int pNewCategoryID, int pOldCategoryID, int pNewSubCategoryID, int pOldSubCategoryID)
        {
            try
            {
                //Get all the GLCodes
                var glCodes = await SdlGLCode.loadall(" WHERE PosRevenueID IS NULL");
                
                //Find the appropriate product gl code entry
                var prodGlAccount = glCodes.Find(C=> C.ProductID == pProduct.ProductID);

                //Find the new category code
                var newCatGlAccount = glCodes.Find(C=> C.CategoryID == pNewCategoryID);

                //Find the old category code
                var oldCatGlAccount = pOldCategoryID <= 0 ? null : glCodes.Find(C=> C.CategoryID == pOldCategoryID);

                //Find the new sub category code
                var newSubCatGlAccount = glCodes.Find(C => C.SubCategoryID == pNewSubCategoryID);

                //Find the old sub category code
                var oldSubCatGlAccount = pOldSubCategoryID <= 0 ? null : glCodes.Find(C => C.SubCategoryID == pOldSubCategoryID);

                //If none of the new and old categories and sub categories has an accounting code - no need to continue
                if ((newCatGlAccount == null || string.IsNullOrEmpty(newCatGlAccount.GLAccount)) && 
                    (oldCatGlAccount == null || string.IsNullOrEmpty(oldCatGlAccount.GLAccount)) && 
                    (newSubCatGlAccount == null || string.IsNullOrEmpty(newSubCatGlAccount.GLAccount)) &&
                    (oldSubCatGlAccount == null || string.IsNullOrEmpty(oldSubCatGlAccount.GLAccount)))
                    return;

                //if the new and old category and sub category accounting codes are the same, then there is no need to continue
                if ((oldCatGlAccount != null && newCatGlAccount != null && oldCatGlAccount.GLAccount == newCatGlAccount.GLAccount) &&
                    (oldSubCatGlAccount != null && newSubCatGlAccount != null && oldSubCatGlAccount.GLAccount == newSubCatGlAccount.GLAccount))
                    return;

                //Get all the pastel mappings
                var mappings = (await SdlAccountingExports.GetMapping()).Item1;

                // Declared outside the try so that the catch and finally blocks can roll back and
                // dispose it.
                DbTransaction trans = null;

                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    try
                    {
                        // All deletes and inserts in updateProdGlCode use this transaction, so the
                        // product's old and new codes change together or not at all.
                        trans = await DB.BeginTransaction();

                        //
                        // The sub-category GLCode settings are set:
                        // If the product's glcode setting is null or != the sub-category's glcode
                        // setting, then create a product/glcode-mapping for product sub-category. 
                        //
                        if (newSubCatGlAccount != null && !string.IsNullOrEmpty(newSubCatGlAccount.GLAccount))
                        {
                            // A product code that already equals the sub-category account is left
                            // unchanged, so no writes happen.
                            if (prodGlAccount == null || prodGlAccount.GLAccount != newSubCatGlAccount.GLAccount)
                            {
                                await updateProdGlCode(DB, trans, pProduct, prodGlAccount, newSubCatGlAccount, mappings);
                            }
                        }
                        //
                        // The sub-category GLCode settings are not set;
                        // Therefore create a product/glcode-mapping for product category. 
                        //
                        else
                        {
                            // Falls back to the category account. If that is also missing,
                            // updateProdGlCode only deletes the product's existing code and
                            // mappings.
                            await updateProdGlCode(DB, trans, pProduct, prodGlAccount, newCatGlAccount, mappings);
                        }

                        // Commits even when updateProdGlCode wrote nothing.
                        trans.Commit();
                    }
                    catch (Exception)
                    {
                        // Rolls back the partial deletes and inserts, then rethrows to the outer
                        // catch for logging.
                        if (trans != null)
                            trans.Rollback();
                        throw;
                    }
                    finally
                    {
                        // Runs after both commit and rollback, and before the database handler
                        // itself is disposed by the using block.
                        if (trans != null)
                            trans.Dispose();
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.RESIDE_ROOM_RATE_ISSUE, "", Ex);
            }
        }

        /// <summary>
        /// Replaces the product's GL code with a copy of the given category or sub-category
        /// account. It first deletes the product's old rows from SdlGlCodes and SdlPastelMappings,
        /// then inserts a new code row. If a mapping for the same GL account already carries an
        /// internal ID or Guid, it also inserts a product mapping reusing that ID or Guid. Returns
        /// true when anything was written. Every command runs on trans, so the caller decides
        /// whether to commit.
        /// </summary>
        private static async Task<bool> updateProdGlCode(IDatabase DB, DbTransaction trans,
                                                         SdhProductModel pProduct,
                                                         SdlGLCodeModel pProdGlAccount, 
                                                         SdlGLCodeModel newCatGlAccount,
                                                         List<PastelMapping> pMappings)
        {
            bool doCommit = false;
            string preStr = "";

            //If there is a product mapping set, then update the sdlpastelMappings table for the old glcodes
            if (pProdGlAccount != null && !string.IsNullOrEmpty(pProdGlAccount.GLAccount))
            {
                //Delete from the gl code table
                preStr = "DELETE FROM SdlGlCodes WHERE ProductID=" + pProdGlAccount.ProductID.ToString() + ";";

                //Execute the pre string if not empty
                if (!string.IsNullOrEmpty(preStr))
                {
                    // Deletes by the existing code's ProductID, which comes from the same product
                    // found by the caller.
                    DB.CreateCommand(preStr, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }

                //Delete from the mappings table
                preStr = "DELETE FROM SdlPastelMappings WHERE ProductID=" + pProdGlAccount.ProductID.ToString() + ";";

                //Execute the pre string if not empty
                if (!string.IsNullOrEmpty(preStr))
                {
                    DB.CreateCommand(preStr, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                    // doCommit is set once both old-row deletes have run.
                    doCommit = true;
                }
            }

            //Now add the new gl code if there is one
            if (newCatGlAccount == null || string.IsNullOrEmpty(newCatGlAccount.GLAccount))
                return doCommit;

            //Now add the new gl codes
            SdlGLCodeModel code = new SdlGLCodeModel() { GLCodeID = await SdlSequence.GetNextValue("SdlGLCodes") };
            // The new row takes the account and description from the category or sub-category code
            // but is keyed to this product. Its ID comes from the SdlGLCodes sequence.
            code.IsNonAccom = SdhProduct.IsNonAccommodation(pProduct.ProductID);
            code.ProductID = pProduct.ProductID;
            code.GLAccount = newCatGlAccount.GLAccount;
            code.GLAccountDescription = newCatGlAccount.GLAccountDescription;
            // The insert runs on the same transaction as the deletes above.
            preStr = SdlGLCode.GetInsertString(code);
            DB.CreateCommand(preStr, trans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();
            doCommit = true;

            // Without any loaded mappings the GL code is still inserted, but no product mapping is
            // created.
            if (SdlCache.ListIsNullOrEmpty(pMappings))
                return doCommit;

            //Now create a new product mapping
            AddLinkStruct mapStruct = initStruct();
            // The new mapping is keyed by product and GL account. Its external ID is copied from
            // another mapping on the same account.
            mapStruct.ProductID = pProduct.ProductID;
            mapStruct.GLAccount = newCatGlAccount.GLAccount;
            
            //Check if the gl account already has a mapping set
            var mapping = pMappings.Find(M => M.GLAccount == newCatGlAccount.GLAccount && (M.Pastel_InternalID > 0 || !SdlCache.GuidIsNullOrEmpty(M.InternalGuid)));

            //Set the internal pastel id or guid for the mapping
            if(mapping.Pastel_InternalID > 0)
            {
                // The internal ID takes precedence, and the Guid is used only when no positive ID
                // is set.
                mapStruct.Pastel_InternalID = mapping.Pastel_InternalID;
                mapStruct.UpdateFieldName = "Pastel_InternalID";
            }
            else if (!SdlCache.GuidIsNullOrEmpty(mapping.InternalGuid))
            {
                mapStruct.InternalGuid = mapping.InternalGuid;
                mapStruct.UpdateFieldName = "InternalGuid";
            }

            // Inserts only when the matching mapping supplied an ID or Guid, which determined
            // UpdateFieldName.
            if (!string.IsNullOrEmpty(mapStruct.UpdateFieldName))
                await doInsertPastelMappings(mapStruct, DB, trans);

            return doCommit;
        }

        /// <summary>
        /// Rewrites each invoice line as quantity 1, with the unit prices set to the line's Total
        /// and Exclusive amounts, so the line value is unchanged. For example, 3 at 10 inclusive
        /// becomes 1 at 30. The passed object is modified and returned.
        /// </summary>
        private static JObject fixSageQTYBug(JObject pObject)
        {
            JObject newLine;
            //
            // Due to certain users having the wrong File > Sage Account > Account > Products ticked,
            // the export file will not export the Excl, if a qty > 1.
            //
            JArray newLines = new JArray();
            foreach (JObject line in pObject["Lines"])
            {
                newLine = new JObject(line);
                newLine["UnitPriceInclusive"] = newLine["Total"];
                newLine["UnitPriceExclusive"] = newLine["Exclusive"];
                newLine["Quantity"] = (int)1;
                newLines.Add(newLine);
            }
            // Replacing "Lines" changes the caller's object itself, which is how PostTaxInvoices'
            // list entries end up altered.
            pObject["Lines"] = newLines;
            return pObject;
        }

    }
}
