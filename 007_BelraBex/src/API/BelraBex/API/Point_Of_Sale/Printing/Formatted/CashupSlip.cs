/*
 * Builds the text of cash-up slips for point-of-sale printers as lists of fixed-width lines, then
 * wraps the text in SlipConstructorData for a terminal's printer. Two routes feed the list-based
 * GetCashUpSlip overload, which joins the lines with newline characters. The cash-up screen route
 * loads transactions for given cash-up and user ids and prints a report per revenue centre with a
 * cash control section. The management route loads a terminal by id and prints either a summary
 * report (one block per user) or a detailed report (one block per cash-up) over a date range. Each
 * of the three report builders reads the active venue's name, VAT number and currency symbol from
 * the shared cache, and logs its own exceptions and returns the lines built up to the failure.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using static DatabaseHandlers.DatabaseHandler;

namespace BelraBex.Point_Of_Sale.Printing.Formatted
{
    /// <summary>
    /// Cash up
    /// </summary>
    public class CashupSlip : ProcessSlip
    {
        /// <summary>
        /// Get slip object
        /// </summary>
        /// <param name="pPosTerminal"></param>
        /// <param name="pPosCashupItem"></param>
        /// <param name="pSlipType"></param>
        /// <returns></returns>
        public static SlipConstructorData GetCashUpSlip(SdhTerminalModel pPosTerminal,
            List<string> pPosCashupItem,
            Infrastructure.Common.Enums.SlipTypes pSlipType)
        {
            // Only the line list is checked here; a null pPosTerminal would fail later with a
            // NullReferenceException when its Printer property is read.
            if (pPosCashupItem == null)
            {
                throw new Exception("List<string> pPosCashupItem may not be null");
            }

            // Each line is followed by a newline, including the last one, so ["A", "B"] becomes
            // "A\nB\n" and an empty list gives an empty string rather than null.
            string printItem = string.Empty;
            foreach (string item in pPosCashupItem)
            {
                printItem += item + "\n";
            }

            // The slip goes to the terminal's configured printer; pSlipType is passed through
            // unchanged, and the other two overloads pass CashupClosing or CashManagement.
            return new SlipConstructorData(pPosTerminal.Printer, printItem, pSlipType);
        }

        /// <summary>
        /// Get cash up slip on loading from cash up screen
        /// </summary>
        /// <param name="pCashupIDs"></param>
        /// <param name="pUserIDs"></param>
        /// <param name="pPosTerminal"></param>
        /// <returns></returns>
        public static async Task<SlipConstructorData> GetCashUpSlip(List<int> pCashupIDs,
            List<int> pUserIDs,
            SdhTerminalModel pPosTerminal,
            bool pIsStandalone = false)
        {
            // Cash-up screen route: the lines come from terminalPrinterCashup, which returns an
            // empty list, not null, when no revenue data is found, so the slip text is empty in
            // that case.
            List<string> posPrintLines = new List<string>();

            // The cash-up and user id lists decide which transactions the report covers, and the
            // first user id is the one named in the header of a single-cash-up slip.
            posPrintLines.AddRange(await terminalPrinterCashup(pCashupIDs, pUserIDs, pIsStandalone));
            if (posPrintLines == null)
            {
                return null;
            }

            // Slips built on this route are always tagged CashupClosing.
            return GetCashUpSlip(pPosTerminal,
                posPrintLines,
                Infrastructure.Common.Enums.SlipTypes.CashupClosing);
        }

        /// <summary>
        /// Get cash up slip data for cash up management
        /// </summary>
        /// <param name="pItem"></param>
        /// <returns></returns>
        public static async Task<SlipConstructorData> GetCashupManagementSlipData(CashupSummaryPrintingModel pItem)
        {
            // The terminal, and so the printer, comes from the terminal id stored in the printing
            // model, not from the caller.
            SdhTerminalModel posTerminal = await SdhTerminal.Load(pItem.POSTerminalID);

            List<string> posPrintLines = new List<string>();

            // CMIsSummaryCashup chooses between one block per user, summed over all of that user's
            // cash-ups in the range, and one block per individual cash-up.
            if (pItem.CMIsSummaryCashup)
            {
                posPrintLines.AddRange(await SummaryReportForPOSFromCashupManagement(pItem));
            }
            else
            {
                posPrintLines.AddRange(await DetailedReportForPOSFromCashupManagement(pItem));
            }

            if (posPrintLines == null)
            {
                return null;
            }

            // Management slips are tagged CashManagement, which separates them from the closing
            // slips produced on the cash-up screen route.
            return GetCashUpSlip(posTerminal,
                posPrintLines,
                Infrastructure.Common.Enums.SlipTypes.CashManagement);
        }

        /// <summary>
        /// Row shape filled by getAllOtherPayments: one summed amount per payment type id, with the
        /// type's name read from the payment types table.
        /// </summary>
        private struct OtherPayments
        {
            public int PaymentID;
            public string Description;
            public decimal Amount;
        }

        #region Terminal Printer

        /// <summary>
        /// Builds the cash-up screen report. For each revenue centre with data it prints sales by
        /// category, total sales, expenses, revenue, gratuities, posted figures, payments and
        /// refunds per type, balance and commissions, and adds each figure to running totals. A
        /// cash control section follows when the first revenue centre reports a float, and a
        /// combined totals section follows when there is more than one revenue centre or cash-up.
        /// All amount lines go through getPOSTotalCashupLine.
        /// </summary>
        private static async Task<List<string>> terminalPrinterCashup(List<int> pCashupIDs, 
            List<int> pUserIDs,
            bool pIsStandalone = false)
        {
            List<CashupContentRevenueModel> revData = new List<CashupContentRevenueModel>();
            List<string> posPrintLines = new List<string>();
            string cashupDate = "";
            // totalPayments and totalRefunds collect one entry per payment type id across revenue
            // centres. The tot* decimals are the running sums that the combined totals section
            // prints at the end.
            List<CashupPaymentsList> totalPayments = new List<CashupPaymentsList>();
            List<CashupPaymentsList> totalRefunds = new List<CashupPaymentsList>();
            decimal totSalesIncl = decimal.Zero;
            decimal totPaymentsIncl = decimal.Zero;
            decimal totRefundsIncl = decimal.Zero;
            decimal totExpensesIncl = decimal.Zero;
            decimal totGratuitiesIncl = decimal.Zero;
            decimal totReturnsIncl = decimal.Zero;
            decimal totRevenue = decimal.Zero;
            decimal totPostingSales = decimal.Zero;
            decimal totPostedPayments = decimal.Zero;
            decimal totPostedExpenses = decimal.Zero;
            decimal totPostedReturns = decimal.Zero;
            decimal totPostedGratuities = decimal.Zero;
            decimal totComissionDue = decimal.Zero;

            // The same request object goes to the transaction load and to the header code below,
            // which reads CashupIDs and UserIDs back from it.
            CashupReportDataPosting data = new CashupReportDataPosting()
            {
                UserIDs = pUserIDs,
                CashupIDs = pCashupIDs,
            };

            // The empty list is passed through as the loader's second argument. Each returned
            // entry names a revenue centre and carries its sales items, posted sales items and
            // report totals.
            revData = await Cashup.LoadCashUpTransactions(data, new List<string>());

            // With no revenue data the method returns an empty list and prints nothing, not even
            // the venue header.
            if (revData != null && revData.Count > 0)
            {
                // Any exception in this body is logged by the catch at the end, and the lines
                // built so far are still returned. An example is an amount string that
                // Convert.ToDecimal cannot parse, or an empty user id list on a single-cash-up
                // slip.
                try
                {
                    /// Row 1
                    cashupDate = $"{GarletorCache.ActiveVenue.Name} {GarletorCache.ActiveVenue.VATRegNo}";
                    // The venue name and VAT number form the first header line. WrapText gets a
                    // width of 40, the same slip width that the amount helpers fill.
                    posPrintLines.Add(WrapText(cashupDate, 40));
                    // The report title is a fixed string on every slip from this route, whatever
                    // the number of cash-ups.
                    posPrintLines.Add(WrapText("Cash-Ups Report", 40));
                    // A single cash-up gets a date, user, number and time header. Several cash-ups
                    // get only a comma-separated number list, and no date or user.
                    if (data.CashupIDs.Count == 1)
                    {
                        // The date and time come from the cash-up record itself, fetched
                        // separately, not from the transactions. The date prints as day,
                        // abbreviated month and four-digit year.
                        DateTime cashupDateObj = await Cashup.GetCashUpDate(data.CashupIDs[0]);
                        posPrintLines.Add(WrapText("Date:" + cashupDateObj.Date.ToString("dd MMM yyyy"), 40));
                        // Only the first user id is named, so this branch needs at least one user
                        // id. An empty list throws here, the catch logs it, and the slip stops
                        // after the title lines.
                        posPrintLines.Add(WrapText("User:" + SdlUser.UserDisplayName(data.UserIDs[0]), 40));
                        // Cash-up numbers are left off the slip when the active venue uses a
                        // hybrid database. The same rule applies to the number list for several
                        // cash-ups.
                        if (GarletorCache.ActiveVenue.IsHybridDB == false)
                        {
                            posPrintLines.Add(WrapText("Nr:" + data.CashupIDs[0].ToString(), 40));
                        }
                        // The time keeps seconds in 24-hour form and is printed after the number
                        // line, so a hybrid venue gets date, user and time only.
                        posPrintLines.Add(WrapText("Time:" + cashupDateObj.ToString("HH:mm:ss"), 40));
                    }
                    else
                    {
                        if (GarletorCache.ActiveVenue.IsHybridDB == false)
                        {
                            /// Nr
                            string nrList = "";
                            // Puts ", " between ids and nothing after the last one, so ids 5, 7
                            // and 9 print as "Nr:5, 7, 9".
                            for (int i = 0; i < data.CashupIDs.Count; i++)
                            {
                                if (i == data.CashupIDs.Count - 1)
                                {
                                    nrList += data.CashupIDs[i].ToString();
                                }
                                else
                                {
                                    nrList = nrList + data.CashupIDs[i].ToString() + ", ";
                                }
                            }
                            posPrintLines.Add(WrapText("Nr:" + nrList, 40));
                        }
                    }
                    // Each revenue centre's summary figures are loaded separately, with the same
                    // cash-up and user filters plus that centre's id. Most figures come back as
                    // strings that are trimmed and converted below.
                    foreach (CashupContentRevenueModel rev in revData)
                    {
                        CashupSlipTotalStruct cashupSlip = await CashupManagement.LoadCashupsPerRevenueCentreData(pCashupIDs, pUserIDs, rev.RevenueCentreID);
                        // A revenue centre with no data for these cash-ups prints no block and
                        // adds nothing to the running totals.
                        if (cashupSlip.HasData)
                        {
                            /// Rev centre name
                            posPrintLines.Add(CenterText("----------------------------------", true));
                            // The centre name sits between two dashed rules, so each revenue
                            // centre block opens with a three-line banner.
                            posPrintLines.Add(CenterText("Revenue Centre:" + rev.RevenueCentreName, false));
                            posPrintLines.Add(CenterText("----------------------------------", false));

                            // The category lines that follow list this centre's sales items only;
                            // posted items get their own heading further down.
                            posPrintLines.Add(WrapText("Sales", 40));

                            /// Brings back unique categories
                            List<string> categoriesAdded = new List<string>();
                            // Groups the centre's sales items by category and sums their amounts,
                            // so the loop below only looks up a total. Items Food 10, Drinks 5 and
                            // Food 7 give Food 17 and Drinks 5.
                            Dictionary<string, decimal> sellGroupedBy = rev.RevenueCentresTrans.DropDownItems.Sales.Item.GroupBy(i => i.Category).ToDictionary(i => i.Key, i => i.Sum(categories => categories.Amount));
                            // Walking the items rather than the dictionary prints categories in
                            // the order they first appear. categoriesAdded keeps each category
                            // from printing twice, so the items above print "- Food" 17.00 and
                            // then "- Drinks" 5.00.
                            foreach (TransCashupItem transCategory in rev.RevenueCentresTrans.DropDownItems.Sales.Item)
                            {
                                // Named categories other than Levies take this branch. Levies and
                                // items with no category take the else branch, which prints its
                                // amount under the fixed label "- Levies".
                                if (!string.IsNullOrEmpty(transCategory.Category) && transCategory.Category != "Levies")
                                {
                                    if (!categoriesAdded.Contains(transCategory.Category))
                                    {
                                        decimal value = sellGroupedBy.Where(g => g.Key == transCategory.Category).Select(g => g.Value).Single();

                                        // A category that sums to exactly zero is not printed, but
                                        // it is still marked as added, so later items of that
                                        // category are passed over.
                                        if (value != decimal.Zero)
                                        {
                                            posPrintLines.Add(getPOSTotalCashupLine("- " + transCategory.Category, value));
                                        }
                                        categoriesAdded.Add(transCategory.Category);
                                    }
                                }
                                else
                                {
                                    if (!categoriesAdded.Contains(transCategory.Category))
                                    {
                                        decimal value = sellGroupedBy.Where(g => g.Key == "Levies").Select(g => g.Value).Single();

                                        if (value != decimal.Zero)
                                        {
                                            posPrintLines.Add(getPOSTotalCashupLine("- Levies", value));
                                        }
                                        categoriesAdded.Add(transCategory.Category);
                                    }
                                }
                            }

                            // Sales on the slip leave out postings: Posting is subtracted from
                            // Sales. Sales 1000.00 with Posting 200.00 prints "Total Sales"
                            // 800.00. The line and the running total are skipped when the result
                            // is zero.
                            decimal sales = Convert.ToDecimal(cashupSlip.Sales.Trim()) + (Convert.ToDecimal(cashupSlip.Posting.Trim()) * -1);
                            if (sales != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Total Sales", sales));
                                totSalesIncl += sales;
                            }

                            // Expenses also have posted expenses subtracted, so Expenses 50.00
                            // with PostedExpenses 20.00 prints 30.00.
                            decimal expenses = Convert.ToDecimal(cashupSlip.Expenses.Trim()) + (Convert.ToDecimal(cashupSlip.PostedExpenses.Trim()) * -1);
                            if (expenses != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Expenses", expenses));
                                totExpensesIncl += expenses;
                            }

                            // Returns, less posted returns, are never printed per centre. They
                            // feed totReturnsIncl, which the combined totals section adds to sales
                            // and expenses.
                            decimal returns = Convert.ToDecimal(cashupSlip.Returns.Trim()) + (Convert.ToDecimal(cashupSlip.ReturnsPosted.Trim()) * -1);
                            totReturnsIncl += returns;

                            // Revenue is printed as the loader gives it, not worked out again from
                            // the sales and expense lines above.
                            if (Convert.ToDecimal(cashupSlip.Revenue.Trim()) != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Total (Sales+Expenses)", Convert.ToDecimal(cashupSlip.Revenue.Trim())));
                                totRevenue += Convert.ToDecimal(cashupSlip.Revenue.Trim());
                            }

                            // Posted gratuities are added to gratuities, where posted sales and
                            // expenses were subtracted, so 30.00 and 10.00 print "Gratuities"
                            // 40.00.
                            decimal gratuities = Convert.ToDecimal(cashupSlip.Grautities.Trim()) + Convert.ToDecimal(cashupSlip.GratuitiesPosted.Trim());
                            if (gratuities != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Gratuities", gratuities));
                                totGratuitiesIncl += gratuities;
                            }

                            /// Brings back unique categories
                            List<string> categoriesAddedPosted = new List<string>();
                            // Posted sales get the same grouping by category as sales. They use a
                            // separate added-list whose entries carry a "Posted " prefix.
                            Dictionary<string, decimal> postedGropedBy = rev.RevenueCentresTrans.DropDownItems.PostedSales.Item.GroupBy(i => i.Category).ToDictionary(i => i.Key, i => i.Sum(categories => categories.Amount));
                            // The blank line and the "Posted Sales" heading appear whenever there
                            // is at least one posted item, even if every posted category later
                            // sums to zero.
                            if (rev.RevenueCentresTrans.DropDownItems.PostedSales.Item.Count > 0)
                            {
                                posPrintLines.Add("\n");
                                posPrintLines.Add(WrapText("Posted Sales", 40));
                            }
                            foreach (TransCashupItem transCategory in rev.RevenueCentresTrans.DropDownItems.PostedSales.Item)
                            {
                                if (!string.IsNullOrEmpty(transCategory.Category) && transCategory.Category != "Levies")
                                {
                                    if (!categoriesAddedPosted.Contains("Posted " + transCategory.Category))
                                    {
                                        // The total for the item's category is looked up in the
                                        // posted grouping, the same way the sales branch does it.
                                        decimal value = postedGropedBy.Where(g => g.Key == transCategory.Category).Select(g => g.Value).Single();

                                        if (value != decimal.Zero)
                                        {
                                            // Posted category amounts print with the sign flipped;
                                            // the grouped sum keeps the sign it was stored with.
                                            posPrintLines.Add(getPOSTotalCashupLine("- " + transCategory.Category, -value));
                                        }
                                        categoriesAddedPosted.Add("Posted " + transCategory.Category);
                                    }
                                }
                                else
                                {
                                    if (!categoriesAddedPosted.Contains("Posted " + transCategory.Category))
                                    {
                                        // Levies and items with no category look up their own
                                        // category key here, but print under the fixed "- Levies"
                                        // label.
                                        decimal value = postedGropedBy.Where(g => g.Key == transCategory.Category).Select(g => g.Value).Single();

                                        if (value != decimal.Zero)
                                        {
                                            posPrintLines.Add(getPOSTotalCashupLine("- Levies", -value));
                                        }
                                        categoriesAddedPosted.Add("Posted " + transCategory.Category);
                                    }
                                }
                            }

                            // "Total Posted Sales" prints Posting with its stored sign and adds it
                            // to totPostingSales. The combined Balance later multiplies that total
                            // by -1 before subtracting.
                            if (Convert.ToDecimal(cashupSlip.Posting.Trim()) != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Total Posted Sales", Convert.ToDecimal(cashupSlip.Posting.Trim())));
                                totPostingSales += Convert.ToDecimal(cashupSlip.Posting.Trim());
                            }

                            // Posted payments, expenses and gratuities print with the sign flipped
                            // but add to their running totals with the stored sign. The combined
                            // section flips the payment and gratuity totals again when it prints
                            // them.
                            if (Convert.ToDecimal(cashupSlip.PostedPayments.Trim()) != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Posted Payments", -Convert.ToDecimal(cashupSlip.PostedPayments.Trim())));
                                totPostedPayments += Convert.ToDecimal(cashupSlip.PostedPayments.Trim());
                            }

                            if (Convert.ToDecimal(cashupSlip.PostedExpenses.Trim()) != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Posted Expenses", -Convert.ToDecimal(cashupSlip.PostedExpenses.Trim())));
                                totPostedExpenses += Convert.ToDecimal(cashupSlip.PostedExpenses.Trim());
                            }

                            // Posted returns are never printed per centre; they only feed the
                            // posted sales and expenses total in the combined section.
                            totPostedReturns += Convert.ToDecimal(cashupSlip.ReturnsPosted.Trim());

                            if (Convert.ToDecimal(cashupSlip.GratuitiesPosted.Trim()) != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Posted Gratuities", -Convert.ToDecimal(cashupSlip.GratuitiesPosted.Trim())));
                                totPostedGratuities += Convert.ToDecimal(cashupSlip.GratuitiesPosted.Trim());
                            }

                            // PostedRevenue from the loader is added to posted expenses. The
                            // result is printed only and does not go into any running total.
                            decimal postingRevenue = Convert.ToDecimal(cashupSlip.PostedRevenue.Trim()) + Convert.ToDecimal(cashupSlip.PostedExpenses.Trim());
                            if (Convert.ToDecimal(postingRevenue) != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Total Posted (Sales+Expenses)", Convert.ToDecimal(postingRevenue)));
                            }

                            // One blank line separates the posted section from the payments
                            // section, and only when there are payments or refunds to list.
                            if ((cashupSlip.Payments != null && cashupSlip.Payments.Count > 0) ||
                                (cashupSlip.Refunds != null && cashupSlip.Refunds.Count > 0))
                            {
                                posPrintLines.Add("\n"); // Leave one line blank
                            }

                            if (cashupSlip.Payments != null && cashupSlip.Payments.Count > 0)
                            {
                                // Payments are grouped by payment type id, so each type prints
                                // once. The name, refund flag and amount are taken from the first
                                // entry in each group.
                                foreach (var paymentType in cashupSlip.Payments.ToList().GroupBy(p => p.PaymentTypeID).ToList())
                                {
                                    int paymentTypeID = paymentType.Key;
                                    string paymentName = paymentType.First().PaymentTypeName;
                                    bool showRefund = paymentType.First().ShowRefund;
                                    decimal totalPayment = paymentType.First().Amount;

                                    // Amounts that the cache's IsZero check treats as zero are
                                    // neither printed nor merged into totalPayments.
                                    if (!GarletorCache.IsZero(totalPayment))
                                    {
                                        posPrintLines.Add(getPOSTotalCashupLine(paymentName, totalPayment));

                                        /// Adding nontotal payment
                                        CashupPaymentsList currentPayment = new CashupPaymentsList()
                                        {
                                            CashupID = -1,
                                            PaymentTypeID = paymentTypeID,
                                            PaymentTypeName = paymentName,
                                            ShowRefund = showRefund,
                                            Amount = totalPayment,
                                        };

                                        // Merges into totalPayments by payment type id: an entry
                                        // already there has its amount increased, otherwise the
                                        // new entry is added. CashupID -1 marks these entries as
                                        // totals that belong to no single cash-up. Reading the
                                        // entry out, changing it and storing it back keeps the
                                        // change even if the element type is a struct.
                                        bool added = false;
                                        for (int i = 0; i < totalPayments.Count; i++)
                                        {
                                            if (totalPayments[i].PaymentTypeID == currentPayment.PaymentTypeID)
                                            {
                                                added = true;
                                                CashupPaymentsList newTotal = totalPayments[i];
                                                newTotal.Amount += currentPayment.Amount;
                                                totalPayments[i] = newTotal;
                                            }
                                        }
                                        if (!added)
                                        {
                                            totalPayments.Add(currentPayment);
                                        }
                                    }
                                }
                            }
                            // "Total Payments" uses the loader's own total, not the sum of the
                            // per-type lines printed above it.
                            if (Convert.ToDecimal(cashupSlip.TotalPayments.Trim()) != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Total Payments", Convert.ToDecimal(cashupSlip.TotalPayments.Trim())));
                                totPaymentsIncl += Convert.ToDecimal(cashupSlip.TotalPayments.Trim());
                            }

                            // Refunds use the same grouping by type id, zero check and merge by
                            // type id as payments, with totalRefunds as the target.
                            if (cashupSlip.Refunds != null && cashupSlip.Refunds.Count > 0)
                            {
                                foreach (var paymentType in cashupSlip.Refunds.ToList().GroupBy(p => p.PaymentTypeID).ToList())
                                {
                                    int paymentTypeID = paymentType.Key;
                                    string paymentName = paymentType.First().PaymentTypeName;
                                    bool showRefund = paymentType.First().ShowRefund;
                                    decimal totalPayment = paymentType.First().Amount;

                                    if (!GarletorCache.IsZero(totalPayment))
                                    {
                                        posPrintLines.Add(getPOSTotalCashupLine(paymentName, totalPayment));

                                        /// Adding nontotal payment
                                        CashupPaymentsList currentRefund = new CashupPaymentsList()
                                        {
                                            CashupID = -1,
                                            PaymentTypeID = paymentTypeID,
                                            PaymentTypeName = paymentName,
                                            ShowRefund = showRefund,
                                            Amount = totalPayment,
                                        };

                                        bool added = false;
                                        for (int i = 0; i < totalRefunds.Count; i++)
                                        {
                                            if (totalRefunds[i].PaymentTypeID == currentRefund.PaymentTypeID)
                                            {
                                                added = true;
                                                CashupPaymentsList newTotal = totalRefunds[i];
                                                newTotal.Amount += currentRefund.Amount;
                                                totalRefunds[i] = newTotal;
                                            }
                                        }
                                        if (!added)
                                        {
                                            totalRefunds.Add(currentRefund);
                                        }
                                    }
                                }
                            }

                            // "Total Refunds" also uses the loader's total, and feeds
                            // totRefundsIncl for the combined balance.
                            if (Convert.ToDecimal(cashupSlip.TotalRefunds.Trim()) != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Total Refunds", Convert.ToDecimal(cashupSlip.TotalRefunds.Trim())));
                                totRefundsIncl += Convert.ToDecimal(cashupSlip.TotalRefunds.Trim());
                            }

                            // Balance always prints for a centre with data, even when it is zero.
                            // It is not added to any running total, because the combined section
                            // works out its own balance.
                            posPrintLines.Add(getPOSTotalCashupLine("Balance", Convert.ToDecimal(cashupSlip.Balance.Trim())));

                            // Commissions feed totComissionDue, which is printed as "Total
                            // Commission Due" in the combined section.
                            if (Convert.ToDecimal(cashupSlip.EmployeeCommissions.Trim()) != decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Employee Commissions", Convert.ToDecimal(cashupSlip.EmployeeCommissions.Trim())));
                                totComissionDue += Convert.ToDecimal(cashupSlip.EmployeeCommissions.Trim());
                            }
                        }
                    }

                    // The cash control section depends only on the first revenue centre's report
                    // totals, and it appears only when that float is nonzero.
                    if (revData[0].RevenueCentresTrans.ReportTotals.FloatReceived != decimal.Zero)
                    {
                        posPrintLines.Add("\n"); // Leave one line blank

                        // The heading row uses the three-column layout with the two value columns
                        // left blank.
                        posPrintLines.Add(getPOSFloatCashupLine("Cash Control", "", ""));

                        if (Convert.ToDecimal(revData[0].RevenueCentresTrans.ReportTotals.FloatReceived) != decimal.Zero)
                        {
                            // Float Received is printed with its sign flipped.
                            posPrintLines.Add(getPOSTotalCashupLine("Float Received",
                                Convert.ToDecimal(-Convert.ToDecimal(revData[0].RevenueCentresTrans.ReportTotals.FloatReceived))));
                        }

                        List<UserCashupPayments> userPayments = new List<UserCashupPayments>();
                        decimal userCashAmount;
                        decimal userPayoutAmount;
                        decimal userRefundCashAmount;
                        decimal computerCashAmount;
                        decimal computerPayoutAmount;
                        decimal computerRefundCashAmount;

                        // Fills the user-declared and computer-worked amounts for the three
                        // payment type ids compared here, and returns the full list of the user's
                        // declarations. All six amounts stay zero and the list is null when no
                        // declarations load.
                        getComputerUserValues(data.CashupIDs,
                             out userCashAmount,
                             out userPayoutAmount,
                             out userRefundCashAmount,
                             out computerCashAmount,
                             out computerPayoutAmount,
                             out computerRefundCashAmount,
                             out userPayments);

                        // Cash on hand stays zero unless the user declared some amount under at
                        // least one of the three compared types.
                        decimal cashOnHand = decimal.Zero;

                        if (userCashAmount != decimal.Zero || userPayoutAmount != decimal.Zero || userRefundCashAmount != decimal.Zero)
                        {
                            // User cash on hand is declared cash, less the float, plus the payout
                            // and cash refund amounts. Cash 500.00, float 200.00, payout 30.00 and
                            // refund 0 give 330.00.
                            cashOnHand = userCashAmount - Convert.ToDecimal(revData[0].RevenueCentresTrans.ReportTotals.FloatReceived) + userPayoutAmount + userRefundCashAmount;
                        }

                        if (!GarletorCache.IsZero(userCashAmount) && userCashAmount != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSTotalCashupLine("Cash", userCashAmount));
                        }

                        // Payout and cash refund print on their own, even when the user declared
                        // no cash.
                        if (!GarletorCache.IsZero(userPayoutAmount))
                        {
                            posPrintLines.Add(getPOSTotalCashupLine("Payout", userPayoutAmount));
                        }

                        if (!GarletorCache.IsZero(userRefundCashAmount))
                        {
                            posPrintLines.Add(getPOSTotalCashupLine("Refund - Cash", userRefundCashAmount));
                        }

                        if (!GarletorCache.IsZero(cashOnHand) && cashOnHand != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSTotalCashupLine("Cash On Hand", cashOnHand));
                        }

                        // The computer side uses the same formula with amounts summed from
                        // transactions by getPaymentAmount. That method negates a positive sum for
                        // the cash type id, so the computer cash figure is usually negative.
                        decimal computerCashOnHand = decimal.Zero;

                        if (computerCashAmount != decimal.Zero || computerPayoutAmount != decimal.Zero || computerRefundCashAmount != decimal.Zero)
                        {
                            computerCashOnHand = computerCashAmount - Convert.ToDecimal(revData[0].RevenueCentresTrans.ReportTotals.FloatReceived) + computerRefundCashAmount + computerPayoutAmount;
                        }

                        // Comparing absolute values ignores the sign difference between declared
                        // and worked-out figures. User 330.00 against computer -350.00 gives
                        // -20.00, printed as "Short:" 20.00; a result of 15.00 prints as "Over:"
                        // -15.00.
                        decimal diffAmount = Math.Abs(cashOnHand) - Math.Abs(computerCashOnHand);

                        if (diffAmount != decimal.Zero)
                        {
                            if (diffAmount < decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Short:", -diffAmount));
                            }
                            else if (diffAmount > decimal.Zero)
                            {
                                posPrintLines.Add(getPOSTotalCashupLine("Over:", -diffAmount));
                            }
                        }

                        // The "Float Declared" table has three columns: name, user entered and
                        // computer. It needs the user's declarations, so it is skipped when none
                        // loaded.
                        if (userPayments != null)
                        {
                            posPrintLines.Add("\n");

                            decimal userTotal = decimal.Zero;
                            decimal compTotal = decimal.Zero;
                            decimal computerAmount = decimal.Zero;
                            posPrintLines.Add(getPOSFloatCashupLine("Float Declared", "User Entered", "Computer"));

                            /// Brings back unique categories
                            List<IGrouping<string, UserCashupPayments>> userPaymentsGroupedBy = userPayments
                                .GroupBy(p => p.Name)
                                .ToList();

                            // User declarations are grouped by name and summed, so several entries
                            // with one name print as one row. The payment type id of the group's
                            // first entry decides how the computer figure is found.
                            foreach (IGrouping<string, UserCashupPayments> payment in userPaymentsGroupedBy)
                            {
                                string paymentName = payment.Key;
                                int paymentTypeID = payment.First().PaymentTypeID;
                                decimal totalAmount = payment.Sum(p => p.Amount);

                                // The "Total Cash on Hand" entry is left out of the rows and out
                                // of the user total.
                                if (paymentName != "Total Cash on Hand")
                                {
                                    // For a positive type id, the computer figure is summed from
                                    // transactions of users under float control. For a negative id
                                    // it is looked up by name as a closed-to-account,
                                    // closed-to-reservation or float amount. An id of zero gets no
                                    // computer figure and no row, but still counts in the user
                                    // total.
                                    if (paymentTypeID > 0)
                                    {
                                        computerAmount = await getPaymentAmount(paymentTypeID, data.CashupIDs);
                                        // A row prints when either side is nonzero. Only printed
                                        // rows add to the computer total.
                                        if (!GarletorCache.IsZero(computerAmount) || !GarletorCache.IsZero(totalAmount))
                                        {
                                            // Both amounts print with two decimals and no currency
                                            // symbol, and each value column keeps at most 10
                                            // characters.
                                            posPrintLines.Add(getPOSFloatCashupLine(paymentName,
                                                totalAmount.ToString("0.00"),
                                                computerAmount.ToString("0.00")));
                                            compTotal += computerAmount;
                                        }
                                    }

                                    if (paymentTypeID < 0)
                                    {
                                        computerAmount = await getClosedToAmount(paymentName, data.CashupIDs);
                                        if (!GarletorCache.IsZero(computerAmount) || !GarletorCache.IsZero(totalAmount))
                                        {
                                            posPrintLines.Add(getPOSFloatCashupLine(paymentName,
                                                totalAmount.ToString("0.00"),
                                                computerAmount.ToString("0.00")));
                                            compTotal += computerAmount;
                                        }
                                    }

                                    // Every declaration except the cash-on-hand entry adds to the
                                    // user total, whether or not its row printed.
                                    userTotal += totalAmount;
                                }
                            }

                            // Difference is the user total minus the computer total, so 330.00
                            // entered against 350.00 computed prints -20.00 with the computer
                            // column left blank.
                            posPrintLines.Add(getPOSFloatCashupLine("Total", userTotal.ToString("0.00"), compTotal.ToString("0.00")));
                            posPrintLines.Add(getPOSFloatCashupLine("Difference", (userTotal - compTotal).ToString("0.00"), ""));
                            posPrintLines.Add("\n");
                        }
                    }
                    // The combined totals section appears when there is more than one revenue
                    // centre entry or more than one cash-up. It prints every line, including
                    // zeros.
                    if ((revData != null && revData.Count > 1) || data.CashupIDs.Count > 1)
                    {
                        posPrintLines.Add("\n"); // Leave one line blank
                        // Returns, less posted returns, are included in this sales and expenses
                        // total, although no per-centre line shows them.
                        posPrintLines.Add(getPOSTotalCashupLine("Total (Sales + Exp)", totSalesIncl + totExpensesIncl + totReturnsIncl));
                        posPrintLines.Add(getPOSTotalCashupLine("Total Payments", totPaymentsIncl));
                        posPrintLines.Add(getPOSTotalCashupLine("Total Refunds", totRefundsIncl));
                        posPrintLines.Add(getPOSTotalCashupLine("Total Gratuities", totGratuitiesIncl));
                        posPrintLines.Add(getPOSTotalCashupLine("Total Posted Gratuities", -totPostedGratuities));
                        // Posting sales, posted expenses and posted returns are added here with
                        // their stored signs.
                        posPrintLines.Add(getPOSTotalCashupLine("Total Posted (Sales + Exp)", totPostingSales + totPostedExpenses + totPostedReturns));
                        posPrintLines.Add(getPOSTotalCashupLine("Total Posted Payments", -totPostedPayments));
                        // Balance adds all the unposted totals and subtracts the posted ones, with
                        // posting sales negated first. Sales 800, payments -800 and posting sales
                        // 200, with all else zero, give 800 - 800 - (-200) = 200.
                        posPrintLines.Add(getPOSTotalCashupLine("Balance",
                            totSalesIncl + totExpensesIncl + totReturnsIncl + totPaymentsIncl + totRefundsIncl + totGratuitiesIncl -
                            ((totPostingSales * -1) + totPostedExpenses + totPostedReturns + totPostedPayments + totPostedGratuities)));
                        posPrintLines.Add(getPOSTotalCashupLine("Total Commission Due", totComissionDue));
                        posPrintLines.Add("\n"); // Leave one line blank
                    }
                    // The closing line is indented by ten spaces.
                    posPrintLines.Add("".PadRight(10) + "-- End of Report --"); // Bottom line
                }
                catch (Exception ex)
                {
                    // The error is logged against the active venue and not rethrown, so the caller
                    // gets the slip lines built before the failure.
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,
                        LordaliaLogType.PointOfSale,
                        "Error getting terminalPrinterCashup data",
                        ex, false);
                }
            }

            return posPrintLines;
        }

        /// <summary>
        /// Get all computer and user cashup values
        /// </summary>
        /// <param name="pCashUpID"></param>
        /// <param name="userCashAmount"></param>
        /// <param name="userPayoutAmount"></param>
        /// <param name="userRefundCashAmount"></param>
        /// <param name="userPayments"></param>
        /// <param name="computerCashAmount"></param>
        /// <param name="computerPayoutAmount"></param>
        /// <param name="computerRefundCashAmount"></param>
        private static void getComputerUserValues(List<int> pCashUpID,
            out decimal userCashAmount,
            out decimal userPayoutAmount,
            out decimal userRefundCashAmount,
            out decimal computerCashAmount,
            out decimal computerPayoutAmount,
            out decimal computerRefundCashAmount,
            out List<UserCashupPayments> userPayments)
        {
            // Every output starts at zero, so each has a value even when no declarations load.
            userCashAmount = decimal.Zero;
            userPayoutAmount = decimal.Zero;
            userRefundCashAmount = decimal.Zero;
            computerCashAmount = decimal.Zero;
            computerPayoutAmount = decimal.Zero;
            computerRefundCashAmount = decimal.Zero;
            // Waits on the loader task's Result, so this helper runs synchronously inside its
            // async caller. The same list is handed back to the caller for the "Float Declared"
            // table.
            userPayments = CashupPayments.LoadUserCashPayments(pCashUpID).Result;
            if (userPayments != null)
            {
                // The three user amounts sum the declared entries with payment type ids 1, 20 and
                // 27, in that order.
                userCashAmount = userPayments.Sum(p => p.PaymentTypeID > 0 && p.PaymentTypeID == 1 ? p.Amount : decimal.Zero);
                userPayoutAmount = userPayments.Sum(p => p.PaymentTypeID > 0 && p.PaymentTypeID == 20 ? p.Amount : decimal.Zero);
                userRefundCashAmount = userPayments.Sum(p => p.PaymentTypeID > 0 && p.PaymentTypeID == 27 ? p.Amount : decimal.Zero);
                // The computer amounts are transaction sums for the same three ids, with
                // getPaymentAmount's sign rule applied: a positive sum for id 1 is negated, while
                // ids 20 and 27 keep their sign.
                computerCashAmount = getPaymentAmount(1, pCashUpID).Result;
                computerPayoutAmount = getPaymentAmount(20, pCashUpID).Result;
                computerRefundCashAmount = getPaymentAmount(27, pCashUpID).Result;
            }
        }

        /// <summary>
        /// Get All other payments
        /// </summary>
        /// <param name="pCashupIDs"></param>
        /// <returns></returns>
        private static async Task<List<OtherPayments>> getAllOtherPayments(List<int> pCashupIDs)
        {
            List<OtherPayments> allOtherPayment = new List<OtherPayments>();

            // Sums transaction amounts per payment type for the given cash-up numbers, leaving out
            // the listed type ids. Each type's name is read through a correlated subquery, and
            // rows come back ordered by type id.
            string sSQL = "SELECT PaymentTypeID, SUM(Amount), " +
                    "(SELECT Name FROM GarletorPaymentTypes PT WITH (NOLOCK) WHERE T.PaymentTypeID = PT.PaymentTypeID) FROM SdTransactions T WITH (NOLOCK) WHERE ";
            sSQL += " CashUpNumber IN (" + string.Join(",", pCashupIDs.Select(x => x)) + ")";
            sSQL += " AND PaymentTypeID NOT IN (" + 1
                + "," + 2
                + "," + 17
                + "," + 4
                + "," + 8
                + "," + 9
                + "," + 20 + ") GROUP BY PaymentTypeID ORDER BY PaymentTypeID";

            // A handler is opened for each call and disposed together with its reader. Columns are
            // read by position 0 to 2, in the order of the SELECT.
            using (IDatabase DB = GetDatabaseHandler(string.Empty))
            {
                DB.CreateCommand(sSQL, null);
                using (DbDataReader SQLDta = await DB.ExecuteReader(true))
                {
                    while (await SQLDta.ReadAsync())
                    {
                        int payTypeID = await DB.SQLGetId(SQLDta, 0);
                        decimal payTypeAmount = await DB.SQLGetDecimal(SQLDta, 1);
                        string payTypeName = await DB.SQLGetString(SQLDta, 2);

                        OtherPayments otherPayments = new OtherPayments();

                        otherPayments.PaymentID = payTypeID;
                        otherPayments.Amount = payTypeAmount;
                        otherPayments.Description = payTypeName;
                        allOtherPayment.Add(otherPayments);
                    }
                }
            }

            return allOtherPayment;
        }

        /// <summary>
        /// Formats a 40-character amount line. The label is cut to 20 characters and padded right
        /// to 20, and the currency symbol plus the amount to two decimals is padded left to 20.
        /// With symbol "$", "Total Posted (Sales+Expenses)" and 12.5 give "Total Posted (Sales+"
        /// followed by 14 spaces and "$12.50". An empty or null label returns an empty string,
        /// which callers still add as a line.
        /// </summary>
        private static string getPOSTotalCashupLine(string pText, decimal pAmount)
        {
            string textName = pText;
            if (string.IsNullOrEmpty(pText))
            {
                return string.Empty;
            }
            if (pText.Length > 20)
            {
                textName = pText.Substring(0, 20);
            }
            pText = textName.PadRight(20) + (GarletorCache.ActiveVenue.CurrencySymbol + pAmount.ToString("0.00")).PadLeft(20);
            return pText;
        }

        /// <summary>
        /// Formats a three-column row for the cash control table. The first text is cut to 15
        /// characters and padded right to 18; the other two are cut to 10 and right-aligned in 11
        /// each, for 40 characters in all. Callers pass an empty string for a blank column, as the
        /// heading and "Difference" rows do.
        /// </summary>
        private static string getPOSFloatCashupLine(string pText1, string pText2, string pText3)
        {
            if (pText1.Length > 15)
            {
                pText1 = pText1.Substring(0, 15);
            }
            if (pText2.Length > 10)
            {
                pText2 = pText2.Substring(0, 10);
            }
            if (pText3.Length > 10)
            {
                pText3 = pText3.Substring(0, 10);
            }
            return pText1.PadRight(18) + pText2.PadLeft(11) + pText3.PadLeft(11);
        }

        /// <summary>
        /// Get all Closed to accounts and closed to reservation amount
        /// </summary>
        /// <param name="pName"></param>
        /// <param name="pCashupIDs"></param>
        /// <returns></returns>
        private static async Task<decimal> getClosedToAmount(string pName, List<int> pCashupIDs)
        {
            // Only three names produce a query. Any other name leaves the command empty and
            // returns zero without opening a database handler.
            decimal cashupAmount = decimal.Zero;
            string sqlCommand = "";
            // "Closed to Account" sums transactions that have an account but no reservation and
            // come from a receipt or a tab. It also sums transactions on a tab whose external
            // account is set and whose external reservation is not. Both cases count only users
            // with float control.
            if (pName == "Closed to Account")
            {
                sqlCommand = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE CashUpNumber IN (" + string.Join(",", pCashupIDs.Select(x => x)) + ")";
                sqlCommand += " AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                    "OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))";
                sqlCommand += " AND UserID IN (SELECT UserID FROM SdUsers WITH (NOLOCK) WHERE FloatControl=" + SQLBoolean(true) + ")";
            }
            else if (pName == "Closed to Reservation")
            {
                // "Closed to Reservation" sums transactions that have a reservation and come from
                // a receipt or a tab, or that sit on a tab with an external reservation. It also
                // counts only users with float control.
                sqlCommand = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE CashUpNumber IN (" + string.Join(",", pCashupIDs.Select(x => x)) + ")";
                sqlCommand += "AND ((T.ReservationID IS NOT NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                    "OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalReservationID IS NOT NULL)))";
                sqlCommand += " AND UserID IN (SELECT UserID FROM SdUsers WITH (NOLOCK) WHERE FloatControl=" + SQLBoolean(true) + ")";
            }
            else if (pName == "Float Amount")
            {
                // "Float Amount" reads the cash-up records themselves rather than transactions,
                // and sums their FloatReceived values.
                sqlCommand = "SELECT SUM(FloatReceived) FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber IN (" + string.Join(",", pCashupIDs.Select(x => x)) + ")";
            }
            if (!string.IsNullOrEmpty(sqlCommand))
            {
                using (IDatabase DB = GetDatabaseHandler(string.Empty))
                {
                    DB.CreateCommand(sqlCommand, null);
                    using (DbDataReader SQLDta = await DB.ExecuteReader(true))
                    {
                        // An aggregate with no GROUP BY gives a single row, so the loop reads one
                        // value.
                        while (await SQLDta.ReadAsync())
                        {
                            cashupAmount = await DB.SQLGetDecimal(SQLDta, 0);
                        }
                    }
                }
            }
            // The float sum is returned negated, so a float of 200.00 comes back as -200.00.
            // Callers that only compare it with zero are not affected by the sign.
            if (pName == "Float Amount")
            {
                cashupAmount *= -1;
            }
            return cashupAmount;
        }

        /// <summary>
        /// Get computer payment amounts per payment type for given cashups.
        /// </summary>
        /// <param name="pPayTypeID"></param>
        /// <param name="pCashupIDs"></param>
        /// <returns></returns>
        private static async Task<decimal> getPaymentAmount(int pPayTypeID, List<int> pCashupIDs)
        {
            // Sums one payment type's transaction amounts over the given cash-ups, counting only
            // users whose FloatControl flag is set.
            decimal cashupAmount = decimal.Zero;

            string sqlCommand = "SELECT SUM (Amount) FROM SdTransactions WITH (NOLOCK) WHERE PaymentTypeID=" + pPayTypeID.ToString()
                + " AND UserID IN (SELECT UserID FROM SdUsers WITH (NOLOCK) WHERE FloatControl=" + SQLBoolean(true) + ")";
            sqlCommand += " AND CashUpNumber IN (" + string.Join(",", pCashupIDs.Select(x => x)) + ")";

            using (IDatabase DB = GetDatabaseHandler(string.Empty))
            {
                DB.CreateCommand(sqlCommand, null);
                using (DbDataReader SQLDta = await DB.ExecuteReader(true))
                {
                    while (await SQLDta.ReadAsync())
                    {
                        cashupAmount = await DB.SQLGetDecimal(SQLDta, 0);
                    }
                }
            }

            // Positive sums are negated except for type ids 20, 27, 28 and 29. A sum of 150.00 for
            // type 1 returns -150.00, while 150.00 for type 20, or any sum already zero or
            // negative, is returned unchanged.
            if (cashupAmount > decimal.Zero &&
                pPayTypeID != 20 &&
                pPayTypeID != 28 &&
                pPayTypeID != 27 &&
                pPayTypeID != 29)
            {
                cashupAmount *= -1;
            }

            return cashupAmount;
        }

        #endregion

        #region Cash Up Management

        /// <summary>
        /// Create Summary slip lines
        /// </summary>
        /// <param name="pItem"></param>
        /// <returns></returns>
        private static async Task<List<string>> SummaryReportForPOSFromCashupManagement(CashupSummaryPrintingModel pItem)
        {
            // Builds the summary management report. For each selected revenue centre and user, it
            // finds that user's cash-ups in the date range and adds their figures into one block
            // per user. It then prints centre totals, grand totals when more than one centre had
            // data, and a covers section for every cash-up that printed.
            List<string> posPrintLines = new List<string>();

            // The rev* variables hold one revenue centre's running totals and are reset at the
            // start of each centre. The grand* variables run across all centres.
            List<CashupPaymentsList> revTotalPayments = new List<CashupPaymentsList>();
            List<CashupPaymentsList> revTotalRefunds = new List<CashupPaymentsList>();
            decimal revSales = decimal.Zero;
            decimal revExpense = decimal.Zero;
            decimal revReturns = decimal.Zero;
            decimal revRevenue = decimal.Zero;
            decimal revPostings = decimal.Zero;
            decimal revGratuities = decimal.Zero;
            decimal revBalance = decimal.Zero;
            decimal revComissionDue = decimal.Zero;
            decimal revTotalPayment = decimal.Zero;
            decimal revTotalRefund = decimal.Zero;
            decimal revPostedExpenses = decimal.Zero;
            decimal revPostedGratuities = decimal.Zero;
            decimal revPostedToAndFromOtherRevs = decimal.Zero;
            decimal revPostedPayments = decimal.Zero;

            List<CashupPaymentsList> grandTotalPayments = new List<CashupPaymentsList>();
            List<CashupPaymentsList> grandTotalRefunds = new List<CashupPaymentsList>();
            decimal grandSales = decimal.Zero;
            decimal grandExpense = decimal.Zero;
            decimal grandReturns = decimal.Zero;
            decimal grandRevenue = decimal.Zero;
            decimal grandPostings = decimal.Zero;
            decimal grandGratuities = decimal.Zero;
            decimal grandBalance = decimal.Zero;
            decimal grandComissionDue = decimal.Zero;
            decimal grandTotalPayment = decimal.Zero;
            decimal grandTotalRefund = decimal.Zero;
            decimal grandPostedExpenses = decimal.Zero;
            decimal grandPostedGratuities = decimal.Zero;
            decimal grandPostedToAndFromOtherRevs = decimal.Zero;
            decimal grandPostedPayments = decimal.Zero;

            decimal cashOnHand = decimal.Zero;

            string venueInfo = "";
            try
            {
                /// Row 1
                venueInfo = $"{GarletorCache.ActiveVenue.Name} {GarletorCache.ActiveVenue.VATRegNo}";
                // Each header line is wrapped to 40 and then centred. The dates shown are the
                // requested range, not the dates of the cash-ups found.
                posPrintLines.Add(CenterText(WrapText(venueInfo, 40)));
                posPrintLines.Add(CenterText(WrapText("Cash-Ups Report", 40)));
                posPrintLines.Add(CenterText(WrapText("From Date: " + pItem.CMStartDate.ToString("dd MMM yyyy"), 40)));
                posPrintLines.Add(CenterText(WrapText("To Date: " + pItem.CMEndDate.ToString("dd MMM yyyy"), 40)));

                // revCenterID remembers which centre's banner was printed last, so the banner
                // appears once per centre, before its first user with cash-ups.
                int revCenterID = -1;

                string cashupIDsStr = "";
                // cashupIDsStrForCovers gathers cash-up numbers from all users and centres for the
                // single covers query at the end.
                string cashupIDsStrForCovers = "";
                int revenueCount = 0;

                // Centres and users are processed in the order the printing model lists them.
                foreach (int revenueID in pItem.CMRevenueCentreIDs)
                {
                    int index = 0;
                    bool revHasData = false;

                    revTotalPayments = new List<CashupPaymentsList>();
                    revTotalRefunds = new List<CashupPaymentsList>();
                    revSales = decimal.Zero;
                    revExpense = decimal.Zero;
                    revReturns = decimal.Zero;
                    revRevenue = decimal.Zero;
                    revPostings = decimal.Zero;
                    revGratuities = decimal.Zero;
                    revBalance = decimal.Zero;
                    revComissionDue = decimal.Zero;
                    revTotalPayment = decimal.Zero;
                    revTotalRefund = decimal.Zero;
                    revPostedExpenses = decimal.Zero;
                    revPostedGratuities = decimal.Zero;
                    revPostedToAndFromOtherRevs = decimal.Zero;
                    revPostedPayments = decimal.Zero;

                    // index counts every user visited in this centre, with or without cash-ups,
                    // and a count above one puts a dashed rule before the user's name.
                    foreach (int userID in pItem.CMSummaryUserIDs)
                    {
                        index++;
                        // An empty result skips the user; this happens when no transactions match,
                        // or when the query failed and was logged.
                        List<int> cashupIDs = await getCashupIDsForUserAndRevenueCentre(userID, revenueID, pItem.CMStartDate, pItem.CMEndDate);
                        if (cashupIDs.Count > 0)
                        {
                            if (revCenterID != revenueID)
                            {
                                SdlLookupElement pos = new SdlLookupElement();
                                /// 0 = Unspesified
                                if (revenueID == 0)
                                {
                                    // Revenue centre id 0 has no lookup entry, so it is printed
                                    // with a fixed label.
                                    pos.ID = 0;
                                    pos.name = "< Unspesified >";
                                }
                                else
                                {
                                    // Other ids are looked up in the cached revenue centre list.
                                    // If there is no entry, or it has no name, continue moves to
                                    // the next user and leaves the banner unprinted, so the next
                                    // user tries the lookup again.
                                    pos = GarletorCache.LuLookupPOSRevenueIDs.List.Find(L => L.ID == revenueID);
                                    if (pos == null || string.IsNullOrEmpty(pos.name))
                                    {
                                        continue;
                                    }
                                }

                                revCenterID = pos.ID;
                                posPrintLines.Add(CenterText("----------------------------------", true));
                                posPrintLines.Add(CenterText("Revenue Centre: " + pos.name, false));
                                posPrintLines.Add(CenterText("----------------------------------", false));
                            }
                            if (index > 1)
                            {
                                posPrintLines.Add(CenterText("----------------------------------", false));
                            }
                            posPrintLines.Add(WrapText("User: " + SdlUser.UserDisplayName(userID), 40));
                            // revTotals sums all of this user's cash-ups in this centre. Its
                            // Payments list is created here so that each cash-up's entries can be
                            // appended.
                            CashupManagementTotalStruct revTotals = new CashupManagementTotalStruct();
                            revTotals.Payments = new List<CashupPaymentsList>();
                            foreach (int _cashupID in cashupIDs)
                            {
                                // Each cash-up is loaded on its own, one round trip per cash-up,
                                // filtered by this user and centre, and the results are summed
                                // field by field.
                                var rev = await CashupManagement.LoadCashupManagementsPerRevenueCentreData(new List<int>() { _cashupID }, new List<int>() { userID }, revenueID);
                                if (rev.HasData)
                                {
                                    revHasData = true;

                                    revTotals.SalesInclPosting += rev.SalesInclPosting;
                                    revTotals.Expenses += rev.Expenses;
                                    revTotals.Returns += rev.Returns;
                                    revTotals.Revenue += rev.Revenue;
                                    revTotals.PostedSales += rev.PostedSales;
                                    revTotals.PostedExenses += rev.PostedExenses;
                                    if (rev.Payments != null && rev.Payments.Count > 0)
                                    {
                                        revTotals.Payments.AddRange(rev.Payments);
                                    }
                                    revTotals.TotalPayments += rev.TotalPayments;
                                    revTotals.TotalRefunds += rev.TotalRefunds;
                                    revTotals.PostedPayments += rev.PostedPayments;
                                    revTotals.Gratuities += rev.Gratuities;
                                    revTotals.PostedGratuities += rev.PostedGratuities;
                                    revTotals.PostedToAndFromOtherRevs += rev.PostedToAndFromOtherRevs;
                                    revTotals.Balance += rev.Balance;
                                    revTotals.EmployeeCommissions += rev.EmployeeCommissions;
                                    revTotals.FloatReceived += rev.FloatReceived;
                                    revTotals.ShortOver += rev.ShortOver;

                                    revTotals.HasData = true;
                                }
                            }

                            // A user whose cash-ups all came back empty prints only the name line
                            // and is not added to the covers list.
                            if (revTotals.HasData)
                            {
                                string cashupIDsList = "";
                                // Lists the cash-up numbers with commas and no spaces, so the line
                                // reads "Nr: 12,13,20".
                                for (int i = 0; i < cashupIDs.Count; i++)
                                {
                                    if (i == cashupIDs.Count - 1)
                                    {
                                        cashupIDsList += cashupIDs[i];
                                    }
                                    else
                                    {
                                        cashupIDsList += cashupIDs[i] + ",";
                                    }
                                }
                                posPrintLines.Add(WrapText("Nr: " + cashupIDsList.ToString(), 40));

                                // Each figure prints, and adds to both the centre and grand
                                // totals, only when the cache's IsZero check finds it nonzero.
                                if (!GarletorCache.IsZero(revTotals.SalesInclPosting))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Sales", revTotals.SalesInclPosting));
                                    revSales += revTotals.SalesInclPosting;
                                    grandSales += revTotals.SalesInclPosting;
                                }
                                if (!GarletorCache.IsZero(revTotals.Expenses))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Expenses", revTotals.Expenses));
                                    revExpense += revTotals.Expenses;
                                    grandExpense += revTotals.Expenses;
                                }
                                if (!GarletorCache.IsZero(revTotals.Returns))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Returns", revTotals.Returns));
                                    revReturns += revTotals.Returns;
                                    grandReturns += revTotals.Returns;
                                }
                                if (!GarletorCache.IsZero(revTotals.Revenue))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total (Sales+Expenses)", revTotals.Revenue));
                                    revRevenue += revTotals.Revenue;
                                    grandRevenue += revTotals.Revenue;
                                }
                                if (!GarletorCache.IsZero(revTotals.PostedSales))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Posting", revTotals.PostedSales));
                                    revPostings += revTotals.PostedSales;
                                    grandPostings += revTotals.PostedSales;
                                }
                                if (!GarletorCache.IsZero(revTotals.PostedExenses))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Posted Expenses", revTotals.PostedExenses));
                                    revPostedExpenses += revTotals.PostedExenses;
                                    grandPostedExpenses += revTotals.PostedExenses;
                                }
                                // Cash on hand prints only when the cash-ups in this block have no
                                // recorded float, meaning the negated float sum is exactly zero.
                                // It is added to cashOnHand either way.
                                if (!GarletorCache.IsZero(revTotals.CashOnHand))
                                {
                                    if (await getClosedToAmount("Float Amount", cashupIDs) == decimal.Zero)
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Cash On Hand", revTotals.CashOnHand));
                                    }
                                    cashOnHand += revTotals.CashOnHand;
                                }
                                // Entries without the ShowRefund flag are listed as payments, and
                                // flagged entries as refunds further down. In each group the
                                // amounts are summed per payment type id.
                                var revPayments = revTotals.Payments.Where(p => !p.ShowRefund).ToList();
                                if (revPayments != null && revPayments.Count > 0)
                                {
                                    foreach (var paymentType in revPayments.GroupBy(p => p.PaymentTypeID).ToList())
                                    {
                                        int paymentTypeID = paymentType.Key;
                                        string paymentName = paymentType.First().PaymentTypeName;
                                        bool showRefund = paymentType.First().ShowRefund;
                                        decimal totalPayment = paymentType.Sum(p => p.Amount);

                                        if (!GarletorCache.IsZero(totalPayment))
                                        {
                                            posPrintLines.Add(getPOSManagementTotalCashupLine(paymentName, totalPayment));

                                            CashupPaymentsList currentPayment = new CashupPaymentsList()
                                            {
                                                CashupID = -1,
                                                PaymentTypeID = paymentTypeID,
                                                PaymentTypeName = paymentName,
                                                ShowRefund = showRefund,
                                                Amount = totalPayment,
                                            };

                                            // Merges into grandTotalPayments by payment type id
                                            // with the same read, change and store-back steps as
                                            // the cash-up screen report. CashupID -1 marks the
                                            // merged entries.
                                            bool added = false;
                                            for (int i = 0; i < grandTotalPayments.Count; i++)
                                            {
                                                if (grandTotalPayments[i].PaymentTypeID == currentPayment.PaymentTypeID)
                                                {
                                                    added = true;
                                                    CashupPaymentsList newTotal = grandTotalPayments[i];
                                                    newTotal.Amount += currentPayment.Amount;
                                                    grandTotalPayments[i] = newTotal;
                                                }
                                            }
                                            if (!added)
                                            {
                                                grandTotalPayments.Add(currentPayment);
                                            }
                                        }
                                    }
                                    revTotalPayments = grandTotalPayments;

                                    // "Total Payments" prints only inside the payments branch, so
                                    // a block with no non-refund entries shows no such line even
                                    // when the loader's total is nonzero.
                                    if (!GarletorCache.IsZero(revTotals.TotalPayments))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Payments", revTotals.TotalPayments));
                                        revTotalPayment += revTotals.TotalPayments;
                                        grandTotalPayment += revTotals.TotalPayments;
                                    }
                                }
                                var revRefunds = revTotals.Payments.Where(p => p.ShowRefund).ToList();
                                if (revRefunds != null && revRefunds.Count > 0)
                                {
                                    foreach (var paymentType in revRefunds.GroupBy(p => p.PaymentTypeID).ToList())
                                    {
                                        int paymentTypeID = paymentType.Key;
                                        string paymentName = paymentType.First().PaymentTypeName;
                                        bool showRefund = paymentType.First().ShowRefund;
                                        decimal totalPayment = paymentType.Sum(p => p.Amount);

                                        if (!GarletorCache.IsZero(totalPayment))
                                        {
                                            posPrintLines.Add(getPOSManagementTotalCashupLine(paymentName, totalPayment));

                                            CashupPaymentsList currentRefund = new CashupPaymentsList()
                                            {
                                                CashupID = -1,
                                                PaymentTypeID = paymentTypeID,
                                                PaymentTypeName = paymentName,
                                                ShowRefund = showRefund,
                                                Amount = totalPayment,
                                            };

                                            // Refund merges keep grandTotalRefunds to one entry
                                            // per payment type id, summing amounts across users
                                            // and centres.
                                            bool added = false;
                                            for (int i = 0; i < grandTotalRefunds.Count; i++)
                                            {
                                                if (grandTotalRefunds[i].PaymentTypeID == currentRefund.PaymentTypeID)
                                                {
                                                    added = true;
                                                    CashupPaymentsList newTotal = grandTotalRefunds[i];
                                                    newTotal.Amount += currentRefund.Amount;
                                                    grandTotalRefunds[i] = newTotal;
                                                }
                                            }
                                            if (!added)
                                            {
                                                grandTotalRefunds.Add(currentRefund);
                                            }
                                        }
                                    }
                                    revTotalRefunds = grandTotalRefunds;

                                    if (!GarletorCache.IsZero(revTotals.TotalRefunds))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Refunds", revTotals.TotalRefunds));
                                        revTotalRefund += revTotals.TotalRefunds;
                                        grandTotalRefund += revTotals.TotalRefunds;
                                    }
                                }
                                // Posted payments print with their stored sign here, where the
                                // cash-up screen report flips the sign.
                                if (!GarletorCache.IsZero(revTotals.PostedPayments))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Posted Payments", revTotals.PostedPayments));
                                    revPostedPayments += revTotals.PostedPayments;
                                    grandPostedPayments += revTotals.PostedPayments;
                                }
                                // The "Gratuities" line includes posted gratuities, which then
                                // also print on their own line, negated.
                                decimal pGratuities = revTotals.Gratuities + revTotals.PostedGratuities;
                                if (!GarletorCache.IsZero(pGratuities))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Gratuities", pGratuities));
                                    revGratuities += pGratuities;
                                    grandGratuities += pGratuities;
                                }
                                if (!GarletorCache.IsZero(revTotals.PostedGratuities))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Posted Gratuities", -revTotals.PostedGratuities));
                                    revPostedGratuities += revTotals.PostedGratuities;
                                    grandPostedGratuities += revTotals.PostedGratuities;
                                }
                                // The label is longer than 25 characters, so the line helper cuts
                                // it to "Total Posted to/from othe".
                                if (!GarletorCache.IsZero(revTotals.PostedToAndFromOtherRevs))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted to/from other revenue centres", revTotals.PostedToAndFromOtherRevs));
                                    revPostedToAndFromOtherRevs += revTotals.PostedToAndFromOtherRevs;
                                    grandPostedToAndFromOtherRevs += revTotals.PostedToAndFromOtherRevs;
                                }
                                // The printed balance and the centre balance include transfers to
                                // and from other centres. grandBalance adds Balance alone.
                                posPrintLines.Add(getPOSManagementTotalCashupLine("Balance", revTotals.Balance + revTotals.PostedToAndFromOtherRevs));
                                revBalance += revTotals.Balance + revTotals.PostedToAndFromOtherRevs;
                                grandBalance += revTotals.Balance;

                                if (!GarletorCache.IsZero(revTotals.EmployeeCommissions))
                                {
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Employee Commissions", revTotals.EmployeeCommissions));
                                    revComissionDue += revTotals.EmployeeCommissions;
                                    grandComissionDue += revTotals.EmployeeCommissions;
                                }


                                // Appends this user's cash-up numbers to the covers list, with ",
                                // " between batches once the list holds more than one character;
                                // "12,13" followed by "20" becomes "12,13, 20".
                                cashupIDsStr = string.Join(",", cashupIDs);

                                if (cashupIDsStrForCovers.Length > 1)
                                {
                                    cashupIDsStrForCovers = cashupIDsStrForCovers + ", " + cashupIDsStr;
                                }
                                else
                                {
                                    cashupIDsStrForCovers += cashupIDsStr;
                                }

                                revTotals = new CashupManagementTotalStruct();
                            }
                        }
                    }
                    // Only centres where at least one cash-up had data get a blank line and a
                    // totals section, and only those count toward the grand totals condition.
                    if (revHasData)
                    {
                        revenueCount++;
                        posPrintLines.Add("\n"); // Leave one line blank
                        if (revSales != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Sales", revSales));
                        }
                        if (revExpense != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Expense", revExpense));
                        }
                        if (revReturns != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Returns", revReturns));
                        }
                        if (revPostings != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posting", revPostings));
                        }
                        if (revPostedExpenses != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Expenses", revPostedExpenses));
                        }
                        if (revRevenue != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total (Sales + Exp)", revRevenue));
                        }
                        // Per-type payment totals print with "Total " before the payment name, and
                        // zero amounts are skipped.
                        if (revTotalPayments != null && revTotalPayments.Count > 0)
                        {
                            foreach (CashupPaymentsList payment in revTotalPayments)
                            {
                                if (payment.Amount != decimal.Zero)
                                {
                                    string paymentName = payment.PaymentTypeName;
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total " + paymentName, payment.Amount));
                                }
                            }
                        }
                        if (revTotalPayment != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Payments", revTotalPayment));
                        }
                        if (revTotalRefunds != null && revTotalRefunds.Count > 0)
                        {
                            foreach (CashupPaymentsList refund in revTotalRefunds)
                            {
                                if (refund.Amount != decimal.Zero)
                                {
                                    string paymentName = refund.PaymentTypeName;
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total " + paymentName, refund.Amount));
                                }
                            }
                        }
                        if (revTotalRefund != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Refunds", revTotalRefund));
                        }
                        if (revPostedPayments != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Payments", revPostedPayments));
                        }
                        if (revGratuities != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Gratuities", revGratuities));
                        }
                        if (revPostedGratuities != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Gratuities", -revPostedGratuities));
                        }
                        if (revPostedToAndFromOtherRevs != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted to/from other revenue centres", revPostedToAndFromOtherRevs));
                        }
                        // "Total Balance" always prints for a centre with data, even when it is
                        // zero.
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Balance", revBalance));
                        if (revComissionDue != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Commission Due", revComissionDue));
                        }
                    }
                }
                // Grand totals appear only when two or more centres produced data. With a single
                // centre, that centre's totals already cover the whole report.
                if (revenueCount > 1)
                {
                    posPrintLines.Add(CenterText("----------------------------------", true));
                    posPrintLines.Add(CenterText("Grand Totals", false));
                    posPrintLines.Add(CenterText("----------------------------------", false));
                    if (grandSales != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Sales", grandSales));
                    }
                    if (grandExpense != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Expense", grandExpense));
                    }
                    if (grandReturns != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Returns", grandReturns));
                    }
                    if (grandPostings != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posting", grandPostings));
                    }
                    if (grandPostedExpenses != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Expenses", grandPostedExpenses));
                    }
                    if (grandRevenue != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total (Sales + Exp)", grandRevenue));
                    }
                    if (grandTotalPayments != null && grandTotalPayments.Count > 0)
                    {
                        foreach (CashupPaymentsList payment in grandTotalPayments)
                        {
                            if (payment.Amount != decimal.Zero)
                            {
                                string paymentName = payment.PaymentTypeName;
                                posPrintLines.Add(getPOSManagementTotalCashupLine("Total " + paymentName, payment.Amount));
                            }
                        }
                    }
                    if (grandTotalPayment != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Payments", grandTotalPayment));
                    }
                    if (grandTotalRefunds != null && grandTotalRefunds.Count > 0)
                    {
                        foreach (CashupPaymentsList refund in grandTotalRefunds)
                        {
                            if (refund.Amount != decimal.Zero)
                            {
                                string paymentName = refund.PaymentTypeName;
                                posPrintLines.Add(getPOSManagementTotalCashupLine("Total " + paymentName, refund.Amount));
                            }
                        }
                    }
                    if (grandTotalRefund != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Refunds", grandTotalRefund));
                    }
                    if (grandPostedPayments != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Payments", grandPostedPayments));
                    }
                    if (grandGratuities != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Gratuities", grandGratuities));
                    }
                    if (grandPostedGratuities != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Gratuities", -grandPostedGratuities));
                    }
                    if (grandPostedToAndFromOtherRevs != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted to/from other revenue centres", grandPostedToAndFromOtherRevs));
                    }

                    // The grand balance prints unconditionally inside this section, built from the
                    // plain balances added above.
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total Balance", grandBalance));
                    if (grandComissionDue != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Commission Due", grandComissionDue));
                    }
                }

                // Covers and statistics are fetched once for all the cash-ups gathered, using the
                // comma-separated number list, the cash-up period and the selected revenue
                // centres.
                DailyRevReportCoversData data = await CashupManagement.GetCoverData(cashupIDsStrForCovers,
                    Infrastructure.Common.Enums.GarletorPeriods.Period_Cashup, pItem.CMRevenueCentreIDs);

                // The whole section is skipped when every covers figure is zero.
                if (!data.IsAllZero())
                {
                    posPrintLines.Add(CenterText("----------------------------------", true));
                    posPrintLines.Add(CenterText(WrapText("Total Covers And Stats", 40), false));
                    posPrintLines.Add(CenterText("----------------------------------", false));

                    posPrintLines.Add(WrapText("Breakfast", 40));
                    posPrintLines.Add(WrapText("Sit Down", 40));
                    // Counts such as covers, tables and item quantities print through
                    // getPOSCoversDataLine, with no currency symbol and default decimal
                    // formatting.
                    posPrintLines.Add(getPOSCoversDataLine("Covers:", data.BreakfastCovers));
                    posPrintLines.Add(getPOSCoversDataLine("Total Tables:", data.BreakfastTables));
                    // Averages divide revenue by tables or covers, and use one when that count is
                    // not above zero, so no division by zero happens. Revenue 300.00 gives 300.00
                    // with 0 tables and 75.00 with 4 tables.
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Table:", data.BreakfastRevenue / (data.BreakfastTables > decimal.Zero ? data.BreakfastTables : decimal.One)));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Head:", data.BreakfastRevenue / (data.BreakfastCovers > decimal.Zero ? data.BreakfastCovers : decimal.One)));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Items Sold:", data.BreakfastProductQTY));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total Sit Down Revenue:", data.BreakfastRevenue));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Other Revenue:", data.BreakfastOtherRevenue));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Other Items Sold:", data.BreakfastOtherProductQTY));

                    posPrintLines.Add("\n"); // Leave one line blank

                    // Lunch and dinner repeat the breakfast layout with their own figures,
                    // separated by blank lines.
                    posPrintLines.Add(WrapText("Lunch", 40));
                    posPrintLines.Add(WrapText("Sit Down", 40));
                    posPrintLines.Add(getPOSCoversDataLine("Covers:", data.LunchCovers));
                    posPrintLines.Add(getPOSCoversDataLine("Total Tables:", data.LunchTables));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Table:", data.LunchRevenue / (data.LunchTables > decimal.Zero ? data.LunchTables : decimal.One)));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Head:", data.LunchRevenue / (data.LunchCovers > decimal.Zero ? data.LunchCovers : decimal.One)));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Items Sold: ", data.LunchProductQTY));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total Sit Down Revenue:", data.LunchRevenue));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Other Revenue:", data.LunchOtherRevenue));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Other Items Sold:", data.LunchOtherProductQTY));

                    posPrintLines.Add("\n"); // Leave one line blank

                    posPrintLines.Add(WrapText("Dinner", 40));
                    posPrintLines.Add(WrapText("Sit Down", 40));
                    posPrintLines.Add(getPOSCoversDataLine("Covers:", data.DinnerCovers));
                    posPrintLines.Add(getPOSCoversDataLine("Total Tables:", data.DinnerTables));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Table:", data.DinnerRevenue / (data.DinnerTables > decimal.Zero ? data.DinnerTables : decimal.One)));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Head:", data.DinnerRevenue / (data.DinnerCovers > decimal.Zero ? data.DinnerCovers : decimal.One)));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Items Sold:", data.DinnerProductQTY));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total Sit Down Revenue:", data.DinnerRevenue));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Other Revenue:", data.DinnerOtherRevenue));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Other Items Sold:", data.DinnerOtherProductQTY));
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and the lines built so far are returned, so a partial slip
                // can still print.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,
                    LordaliaLogType.PointOfSale,
                    "Error getting SummaryReportForPOSFromCashupManagement data",
                    ex, false);
            }

            return posPrintLines;
        }

        /// <summary>
        /// Create Detailed slip lines
        /// </summary>
        /// <param name="pItem"></param>
        /// <returns></returns>
        private static async Task<List<string>> DetailedReportForPOSFromCashupManagement(CashupSummaryPrintingModel pItem)
        {
            // Builds the detailed management report. It uses the same centre and user loops and
            // the same totals as the summary report, but prints one block per cash-up, each with
            // its own user name and number. Every cash-up found is added to the covers list, even
            // when it has no data.
            List<string> posPrintLines = new List<string>();

            // The centre totals are reset for each revenue centre inside the loop; the grand
            // totals run over the whole report.
            List<CashupPaymentsList> revTotalPayments = new List<CashupPaymentsList>();
            List<CashupPaymentsList> revTotalRefunds = new List<CashupPaymentsList>();
            decimal revSales = decimal.Zero;
            decimal revExpense = decimal.Zero;
            decimal revReturns = decimal.Zero;
            decimal revRevenue = decimal.Zero;
            decimal revPostings = decimal.Zero;
            decimal revGratuities = decimal.Zero;
            decimal revBalance = decimal.Zero;
            decimal revComissionDue = decimal.Zero;
            decimal revTotalPayment = decimal.Zero;
            decimal revTotalRefund = decimal.Zero;
            decimal revPostedExpenses = decimal.Zero;
            decimal revPostedGratuities = decimal.Zero;
            decimal revPostedToAndFromOtherRevs = decimal.Zero;
            decimal revPostedPayments = decimal.Zero;

            List<CashupPaymentsList> grandTotalPayments = new List<CashupPaymentsList>();
            List<CashupPaymentsList> grandTotalRefunds = new List<CashupPaymentsList>();
            decimal grandSales = decimal.Zero;
            decimal grandExpense = decimal.Zero;
            decimal grandReturns = decimal.Zero;
            decimal grandRevenue = decimal.Zero;
            decimal grandPostings = decimal.Zero;
            decimal grandGratuities = decimal.Zero;
            decimal grandBalance = decimal.Zero;
            decimal grandComissionDue = decimal.Zero;
            decimal grandTotalPayment = decimal.Zero;
            decimal grandTotalRefund = decimal.Zero;
            decimal grandPostedExpenses = decimal.Zero;
            decimal grandPostedGratuities = decimal.Zero;
            decimal grandPostedToAndFromOtherRevs = decimal.Zero;
            decimal grandPostedPayments = decimal.Zero;

            decimal cashOnHand = decimal.Zero;

            string venueInfo = "";
            try
            {
                /// Row 1
                venueInfo = $"{GarletorCache.ActiveVenue.Name} {GarletorCache.ActiveVenue.VATRegNo}";
                posPrintLines.Add(CenterText(WrapText(venueInfo, 40)));
                posPrintLines.Add(CenterText(WrapText("Cash-Ups Report", 40)));
                posPrintLines.Add(CenterText(WrapText("From Date: " + pItem.CMStartDate.ToString("dd MMM yyyy"), 40)));
                posPrintLines.Add(CenterText(WrapText("To Date: " + pItem.CMEndDate.ToString("dd MMM yyyy"), 40)));

                int revCenterID = -1;

                string cashupIDsStr = "";
                string cashupIDsStrForCovers = "";
                int revenueCount = 0;

                foreach (int revenueID in pItem.CMRevenueCentreIDs)
                {
                    // Here index counts printed cash-up blocks in the centre, so the dashed rule
                    // separates blocks that follow each other, even across users.
                    int index = 0;
                    bool revHasData = false;

                    revTotalPayments = new List<CashupPaymentsList>();
                    revTotalRefunds = new List<CashupPaymentsList>();
                    revSales = decimal.Zero;
                    revExpense = decimal.Zero;
                    revReturns = decimal.Zero;
                    revRevenue = decimal.Zero;
                    revPostings = decimal.Zero;
                    revGratuities = decimal.Zero;
                    revBalance = decimal.Zero;
                    revComissionDue = decimal.Zero;
                    revTotalPayment = decimal.Zero;
                    revTotalRefund = decimal.Zero;
                    revPostedExpenses = decimal.Zero;
                    revPostedGratuities = decimal.Zero;
                    revPostedToAndFromOtherRevs = decimal.Zero;
                    revPostedPayments = decimal.Zero;

                    foreach (int userID in pItem.CMSummaryUserIDs)
                    {
                        // Cash-up numbers come from the same date-range query the summary report
                        // uses.
                        List<int> cashupIDs = await getCashupIDsForUserAndRevenueCentre(userID, revenueID, pItem.CMStartDate, pItem.CMEndDate);
                        if (cashupIDs.Count > 0)
                        {
                            if (revCenterID != revenueID)
                            {
                                SdlLookupElement pos = new SdlLookupElement();
                                /// 0 = Unspesified
                                if (revenueID == 0)
                                {
                                    pos.ID = 0;
                                    pos.name = "< Unspesified >";
                                }
                                else
                                {
                                    // A missing or unnamed cached entry moves on to the next user
                                    // without a banner, as in the summary report.
                                    pos = GarletorCache.LuLookupPOSRevenueIDs.List.Find(L => L.ID == revenueID);
                                    if (pos == null || string.IsNullOrEmpty(pos.name))
                                    {
                                        continue;
                                    }
                                }

                                revCenterID = pos.ID;
                                posPrintLines.Add(CenterText("----------------------------------", true));
                                posPrintLines.Add(CenterText("Revenue Centre: " + pos.name, false));
                                posPrintLines.Add(CenterText("----------------------------------", false));
                            }

                            foreach (int cashupID in cashupIDs)
                            {
                                // Each cash-up is loaded alone and printed directly from its own
                                // totals; nothing is summed per user before printing.
                                CashupManagementTotalStruct revTotals = await CashupManagement.LoadCashupManagementsPerRevenueCentreData(new List<int>() { cashupID }, new List<int>() { userID }, revenueID);
                                if (revTotals.HasData)
                                {
                                    index++;
                                    revHasData = true;
                                    if (index > 1)
                                    {
                                        posPrintLines.Add(CenterText("----------------------------------", false));
                                    }
                                    // Every block repeats the user's name, because one user's
                                    // cash-ups print as separate blocks.
                                    posPrintLines.Add(WrapText("User: " + SdlUser.UserDisplayName(userID), 40));
                                    posPrintLines.Add(WrapText("Nr: " + cashupID.ToString(), 40));
                                    if (!GarletorCache.IsZero(revTotals.SalesInclPosting))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Sales", revTotals.SalesInclPosting));
                                        revSales += revTotals.SalesInclPosting;
                                        grandSales += revTotals.SalesInclPosting;
                                    }
                                    if (!GarletorCache.IsZero(revTotals.Expenses))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Expenses", revTotals.Expenses));
                                        revExpense += revTotals.Expenses;
                                        grandExpense += revTotals.Expenses;
                                    }
                                    if (!GarletorCache.IsZero(revTotals.Returns))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Returns", revTotals.Returns));
                                        revReturns += revTotals.Returns;
                                        grandReturns += revTotals.Returns;
                                    }
                                    if (!GarletorCache.IsZero(revTotals.Revenue))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total (Sales+Expenses)", revTotals.Revenue));
                                        revRevenue += revTotals.Revenue;
                                        grandRevenue += revTotals.Revenue;
                                    }
                                    if (!GarletorCache.IsZero(revTotals.PostedSales))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Posting", revTotals.PostedSales));
                                        revPostings += revTotals.PostedSales;
                                        grandPostings += revTotals.PostedSales;
                                    }
                                    if (!GarletorCache.IsZero(revTotals.PostedExenses))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Posted Expenses", revTotals.PostedExenses));
                                        revPostedExpenses += revTotals.PostedExenses;
                                        grandPostedExpenses += revTotals.PostedExenses;
                                    }
                                    if (!GarletorCache.IsZero(revTotals.CashOnHand))
                                    {
                                        // The float check covers only this cash-up, so cash on
                                        // hand shows only for cash-ups without a float.
                                        if (await getClosedToAmount("Float Amount", new List<int>() { cashupID }) == decimal.Zero)
                                        {
                                            posPrintLines.Add(getPOSManagementTotalCashupLine("Cash On Hand", revTotals.CashOnHand));
                                        }
                                        cashOnHand += revTotals.CashOnHand;
                                    }
                                    var revPayments = revTotals.Payments.Where(p => !p.ShowRefund).ToList();
                                    if (revPayments != null && revPayments.Count > 0)
                                    {
                                        // Within a single cash-up, payments are still summed per
                                        // payment type id before printing and merging.
                                        foreach (var paymentType in revPayments.GroupBy(p => p.PaymentTypeID).ToList())
                                        {
                                            int paymentTypeID = paymentType.Key;
                                            string paymentName = paymentType.First().PaymentTypeName;
                                            bool showRefund = paymentType.First().ShowRefund;
                                            decimal totalPayment = paymentType.Sum(p => p.Amount);

                                            if (!GarletorCache.IsZero(totalPayment))
                                            {
                                                posPrintLines.Add(getPOSManagementTotalCashupLine(paymentName, totalPayment));

                                                CashupPaymentsList currentPayment = new CashupPaymentsList()
                                                {
                                                    CashupID = -1,
                                                    PaymentTypeID = paymentTypeID,
                                                    PaymentTypeName = paymentName,
                                                    ShowRefund = showRefund,
                                                    Amount = totalPayment,
                                                };

                                                bool added = false;
                                                for (int i = 0; i < grandTotalPayments.Count; i++)
                                                {
                                                    if (grandTotalPayments[i].PaymentTypeID == currentPayment.PaymentTypeID)
                                                    {
                                                        added = true;
                                                        CashupPaymentsList newTotal = grandTotalPayments[i];
                                                        newTotal.Amount += currentPayment.Amount;
                                                        grandTotalPayments[i] = newTotal;
                                                    }
                                                }
                                                if (!added)
                                                {
                                                    grandTotalPayments.Add(currentPayment);
                                                }
                                            }
                                        }
                                        revTotalPayments = grandTotalPayments;

                                        if (!GarletorCache.IsZero(revTotals.TotalPayments))
                                        {
                                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Payments", revTotals.TotalPayments));
                                            revTotalPayment += revTotals.TotalPayments;
                                            grandTotalPayment += revTotals.TotalPayments;
                                        }
                                    }
                                    var revRefunds = revTotals.Payments.Where(p => p.ShowRefund).ToList();
                                    if (revRefunds != null && revRefunds.Count > 0)
                                    {
                                        foreach (var paymentType in revRefunds.GroupBy(p => p.PaymentTypeID).ToList())
                                        {
                                            int paymentTypeID = paymentType.Key;
                                            string paymentName = paymentType.First().PaymentTypeName;
                                            bool showRefund = paymentType.First().ShowRefund;
                                            decimal totalPayment = paymentType.Sum(p => p.Amount);

                                            if (!GarletorCache.IsZero(totalPayment))
                                            {
                                                posPrintLines.Add(getPOSManagementTotalCashupLine(paymentName, totalPayment));


                                                CashupPaymentsList currentRefund = new CashupPaymentsList()
                                                {
                                                    CashupID = -1,
                                                    PaymentTypeID = paymentTypeID,
                                                    PaymentTypeName = paymentName,
                                                    ShowRefund = showRefund,
                                                    Amount = totalPayment,
                                                };

                                                // The refund merge matches entries by payment type
                                                // id, so a type seen in several cash-ups ends up as
                                                // one grand entry.
                                                bool added = false;
                                                for (int i = 0; i < grandTotalRefunds.Count; i++)
                                                {
                                                    if (grandTotalRefunds[i].PaymentTypeID == currentRefund.PaymentTypeID)
                                                    {
                                                        added = true;
                                                        CashupPaymentsList newTotal = grandTotalRefunds[i];
                                                        newTotal.Amount += currentRefund.Amount;
                                                        grandTotalRefunds[i] = newTotal;
                                                    }
                                                }
                                                if (!added)
                                                {
                                                    grandTotalRefunds.Add(currentRefund);
                                                }
                                            }
                                        }
                                        revTotalRefunds = grandTotalRefunds;

                                        if (!GarletorCache.IsZero(revTotals.TotalRefunds))
                                        {
                                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Refunds", revTotals.TotalRefunds));
                                            revTotalRefund += revTotals.TotalRefunds;
                                            grandTotalRefund += revTotals.TotalRefunds;
                                        }
                                    }
                                    if (!GarletorCache.IsZero(revTotals.PostedPayments))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Posted Payments", revTotals.PostedPayments));
                                        revPostedPayments += revTotals.PostedPayments;
                                        grandPostedPayments += revTotals.PostedPayments;
                                    }
                                    // Gratuities include posted gratuities, and posted gratuities
                                    // also print separately with the sign flipped.
                                    decimal pGratuities = revTotals.Gratuities + revTotals.PostedGratuities;
                                    if (!GarletorCache.IsZero(pGratuities))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Gratuities", pGratuities));
                                        revGratuities += pGratuities;
                                        grandGratuities += pGratuities;
                                    }
                                    if (!GarletorCache.IsZero(revTotals.PostedGratuities))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Posted Gratuities", -revTotals.PostedGratuities));
                                        revPostedGratuities += revTotals.PostedGratuities;
                                        grandPostedGratuities += revTotals.PostedGratuities;
                                    }
                                    if (!GarletorCache.IsZero(revTotals.PostedToAndFromOtherRevs))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted to/from other revenue centres", revTotals.PostedToAndFromOtherRevs));
                                        revPostedToAndFromOtherRevs += revTotals.PostedToAndFromOtherRevs;
                                        grandPostedToAndFromOtherRevs += revTotals.PostedToAndFromOtherRevs;
                                    }
                                    // The centre balance takes the transfers to and from other
                                    // centres along with Balance; the grand balance takes Balance
                                    // only.
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Balance", revTotals.Balance + revTotals.PostedToAndFromOtherRevs));
                                    revBalance += revTotals.Balance + revTotals.PostedToAndFromOtherRevs;
                                    grandBalance += revTotals.Balance;

                                    if (!GarletorCache.IsZero(revTotals.EmployeeCommissions))
                                    {
                                        posPrintLines.Add(getPOSManagementTotalCashupLine("Employee Commissions", revTotals.EmployeeCommissions));
                                        revComissionDue += revTotals.EmployeeCommissions;
                                        grandComissionDue += revTotals.EmployeeCommissions;
                                    }
                                }
                            }

                            // This runs after every user's cash-up loop, so the covers list holds
                            // all the numbers found, printed or not.
                            cashupIDsStr = string.Join(",", cashupIDs);

                            if (cashupIDsStrForCovers.Length > 1)
                            {
                                cashupIDsStrForCovers = cashupIDsStrForCovers + ", " + cashupIDsStr;
                            }
                            else
                            {
                                cashupIDsStrForCovers += cashupIDsStr;
                            }
                        }
                    }

                    // Only centres with at least one printed cash-up get a totals section and
                    // count toward the grand totals.
                    if (revHasData)
                    {
                        revenueCount++;

                        posPrintLines.Add("\n"); // Leave one line blank

                        if (revSales != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Sales", revSales));
                        }
                        if (revExpense != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Expense", revExpense));
                        }
                        if (revReturns != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Returns", revReturns));
                        }
                        if (revPostings != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posting", revPostings));
                        }
                        if (revPostedExpenses != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Expenses", revPostedExpenses));
                        }
                        if (revRevenue != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total (Sales + Exp)", revRevenue));
                        }
                        if (revTotalPayments != null && revTotalPayments.Count > 0)
                        {
                            foreach (CashupPaymentsList payment in revTotalPayments)
                            {
                                if (payment.Amount != decimal.Zero)
                                {
                                    string paymentName = payment.PaymentTypeName;
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total " + paymentName, payment.Amount));
                                }
                            }
                        }
                        if (revTotalPayment != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Payments", revTotalPayment));
                        }
                        if (revTotalRefunds != null && revTotalRefunds.Count > 0)
                        {
                            foreach (CashupPaymentsList refund in revTotalRefunds)
                            {
                                if (refund.Amount != decimal.Zero)
                                {
                                    string paymentName = refund.PaymentTypeName;
                                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total " + paymentName, refund.Amount));
                                }
                            }
                        }
                        if (revTotalRefund != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Refunds", revTotalRefund));
                        }
                        if (revPostedPayments != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Payments", revPostedPayments));
                        }
                        if (revGratuities != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Gratuities", revGratuities));
                        }
                        if (revPostedGratuities != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Gratuities", -revPostedGratuities));
                        }
                        if (revPostedToAndFromOtherRevs != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted to/from other revenue centres", revPostedToAndFromOtherRevs));
                        }
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Balance", revBalance));
                        if (revComissionDue != decimal.Zero)
                        {
                            posPrintLines.Add(getPOSManagementTotalCashupLine("Total Commission Due", revComissionDue));
                        }
                    }
                }

                // The grand totals section needs data from at least two centres.
                if (revenueCount > 1)
                {
                    posPrintLines.Add(CenterText("----------------------------------", true));
                    posPrintLines.Add(CenterText("Grand Totals", false));
                    posPrintLines.Add(CenterText("----------------------------------", false));

                    if (grandSales != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Sales", grandSales));
                    }
                    if (grandExpense != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Expenses", grandExpense));
                    }
                    if (grandReturns != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Returns", grandReturns));
                    }
                    if (grandPostings != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posting", grandPostings));
                    }
                    if (grandPostedExpenses != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Expenses", grandPostedExpenses));
                    }
                    if (grandRevenue != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total (Sales + Exp)", grandRevenue));
                    }
                    if (grandTotalPayments != null && grandTotalPayments.Count > 0)
                    {
                        foreach (CashupPaymentsList payment in grandTotalPayments)
                        {
                            if (payment.Amount != decimal.Zero)
                            {
                                string paymentName = payment.PaymentTypeName;
                                posPrintLines.Add(getPOSManagementTotalCashupLine("Total " + paymentName, payment.Amount));
                            }
                        }
                    }
                    if (grandTotalPayment != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Payments", grandTotalPayment));
                    }
                    if (grandTotalRefunds != null && grandTotalRefunds.Count > 0)
                    {
                        foreach (CashupPaymentsList refund in grandTotalRefunds)
                        {
                            if (refund.Amount != decimal.Zero)
                            {
                                string paymentName = refund.PaymentTypeName;
                                posPrintLines.Add(getPOSManagementTotalCashupLine("Total " + paymentName, refund.Amount));
                            }
                        }
                    }
                    if (grandTotalRefund != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Refunds", grandTotalRefund));
                    }
                    if (grandPostedPayments != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Payments", grandPostedPayments));
                    }
                    if (grandGratuities != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Gratuities", grandGratuities));
                    }
                    if (grandPostedGratuities != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted Gratuities", -grandPostedGratuities));
                    }
                    if (grandPostedToAndFromOtherRevs != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Posted to/from other revenue centres", grandPostedToAndFromOtherRevs));
                    }
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total Balance", grandBalance));
                    if (grandComissionDue != decimal.Zero)
                    {
                        posPrintLines.Add(getPOSManagementTotalCashupLine("Total Commission Due", grandComissionDue));
                    }
                }

                // The covers query runs once for every cash-up number gathered across all users
                // and centres.
                DailyRevReportCoversData data = await CashupManagement.GetCoverData(cashupIDsStrForCovers,
                    Infrastructure.Common.Enums.GarletorPeriods.Period_Cashup, pItem.CMRevenueCentreIDs);

                // When every covers figure is zero, the report ends after the totals.
                if (!data.IsAllZero())
                {
                    posPrintLines.Add(CenterText("----------------------------------", true));
                    posPrintLines.Add(CenterText(WrapText("Total Covers And Stats", 40), false));
                    posPrintLines.Add(CenterText("----------------------------------", false));
                    posPrintLines.Add(WrapText("Breakfast", 40));
                    posPrintLines.Add(WrapText("Sit Down", 40));
                    posPrintLines.Add(getPOSCoversDataLine("Covers:", data.BreakfastCovers));
                    posPrintLines.Add(getPOSCoversDataLine("Total Tables:", data.BreakfastTables));
                    // The divisor falls back to one when the table or cover count is not positive,
                    // so a zero count prints the whole revenue as the average.
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Table:", data.BreakfastRevenue / (data.BreakfastTables > decimal.Zero ? data.BreakfastTables : decimal.One)));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Head:", data.BreakfastRevenue / (data.BreakfastCovers > decimal.Zero ? data.BreakfastCovers : decimal.One)));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Items Sold:", data.BreakfastProductQTY));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total Sit Down Revenue:", data.BreakfastRevenue));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Other Revenue:", data.BreakfastOtherRevenue));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Other Items Sold:", data.BreakfastOtherProductQTY));

                    posPrintLines.Add("\n"); // Leave one line blank

                    posPrintLines.Add(WrapText("Lunch", 40));
                    posPrintLines.Add(WrapText("Sit Down", 40));
                    posPrintLines.Add(getPOSCoversDataLine("Covers:", data.LunchCovers));
                    posPrintLines.Add(getPOSCoversDataLine("Total Tables:", data.LunchTables));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Table:", data.LunchRevenue / (data.LunchTables > decimal.Zero ? data.LunchTables : decimal.One)));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Head:", data.LunchRevenue / (data.LunchCovers > decimal.Zero ? data.LunchCovers : decimal.One)));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Items Sold: ", data.LunchProductQTY));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total Sit Down Revenue:", data.LunchRevenue));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Other Revenue:", data.LunchOtherRevenue));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Other Items Sold:", data.LunchOtherProductQTY));

                    posPrintLines.Add("\n"); // Leave one line blank

                    posPrintLines.Add(WrapText("Dinner", 40));
                    posPrintLines.Add(WrapText("Sit Down", 40));
                    posPrintLines.Add(getPOSCoversDataLine("Covers:", data.DinnerCovers));
                    posPrintLines.Add(getPOSCoversDataLine("Total Tables:", data.DinnerTables));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Table:", data.DinnerRevenue / (data.DinnerTables > decimal.Zero ? data.DinnerTables : decimal.One)));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Average per Head:", data.DinnerRevenue / (data.DinnerCovers > decimal.Zero ? data.DinnerCovers : decimal.One)));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Items Sold:", data.DinnerProductQTY));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Total Sit Down Revenue:", data.DinnerRevenue));
                    posPrintLines.Add(getPOSManagementTotalCashupLine("Other Revenue:", data.DinnerOtherRevenue));
                    posPrintLines.Add(getPOSCoversDataLine("No. of Other Items Sold:", data.DinnerOtherProductQTY));
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,
                    LordaliaLogType.PointOfSale,
                    "Error getting DetailedReportForPOSFromCashupManagement data",
                    ex, false);
            }

            return posPrintLines;
        }

        /// <summary>
        /// Get a list of cashup ids against user and revenue centre
        /// </summary>
        /// <param name="pUserID"></param>
        /// <param name="pRevenueCentreID"></param>
        /// <param name="pFromDate"></param>
        /// <param name="pToDate"></param>
        /// <returns></returns>
        private static async Task<List<int>> getCashupIDsForUserAndRevenueCentre(int pUserID,
            int pRevenueCentreID,
            DateTime pFromDate,
            DateTime pToDate)
        {
            // Returns the cash-up numbers for one user whose transactions were cashed up between
            // the two dates inclusive, filtered by revenue centre unless the id is below zero. On
            // a query error it logs and returns the numbers read so far.
            List<int> cashupIDs = new List<int>();

            try
            {
                string sSQL = "SELECT CashUpNumber" +
                    " FROM SdTransactions WITH (NOLOCK) WHERE DateCashedUp IS NOT NULL AND DateCashedUp >= @DateStart AND DateCashedUp <= @EndDate AND UserID = " + DBUtils.SQLSetIdParm(pUserID)?.ToString();
                // A revenue centre id of -1 or lower drops the centre filter; id 0 still filters
                // on centre 0.
                if (pRevenueCentreID > -1)
                {
                    sSQL += " AND RevenueCentreID =" + DBUtils.SQLSetIdParm(pRevenueCentreID)?.ToString();
                }
                // datediff in days from the base date, cast back to datetime, gives midnight of
                // the cash-up's day. Grouping on it with cash-up number and user returns one row
                // per cash-up number per day, ordered by day.
                sSQL += " GROUP BY CAST(datediff(d,0,DateCashedUp) as datetime), CashUpNumber, UserID ORDER BY CAST(datediff(d,0,DateCashedUp) as datetime)";

                using (IDatabase DB = GetDatabaseHandler(string.Empty))
                {
                    DB.CreateCommand(sSQL, null);
                    // The dates are bound as parameters and compared with their time part, so an
                    // end date at midnight leaves out cash-ups later on that day.
                    DB.AddParameter("@DateStart", DbType.DateTime, pFromDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pToDate, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            cashupIDs.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID,
                    LordaliaLogType.PointOfSale,
                    "Could not getCashupIDsForUserAndRevenueCentre",
                    ex, false);
            }

            return cashupIDs;
        }

        /// <summary>
        /// Formats a management report line. The label is cut to 25 characters and padded to 25,
        /// then followed directly by the currency symbol and the amount to two decimals, with no
        /// right alignment, so the line length depends on the amount. An empty or null label
        /// returns an empty string.
        /// </summary>
        private static string getPOSManagementTotalCashupLine(string pText, decimal pAmount)
        {
            string textName = pText;
            if (string.IsNullOrEmpty(pText))
            {
                return string.Empty;
            }
            if (pText.Length > 25)
            {
                textName = pText.Substring(0, 25);
            }
            pText = textName.PadRight(25) + GarletorCache.ActiveVenue.CurrencySymbol + pAmount.ToString("0.00");
            return pText;
        }

        /// <summary>
        /// Formats a count line for the covers section. The label is padded to 25 but not cut, and
        /// the value uses default decimal formatting, so 12 prints as "12" and 12.50 keeps its
        /// stored scale as "12.50". An empty or null label returns an empty string.
        /// </summary>
        private static string getPOSCoversDataLine(string pText, decimal pAmount)
        {
            string textName = pText;
            if (string.IsNullOrEmpty(pText))
            {
                return string.Empty;
            }
            pText = textName.PadRight(25) + pAmount.ToString();
            return pText;
        }

        #endregion
    }
}
