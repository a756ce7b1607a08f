/*
 * Builds a cash-up revenue/expenses report for a list of cash-up numbers by reading amounts from
 * the database and writing them into a ReportModel loaded from an embedded JSON template.
 * CashupReportNewView drives the whole run. It gets the cash-up date, the user and computer cash
 * figures (getComputerUserValues, getPaymentAmount), the payment and transaction lines from
 * BelraBex.CashupPayments, and the float, closed-to-account, closed-to-reservation and
 * denomination sums (getClosedToAmount, getCashDenominations). Those values are appended as padded
 * strings to a shared DisplayFinalTotal and placed into numbered line slots of the template's
 * DynamicContentA/B cells. When printing is asked for, a printer job is queued and a
 * printer-converted model is returned. GetBytes collapses and serialises the workbook held in
 * mExcel.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Helpers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static DatabaseHandlers.DatabaseHandler;
using static Infrastructure.Common.Helpers.HelperStatics;
using System.Reflection;


namespace TorteBex.Cashup
{
    public partial class CashUpNewReport
    {
        #region variables
        int mRow = 1;
        int mCol = 1;
        // the cash-up departments (outlets) whose revenue lines the report lists
        string mOutlet1U = Infrastructure.Common.Messages.CashUpMessages.Dept1;
        string mOutlet2U = Infrastructure.Common.Messages.CashUpMessages.Dept2;
        #endregion

        #region properties
        /// <summary>
        /// GetBytes dereferences this field directly, so it must hold a workbook before GetBytes is
        /// called.
        /// </summary>
        ClosedXML mExcel; //excel file
        #endregion
        System.Drawing.Font mFontBold = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9, System.Drawing.FontStyle.Bold);

        #region methods
        /// <summary>
        /// Returns the date of the cash-up with the given number, or the current date when the
        /// query finds no row. A consolidated cash-up is looked up by ConsCashUpNumber in
        /// SxConsCashup. Otherwise the method reads the distinct DateCashedUp values of that
        /// cash-up's transactions. Any exception raised while querying or converting is rethrown as
        /// "Could not get date", with the original kept as the inner exception.
        /// </summary>
        public static async Task<DateTime> getCashUpDate(int pCashUpID, bool consolidated)
        {
            // Default result, kept when the query returns no rows.
            DateTime cashUpDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            string q = "";

            try
            {
                if (consolidated)
                {
                    q = $"SELECT DateCashedUp FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber={pCashUpID.ToString()}";
                }
                else
                {
                    // DISTINCT can return more than one date if the transactions of one cash-up
                    // were stamped differently; only the first returned row is read below, and the
                    // query sets no ORDER BY.
                    q = $"SELECT DISTINCT(DateCashedUp) FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber={pCashUpID.ToString()}";
                }

                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(q, ""));
                if (dt.Rows.Count > 0)
                {
                    cashUpDate = DBUtils.SQLObjectGetDateTime(dt.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Could not get date", exc);
            }

            return cashUpDate;
        }

        /// <summary>
        /// Joins the IDs into a comma-separated string by appending each ID plus " ," and then
        /// removing the final character. For [5, 7] the loop builds "5 ,7 ," and the Remove call
        /// turns it into "5 ,7 ". An empty list returns "".
        /// </summary>
        public static string GetCashupString(List<int> pIDs)
        {
            string cashupString = "";
            if (pIDs.Count > 0)
            {
                for (int i = 0; i < pIDs.Count; i++)
                {
                    cashupString = cashupString + pIDs[i] + " ,";
                }
                // Removes only the last comma, so the space before it stays as a trailing
                // character.
                cashupString = cashupString.Remove(cashupString.Length - 1, 1);
            }
            return cashupString;

        }

        #region>Redesign

        /// <summary>
        /// Main entry point. It gathers every total for the cash-ups in pPostingData, fills the
        /// template model cell by cell, and returns either that model or, when pPrintHeader is
        /// true, the printer version of it after queuing a print job. The variable count is reused
        /// as a moving line index for each block and is reset before each one. Many writes reuse
        /// the same cell and line, so the order of the blocks decides which value remains in a
        /// slot.
        /// </summary>
        public async Task<ReportModel> CashupReportNewView(CashupReportDataPosting pPostingData, List<CashupContentRevenueModel> pData, bool pPrintHeader = false)
        {
            string q = "";
            string currSymbol = "";
            List<string> dynamicRevenueList = new List<string>();
            decimal cashUpAmount = 0, refundCashAmount = 0, payoutCashAmount = 0, transCashAmount = 0, transPayoutCashAmount = 0, transRefCashAmount = 0,
                revenuePaymentsAmount = 0, expenseAmount = 0, cashDenominationAmount = 0, floatAmount = 0, closedToAccountAmount = 0, closedReservationAmount = 0, GrandTotal = 0, foreignCurrTotalAmount = 0,
                cashDiffAmount = 0, grandTransTotalCashupAmount = 0, gransTotalCashUpAmount = 0;
            // The default currency code is compared against the ZAR code several times below to
            // choose between the local and foreign-currency fields.
            string defCurrency = BelraBex.SdhCurrency.getDefCurrDpFromSS();
            // Takes the third column of the first lookup row as the currency text for the heading,
            // so the lookup must return at least one row.
            string currInfo = BelraBex.SdhCurrency.CurrSymbolLookupCode(defCurrency).Rows[0][2].ToString();
            DisplayFinalTotal pFinalTotal = new DisplayFinalTotal();
            bool dept1Cols = false;
            bool dept2Cols = false;
            bool isPrinted = false;

            // The date is taken from the first cash-up ID only; with an empty list FirstOrDefault
            // passes 0.
            DateTime cashUpDate = await getCashUpDate(pPostingData.CashupIDs.FirstOrDefault(), pPostingData.Consolidated);
            string cashupString = GetCashupString(pPostingData.CashupIDs);
            decimal userCashAmount, userPayoutAmount, userRefundCashAmount, computerCashAmount, computerPayoutAmount, computerRefundCashAmount;
            List<UserCashupPayments> userPaymentsList;
            // Fills six cash/payout/refund amounts split by user entry versus computer record,
            // plus the per-user payment list used for Row 7 and for isPrinted.
            getComputerUserValues(pPostingData.CashupIDs, out userCashAmount, out userPayoutAmount, out userRefundCashAmount, out computerCashAmount,
                                  out computerPayoutAmount, out computerRefundCashAmount, out userPaymentsList);
            // pFinalTotal is an out argument, so the instance created above is replaced by the one
            // LoadPayments assigns; every later append goes to that object.
            List<CashupFinalTotalPaymentAndExpensesModel> pPayments = BelraBex.CashupPayments.LoadPayments(true, pPostingData.CashupIDs, out pFinalTotal, pPostingData.Consolidated);

            // SDHRevenue is the total of all revenue lines passed in, whatever their department.
            pFinalTotal.SDHRevenue = pData.Sum(p => p.TotalAmount);

            //Cashup Content
            List<CashupContentRevenueModel> ulRevenue1 = new List<CashupContentRevenueModel>();
            List<CashupContentRevenueModel> ulRevenue2 = new List<CashupContentRevenueModel>();
            List<CashupContentRevenueModel> ulCommRevenue = new List<CashupContentRevenueModel>();
            if (pData != null)
            {
                // Lines are picked by translated TypeDesc containing "<department> <revenue
                // text>"; a description containing both department names would land in both lists.
                ulRevenue1 = pData?.Where(p => p.TypeDesc.EnglishToLanguage().Contains(this.mOutlet1U.EnglishToLanguage() + " " + Infrastructure.Common.Messages.ReportMessages.RevenueText)).ToList();
                ulRevenue2 = pData?.Where(p => p.TypeDesc.EnglishToLanguage().Contains(this.mOutlet2U.EnglishToLanguage() + " " + Infrastructure.Common.Messages.ReportMessages.RevenueText)).ToList();
                ulCommRevenue = pData?.Where(p => p.TypeDesc.EnglishToLanguage().Contains(Infrastructure.Common.Messages.ReportMessages.CommunicationRevenueText)).ToList();

            }
            else
            {
                return null;
            }

            // Returns the individual cash-up transaction lines and passes the cash difference out
            // through cashDiffAmount.
            List<TransCashupItem> transCashup = BelraBex.CashupPayments.LoadTransactionsCashup(out cashDiffAmount, pPostingData.CashupIDs);

            //count record
            var allTransRecords = (from c in transCashup where c.Type != Infrastructure.Common.Messages.CashUpMessages.MakeChange && c.Type != Infrastructure.Common.Messages.CashUpMessages.OfferCash select c.TransID).Distinct().Count();

            // dept1Cols follows the communication-revenue list and dept2Cols the department-2
            // list; both select which cells receive totals further down.
            dept1Cols = ulCommRevenue != null;
            dept2Cols = ulRevenue2 != null;

            CashupSummary report = new CashupSummary();

            #region insert expenses list

            // Payment lines are split by trimmed Source: exactly "Supplier" versus everything
            // else. Source must not be null here, or Trim throws.
            var supplierExpenses = transCashup.Where(c => c.Category == "Payment" && c.Source.Trim() == "Supplier").ToList();
            var deptExpenses = transCashup.Where(c => c.Category == "Payment" && c.Source.Trim() != "Supplier").ToList();
            // All grouped lines share the Category "Payment", so each dictionary has at most one
            // entry holding the total. For example, supplier amounts 100 and 50 give {"Payment":
            // 150}, and no lines give an empty list whose Sum is 0.
            var suppCashUps = supplierExpenses.GroupBy(i => i.Category)
                     .ToDictionary(i => i.Key, i => i.Sum(categories => categories.Amount))
                     .ToList();

            var deptCashUps = deptExpenses.GroupBy(i => i.Category)
                    .ToDictionary(i => i.Key, i => i.Sum(categories => categories.Amount))
                    .ToList();

            #endregion

            #region insert payments per type
            int cashPaymentTypeID = (int)PaymentTypes.Cash;
            int payoutPaymentTypeID = (int)PaymentTypes.Payout;
            int refundCashPaymentTypeID = (int)PaymentTypes.RefundCash;

            // Only the first payment row of each type with the department-1 payments Type is
            // taken; when none exists, FirstOrDefault yields 0.
            cashUpAmount = pPayments.Where(PT => PT.PaymentTypeID == cashPaymentTypeID && PT.Type == Infrastructure.Common.Messages.CashUpMessages.Dept1 + " " + Infrastructure.Common.Messages.ReportMessages.PaymentsText).Select(PT => PT.TotalAmount).FirstOrDefault();
            payoutCashAmount = pPayments.Where(PT => PT.PaymentTypeID == payoutPaymentTypeID && PT.Type == Infrastructure.Common.Messages.CashUpMessages.Dept1 + " " + Infrastructure.Common.Messages.ReportMessages.PaymentsText).Select(PT => PT.TotalAmount).FirstOrDefault();
            refundCashAmount = pPayments.Where(PT => PT.PaymentTypeID == refundCashPaymentTypeID && PT.Type == Infrastructure.Common.Messages.CashUpMessages.Dept1 + " " + Infrastructure.Common.Messages.ReportMessages.PaymentsText).Select(PT => PT.TotalAmount).FirstOrDefault();

            // Sums every payment row except the department-1 payments and department-1 refunds
            // rows.
            revenuePaymentsAmount = pPayments.Where(PT => PT.Type != Infrastructure.Common.Messages.CashUpMessages.Dept1 + " " + Infrastructure.Common.Messages.ReportMessages.PaymentsText && PT.Type != Infrastructure.Common.Messages.CashUpMessages.Dept1 + " " + Infrastructure.Common.Messages.ReportMessages.RefundsText).Sum(PT => PT.TotalAmount);
            
            // Adds every payment row on top of whatever GrandTotal LoadPayments already set.
            foreach(var pp in pPayments)
            {
                pFinalTotal.GrandTotal = pFinalTotal.GrandTotal + pp.TotalAmount;
            }
            
            // Chooses the local or the foreign-currency field for the revenue sum. "{0,8}"
            // right-aligns to eight characters, so 12.5 becomes "    12.5". Because the result is
            // appended with +, any text already in the field stays in front of it.
            if (defCurrency == HelperClass.GetCurrencyInfoFromCurrCode(CurrencyCodeHandler.ZAR).Rows[0][1].ToString())
            {
                pFinalTotal.TransGrandTotal = pFinalTotal.TransGrandTotal + string.Format("{0,8}", pData.Sum(p => p.TotalAmount));
            }
            else
            {
                pFinalTotal.TransGrandTotalForeignCurr = pFinalTotal.TransGrandTotalForeignCurr + string.Format("{0,8}", pData.Sum(p => p.TotalAmount));

            }
            //----------------------------------------------

            //Cashup Transaction by category and payment
            grandTransTotalCashupAmount = transCashup.Where(p => p.Category == Infrastructure.Common.Messages.CashUpMessages.Dept1 + " " + Infrastructure.Common.Messages.ReportMessages.RevenueText)?.Sum(p => p.Amount) ?? 0;
            grandTransTotalCashupAmount = Infrastructure.Common.Utilities.Methods.RoundMoney(grandTransTotalCashupAmount);
            pFinalTotal.TransCashUpGrandTotal = pFinalTotal.TransCashUpGrandTotal + string.Format("{0,8}", grandTransTotalCashupAmount);

            // Same calculation for the department-1 payments category, stored in
            // TransCashUpGrandTotal1.
            gransTotalCashUpAmount = transCashup.Where(p => p.Category == Infrastructure.Common.Messages.CashUpMessages.Dept1 + " " + Infrastructure.Common.Messages.ReportMessages.PaymentsText)?.Sum(p => p.Amount) ?? 0;
            gransTotalCashUpAmount = Infrastructure.Common.Utilities.Methods.RoundMoney(gransTotalCashUpAmount);
            pFinalTotal.TransCashUpGrandTotal1 = pFinalTotal.TransCashUpGrandTotal1 + string.Format("{0,8}", gransTotalCashUpAmount);


            //End by category and payment
            //----------------------------------------------
            #endregion

            //FLOATS
            floatAmount = await getClosedToAmount("Float Amount", pPostingData.CashupIDs);
            pFinalTotal.Float = pFinalTotal.Float + string.Format("{0,8}", floatAmount);
            
            //end floats

            //compensate for float received inside closed to account
            closedToAccountAmount = await getClosedToAmount(Infrastructure.Common.Messages.CashUpMessages.ClosedAccount, pPostingData.CashupIDs) + floatAmount;
            pFinalTotal.ClosedToAccount = pFinalTotal.ClosedToAccount + string.Format("{0,8}", closedToAccountAmount);

            closedReservationAmount = await getClosedToAmount(Infrastructure.Common.Messages.CashUpMessages.ClosedReservation, pPostingData.CashupIDs);
            pFinalTotal.ClosedToReservation = pFinalTotal.ClosedToReservation + string.Format("{0,8}", closedReservationAmount);

            //get denominations
            cashDenominationAmount = await getCashDenominations(pPostingData.CashupIDs);
            pFinalTotal.CashDenominations = pFinalTotal.CashDenominations + string.Format("{0,8}", cashDenominationAmount);
            
            //calculations
            var loBalance = transCashup.Where(o => o.Source.Contains("Over") || o.Source.Contains("Short"))?.Sum(p => p.Amount) ?? 0;
            loBalance = Infrastructure.Common.Utilities.Methods.RoundMoney(loBalance);
            // A consolidated cash-up in ZAR starts from the revenue payments total. Every other
            // case starts from the revenue lines and adds the gap between revenue payments and
            // department-1 revenue. Subtracting the negative floatAmount adds the float back.
            // Example for the second branch: revenue 1000, account 700, suppliers 150, revenue
            // payments 1000, department-1 revenue 1000, float -500 and all else 0 gives
            // 1000+700+150+0+500 = 2350.
            if (pPostingData.Consolidated == true && defCurrency == HelperClass.GetCurrencyInfoFromCurrCode(Infrastructure.Common.Enums.CurrencyCodeHandler.ZAR).Rows[0][1].ToString())
            {
                transCashAmount = revenuePaymentsAmount + refundCashAmount + payoutCashAmount + closedReservationAmount + closedToAccountAmount + suppCashUps.Sum(p => p.Value) + deptCashUps.Sum(g => g.Value) + loBalance - floatAmount;

                transRefCashAmount = refundCashAmount;
                transPayoutCashAmount = payoutCashAmount;
            }
            else
            {
                transCashAmount = pData.Sum(x=>x.TotalAmount) + refundCashAmount + payoutCashAmount + closedReservationAmount + closedToAccountAmount + suppCashUps.Sum(p => p.Value) + deptCashUps.Sum(g => g.Value) + loBalance + (revenuePaymentsAmount - grandTransTotalCashupAmount) - floatAmount;

                transRefCashAmount = refundCashAmount;
                transPayoutCashAmount = payoutCashAmount;
            }

            // Holds the same revenue-line sum in both currency cases.
            foreignCurrTotalAmount = pData.Sum(p => p.TotalAmount);
            pFinalTotal.TransForeignCurrGrandTotal = pFinalTotal.TransForeignCurrGrandTotal + string.Format("{0,8}", foreignCurrTotalAmount);
            
            
            currSymbol = defCurrency == HelperClass.GetCurrencyInfoFromCurrCode(CurrencyCodeHandler.ZAR).Rows[0][1].ToString()
                ? defCurrency
                : foreignCurrTotalAmount.ToString();
            //------
            Stream fileStr = Assembly.GetAssembly(typeof(HelperStatics)).GetManifestResourceStream("Infrastructure.Common.Resources.ReportTemplates.CashupReportModel.json");
            string json = System.Text.Encoding.UTF8.GetString(Infrastructure.Common.Utilities.Methods.ReadAllBytes(fileStr));
            ReportModel reportModel = Newtonsoft.Json.JsonConvert.DeserializeObject<ReportModel>(json);
            reportModel = new Infrastructure.Common.Helpers.DictionaryTermList().CashupReportConvert(reportModel);

            //Headers
            DataTable dtSiteName = HelperClass.GetSiteName();
            // Both reads use the first row of the unit info: column 0 as the unit and column 1 as
            // the description.
            string unit = DBUtils.SQLGetUnitInfo(out string groupName).Rows[0][0].ToString();
            string description = DBUtils.SQLGetUnitInfo(out groupName).Rows[0][1].ToString();
            
            Dictionary<string, string> companies = Company.CompanyNames();
            // The indexer throws KeyNotFoundException when the terminal number is not a key in the
            // company list.
            var termLookup = companies[pPostingData.TerminalNo].ToString();

            // Right Header of the Report
            reportModel.ReportHeadingB = new Infrastructure.Common.Models.ReportHeader()
            {
                Span = 3,
                Lines = new List<string>()
                {
                    "Outlet:",
                    reportModel.ReportHeadingA.Lines[1],
                    "Cashups:",
                    "Date and Time:",
                    "Cashup Date:",
                    "Printed:",
                    ""
                }
            };


            //1st Three Lines
            pFinalTotal.TerminalPrinted += HelperClass.GetSiteName().Rows[0].Field<string>(0).Trim() + string.Format("{0,38}", DateTime.Now.ToString("dd MMMM yyyy HH:mm") + "\n");
            // TerminalPrinted gets two heading lines: the first site-name column with the print
            // time right-aligned in 38 characters, then the second column with the report title,
            // followed by two blank lines.
            pFinalTotal.TerminalPrinted += HelperClass.GetSiteName().Rows[0].Field<string>(1).Trim() + string.Format("{0,39}", "Cashup Report Revenue/Expenses") + "\n\n\n";

            //Revenue by Payments
            int count = 1;
            foreach (var pp in pPayments)
            {
                #region Revenue by Payments

                string output = defCurrency == HelperClass.GetCurrencyInfoFromCurrCode(CurrencyCodeHandler.ZAR).Rows[0][1].ToString() ? pData.Sum(p => p.TotalAmount).ToString() : foreignCurrTotalAmount.ToString();
                 output = output +"\n"+ pPayments.Sum(s => s.TotalAmount);

                output = output + "\n" + $"{string.Format("{0,8}", pPayments.Sum(s => s.TotalAmount) - pData.Sum(p => p.TotalAmount))}";
                output = output + "\n" + pFinalTotal.Float;
                output = output + "\n" + pFinalTotal.ClosedToAccount;
                output = output + "\n" + pFinalTotal.ClosedToReservation;
               
                // Expected cash is payments minus revenue minus the float, account and reservation
                // strings parsed back to decimals. With payments 3000, revenue 2000, float -500,
                // account 700 and reservation 0, it gives 3000-2000+500-700 = 800.
                output = output +"\n"+ string.Format("{0,7}", (pPayments.Sum(s => s.TotalAmount) - pData.Sum(p => p.TotalAmount) - HelperStatics.StrToDecimal(pFinalTotal.Float) - HelperStatics.StrToDecimal(pFinalTotal.ClosedToAccount) - HelperStatics.StrToDecimal(pFinalTotal.ClosedToReservation)));

                output = output + "\n" + pFinalTotal.CashDenominations;
                // Subtracts the denominations from the expected cash; continuing the example, with
                // denominations of 750 the balance is 800-750 = 50.
                output = output + "\n" + $"{string.Format("{0,8}", (pPayments.Sum(s => s.TotalAmount) - pData.Sum(p => p.TotalAmount) - HelperStatics.StrToDecimal(pFinalTotal.Float) - HelperStatics.StrToDecimal(pFinalTotal.ClosedToAccount) - HelperStatics.StrToDecimal(pFinalTotal.ClosedToReservation)) - HelperStatics.StrToDecimal(pFinalTotal.CashDenominations))}";

                //end balanced

                reportModel.DynamicContentB.Rows[1].Cells[0].Lines[count] = output.Split('\n')[count];
                count++;
                #endregion
            }
            #region Transaction by Category and by Payment

            // Writes the label after the payment lines. count then advances once for every
            // transaction line, so each amount keeps the position of its line in transCashup, and
            // lines of other categories leave the template text in their slot.
            reportModel.DynamicContentB.Rows[1].Cells[0].Lines[count] = "Revenue 1";
            count++;
            foreach(var x in transCashup)
            {
                if (x.Category == "Payments")
                    reportModel.DynamicContentB.Rows[1].Cells[0].Lines[count] = string.Format("{0,8}", x.Amount);

                count++;
            }

            // Puts the revenue total at the final count position of Row 4.
            reportModel.DynamicContentB.Rows[4].Cells[0].Lines[count] = pFinalTotal.TransCashUpGrandTotal;

            count = 1;

            // This writes Cells[0].Lines[1], the slot the payment loop filled first, so this label
            // is what remains there.
            reportModel.DynamicContentB.Rows[1].Cells[0].Lines[count] = "Payments ";
            count++;

            foreach (var x in transCashup)
            {
                if (x.Category == "Payments")
                    reportModel.DynamicContentB.Rows[1].Cells[1].Lines[count] = string.Format("{0,8}", x.Amount);

                count++;
            }
            reportModel.DynamicContentB.Rows[4].Cells[1].Lines[count] = pFinalTotal.TransCashUpGrandTotal1;
            #endregion

            count = 1;

            var termRevs = BelraBex.TerminalSetup.LoadTransactionRevTendersInHouse(true, true);
            reportModel.DynamicContentB.Rows[6].Cells[0].Lines[count] = pData.Sum(p => p.TotalAmount).ToString();
            reportModel.DynamicContentB.Rows[6].Cells[1].Lines[count] = pData.Sum(p => p.TotalAmount).ToString();
            count += 2;
            foreach (var x in pData)
            {
                reportModel.DynamicContentB.Rows[6].Cells[0].Lines[count] = "";
                reportModel.DynamicContentB.Rows[6].Cells[1].Lines[count] = $"{string.Format("{0,6}", x.TotalAmount)}" + " " + x.TypeDesc;
                count++;
            }

            count = 1;

            #region 2nd half

            // Parsing and re-printing the expense total removes the padding it carries in
            // ExpenseTotal.
            reportModel.DynamicContentA.Rows[0].Cells[0].Lines[count] = StrToDecimal(pFinalTotal.ExpenseTotal).ToString();
           
            reportModel.DynamicContentA.Rows[0].Cells[3].Lines[0] = pFinalTotal.ExpenseTotal;
            reportModel.DynamicContentA.Rows[0].Cells[3].Lines[1] = pFinalTotal.ExpenseTotal;

            reportModel.DynamicContentA.Rows[0].Cells[1].Lines[count] = $"{string.Format("{0,19}", suppCashUps.Sum(p => p.Value))}" + "  Suppliers";
            count += 2;

            foreach(var supp in supplierExpenses)
            {
                reportModel.DynamicContentA.Rows[0].Cells[0].Lines[count] = string.Format("{0,19}", supp.Amount).ToString();
                reportModel.DynamicContentA.Rows[0].Cells[1].Lines[count] = $"{string.Format("{0,6}",supp.Amount)}" + " " + supp.CategoryName;
                count++;
            }

            count = 2;
            reportModel.DynamicContentA.Rows[0].Cells[3].Lines[count] = $"{string.Format("{0,19}", suppCashUps.Sum(p => p.Value))}" + "  Suppliers";
            count += 1;
            #endregion

            //Fill Blank Space
            if (ulCommRevenue == null)
            {
                // When there is no communication list, a dotted filler goes into Row 1 cell 3 and
                // the first two lines of cells 0–1 of DynamicContentA Row 2 are blanked.
                count = 3;
                reportModel.DynamicContentB.Rows[1].Cells[count].Lines[0] = ". . . . . . . . . ";
                reportModel.DynamicContentA.Rows[2].Cells[0].Lines[0] = "";
                reportModel.DynamicContentA.Rows[2].Cells[1].Lines[0] = "";
                reportModel.DynamicContentA.Rows[2].Cells[0].Lines[1] = "";
                reportModel.DynamicContentA.Rows[2].Cells[1].Lines[1] = "";
            }

            #region  Revenue 1 and Revenue2

            // Department-1 revenue rows, with Category and Type translated and the IDs joined into
            // an IN list. Column 1 (Amount) is read as non-nullable decimal when summed.
            var unit1Revenue = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1($"SELECT TypeDesc, Amount FROM SdTransactions WITH (NOLOCK) WHERE Category='{BelraBex.Language.EnglishToLanguage(Infrastructure.Common.Messages.CashUpMessages.Dept1)}' AND Type='{BelraBex.Language.EnglishToLanguage(Infrastructure.Common.Messages.CashUpMessages.Revenue)}' AND CashUpNumber IN ({string.Join(",", pPostingData.CashupIDs.Select(x => x.ToString()))})", ""));

            // The unit name heads cells 4 and 5 of Row 3, and the department-1 revenue sum goes
            // below it in Row 4.
            if (dept1Cols == true)
            {
                reportModel.DynamicContentB.Rows[3].Cells[4].Lines[0] = unit;
                reportModel.DynamicContentB.Rows[4].Cells[4].Lines[0] = $"{string.Format("{0,8}", unit1Revenue.AsEnumerable().Sum(p => p.Field<decimal>(1)))}";
                reportModel.DynamicContentB.Rows[3].Cells[5].Lines[0] = unit;
                reportModel.DynamicContentB.Rows[4].Cells[5].Lines[0] = $"{string.Format("{0,8}", unit1Revenue.AsEnumerable().Sum(p => p.Field<decimal>(1)))}";
            }
            else
            {
                reportModel.DynamicContentB.Rows[3].Cells[4].Lines[0] = unit;
                reportModel.DynamicContentB.Rows[4].Cells[4].Lines[0] = $"{string.Format("{0,8}", unit1Revenue.AsEnumerable().Sum(p => p.Field<decimal>(1)))}";
                reportModel.DynamicContentB.Rows[3].Cells[5].Lines[0] = unit;
                reportModel.DynamicContentB.Rows[4].Cells[5].Lines[0] = $"{string.Format("{0,8}", unit1Revenue.AsEnumerable().Sum(p => p.Field<decimal>(1)))}";
            }

            // Communications rows for department 1; dept1Cols decides whether their totals go into
            // cells 0–1 or cells 3–4.
            var commRevenue = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1($"SELECT TypeDesc, Amount FROM SdTransactions WITH (NOLOCK) WHERE Category='{BelraBex.Language.EnglishToLanguage(Infrastructure.Common.Messages.CashUpMessages.Dept1)}' AND Type='{BelraBex.Language.EnglishToLanguage(Infrastructure.Common.Messages.CashUpMessages.Communications)}' AND CashUpNumber IN ({string.Join(",", pPostingData.CashupIDs.Select(x => x.ToString()))})", ""));

            if (dept1Cols == true)
            {
                reportModel.DynamicContentB.Rows[3].Cells[0].Lines[0] = Infrastructure.Common.Messages.CashUpMessages.Communications;
                reportModel.DynamicContentB.Rows[4].Cells[0].Lines[0] = $"{string.Format("{0,8}", commRevenue.AsEnumerable().Sum(p => p.Field<decimal>(1)))}";
                reportModel.DynamicContentB.Rows[3].Cells[1].Lines[0] = Infrastructure.Common.Messages.CashUpMessages.Communications;
                reportModel.DynamicContentB.Rows[4].Cells[1].Lines[0] = $"{string.Format("{0,8}", commRevenue.AsEnumerable().Sum(p => p.Field<decimal>(1)))}";
            }
            else
            {
                reportModel.DynamicContentB.Rows[3].Cells[3].Lines[0] = Infrastructure.Common.Messages.CashUpMessages.Communications;
                reportModel.DynamicContentB.Rows[4].Cells[3].Lines[0] = $"{string.Format("{0,8}", commRevenue.AsEnumerable().Sum(p => p.Field<decimal>(1)))}";
                reportModel.DynamicContentB.Rows[3].Cells[4].Lines[0] = Infrastructure.Common.Messages.CashUpMessages.Communications;
                reportModel.DynamicContentB.Rows[4].Cells[4].Lines[0] = $"{string.Format("{0,8}", commRevenue.AsEnumerable().Sum(p => p.Field<decimal>(1)))}";
            }

            reportModel.DynamicContentB.Rows[1].Cells[2].Lines[count] = "Revenue 2 Rev 1";
            count = 2;
            foreach (var x in transCashup)
            {
                if (x.Category == BelraBex.Language.EnglishToLanguage(Infrastructure.Common.Messages.CashUpMessages.Dept1))
                    reportModel.DynamicContentB.Rows[1].Cells[2].Lines[count] = string.Format("{0,8}", x.Amount);
            }


            count = 1;

            if (dept2Cols == true)
            {
                var unit2Revenue = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1($"SELECT TypeDesc, Amount FROM SdTransactions WITH (NOLOCK) WHERE Category='{BelraBex.Language.EnglishToLanguage(Infrastructure.Common.Messages.CashUpMessages.Dept2)}' AND Type='{BelraBex.Language.EnglishToLanguage(Infrastructure.Common.Messages.CashUpMessages.Revenue)}' AND CashUpNumber IN ({string.Join(",", pPostingData.CashupIDs.Select(x => x.ToString()))})", ""));
                reportModel.DynamicContentB.Rows[1].Cells[3].Lines[count] = HelperClass.GetCategoryName(2);
                reportModel.DynamicContentB.Rows[1].Cells[3].Lines[2] = unit2Revenue.AsEnumerable().Sum(p => p.Field<decimal>(1)).ToString();

                foreach (var rev in unit2Revenue.AsEnumerable())
                {
                    count++;
                    reportModel.DynamicContentB.Rows[1].Cells[3].Lines[count] = $"{string.Format("{0,8}", rev.Field<decimal>(1))}";
                }
            }
            else
            {
                reportModel.DynamicContentB.Rows[1].Cells[2].Lines[0] = "";
                reportModel.DynamicContentB.Rows[1].Cells[3].Lines[0] = "";
            }


            #endregion

            isPrinted = false;
            count = 1;

            // isPrinted becomes true only if at least one user payment exists. The value is stored
            // as text in the last heading line and read back with bool.Parse to choose the print
            // layout.
            foreach(var x in userPaymentsList)
            {
                if (isPrinted == false)
                {
                    // count is 1 at this point, so only Cells[0] of Row 7 is cleared.
                    for (var i = 0; i < count; i ++)
                    {
                        reportModel.DynamicContentB.Rows[7].Cells[i].Lines.Clear();
                    }

                    isPrinted = true;
                    count = 1;
                }
                // The amount is right-aligned in 24 characters and the name follows with no
                // separator.
                reportModel.DynamicContentB.Rows[7].Cells[0].Lines[count] = $"{string.Format("{0,24}", x.Amount)}" + x.Name;
                reportModel.DynamicContentB.Rows[7].Cells[1].Lines[count] = $"{string.Format("{0,24}", x.Amount)}" + x.Name;
                count++;
            }

            // Each user total is followed by two spaces and its label, in cell 2 of
            // DynamicContentA rows 0–2.
            reportModel.DynamicContentA.Rows[0].Cells[2].Lines[0] = userCashAmount + "  " + Infrastructure.Common.Messages.CashUpMessages.UserCashAmount;
            reportModel.DynamicContentA.Rows[1].Cells[2].Lines[0] = userPayoutAmount + "  " + Infrastructure.Common.Messages.CashUpMessages.UserPayoutAmount;
            reportModel.DynamicContentA.Rows[2].Cells[2].Lines[0] = userRefundCashAmount + "  " + Infrastructure.Common.Messages.CashUpMessages.UserRefundCashAmount;

            // Math.Round with no digit count rounds to a whole number using banker's rounding
            // (12.5 → 12, 13.5 → 14), so the "= Total" line shows a whole figure even though it is
            // rounded again to 2 places.
            GrandTotal = Math.Round((userCashAmount + userPayoutAmount + userRefundCashAmount + transCashAmount));
            // The user figure is shown negated: cash 300, payout 50 and refund 20 print as -230.
            reportModel.DynamicContentA.Rows[3].Cells[0].Lines[0] = Math.Round(((userCashAmount - userPayoutAmount - userRefundCashAmount) * -1), 2) + " = User";// userCashup details
            // The cashed-up net is cash minus payout minus refund for the department-1 payment
            // rows, rounded to 2 places.
            reportModel.DynamicContentA.Rows[4].Cells[0].Lines[0] = Math.Round((cashUpAmount - payoutCashAmount - refundCashAmount), 2) + " = TIH";                                              // TIH cashout
            reportModel.DynamicContentA.Rows[5].Cells[0].Lines[0] = $"{string.Format("{0,8}", pFinalTotal.CashDenominations)}" + " = " + Infrastructure.Common.Messages.CashUpMessages.CashDenominations; //CashupDenominations as was saved in SXCashup
            reportModel.DynamicContentA.Rows[6].Cells[0].Lines[0] = Math.Round(GrandTotal, 2) + " = Total";                                                                                            // total user + tih +denominations
            reportModel.DynamicContentA.Rows[7].Cells[0].Lines[0] = $"{string.Format("{0,8}", cashUpAmount - payoutCashAmount - refundCashAmount)}" + " = " + Infrastructure.Common.Messages.CashUpMessages.TIHCashupTotal; //Denominations captured in TIH
            // The computer net uses the transaction sums of float-control users, which
            // getPaymentAmount already signs per type.
            reportModel.DynamicContentA.Rows[8].Cells[0].Lines[0] = $"{string.Format("{0,8}", computerCashAmount - computerPayoutAmount - computerRefundCashAmount)}" + " = " + Infrastructure.Common.Messages.CashUpMessages.POSCashupTotal; //Cash sales as was entered by user on computer      
            reportModel.DynamicContentA.Rows[9].Cells[0].Lines[0] = "";                                                                                                                               // over/under
            // Recomputed without whole-number rounding for the balance line. The balance is this
            // total and the computer net, each rounded to 2 places and then added; for example
            // 2350.00 + (-230.00) = 2120.00.
            GrandTotal = userCashAmount + userPayoutAmount + userRefundCashAmount + transCashAmount;

            //balance
            reportModel.DynamicContentA.Rows[10].Cells[0].Lines[0] = $"{string.Format("{0,8}",Math.Round(GrandTotal, 2) + Math.Round((computerCashAmount - computerPayoutAmount - computerRefundCashAmount), 2))}" + " = " + Infrastructure.Common.Messages.CashUpMessages.UserTIHTotals;

            //end balance
            #region Fill Cash up header

            reportModel.ReportHeadingB = new Infrastructure.Common.Models.ReportHeader
            {
                Span = 3,
                Lines = new List<string>
                {
                    termLookup,
                    currInfo,
                    unit ,
                    pPostingData.CashupIDs.FirstOrDefault().ToString(),
                    DateTime.Now.ToString("dd MMMM yyyy HH:mm"),
                    String.Format("{0:dd MMMM yyyy HH:mm}", cashUpDate),
                    isPrinted.ToString()
                }
            };

            #endregion

            #region fill attendants
            Dictionary<int, string> dictReconAttendants = DBUtils.LoadAttendants(pPostingData.CashupIDs);
            string[] attendants = new string[dictReconAttendants.Count];

            count = 2;
            int array_size = 0;
            foreach (var att in dictReconAttendants.Values)
            {
                if (count < 6)
                    reportModel.DynamicContentA.Rows[7].Cells[4].Lines[count] = att;

                attendants[array_size] = att;
                count++;
                array_size++;
            }

            // Replaces the raw expense total written to this slot earlier with a right-aligned
            // copy.
            reportModel.DynamicContentA.Rows[0].Cells[3].Lines[0] = string.Format("{0,8}", pFinalTotal.ExpenseTotal);

            count = 3;
            foreach (var att in attendants)
            {
                if (count < 7)
                    reportModel.DynamicContentA.Rows[0].Cells[3].Lines[count] = att;

                count++;
            }

            reportModel.DynamicContentA.Rows[1].Cells[3].Lines[0] = $"{string.Format("{0,8}", pPayments.Sum(s => s.TotalAmount))}";
            
            count = 2;
            foreach (var att in attendants)
            {
                if (count < 12)
                    reportModel.DynamicContentA.Rows[1].Cells[3].Lines[count] = att;

                count++;
            }

            reportModel.DynamicContentA.Rows[5].Cells[1].Lines[0] = $"{string.Format("{0,8}", pFinalTotal.ClosedToAccount)}";
            count = 2;
            foreach (var att in attendants)
            {
                reportModel.DynamicContentA.Rows[2].Cells[2].Lines[count] = att;
                reportModel.DynamicContentA.Rows[2].Cells[3].Lines[count] = att;

                count++;
            }

            // Pads StaffValue with (IDs × 13) − (5 + attendants) spaces: 2 IDs and 3 attendants
            // give 26 − 8 = 18. A negative count, such as with no IDs, makes Enumerable.Repeat
            // throw ArgumentOutOfRangeException.
            pFinalTotal.StaffValue = pFinalTotal.StaffValue + String.Join("", Enumerable.Repeat(" ", pPostingData.CashupIDs.Count * 13 - (5 + dictReconAttendants.Count)));

            #endregion
            
            ReportModel printedReport = null;
            string[] lines = new string[4];
            // rows[6] is the isPrinted text ("True" or "False") set as the seventh heading line
            // just above.
            string[] rows = reportModel.ReportHeadingB.Lines.ToArray();
            if (pPrintHeader)
            {
                for (int i = 0; i < (lines.Length); i++)
                {
                    if (bool.Parse(rows[6]) == false)
                    { 
                        // Negative widths left-align and pad, so "abc" in {0,-28} becomes "abc"
                        // followed by 25 spaces. The two branches differ only in the gap before
                        // the reservation column and in the filler text, which both pad to 26
                        // characters.
                        lines[0] = $"{String.Format("{0,-28}", pFinalTotal.TerminalPrinted)}        {String.Format("{0,-34}", pFinalTotal.ClosedToReservation)}{String.Format("{0,-26}", "")}";
                        lines[1] = $"{String.Format("{0,-28}", pFinalTotal.TransForeignCurrGrandTotal)}{String.Format("{0,-34}", pFinalTotal.TransCashUpGrandTotalForeignCurr)}{String.Format("{0,-26}", "")}";
                        lines[2] = $"{String.Format("{0,-28}", pFinalTotal.TransCashUpGrandTotal)}{String.Format("{0,-34}", pFinalTotal.TransCashUpGrandTotal1)}{String.Format("{0,-26}", "")}";
                    }
                    else
                    {
                        //Revenue by category
                        lines[0] = $"{String.Format("{0,-28}", pFinalTotal.TerminalPrinted)}            {String.Format("{0,-34}", pFinalTotal.ClosedToReservation)}{String.Format("{0,-26}", " ")}";
                        lines[1] = $"{String.Format("{0,-28}", pFinalTotal.TransForeignCurrGrandTotal)}{String.Format("{0,-34}", pFinalTotal.TransCashUpGrandTotalForeignCurr)}{String.Format("{0,-26}", " ")}";
                        lines[2] = $"{String.Format("{0,-28}", pFinalTotal.TransCashUpGrandTotal)}{String.Format("{0,-34}", pFinalTotal.TransCashUpGrandTotal1)}{String.Format("{0,-26}", " ")}";
                    }
                }
                // The format string uses {0} three times, so the same " " + ClosedToAccount + "\n"
                // text fills three columns (widths 28, 25 and 34); the denominations text likewise
                // appears twice, at widths 34 and 13.
                lines[3] = $"{String.Format("{0,-28}   {0,-25} {0,-34}", " " + pFinalTotal.ClosedToAccount + "\n")}{String.Format("{0,-34} {0,-13}", pFinalTotal.CashDenominations + "\n")}";
                 
                // Queues the printer job built from the four lines and pFinalTotal, along with the
                // unit, the report title, the archive and e-mail flags, and the report printer and
                // format.
                HelperClass.AddJobToProcessQueue(
                  HelperClass.mPosting,
                  unit,
                  "Cashup",
                  reportModel.ReportTitle,
                  HelperClass.GetPrinterReport(lines, pFinalTotal, "Cash Up Report Revenue/Expenses", defCurrency, foreignCurrTotalAmount),
                  pPostingData.Archive,
                  pPostingData.Email,
                  Infrastructure.Common.Resources.Printers.SdlFR_Reports,
                  Infrastructure.Common.Messages.ReportMessages.FormatPrintReport);

                // Only this branch sets printedReport, so the printer-converted model is returned
                // only when pPrintHeader is true.
                printedReport = ReportModel.ProcessHeadTagsToPrinterDataModel(reportModel);
            }
            else
            {
                if (bool.Parse(rows[6]) == false)
                {
                    //Revenue by category
                    lines[0] = $"{String.Format("{0,-28}", pFinalTotal.TerminalPrinted)}{String.Format("{0,-15}", " ")}         {String.Format("{0,-34}", pFinalTotal.ClosedToReservation)}{String.Format("{0,-26}", " ")}";
                    lines[1] = $"{String.Format("{0,-28}", pFinalTotal.TransForeignCurrGrandTotal)}{String.Format("{0,-34}", pFinalTotal.TransCashUpGrandTotalForeignCurr)}{String.Format("{0,-26}", " ")}";
                    lines[2] = $"{String.Format("{0,-28}", pFinalTotal.TransCashUpGrandTotal)}{String.Format("{0,-34}", pFinalTotal.TransCashUpGrandTotal1)}{String.Format("{0,-26}", " ")}";
                }
                else
                {
                    //Revenue by category
                    lines[0] = $"{String.Format("{0,-28}", pFinalTotal.TerminalPrinted)}{String.Format("{0,-15}", " ")}         {String.Format("{0,-34}", pFinalTotal.ClosedToReservation)}{String.Format("{0,-26}", " ")}";
                    lines[1] = $"{String.Format("{0,-28}", pFinalTotal.TransForeignCurrGrandTotal)}{String.Format("{0,-34}", pFinalTotal.TransCashUpGrandTotalForeignCurr)}{String.Format("{0,-26}", " ")}";
                    lines[2] = $"{String.Format("{0,-28}", pFinalTotal.TransCashUpGrandTotal)}{String.Format("{0,-34}", pFinalTotal.TransCashUpGrandTotal1)}{String.Format("{0,-26}", " ")}";
                }
                lines[3] = $"{String.Format("{0,-28}  {0,-37} {0,-34}", " " + pFinalTotal.ClosedToAccount + "\n")}{String.Format("{0,-34} {0,-13}", pFinalTotal.CashDenominations + "\n")}";
            }

            return printedReport == null ? reportModel : printedReport;
        }

        /// <summary>
        /// Sets all six amounts to 0 first, then loads the user payments by blocking on the async
        /// loader. If the list is null, every amount stays 0 and the computer amounts are not
        /// queried. Each user amount sums the rows of one payment type; the computer amounts come
        /// from getPaymentAmount for the same three types.
        /// </summary>
        private void getComputerUserValues(List<int> pCashUpID, out decimal userCashAmount, out decimal userPayoutAmount, out decimal userRefundCashAmount, out decimal computerCashAmount,
                                                 out decimal computerPayoutAmount, out decimal computerRefundCashAmount, out List<UserCashupPayments> userPayments)
        {
            userCashAmount = 0; userPayoutAmount = 0; userRefundCashAmount = 0; computerCashAmount = 0; computerPayoutAmount = 0; computerRefundCashAmount = 0;
            userPayments = BelraBex.CashupPayments.LoadUserCashPayments(pCashUpID).Result;
            if (userPayments != null)
            {
                userCashAmount = userPayments.Sum(p => p.PaymentTypeID > 0 && p.PaymentTypeID == (int)PaymentTypes.Cash ? p.Amount : 0);
                userPayoutAmount = userPayments.Sum(p => p.PaymentTypeID > 0 && p.PaymentTypeID == (int)PaymentTypes.Payout ? p.Amount : 0);
                userRefundCashAmount = userPayments.Sum(p => p.PaymentTypeID > 0 && p.PaymentTypeID == (int)PaymentTypes.RefundCash ? p.Amount : 0);

                computerCashAmount = this.getPaymentAmount((int)PaymentTypes.Cash, pCashUpID).Result;
                computerPayoutAmount = this.getPaymentAmount((int)PaymentTypes.Payout, pCashUpID).Result;
                computerRefundCashAmount = this.getPaymentAmount((int)PaymentTypes.RefundCash, pCashUpID).Result;
            }
        }

        /// <summary>
        /// Sums Amount for one payment type over the given cash-ups, counting only transactions by
        /// users with FloatControl set. A positive sum is negated unless the type is a payout,
        /// private payout, cash refund or card refund. For example, cash sales of 450 return -450,
        /// while payouts of 80 stay 80. A negative sum is returned unchanged.
        /// </summary>
        private async Task<decimal> getPaymentAmount(int pPayTypeID, List<int> pCashupIDs)
        {
            decimal cashupAmount = 0;
            foreach (DataRow r in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1($"SELECT SUM (Amount) FROM SdTransactions WITH (NOLOCK) WHERE PaymentTypeID={pPayTypeID.ToString()}" +
                $" AND UserID IN (SELECT UserID FROM SdUsers WITH (NOLOCK) WHERE FloatControl={SQLBoolean(true)})" + $" AND CashUpNumber IN ({String.Join(",", pCashupIDs.Select(x => x.ToString()))})", "")).Rows)
            {
                // SUM without GROUP BY returns a single row, so this loop reads that one value.
                cashupAmount = DBUtils.SQLObjectGetDecimal(r[0]);
            }

            if (cashupAmount > 0 && pPayTypeID != (int)PaymentTypes.Payout && pPayTypeID != (int)PaymentTypes.PayoutPrivate &&
                pPayTypeID != (int)PaymentTypes.RefundCash && pPayTypeID != (int)PaymentTypes.RefundCard)
            {
                cashupAmount = cashupAmount * (-1);
            }

            return cashupAmount;
        }

        /// <summary>
        /// Total of the captured cash denominations across the given cash-ups, read from the single
        /// SUM row.
        /// </summary>
        private async Task<decimal> getCashDenominations(List<int> pCashUpIDs)
        {
            decimal cashDenominations = 0;

            foreach (DataRow r in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1($"SELECT SUM(Total)  FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber IN ({String.Join(",", pCashUpIDs.Select(x => x.ToString()))})", "")).Rows)
            {
                cashDenominations = DBUtils.SQLObjectGetDecimal(r[0]);
            }

            return cashDenominations;
        }

        /// <summary>
        /// Returns one of three sums chosen by the literal pName; any other name leaves the query
        /// empty and returns 0. Account: lines with an account and no reservation tied to a receipt
        /// or tab, or on a tab with an external account and no external reservation. Reservation:
        /// lines with a reservation tied to a receipt or tab, or on a tab with an external
        /// reservation. Both count only float-control users. Float: FloatReceived from SXCashUps,
        /// negated.
        /// </summary>
        private async Task<decimal> getClosedToAmount(string pName, List<int> pCashupIDs)
        {
            decimal cashupAmount = 0;
            string q = "";
            if (pName == "Closed to Account")
            {
                q = $"SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE CashUpNumber IN ({String.Join(",", pCashupIDs.Select(x => x.ToString()))})";
                q += @" AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                   @"OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID " +
                   @"AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))";
                q += " AND UserID IN (SELECT UserID FROM SdUsers WITH (NOLOCK) WHERE FloatControl=" + SQLBoolean(true) + ")";
            }
            else if (pName == "Closed to Reservation")
            {
                q = $"SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE CashUpNumber IN ({String.Join(",", pCashupIDs.Select(x => x.ToString()))})";
                q += @"AND ((T.ReservationID IS NOT NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                  @"OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID " +
                  @"AND P.ExternalReservationID IS NOT NULL)))";
                q += " AND UserID IN (SELECT UserID FROM SdUsers WITH (NOLOCK) WHERE FloatControl=" + SQLBoolean(true) + ")";
            }
            else if(pName == "Float Amount")
            {
                q = $"SELECT SUM(FloatReceived) FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber IN ({String.Join(",", pCashupIDs.Select(x => x.ToString()))})";
            }

            if (!String.IsNullOrEmpty(q))
            {
                foreach (DataRow r in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(q, "")).Rows)
                {
                    cashupAmount = DBUtils.SQLObjectGetDecimal(r[0]);
                }
            }

            // The float is returned negated, so callers subtract it to add it back, as in
            // transCashAmount.
            if (pName == "Float Amount")
            {
                cashupAmount = cashupAmount * (-1);
            }
            return cashupAmount;
        }

        #endregion

        /// <summary>
        /// Collapses the workbook rows before serialising, so the returned bytes reflect the
        /// collapsed layout.
        /// </summary>
        public byte[] GetBytes()
        {
            mExcel.collapseRows();
            return mExcel.GetAsStreamBytes();
        }


        #endregion

    }
}
