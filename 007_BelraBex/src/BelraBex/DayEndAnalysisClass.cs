/*
 * Builds the day-end debtor ledger report for one reconciliation and works out refund and payment
 * amounts adjusted for linked refunds, cancellations and levies. DebtorprintReport walks the same
 * transaction list several times, once per ledger block, splitting each block's amounts into debit
 * (negative) and credit (positive) sums. It emits rows numbered 1 to 30 and fills a
 * LedgerMovements record with the block totals. GetRefundAmount runs cancellation, levy and refund
 * adjustments in a fixed order, and the later steps override or add to the earlier ones.
 * transferredToDebtorsAR decides whether a refunded transaction counts as moved to debtors (AR).
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Infrastructure.Common.Structs;

namespace BelraBex
{

    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Section numbers accepted by the "Transferred from Guest Ledger" block; a sales, expense,
        /// payment or refund transaction in any other section is skipped there.
        /// </summary>
        private const int GuestSalesSection = 5;
        private const int GuestExpensesSection = 6;

        /// <summary>
        /// Returns the transaction amount, adjusted by the refunds linked to it when it was
        /// refunded within the given reconciliation and refundInHouseToAR accepts the refund.
        /// </summary>
        static decimal getPaymentAmount(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID, DateTime pPrevReconDate, DateTime pReconDate)
        {
            decimal Result = pTran.Amount;

            // Both conditions are needed: a transaction with no refunded amount, or one reconciled
            // under a different ReconID, keeps its plain Amount.
            if ((pTran.RefundedAmount != 0.0M) && (pTran.ReconID == pReconID))
            {
                // Refund transactions point back at the refunded transaction through RefundID, so
                // every refund of pTran is collected here, including several partial refunds.
                List<AccountingTransStruct> RefundTrans = pTrans.FindAll(T => T.RefundID == pTran.TransactionID);

                for (int j = 0; j < RefundTrans.Count; j++)
                {
                    if (refundInHouseToAR(pTrans, RefundTrans[j], pReconID, pPrevReconDate, pReconDate))
                    {
                        // The refund is added when the running result is non-negative and
                        // subtracted otherwise. For example, a refund of -30 against 100 gives 70,
                        // and against -100 gives -70.
                        if (Result >= 0.0M)
                            Result += RefundTrans[j].Amount;
                        else
                            Result -= RefundTrans[j].Amount;
                    }
                }
            }

            return Result;
        }


        /// <summary>
        /// Convenience overload that returns only the ledger model and drops the movement totals
        /// that the full overload fills in.
        /// </summary>
        public static DebtorLedgerModel DebtorprintReport(AccountingReconStruct pReportData, int pReconID)
        {
            LedgerMovements LM = new LedgerMovements();

            return (DebtorprintReport(pReportData, pReconID, out LM));
        }
        /// <summary>
        /// Builds the ledger rows in three blocks (deposit ledger, guest ledger, and transfers to
        /// debtors AR), each followed by a total row, then a grand total, movement and closing
        /// balance. Debits are kept as negative sums and credits as positive sums throughout.
        /// pMovement receives the per-block debit/credit pairs and the net movement.
        /// </summary>
        public static DebtorLedgerModel DebtorprintReport(AccountingReconStruct pReportData, int pReconID, out LedgerMovements pMovement, bool pCheckMinReconID = true)
        {
            // Every movement pair is reset to (0, 0), so callers get zeros rather than unset
            // values for any block with no matching transactions.
            pMovement = new LedgerMovements();
            pMovement.DepositsApplied = new KeyValuePair<decimal, decimal>(0, 0);
            pMovement.Expenses = new KeyValuePair<decimal, decimal>(0, 0);
            pMovement.Payments = new KeyValuePair<decimal, decimal>(0, 0);
            pMovement.Sales = new KeyValuePair<decimal, decimal>(0, 0);
            pMovement.TransfToDebtors = new KeyValuePair<decimal, decimal>(0, 0);
            pMovement.Movement = 0;

            //
            // Create Debtor Ledger 
            List<DebtorLedgerRow> DLRs = new List<DebtorLedgerRow>();


            DebtorLedgerRow DLR;
            DebtorLedgerLabel DLL = new DebtorLedgerLabel();

            // A ReconID of -2 is shown as 0 in the label; any other value is printed as given.
            DLL.GuestLabel = (pReconID == -2 ? 0 : pReconID).ToString();
            DLL.Date = pReportData.ReconDate.ToString("dd/MM/yyyy");

            // Running grand totals. TotalDR collects the negative (debit) sums and TotalCR the
            // positive (credit) sums of all three block totals, so their sum is the net movement.
            decimal TotalDR = 0;  // to be computed as a total and inserted where test descovers it as applicable
            decimal TotalCR = 0;

            DLR = new DebtorLedgerRow();
            DLR.Header = "Opening Balance";
            DLR.RowNumber = 1;
            DLR.Description = "Opening Balance";
            DLR.FontBold = true;
            DLR.Tag = new TagStruct() { Description = "Opening Balance" };
            DLR.Folio = "";
            DLR.EffectiveDate = "";

            // A positive opening balance goes in the CR column; zero or negative goes in DR.
            if (pReportData.DebtorLedgerOpening > 0)
            {
                DLR.DR = "";
                DLR.CR = formatStringForDayEnd(pReportData.DebtorLedgerOpening); // Opening Balance
            }
            else
            {
                DLR.DR = formatStringForDayEnd(pReportData.DebtorLedgerOpening); // Opening Balance
                DLR.CR = "";
            }
            DLRs.Add(DLR);

            // Rows with only a number and bold font act as blank separator lines between blocks.
            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 2;
            DLR.FontBold = true;
            DLRs.Add(DLR);

            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 3;
            DLR.Header = "Transferred from Deposit Ledger";
            DLR.Description = "Transferred from deposit Ledger";
            DLR.Tag = new TagStruct() { Description = "Transferred from Deposit Ledger" };
            DLR.FontBold = true;
            DLRs.Add(DLR);

            //
            // Transferred from Deposits

            decimal DR = 0;
            decimal CR = 0;

            decimal DRTotal = 0;
            decimal CRTotal = 0;

            // A null or empty transaction list leaves all sums at zero, but every fixed row is
            // still emitted. Deposit-ledger amounts split by sign: for example, 200 and -50 give
            // CR 200 and DR -50.
            if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    AccountingTransStruct AccTrans = pReportData.Transactions[i];

                    if (AccTrans.Section == (int)enumSections.DepositsLedger)
                    {
                        decimal Amount = AccTrans.Amount;
                        if (Amount >= 0)
                            CR = CR + Amount;
                        else
                            DR = DR + Amount;
                    }
                }
            }
            // DepositsApplied holds (debit sum, credit sum) of the deposit-ledger block before any
            // rounding.
            pMovement.DepositsApplied = new KeyValuePair<decimal, decimal>(DR, CR); 

            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 4;
            DLR.Header = "Deposits Applied";
            DLR.Description = "Deposits Applied";
            DLR.Tag = new TagStruct() { Description = "Deposits Applied", IsReversal = false, DepositsApplied = true };


            DLR.Folio = "";
            DLR.EffectiveDate = "";
            // The debit row is always emitted even when the sum is zero, while the adjustment row
            // 5 appears only for a non-zero credit. Row numbers stay fixed, so an omitted optional
            // row leaves a gap in the numbering.
            DLR.DR = formatStringForDayEnd(DR);
            DLR.FontBold = false;
            DLRs.Add(DLR);
            DRTotal += DR;

            if (CR != 0)
            {
                DLR = new DebtorLedgerRow();
                DLR.RowNumber = 5;
                DLR.Header = "Deposits Applied Adjustments";
                DLR.Description = "Deposits Applied Adjustments";
                DLR.Tag = new TagStruct() { Description = "Deposits Applied Adjustments", IsReversal = true, DepositsApplied = true };
                DLR.FontBold = false;



                DLR.Folio = "";
                DLR.EffectiveDate = "";
                DLR.DR = "";
                DLR.CR = formatStringForDayEnd(CR);
                DLRs.Add(DLR);
                CRTotal += CR;
            }
            // DR and CR are reset for reuse; the deposit block's totals now live only in DRTotal
            // and CRTotal.
            DR = 0;
            CR = 0;
            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 6;
            DLR.Header = "Total";
            DLR.Description = "Total";
            DLR.Tag = new TagStruct() { Description = "Total" };


            DLR.Folio = "";
            DLR.EffectiveDate = "";
            // The block total shows both columns, with debit still negative.
            DLR.DR = formatStringForDayEnd(DRTotal);
            DLR.CR = formatStringForDayEnd(CRTotal);
            DLR.FontBold = true;
            DLRs.Add(DLR);
            // Each block total is added to the grand totals once, here and after rows 15 and 24.
            TotalDR += DRTotal;
            TotalCR += CRTotal;

            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 7;
            DLR.FontBold = true;
            DLRs.Add(DLR);


            //
            // Transferred From Guest Ledger
            DLR = new DebtorLedgerRow();
            DLR.Header = "Transferred from Guest Ledger";
            DLR.RowNumber = 8;
            DLR.Description = "Transferred from Guest Ledger";
            DLR.Tag = new TagStruct() { Description = "Transferred from Guest Ledger" };
            DLR.FontBold = true;
            DLRs.Add(DLR);


            //
            // Sales
            //


            // Debit

            DR = 0;
            CR = 0;

            decimal DRSales = 0;
            decimal CRSales = 0;

            // Guest-ledger sales are picked by transIsSales and then kept only if they sit in
            // section 5 or 6; the sign split matches the deposit block.
            if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    if (transIsSales(pReportData.Transactions[i]))
                    {
                        // The section test follows the transIsSales test, so a sale outside
                        // sections 5 and 6 is not counted in this block.
                        if ((pReportData.Transactions[i].Section != GuestSalesSection) && (pReportData.Transactions[i].Section != GuestExpensesSection))
                            continue;

                        decimal Amount = pReportData.Transactions[i].Amount;
                        if (Amount >= 0)
                            CRSales = CRSales + Amount;
                        else
                            DRSales = DRSales + Amount;
                    }
                }
            }

            DLR = new DebtorLedgerRow();
            DLR.Header = "Sales";
            DLR.RowNumber = 9;
            DLR.Description = "Sales";
            DLR.FontBold = false;
            DLR.Tag = new TagStruct() { Description = "Sales", IsSalesSection = true };


            DLR.Folio = "";
            DLR.EffectiveDate = "";
            DLR.DR = formatStringForDayEnd(DRSales);
            DLR.CR = formatStringForDayEnd(CRSales);
            DLRs.Add(DLR);

            // DR and CR accumulate the whole guest-ledger block (sales, expenses, payments and
            // refunds) for its total row and for TransfToDebtors.
            CR += CRSales;
            DR += DRSales;

            // Expenses

            decimal DRExpenses = 0;
            decimal CRExpenses = 0;


            if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    // Expenses are selected by isExpenses with the same section 5/6 filter.
                    if (isExpenses(pReportData.Transactions[i]))
                    {
                        if ((pReportData.Transactions[i].Section != GuestSalesSection) && (pReportData.Transactions[i].Section != GuestExpensesSection))
                            continue;

                        if (pReportData.Transactions[i].Amount >= 0)
                            CRExpenses += pReportData.Transactions[i].Amount;
                        else
                            DRExpenses += pReportData.Transactions[i].Amount;
                    }
                }
            }

            DLR = new DebtorLedgerRow();
            DLR.Header = "Expenses";
            DLR.RowNumber = 10;
            DLR.Description = "Expenses";
            DLR.Tag = new TagStruct() { Description = "Expenses", IsExpenseSection = true, IsExpense = true };
            DLR.FontBold = false;


            DLR.Folio = "";
            DLR.EffectiveDate = "";
            DLR.DR = formatStringForDayEnd(DRExpenses);
            DLR.CR = formatStringForDayEnd(CRExpenses);
            DLRs.Add(DLR);


            DR += DRExpenses;
            CR += CRExpenses;

            //
            // Payments
            //


            // Payments -
            decimal DRPayments = 0;
            decimal CRPayments = 0;


            if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    // Payments here are any transaction with a payment type that is not flagged as
                    // a refund; refunds are counted separately below, so none is counted twice
                    // within this block.
                    if (pReportData.Transactions[i].PaymentTypeID > 0 && pReportData.Transactions[i].IsReFund == false)
                    {
                        decimal Amount = pReportData.Transactions[i].Amount;

                        // The amount is read before the section test, but only transactions in
                        // sections 5 or 6 reach the sums.
                        if ((pReportData.Transactions[i].Section != GuestSalesSection) && (pReportData.Transactions[i].Section != GuestExpensesSection))
                            continue;

                        if (Amount >= 0)
                            CRPayments += Amount;
                        else
                            DRPayments += Amount;
                    }
                }
            }

            DLR = new DebtorLedgerRow();
            DLR.Header = "Payments";
            DLR.RowNumber = 11;
            DLR.Description = "Payments";
            DLR.Tag = new TagStruct() { Description = "Payments",  IsReversal = true};
            DLR.FontBold = false;


            DLR.Folio = "";
            DLR.EffectiveDate = "";
            // Negative payment amounts fill the main Payments row; positive ones appear only in
            // the optional adjustments row 12.
            DLR.DR = formatStringForDayEnd(DRPayments);
            DLRs.Add(DLR);
            DR += DRPayments;

            // The adjustment row and its credit contribution to CR exist only when positive
            // payment amounts were found.
            if (CRPayments != 0)
            {
                DLR = new DebtorLedgerRow();
                DLR.RowNumber = 12;
                DLR.Header = "Payments Adjustments";
                DLR.Description = "Payments Adjustments";
                DLR.Tag = new TagStruct() { Description = "Payments Adjustments", IsReversal = false };
                DLR.FontBold = false;


                DLR.Folio = "";
                DLR.EffectiveDate = "";
                DLR.DR = "";
                DLR.CR = formatStringForDayEnd(CRPayments); 
                DLRs.Add(DLR);
                CR += CRPayments;
            }

            // Refunds
            decimal DRRefunds = 0;
            decimal CRRefunds = 0;



            if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {

                    // Refunds are the reverse of payments: positive amounts fill the main Refunds
                    // row (credit), and negative ones go to the optional adjustments row 14.
                    if (pReportData.Transactions[i].IsReFund)
                    {
                        decimal Amount = pReportData.Transactions[i].Amount;
                        if ((pReportData.Transactions[i].Section != GuestSalesSection) && (pReportData.Transactions[i].Section != GuestExpensesSection))
                            continue;

                        if (Amount >= 0)
                            CRRefunds += Amount;
                        else
                            DRRefunds += Amount;
                    }
                }
            }

            DLR = new DebtorLedgerRow();
            DLR.Header = "Refunds";
            DLR.RowNumber = 13;
            DLR.Description = "Refunds";
            DLR.Tag = new TagStruct() { Description = "Refunds", IsExpense = true }; 
            DLR.FontBold = false;


            DLR.Folio = "";
            DLR.EffectiveDate = "";
            DLR.DR = "";
            DLR.CR = formatStringForDayEnd(CRRefunds);
            DLRs.Add(DLR);
            CR += CRRefunds;

            if (DRRefunds != 0)
            {
                DLR = new DebtorLedgerRow();
                DLR.RowNumber = 14;
                DLR.Header = "Refunds Adjustments";
                DLR.Description = "Refunds Adjustments";

                DLR.Tag = new TagStruct() { Description = "Refunds Adjustments", IsReversal = false, IsExpense = true };

                DLR.FontBold = false;


                DLR.Folio = "";
                DLR.EffectiveDate = "";
                DLR.DR = formatStringForDayEnd(DRRefunds); 
                DLR.CR = "";
                DLRs.Add(DLR);
                DR += DRRefunds;
            }

            // TransfToDebtors holds the guest-ledger block's combined debit and credit sums,
            // matching the row 15 total.
            pMovement.TransfToDebtors = new KeyValuePair<decimal, decimal>(DR, CR);

            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 15;
            DLR.Header = "Total";
            DLR.Description = "Total";
            DLR.Tag = new TagStruct() { Description = "Total" };
            DLR.FontBold = true;


            DLR.Folio = "";
            DLR.EffectiveDate = "";
            // Block total for the guest ledger, added to the grand totals just below.
            DLR.DR = formatStringForDayEnd(DR);  
            DLR.CR = formatStringForDayEnd(CR); 
            DLRs.Add(DLR);
            TotalDR += DR;
            TotalCR += CR;


            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 16;
            DLR.FontBold = true;
            DLRs.Add(DLR);

            //
            // Transfered to From Debtors
            // Transfered to Debtors (AR)
            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 17;
            DLR.Header = "Transferred to Debtors (AR) from current Day-end";
            DLR.Description = "Transferred to Debtors (AR) from current Day-end";
            DLR.Tag = new TagStruct() { Description = "Transferred to Debtors (AR)", ReconID = pReconID };
            DLR.FontBold = true;
            DLRs.Add(DLR);


			//  
			// Sales

			DR = 0;
			CR = 0;

            decimal DRSalesA = 0;
            decimal CRSalesA = 0;

            // This block selects transactions by their enumSections value alone, with no
            // transIsSales or section 5/6 test.
            if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {

                    if (pReportData.Transactions[i].Section == (int)enumSections.Sales)
                    {
                        decimal Amount = pReportData.Transactions[i].Amount;
                        if (Amount >= 0)
                            CRSalesA += Amount;
                        else
                            DRSalesA += Amount;
                    }
                }
            }

            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 18;
            DLR.Header = "Sales";
            DLR.Description = "Sales";
            DLR.Tag = new TagStruct() { Description = "Sales", ReconID = pReconID, IsSalesSection = true };
            DLR.FontBold = false;

            DLR.Folio = "";
            DLR.EffectiveDate = "";
            DLR.DR = formatStringForDayEnd(DRSalesA);
            DLR.CR = formatStringForDayEnd(CRSalesA);
            DLRs.Add(DLR);
            CR += CRSalesA;
            DR += DRSalesA;
        

            // Sales movement is stored before expenses are added, so it holds the sales row alone
            // rather than the running block total.
            pMovement.Sales = new KeyValuePair<decimal, decimal>(DRSalesA, CRSalesA);
			//
			// Expenses

            decimal DRExpensesA = 0;
            decimal CRExpensesA = 0;

            if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {

                    if (pReportData.Transactions[i].Section == (int)enumSections.Expenses)
                    {
                        decimal Amount = pReportData.Transactions[i].Amount;
                        if (Amount >= 0)
                            CRExpensesA += Amount;
                        else
                            DRExpensesA += Amount;
                    }
                }
            }

            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 19;
            DLR.Header = "Expenses";
            DLR.Description = "Expenses";
            DLR.Tag = new TagStruct() { Description = "Expenses", ReconID = pReconID, IsExpenseSection = true, IsExpense = true };
            DLR.FontBold = false;
            DLR.Folio = "";
            DLR.EffectiveDate = "";
            DLR.DR = formatStringForDayEnd(DRExpensesA);
            DLR.CR = formatStringForDayEnd(CRExpensesA); 

            DLRs.Add(DLR);
            DR += DRExpensesA;
            CR += CRExpensesA;

            // Expenses movement likewise holds only the expenses row's debit/credit pair.
            pMovement.Expenses = new KeyValuePair<decimal, decimal>(DRExpensesA, CRExpensesA);
			//
			// Payments
            decimal DRMovement = 0;
            decimal CRMovement = 0;

            // Payments +
            decimal DRTotal2 = 0;
            decimal CRTotal2 = 0;

            // Payments-section amounts split by sign as elsewhere; DRTotal2 and CRTotal2 are
            // reused for refunds after this.
            if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {

                    if (pReportData.Transactions[i].Section == (int)enumSections.Payments)
                    {
                        decimal Amount = pReportData.Transactions[i].Amount;
                        if (Amount >= 0)
                            CRTotal2 += Amount;
                        else
                            DRTotal2 += Amount;
                    }
                }
            }

            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 20;
            DLR.Header = "Payments";
            DLR.Description = "Payments";
            DLR.Tag = new TagStruct() { Description = "Payments", ReconID = pReconID, IsReversal = false };
            DLR.FontBold = false;



            DLR.Folio = "";
            DLR.EffectiveDate = "";
            DLR.DR = formatStringForDayEnd(DRTotal2);
            DLRs.Add(DLR);
            DR += DRTotal2;
            DRMovement += DRTotal2;

            // The positive payments adjustment row and its credit contribution exist only when
            // non-zero.
            if (CRTotal2 != 0)
            {
                DLR = new DebtorLedgerRow();
                DLR.RowNumber = 21;
                DLR.Header = "Payments Adjustments";
                DLR.Description = "Payments Adjustments";
                DLR.FontBold = false;
                DLR.Tag = new TagStruct() { Description = "Payments Adjustments", ReconID = pReconID, IsReversal = true };



                DLR.Folio = "";
                DLR.EffectiveDate = "";
                DLR.DR = "";
                DLR.CR = formatStringForDayEnd(CRTotal2);
                DLRs.Add(DLR);
                CR += CRTotal2;
                CRMovement += CRTotal2;

            }

            //
            // Refunds - All Time Plus
            DRTotal2 = 0;
            CRTotal2 = 0;


            
            if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
            {
                for (int i = 0; i < pReportData.Transactions.Count; i++)
                {
                    if (pReportData.Transactions[i].Section == (int)enumSections.Refunds)
                    {
                        decimal Amount = pReportData.Transactions[i].Amount;
                        if (Amount >= 0)
                            CRTotal2 += Amount;
                        else
                            DRTotal2 += Amount;
                    }
                }
            }

            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 22;
            DLR.Header = "Refunds";
            DLR.Description = "Refunds";
            DLR.Tag = new TagStruct() { Description = "Refunds", IsExpense = true, IsReversal = false, ReconID = pReconID };
            DLR.FontBold = false;



            DLR.Folio = "";
            DLR.EffectiveDate = "";
            DLR.DR = "";
            DLR.CR = formatStringForDayEnd(CRTotal2);
            DLRs.Add(DLR);
            CR += CRTotal2;
            CRMovement += CRTotal2;

            // Negative refund amounts appear only in this optional row and are added to the debit
            // side of both the block total and the movement.
            if (DRTotal2 != 0)
            {
                DLR = new DebtorLedgerRow();
                DLR.RowNumber = 23;
                DLR.Header = "Refunds Adjustments";
                DLR.Description = "Refunds Adjustments";
                DLR.Tag = new TagStruct() { Description = "Refunds Adjustments", IsExpense = true, IsReversal = true, ReconID = pReconID  };
                DLR.FontBold = false;

                DLR.Folio = "";
                DLR.EffectiveDate = "";
                DLR.DR = formatStringForDayEnd(DRTotal2);  
                DLRs.Add(DLR);
                DR += DRTotal2;
                DRMovement += DRTotal2;
            }

            // Block total for transfers to debtors: sales, expenses, payments and refunds of this
            // block combined.
            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 24;
            DLR.Header = "Total";
            DLR.Description = "Total";
            DLR.Tag = new TagStruct() { Description = "Total", ReconID = pReconID  };
            DLR.FontBold = true;


            DLR.Folio = "";
			DLR.EffectiveDate = "";
			DLR.DR = formatStringForDayEnd(DR); 
			DLR.CR = formatStringForDayEnd(CR); 
			DLRs.Add(DLR);
            TotalDR += DR;
            TotalCR += CR;


            // Payments movement combines payments and refunds of the debtors block. For example,
            // payments -300 and refunds 40 give (-300, 40).
            pMovement.Payments = new KeyValuePair<decimal, decimal>(DRMovement, CRMovement);

            //
            // Grand Totals

            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 25;
            DLR.FontBold = true;
            DLRs.Add(DLR);

            // The grand totals are rounded to two places with midpoint away from zero before
            // display and before movement and closing are derived, so -250.125 becomes -250.13.
            TotalDR = Math.Round(TotalDR, 2, MidpointRounding.AwayFromZero);
            TotalCR = Math.Round(TotalCR, 2, MidpointRounding.AwayFromZero);


            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 26;
            DLR.Header = "Grand Total";
            DLR.Description = "Grand Total";
            DLR.FontBold = true;
            DLR.Folio = "";
            DLR.EffectiveDate = "";
            DLR.DR = formatStringForDayEnd(TotalDR);  
            DLR.CR = formatStringForDayEnd(TotalCR); 
            DLRs.Add(DLR);


            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 27;
            DLR.FontBold = true;
            DLRs.Add(DLR);


            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 28;
            DLR.Header = "Movement";
            DLR.Description = "Movement";
            DLR.FontBold = true;
            DLR.Folio = "";
            DLR.EffectiveDate = "";
            // Movement is the net of the rounded totals. For example, TotalDR -250.00 and TotalCR
            // 100.00 give -150.00, shown in DR; zero or positive goes in CR.
            if (TotalDR + TotalCR >= 0.0M)
            {
                DLR.DR = "";
                DLR.CR = formatStringForDayEnd(TotalDR + TotalCR);
            }
            else
            {
                DLR.DR = formatStringForDayEnd(TotalDR + TotalCR);
                DLR.CR = "";
            }
            DLRs.Add(DLR);

            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 29;
            DLR.FontBold = true;
            DLRs.Add(DLR);



            //
            // Closing Ballance
            DLR = new DebtorLedgerRow();
            DLR.RowNumber = 30;

            DLR.Header = "Closing Balance";
            DLR.Description = "Closing Balance";
            DLR.FontBold = true;
            DLR.Folio = "";
            DLR.EffectiveDate = "";
            // Closing balance is opening plus net movement. With opening 500 and movement -150 it
            // is 350, shown in CR.
            if (pReportData.DebtorLedgerOpening + TotalDR + TotalCR >= 0.0M)
            {
                DLR.DR = "";
                DLR.CR = formatStringForDayEnd(pReportData.DebtorLedgerOpening + TotalDR + TotalCR); 
            }
            else
            {
                DLR.DR = formatStringForDayEnd(pReportData.DebtorLedgerOpening + TotalDR + TotalCR);
                DLR.CR = "";
            }
            // Movement is stored from the rounded totals, so it matches the Movement row.
            pMovement.Movement = TotalDR + TotalCR;

            DLRs.Add(DLR);


			// The model carries the label, every row in build order and an empty error message.
			DebtorLedgerModel Result = new DebtorLedgerModel();
			Result.Labels = DLL;
			Result.Rows = DLRs;
			Result.ErrorMessage = "";

			return (Result);

        }


		// Note : Refunds In-house are not Levy exempt
		//		  See AccountingDB.GetTransactionsForAnalysisReport for Refunds Ex-house calculation of amount (excludes VAT)

        private static decimal GetRefundAmount(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran)
        {
            // A ReconID of -1 turns off the final refund adjustment below, so the empty recon
            // struct passed here is never used to look up transactions.
            return GetRefundAmount(pTrans, pTran, -1, new AccountingReconStruct());
        }

        /// <summary>
        /// Starts from the original transaction amount, then applies cancellation, in-house levy
        /// refund and normal refund adjustments in that order. A later step that assigns Amount
        /// replaces an earlier result.
        /// </summary>
        private static decimal GetRefundAmount(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID, AccountingReconStruct pReportData)
        {
            // Start off assuming that orig tran amount has been populated
            decimal Amount = pTran.OrigTranAmount;

			//HUD-4074: Cancellations
            if (pTran.CancellationID > 0) // Reversals as well
            {

                // For a cancellation or reversal, the transactions whose LevySourceTranID points
                // at it are its linked levy/VAT entries.
                List<AccountingTransStruct> RefundTrans = pTrans.FindAll(T => T.LevySourceTranID == pTran.TransactionID);

                if (GarletorCache.ListIsNullOrEmpty(RefundTrans) == false)
                {  
                    // The cancellation plus its linked entries gives the full amount, and Amount
                    // is the cancellation's share of that total scaled to OrigTranAmount. For
                    // example, Amount -100 with linked -20 gives -120, so -100 / -120 * 90 = 75.
                    // If the linked amounts cancel Amount to zero, the decimal division throws
                    // DivideByZeroException.
                    decimal LevyServiceAmount = pTran.Amount;
                    for (int j = 0; j < RefundTrans.Count; j++)
                    {
                        LevyServiceAmount += RefundTrans[j].Amount;
                    }
                    //  LevyServiceAmount is the Cancellation plus -vat plus - levy 

                    Amount = pTran.Amount / LevyServiceAmount * pTran.OrigTranAmount; // excludes levy (therefore vat)
                }
            }
            
			//
			// Levy Refunds In-House				
			if (pTran.LevyID > 0 && pTran.LevySourceTranID > 0)
			{
				// An in-house levy refund starts as its amount with the sign reversed. It keeps
				// that value unless its source qualifies below, and it replaces any cancellation
				// result computed above.
				Amount = -1.0M * pTran.Amount;

				// The levy's source transaction is found by its ID among pTrans.
				AccountingTransStruct LevySource = pTrans.Find(T => T.TransactionID == pTran.LevySourceTranID);

				// Only a VAT source with a positive amount, a non-zero original amount and an
				// amount above minus its original amount triggers the proportional recalculation.
				if (LevySource.ProductID == (int)enumProduct.VAT && (LevySource.Amount > 0) && (LevySource.OrigTranAmount != 0.00M) && LevySource.Amount > -1 * LevySource.OrigTranAmount)
				{
					// Entries linked to the VAT source; when pTran is in pTrans it is among them,
					// since its LevySourceTranID equals the source's ID.
					List<AccountingTransStruct> RefundTrans = pTrans.FindAll(T => T.LevySourceTranID == LevySource.TransactionID);
					if (GarletorCache.ListIsNullOrEmpty(RefundTrans) == false)
					{
						// Same proportional split as for cancellations, but based on the source's
						// amount and OrigTranAmount. For example, source 100 with linked -10 and
						// -5 gives 85, and pTran -10 gives -10 / 85 * source OrigTranAmount.
						decimal LevyServiceAmount = LevySource.Amount;
						for (int j = 0; j < RefundTrans.Count; j++)
						{
							LevyServiceAmount += RefundTrans[j].Amount;
						}
						//  LevyServiceAmount is the Cancellation plus -vat plus - levy 

						Amount = pTran.Amount / LevyServiceAmount * LevySource.OrigTranAmount; // excludes levy (therefore vat)

					}
				}
            }
            // Normal refunds look up the refunded transaction by RefundID, and may add to whatever
            // Amount the earlier steps produced.
            if (pTran.RefundID > 0) // normal refunds
            {
                AccountingTransStruct RefundTran = pTrans.Find(T => T.TransactionID == pTran.RefundID);
                // The adjustment needs a real ReconID, a refunded transaction that
                // transferredToDebtorsAR accepts, and a non-zero RefundedNowAmount. Because &&
                // short-circuits, the ReconID -1 overload never calls transferredToDebtorsAR.
                if ((pReconID != -1) && transferredToDebtorsAR(RefundTran, pReconID, pReportData) && RefundTran.RefundedNowAmount != 0)
                {
                    //
                    // Recalculate the Orig Tran Amount as it wasn't correctly
                    // calculated when the transaction was cancelled after the pReconID date
                    Amount = Amount + RefundTran.RefundedNowAmount;
                }
            }

			// The amount is returned unrounded; rounding happens only in the report totals.
			return Amount;
        }  
        /// <summary>
        /// Decides whether a transaction counts as transferred to debtors (AR) for a
        /// reconciliation: it needs a payment type, must not match any deposit test, and must pass
        /// the debtor test.
        /// </summary>
        private static bool transferredToDebtorsAR(AccountingTransStruct pTran, int pReconID, AccountingReconStruct pReportData)
        {
            // A transaction without a positive payment type is never treated as an AR transfer.
            if (pTran.PaymentTypeID <= 0)
                return false;

            // The three deposit tests run before the debtor test, so a transaction that looks like
            // both a deposit and a debtor entry is rejected.
            if (IsFromDepositsLedger(pReportData.Transactions, pTran, pReconID))
                return false;

            if (TransIsDepositApplied(pReportData.Transactions, pTran, pReconID))
                return false;

            if (TransIsDepositReceived(pTran, pReconID))
                return false;

            // A non-reversal must pass TransIsDebtor with true; a reversal also passes if
            // TransIsDebtor with false accepts it.
            if (TransIsDebtor(pTran, true, pReconID) || ((pTran.IsReversal) && TransIsDebtor(pTran, false, pReconID)))
                return true;

            return false;
        }

	}
} 
