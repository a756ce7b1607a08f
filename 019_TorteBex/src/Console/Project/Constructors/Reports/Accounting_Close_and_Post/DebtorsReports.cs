/*
 * Builds an "Outstanding Debtors" spreadsheet report for a close-and-post accounting period, and
 * cross-checks report totals across every closed period. GetReport writes a two-column
 * Debtor/Balance sheet through the ClosedXML wrapper and fills it from getDebtors. getDebtors
 * pulls tax invoices, retained credits, payments, expense allocations and credit notes from
 * SdlAccountingExports and folds each row into one list through addDebtor, which renames rows and
 * merges them so each account, guest, casual or deposit bucket ends up with a single balance. The
 * fields excelView, mCol and mRow are reset by every GetReport call, so calls on one instance must
 * not overlap. VerifyCloseAndPost walks the exports in ID order and compares each period's report
 * totals with running totals built from stored figures, stopping at the first mismatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML = TorteBex.ClosedXML;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using BelraBex;
using System.Data;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex.Accounting_Close_and_Post
{
    /// <summary>
    /// Holds the sheet and cursor for one report at a time; VerifyCloseAndPost creates a new
    /// instance per period so that state never carries over.
    /// </summary>
    public class DebtorsReports
    {

        /// <summary>
        /// Guests keeps only rows with no account and a positive reservation, and names them per
        /// reservation. All keeps every row but pools non-account rows under control names.
        /// </summary>
        public enum DebtorType
        {
            All = 0,
            Guests = 1
        }

        /// <summary>
        /// Selects which source sets getDebtors reads. Charges covers tax invoices and retained
        /// credits. Payments covers non-refund payments and refunds. Other covers expense-type
        /// payment rows, expense allocations and credit notes. All reads every set.
        /// </summary>
        public enum ReportType
        {
            All = 0,
            Charges = 1,
            Payments = 2,
            Other = 3
        }

        #region Member Variables

        /// <summary>
        /// Created fresh in each GetReport call; getPayments is reached only with a null sheet
        /// here, so it never writes into this one.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// One-based column and row cursor into excelView; after GetReport finishes, mRow points at
        /// the total row.
        /// </summary>
        private int mCol;
        private int mRow;
        /// <summary>
        /// Passed as the account filter to every SdlAccountingExports query and checked again by
        /// mayShow. Any value of zero or below lets all accounts through mayShow.
        /// </summary>
        private int mSelectedAccountID = -1;

        #endregion


        #region Extension CloseAndPostVerification
        /// <summary>
        /// Returns nothing: the loop simply ends at the first period whose charges, payments, other
        /// or closing balance differ from the expected figures by more than 0.2.
        /// </summary>
        public static async Task VerifyCloseAndPost(){
            var list = await SdlAccountingExports.loadAccountsExported(-1);
            // Running totals accumulate period by period, so the exports must be visited in
            // ascending export ID.
            list = list.OrderBy(C => C.AccountingExportID).ToList();

            decimal totalCharges = 0;
            decimal totalReceipts = 0;
            decimal totalOther = 0;

            foreach(AccountingExportData close in list)
            {
                // A new instance per period gives every report a clean sheet and cursor.
                var report = new Accounting_Close_and_Post.DebtorsReports();

                // Export 1 has no earlier period to add to, so its expected totals are taken from
                // its own reports. The checks below then compare those reports with themselves.
                if(close.AccountingExportID == 1)
                {
                    var chargesReport = await report.GetReport(DebtorsReports.DebtorType.All, false, close.AccountingExportID, close.DateClosed, DebtorsReports.ReportType.Charges);
                    totalCharges = chargesReport.Total;

                    var paymentsReport = await report.GetReport(DebtorsReports.DebtorType.All, false, close.AccountingExportID, close.DateClosed, DebtorsReports.ReportType.Payments);
                    totalReceipts = paymentsReport.Total;

                    var otherReport = await report.GetReport(DebtorsReports.DebtorType.All, false, close.AccountingExportID, close.DateClosed, DebtorsReports.ReportType.Other);
                    totalOther = otherReport.Total;
                }
                else
                {
                    // Later periods add their stored figures to the running totals. Example:
                    // export 1 charges total 1000.00 and export 2 has Sales 250.00, so export 2's
                    // Charges report must come to 1250.00 within 0.2.
                    totalCharges += close.Sales;
                    totalReceipts += close.Payments;
                    totalOther += close.Expenses;
                }

                var chargesCollection = await report.GetReport(DebtorsReports.DebtorType.All, false, close.AccountingExportID, close.DateClosed, DebtorsReports.ReportType.Charges);
                decimal charges = chargesCollection.Total;
                if(!Compare(charges, totalCharges))
                {
                    break;
                }

                var paymentsCollection = await report.GetReport(DebtorsReports.DebtorType.All, false, close.AccountingExportID, close.DateClosed, DebtorsReports.ReportType.Payments);
                decimal payments = paymentsCollection.Total;
                if(!Compare(payments, totalReceipts))
                {
                    break;
                }

                var otherCollection = await report.GetReport(DebtorsReports.DebtorType.All, false, close.AccountingExportID, close.DateClosed, DebtorsReports.ReportType.Other);
                var other = otherCollection.Total;
                // Besides the "other" total, the sum of the three report totals must match the
                // period's stored CloseBalance within the same tolerance.
                if(!Compare(other, totalOther) || !Compare(charges + payments + other, close.CloseBalance ))
                {
                    break;
                }
            }            
        }

        /// <summary>
        /// Returns true when the two values differ by at most 0.2 either way, with the bounds
        /// included. Example: 100.15 against 100.00 differs by 0.15 and gives true; 100.25 differs
        /// by 0.25 and gives false, as does 99.75.
        /// </summary>
        private static bool Compare(decimal pVal1, decimal pVal2)
        {
            if((pVal1-pVal2) > 0.2M)
            {
                return false;
            }

            if ((pVal1 - pVal2) < -0.2M)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Report Generation
        /// <summary>
        /// Convenience overload that covers every report type and hands back only the viewer model,
        /// dropping the total.
        /// </summary>
        public async Task<ReportModel> GetReport(DebtorsReports.DebtorType pDebtorType, bool pExcludeDeposits, int pExportId, DateTime pCloseDate)
        {
            return (await GetReport(pDebtorType, pExcludeDeposits, pExportId, pCloseDate, ReportType.All)).Report;
        }

        /// <summary>
        /// Writes a header row, then one row per debtor with a nonzero merged balance, then a bold
        /// total row. It returns the viewer model together with that total, and VerifyCloseAndPost
        /// compares the total.
        /// </summary>
        public async Task<DebtorsReportResult> GetReport(DebtorsReports.DebtorType pDebtorType, bool pExcludeDeposits, int pExportId, DateTime pCloseDate, DebtorsReports.ReportType pReportType)
        {
            pCloseDate = pCloseDate.ToEndOfDay();
            // startDate is used only to build the period text in the description below.
            var startDate = await SdlAccountingExports.GetClosedAccountingDate(pExportId, (int)Infrastructure.Common.Enums.ReportAccountingType.CloseAndPost, true);

            decimal total = 0;

            // The header is used as the sheet name, the report title and inside the first
            // description line.
            var header = "Outstanding Debtors";
            if (pDebtorType == DebtorType.Guests)
            {
                header = "Outstanding Guest Debtors";
            }
            else if (pDebtorType == DebtorType.All)
            {
                header = "Outstanding Debtors";
            }

            List<string> description = new List<string>();
            description.Add("This report displays all " + header.ToLower() + " that appear on any of the selected and older closed periods");
            // Export 1 is described as "Up until <close>". Later exports run from one second after
            // startDate to the close.
            description.Add("Period Closed Off : " + (pExportId == 1 ? ("Up until " + pCloseDate.ToString()) : ((startDate.AddSeconds(1).ToString()) + " to " + pCloseDate.ToString())));

            // Every call starts a new sheet and resets the cursor. firstRow stays -1 until a data
            // row is written.
            excelView = new ClosedXML(header);
            mCol = 1;
            mRow = 1;
            var firstRow = -1;

            try
            {
                //Set column widths
                excelView.setRowFontBold(mRow);

                // Column 1 holds debtor names (width 24, left aligned) and column 2 holds balances
                // (width 15, currency format, right aligned), both in 8-point type.
                excelView.setColWidth(mCol, 24);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "Debtor");

                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Balance");

                // getDebtors has already merged the rows, so each entry here is one debtor bucket
                // with its net balance.
                var debtors = await getDebtors(pDebtorType, pExcludeDeposits, pExportId, pCloseDate, pReportType);
               
                foreach (var c in debtors)
                {
                    // Rows whose Balance IsZero are skipped, so a debtor whose charges and
                    // payments cancel out takes no row and adds nothing to the total.
                    if (!c.Balance.IsZero())
                    {
                        mCol = 1;
                        mRow++;
                        // Records the first data row; the later rows are found through mRow.
                        if (firstRow <= 0)
                        {
                            firstRow = mRow;
                        }

                        excelView.setCellValue(mRow, mCol++, c.Name.Trim());
                        excelView.setCellValue(mRow, mCol++, c.Balance);
                        total += c.Balance;
                    }
                }
                // When no debtor row is written, lastRow is 1 (the header row) and firstRow is
                // still -1.
                var lastRow = mRow;
                // The total row sits directly below the last data row, and its value is the sum of
                // the balances written above it.
                mRow++;
                mCol = 1;

                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, total);
                excelView.Sort(firstRow, 1, lastRow, 2, 1, true);
                // The close date is passed as both date arguments, along with the header and the
                // description lines.
                var rpt = new ReportConverter.FromExcelReport(excelView, header, new List<string>(), description, pCloseDate, pCloseDate, false);
                return new DebtorsReportResult() { Report = rpt.GetReportViewer(), Total = total };
            }
            catch (System.Exception ex)
            {
                // Any failure while building the sheet or reading data is rethrown with this
                // message, and the original exception is kept as the inner exception.
                throw new System.Exception("Could not generate report", ex);
            }
        }
        #endregion


        #region Helper functions

        /// <summary>
        /// Gathers signed amounts from the sources the report type selects: positive for charges
        /// and negative for payments, refunds and credits. Each amount goes through addDebtor, so
        /// the returned list holds one entry per merged debtor bucket.
        /// </summary>
        private async Task<List<Debtor>> getDebtors(DebtorsReports.DebtorType pDebtorType, bool pExcludeDeposits, int pExportId, DateTime pCloseDate, DebtorsReports.ReportType pReportType)
        {
            int exportID = Convert.ToInt32(pExportId);

            List<Debtor> debtors = new List<Debtor>();

            try
            {
                Debtor temp;
                // Charges are tax invoices summed per invoice, plus retained credits.
                if (pReportType == ReportType.All || pReportType == ReportType.Charges)
                {
                    List<JObject> objList = new List<JObject>();
                    (bool success, List<JObject> objList, string errLog) itResult = await SdlAccountingExports.TaxInvoices(false, false, 1, exportID, mSelectedAccountID, false, false);
                    objList = itResult.objList;

                    foreach (JObject obj in objList)
                    {
                        decimal tax = 0;
                        decimal excl = 0;
                        decimal total = 0;

                        // Only the summed Total becomes the balance; tax and the exclusive amount
                        // are computed but not used here.
                        getOneLine(obj["Lines"], out tax, out excl, out total, pExcludeDeposits);
                        temp = new Debtor();
                        temp.Balance = total;
                        // getDebtor replaces an empty name with "Casual Sale" before addDebtor may
                        // rename the row again.
                        temp.Name = getDebtor(obj["Debtor"].ToString());
                        temp.ReservationID = Convert.ToInt32(obj["ResID"]);
                        temp.AccountID = Convert.ToInt32(obj["AccID"]);
                        addDebtor(ref debtors, temp, pDebtorType);
                    }

                    objList = new List<JObject>();
                    (bool success, List<JObject> objList, string errLog) rcResult = await SdlAccountingExports.RetainedCredits(false, objList, 1, exportID, mSelectedAccountID);
                    objList = rcResult.objList;

                    foreach (JObject obj in objList)
                    { 
                        // Since && binds tighter than ||, a row counts as a deposit when it is
                        // flagged as one, or when it has a negative total effective after the
                        // close. Example: a total of -50 effective after the close is a deposit;
                        // the same row effective on or before the close is a deposit only if
                        // flagged.
                        bool isDeposit = obj["OrigTranIsDeposit"] != null && Convert.ToBoolean(obj["OrigTranIsDeposit"])
                            || Convert.ToDecimal(obj["ReportTotal"]) < 0M && Convert.ToDateTime(obj["DateEffective"]) > pCloseDate;

                        // A row is dropped only when deposits are excluded and it is a deposit.
                        // Otherwise isDeposit is passed on, so in All mode deposit rows are pooled
                        // under "Deposit Control".
                        if (!pExcludeDeposits || !isDeposit)
                        {
                            temp = new Debtor();
                            temp.Name = getDebtor(obj["ReportDebtor"].ToString());
                            temp.Balance = Convert.ToDecimal(obj["ReportTotal"]);
                            temp.ReservationID = Convert.ToInt32(obj["ResID"]);
                            temp.AccountID = Convert.ToInt32(obj["AccID"]);
                            addDebtor(ref debtors, temp, pDebtorType, isDeposit);
                        }
                    }
                }

                // The payment rows are fetched once and shared by the Payments and Other branches
                // below.
                var objList2 = new List<JObject>();
                if (pReportType == ReportType.All || pReportType == ReportType.Payments || pReportType == ReportType.Other)
                {
                    (bool success, List<JObject> objList, string errLog) pResult = await SdlAccountingExports.Payments(false, objList2, 1, exportID, mSelectedAccountID, false);
                    objList2 = pResult.objList;                 
                }

                // The deposit pass and the other pass in getPayments use complementary tests, so
                // each qualifying payment is counted exactly once. When deposits are excluded,
                // payments for a reservation that take effect after the close are left out.
                if (pReportType == ReportType.All || pReportType == ReportType.Payments)
                {
                    if (!pExcludeDeposits)
                    {
                        // getPayments calls addDebtor without the deposit flag, so deposit
                        // payments merge by account or guest rather than into "Deposit Control".
                        getPayments(true, objList2, ref debtors, pDebtorType, pCloseDate);

                    }
                    getPayments(false, objList2, ref debtors, pDebtorType, pCloseDate);

                    // Refund rows are skipped by getPayments and handled here instead, with their
                    // sign flipped.
                    foreach (JObject obj in objList2)
                    {
                        if (SdlPaymentType.IsRefund(Convert.ToInt32(obj["PaymentTypeID"])))
                        {
                            // A refund is kept unless deposits are excluded and the refund carries
                            // a true OrigTranIsDeposit flag.
                            if (!pExcludeDeposits || obj["OrigTranIsDeposit"] == null || !Convert.ToBoolean(obj["OrigTranIsDeposit"]))
                            {
                                temp = new Debtor();
                                temp.Balance = Convert.ToDecimal(obj["Total"]) * -1;
                                temp.Name = getDebtor(obj["Debtor"].ToString());
                                temp.ReservationID = Convert.ToInt32(obj["ResID"]);
                                temp.AccountID = Convert.ToInt32(obj["AccID"]);
                                addDebtor(ref debtors, temp, pDebtorType);
                            }
                        }
                    }
                }

                // Only payment rows with PaymentTypeID zero or below count as expense rows here.
                // Expense types 17, 18 and 19 are added first, then type 6.
                if (pReportType == ReportType.All || pReportType == ReportType.Other)
                {
                    int expenseType = -1;

                    foreach (JObject obj in objList2)
                    {
                        expenseType = Convert.ToInt32(obj["ExpenseTypeID"]);
                        if (Convert.ToInt32(obj["PaymentTypeID"]) <= 0)
                        {
                            if (expenseType == 18 || expenseType == 19 || expenseType == 17)
                            {
                                temp = new Debtor();
                                // Expense rows are negated like payments, so a Total of 80 lowers
                                // the debtor's balance by 80.
                                temp.Balance = Convert.ToDecimal(obj["Total"]) * -1;
                                temp.Name = getDebtor(obj["Debtor"].ToString());
                                temp.ReservationID = Convert.ToInt32(obj["ResID"]);
                                temp.AccountID = Convert.ToInt32(obj["AccID"]);
                                addDebtor(ref debtors, temp, pDebtorType);
                            }
                        }
                    }

                    expenseType = -1;
                    foreach (JObject obj in objList2)
                    {
                        expenseType = Convert.ToInt32(obj["ExpenseTypeID"]);
                        if (Convert.ToInt32(obj["PaymentTypeID"]) <= 0)
                        {
                            if (expenseType == 6)
                            {
                                temp = new Debtor();
                                temp.Balance = Convert.ToDecimal(obj["Total"]) * -1;
                                temp.Name = getDebtor(obj["Debtor"].ToString());
                                temp.ReservationID = Convert.ToInt32(obj["ResID"]);
                                temp.AccountID = Convert.ToInt32(obj["AccID"]);
                                addDebtor(ref debtors, temp, pDebtorType);
                            }
                        }
                    }

                    // Expense allocations are added with their sign as given, unlike the payment
                    // and credit-note rows.
                    objList2 = new List<JObject>();
                    (bool success, List<JObject> objList, string errLog) eaResult = await SdlAccountingExports.ExpenseAllocations(false, objList2, 1, exportID, mSelectedAccountID);
                    objList2 = eaResult.objList;
                    foreach (JObject obj in objList2)
                    {
                        temp = new Debtor();
                        temp.Balance = Convert.ToDecimal(obj["Total"]);
                        temp.Name = getDebtor(obj["Debtor"].ToString());
                        temp.ReservationID = Convert.ToInt32(obj["ResID"]);
                        temp.AccountID = Convert.ToInt32(obj["AccID"]);
                        addDebtor(ref debtors, temp, pDebtorType);
                    }

                    objList2 = new List<JObject>();
                    List<JObject> objList2_DEP = new List<JObject>();
                    (bool success, List<JObject> objList, List<JObject> objList2_DEP, string errLog) cnResult = await SdlAccountingExports.CreditNotes(false, objList2, objList2_DEP, false, 1, exportID, mSelectedAccountID, false, true);
                    // CreditNotes returns two lists. Ordinary credit notes contribute each line's
                    // Total, while the deposit list contributes each note's own Total; both are
                    // negated.
                    objList2 = cnResult.objList;
                    objList2_DEP = cnResult.objList2_DEP;
                    foreach (JObject obj in objList2)
                    {
                        // Every line becomes its own Debtor, and all of them merge into the same
                        // bucket through addDebtor.
                        foreach (JToken item in obj["Lines"])
                        {
                            temp = new Debtor();
                            temp.Balance = Convert.ToDecimal(item["Total"]) * -1;
                            temp.Name = getDebtor(obj["Debtor"].ToString());
                            temp.ReservationID = Convert.ToInt32(obj["ResID"]);
                            temp.AccountID = Convert.ToInt32(obj["AccID"]);
                            addDebtor(ref debtors, temp, pDebtorType);
                        }
                    }
                    foreach (JObject obj in objList2_DEP)
                    {
                        temp = new Debtor();
                        temp.Balance = Convert.ToDecimal(obj["Total"]) * -1;
                        temp.Name = getDebtor(obj["Debtor"].ToString());
                        temp.ReservationID = Convert.ToInt32(obj["ResID"]);
                        temp.AccountID = Convert.ToInt32(obj["AccID"]);
                        addDebtor(ref debtors, temp, pDebtorType);
                    }
                }

                return debtors;
            }
            catch (System.Exception ex)
            {
                // Wraps any data or conversion failure, keeping the original exception as the
                // inner one.
                throw new Exception("Could not generate debtors", ex);
            }
        }

        /// <summary>
        /// Sums Tax, Exclusive and Total over the lines, skipping lines flagged OrigTranIsDeposit
        /// when deposits are excluded. With no lines, all three results are 0. Example: line totals
        /// 100 and 20, the second flagged, with exclusion on, give a total of 100.
        /// </summary>
        private void getOneLine(JToken pLines, out decimal tax, out decimal excl, out decimal total, bool pExcludeDeposits)
        {
            tax = 0;
            excl = 0;
            total = 0;
            foreach (JToken item in pLines)
            {
                if (pExcludeDeposits && item["OrigTranIsDeposit"] != null && Convert.ToBoolean(item["OrigTranIsDeposit"]))
                {
                    //do nothing
                }
                else
                {
                    tax = tax + Convert.ToDecimal(item["Tax"]);
                    excl = excl + Convert.ToDecimal(item["Exclusive"]);
                    total = total + Convert.ToDecimal(item["Total"]);
                }
            }
        }

        /// <summary>
        /// Null or empty names become "Casual Sale"; any other name is returned unchanged.
        /// </summary>
        private string getDebtor(string pDebtor)
        {
            if (string.IsNullOrEmpty(pDebtor))
            {
                return "Casual Sale";
            }
            return pDebtor;
        }

        /// <summary>
        /// First filters and renames the row for the debtor type, then adds its balance to a
        /// matching entry or appends it as a new one. In Guests mode only rows with no account and
        /// a positive reservation pass, and their name gets " - &lt;reservation&gt;". In All mode
        /// deposits become "Deposit Control" with both IDs set to -1, rows with neither ID become
        /// "Casual Sales", and rows with only a reservation become "Guest Control".
        /// </summary>
        void addDebtor(ref List<Debtor> pDebtors, Debtor pDebtor, DebtorType pDebtorType, bool pIsDeposit = false)
        {
            if (pDebtorType == DebtorType.Guests)
            {
                if (!(pDebtor.AccountID <= 0 && pDebtor.ReservationID > 0))
                {
                    return;
                }

                pDebtor.Name = pDebtor.Name + (" - " + pDebtor.ReservationID);
            }
            else if (pDebtorType == DebtorType.All)
            {
                if (pIsDeposit)
                {
                    pDebtor.Name = "Deposit Control";
                    pDebtor.AccountID = -1;
                    pDebtor.ReservationID = -1;
                }
                else if (pDebtor.AccountID <= 0 && pDebtor.ReservationID <= 0)
                {
                    pDebtor.Name = "Casual Sales";
                }
                else if (pDebtor.AccountID <= 0 && pDebtor.ReservationID > 0)
                {
                    pDebtor.Name = "Guest Control";
                }
            }

            // The list is passed by ref, so a null list is replaced with a new one the caller also
            // sees.
            if (pDebtors == null)
            {
                pDebtors = new List<Debtor>();
            }

            if (pDebtors.Count <= 0)
            {
                pDebtors.Add(pDebtor);
                return;
            }

            bool inList = false;
            // Match rules, checked in order. A deposit in All mode matches the entry named
            // "Deposit Control". A row with an account matches by AccountID. A row with only a
            // reservation matches "Guest Control" in All mode, or the same ReservationID in Guests
            // mode. A row with neither matches the first entry that has no account, no reservation
            // and is not "Deposit Control", which keeps casual sales apart from the deposit bucket
            // whose IDs are also -1.
            for (int i = 0; i < pDebtors.Count; i++)
            {
                if (pDebtorType == DebtorType.All & pIsDeposit)
                {
                    if (!(pDebtors[i].Name != "Deposit Control"))
                    {
                        //do nothing
                    }
                    else
                        continue;
                }
                else
                {
                    if (pDebtor.AccountID > 0)
                    {
                        if (pDebtors[i].AccountID == pDebtor.AccountID)
                        {
                            //do nothing
                        }
                        else
                            continue;
                    }
                    else if (pDebtor.ReservationID > 0)
                    {
                        if (pDebtorType == DebtorType.All)
                        {
                            if (!(pDebtors[i].Name != "Guest Control"))
                            {
                                //do nothing
                            }
                            else
                                continue;
                        }
                        else if (pDebtors[i].ReservationID == pDebtor.ReservationID)
                        {
                            //do nothing
                        }
                        else
                            continue;
                    }
                    else if (pDebtors[i].AccountID > 0 || pDebtors[i].ReservationID > 0 || pDebtors[i].Name == "Deposit Control")
                    {
                        continue;
                    }
                    else
                    {
                        //do nothing
                    }
                }

                // Reads the entry, adds the balance and stores it back into the list. Example: two
                // invoices for account 12 of 100 and 50 leave one entry of 150.
                var debtor = pDebtors[i];
                inList = true;
                debtor.Balance += pDebtor.Balance;
                pDebtors[i] = debtor;
                break;
            }

            // Only the first match is updated; a row with no match is appended under the name
            // given to it above.
            if (!inList)
            {
                pDebtors.Add(pDebtor);
            }
        }

        /// <summary>
        /// Runs the payment pass without a sheet; the row, column and total variables are local and
        /// discarded, so the only lasting effect is on pDebtors.
        /// </summary>
        private void getPayments(bool pIsDeposit, List<JObject> pObjList, ref List<Debtor> pDebtors, DebtorType pDebtorType, DateTime pCloseDate)
        {
            var srow = 0;
            var scol = 0;
            var total = 0M;

            getPayments(pIsDeposit, ref srow, ref scol, null, pObjList, ref total, ref pDebtors, pDebtorType, pCloseDate);
        }


        /// <summary>
        /// Takes rows that pass mayShow and have a positive PaymentTypeID that is not a refund, and
        /// splits them into deposit or other payments by reservation and effective date. Each kept
        /// row is added to the debtors negated, and is also written to the sheet when one is given.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, ref decimal pAccGrandTotal, ref List<Debtor> pDebtors, DebtorsReports.DebtorType pDebtorType, DateTime pCloseDate)
        {
            // With a sheet, writes a bold section title and a bold header row of 14 columns, with
            // the four date columns in dd/MM/yyyy format.
            if (pExcelView != null)
            {
                pCol = 1;

                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow++, pCol, (pIsDeposit ? "Deposit" : "Other") + " Payments Received");

                pExcelView.setRowFontBold(pRow);
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Created Date");
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Effective Date");
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Bank Date");
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Invoice Date");
                pExcelView.setCellValue(pRow, pCol++, "Invoice Nr");
                pExcelView.setCellValue(pRow, pCol++, "Folio Nr");
                pExcelView.setCellValue(pRow, pCol++, "Debtor");
                pExcelView.setCellValue(pRow, pCol++, "GL Code");
                pExcelView.setCellValue(pRow, pCol++, "GL Description");
                pExcelView.setCellValue(pRow, pCol++, "Comments");
                pExcelView.setCellValue(pRow, pCol++, "Quantity");
                pExcelView.setCellValue(pRow, pCol++, "Tax");
                pExcelView.setCellValue(pRow, pCol++, "Amount (Excl.)");
                pExcelView.setCellValue(pRow, pCol, "Amount (Incl.)");
            }

            int invNr;
            int resID;

            Debtor temp;
            decimal pAccPaymentTotal = 0;

            foreach (JObject obj in pObjList)
            {
                if (mayShow(obj))
                {
                    if (Convert.ToInt32(obj["PaymentTypeID"]) > 0 && !(SdlPaymentType.IsRefund(Convert.ToInt32(obj["PaymentTypeID"]))))
                    {
                        DateTime dateEffective = Convert.ToDateTime(obj["DateEffective"]);

                        resID = Convert.ToInt32(obj["ResID"]);

                        // The deposit pass keeps only payments with a reservation that take effect
                        // after the close. The other pass keeps everything else. Example: a
                        // payment for a reservation effective a day after the close is a deposit;
                        // the same payment with no reservation is an other payment.
                        if (pIsDeposit)
                        {

                            if (resID <= 0
                                || dateEffective <= Convert.ToDateTime(pCloseDate))
                            {
                                //skip
                                continue;
                            }
                        }
                        else
                        {
                            if (resID > 0
                                && dateEffective > Convert.ToDateTime(pCloseDate))
                            {
                                continue;
                            }
                        }

                        invNr = Convert.ToInt32(obj["InvoiceID"]);

                        // Text columns are wrapped in double quotes, the tax and exclusive columns
                        // are left blank, and the negated total goes in column 14.
                        if (pExcelView != null)
                        {
                            pRow = pRow + 1;
                            pCol = 1;
                            pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(obj["DateCreated"]).ToString("dd/MM/yyyy"));
                            pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(obj["DateEffective"]).ToString("dd/MM/yyyy"));
                            pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(obj["BankDate"]).ToString("dd/MM/yyyy"));
                            pExcelView.setCellValue(pRow, pCol++, obj["IssueDateString"]);
                            pExcelView.setCellFormatText(pRow, pCol);
                            pExcelView.setCellValue(pRow, pCol++, (invNr > 0 ? invNr.ToString() : ""));
                            pExcelView.setCellFormatText(pRow, pCol);
                            pExcelView.setCellValue(pRow, pCol++, (resID > 0 ? resID.ToString() : ""));
                            pExcelView.setCellValue(pRow, pCol++, "\"" + getDebtor(obj["Debtor"].ToString()) + "\"");
                            pExcelView.setCellValue(pRow, pCol++, "\"" + obj["GLCode"] + "\"");
                            pExcelView.setCellValue(pRow, pCol++, "\"" + obj["GLDesc"] + "\"");
                            pExcelView.setCellValue(pRow, pCol++, "\"" + obj["Reference"] + "\"");
                            pExcelView.setCellValue(pRow, pCol++, obj["Qty"]);
                            pExcelView.setCellValue(pRow, pCol++, "");
                            pExcelView.setCellValue(pRow, pCol++, "");
                            pExcelView.setCellValue(pRow, pCol, Convert.ToDecimal(obj["Total"]) * -1);
                        }

                        // A payment Total of 200 lowers the debtor's balance by 200 and the
                        // section total by 200.
                        pAccPaymentTotal += (Convert.ToDecimal(obj["Total"]) * -1);
                        temp = new Debtor();
                        temp.Balance = Convert.ToDecimal(obj["Total"]) * -1;
                        temp.Name = getDebtor(obj["Debtor"].ToString());
                        temp.ReservationID = Convert.ToInt32(obj["ResID"]);
                        temp.AccountID = Convert.ToInt32(obj["AccID"]);
                        addDebtor(ref pDebtors, temp, pDebtorType);
                    }
                }
            }

            // Added to the caller's grand total through the ref parameter.
            pAccGrandTotal += pAccPaymentTotal;

            if (pExcelView != null)
            {
                pRow = pRow + 1;
                // After the header and data rows pCol is 14, so stepping back one puts "Total" in
                // column 13 beside the amount under "Amount (Incl.)".
                pCol = pCol - 1;

                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow, pCol++, "Total");
                pExcelView.setCellValue(pRow, pCol, pAccPaymentTotal);
            }
        }

        /// <summary>
        /// With no selected account (zero or below) every row is shown. Otherwise the row's AccID
        /// must equal the selection, and a missing AccID counts as -1, which never matches.
        /// </summary>
        private bool mayShow(JObject pObj)
        {
            int accID = -1;
            if (pObj["AccID"] != null)
            {
                accID = Convert.ToInt32(pObj["AccID"]);
            }
            if (mSelectedAccountID <= 0)
            {
                return true;
            }
            return (mSelectedAccountID == accID);
        }


        #endregion
    }
}
