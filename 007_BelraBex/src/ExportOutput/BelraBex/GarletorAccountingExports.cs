/*
 * Builds the accounting-export records that a credit note reverses, and looks up stored
 * Sage/Pastel mapping IDs. GetCreditNoteTransactions walks the credit note lines and runs one
 * query for each distinct credit note transaction ID. Each query reads the remaining live
 * transactions on the linked invoice, attaches GL account data and returns them tagged with the
 * credit note and invoice they came from. Both getSageID overloads read a Pastel internal ID from
 * GarletorPastelMappings, either by a list of transaction IDs within a close or by a single value
 * within a GRV credit note. For Xero, Xero Online, XPelioUK and Sandbox venues they skip the
 * database entirely.
 */
using Infrastructure.Common.Structs;
using Logging;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region BUILD RECORDS - Pastel/Sage

        /// <summary>
        /// Returns necessary credit note transaction records for accounting export
        /// Credit note transactions record original invoice transactions
        /// </summary>
        /// <param name="creditNoteLines">Credit note lines</param>
        /// <returns></returns>
        public static async Task<List<AccountingTransStruct>> GetCreditNoteTransactions(List<AccountingLineItem> creditNoteLines)
        {
            #region Credit note transactions

            // A null or empty input returns an empty list before any database handler is opened.
            if (GarletorCache.ListIsNullOrEmpty(creditNoteLines))
            {
                return new List<AccountingTransStruct>(); //Return empty list
            }

            var trans = new List<AccountingTransStruct>(); //Final list

            // Keeps every credit note transaction ID already queried across all lines, so the same
            // ID on two lines is queried once; the key is the TransactionID alone, so a repeat
            // carrying a different InvoiceID is skipped too.
            var done = new List<int>();

            // One handler serves every query in the loop; each reader is disposed before the next
            // CreateCommand replaces the command.
            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                for (var i = 0; i < creditNoteLines.Count; i++)
                {
                    // Lines without TransIds add nothing.
                    if (!GarletorCache.ListIsNullOrEmpty(creditNoteLines[i].TransIds))
                    {
                        for (var x = 0; x < creditNoteLines[i].TransIds.Count; x++)
                        {
                            if (!done.Contains(creditNoteLines[i].TransIds[x].TransactionID))
                            {
                                done.Add(creditNoteLines[i].TransIds[x].TransactionID);

                                // Matches a GL code row to the transaction by whichever of
                                // product, expense type or levy it carries; the same condition
                                // feeds both the account and the description subqueries.
                                string gl_select =
                                    "(" +
                                        "((T.ProductID IS NOT NULL) AND (T.ProductID=G.ProductID)) OR " +
                                        "((T.ExpenseTypeID IS NOT NULL) AND (T.ExpenseTypeID=G.ExpenseTypeID)) OR " +
                                        "((T.LevyID IS NOT NULL) AND (T.LevyID=G.LevyID)))";

                                // Selects the other transactions on the same invoice: the credit
                                // note's own transaction and cancelled ones are left out. Product
                                // and levy rows are kept, and expense rows are kept unless their
                                // type is one of the five listed. Cancelled invoice links are
                                // dropped, and allocated links count only if created at or before
                                // the credit note's CreatedDate. The column order fixes the reader
                                // indexes 0 to 14 used below.
                                string cmd =
                                    "SELECT T.TransactionID,T.Tax1_TaxID,T.Tax1Perc,T.Tax1,T.Amount,T.ProductID,T.LevyID,T.ExpenseTypeID," +
                                    "(SELECT G.GLAccount FROM GarletorGLCodes G WITH (NOLOCK) WHERE " + gl_select + ")," +
                                    "(SELECT G.GLAccountDescription FROM GarletorGLCodes G WITH (NOLOCK) WHERE " + gl_select + ")," +
                                    "T.DateEffective,T.DateCreated,(SELECT " + GetPosRevIDString("T") + "),T.RevenueCentreID,T.MainCategoryID,T.MainSubCategoryID " +
                                    "FROM SdTransactions T WITH (NOLOCK) " +
                                        "INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.TransactionID=T.TransactionID " +
                                    "WHERE" +
                                    $" T.Cancel_TransactionID IS NULL AND T.TransactionID <> ({creditNoteLines[i].TransIds[x].TransactionID}) AND (" +
                                        " (T.ProductID IS NOT NULL) OR" +
                                        " (T.LevyID IS NOT NULL) OR" +
                                        " ((T.ExpenseTypeID IS NOT NULL) AND T.ExpenseTypeID<>" + ((int)Enums.enumExpenseTypes.RevenueImprestWithdraw) + 
                                            " AND T.ExpenseTypeID<>" + ((int)Enums.enumExpenseTypes.AccountReceivableIncrease) + 
                                            " AND T.ExpenseTypeID<>" + ((int)Enums.enumExpenseTypes.CashbackGiven) + 
                                            " AND T.ExpenseTypeID<>" + ((int)Enums.enumExpenseTypes.Discount) + 
                                            " AND T.ExpenseTypeID<>" + ((int)Enums.enumExpenseTypes.None)+"))" +
                                    " AND X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + 
                                    " AND ((X.IsAllocated = " + DatabaseHandler.SQLBoolean(false) + 
                                        ") OR ((X.IsAllocated = " + DatabaseHandler.SQLBoolean(true) + ") AND (X.DateCreated <= @DateCreated)))" +
                                    $" AND X.InvoiceID={creditNoteLines[i].TransIds[x].InvoiceID}";

                                // The command must exist before AddParameter, since @DateCreated
                                // is attached to the current command.
                                DB.CreateCommand(cmd, null);
                                DB.AddParameter("@DateCreated", DbType.DateTime, creditNoteLines[i].TransIds[x].CreatedDate, ParameterDirection.Input);
                                using (var SQLdata = await DB.ExecuteReader(true))
                                {
                                    while (await SQLdata.ReadAsync())
                                    {
                                        var transStruct = new AccountingTransStruct();
                                        transStruct.TransactionID = await DB.SQLGetId(SQLdata, 0);
                                        transStruct.TaxID = await DB.SQLGetId(SQLdata, 1);
                                        // The tax percentage is read with GetDouble, which cannot
                                        // read a database null, so a null percentage is checked
                                        // first and becomes 0.
                                        bool isNull = await SQLdata.IsDBNullAsync(2);
                                        transStruct.TaxPercentage = Convert.ToDouble(isNull ? 0 : SQLdata.GetDouble(2));
                                        transStruct.TaxAmount = await DB.SQLGetDecimal(SQLdata, 3);
                                        transStruct.Amount = await DB.SQLGetDecimal(SQLdata, 4);
                                        transStruct.ProductID = await DB.SQLGetId(SQLdata, 5);
                                        transStruct.LevyID = await DB.SQLGetId(SQLdata, 6);
                                        transStruct.ExpenseTypeID = await DB.SQLGetId(SQLdata, 7);
                                        transStruct.GLCode = await DB.SQLGetString(SQLdata, 8);
                                        transStruct.GLDescription = await DB.SQLGetString(SQLdata, 9);
                                        // CreditNoteID and InvoiceID come from the input entry,
                                        // not from the query, so each invoice row points back to
                                        // the credit note transaction that produced it.
                                        transStruct.CreditNoteID = creditNoteLines[i].TransIds[x].TransactionID;
                                        transStruct.EffectiveDate = await DB.SQLGetDateTime(SQLdata, 10);
                                        transStruct.CreatedDate = await DB.SQLGetDateTime(SQLdata, 11);
                                        transStruct.PosRevenueID = await DB.SQLGetId(SQLdata, 12);

                                        transStruct.CategoryID = await DB.SQLGetId(SQLdata, 13);
                                        transStruct.SubCategoryID = await DB.SQLGetId(SQLdata, 14);

                                        transStruct.InvoiceID = creditNoteLines[i].TransIds[x].InvoiceID;

                                        // A zero or negative POS revenue ID is normalised to -1,
                                        // so 0 becomes -1 and callers see one value for "none".
                                        if ((transStruct.PosRevenueID <= 0))
                                        {
                                            //Set POS Revenue ID to -1 
                                            transStruct.PosRevenueID = -1;
                                        }

                                        trans.Add(transStruct);
                                    }//Eof while records
                                }//eof using record
                            }
                        }
                    }
                }
            }
            #endregion

            // Records are ordered by credit note line, then by TransIds order, then by reader
            // order.
            return trans;
        }//eof function

        #region Helper functions

        /// <summary>
        /// Get mapped ID for Sage / Pastel files
        /// </summary>
        /// <param name="pTransactions">SD Transactions</param>
        /// <param name="pFieldName">Sage file field name. This is for filtering transactions.</param>
        private static async Task<long> getSageID(List<int> pTransactions, string pFieldName, int pCloseID)
        {
            long sageID = 0;
            // For these accounting systems no mapping is looked up and 0 is returned.
            if ((GarletorCache.ActiveVenue.AccountingSystem == (int)Enums.AccountingSystem.XeroOnline) ||
                (GarletorCache.ActiveVenue.AccountingSystem == (int)Enums.AccountingSystem.Xero) ||
                (GarletorCache.ActiveVenue.AccountingSystem == (int)Enums.AccountingSystem.XPelioUK) ||
                (GarletorCache.ActiveVenue.AccountingSystem == (int)Enums.AccountingSystem.Sandbox))
            {
                return sageID;
            }

            try
            {
                string transactions = "";
                // Joins the IDs with " , ", so [12, 15, 40] becomes "12 , 15 , 40" for the IN
                // list.
                for (int i = 0; i < pTransactions.Count; i++)
                {
                    if (!string.IsNullOrEmpty(transactions))
                    {
                        transactions += " , ";
                    }
                    transactions += pTransactions[i].ToString();
                }

                // An empty transaction list returns 0 without a query.
                if (string.IsNullOrEmpty(transactions))
                {
                    return sageID;
                }

                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // pFieldName is inserted as the column name, so it must name a column of
                    // GarletorPastelMappings; the first matching row within pCloseID is used, and
                    // with no ORDER BY the database decides which one that is.
                    string cmd = "SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID " +
                                 "FROM GarletorPastelMappings WITH (NOLOCK) " +
                                 "WHERE GarletorPastelMappings." + pFieldName + " IN (" + transactions + ") AND CloseID=" + pCloseID.ToString();

                    DB.CreateCommand(cmd, null);

                    using (DbDataReader SQLdata = await DB.ExecuteReader(true))
                    {
                        if (await SQLdata.ReadAsync())
                        {
                            sageID = await DB.SQLGetLongId(SQLdata, 0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // A failure is logged and the method goes on to return the clamped sageID, which
                // is 0 unless a value was already read.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex, false);
            }

            // Negative IDs are clamped to 0, so 0 means no usable mapping.
            return (sageID < 0 ? 0 : sageID);
        }

        /// <summary>
        /// Get mapped ID for Sage / Pastel files - for value
        /// </summary>
        /// <param name="pValue">Value</param>
        /// <param name="pFieldName">Sage file field name</param>
        /// <param name="pGRVCreditNoteID">GRV Credit Note ID</param>
        private static async Task<long> getSageID(string pValue, string pFieldName, int pGRVCreditNoteID = -1)
        {
            // Starts at -1; the early return below hands back this -1 unclamped, while every other
            // path ends at the final return and yields 0 or more.
            long sageID = -1;
            if ((GarletorCache.ActiveVenue.AccountingSystem == (int)Enums.AccountingSystem.XeroOnline) ||
                (GarletorCache.ActiveVenue.AccountingSystem == (int)Enums.AccountingSystem.Xero) ||
                (GarletorCache.ActiveVenue.AccountingSystem == (int)Enums.AccountingSystem.XPelioUK) ||
                (GarletorCache.ActiveVenue.AccountingSystem == (int)Enums.AccountingSystem.Sandbox))
            {
                return sageID;
            }

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string cmd = "SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID " +
                                 "FROM GarletorPastelMappings WITH (NOLOCK) " +
                                 "WHERE GarletorPastelMappings." + pFieldName + " = @Value AND GRV_CreditNoteID" + (pGRVCreditNoteID > 0 ? $"={pGRVCreditNoteID}" : " IS NULL");

                    DB.CreateCommand(cmd, null);
                    // The value is bound as a parameter; a null pValue is sent as an empty string
                    // rather than a database null.
                    DB.AddParameter("@Value", DbType.String, pValue ?? string.Empty, ParameterDirection.Input);

                    using (DbDataReader SQLdata = await DB.ExecuteReader(true))
                    {
                        if (await SQLdata.ReadAsync())
                        {
                            sageID = await DB.SQLGetLongId(SQLdata, 0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Errors are logged and not rethrown; sageID is still -1 unless a read succeeded,
                // so the caller usually gets 0.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex, false);
            }

            // When no row matched, sageID is still -1 and is clamped to 0 here.
            return (sageID < 0 ? 0 : sageID);
        }

        #endregion

        #endregion
    }//eof class
}//eof namespace
