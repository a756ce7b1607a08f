/*
 * Checks whether the taxes and revenue centres behind an accounting export are mapped for the
 * Pastel_Xero or Pastel_Partner integrations. It also totals an export's charges, payments and
 * other amounts from the JSON objects built by the partial class's invoice, credit, payment and
 * allocation builders, and produces the summary posting for an export. Both validators return an
 * (ok, message) tuple: false with a readable list of unmapped items, or false with empty text when
 * the accounting system does not apply. The total helpers read only each JObject's "Total",
 * "ReportTotal" or line totals. GetAccountingData gathers export or summary data, builds line
 * items and passes them to PostToSummary.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Web;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns (true, "") when every relevant tax is mapped. Otherwise it returns false with a
        /// message naming the unmapped taxes. Venue-level tax settings are checked first, then the
        /// SdlPastelMappings table. Any exception is logged and rethrown wrapped.
        /// </summary>
        public static async Task<(bool, string)> ValidateTaxMapping(int pExportID, int pAccountingSystem, int pReportAccountingType)
        {
            string response = "";
            // Systems other than the two Pastel variants get (false, "") at once. A caller cannot
            // tell this from a failed check by the message alone.
            if (pAccountingSystem != (int)AccountingSystem.Pastel_Xero && pAccountingSystem != (int)AccountingSystem.Pastel_Partner)
                return (false, response);

            List<string> errors = new List<string>();

            try
            {

                // The property is read only for its getter's side effects; the value is discarded
                // before ActiveVenue is used below.
                _ = SdlCache.ActiveVenueFromDB;

                // Shared FROM/WHERE fragment for the mapping subqueries below; each system appends
                // its own non-null key column so that half-filled mapping rows do not count.
                string mappingSTR = "FROM SdlPastelMappings P WITH (NOLOCK) WHERE P.TaxID IS NOT NULL";
                string ExportField = "";
                string sql;
                string ExportTable = "";
                string ExportIDField = "";
                // Picks the transaction column that links rows to the export, plus the export
                // table and key used by the long-stay existence check. Month-ends and sales recons
                // have their own tables; anything else falls back to SdlAccountingExports.
                switch ((ReportAccountingType)pReportAccountingType)
                {
                    case ReportAccountingType.MonthEnd:
                        ExportField = "MonthEndID";
                        ExportTable = "SdlMonthEnds";
                        ExportIDField = "MonthEndID";
                        break;

                    case ReportAccountingType.Recon:
                        ExportField = "SalesReconID";
                        ExportTable = "SdSalesRecon";
                        ExportIDField = "SalesReconID";
                        break;

                    default:
                        ExportField = "Pastel_ExportID";
                        ExportTable = "SdlAccountingExports";
                        ExportIDField = "AccountingExportID";
                        break;
                }

                // Xero mappings are identified by numeric item IDs, where 0 means unset; Partner
                // mappings use item codes, where null or empty means unset.
                switch ((AccountingSystem)pAccountingSystem)
                {
                    case AccountingSystem.Pastel_Xero:
                        mappingSTR += " AND P.Pastel_InternalID IS NOT NULL";
                        if (SdlCache.ActiveVenue.PastelAccommodationTaxItemID == 0)
                            errors.Add("Accommodation Tax");
                        if (SdlCache.ActiveVenue.PastelExpensesTaxItemID == 0)
                            errors.Add("Expenses Tax");
                        // A missing long-stay tax item only counts as an error if it could be
                        // needed: either a cached tax is active with its rule active, or some
                        // unexported transaction in this export table is flagged long-stay. The
                        // Exists check spans every unexported export, not just pExportID.
                        if (SdlCache.ActiveVenue.PastelLongStayTaxItemID <= 0)
                        {
                            if (SdlCache.Taxes.Any(T => T.mIsActive && T.mRuleActive))
                                errors.Add("Long Stay Tax");
                            else if (await DBUtils.Exists("SdTransactions T", "INNER JOIN " + ExportTable + " E WITH (NOLOCK) ON T." + ExportField + "=E." + ExportIDField + " WHERE T.IsLongStay=" + DatabaseHandler.SQLBoolean(true) + " AND E.DateExported IS NULL"))
                                errors.Add("Long Stay Tax");
                        }
                        
                        if (SdlCache.ActiveVenue.PastelPurchasesTaxItemID == 0)
                            errors.Add("Purchases Tax");
                        break;

                    case AccountingSystem.Pastel_Partner:
                        mappingSTR += " AND P.InternalCode IS NOT NULL";
                        if (String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelAccommodationTaxItemCode))
                            errors.Add("Accommodation Tax");
                        if (String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelExpensesTaxItemCode))
                            errors.Add("Expenses Tax");

                        // Same long-stay rule as the Xero branch, with an empty code standing for
                        // "unset".
                        if (String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelLongStayTaxItemCode))
                        {
                            if (SdlCache.Taxes.Any(T => T.mIsActive && T.mRuleActive))
                                errors.Add("Long Stay Tax");
                            else if (await DBUtils.Exists("SdTransactions T", "INNER JOIN " + ExportTable + " E WITH (NOLOCK) ON T." + ExportField + "=E." + ExportIDField + " WHERE T.IsLongStay=" + DatabaseHandler.SQLBoolean(true) + " AND E.DateExported IS NULL"))
                                errors.Add("Long Stay Tax");
                        }

                        if (String.IsNullOrEmpty(SdlCache.ActiveVenue.PastelPurchasesTaxItemCode))
                            errors.Add("Purchases Tax");


                        break;
                }

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    // For a specific export, lists the tax names used by that export's
                    // transactions that lack a mapping. Long-stay mappings are stored under the
                    // negated TaxID: a long-stay transaction with tax 5 is mapped only by a row
                    // with TaxID -5, because -1 * -5 = 5. Long-stay rows get " Long Stay" appended
                    // to the name.
                    if (pExportID > 0)
                        sql = "SELECT SdlTaxes.Name + (CASE WHEN (SdTransactions.IsLongStay=" + DatabaseHandler.SQLBoolean(true) + ") THEN (' Long Stay') ELSE ('') END) FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlTaxes WITH (NOLOCK) ON SdlTaxes.TaxID=SdTransactions.Tax1_TaxID WHERE SdTransactions." + ExportField + "=" + pExportID + " AND SdTransactions.Tax1_TaxID IS NOT NULL GROUP BY SdTransactions.Tax1_TaxID,SdlTaxes.Name,SdTransactions.IsLongStay HAVING (SdTransactions.IsLongStay=" + DatabaseHandler.SQLBoolean(false) + " AND NOT EXISTS(SELECT P.TaxID " + mappingSTR + " AND P.TaxID=SdTransactions.Tax1_TaxID)) OR (SdTransactions.IsLongStay=" + DatabaseHandler.SQLBoolean(true) + " AND NOT EXISTS(SELECT P.TaxID " + mappingSTR + " AND ((-1) * P.TaxID)=SdTransactions.Tax1_TaxID)) ORDER BY SdTransactions.Tax1_TaxID";
                    else
                    {

                        // Without an export, checks every active tax. Column 0 holds the name if
                        // the tax has no normal mapping. Column 1 holds "Name - Long Stay" if it
                        // has no negated mapping; an empty string means mapped. A tax is only
                        // returned if it lacks a normal mapping, or has its rule active and lacks
                        // a long-stay mapping.
                        sql = "SELECT"
                            + " (CASE WHEN (TaxID NOT IN (SELECT P.TaxID " + mappingSTR + ")) THEN (SELECT Name) ELSE (SELECT '') END),"
                            + "(CASE WHEN (TaxID NOT IN (SELECT (-1 * P.TaxID) " + mappingSTR + ")) THEN (SELECT Name + ' - Long Stay') ELSE (SELECT '') END)"
                            + " FROM SdlTaxes WITH (NOLOCK) WHERE IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND (TaxID NOT IN (SELECT P.TaxID " + mappingSTR + ") OR ((RuleActive = " + DatabaseHandler.SQLBoolean(true) + ") AND TaxID NOT IN (SELECT (-1 * P.TaxID) " + mappingSTR + " AND P.TaxID < 0)))";
                    }
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            string tn = await DB.SQLGetString(SQLdta, 0);
                            // With a specific export, the first unmapped tax ends the check with a
                            // fixed instruction. The venue-level errors gathered above are not
                            // reported in that case.
                            if (pExportID > 0)
                            {
                                if (!string.IsNullOrEmpty(tn))
                                    return (false, "You need to first link the Xero tax codes before posting. Once completed please try again");
                            }
                            else
                            { 
                                // Both columns are merged into one list and skipped if already
                                // present, so a name is reported once even if it was also found in
                                // the venue settings.
                                if (!string.IsNullOrEmpty(tn) && !errors.Contains(tn))
                                    errors.Add(tn);

                                tn = await DB.SQLGetString(SQLdta, 1);
                                if (!string.IsNullOrEmpty(tn) && !errors.Contains(tn))
                                    errors.Add(tn);
                            }
                        }
                    }
                    // The message is a header line, a blank line, then one name per line. For
                    // example, errors ["Expenses Tax", "VAT"] give "...accounting
                    // system.\n\nExpenses Tax\nVAT".
                    if (errors.Count > 0)
                    {
                        response = "The following taxes are not mapped with accounting system.\n";

                        foreach (string s in errors)
                            response = $"{response}\n{s}";

                        return (false, response);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs against the active venue, then rethrows with a generic message; the
                // original exception is kept as InnerException.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.FDT_Accounting, "", ex);
                throw new Exception("Could not check export info", ex);
            }

            return (true, response);
        }

        /// <summary>
        /// Applies only to Pastel_Partner. Reports revenue centres used by the export's
        /// transactions that lack a usable mapping. A false result with text carries a message that
        /// ends in "Continue?".
        /// </summary>
        public static async Task<(bool, string)> ValidateRevCentreMapping(int pExportID, int pAccountingSystem, int pReportAccountingType)
        {
            string response = "";
            if (pAccountingSystem != (int)AccountingSystem.Pastel_Partner)
                return (false, response);

            List<string> errors = new List<string>();

            try
            {
                string ExportField = "";
                string sql;

                // Chooses the transaction column linking rows to the export; the default is the
                // regular accounting export ID.
                switch ((ReportAccountingType)pReportAccountingType)
                {
                    case ReportAccountingType.MonthEnd:
                        ExportField = "MonthEndID";
                        break;

                    case ReportAccountingType.Recon:
                        ExportField = "SalesReconID";
                        break;

                    default:
                        ExportField = "Pastel_ExportID";
                        break;
                }

                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())

                {
                    // The LEFT JOIN keeps a revenue centre only when no mapping row with a
                    // non-null, non-empty GUID exists (P.MappingID IS NULL). Grouping gives each
                    // centre once, sorted by name.
                    sql = "SELECT SdlPOSRevenueCentres.name "
                        + "FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPOSRevenueCentres WITH (NOLOCK) ON SdlPOSRevenueCentres.PosRevenueID=RevenueCentreID "
                        + "LEFT JOIN SdlPastelMappings P WITH (NOLOCK) ON P.PosRevenueID=RevenueCentreID AND P.InternalGUID IS NOT NULL AND P.InternalGUID<>'" + Guid.Empty + "' "
                        + "WHERE " + ExportField + "=" + pExportID + " AND P.MappingID IS NULL "
                        + "GROUP BY RevenueCentreID,SdlPOSRevenueCentres.name ORDER BY SdlPOSRevenueCentres.name";

                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            string tn = await DB.SQLGetString(SQLdta, 0);
                            if (pExportID > 0)
                            {
                                if (!string.IsNullOrEmpty(tn))
                                {
                                    if (!string.IsNullOrEmpty(tn) && !errors.Contains(tn))
                                        errors.Add(tn);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(tn) && !errors.Contains(tn))
                                    errors.Add(tn);

                                tn = await DB.SQLGetString(SQLdta, 1);
                                if (!string.IsNullOrEmpty(tn) && !errors.Contains(tn))
                                    errors.Add(tn);
                            }
                        }
                    }
                    // Any unmapped centre turns the result into (false, message), with the centre
                    // names listed one per line before the closing question.
                    if (errors.Count > 0)
                    {
                        response = "The following Tracking Categories does not exists in Xero. New categories will automatically be created to enable the posting per revenue centre. Alternatively remove the setting to post by revenue centre.";
                        foreach (string s in errors)
                            response = $"{response}\n{s}";
                        response = $"{response}\n\nContinue?";
                        return (false, response);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.FDT_Accounting, "", ex);
                throw new Exception("Could not check export info", ex);
            }

            return (true, response);
        }

        static decimal getTotal(JToken pLines)
        {
            decimal charges = 0;
            foreach (JToken Line in pLines)
                charges += Convert.ToDecimal(Line["Total"]);
            return charges;
        }

        /// <summary>
        /// Starts the invoice and retained-credit totals together and sums both once they finish.
        /// If either task fails, awaiting WhenAll throws, and the error is wrapped as "Could not
        /// generate totals".
        /// </summary>
        static async Task<decimal> GetChargesAsync(int pExportID)
        {
            decimal total = 0;
            try
            {
                Task<decimal> charges1Task = GetInvoiceCharges(pExportID);
                Task<decimal> charges2Task = GetRetCredCharges(pExportID);

                decimal[] returns = await Task.WhenAll(charges1Task, charges2Task);
                for (int i = 0; i < returns.Length; i++)
                    total += returns[i];

                return total;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not generate totals", ex);
            }
        }

        /// <summary>
        /// Builds the export's tax invoices with TaxInvoices and adds each invoice's line totals
        /// through getTotal.
        /// </summary>
        static async Task<decimal> GetInvoiceCharges(int pExportID)
        {
            decimal total = 0;
            try
            {
                List<JObject> taxInvoices = new List<JObject>();
                (_, taxInvoices, _) = await TaxInvoices(false, false, pExportID, pExportID, -1, true);
                foreach (JObject resObj in taxInvoices)
                    total += getTotal((JToken)resObj["Lines"]);

                return total;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not generate totals", ex);
            }
        }

        /// <summary>
        /// Sums the "ReportTotal" field of each retained-credit object built for the export.
        /// </summary>
        static async Task<decimal> GetRetCredCharges(int pExportID)
        {
            decimal total = 0;
            try
            {
                List<JObject> retCredInvoices = new List<JObject>();
                (_, retCredInvoices, _) = await RetainedCredits(false, retCredInvoices, pExportID, pExportID, -1);
                foreach (JObject resObj in retCredInvoices)
                    total += Convert.ToDecimal(resObj["ReportTotal"]);

                return total;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not generate totals", ex);
            }
        }

        /// <summary>
        /// Returns (total, others) as negative sums. Rows with a PaymentTypeID above 0, other than
        /// 31, reduce total. Otherwise, rows whose ExpenseTypeID is tips, unused gift-card
        /// liability, gift-card expense, gift-card redeemed or deposit reduce others. Example: a
        /// payment of 100 and a tips expense of 20 give (-100, -20).
        /// </summary>
        static async Task<(decimal, decimal)> GetPayments(int pExportID)
        {
            decimal total = 0;
            decimal others = 0;
            try
            {
                List<JObject> payments = new List<JObject>();
                (_, payments, _) = await Payments(false, payments, pExportID, pExportID, -1, true);
                foreach (JObject resObj in payments)
                {
                    bool supplier = resObj["PostSupplierPayment"] == null ? Convert.ToBoolean(resObj["PostSupplierPayment"]) : true;

                    // The (int) casts need "PaymentTypeID" and "ExpenseTypeID" on every object. A
                    // missing or null field throws, and the error surfaces as "Could not generate
                    // totals".
                    if ((int)resObj["PaymentTypeID"] > 0 && (int)resObj["PaymentTypeID"] != 31)
                        total -= Convert.ToDecimal(resObj["Total"]);
                    else if ((int)resObj["ExpenseTypeID"] > 0)
                    {
                        if ((int)resObj["ExpenseTypeID"] == (int)SdlAccountingExportTypes.ap_tips
                             || (int)resObj["ExpenseTypeID"] == (int)SdlAccountingExportTypes.ap_unusedgiftcardliability
                             || (int)resObj["ExpenseTypeID"] == (int)SdlAccountingExportTypes.ap_giftcardexpense
                             || (int)resObj["ExpenseTypeID"] == (int)SdlAccountingExportTypes.ap_giftcardredeemed
                             || (int)resObj["ExpenseTypeID"] == (int)SdlAccountingExportTypes.ap_deposit)
                            others -= Convert.ToDecimal(resObj["Total"]);
                    }

                    // This check runs separately from the chain above. A rounding row is
                    // subtracted from others as well as from total, unless its type value is 31.
                    if ((int)resObj["PaymentTypeID"] > 0 && (int)resObj["PaymentTypeID"] == (int)SdlAccountingExportTypes.ar_rounding)
                        others -= Convert.ToDecimal(resObj["Total"]);
                }

                return (total, others);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not generate totals", ex);
            }
        }

        static async Task<decimal> GetOthers(int pExportID)
        {
            decimal total = 0;
            try
            {
                List<JObject> expenseAllocations = new List<JObject>();
                expenseAllocations = new List<JObject>();
                (_, expenseAllocations, _) = await ExpenseAllocations(false, expenseAllocations, pExportID, pExportID, -1);
                foreach (JObject resObj in expenseAllocations)
                    total += Convert.ToDecimal(resObj["Total"]);

                // A fresh list is passed so the second call's allocations are kept apart from the
                // ones already added.
                expenseAllocations = new List<JObject>();
                List<JObject> creditNotes = new List<JObject>();
                (_, expenseAllocations, creditNotes, _) = await CreditNotes(false, expenseAllocations, creditNotes, false, pExportID, pExportID, -1, true, false);
                foreach (JObject resObj in expenseAllocations)
                    total -= getTotal((JToken)resObj["Lines"]);
                foreach (JObject resObj in creditNotes)
                    total -= Convert.ToDecimal(resObj["Total"]);

                return total;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not generate totals", ex);
            }
        }



        /// <summary>
        /// Returns an empty JObject for non-positive IDs, unless the request is a Recon whose ID is
        /// 0 or SdlReconX.Recon. Otherwise it returns the posting result. If the summary post
        /// fails, it returns an object holding only "Error".
        /// </summary>
        public static async Task<JObject> GetAccountingData(int pAccountingType, int pExportID)
        {
            int ReconID = pExportID;
            JObject returnObj = new JObject();

            if (pExportID <= 0)
            {
                if (pAccountingType != (int)ReportAccountingType.Recon || (pExportID != (int)SdlReconX.Recon && pExportID != 0))
                    return returnObj;
            }

            JObject postJObj = new JObject();

            try
            {
                AccountingExportStruct ExportData = default(AccountingExportStruct);
                // Only funds-transfer exports load export data here; this also seeds postJObj,
                // which PostToSummary later receives.
                if (pAccountingType == (int)ReportAccountingType.ExportFundsTransfer)
                {
                    (ExportData, postJObj) = await GetAccountingExportData(ReconID, false);
                }

                if (SdlCache.ActiveVenue.PostSummaryTotals)
                {
                    string summaryData;

                    // Month-end and recon types replace ExportData with their summary data. Other
                    // types keep whatever was loaded above, or the default value.
                    switch (pAccountingType)
                    {
                        case (int)ReportAccountingType.MonthEnd:
                            ExportData = await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.MonthEnd, ReconID);
                            break;

                        case (int)ReportAccountingType.Recon:
                            ExportData = await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.Recon, ReconID);
                            break;
                    }

                    AccountingPostData postData = new AccountingPostData()
                    {
                        ExportID = ReconID,
                        ExportDate = ExportData.Balances.CloseDate,
                        ReportAccountingType = (ReportAccountingType)pAccountingType,
                    };

                    // Line items come from DoSummaryTotals and are posted together with the export
                    // data and the current postJObj.
                    postData.LineItems = DoSummaryTotals(ExportData, (ReportAccountingType)pAccountingType, ReconID);

                    bool Xero;
                    (Xero, postJObj, summaryData) = await PostToSummary(postData, ExportData, postJObj);
                    
                    // On failure, the message is logged and a new object carrying only "Error" is
                    // returned, so no partial posting data reaches the caller.
                    if (!Xero)
                    {
                        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.FDT_Accounting, summaryData);

                        postJObj = new JObject();

                        postJObj["Error"] = summaryData;

                        return postJObj;
                    }
                }

                // Set on every path that completes without an exception, including when summary
                // totals are turned off.
                postJObj["SetExportDate"] = false;
            }
            catch (Exception ex)
            {
                // Exceptions are logged but not rethrown, so the caller gets postJObj as it stood
                // when the error occurred, possibly without "SetExportDate".
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SynergyFnB, "", ex);
            }
           
            return postJObj;
        }

    }
}
