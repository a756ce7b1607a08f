/*
 * Cross-checks day-end accounting figures against each other. The two private helpers sum Amount
 * and TaxAmount over the transactions in a BalanceStruct that pass a chain of filters.
 * VerifyMultiLedgers builds one summary for a whole range of day ends and compares it with the sum
 * of per-day summaries, drilling into sales and payment details when totals differ. The
 * VerifyDayEndLedgers overloads walk day ends in list order and hand each day, with its previous
 * and pre-previous day ends, to the private overload. That overload checks that each ledger's
 * opening equals the carried opening plus movement, then checks transfers, sales, expenses and the
 * day-end total, stopping at the first mismatch.
 */
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;
using Ionic.Zip;
using System.Net.Http;
using DatabaseHandlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CurrencyCodes;
using System.Threading.Tasks;
using Logging;

namespace BelraBex
{
    // Class to process the Day End Analysis
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Sums the amount and tax of the transactions that match this struct's GL code and tax
        /// entry, optionally narrowed to one revenue centre and to deposit or non-deposit
        /// transactions.
        /// </summary>
        private static bool getExpenseBalances(
            BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance, bool pDisplayRevCentres)
        {
            // Becomes true once any transaction is added to the sums. It stays false for a null or
            // empty list, or when every transaction is filtered out.
            bool endNegSignError = false;
    
            // The out values are set before the try block, so they are defined even when an
            // exception is caught.
            balance = 0;
            taxBalance = 0;
    
            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (Int32 transCt = 0; transCt < pBalanceStruct.Transactions.Count; transCt++)
                    {
                        // A transaction with both amounts zero adds nothing to the sums, and
                        // skipping it also keeps it from setting the returned flag.
                        if (pBalanceStruct.Transactions[transCt].Amount == 0 &&
                            pBalanceStruct.Transactions[transCt].TaxAmount == 0)
                        {
                            continue;
                        }

                        if (pDisplayRevCentres)
                        {
                            if (pBalanceStruct.Transactions[transCt].PosRevenueID != pBalanceStruct.PosRevenueID)
                            {
                                continue;
                            }
                        }

                        // When deposits are checked, only transactions whose deposit status on
                        // CloseDate equals the struct's IsDeposit are kept. One call therefore
                        // totals either the deposit part or the non-deposit part, never both.
                        if (pBalanceStruct.CheckDeposits)
                        {
                            if (SdlAccountingExports.IsDeposit(pBalanceStruct.Transactions[transCt], pBalanceStruct.CloseDate) !=
                               pBalanceStruct.IsDeposit)
                            {
                                continue;
                            }
                        }

                        if (pBalanceStruct.GLCode != pBalanceStruct.Transactions[transCt].GLCode)
                        {
                            continue;
                        }

                        // Both the tax percentage and the tax ID must match. This is stricter than
                        // getPaymentBalances, which accepts a match on either one.
                        if (pBalanceStruct.Tax.Value != pBalanceStruct.Transactions[transCt].TaxPercentage)
                        {
                            continue;
                        }

                        if (pBalanceStruct.Tax.Key != pBalanceStruct.Transactions[transCt].TaxID)
                        {
                            continue;
                        }

                        balance += pBalanceStruct.Transactions[transCt].Amount;

                        taxBalance += pBalanceStruct.Transactions[transCt].TaxAmount;

                        endNegSignError = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // After a logged exception, the sums keep whatever was added before the failure,
                // and the flag is returned as it stood.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.UserDefined, "", ex);
            }

            return endNegSignError;
        }

