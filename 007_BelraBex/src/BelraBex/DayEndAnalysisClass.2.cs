/*
 * Checks day-end accounting data for consistency. CompareInhouseReports and CompareDebtorReports
 * load the closing-balance reports of two reconciliations. For every account and every guest
 * (contact plus reservation) in either report, they require the change in balance between the two
 * to match the ledger movement computed from the supplied transactions, within 0.2 and in either
 * sign, and they return false at the first mismatch. VerifyDayEndSummary walks the listed day
 * ends, carrying a running balance from each summary's opening, through its totals, to its closing
 * balance. TrailBalanceReport fetches summary data and ledger movements concurrently and passes
 * both to a synchronous overload that builds the trial balance model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Returns true only if all five checks pass, in this order: later-report accounts,
        /// earlier-report accounts, later-report guests, earlier-report guests, then transactions
        /// belonging to neither report. An empty report adds no iterations, so with both reports
        /// empty only the last check can fail. Each lookup is a linear scan, so the cost grows with
        /// the product of the list sizes.
        /// </summary>
        static async Task<bool> CompareInhouseReports(List<AccountingTransStruct> pTrans, DateTime pPrePrevReconDate, int pPrePrevReconID, DateTime pPrevReconDate, int pPrevReconID)
        {
            // In this in-house variant the two reports are fetched one after the other and are
            // keyed only by reconciliation ID.
            AccountingReconStruct reportDataPrev = await SdhDebtors.InHouseClosingBalance.GetReportData(pPrevReconID);
            AccountingReconStruct reportDataPrePrev = await SdhDebtors.InHouseClosingBalance.GetReportData(pPrePrevReconID);

            decimal debitBalance = 0.0m;
            decimal creditBalance;


            // For each account in the prev report, the change is its balance minus the same
            // account's balance in the pre-prev report, or minus zero when the account is absent
            // there. Example: 500.00 now and 320.00 before gives a change of 180.00, which must
            // match the account's movement.
            for (int j = 0; j < reportDataPrev.Accounts.Count; j++)
            {
                decimal balPrev = 0.0m;
                for (int k = 0; k < reportDataPrePrev.Accounts.Count; k++)
                {
                    if (reportDataPrev.Accounts[j].AccountID == reportDataPrePrev.Accounts[k].AccountID)
                    {
                        balPrev = reportDataPrePrev.Accounts[k].Balance;
                        break;
                    }
                }

                // debitBalance receives the account's movement over the window from
                // pPrePrevReconDate to pPrevReconDate; only debitBalance takes part in the test
                // below.
                getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out creditBalance, reportDataPrev.Accounts[j].AccountID);
                // The movement may carry either sign, so the change passes if it matches the
                // movement or its negation within Compare's 0.2 tolerance; only when both tests
                // fail does the method return false. Example: a change of 180.00 against a
                // movement of -180.10 fails the first test but passes the second.
                if (!Compare(reportDataPrev.Accounts[j].Balance - balPrev, debitBalance))
                {
                    if (!Compare(reportDataPrev.Accounts[j].Balance - balPrev, debitBalance * -1))
                    {
                        return false;
                    }

                }

            }



            // This reverse pass covers accounts present only in the pre-prev report. For those,
            // the lookup in the prev report fails, the change is the pre-prev balance minus zero,
            // and the account's movement must match it. For accounts in both reports the
            // difference is taken the other way round, which the two-sign test still accepts.
            for (int i = 0; i < reportDataPrePrev.Accounts.Count; i++)
            {
                decimal balPrePrev = 0.0m;
                debitBalance = 0.0m;
                for (int k = 0; k < reportDataPrev.Accounts.Count; k++)
                {
                    if (reportDataPrev.Accounts[k].AccountID == reportDataPrePrev.Accounts[i].AccountID)
                    {
                        balPrePrev = reportDataPrev.Accounts[k].Balance;
                        break;
                    }
                }

                getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out creditBalance, reportDataPrePrev.Accounts[i].AccountID);
                if (!Compare(reportDataPrePrev.Accounts[i].Balance - balPrePrev, debitBalance))
                {
                    if (!Compare(reportDataPrePrev.Accounts[i].Balance - balPrePrev, debitBalance * -1))
                    {
                        return false;
                    }

                }

            }


            // Guests are matched on ContactID and ReservationID together, so the same contact on
            // two reservations counts as two separate balances.
            for (int j = 0; j < reportDataPrev.Guests.Count; j++)
            {

                decimal balPrev = 0.0m;
                for (int k = 0; k < reportDataPrePrev.Guests.Count; k++)
                {
                    if (reportDataPrev.Guests[j].ContactID == reportDataPrePrev.Guests[k].ContactID && reportDataPrev.Guests[j].ReservationID == reportDataPrePrev.Guests[k].ReservationID)
                    {
                        balPrev = reportDataPrePrev.Guests[k].Balance;

                        break;
                    }
                }
                debitBalance = 0.0m;
                var PrevContID = reportDataPrev.Guests[j].ContactID;
                // For guests, the movement call passes -1 in the account position along with the
                // reservation and contact IDs.
                getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out creditBalance, -1, reportDataPrev.Guests[j].ReservationID, PrevContID);
                if (!Compare(reportDataPrev.Guests[j].Balance - balPrev, debitBalance))
                {
                    if (!Compare(reportDataPrev.Guests[j].Balance - balPrev, debitBalance * -1))
                    {
                        return false;
                    }

                }
            }

            // Guest version of the reverse pass, catching reservations that appear only in the
            // pre-prev report; the second output goes to Temp and plays no part in the test.
            for (int i = 0; i < reportDataPrePrev.Guests.Count; i++)
            {
                decimal balPrePrev = 0.0m;
                debitBalance = 0.0m;
                decimal Temp = 0;
                for (int k = 0; k < reportDataPrev.Guests.Count; k++)
                {
                    if (reportDataPrev.Guests[k].ContactID == reportDataPrePrev.Guests[i].ContactID && reportDataPrev.Guests[k].ReservationID == reportDataPrePrev.Guests[i].ReservationID)
                    {
                        balPrePrev = reportDataPrev.Guests[k].Balance;

                        break;
                    }
                }
                var PrevContID = reportDataPrePrev.Guests[i].ContactID;
                getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out Temp, -1, reportDataPrePrev.Guests[i].ReservationID, PrevContID);
                if (!Compare(reportDataPrePrev.Guests[i].Balance - balPrePrev, debitBalance))
                {
                    if (!Compare(reportDataPrePrev.Guests[i].Balance - balPrePrev, debitBalance * -1))
                    {
                        return false;
                    }
                }
            }


            // Any transaction whose account, or whose contact and reservation, appears in neither
            // report must have zero movement, otherwise the method returns false. A transaction
            // with neither a positive AccountID nor a positive ReservationID matches no branch and
            // leaves debitBalance at zero.
            for (int j = 0; j < pTrans.Count; j++)
            {
                bool mFound = false;

                debitBalance = 0.0m;
                // AccountID is checked first, so a transaction that carries both an account and a
                // reservation is tested only as an account entry.
                if (pTrans[j].AccountID > 0)
                {
                    for (int i = 0; i < reportDataPrev.Accounts.Count; i++)
                    {
                        if (reportDataPrev.Accounts[i].AccountID == pTrans[j].AccountID)
                        {
                            mFound = true;
                            break;
                        }
                    }

                    if (!mFound)
                    {
                        for (int i = 0; i < reportDataPrePrev.Accounts.Count; i++)
                        {
                            if (reportDataPrePrev.Accounts[i].AccountID == pTrans[j].AccountID)
                            {
                                mFound = true;
                                break;
                            }
                        }
                    }

                    // The movement is computed here per transaction, so an unreported account with
                    // several transactions is checked once for each of them.
                    if (!mFound)
                    {
                        decimal temp;

                        getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out temp, pTrans[j].AccountID);

                    }

                }

                else if (pTrans[j].ReservationID > 0)
                {
                    for (int i = 0; i < reportDataPrev.Guests.Count; i++)
                    {
                        if (reportDataPrev.Guests[i].ContactID == pTrans[j].ContactID && reportDataPrev.Guests[i].ReservationID == pTrans[j].ReservationID)
                        {
                            mFound = true;
                            break;
                        }
                    }

                    if (!mFound)
                    {
                        for (int i = 0; i < reportDataPrePrev.Guests.Count; i++)
                        {
                            if (reportDataPrePrev.Guests[i].ContactID == pTrans[j].ContactID && reportDataPrePrev.Guests[i].ReservationID == pTrans[j].ReservationID)
                            {
                                mFound = true;
                                break;
                            }
                        }
                    }

                    if (!mFound)
                    {
                        decimal temp;
                        var ContID = pTrans[j].ContactID;
                        getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out temp, -1, pTrans[j].ReservationID, ContID);

                    }
                }
                // Transactions whose entity was found leave debitBalance at the zero set at the
                // top of the iteration. Only unreported entities with movement can fail here, and
                // unlike Compare this test has no tolerance.
                if(debitBalance != 0.0m)
                {
                    return false;
                }

            }




            // Reached only when every balance change matched its movement and no unreported entity
            // moved.
            return true;
        }

        /// <summary>
        /// Same five-step check as CompareInhouseReports, applied to the debtors closing-balance
        /// reports and to getDebtorsLedgerMovement.
        /// </summary>
        static async Task<bool> CompareDebtorReports(List<AccountingTransStruct> pTrans, DateTime pPrePrevReconDate, int pPrePrevReconID, DateTime pPrevReconDate, int pPrevReconID)
        {
            // Unlike the in-house reports, the debtors reports are requested with each
            // reconciliation's date as well as its ID.
            AccountingReconStruct pReportDataPrev = await SdhDebtors.DebtorsClosingBalance.GetReportData(pPrevReconID, pPrevReconDate);
            AccountingReconStruct reportDataPrePrev = await SdhDebtors.DebtorsClosingBalance.GetReportData(pPrePrevReconID, pPrePrevReconDate);

            decimal debitBalance = 0.0m;
            decimal creditBalance;


            for (int j = 0; j < pReportDataPrev.Accounts.Count; j++)
            {
                decimal balPrev = 0.0m;
                for (int k = 0; k < reportDataPrePrev.Accounts.Count; k++)
                {
                    if (pReportDataPrev.Accounts[j].AccountID == reportDataPrePrev.Accounts[k].AccountID)
                    {
                        balPrev = reportDataPrePrev.Accounts[k].Balance;
                        break;
                    }
                }

                // Same two-sign, 0.2-tolerance test as the in-house pass, over the same date
                // window.
                getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out creditBalance, pReportDataPrev.Accounts[j].AccountID);
                if (!Compare(pReportDataPrev.Accounts[j].Balance - balPrev, debitBalance))
                {
                    if (!Compare(pReportDataPrev.Accounts[j].Balance - balPrev, debitBalance * -1))
                    {
                        return false;
                    }

                }


            }



            // Reverse pass for debtor accounts present only in the pre-prev report; for accounts
            // in both, the reversed difference is still accepted by the two-sign test.
            for (int i = 0; i < reportDataPrePrev.Accounts.Count; i++)
            {
                decimal balPrePrev = 0.0m;
                debitBalance = 0.0m;
                for (int k = 0; k < pReportDataPrev.Accounts.Count; k++)
                {
                    if (pReportDataPrev.Accounts[k].AccountID == reportDataPrePrev.Accounts[i].AccountID)
                    {
                        balPrePrev = pReportDataPrev.Accounts[k].Balance;
                        break;
                    }
                }

                getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out creditBalance, reportDataPrePrev.Accounts[i].AccountID);
                if (!Compare(reportDataPrePrev.Accounts[i].Balance - balPrePrev, debitBalance))
                {
                    if (!Compare(reportDataPrePrev.Accounts[i].Balance - balPrePrev, debitBalance * -1))
                    {
                        return false;
                    }

                }


            }


            // Debtor guests are keyed on ContactID plus ReservationID, as in the in-house version.
            for (int j = 0; j < pReportDataPrev.Guests.Count; j++)
            {

                decimal balPrev = 0.0m;
                for (int k = 0; k < reportDataPrePrev.Guests.Count; k++)
                {
                    if (pReportDataPrev.Guests[j].ContactID == reportDataPrePrev.Guests[k].ContactID && pReportDataPrev.Guests[j].ReservationID == reportDataPrePrev.Guests[k].ReservationID)
                    {
                        balPrev = reportDataPrePrev.Guests[k].Balance;

                        break;
                    }
                }
                debitBalance = 0.0m;
                var PrevContID = pReportDataPrev.Guests[j].ContactID;
                getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out creditBalance, -1, pReportDataPrev.Guests[j].ReservationID, PrevContID);
                if (!Compare(pReportDataPrev.Guests[j].Balance - balPrev, debitBalance))
                {
                    if (!Compare(pReportDataPrev.Guests[j].Balance - balPrev, debitBalance * -1))
                    {
                        return false;
                    }

                }
            }

            // Guest reverse pass for the debtors reports, catching reservations present only in
            // the pre-prev report.
            for (int i = 0; i < reportDataPrePrev.Guests.Count; i++)
            {
                decimal balPrePrev = 0.0m;
                debitBalance = 0.0m;
                decimal Temp = 0;
                for (int k = 0; k < pReportDataPrev.Guests.Count; k++)
                {
                    if (pReportDataPrev.Guests[k].ContactID == reportDataPrePrev.Guests[i].ContactID && pReportDataPrev.Guests[k].ReservationID == reportDataPrePrev.Guests[i].ReservationID)
                    {
                        balPrePrev = pReportDataPrev.Guests[k].Balance;

                        break;
                    }
                }
                var PrevContID = reportDataPrePrev.Guests[i].ContactID;
                getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out Temp, -1, reportDataPrePrev.Guests[i].ReservationID, PrevContID);
                if (!Compare(reportDataPrePrev.Guests[i].Balance - balPrePrev, debitBalance))
                {
                    if (!Compare(reportDataPrePrev.Guests[i].Balance - balPrePrev, debitBalance * -1))
                    {
                        return false;
                    }
                }
            }


            // Transactions whose account or guest is in neither debtors report must show exactly
            // zero debtors movement.
            for (int j = 0; j < pTrans.Count; j++)
            {
                bool mFound = false;

                debitBalance = 0.0m;
                if (pTrans[j].AccountID > 0)
                {
                    for (int i = 0; i < pReportDataPrev.Accounts.Count; i++)
                    {
                        if (pReportDataPrev.Accounts[i].AccountID == pTrans[j].AccountID)
                        {
                            mFound = true;
                            break;
                        }
                    }

                    if (!mFound)
                    {
                        for (int i = 0; i < reportDataPrePrev.Accounts.Count; i++)
                        {
                            if (reportDataPrePrev.Accounts[i].AccountID == pTrans[j].AccountID)
                            {
                                mFound = true;
                                break;
                            }
                        }
                    }

                    if (!mFound)
                    {
                        decimal temp;

                        getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out temp, pTrans[j].AccountID);

                    }

                }

                else if (pTrans[j].ReservationID > 0)
                {
                    for (int i = 0; i < pReportDataPrev.Guests.Count; i++)
                    {
                        if (pReportDataPrev.Guests[i].ContactID == pTrans[j].ContactID && pReportDataPrev.Guests[i].ReservationID == pTrans[j].ReservationID)
                        {
                            mFound = true;
                            break;
                        }
                    }

                    if (!mFound)
                    {
                        for (int i = 0; i < reportDataPrePrev.Guests.Count; i++)
                        {
                            if (reportDataPrePrev.Guests[i].ContactID == pTrans[j].ContactID && reportDataPrePrev.Guests[i].ReservationID == pTrans[j].ReservationID)
                            {
                                mFound = true;
                                break;
                            }
                        }
                    }



                    if (!mFound)
                    {
                        decimal temp;
                        var ContID = pTrans[j].ContactID;

                        getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out debitBalance, out temp, -1, pTrans[j].ReservationID, ContID);

                    }
                }

                // Exact zero test with no tolerance; entities found in either report never reach
                // the movement call and keep zero.
                if (debitBalance != 0.0m)
                {
                    return false;
                }

            }




            return true;
        }

        /// <summary>
        /// Checks that day-end summaries chain together. Each day's opening balance must equal the
        /// running balance, and the running balance plus that day's totals must equal its closing
        /// balance. The method returns nothing, and a mismatch only ends the loop early.
        /// </summary>
        public static async Task VerifyDayEndSummary(ReportAccountingType pReportAccountingType)
        {
            List<DayEndModel> mListDaySummaries = await GarletorMonthEnds.ListDayEnds();
            ReportAccountingType mAccountingType = ReportAccountingType.SimphonyBalances;

            // Only the two listed types are accepted. Any other value throws
            // ArgumentOutOfRangeException after the day-end list has been fetched but before any
            // summary data is requested.
            switch (pReportAccountingType)
            {
                case ReportAccountingType.SimphonyBalances:
                    mAccountingType = ReportAccountingType.SimphonyBalances;
                    break;
                case ReportAccountingType.Resort2020:
                    mAccountingType = ReportAccountingType.Resort2020;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pReportAccountingType));
            }

            // Balance starts at zero, so the walk gets past the first summary's opening check only
            // if that opening balance is zero or within 0.2 of it.
            decimal Balance = 0.0m;


            foreach (var daySummary in mListDaySummaries)
            {
                AccountingExportStruct exportClassData =await GarletorMonthEnds.GetAcountingSummaryData(mAccountingType, daySummary.No);



        // The totals added below come from this model, while the opening and closing balances come
        // from exportClassData.
        AccountingSummaryExportModel accountingSummaryExportModel = AccountingSummaryExportPrintReport(exportClassData, daySummary.No, mAccountingType,true);

                // A zero opening balance restarts the chain by resetting the running balance to
                // zero. Example: a running balance of 1,250.00 meets an opening of 0.00, is reset
                // to 0.00, and the opening check passes.
                if (exportClassData.Balances.OpeningBalance == 0.0m)
                {
                    Balance = exportClassData.Balances.OpeningBalance;
                }

                if (!Compare(Balance, exportClassData.Balances.OpeningBalance))
                {
                    break;
                }
                // Example: an opening of 1,000.00 with revenue 400.00, deposits 50.00, payments
                // -300.00, payments made 0 and other 0 gives 1,150.00. That sum must be within 0.2
                // of the closing balance and then becomes the expected opening for the next day.
                Balance = Balance + accountingSummaryExportModel.Totals.RevenueTotal + accountingSummaryExportModel.Totals.DepositsTotal + accountingSummaryExportModel.Totals.PaymentsTotal + accountingSummaryExportModel.Totals.PaymentsMadeTotal + accountingSummaryExportModel.Totals.OtherTotal;

                if (!Compare(Balance, exportClassData.Balances.ClosingBalance))
                {
                    break;
                }

            }
        }

        /// <summary>
        /// Returns true when the two values differ by at most 0.2 in either direction, boundary
        /// included. Example: 100.15 against 100.00 differs by 0.15 and passes; 100.25 differs by
        /// 0.25 and fails; 99.80 differs by exactly -0.2 and passes.
        /// </summary>
        private static bool Compare(decimal pVal1, decimal pVal2)
        {
            if ((pVal1 - pVal2) > 0.2m)
            {
                return false;
            }

            if ((pVal1 - pVal2) < -0.2m)
            {
                return false;
            }

            return true;
        }

        // Making the function to be used in the day end close 
        public static async Task<(TrailBalanceModel, AccountingExportStruct)> TrailBalanceReport(int pReconID, ReportAccountingType pAccountingType)
        {

            // Task.Run starts the summary fetch on the thread pool so it runs while the ledger
            // movements are awaited. Task.Run unwraps the lambda's task, so reportdataTask yields
            // the AccountingExportStruct directly.
            Task<AccountingExportStruct> reportdataTask = Task.Run(() => GarletorMonthEnds.GetAcountingSummaryData(pAccountingType, pReconID));
            // The tuple deconstruction takes the three movements by position, so their order must
            // match what GetLedgerMovements returns.
            var (depMovement, ihMovement, arMovement) = await GarletorMonthEnds.GetLedgerMovements(pReconID);

            var reportdata = await reportdataTask;
            
             bool IsValid;

            // The synchronous overload builds the model from the fetched data and the three
            // movements; the validity flag it writes to IsValid is not returned to the caller.
            var reportModel = TrailBalanceReport(reportdata, pReconID, pAccountingType, depMovement, ihMovement, arMovement,out IsValid);


            // Awaiting the already completed task again returns the same result without fetching
            // again, so reportdataRes is the data the model was built from.
            AccountingExportStruct reportdataRes = await reportdataTask;   
            return (reportModel, reportdataRes);
        }

    }
}
