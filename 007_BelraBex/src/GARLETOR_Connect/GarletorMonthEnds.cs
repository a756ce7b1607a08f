/*
 * Reads accounting data for day-end and month-end reporting from the database and maps each result
 * row, by column position, into report structs. The transaction reader first looks up the
 * reconciliation dates around a range of recon IDs and then passes them to a stored procedure. The
 * credit-note reader takes caller-built SQL and hands the rows it finds to SdlAccountingExports
 * for enrichment. The GRV reader loads invoice headers and then attaches their detail lines.
 * Smaller helpers look up an export date, decide whether a forced day end is due, and forward a
 * deposit-ledger request with default arguments. Each method opens and disposes its own database
 * handler, so the methods share no state beyond GarletorCache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Net.Http;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Newtonsoft.Json;
using Logging;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using AutoMapper.Execution;

namespace BelraBex
{
    public partial class GarletorMonthEnds
    {
        /// <summary>
        /// Runs two commands on one handler in sequence, because the stored procedure needs the
        /// dates found by the first query. That query takes the highest SalesReconID below
        /// pStartReconID (for start 10 and recon 12, that could be 9) and reads its date as
        /// PrevReconDate. It also reads the date of pReconID as ReconDate. Both dates then become
        /// parameters of GetAccountingSummaryTransactions.
        /// </summary>
        static async Task<List<AccountingTransStruct>> getAccountingSummaryTransactions(int pStartReconID, int pReconID)
        {
            List<AccountingTransStruct> Transactions = new List<AccountingTransStruct>();
            // Both dates start at the SQL minimum date, so they keep that value if the lookup
            // query returns no row.
            DateTime ReconDate = SqlDateTime.MinValue.Value;
            DateTime PrevReconDate = SqlDateTime.MinValue.Value;
            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                // The date of pReconID is read from the table name returned by
                // GarletorCache.GetSharedTableName, while the earlier recon and its date come from
                // SdSalesRecon directly.
                string SQLstr = "DECLARE @SalesReconID AS INT; SET @SalesReconID = (SELECT TOP 1 SalesReconID FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID<" + pStartReconID + " ORDER BY SalesReconID DESC); DECLARE @SalesReconDate AS DATETIME; SET @SalesReconDate = (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=@SalesReconID); SELECT @SalesReconID,R1.SalesReconDate,@SalesReconDate FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R1 WITH (NOLOCK) WHERE R1.SalesReconID=" + pReconID;
                DB.CreateCommand(SQLstr);
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        await DB.SQLGetId(SQLdta, 0);
                        ReconDate = await DB.SQLGetDateTime(SQLdta, 1);
                        PrevReconDate = await DB.SQLGetDateTime(SQLdta, 2);
                    }
                    SQLdta.Dispose();
                }
                // Reuses the same handler for the stored procedure call; the parameters below must
                // be added after CreateCommand and before ExecuteReader.
                DB.CreateCommand("GetAccountingSummaryTransactions");
                DB.SetCommandType(CommandType.StoredProcedure);

                DB.SetCommandTimeout(0);
                DB.AddParameter("@StartSalesReconID", DbType.Int32, pStartReconID, ParameterDirection.Input);
                DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                DB.AddParameter("@LedgerID", DbType.Int32, 0, ParameterDirection.Input);
                // The report is always requested as a Recon report with @LedgerID 0; the two dates
                // found above bound the period.
                DB.AddParameter("@ReportType", DbType.Int32, (int)ReportAccountingType.Recon, ParameterDirection.Input);
                DB.AddParameter("@PrevSalesReconDate", DbType.DateTime, PrevReconDate, ParameterDirection.Input);
                DB.AddParameter("@SalesReconDate", DbType.DateTime, ReconDate, ParameterDirection.Input);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // Every field is read by column ordinal, so the order of this mapping must
                        // match the stored procedure's result set exactly.
                        AccountingTransStruct data = new AccountingTransStruct();

                        data.TransactionID = await DB.SQLGetId(SQLdta, 0);
                        data.ReservationID = await DB.SQLGetId(SQLdta, 1);
                        data.PaymentTypeID = await DB.SQLGetId(SQLdta, 2);
                        data.ExpenseTypeID = await DB.SQLGetId(SQLdta, 3);
                        data.ReconID = await DB.SQLGetId(SQLdta, 4);
                        data.DebtorsDayEnd = await DB.SQLGetId(SQLdta, 5);
                        data.EffectiveDate = await DB.SQLGetDateTime(SQLdta, 6);
                        data.Amount = await DB.SQLGetDecimal(SQLdta, 7);
                        data.Description = await DB.SQLGetString(SQLdta, 8);
                        data.ReverseReconID = await DB.SQLGetId(SQLdta, 9); ;
                        // A row counts as a reversal only when its ReverseReconID lies inside the
                        // inclusive range being reported. For start 10 and recon 12, a
                        // ReverseReconID of 11 or 12 gives true, while 13, 9 or -1 give false.
                        data.IsReversal = (data.ReverseReconID != -1 && data.ReverseReconID >= pStartReconID && data.ReverseReconID <= pReconID);
                        // A NULL refund flag is read as false rather than passed to
                        // Convert.ToBoolean.
                        data.IsReFund = await SQLdta.IsDBNullAsync(10) ? false : Convert.ToBoolean(SQLdta.GetValue(10));
                        data.InHouseDayEnd = await DB.SQLGetId(SQLdta, 12);
                        data.RefundID = await DB.SQLGetId(SQLdta, 13);
                        data.CancellationID = await DB.SQLGetId(SQLdta, 14);
                        data.OrigTranDebtorsDayEnd = await DB.SQLGetId(SQLdta, 15);
                        data.OrigTranReconID = await DB.SQLGetId(SQLdta, 16);
                        data.Refunded = await SQLdta.IsDBNullAsync(17) ? false : Convert.ToBoolean(SQLdta.GetValue(17));
                        data.ProductID = await DB.SQLGetId(SQLdta, 18);
                        data.AccountID = await DB.SQLGetId(SQLdta, 19);
                        data.ContactID = await DB.SQLGetId(SQLdta, 20);
                        data.LevyID = await DB.SQLGetId(SQLdta, 21);
                        data.LevySourceTranID = await DB.SQLGetId(SQLdta, 22);
                        data.CreatedDate = await DB.SQLGetDateTime(SQLdta, 23);
                        data.RefundedAmount = await DB.SQLGetDecimal(SQLdta, 24);
                        data.RefundedNowAmount = await DB.SQLGetDecimal(SQLdta, 25);
                        data.OrigTranEffectiveDate = await DB.SQLGetDateTime(SQLdta, 26);
                        data.OrigTranAmount = await DB.SQLGetDecimal(SQLdta, 27);

                        data.GLCode = await DB.SQLGetString(SQLdta, 28);
                        data.GLDescription = await DB.SQLGetString(SQLdta, 29);
                        // Column 30 holds a name whose meaning depends on the row. It becomes
                        // CompanyName when an account is set, otherwise GuestName when a contact
                        // is set, and is ignored when neither ID is positive.
                        if (data.AccountID > 0)
                        {
                            data.CompanyName = await DB.SQLGetString(SQLdta, 30);
                        }
                        else if (data.ContactID > 0)
                        {
                            data.GuestName = await DB.SQLGetString(SQLdta, 30);
                        }
                        data.CreditNoteID = await DB.SQLGetId(SQLdta, 31);
                        data.CreditNotePaid = await SQLdta.IsDBNullAsync(32) ? false : Convert.ToBoolean(SQLdta.GetValue(32));
                        data.ReturnedDate = await DB.SQLGetDateTime(SQLdta, 33);
                        // IsReturned is true for any ReturnedDate other than SqlDateTime.MinValue,
                        // the same value this method uses as its "no date" default.
                        data.IsReturned = data.ReturnedDate != SqlDateTime.MinValue.Value ? true : false;
                        data.TaxAmount = await DB.SQLGetDecimal(SQLdta, 34);
                        data.TaxPercentage = DBUtils.SQLGetDouble(SQLdta[35]);
                        data.TaxID = await DB.SQLGetId(SQLdta, 36);
                        data.BankDate = await DB.SQLGetDateTime(SQLdta, 37);
                        data.InvoiceID = await DB.SQLGetId(SQLdta, 38);
                        data.PosRevenueID = await DB.SQLGetId(SQLdta, 39);
                        data.OrigTranReverseReconID = await DB.SQLGetId(SQLdta, 41);
                        data.OrigTranCloseDate = await DB.SQLGetDateTime(SQLdta, 42);

                        // Reversals are reported with flipped signs, so an Amount of 150 with
                        // TaxAmount 19.5 becomes -150 and -19.5. This runs after both fields are
                        // read and before the row is stored.
                        if (data.IsReversal)
                        {
                            data.Amount = data.Amount * -1;
                            data.TaxAmount = data.TaxAmount * -1;
                        }

                        // When no GL code comes back, the POS code in column 40 is used instead,
                        // and "Undefined" is used when that is empty too. This keeps the code
                        // non-empty for grouping.
                        if (string.IsNullOrEmpty(data.GLCode))
                        {
                            string posCode = await DB.SQLGetString(SQLdta, 40);
                            if(string.IsNullOrEmpty(posCode))
                            {
                                data.GLCode = "Undefined";
                            }
                            else
                            {
                                data.GLCode = posCode;
                            }
                     
                        }

                        if (string.IsNullOrEmpty(data.GLDescription))
                        {
                            data.GLDescription = "Undefined";
                        }

                        // Any zero or negative POS revenue ID is normalised to -1, so consumers
                        // only need to test one marker value.
                        if (data.PosRevenueID <= 0)
                        {
                            data.PosRevenueID = -1;
                        }

                        // Columns 43 to 45 are read after the fallbacks above. The column
                        // ordinals, not the order of the reads, decide which value each field
                        // gets.
                        data.OrigTranIsDeposit = await SQLdta.IsDBNullAsync(43) ? false : Convert.ToBoolean(SQLdta.GetValue(43));
                        data.DateChanged = await DB.SQLGetDateTime(SQLdta, 44);
                        data.OrigTranGUID = await DB.SQLGetGuid(SQLdta, 45);
                        Transactions.Add(data);
                        data = default(AccountingTransStruct);
                    }
                    SQLdta.Dispose();
                }
            }

            return Transactions;
        }

        /// <summary>
        /// The caller's SQL must return, in order, the transaction ID, amount, refund ID,
        /// credit-note invoice ID and created date. Rows with a non-positive transaction ID are
        /// skipped.
        /// </summary>
        static async Task<List<AccountingTransStruct>> GetCreditNoteTransactions(string SQLstr)
        {
            List<AccountingTransStruct> transIds = new List<AccountingTransStruct>();

            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLstr);
                DB.SetCommandTimeout(0);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        int transactionID = await DB.SQLGetId(SQLdta, 0);
                        decimal amount = await DB.SQLGetDecimal(SQLdta, 1);
                        int refundID = await DB.SQLGetId(SQLdta, 2);
                        int credNoteInvID = await DB.SQLGetId(SQLdta, 3);
                        DateTime crDate = await DB.SQLGetDateTime(SQLdta, 4);

                        if (transactionID > 0)
                        {
                            transIds.Add(new AccountingTransStruct() { RefundID = refundID, Amount = amount, TransactionID = transactionID, InvoiceID = credNoteInvID, CreatedDate = crDate });
                        }
                    }
                    SQLdta.Dispose();
                }
            }
            // The collected rows are wrapped in a single AccountingLineItem, and the enriched list
            // from SdlAccountingExports is returned. When no rows qualify, an empty list is
            // returned without making that call.
            if (!GarletorCache.ListIsNullOrEmpty(transIds))
            {
                return await SdlAccountingExports.GetCreditNoteTransactions(new List<AccountingLineItem>() { new AccountingLineItem() { TransIds = transIds } });
            }
            return new List<AccountingTransStruct>();
        }

        /// <summary>
        /// Works in two phases. First it reads the invoice header rows from the caller's SQL, then
        /// it loads detail lines for all headers in one call. Returned-goods details are loaded
        /// when pIsCreditNotes is set, and received-goods details otherwise.
        /// </summary>
        static async Task<List<AccountingGRVInvoices>> getGRVInvoices(string GRVSQLstr, bool pIsCreditNotes = false)
        {
            List<AccountingGRVInvoices> grvInvoices = new List<AccountingGRVInvoices>();
            // This list collects each invoice's Reference value, not its OrderNumber column.
            // Detail lines are matched against Reference further down.
            List<string> orderNumbers = new List<string>();

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {

                DB.CreateCommand(GRVSQLstr);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        AccountingGRVInvoices grv = new AccountingGRVInvoices();
                        grv.SupplierName = await DB.SQLGetString(SQLdta, 0);
                        grv.Reference = await DB.SQLGetString(SQLdta, 1);
                        grv.OrderNumber = await DB.SQLGetString(SQLdta, 2);
                        grv.Amount = await DB.SQLGetDecimal(SQLdta, 3);
                        grv.TaxAmount = await DB.SQLGetDecimal(SQLdta, 4);
                        grv.TaxPerc = await DB.SQLGetDecimal(SQLdta, 5); ;
                        grv.InvoiceDate = await DB.SQLGetDateTime(SQLdta, 6);
                        grv.SupplierCode = await DB.SQLGetString(SQLdta, 7);
                        grv.GLCode = await DB.SQLGetString(SQLdta, 8);
                        grv.DeliveryFee = await DB.SQLGetDecimal(SQLdta, 9);
                        // The discount column is stored negated, so a discount of 25 is held as
                        // -25.
                        grv.Discount = (await DB.SQLGetDecimal(SQLdta, 10)) * -1;
                        // A non-empty company name in column 11 replaces the supplier name read
                        // from column 0.
                        string companyName = await DB.SQLGetString(SQLdta, 11);
                        if (!string.IsNullOrEmpty(companyName))
                            grv.SupplierName = companyName;
                        if (string.IsNullOrEmpty(grv.GLCode))
                            grv.GLCode = "Undefined";
                        grv.DeliveryFeeTax = await DB.SQLGetDecimal(SQLdta, 12);
                        grv.DiscountIncTax = await DB.SQLGetBoolean(SQLdta, 13);
                        grv.SupplierID = await DB.SQLGetLongId(SQLdta, 14);
                        grv.AccID = await DB.SQLGetId(SQLdta, 15);
                        grv.CreditnoteID = await DB.SQLGetId(SQLdta, 16);

                        orderNumbers.Add(grv.Reference);
                        grvInvoices.Add(grv);
                        grv = default(AccountingGRVInvoices);
                    }
                    SQLdta.Dispose();
                }

            }

            List<AccountingGRVInvoices> GRVInvoices = new List<AccountingGRVInvoices>();
            // Headers are only copied to the result when the detail lookup returns at least one
            // line. If it returns null or an empty list, the method returns an empty list even
            // though headers were read.
            if (grvInvoices != null && grvInvoices.Count > 0)
            {
                List<DetailsStruct> grvDetails;
                if (pIsCreditNotes) grvDetails = await GoodsReceived.GoodsReturnedDetails.LoadGoodsReturnedDetails(orderNumbers);
                else grvDetails = await GoodsReceived.GoodsReceivedDetails.LoadGoodsReceivedDetails(orderNumbers);

                if (grvDetails != null && grvDetails.Count > 0)
                {
                    for(int i = 0; i < grvInvoices.Count; i++)
                    {
                        // Each header is taken from the first list, changed, and then added to the
                        // separate result list. The result therefore holds the updated values
                        // whether the type is copied or shared.
                        AccountingGRVInvoices grv = grvInvoices[i];
                        grv.Details = new List<DetailsStruct>();
                        // Credit-note invoices get a suffix on the supplier name, so "Supplier X"
                        // becomes "Supplier X (Credit Note)".
                        if (pIsCreditNotes)
                            grv.SupplierName += " (Credit Note)";

                        // Scans every detail line for every header, comparing the detail's
                        // OrderNumber with the header's Reference. Each match is flagged as a
                        // general expense or not through SdhProduct before it is attached.
                        for (int j = 0; j < grvDetails.Count; j++)
                        {
                            if (grvDetails[j].OrderNumber == grvInvoices[i].Reference)
                            {
                                DetailsStruct det = grvDetails[j];
                                det.IsGeneralExpense = SdhProduct.IsGeneralExpense(det.ProductID);
                                grv.Details.Add(det);
                            }
                        }
                        GRVInvoices.Add(grv);
                    }
                }
            }
            return GRVInvoices;
        }

        /// <summary>
        /// Returns SqlDateTime.MinValue straight away for non-positive IDs. The one exception is -2
        /// with the Recon type, which is still queried as SalesReconID=-2. For example, -1 with
        /// Export returns the minimum date with no query.
        /// </summary>
        static async Task<DateTime> getExportDate(int pExportID, ReportAccountingType pAccountingType)
        {
            string SQLstr;
            DateTime exportDate = SqlDateTime.MinValue.Value;
            if (pExportID <= 0 && (pExportID != -2 || pAccountingType != ReportAccountingType.Recon)) return exportDate;
            SQLstr = "SELECT DateExported ";
            try
            {
                // The accounting type picks which table is read: export, sales recon or month end.
                // Any other type returns the minimum date.
                switch (pAccountingType)
                {
                    case ReportAccountingType.Export:
                        SQLstr = "SELECT DateExported FROM GarletorAccountingExports WITH (NOLOCK) WHERE AccountingExportID=" + pExportID;
                        break;
                    case ReportAccountingType.Recon:
                        SQLstr = "SELECT DateExported FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pExportID;
                        break;
                    case ReportAccountingType.MonthEnd:
                        SQLstr = "SELECT DateExported FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pExportID;
                        break;
                    default: return exportDate;
                }
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            exportDate = await DB.SQLGetDateTime(SQLdta, 0);
                        }
                        SQLdta.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, string.Empty, e, false, LordaliaLogCategory.None);
                throw new Exception("Could not get exportDate", e);
            }
            return exportDate;
        }

        /// <summary>
        /// Returns true when the venue's ForceDayEndDays is positive and more days than that have
        /// passed since the latest SalesReconDate. With a limit of 3, a last recon 5 days ago gives
        /// 1 (true), while 3 days ago gives 0 (false). A limit of 0 never forces a day end.
        /// </summary>
        public static async Task<bool> MustPerformDayEnd()
        {
            bool performDayEnd = false;
            try
            {
                string SQLstr = "SELECT (CASE WHEN (((SELECT ForceDayEndDays FROM SdVenues WITH (NOLOCK) WHERE VenueID > 0) > 0) AND ((SELECT DATEDIFF(DAY,(SELECT TOP 1 (SalesReconDate) FROM SdSalesRecon WITH (NOLOCK) ORDER BY SalesReconDate DESC),@CurrentDate)) > (SELECT ForceDayEndDays FROM SdVenues WITH (NOLOCK) WHERE VenueID > 0))) THEN (SELECT 1) ELSE (SELECT 0) END)";

                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    // The current date is supplied from Methods.GetCurrentDate as a parameter
                    // rather than taken from the database clock.
                    DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // A NULL result counts as false, and a missing row leaves the default
                            // of false.
                            performDayEnd = await SQLdta.IsDBNullAsync(0) ? false : Convert.ToBoolean(SQLdta.GetValue(0));
                        }
                        SQLdta.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Database, string.Empty, e, false, LordaliaLogCategory.None);
                throw new Exception("SdSalesRecon : Error in day end table, could not check if must perform DayEnd...", e);
            }

            return performDayEnd;
        }

        /// <summary>
        /// Shortcut overload that forwards pReconID with fixed defaults: minimum dates, -1, the
        /// Recon report type and 0.
        /// </summary>
        public static async Task<(AccountingReconStruct, DayEndAnalysisClass.LedgerMovements)> GetDepositLedgerReportData(int pReconID)
        {
            return await GetDepositLedgerReportData(pReconID, DateTime.MinValue, -1, DateTime.MinValue, (int)ReportAccountingType.Recon, 0);
        }
    }

    
}