        /// <summary>
        /// Sums the amount and tax of payment transactions for this struct's GL code. Filters cover
        /// recon range, payment type, revenue centre, postability, tax and the
        /// payments-made/deposit split; trial balances also apply a sign adjustment.
        /// </summary>
        private static bool getPaymentBalances(
            BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance)
        {
            bool endNegSignError = false;

            balance = 0;
            taxBalance = 0;

            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (Int32 transCt = 0; transCt < pBalanceStruct.Transactions.Count; transCt++)
                    {
                        if (pBalanceStruct.Transactions[transCt].Amount == 0 &&
                            pBalanceStruct.Transactions[transCt].TaxAmount == 0)
                        {
                            continue;
                        }

                        // Outside trial balances, only transactions with ReconID inside
                        // StartReconID..ReconID are kept, except reversals. Example: with range
                        // 10..12, a non-reversal at ReconID 9 is skipped, while a reversal at
                        // ReconID 13 is kept.
                        if (pBalanceStruct.AccountingType != ReportAccountingType.TrailBalance &&
                            (pBalanceStruct.Transactions[transCt].ReconID < pBalanceStruct.StartReconID
                            || pBalanceStruct.Transactions[transCt].ReconID > pBalanceStruct.ReconID) &&
                            !pBalanceStruct.Transactions[transCt].IsReversal)
                        {
                            continue;
                        }

                        // Transactions with no positive payment type ID are kept only when they
                        // are refunds.
                        if (pBalanceStruct.Transactions[transCt].PaymentTypeID <= 0)
                        {
                            if (!pBalanceStruct.Transactions[transCt].IsReFund)
                            {
                                continue;
                            }
                        }

                        if (pBalanceStruct.DisplayRevCentres)
                        {
                            if (pBalanceStruct.Transactions[transCt].PosRevenueID != pBalanceStruct.PosRevenueID)
                            {
                                continue;
                            }
                        }

                        // Drops transactions that SdlAccountingExports reports cannot be posted to
                        // the active venue's accounting system for this close date.
                        if (!SdlAccountingExports.CanPostToAccountingSystem(GarletorCache.ActiveVenue.AccountingSystem,
                            pBalanceStruct.Transactions[transCt], pBalanceStruct.CloseDate))
                        {
                            continue;
                        }

                        if (pBalanceStruct.GLCode != pBalanceStruct.Transactions[transCt].GLCode)
                        {
                            continue;
                        }

                        // Unless AllTaxes is set, a transaction is skipped only when both its
                        // percentage and its tax ID differ. Example: Tax = (Key 3, Value 15) keeps
                        // a transaction with TaxID 3 at 14%.
                        if (!pBalanceStruct.AllTaxes)
                        {
                            if (pBalanceStruct.Tax.Value != pBalanceStruct.Transactions[transCt].TaxPercentage)
                            {
                                if (pBalanceStruct.Tax.Key != pBalanceStruct.Transactions[transCt].TaxID)
                                {
                                    continue;
                                }
                            }
                        }

                        // With PaymentsMade, only payment type 20 without an invoice (InvoiceID <=
                        // 0) is kept. The else branch excludes exactly that set and also drops
                        // deposits, so the two modes never overlap.
                        if (pBalanceStruct.PaymentsMade)
                        {
                            if (pBalanceStruct.Transactions[transCt].InvoiceID > 0)
                            {
                                continue;
                            }

                            if (pBalanceStruct.Transactions[transCt].PaymentTypeID != 20)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (pBalanceStruct.Transactions[transCt].PaymentTypeID == 20 &&
                                pBalanceStruct.Transactions[transCt].InvoiceID <= 0)
                            {
                                continue;
                            }

                            if (SdlAccountingExports.IsDeposit(pBalanceStruct.Transactions[transCt], pBalanceStruct.CloseDate))
                            {
                                continue;
                            }
                        }

                        // In trial balances, transactions flagged AdjustNegativeAmount are
                        // subtracted rather than added. Every other mode always adds.
                        if (pBalanceStruct.AccountingType == ReportAccountingType.TrailBalance)
                        {
                            if (pBalanceStruct.Transactions[transCt].AdjustNegativeAmount)
                            {
                                balance -= pBalanceStruct.Transactions[transCt].Amount;

                                taxBalance -= pBalanceStruct.Transactions[transCt].TaxAmount;
                            }
                            else
                            {
                                balance += pBalanceStruct.Transactions[transCt].Amount;

                                taxBalance += pBalanceStruct.Transactions[transCt].TaxAmount;
                            }
                        }
                        else
                        {
                            balance += pBalanceStruct.Transactions[transCt].Amount;

                            taxBalance += pBalanceStruct.Transactions[transCt].TaxAmount;
                        }

                        endNegSignError = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.UserDefined, "", ex);
            }

