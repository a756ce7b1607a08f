/*
 * Sets accounting tax codes on an export's transactions, invoices outstanding cancellation fees,
 * converts JSON to and from text, and builds the accounting mapping data sent to the accounting
 * system. setTaxTypeID runs a fixed series of UPDATE statements inside the caller's transaction,
 * optionally after refreshing taxes through Taxes. invoiceAllCancellationFees reads the rows of a
 * stored procedure and saves one invoice per run of rows that share reservation, account and
 * contact. The two UpdateMapping overloads gather the Taxes, Products, PaymentTypes, ExpenseTypes
 * and AnalysisCategories results into one JObject; the string overload serializes it with
 * ConvertJsonToString. Most venue settings and tax item IDs are read from SdlCache.ActiveVenue.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;

using Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Data;
using System.Data.Common;
using System.Net.Http;
using System.Threading.Tasks;


namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        private static async Task<(bool success, string message)> setTaxTypeID(int pExportID, DatabaseHandlers.DatabaseInterface.IDatabase DB, DbTransaction pTrans, bool pUpdateTaxes, string pMessage)
        {
            String qry;
            JArray taxJSON = new JArray();
            // When taxes are refreshed first and Taxes reports failure, the method returns before
            // any UPDATE runs, so no tax type on the export is changed.
            if (pUpdateTaxes)
            {
                var retValues = await Taxes(taxJSON, pMessage, SdlCache.ActiveVenue.AccountingSystem == (int)TAccountingSystem.FileAccounting);
                bool tSuccess = retValues.success;
                taxJSON = retValues.dict;
                pMessage = retValues.message;
                if (!tSuccess)
                {
                    return (false, pMessage);
                }
            }
            // The product-type test sits in the LEFT JOIN and not in the WHERE clause, so this
            // sets the accommodation tax item on every non-long-stay row of the export; it acts as
            // a default that the later statements overwrite for sessions, ledger adjustments,
            // levies, payments and expenses. Order matters: a row matched by several statements
            // keeps the value of the last one.
            qry = "UPDATE T SET T.TaxTypeID=" + SdlCache.ActiveVenue.PastelAccommodationTaxItemID.ToString() +
                    " FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlProducts WITH (NOLOCK) ON T.ProductID=SdlProducts.ProductID" +
                    " LEFT JOIN SdlProductTypes WITH (NOLOCK) ON SdlProductTypes.ProductTypeID=SdlProducts.ProductTypeID AND SdlProductTypes.ProductTypeType=" +
                    +(int)TTransactionType.Accommodation +
                    " WHERE T.Pastel_ExportID=" + pExportID.ToString() +
                    " AND T.IsLongStay=" + DatabaseHandler.SQLBoolean(false);
            DB.CreateCommand(qry, pTrans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();

            // Payment ledger adjustment rows take the tax mapped from their product type's main
            // tax category, or the zero-tax item when no mapping exists. Rows whose product type
            // has no main-category tax link do not pass the WHERE clause and keep the earlier
            // default.
            qry = "UPDATE T SET T.TaxTypeID=ISNULL(M.Pastel_InternalID," + SdlCache.ActiveVenue.PastelZeroTaxItemID.ToString() + @")
									FROM SdTransactions T  WITH (NOLOCK)
										INNER JOIN SdlProducts P WITH (NOLOCK) ON T.ProductID=P.ProductID
										LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON P.ProductTypeID=PT.ProductTypeID
										LEFT JOIN SxProductTypeTax WITH (NOLOCK) ON SxProductTypeTax.ProductTypeID=PT.ProductTypeID
										LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON M.TaxID=SxProductTypeTax.TaxID
									WHERE PT.ProductTypeType=" + (int)TTransactionType.PaymentLedgerAdjustment + @"
											AND T.Pastel_ExportID=" + pExportID + @" 
											AND T.IsLongStay=" + DatabaseHandler.SQLBoolean(false) + @"
											AND SxProductTypeTax.IsMainCategory=" + DatabaseHandler.SQLBoolean(true);
            DB.CreateCommand(qry, pTrans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();

            // Long-stay rows that have a product get the long-stay tax item; the first statement
            // skipped them because it only touches IsLongStay false rows.
            qry = "UPDATE SdTransactions SET TaxTypeID=" + SdlCache.ActiveVenue.PastelLongStayTaxItemID.ToString() + " WHERE Pastel_ExportID=" + pExportID.ToString() + " AND IsLongStay=" + DatabaseHandler.SQLBoolean(true) + " AND ProductID IS NOT NULL";
            DB.CreateCommand(qry, pTrans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();

            // Session rows that carry tax take their mapped main-category tax; the next statement
            // handles the Tax1Perc = 0 case. Together they split sessions on Tax1Perc, so a taxed
            // session falls back to the zero-tax item only when its tax has no mapping.
            qry = @"UPDATE T SET T.TaxTypeID=ISNULL(M.Pastel_InternalID," + SdlCache.ActiveVenue.PastelZeroTaxItemID.ToString() + @")
					 FROM SdTransactions T WITH (NOLOCK)
							INNER JOIN SdlProducts P WITH (NOLOCK) ON T.ProductID=P.ProductID
							LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON P.ProductTypeID=PT.ProductTypeID
							LEFT JOIN SxProductTypeTax WITH (NOLOCK) ON SxProductTypeTax.ProductTypeID=PT.ProductTypeID
							LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON M.TaxID=SxProductTypeTax.taxid
						WHERE PT.ProductTypeType=" + (int)TTransactionType.Session + @"
								AND T.Pastel_ExportID=" + pExportID + @" 
								AND T.IsLongStay=" + DatabaseHandler.SQLBoolean(false) + @"
								AND (T.Tax1Perc != 0)
								AND SxProductTypeTax.IsMainCategory=" + DatabaseHandler.SQLBoolean(true);
            DB.CreateCommand(qry, pTrans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();

            // Example: a non-long-stay session row with Tax1Perc 0 first gets the accommodation
            // item from the first statement, then this statement replaces it with the zero-tax
            // item.
            qry = @"UPDATE T SET T.TaxTypeID=" + SdlCache.ActiveVenue.PastelZeroTaxItemID.ToString() + @"
					 FROM SdTransactions T WITH (NOLOCK)
							INNER JOIN SdlProducts P WITH (NOLOCK) ON T.ProductID=P.ProductID
							LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON P.ProductTypeID=PT.ProductTypeID
						WHERE PT.ProductTypeType=" + (int)TTransactionType.Session + @"
								AND T.Pastel_ExportID=" + pExportID + @" 
								AND T.IsLongStay=" + DatabaseHandler.SQLBoolean(false) + @"
								AND (T.Tax1Perc = 0)";
            DB.CreateCommand(qry, pTrans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();

            // Levy rows are not filtered on IsLongStay, so a long-stay levy row set by the
            // long-stay statement is overwritten here or by the next statement according to
            // Tax1Perc.
            qry = @"UPDATE T SET T.TaxTypeID=isnull(M.Pastel_InternalID," + SdlCache.ActiveVenue.PastelZeroTaxItemID.ToString() + @")
					 FROM SdTransactions T  WITH (NOLOCK)
										LEFT JOIN SxLevyTax X WITH (NOLOCK) ON X.LevyID=T.LevyID
										LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON M.TaxID=X.TaxID
					 WHERE T.Pastel_ExportID=" + pExportID + @"
							AND (T.Tax1Perc != 0) AND T.LevyID IS NOT NULL";
            DB.CreateCommand(qry, pTrans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();

            qry = "UPDATE SdTransactions SET TaxTypeID=" + SdlCache.ActiveVenue.PastelZeroTaxItemID.ToString() + " WHERE Pastel_ExportID=" + pExportID.ToString() + " AND (Tax1Perc = 0) AND LevyID IS NOT NULL";
            DB.CreateCommand(qry, pTrans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();

            // Payment rows always end with TaxTypeID 0. This runs after the levy statements, so a
            // row with both a payment type and a levy ends with 0.
            qry = "UPDATE SdTransactions SET TaxTypeID=0 WHERE Pastel_ExportID=" + pExportID.ToString() + " AND PaymentTypeID IS NOT NULL";
            DB.CreateCommand(qry, pTrans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();

            // Expense rows are handled last, so an expense row matched by an earlier statement
            // ends with the expenses item when taxed and with the zero-tax item when Tax1Perc is
            // 0.
            qry = "UPDATE SdTransactions SET TaxTypeID=" + SdlCache.ActiveVenue.PastelExpensesTaxItemID.ToString() +
                    " WHERE Pastel_ExportID=" + pExportID.ToString() + " AND (Tax1Perc != 0) AND ExpenseTypeID IS NOT NULL";
            DB.CreateCommand(qry, pTrans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();

            qry = "UPDATE SdTransactions SET TaxTypeID=" + SdlCache.ActiveVenue.PastelZeroTaxItemID.ToString() + " WHERE Pastel_ExportID=" + pExportID.ToString() + " AND (Tax1Perc = 0) AND ExpenseTypeID IS NOT NULL";
            DB.CreateCommand(qry, pTrans);
            DB.SetCommandTimeout(0);
            await DB.ExecuteNonQuery();

            // pMessage is the text returned by Taxes when taxes were refreshed, otherwise the text
            // the caller passed in.
            return (true, pMessage);
        }

        /// <summary>
        /// Groups consecutive rows by reservation, account and contact, so rows of one group must
        /// be adjacent in the stored procedure's output, or that group is split into several
        /// invoices. Returns false after logging any exception; returns true otherwise, including
        /// when there are no rows.
        /// </summary>
        static async Task<bool> invoiceAllCancellationFees(int pUserID, DatabaseHandlers.DatabaseInterface.IDatabase DB, DbTransaction pDBTran)
        {
            int prevResID = 0;
            int prevAccID = 0;
            int prevConID = 0;
            // Only a placeholder: it is replaced by the first row's date before any invoice is
            // saved.
            DateTime prevReserDate = Methods.GetCurrentDate();
            SdhInvoiceModel inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
            try
            {
                DB.CreateCommand("UnInvoicedCanFees", pDBTran);
                DB.SetCommandTimeout(0);
                DB.SetCommandType(CommandType.StoredProcedure);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        int tranID = await DB.SQLGetId(SQLdta, 0);
                        int resID = await DB.SQLGetId(SQLdta, 1);
                        int accID = await DB.SQLGetId(SQLdta, 2);
                        int conID = await DB.SQLGetId(SQLdta, 3);
                        DateTime reserDate = await DB.SQLGetDateTime(SQLdta, 4);
                        // Skips the comparison on the first row, when no previous group exists
                        // yet. A row whose reservation ID is 0 leaves prevResID at 0, so the row
                        // after it is not compared and is added to the same invoice.
                        if (prevResID > 0)
                        {
                            // Any change in the three IDs closes the current invoice under the
                            // previous row's IDs and date, then starts a new model for the current
                            // row.
                            if (prevResID != resID || prevAccID != accID || prevConID != conID)
                            {
                                if (inv.Transactions != null)
                                {
                                    inv.ReservationID = prevResID;
                                    inv.AccountID = prevAccID;
                                    inv.ContactID = prevConID;
                                    inv.Comments = "Folio " + inv.ReservationID;
                                    // The saved invoice is assigned back and then replaced on the
                                    // next line, so each group gets its own model.
                                    inv = SdhInvoice.SaveInvoice(inv, pUserID, prevReserDate, out string errorMsg, false, DB, pDBTran);
                                    inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                                }
                            }
                        }
                        prevResID = resID;
                        prevAccID = accID;
                        prevConID = conID;
                        // Kept so the invoice for a group is dated with the reservation date of
                        // that group's last row.
                        prevReserDate = reserDate;
                        SdhInvoice.AddTransaction(ref inv, tranID, DB, pDBTran);
                    }
                    // Saves the last group after the loop, since no later row triggers the change
                    // check for it.
                    if (inv.Transactions != null)
                    {
                        inv.ReservationID = prevResID;
                        inv.AccountID = prevAccID;
                        inv.ContactID = prevConID;
                        inv.Comments = "Folio " + prevResID;
                        inv = SdhInvoice.SaveInvoice(inv, pUserID, prevReserDate, out string errorMsg, false, DB, pDBTran);
                    }
                }
            }
            catch (Exception E)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General_Error, "", E);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes compact JSON with null members left out, so a null property is absent from the
        /// text, not written as null.
        /// </summary>
        public static string ConvertJsonToString(object pValue)
        {
            return JsonConvert.SerializeObject(pValue,
                new JsonSerializerSettings
                {
                    Formatting = Formatting.None,
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
        }

        /// <summary>
        /// Without a target type, Json.NET returns a JToken such as a JObject or JArray, and the
        /// caller must cast it.
        /// </summary>
        public static object ConvertStringToJson(string pValue)
        {
            return JsonConvert.DeserializeObject(pValue,
                new JsonSerializerSettings
                {
                    Formatting = Formatting.None,
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
        }

        /// <summary>
        /// The incoming accMappingData value is not read; it is cleared and returned as the
        /// serialized mapping only when every section succeeded, otherwise as an empty string. The
        /// message is returned in both cases.
        /// </summary>
        public static async Task<(bool allExported, string accMappingData, string message)> UpdateMapping(int pUserID, string accMappingData)
        {
            var message = String.Empty;
            JObject accMappings = new JObject();
            accMappingData = String.Empty;
            var retValue = await UpdateMapping(pUserID, accMappings);
            bool allExported = retValue.allExported;
            accMappings = retValue.accMappingData;
            message = retValue.message;
            if (allExported == true)
            {
                accMappingData = ConvertJsonToString(accMappings);
                return (true, accMappingData, message);
            }
            else
            {
                return (false, accMappingData, message);
            }
        }

        /// <summary>
        /// The incoming pAccMappingData is replaced by a new JObject. Each section is added under
        /// its own key even when it failed; a failure only clears allExported, so the other
        /// sections are still built.
        /// </summary>
        public static async Task<(bool allExported, JObject accMappingData, string message)> UpdateMapping(int pUserID, JObject pAccMappingData)
        {
            var message = String.Empty;
            bool allExported = true;
            pAccMappingData = new JObject();
            try
            {
                SdlVenueInfoModel activeVenue = SdlCache.ActiveVenueFromDB;
                // Venues on any other accounting system get an empty object and a success result
                // without any lookups.
                if (SdlCache.ActiveVenue.AccountingSystem != (int)TAccountingSystem.FileAccounting &&
                    SdlCache.ActiveVenue.AccountingSystem != (int)TAccountingSystem.PastelAccounting)
                {
                    return (true, pAccMappingData, message);
                }
                JArray accMapping = new JArray();
                // message is passed into each call and replaced by the returned text, so the
                // message from one section flows into the next.
                var retValues = await Taxes(accMapping, message, false);
                bool tSuccess = retValues.success;
                accMapping = retValues.dict;
                message = retValues.message;
                if (!tSuccess)
                {
                    allExported = false;
                }
                // Keys written: Taxes, Products and ExpenseTypes always; PaymentTypes, Purchases,
                // AnalysisCategories, AnalysisType and AnalysisTypeID only when the venue flags
                // below allow them.
                pAccMappingData["Taxes"] = accMapping;

                retValues = await Products(accMapping, message, false);
                bool pSuccess = retValues.success;
                accMapping = retValues.dict;
                message = retValues.message;
                if (!pSuccess)
                {
                    allExported = false;
                }
                pAccMappingData["Products"] = accMapping;

                // PAYMENT TYPES
                if (!SdlCache.ActiveVenue.PastelExcludePayments)
                {
                    retValues = await PaymentTypes(accMapping, message, false);
                    bool pySuccess = retValues.success;
                    accMapping = retValues.dict;
                    message = retValues.message;
                    if (!pySuccess)
                    {
                        allExported = false;
                    }
                    pAccMappingData["PaymentTypes"] = accMapping;
                }

                //Expenses
                retValues = await ExpenseTypes(accMapping, message);
                bool eSuccess = retValues.success;
                accMapping = retValues.dict;
                message = retValues.message;
                if (!eSuccess)
                {
                    allExported = false;
                }
                pAccMappingData["ExpenseTypes"] = accMapping;

                //Purchases
                if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                {
                    // Products is called a second time with true as its last argument, and the
                    // result is stored under Purchases; the earlier call with false fills
                    // Products.
                    retValues = await Products(accMapping, message, true);
                    bool pchSuccess = retValues.success;
                    accMapping = retValues.dict;
                    message = retValues.message;
                    if (!pchSuccess)
                    {
                        allExported = false;
                    }
                    pAccMappingData["Purchases"] = accMapping;
                }

                //Analysis Categories
                if (SdlCache.ActiveVenue.MapRevCentres)
                {
                    // The last argument is true only for the file accounting system, as in the
                    // Taxes call in setTaxTypeID.
                    retValues = await AnalysisCategories(accMapping, message, SdlCache.ActiveVenue.AccountingSystem == (int)TAccountingSystem.FileAccounting);
                    bool aSuccess = retValues.success;
                    accMapping = retValues.dict;
                    message = retValues.message;
                    if (!aSuccess)
                    {
                        allExported = false;
                    }
                    pAccMappingData["AnalysisCategories"] = accMapping;
                    pAccMappingData["AnalysisType"] = SdlCache.ActiveVenue.AccAnalysisTypeDescription;
                    pAccMappingData["AnalysisTypeID"] = SdlCache.ActiveVenue.AccountingAnalysisTypeID;
                }
            }
            catch (Exception E)
            {
                // On an exception the sections added so far are still returned, with allExported
                // false.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General_Error, "", E);
                allExported = false;
            }
            return (allExported, pAccMappingData, message);
        }
    }
}
