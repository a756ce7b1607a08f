/*
 * Checks whether the items used by one accounting export have GL account mappings, and reports the
 * names of the unmapped ones. The items checked are products, levies, expense types, payment
 * types, goods-received products and, optionally, revenue centres. ValidateGLCodes runs a series
 * of SQL queries on one database handler, and each query selects the names of unmapped items.
 * getExportIDString supplies the WHERE fragment that ties each query to the export, chosen by
 * accounting type and table alias. Settings on SdlCache.ActiveVenue decide which query groups run
 * and which extra mapping levels count. Errors are logged and rethrown wrapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Data;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
//using FenteVio.DataObjects;
using Ionic.Zip;
using Infrastructure.Common.Enums;
using AutoMapper;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns (true, "") when nothing unmapped is found; otherwise (false, message), where the
        /// message lists one name per line. Item mappings are checked first and return early, so a
        /// revenue centre problem is reported only once the item mappings pass.
        /// </summary>
        public static async System.Threading.Tasks.Task<(bool valid, string response)> ValidateGLCodes(int pExportID, int pAccountingType)
        {
            // Stays empty on success, because only the two failure branches assign it.
            string response = "";
            // Shared by all item queries, so a name returned by several queries, such as a product
            // seen both through invoices and through the export, is listed once.
            List<string> errors = new List<string>();
            try
            {
                // The false/true flag selects the current and the previous closing date; together
                // they bound the invoice date window used by the "SdInvoices" fragments.
                DateTime closeDate = await GetClosedAccountingDate(pExportID, pAccountingType, false);
                DateTime prevCloseDate = await GetClosedAccountingDate(pExportID, pAccountingType, true);
                // One handler serves every query below; each query replaces the previous command
                // through CreateCommand before it runs.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string SQL;
                    // The invoice-based checks run only when the venue does not post summary
                    // totals; they find items reached through non-cancelled invoices whose filter
                    // comes from the "SdInvoices" fragment.
                    if (!SdlCache.ActiveVenue.PostSummaryTotals)
                    {
                        SQL = "select SdlProducts.name + ' / ' + SdlProductTypes.name FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdTransactions.ProductID " +
                            "INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProductTypes.ProductTypeID=SdlProducts.ProductTypeID " +
                            "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID " +
                            "INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE " + getExportIDString(pExportID, pAccountingType, "SdInvoices") + 
                            " and SxInvoiceTransaction.IsCancelled=0 and SdTransactions.ProductID is not null group by SdTransactions.ProductID,SdlProducts.name,SdlProductTypes.name";
                        // Extra GROUP BY columns are needed so the HAVING clauses added below can
                        // refer to the product's category and subcategory.
                        if (SdlCache.ActiveVenue.MapByCategory)
                        {
                            SQL += ",SdlProducts.ProductTypeID";
                        }
                        if (SdlCache.ActiveVenue.MapBySubCategory)
                        {
                            SQL += ",SdlProducts.SubCategoryID";
                        }
                        // Only mappings with no PosRevenueID count here. The conditions are joined
                        // with AND, so a product is reported only when it has no product mapping
                        // and also no category or subcategory mapping, for whichever levels are
                        // switched on.
                        SQL += " having (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.ProductID=SdTransactions.ProductID AND SdlGLCodes.PosRevenueID IS NULL))";
                        if (SdlCache.ActiveVenue.MapByCategory)
                        {
                            SQL += " AND (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.CategoryID=SdlProducts.ProductTypeID AND SdlGLCodes.PosRevenueID IS NULL))";
                        }
                        if (SdlCache.ActiveVenue.MapBySubCategory)
                        {
                            SQL += " AND (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.SubCategoryID=SdlProducts.SubCategoryID AND SdlGLCodes.PosRevenueID IS NULL))";
                        }
                        SQL += " order by SdTransactions.ProductID";
                        // The date parameters are added after CreateCommand because the Micro and
                        // POS "SdInvoices" fragments refer to @PrevReconDate and @ReconDate; for
                        // Macro the fragment does not use them.
                        DB.CreateCommand(SQL);
                        DB.AddParameter("@ReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(closeDate), ParameterDirection.Input);
                        DB.AddParameter("@PrevReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(prevCloseDate), ParameterDirection.Input);
                        DB.SetCommandTimeout(0);
                        using (var SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // Each row's name is read twice: once for the duplicate check and
                                // once to add it.
                                if (!errors.Contains(await DB.SQLGetString(SQLdta, 0)))
                                {
                                    errors.Add(await DB.SQLGetString(SQLdta, 0));
                                }
                            }
                        }
                        // A levy is reported when the scalar GLAccount lookup for it yields null,
                        // which happens when no mapping row exists or the mapped account is null.
                        SQL = "select (select name from SdlLevies where LevyID=SdTransactions.LevyID) from SdTransactions where TransactionID in (select SxInvoiceTransaction.TransactionID from SxInvoiceTransaction where SxInvoiceTransaction.InvoiceID " +
                            "in (select InvoiceID from SdInvoices where " + getExportIDString(pExportID, pAccountingType, "SdInvoices") + ") and SxInvoiceTransaction.IsCancelled=0) and LevyID is not null group by LevyID having (select GLAccount " + 
                            "from SdlGLCodes where LevyID=SdTransactions.LevyID) is null order by LevyID";
                        DB.CreateCommand(SQL);
                        DB.SetCommandTimeout(0);
                        DB.AddParameter("@ReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(closeDate), ParameterDirection.Input);
                        DB.AddParameter("@PrevReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(prevCloseDate), ParameterDirection.Input);
                        using (var SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                if (!errors.Contains(await DB.SQLGetString(SQLdta, 0)))
                                {
                                    errors.Add(await DB.SQLGetString(SQLdta, 0));
                                }
                            }
                        }
                        // Because the WHERE clause requires X.TransactionID and
                        // SdInvoices.InvoiceID to be non-null, the left joins to the invoice
                        // tables act as inner joins. Only the join to SdlGLCodes stays optional,
                        // and a missing match there, seen as a null GLAccount, marks the expense
                        // type as unmapped.
                        SQL = "select SdlExpenseTypes.name from SdTransactions T WITH (NOLOCK) INNER JOIN SdlExpenseTypes WITH (NOLOCK) ON SdlExpenseTypes.ExpenseTypeID=T.ExpenseTypeID LEFT JOIN SdlGLCodes WITH (NOLOCK) ON " +
                            "SdlGLCodes.ExpenseTypeID=T.ExpenseTypeID AND SdlGLCodes.PosRevenueID IS NULL LEFT JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.TransactionID=T.TransactionID LEFT JOIN SdInvoices WITH (NOLOCK) ON " +
                            "SdInvoices.InvoiceID=X.InvoiceID where " + getExportIDString(pExportID, pAccountingType, "SdInvoices") + " and X.IsCancelled=0 AND X.TransactionID IS NOT NULL AND SdInvoices.InvoiceID IS NOT NULL AND SdlGLCodes.GLAccount IS NULL " +
                            "and T.ExpenseTypeID is not null group by T.ExpenseTypeID,SdlExpenseTypes.name order by T.ExpenseTypeID";
                        DB.CreateCommand(SQL);
                        DB.SetCommandTimeout(0);
                        DB.AddParameter("@ReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(closeDate), ParameterDirection.Input);
                        DB.AddParameter("@PrevReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(prevCloseDate), ParameterDirection.Input);
                        using (var SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                if (!errors.Contains(await DB.SQLGetString(SQLdta, 0)))
                                {
                                    errors.Add(await DB.SQLGetString(SQLdta, 0));
                                }
                            }
                        }
                        // Payment types follow the same scalar-lookup rule as levies: a null
                        // result from SdlGLCodes means no usable mapping.
                        SQL = "select (select name from SdlPaymentTypes where PaymentTypeID=SdTransactions.PaymentTypeID) from SdTransactions where TransactionID in (select SxInvoiceTransaction.TransactionID from SxInvoiceTransaction where " +
                            "SxInvoiceTransaction.InvoiceID in (select InvoiceID from SdInvoices where " + getExportIDString(pExportID, pAccountingType, "SdInvoices") + ") and SxInvoiceTransaction.IsCancelled=0) and PaymentTypeID is not null " + 
                            "group by PaymentTypeID having (select GLAccount from SdlGLCodes where PaymentTypeID=SdTransactions.PaymentTypeID) is null order by PaymentTypeID";
                        DB.CreateCommand(SQL);
                        DB.SetCommandTimeout(0);
                        DB.AddParameter("@ReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(closeDate), ParameterDirection.Input);
                        DB.AddParameter("@PrevReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(prevCloseDate), ParameterDirection.Input);
                        using (var SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                if (!errors.Contains(await DB.SQLGetString(SQLdta, 0)))
                                {
                                    errors.Add(await DB.SQLGetString(SQLdta, 0));
                                }
                            }
                        }
                    }
                    // Runs whatever the summary-totals setting. It applies the same product rules
                    // as the invoice query, but filters SdTransactions directly by the export's ID
                    // column instead of by invoice date, so no date parameters are added.
                    SQL = "select SdlProducts.name + ' / ' + SdlProductTypes.name FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdTransactions.ProductID " +
                        "INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProductTypes.ProductTypeID=SdlProducts.ProductTypeID where " + getExportIDString(pExportID, pAccountingType, "SdTransactions") + 
                        " and SdTransactions.ProductID is not null group by SdTransactions.ProductID,SdlProducts.name,SdlProductTypes.name";
                    if (SdlCache.ActiveVenue.MapByCategory)
                    {
                        SQL += ",SdlProducts.ProductTypeID";
                    }
                    if (SdlCache.ActiveVenue.MapBySubCategory)
                    {
                        SQL += ",SdlProducts.SubCategoryID";
                    }
                    // Same mapping rule as the invoice branch: a product fails only when every
                    // enabled mapping level is missing.
                    SQL += " having (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.ProductID=SdTransactions.ProductID AND SdlGLCodes.PosRevenueID IS NULL))";
                    if (SdlCache.ActiveVenue.MapByCategory)
                    {
                        SQL += " AND (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.CategoryID=SdlProducts.ProductTypeID AND SdlGLCodes.PosRevenueID IS NULL))";
                    }
                    if (SdlCache.ActiveVenue.MapBySubCategory)
                    {
                        SQL += " AND (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.SubCategoryID=SdlProducts.SubCategoryID AND SdlGLCodes.PosRevenueID IS NULL))";
                    }
                    SQL += " order by SdTransactions.ProductID";
                    DB.CreateCommand(SQL);
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            if (!errors.Contains(await DB.SQLGetString(SQLdta, 0)))
                            {
                                errors.Add(await DB.SQLGetString(SQLdta, 0));
                            }
                        }
                    }
                    // Make sure that to include Products used in Non Invoiced GRVs
                    if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                    {
                        // Products received on goods-received notes are checked against
                        // Purchase_ProductID mappings, not sales mappings. The filter is applied
                        // to header alias H, so getExportIDString takes its default branch; for
                        // pExportID 7 and Micro that gives "H.MonthEndID=7". This check is skipped
                        // when the venue excludes supplier GRVs.
                        SQL = "select SdlProducts.Name + ' / ' + SdlProductTypes.Name from SdlGoodsReceivedDetail WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON H.OrderNumber=SdlGoodsReceivedDetail.OrderNumber " +
                            "INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdlGoodsReceivedDetail.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProductTypes.ProductTypeID=SdlProducts.ProductTypeID " +
                            "where " + getExportIDString(pExportID, pAccountingType, "H") + " and SdlGoodsReceivedDetail.ProductID is not null GROUP BY SdlGoodsReceivedDetail.ProductID,SdlProductTypes.Name,SdlProducts.Name having " +
                            "NOT EXISTS(select SdlGLCodes.GLAccount from SdlGLCodes where SdlGLCodes.Purchase_ProductID=SdlGoodsReceivedDetail.ProductID) order by SdlGoodsReceivedDetail.ProductID";
                        DB.CreateCommand(SQL);
                        DB.SetCommandTimeout(0);
                        using (var SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                if (!errors.Contains(await DB.SQLGetString(SQLdta, 0)))
                                {
                                    errors.Add(await DB.SQLGetString(SQLdta, 0));
                                }
                            }
                        }
                    }
                    // Make sure that to include Levies not in GL Mapping
                    SQL = "select (select name from SdlLevies where LevyID=SdTransactions.LevyID) from SdTransactions where " + getExportIDString(pExportID, pAccountingType, "SdTransactions") + " and LevyID is not null " +
                        "group by LevyID having (select GLAccount from SdlGLCodes where LevyID=SdTransactions.LevyID) is null order by LevyID";
                    // Levies on transactions belonging to the export; the same null-lookup rule as
                    // the invoice levy query applies.
                    DB.CreateCommand(SQL);
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            if (!errors.Contains(await DB.SQLGetString(SQLdta, 0)))
                            {
                                errors.Add(await DB.SQLGetString(SQLdta, 0));
                            }
                        }
                    }
                    // Make sure that to include Expense Types not in GL Mapping
                    SQL = "select (select name from SdlExpenseTypes where ExpenseTypeID=SdTransactions.ExpenseTypeID) from SdTransactions where " + getExportIDString(pExportID, pAccountingType, "SdTransactions") + " and " +
                        "ExpenseTypeID is not null group by ExpenseTypeID having ((select TOP 1 GLAccount from SdlGLCodes where ExpenseTypeID=SdTransactions.ExpenseTypeID AND SdlGLCodes.PosRevenueID IS NULL) is null) order by ExpenseTypeID";
                    // TOP 1 keeps the subquery to a single value when an expense type has several
                    // mappings, and only mappings without a PosRevenueID are considered.
                    DB.CreateCommand(SQL);
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            if (!errors.Contains(await DB.SQLGetString(SQLdta, 0)))
                            {
                                errors.Add(await DB.SQLGetString(SQLdta, 0));
                            }
                        }
                    }
                    // Make sure that to include Payment Types not in GL Mapping
                    SQL = "select (select name from SdlPaymentTypes where PaymentTypeID=SdTransactions.PaymentTypeID) from SdTransactions where " + getExportIDString(pExportID, pAccountingType, "SdTransactions") + " and " +
                        "PaymentTypeID is not null group by PaymentTypeID having (select GLAccount from SdlGLCodes where PaymentTypeID=SdTransactions.PaymentTypeID) is null order by PaymentTypeID";
                    // Payment types on the export's transactions, reported when their GLAccount
                    // lookup is null.
                    DB.CreateCommand(SQL);
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            if (!errors.Contains(await DB.SQLGetString(SQLdta, 0)))
                            {
                                errors.Add(await DB.SQLGetString(SQLdta, 0));
                            }
                        }
                    }
                    // The item failure is returned before the revenue centre check runs.
                    if (errors.Count > 0)
                    {
                        // Fails only when at least one name has visible text. A list holding only
                        // null or empty names lets validation continue to the revenue centres.
                        if (errors.Any(E => !string.IsNullOrEmpty(E) && !string.IsNullOrEmpty(E.Trim())))
                        {
                            response = "The following items are either Inactive or are not items which are marked as Can be Sold and therefore do not exist in the GL Mappings.\n\n" +
                                "Please rectify these items accordingly and update their GL Codes before continuing.\n";
                            // Null and empty names are left out of the message; whitespace-only
                            // names pass the check and are appended.
                            foreach (string sError in errors)
                            {
                                if (!string.IsNullOrEmpty(sError))
                                {
                                    response += "\n" + sError;
                                }
                            }
                            return (false, response);
                        }
                    }
                    // Check GL for Revenue Centres
                    if (SdlCache.ActiveVenue.MapRevCentres)
                    {
                        // Starts a fresh list so names from the item checks are not reported as
                        // revenue centres.
                        errors = new List<string>();
                        // Macro exports reach transactions through non-cancelled invoices. The
                        // other accounting types filter SdTransactions by the export's own ID
                        // column.
                        if (pAccountingType == (int)ReportAccountingType.Macro)
                        {
                            SQL = "SELECT SdlPOSRevenueCentres.name FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPOSRevenueCentres WITH (NOLOCK) ON SdlPOSRevenueCentres.PosRevenueID=SdTransactions.RevenueCentreID " +
                                "LEFT JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID LEFT JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID " +
                                "LEFT JOIN SdlGLCodes WITH (NOLOCK) ON SdlGLCodes.PosRevenueID=SdTransactions.RevenueCentreID WHERE SxInvoiceTransaction.TransactionID IS NOT NULL AND SdInvoices.InvoiceID IS NOT NULL AND " + 
                                getExportIDString(pExportID, pAccountingType, "SdInvoices") + " AND SxInvoiceTransaction.IsCancelled=0 AND SdlGLCodes.GLAccount IS NULL GROUP BY SdTransactions.RevenueCentreID,SdlPOSRevenueCentres.name " +
                                "ORDER BY SdTransactions.RevenueCentreID";
                        }
                        else
                        {
                            // A revenue centre counts as unmapped when no SdlGLCodes row has its
                            // PosRevenueID with a non-null GLAccount. Unlike the item checks, any
                            // PosRevenueID mapping is accepted here.
                            SQL = "SELECT SdlPOSRevenueCentres.name FROM SdTransactions WITH (NOLOCK) INNER JOIN SdlPOSRevenueCentres WITH (NOLOCK) ON SdlPOSRevenueCentres.PosRevenueID=SdTransactions.RevenueCentreID " +
                                "LEFT JOIN SdlGLCodes WITH (NOLOCK) ON SdlGLCodes.PosRevenueID=SdTransactions.RevenueCentreID WHERE " + getExportIDString(pExportID, pAccountingType, "SdTransactions") + 
                                " AND SdlGLCodes.GLAccount IS NULL GROUP BY SdTransactions.RevenueCentreID,SdlPOSRevenueCentres.name ORDER BY SdTransactions.RevenueCentreID";
                        }
                        DB.CreateCommand(SQL);
                        DB.SetCommandTimeout(0);
                        // Added for symmetry with the other invoice-based queries. For Macro the
                        // "SdInvoices" fragment does not use them, and the non-Macro branch
                        // filters SdTransactions, which also does not use them.
                        DB.AddParameter("@ReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(closeDate), ParameterDirection.Input);
                        DB.AddParameter("@PrevReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(prevCloseDate), ParameterDirection.Input);
                        using (var SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                if (!errors.Contains(await DB.SQLGetString(SQLdta, 0)))
                                {
                                    errors.Add(await DB.SQLGetString(SQLdta, 0));
                                }
                            }
                        }
                        // Any returned row fails validation here, even one with an empty name,
                        // because there is no blank-name check as there is for items.
                        if (errors.Count > 0)
                        {
                            response = "The following Revenue Centres do not have a GL Code mapping configured under Revenue Centre Setup - GL Code Mapping.\n\n" +
                                "Please map these Revenue Centres before continuing.\n";
                            foreach (string sError in errors)
                            {
                                if (!string.IsNullOrEmpty(sError))
                                {
                                    response += "\n" + sError;
                                }
                            }
                            return (false, response);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged against the active venue, then rethrown wrapped, so
                // callers get an exception rather than a false result.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", ex, false, LordaliaLogCategory.NONE);
                throw new Exception("Could not check export info", ex);
            }
            // Reached only when no check returned early; response is still empty.
            return (true, response);
        }
        private static string getExportIDString(int pExportID, int pAccountingType, string pFromTable)
        {
            // The int is cast to the enum, so a value that matches no named member falls to the
            // default Pastel_ExportID filter.
            switch ((ReportAccountingType)pAccountingType)
            {
                case ReportAccountingType.Micro:
                    switch (pFromTable)
                    {
                        case "SdTransactions":
                            // Unqualified column, so it relies on MonthEndID being unambiguous in
                            // the query; for pExportID 12 this gives " MonthEndID=12".
                            return " MonthEndID=" + pExportID.ToString();
                        case "SdInvoices":
                            // Half-open window: an invoice issued exactly at the previous closing
                            // date belongs to the earlier period, and one issued exactly at the
                            // current closing date belongs to this one.
                            return " IssueDate>@PrevReconDate AND IssueDate<=@ReconDate";
                        case "SdlGoodsReceivedDetail":
                            // Selects details whose header has a supplier other than the venue's
                            // own account and a receipt time before this month end's date. The
                            // receipt time must also be after the latest earlier month end, or
                            // there must be no earlier month end at all. For export 12 with an
                            // earlier month end 11, receipts between month end 11's date and month
                            // end 12's date qualify.
                            return " (EXISTS(SELECT H.DateTimeReceived FROM SdlGoodsReceivedHeader H WITH (NOLOCK) WHERE H.OrderNumber=SdlGoodsReceivedDetail.OrderNumber AND H.SupplierID IS NOT NULL " +
                                "AND H.SupplierID <> " + SdlCache.ActiveVenue.AccountID.ToString() + " AND H.DateTimeReceived < (SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pExportID.ToString() + 
                                ") AND ((NOT EXISTS(SELECT MonthEndID FROM SdlMonthEnds M WITH (NOLOCK) WHERE M.MonthEndID < " + pExportID.ToString() + ")) OR (H.DateTimeReceived > (SELECT MAX(MonthEndDate) FROM SdlMonthEnds M WITH (NOLOCK) " +
                                "WHERE M.MonthEndID < " + pExportID.ToString() + ")))))";
                        default:
                            // Qualified with the given table or alias, e.g. "H" with export 12
                            // gives "H.MonthEndID=12".
                            return pFromTable + ".MonthEndID=" + pExportID.ToString();
                    }
                case ReportAccountingType.POS:
                    switch (pFromTable)
                    {
                        case "SdTransactions":
                            // POS exports are keyed by sales reconciliation ID instead of month
                            // end, with the same unqualified-column rule as the Micro case.
                            return " SalesReconID=" + pExportID.ToString();
                        case "SdInvoices":
                            return " IssueDate>@PrevReconDate AND IssueDate<=@ReconDate";
                        case "SdlGoodsReceivedDetail":
                            // Same window as the Micro goods-received filter, bounded by
                            // SdSalesRecon dates instead of SdlMonthEnds dates.
                            return " (EXISTS(SELECT H.DateTimeReceived FROM SdlGoodsReceivedHeader H WITH (NOLOCK) WHERE H.OrderNumber=SdlGoodsReceivedDetail.OrderNumber AND H.SupplierID IS NOT NULL " +
                                "AND H.SupplierID <> " + SdlCache.ActiveVenue.AccountID.ToString() + " AND H.DateTimeReceived < (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pExportID.ToString() + 
                                ") AND ((NOT EXISTS(SELECT SalesReconID FROM SdSalesRecon M WITH (NOLOCK) WHERE M.SalesReconID < " + pExportID.ToString() + ")) OR (H.DateTimeReceived > (SELECT MAX(SalesReconDate) FROM SdSalesRecon M " +
                                "WITH (NOLOCK) WHERE M.SalesReconID < " + pExportID.ToString() + ")))))";
                        default:
                            return pFromTable + ".SalesReconID=" + pExportID.ToString();
                    }
                case ReportAccountingType.Macro:
                    // Macro goods-received details are matched through their header's
                    // Pastel_ExportID, since the filter is on the detail table.
                    if(pFromTable == "SdlGoodsReceivedDetail")
                    {
                        return " (EXISTS(SELECT H.DateTimeReceived FROM SdlGoodsReceivedHeader H WITH (NOLOCK) WHERE H.OrderNumber=SdlGoodsReceivedDetail.OrderNumber AND H.Pastel_ExportID=" + pExportID.ToString() + "))";
                    }
                    // Covers every other table for Macro, e.g. "SdInvoices" with export 5 gives
                    // "SdInvoices.Pastel_ExportID=5", so no date parameters are used.
                    return pFromTable + ".Pastel_ExportID=" + pExportID.ToString();
                default:
                    // Any other accounting type filters by Pastel_ExportID, the same as Macro.
                    return pFromTable + ".Pastel_ExportID=" + pExportID.ToString();
            }
        }
    }
}