            return endNegSignError;
        }

        /// <summary>
        /// Checks that an accounting summary built for the whole recon range
        /// pStartReconID..pReconID agrees with the sum of the per-day-end summaries in that range.
        /// It reports differences only through Compare calls and returns nothing.
        /// </summary>
        public static async Task VerifyMultiLedgers(Int32 pStartReconID, Int32 pReconID)
        {
            AccountingExportStruct reportData =
                await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.Detailed, pStartReconID, pReconID);

            // The combined range summary that the per-day totals are measured against.
            AccountingSummaryExportModel reportData2 = AccountingSummaryExportPrintReport(reportData,
                pStartReconID, pReconID, ReportAccountingType.Detailed, false);

            List<DayEndModel> dayEnds = await GarletorMonthEnds.ListDayEnds();

            List<AccountingSummaryExportModel> reports = new List<AccountingSummaryExportModel>();

            // The early break assumes ListDayEnds returns day ends in ascending No order. Any day
            // end after the first one past pReconID is never looked at.
            foreach (DayEndModel dayEnd in dayEnds)
            {
                if (dayEnd.No >= pStartReconID)
                {
                    if (dayEnd.No > pReconID)
                    {
                        break;
                    }

                    reports.Add(AccountingSummaryExportPrintReport(
                        await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.Detailed, dayEnd.No),
                        dayEnd.No, ReportAccountingType.Detailed, false));
                }
            }

            decimal revenueTotal = 0;
            decimal salesTotal = 0;
            decimal returnsTotal = 0;
            decimal leviesTotal = 0;
            decimal expensesTotal = 0;
            decimal cnTotal = 0;
            decimal paymentsTotal = 0;
            decimal otherTotal = 0;

            foreach (AccountingSummaryExportModel report in reports)
            {
                revenueTotal += report.Totals.RevenueTotal;
                salesTotal += report.Totals.SalesTotal;
                returnsTotal += report.Totals.ReturnsTotal;
                leviesTotal += report.Totals.LeviesTotal;
                expensesTotal += report.Totals.ExpensesTotal;
                cnTotal += report.Totals.CNTotal;
                paymentsTotal += report.Totals.PaymentsTotal;
                // Deposits are folded into the payments total. That is why the comparison below
                // matches it against PaymentsTotal plus DepositsTotal of the range report.
                paymentsTotal += report.Totals.DepositsTotal;
                otherTotal += report.Totals.OtherTotal;
            }

            // A false from Compare on the revenue total triggers the drill-down; when revenue
            // agrees, none of the checks inside this block run.
            if (!Compare(revenueTotal, reportData2.Totals.RevenueTotal))
            {
                if (!Compare(salesTotal, reportData2.Totals.SalesTotal))
                {
                    // For each sales line of the range report, this adds up the per-day lines with
                    // the same GL code and tax percentage. Example: range line GL X at 15% = 300,
                    // with days of 100 and 200, gives t = 300.
                    foreach (AccountingExportDetailsStruct detail in reportData2.Totals.SalesData.Details)
                    {
                        decimal t = 0;

                        foreach (AccountingSummaryExportModel r in reports)
                        {
                            foreach (AccountingExportDetailsStruct d in r.Totals.SalesData.Details)
                            {
                                if (d.GLCode == detail.GLCode && d.TaxPerc == detail.TaxPerc)
                                {
                                    t += d.Amount;
                                }
                            }
                        }

                        // The result is not tested. Any mismatch surfaces only through what
                        // Compare itself does.
                        Compare(t, detail.Amount);
                    }
                }

                // Returns, levies, expenses and credit-note totals are compared only when the
                // revenue total differed.
                Compare(returnsTotal, reportData2.Totals.ReturnsTotal);
                Compare(leviesTotal, reportData2.Totals.LeviesTotal);
                Compare(expensesTotal, reportData2.Totals.ExpensesTotal);
                Compare(cnTotal, reportData2.Totals.CNTotal);
            }

            // Payment lines are matched per GL code only, since payment details carry no tax split
            // here.
            if (!Compare(paymentsTotal, reportData2.Totals.PaymentsTotal + reportData2.Totals.DepositsTotal))
            {
                foreach (AccountingExportDetailsStruct detail in reportData2.Totals.PaymentData.Details)
                {
                    decimal p = 0;

                    foreach (AccountingSummaryExportModel r in reports)
                    {
                        foreach (AccountingExportDetailsStruct d in r.Totals.PaymentData.Details)
                        {
                            if (d.GLCode == detail.GLCode)
                            {
                                p += d.Amount;
                            }
                        }
                    }

                    Compare(p, detail.Amount);
                }
            }

            // The other-total comparison runs in every case, independent of the revenue and
            // payment results.
            Compare(otherTotal, reportData2.Totals.OtherTotal);
        }

        /// <summary>
        /// Verifies every day end in list order, carrying each day's closing ledger balances and
        /// report data forward as the next day's expected openings, and stops at the first day that
        /// fails.
        /// </summary>
        public static async Task VerifyDayEndLedgers()
        {
            List<DayEndModel> allDayEnds = await GarletorMonthEnds.ListDayEnds();

            decimal depositLedgerOpening = 0;
            decimal inhouseLedgerOpening = 0;
            decimal debtorLedgerOpening = 0;

            // The day end whose No equals this value seeds its openings from its own reports
            // rather than being compared. Day ends numbered below it only advance the
            // previous/pre-previous pointers.
            Int32 startDayEnd = -2;

            // Sentinel previous day ends (No -1, Date MinValue) are used until real day ends have
            // been seen.
            DayEndModel prevDayEndModel = new DayEndModel()
            {
                No = -1,
                Date = DateTime.MinValue,
            };

            DayEndModel prePrevDayEndModel = new DayEndModel()
            {
                No = -1,
                Date = DateTime.MinValue,
            };

            AccountingReconStruct guestLedgerReportData = new AccountingReconStruct();
            AccountingReconStruct debtorLedgerReportData = new AccountingReconStruct();

            AccountingExportStruct reportdata = new AccountingExportStruct();

            foreach (DayEndModel dayEnd in allDayEnds)
            {
                if (dayEnd.No < startDayEnd)
                {
                    prePrevDayEndModel = prevDayEndModel;
                    prevDayEndModel = dayEnd;

                    continue;
                }

                // On the first compared day, the carried openings are all zero and the prior
                // report structs are freshly constructed.
                verifyDayEndLedgersResponse resp = await VerifyDayEndLedgers(dayEnd, prevDayEndModel, prePrevDayEndModel, reportdata,
                    guestLedgerReportData, debtorLedgerReportData, depositLedgerOpening, inhouseLedgerOpening,
                    debtorLedgerOpening, startDayEnd);

                // The walk ends at the first failing day, so later days are never verified.
                if (!resp.Verified)
                {
                    return;
                }

                prePrevDayEndModel = prevDayEndModel;
                prevDayEndModel = dayEnd;

                // The response openings already include that day's movement, so they are the
                // closing balances the next day must open with.
                depositLedgerOpening = resp.DepositLedgerOpening;
                inhouseLedgerOpening = resp.InHouseLedgerOpening;
                debtorLedgerOpening = resp.DebtorLedgerOpening;

                guestLedgerReportData = resp.GuestLedgerReportData;
                debtorLedgerReportData = resp.DebtorLedgerReportData;
                reportdata = resp.Reportdata;
            }
        }

        /// <summary>
        /// Verifies one day end: the first with No &gt;= pReconID, or the last in the list if none
        /// reaches it. Its expected openings are rebuilt from the previous day end's reports
        /// instead of walking every day from the start.
        /// </summary>
        public static async Task<Boolean> VerifyDayEndLedgers(Int32 pReconID)
        {
            List<DayEndModel> allDayEnds = await GarletorMonthEnds.ListDayEnds();

            DayEndModel dayEndModel = new DayEndModel()
            {
                No = -1,
                Date = DateTime.MinValue,
            };

            DayEndModel prevDayEndModel = new DayEndModel()
            {
                No = -1,
                Date = DateTime.MinValue,
            };

            DayEndModel prePrevDayEndModel = new DayEndModel()
            {
                No = -1,
                Date = DateTime.MinValue,
            };

            // Shifts the three pointers on each step, so that at the break prePrev, prev and
            // dayEndModel are three consecutive day ends. If the target is first in the list, prev
            // stays the -1 sentinel.
            foreach (DayEndModel dayEnd in allDayEnds)
            {
                prePrevDayEndModel = prevDayEndModel;
                prevDayEndModel = dayEndModel;

                dayEndModel = dayEnd;

                if(dayEnd.No >= pReconID)
                {
                    break;
                }
            }

            // The previous day's ledgers are loaded against the pre-previous day end, mirroring
            // how the private overload loads each day against its predecessor.
            AccountingReconStruct prevDepositLedgerReportData;

            (prevDepositLedgerReportData, _) = await GarletorMonthEnds.GetDepositLedgerReportData(prevDayEndModel.No, prevDayEndModel.Date,
                prePrevDayEndModel.No, prePrevDayEndModel.Date, 2, 0);

            AccountingReconStruct prevGuestLedgerReportData;

            (prevGuestLedgerReportData, _) = await GarletorMonthEnds.GetGuestLedgerReportData(prevDayEndModel.No,
                prevDayEndModel.Date, prePrevDayEndModel.No, prePrevDayEndModel.Date);

            AccountingReconStruct prevDebtorsLedgerReportData;

            (prevDebtorsLedgerReportData, _) = await GarletorMonthEnds.GetDebtorLedgerReportData(prevDayEndModel.No, prevDayEndModel.Date,
                prePrevDayEndModel.No, prePrevDayEndModel.Date);

            AccountingExportStruct prevReportData =
                await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.Detailed, prevDayEndModel.No);

            decimal depositLedgerOpening = prevDepositLedgerReportData.DepositLedgerOpening;
            decimal inHouseLedgerOpening = prevGuestLedgerReportData.InHouseLedgerOpening;
            // The debtor value is seeded from the debtor ledger's closing field, while deposits
            // and in-house use their opening fields.
            decimal debtorLedgerOpening = prevDebtorsLedgerReportData.DebtorLedgerClosing;

            // The print call with false is used here only for the movement it returns. Opening
            // plus movement gives the balance the target day should open with. Example: 1000
            // opening + 250 movement = 1250.
            DepositLedgerPrintReport(prevDepositLedgerReportData, prevDayEndModel.No, out LedgerMovements depMovement, false);

            depositLedgerOpening += depMovement.Movement;

            GuestLedgerPrintReport(prevGuestLedgerReportData, prevDayEndModel.No, out LedgerMovements inhMovement, false);

            inHouseLedgerOpening += inhMovement.Movement;

            DebtorprintReport(prevDebtorsLedgerReportData, prevDayEndModel.No, out LedgerMovements debMovement, false);

            debtorLedgerOpening += debMovement.Movement;

            // pStartDayEnd keeps its default of -2, so the target day's openings are compared
            // rather than seeded unless its No is -2.
            verifyDayEndLedgersResponse resp = await VerifyDayEndLedgers(dayEndModel, prevDayEndModel, prePrevDayEndModel,
                prevReportData, prevGuestLedgerReportData, prevDebtorsLedgerReportData, depositLedgerOpening,
                inHouseLedgerOpening, debtorLedgerOpening);

            if (!resp.Verified)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks one day end against carried opening balances. The response carries the updated
        /// openings and report data forward, and Verified is set only when every check passes.
        /// </summary>
        private static async Task<verifyDayEndLedgersResponse> VerifyDayEndLedgers(
            DayEndModel pDayEnd, DayEndModel pPrevDayEnd, DayEndModel pPrePrevDayEnd,
            AccountingExportStruct pPrevReportData, AccountingReconStruct pPrevGuestLedgerReportData, AccountingReconStruct pPrevDebtorsLedgerReportData,
            decimal pDepositLedgerOpening, decimal pInHouseLedgerOpening, decimal pDebtorLedgerOpening, Int32 pStartDayEnd = -2)
        {
            // The response starts unverified with the passed-in openings. Any early return
            // therefore hands back the caller's values unchanged, apart from fields already
            // updated.
            verifyDayEndLedgersResponse resp = new verifyDayEndLedgersResponse()
            {
                Verified = false,
                DepositLedgerOpening = pDepositLedgerOpening,
                InHouseLedgerOpening = pInHouseLedgerOpening,
                DebtorLedgerOpening = pDebtorLedgerOpening,
            };

            // Item2 of the trial balance tuple is stored first, but it is replaced by the
            // accounting summary data before any later use.
            AccountingExportStruct reportdata =
                (await TrailBalanceReport(pDayEnd.No, ReportAccountingType.Detailed)).Item2;

            resp.Reportdata = reportdata;

            AccountingReconStruct depositLedgerReportData;

            (depositLedgerReportData, LedgerMovements depMovements) = await GarletorMonthEnds.GetDepositLedgerReportData(pDayEnd.No, pDayEnd.Date,
                pPrevDayEnd.No, pPrevDayEnd.Date, 2, 0);

            // The start day has nothing to compare against, so its ledger's own opening is taken
            // as the truth.
            if (pDayEnd.No == pStartDayEnd)
            {
                resp.DepositLedgerOpening = depositLedgerReportData.DepositLedgerOpening;
            }
            else
            {
                // Deposit openings are compared after rounding both sides to 2 decimals away from
                // zero.
                if (!Compare(Math.Round(depositLedgerReportData.DepositLedgerOpening, 2, MidpointRounding.AwayFromZero),
                    Math.Round(resp.DepositLedgerOpening, 2, MidpointRounding.AwayFromZero)))
                {
                    return resp;
                }
            }

            // After the movement is added, this field holds the deposit closing balance, which
            // later steps and the next day use.
            resp.DepositLedgerOpening += depMovements.Movement;

            resp.Reportdata =
                await GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.Detailed, pDayEnd.No);

            (List<AccountingSummaryDepositsModel> depositModels, decimal depositsTotal) =
                await AccountingSummaryDeposits(resp.Reportdata, AccountingSummaryDepositsReportType.Closing, ReportAccountingType.Detailed,
                pDayEnd.No);

            // Deposits applied in the ledger must equal the negated closing deposits total of the
            // summary, to 1 decimal. Example: 120.04 applied and a total of -120.01 both round to
            // 120.0.
            if (!Compare(Math.Round(depMovements.DepositsApplied.Value, 1, MidpointRounding.AwayFromZero),
                Math.Round(-1 * depositsTotal, 1, MidpointRounding.AwayFromZero)))
            {
                return resp;
            }

            (depositModels, depositsTotal) =
                await AccountingSummaryDeposits(resp.Reportdata, AccountingSummaryDepositsReportType.Opening, ReportAccountingType.Detailed,
                pDayEnd.No);

            // An opening deposits total of zero skips this check entirely. A nonzero total must
            // match the deposit balance that now includes today's movement.
            if (depositsTotal != 0)
            {
                if (!Compare(Math.Round(depositsTotal, 2, MidpointRounding.AwayFromZero),
                    Math.Round(resp.DepositLedgerOpening, 2, MidpointRounding.AwayFromZero)))
                {
                    // On a mismatch, the current and previous days' opening deposit lists are
                    // diffed by Tag, to total deposits that appeared or disappeared between the
                    // two days.
                    List<AccountingSummaryDepositsModel> prevDepositModels = new List<AccountingSummaryDepositsModel>();

                    (prevDepositModels, depositsTotal) =
                        await AccountingSummaryDeposits(pPrevReportData, AccountingSummaryDepositsReportType.Opening,
                        ReportAccountingType.Detailed, pPrevDayEnd.No);

                    decimal appliedAmount = 0;
                    decimal furtherAmount = 0;

                    List<Int32> openingDeposits = new List<Int32>();

                    // Only rows whose Tag is an integer are considered. A tag missing from the
                    // previous day's list counts as a newly appeared deposit.
                    for (Int32 i = 0; i < depositModels.Count; i++)
                    {
                        if (depositModels[i].Tag.IsInt())
                        {
                            Boolean posFound = false;

                            for (Int32 j = 0; j < prevDepositModels.Count; j++)
                            {
                                if (depositModels[i].Tag == prevDepositModels[j].Tag)
                                {
                                    // Amounts are parsed after removing commas and minus signs, so
                                    // each parsed value is the absolute amount.
                                    if (!String.IsNullOrEmpty(depositModels[i].Amount))
                                    {
                                        decimal amt1 = Convert.ToDecimal(depositModels[i].Amount.
                                            Replace(",", "").Replace("-", ""));

                                        decimal amt2 = Convert.ToDecimal(prevDepositModels[j].Amount.
                                            Replace(",", "").Replace("-", ""));
                                    }

                                    posFound = true;
                                }
                            }

                            if (!posFound)
                            {
                                openingDeposits.Add(Convert.ToInt32(depositModels[i].Tag));

                                if (!String.IsNullOrEmpty(depositModels[i].Amount))
                                {
                                    // Example: an Amount of "-1,250.00" becomes 1250, which lowers
                                    // appliedAmount by 1250. Refunds and cancellation fees keep
                                    // their sign and go into furtherAmount.
                                    appliedAmount -= Convert.ToDecimal(depositModels[i].Amount.
                                            Replace(",", "").Replace("-", ""));
                                }

                                if (!String.IsNullOrEmpty(depositModels[i].RefundAmount))
                                {
                                    furtherAmount += Convert.ToDecimal(depositModels[i].RefundAmount.
                                            Replace(",", ""));
                                }

                                if (!String.IsNullOrEmpty(depositModels[i].CancellationFee))
                                {
                                    furtherAmount += Convert.ToDecimal(depositModels[i].CancellationFee.
                                            Replace(",", ""));
                                }
                            }
                        }
                    }

                    // New deposits must add up exactly, with no rounding, to the Key of the
                    // ledger's Payments movement.
                    if (appliedAmount != depMovements.Payments.Key)
                    {
                        return resp;
                    }

                    // Tags present on the previous day but gone today are deposits that left the
                    // list. Their absolute amounts are subtracted from furtherAmount, and their
                    // refunds and fees are added.
                    for (Int32 j = 0; j < prevDepositModels.Count; j++)
                    {
                        Boolean posFound = false;

                        for (Int32 i = 0; i < depositModels.Count; i++)
                        {
                            if (depositModels[i].Tag == prevDepositModels[j].Tag)
                            {
                                posFound = true;
                            }
                        }

                        if (!posFound)
                        {
                            openingDeposits.Add(Convert.ToInt32(prevDepositModels[j].Tag));

                            if (!String.IsNullOrEmpty(prevDepositModels[j].Amount))
                            {
                                furtherAmount -= Convert.ToDecimal(prevDepositModels[j].Amount.
                                        Replace(",", "").Replace("-", ""));
                            }

                            if (!String.IsNullOrEmpty(prevDepositModels[j].RefundAmount))
                            {
                                furtherAmount += Convert.ToDecimal(prevDepositModels[j].RefundAmount.
                                        Replace(",", ""));
                            }

                            if (!String.IsNullOrEmpty(prevDepositModels[j].CancellationFee))
                            {
                                furtherAmount += Convert.ToDecimal(prevDepositModels[j].CancellationFee.
                                        Replace(",", ""));
                            }
                        }
                    }

                    // Whatever the diff finds, an opening-deposit mismatch ends the check
                    // unverified.
                    return resp;
                }
            }

            (AccountingReconStruct guestLedgerReportData, LedgerMovements inhouseMovements)=
                await GarletorMonthEnds.GetGuestLedgerReportData(pDayEnd.No, pDayEnd.Date, pPrevDayEnd.No, pPrevDayEnd.Date);

            // In-house openings are seeded or compared the same way as deposits, but to 1 decimal.
            resp.GuestLedgerReportData = guestLedgerReportData;

            if (pDayEnd.No == pStartDayEnd)
            {
                resp.InHouseLedgerOpening = resp.GuestLedgerReportData.InHouseLedgerOpening;
            }
            else
            {
                if (!Compare(Math.Round(resp.GuestLedgerReportData.InHouseLedgerOpening, 1, MidpointRounding.AwayFromZero),
                Math.Round(resp.InHouseLedgerOpening, 1, MidpointRounding.AwayFromZero)))
                {
                    return resp;
                }
            }

            // The in-house balance now becomes its closing balance, which is carried to the next
            // day.
            resp.InHouseLedgerOpening += inhouseMovements.Movement;

            (AccountingReconStruct debtorLedgerReportData, LedgerMovements debtorMovements) = await GarletorMonthEnds.GetDebtorLedgerReportData(pDayEnd.No, 
                pDayEnd.Date, pPrevDayEnd.No, pPrevDayEnd.Date);

            resp.DebtorLedgerReportData = debtorLedgerReportData;

            // Debtor openings follow the same seed-or-compare rule, at 2 decimals.
            if (pDayEnd.No == pStartDayEnd)
            {
                resp.DebtorLedgerOpening = resp.DebtorLedgerReportData.DebtorLedgerOpening;
            }
            else
            {
                if (!Compare(Math.Round(resp.DebtorLedgerReportData.DebtorLedgerOpening, 2, MidpointRounding.AwayFromZero),
                Math.Round(resp.DebtorLedgerOpening, 2, MidpointRounding.AwayFromZero)))
                {
                    return resp;
                }
            }

            resp.DebtorLedgerOpening += debtorMovements.Movement;

            // Transfers between in-house and debtors must mirror each other. Each side's Key must
            // equal the other side's Value negated. Example: in-house Value -500 requires debtor
            // Key 500.
            if (!Compare(Math.Round(debtorMovements.TransfToDebtors.Key, 2, MidpointRounding.AwayFromZero),
                Math.Round(-1 * inhouseMovements.TransfToDebtors.Value, 2, MidpointRounding.AwayFromZero)))
            {
                return resp;
            }

            if (!Compare(Math.Round(debtorMovements.TransfToDebtors.Value, 2, MidpointRounding.AwayFromZero),
                Math.Round(-1 * inhouseMovements.TransfToDebtors.Key, 2, MidpointRounding.AwayFromZero)))
            {
                return resp;
            }

            // The day end's total sales must equal all four sales components across the in-house
            // and debtor movements, at 2 decimals.
            if (!Compare(Math.Round(pDayEnd.TotalSales, 2, MidpointRounding.AwayFromZero),
                Math.Round(inhouseMovements.Sales.Key + inhouseMovements.Sales.Value +
                debtorMovements.Sales.Key + debtorMovements.Sales.Value, 2, MidpointRounding.AwayFromZero)))
            {
                return resp;
            }

            // Expenses are reconciled the same way against the in-house and debtor expense
            // components.
            if (!Compare(Math.Round(pDayEnd.TotalExpenses, 2, MidpointRounding.AwayFromZero),
                Math.Round(inhouseMovements.Expenses.Key + inhouseMovements.Expenses.Value +
                debtorMovements.Expenses.Key + debtorMovements.Expenses.Value, 2, MidpointRounding.AwayFromZero)))
            {
                return resp;
            }

            // The three ledger movements are passed to the trial balance, and its printPopup
            // output selects which final checks run.
            TrailBalanceReport(resp.Reportdata, pDayEnd.No, ReportAccountingType.Detailed, depMovements.Movement,
                inhouseMovements.Movement, debtorMovements.Movement, out Boolean printPopup);

            // Every exit in this branch leaves Verified false. Only the printPopup path can reach
            // the success line.
            if (!printPopup)
            {
                // The debtor comparison uses the pre-previous-to-previous window, while the
                // in-house comparison below uses previous-to-current.
                if (!await CompareDebtorReports(resp.DebtorLedgerReportData.Transactions, 
                    pPrePrevDayEnd.Date, pPrePrevDayEnd.No, pPrevDayEnd.Date, pPrevDayEnd.No))
                {
                    return resp;
                }

                if (!await CompareInhouseReports(resp.GuestLedgerReportData.Transactions,
                    pPrevDayEnd.Date, pPrevDayEnd.No, pDayEnd.Date, pDayEnd.No))
                {
                    return resp;
                }

                // Here the day-end total is expected to equal the negated sum of the three
                // movements. On a mismatch, the summary's own transactions are run through
                // CompareDebtorReports for the same close-date window before returning.
                if (!Compare(pDayEnd.DayEndTotal, -1 * (depMovements.Movement + inhouseMovements.Movement + debtorMovements.Movement)))
                {
                    await CompareDebtorReports(resp.Reportdata.Transactions, 
                        resp.Reportdata.Balances.PrevCloseDate, pPrevDayEnd.No, 
                        resp.Reportdata.Balances.CloseDate, pDayEnd.No);

                    return resp;
                }

                // Its result is not tested. It compares against the positive sum before the branch
                // returns.
                Compare(pDayEnd.DayEndTotal, depMovements.Movement + inhouseMovements.Movement + debtorMovements.Movement);

                return resp;
            }
            else
            {
                // In this branch, the day-end total must equal the plain sum of the movements.
                // Example: 100 - 40 + 10 gives 70.
                if (!Compare(pDayEnd.DayEndTotal, depMovements.Movement + inhouseMovements.Movement + debtorMovements.Movement))
                {
                    return resp;
                }
            }

            // Reached only after every check has passed in the printPopup branch.
            resp.Verified = true;

            return resp;
        }
    }
}
