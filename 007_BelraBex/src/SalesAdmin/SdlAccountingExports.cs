/*
 * Turns one reconciliation's transaction list into summarised accounting line items for an export,
 * with MYOB and non-MYOB output following different filter and sign rules. DoSummaryTotals first
 * builds a list of distinct tax pairs and a list of revenue-centre lookups. It then runs a fixed
 * series of passes over pReportData.Transactions: accommodation sales, other sales, levies,
 * returned sales, expenses, credit notes, refunds and voids, deposits, sales payments, payments
 * made, and other expenses. Each pass appends to the same result list, so entries come out in pass
 * order. Most passes use a shared BUFFER list, cleared per pass, so each GL code is summarised
 * once per pass. Venue settings read from SdlCache.ActiveVenue decide whether amounts are split by
 * revenue centre, summarised or posted per transaction.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns the line items for pReconID. pAccountingType picks the filtering and sign rules:
        /// MYOB versus every other value. Totals come from the helpers getSalesBalances,
        /// getBalances, getExpenseBalances and getPaymentBalances, which are handed the whole
        /// transaction list plus a BalanceStruct describing the slice wanted. If Transactions is
        /// null or empty, the result is an empty list. Any exception is logged and the items built
        /// up to that point are still returned.
        /// </summary>
        public static List<AccountingLineItem> DoSummaryTotals(AccountingExportStruct pReportData, ReportAccountingType pAccountingType, int pReconID)
        {
            var lRetval = new List<AccountingLineItem>(); // This is a list of accounting line items.
            // The whole body sits in one try block. A failure in a late pass therefore still
            // returns the items already added by earlier passes.
            try
            {
                var lTaxList = new List<KeyValuePair<int, double>>(); // Will hold the unique taxes...
                var lInvoiceIDs = new List<int>(); // used to get unique tax invoice ids so we can add invoice reversal tax
                // BUFFER holds the GL codes already handled in the current pass. Each pass
                // replaces it with a new list, so a GL code skipped in one pass can still be
                // processed in a later pass.
                var BUFFER = new List<string>();
                // The -1 "Unspecified" entry comes first. When revenue centres are mapped, each GL
                // code and tax also gets a balance for PosRevenueID -1, besides one per cached
                // revenue ID.
                var lLookUps = new List<SdlLookupElement>() { new SdlLookupElement() { ID = -1, name = "Unspecified" } };  // this is for the non-rev centres
                // Appends every cached POS revenue entry after the -1 entry. With three cached
                // IDs, lLookUps holds four entries, so a mapped GL code can yield up to four line
                // items per tax pair.
                lLookUps.AddRange(SdlCache.LuLookupPOSRevenueIDs.List);  // if they do, we need to get them...

            #region GET UNIQUE TAXES ...
                // Tax pairs are collected before any pass runs, because every summarising pass
                // loops over lTaxList and labels its line items with the pair's Key as TaxID and
                // Value as TaxPerc.
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0) // First get all the Tax Percentages !
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++) // Get the unique tax percentages so we can summarize the whole line items.
                    {
                        // A pair counts as new only when both TaxID and TaxPercentage differ from
                        // every stored pair. For example, transactions with (1, 15), (1, 15) and
                        // (2, 0) give two entries, while (1, 15) and (1, 14) give two entries for
                        // the same ID.
                        if (!lTaxList.Any(k => k.Key == pReportData.Transactions[i].TaxID && k.Value == pReportData.Transactions[i].TaxPercentage)) // Unique taxes...
                            lTaxList.Add(new KeyValuePair<int, double>(pReportData.Transactions[i].TaxID, pReportData.Transactions[i].TaxPercentage));

                        // Only MYOB exports fill lInvoiceIDs, keeping each positive InvoiceID
                        // once.
                        if(pAccountingType == ReportAccountingType.MYOB) // this will be used for invoice tax reversals...
                        {
                            if (pReportData.Transactions[i].InvoiceID > 0 && !lInvoiceIDs.Contains(pReportData.Transactions[i].InvoiceID))
                                lInvoiceIDs.Add(pReportData.Transactions[i].InvoiceID);
                        }
                    }
                }
                // The (0, 0) pair makes sure the per-tax loops below run at least once when no
                // transactions exist or none carried a tax. Those loops then ask for balances
                // under tax ID 0 at 0 percent.
                if (lTaxList.Count <= 0) // this is for venues that dont have any taxes...
                    lTaxList.Add(new KeyValuePair<int, double>(0, 0));
            #endregion

            #region GET SALES ENTRIES...
                #region ... INITIAL FUTURES ...

                #region ... INVOICES...billing

                #endregion
                #endregion

                #region ... CONFIRMED ...

                #region ... invoiced ...

                #endregion
                #region ... non-invoiced ...

                #endregion

                #endregion

            #endregion

            #region GET SALES RETURNS
                #region ..INITIAL RETURNS ...
                // This first pass handles accommodation products that isSales accepts for this
                // recon and accounting type and whose ReturnedDate passes isDateMinValue.
                BUFFER = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++) 
                    {
                        // Accommodation status decides which of the first two passes a transaction
                        // belongs to. This pass takes accommodation products and the next pass
                        // takes the rest, so a sale is not summarised twice.
                        var lIsAccom = SdhProduct.IsAccommodation(pReportData.Transactions[i].ProductID);
                        if (lIsAccom && isSales(pReportData.Transactions[i], pAccountingType, pReconID))
                        {
                            // Only transactions whose ReturnedDate passes isDateMinValue are
                            // summarised here. Returned ones are picked up by the returns pass
                            // further down, which uses the opposite test.
                            if (isDateMinValue(pReportData.Transactions[i].ReturnedDate))
                            {
                                // The first matching transaction for a GL code triggers the
                                // summary. Later transactions with the same GL code are skipped,
                                // because the balance helper is given the whole transaction list
                                // together with the GL code.
                                if (!BUFFER.Contains(pReportData.Transactions[i].GLCode))
                                {
                                    BUFFER.Add(pReportData.Transactions[i].GLCode);
                                    
                                    // One balance request per distinct tax pair, so a GL code used
                                    // at 15 percent and at 0 percent produces separate line items.
                                    for (int x = 0; x < lTaxList.Count; x++)
                                    {
                                        decimal lAmt = 0;
                                        decimal lTaxAmount = 0;
                                        
                                        var Balances = new List<BalanceStruct>();
                                        // With MapRevCentres on, the balance is split into one
                                        // request per lookup entry, including -1. Otherwise a
                                        // single request uses PosRevenueID -1.
                                        if(SdlCache.ActiveVenue.MapRevCentres)
                                        {
                                            // Each BalanceStruct differs only in PosRevenueID.
                                            // ExcludeOthers is true, IsReturns is false, and
                                            // IsAccom carries the accommodation flag through to
                                            // getSalesBalances.
                                            foreach (var lookUp in lLookUps)
                                            {
                                                Balances.Add(new BalanceStruct()
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = lTaxList[x],
                                                    IsReturns = false,
                                                    PosRevenueID = lookUp.ID,
                                                    IsAccom = lIsAccom
                                                });
                                            }
                                        }else
                                        {
                                            // Unmapped venues request a single balance under
                                            // PosRevenueID -1, matching the "Unspecified" lookup
                                            // entry used when mapping is on.
                                            Balances.Add(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                                ExcludeOthers = true,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                Tax = lTaxList[x],
                                                IsReturns = false,
                                                PosRevenueID = -1,
                                                IsAccom = lIsAccom
                                            });
                                        }

                                        // lAmt and lTaxAmount are overwritten by each
                                        // getSalesBalances call, so every revenue-centre request
                                        // is judged on its own result.
                                        foreach (var xReconBalance in Balances)
                                        {
                                            getSalesBalances(xReconBalance, out lAmt, out lTaxAmount);
                                            // Zero totals are dropped, so revenue centres or tax
                                            // pairs with no activity add no line. A non-zero total
                                            // of either sign is kept.
                                            if (lAmt != 0)
                                            {
                                                // AmountExl is derived as total minus tax. For
                                                // example, Amount 115 with TaxAmount 15 gives
                                                // AmountExl 100. IsWriteOff is set only for
                                                // ExpenseTypeID 14. TransIds starts empty, so these
                                                // summary lines carry no transaction links.
                                                lRetval.Add(new AccountingLineItem()
                                                {
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    GLDescription = pReportData.Transactions[i].GLDescription,
                                                    Debtor = pReportData.Balances.Debtor,
                                                    IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                                    IsRefund = false,
                                                    IsReturns = false,
                                                    IsCreditNote = false,
                                                    TransIds = new List<AccountingTransStruct>(),
                                                    Amount = lAmt,
                                                    AmountExl = lAmt - lTaxAmount,
                                                    TaxAmount = lTaxAmount,
                                                    TaxPerc = lTaxList[x].Value,
                                                    TaxID = lTaxList[x].Key,
                                                    PosRevenueID = xReconBalance.PosRevenueID,
                                                    IsAccom = lIsAccom
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region ... CONFIRMED RETURNS ...
                // This second pass repeats the first for non-accommodation products. It uses the
                // same isSales and ReturnedDate tests and the same per-tax and per-revenue-centre
                // split.
                BUFFER = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        var lIsAccom = SdhProduct.IsAccommodation(pReportData.Transactions[i].ProductID);
                        // The negated accommodation test is what keeps this pass from
                        // re-summarising the GL codes already handled by the accommodation pass.
                        if (!lIsAccom && isSales(pReportData.Transactions[i], pAccountingType, pReconID))
                        {
                            if (isDateMinValue(pReportData.Transactions[i].ReturnedDate))
                            {
                                if (!BUFFER.Contains(pReportData.Transactions[i].GLCode))
                                {
                                    BUFFER.Add(pReportData.Transactions[i].GLCode);
                                    
                                    for (int x = 0; x < lTaxList.Count; x++)
                                    {
                                        decimal lAmt = decimal.Zero;
                                        decimal lTaxAmount = decimal.Zero;

                                        // The Balances list is rebuilt for every tax pair. This
                                        // keeps earlier tax pairs' requests out of the loop below.
                                        var Balances = new List<BalanceStruct>();
                                        if (SdlCache.ActiveVenue.MapRevCentres)
                                        {
                                            foreach (var lookUp in lLookUps)
                                            {
                                                Balances.Add(new BalanceStruct()
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = lTaxList[x],
                                                    IsReturns = false,
                                                    PosRevenueID = lookUp.ID,
                                                    IsAccom = lIsAccom
                                                });
                                            }
                                        }else
                                        {
                                            Balances.Add(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                                ExcludeOthers = true,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                Tax = lTaxList[x],
                                                IsReturns = false,
                                                PosRevenueID = -1,
                                                IsAccom = lIsAccom
                                            });
                                        }

                                        foreach (var xReconBalance in Balances)
                                        {
                                            // The result comes from getSalesBalances under the
                                            // same BalanceStruct rules as the accommodation pass,
                                            // with IsAccom false here.
                                            getSalesBalances(xReconBalance, out lAmt, out lTaxAmount);
                                            if (lAmt != 0)
                                            {
                                                lRetval.Add(new AccountingLineItem()
                                                {
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    GLDescription = pReportData.Transactions[i].GLDescription,
                                                    Debtor = pReportData.Balances.Debtor,
                                                    IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                                    IsRefund = false,
                                                    IsReturns = false,
                                                    IsCreditNote = false,
                                                    TransIds = new List<AccountingTransStruct>(),
                                                    Amount = lAmt,
                                                    AmountExl = lAmt - lTaxAmount,
                                                    TaxAmount = lTaxAmount,
                                                    TaxPerc = lTaxList[x].Value,
                                                    TaxID = lTaxList[x].Key,
                                                    PosRevenueID = xReconBalance.PosRevenueID,
                                                    IsAccom = lIsAccom
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            #endregion

            #endregion

            #region process other charges...
                // This pass handles levies. It covers transactions with a LevyID that were not
                // returned and carry no payment type, summarised per GL code and tax pair through
                // getBalances.
                BUFFER = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // For non-MYOB exports, transactions from other recons are skipped unless
                        // they are reversals. MYOB exports look at every transaction in the list.
                        if (pAccountingType != ReportAccountingType.MYOB )
                        {
                            if(pReportData.Transactions[i].ReconID != pReconID &&  !pReportData.Transactions[i].IsReversal)
                                continue;
                        }

                        // Only transactions whose ReturnedDate passes isDateMinValue and whose
                        // PaymentTypeID is zero or negative are considered. This keeps payments
                        // out of the levy summary.
                        if (isDateMinValue(pReportData.Transactions[i].ReturnedDate) && pReportData.Transactions[i].PaymentTypeID <= 0)
                        {
                            // MYOB keeps expense type 26 and transactions with no expense type. It
                            // also drops any GL code ending in " (Credit Note)", which the MYOB
                            // others pass handles instead.
                            if (pAccountingType == ReportAccountingType.MYOB)
                            {
                                if (pReportData.Transactions[i].ExpenseTypeID > 0 && pReportData.Transactions[i].ExpenseTypeID != 26)
                                    continue;
                                if (pReportData.Transactions[i].GLCode.EndsWith(" (Credit Note)"))
                                    continue;
                            }
                            // Non-MYOB exports drop every transaction that has any expense type.
                            if (pAccountingType != ReportAccountingType.MYOB)
                            {
                                if (pReportData.Transactions[i].ExpenseTypeID > 0)
                                    continue;
                            }

                            if (pReportData.Transactions[i].LevyID > 0) // this is levies
                            {
                                // Only the first levy transaction per GL code triggers the
                                // summary. BUFFER was reset for this pass, so GL codes seen in the
                                // sales passes are still processed.
                                if (!BUFFER.Contains(pReportData.Transactions[i].GLCode))
                                {
                                    BUFFER.Add(pReportData.Transactions[i].GLCode);

                                    for (int x = 0; x < lTaxList.Count; x++)
                                    {
                                        decimal iAmt = 0;
                                        decimal iTaxAmount = 0;

                                        var Balances = new List<BalanceStruct>();
                                        // The BalanceStruct sets IsLevies true and IsCreditNotes
                                        // false. IsReturns and IsAccom are left unset, unlike the
                                        // sales passes.
                                        if (SdlCache.ActiveVenue.MapRevCentres)
                                        {
                                            foreach (var lookUp in lLookUps)
                                            {
                                                Balances.Add(new BalanceStruct()
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = lTaxList[x],
                                                    IsLevies = true,
                                                    IsCreditNotes = false,
                                                    PosRevenueID = lookUp.ID
                                                });
                                            }
                                        }
                                        else
                                        {
                                            Balances.Add(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                                ExcludeOthers = true,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                Tax = lTaxList[x],
                                                IsLevies = true,
                                                IsCreditNotes = false,
                                                PosRevenueID = -1
                                            });
                                        }

                                        foreach (var xReconBalance in Balances)
                                        {
                                            List<AccountingTransStruct> TransAc;
                                            // This getBalances overload also outputs the
                                            // transaction links in TransAc and takes the
                                            // MapRevCentres flag. TransAc is not copied onto the
                                            // line item, which gets an empty TransIds list.
                                            getBalances(xReconBalance, out iAmt, out iTaxAmount, out TransAc, SdlCache.ActiveVenue.MapRevCentres); // then we get the balance...
                                            if (iAmt != 0)
                                            {
                                                // Unlike the sales passes, IsRefund is copied from
                                                // the triggering transaction here, and IsReturns and
                                                // IsAccom are left at their defaults.
                                                lRetval.Add(new AccountingLineItem()
                                                {
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    GLDescription = pReportData.Transactions[i].GLDescription,
                                                    Debtor = pReportData.Balances.Debtor, 
                                                    IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                                    IsRefund = pReportData.Transactions[i].IsReFund,
                                                    IsCreditNote = false,
                                                    TransIds = new List<AccountingTransStruct>(),
                                                    Amount = iAmt,
                                                    AmountExl = iAmt - iTaxAmount,
                                                    TaxAmount = iTaxAmount,
                                                    TaxPerc = lTaxList[x].Value,
                                                    TaxID = lTaxList[x].Key,
                                                    PosRevenueID = xReconBalance.PosRevenueID
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            #endregion

            #region ... GET SALES TOTALS... RETURNS...
                // This pass handles returned sales: transactions isSales accepts whose
                // ReturnedDate fails isDateMinValue. There is no accommodation split, and the
                // BalanceStruct sets IsReturns true.
                BUFFER = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    // First do the registerd items...
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        if (isSales(pReportData.Transactions[i], pAccountingType, pReconID))
                        {
                            // This is the inverse of the test in the two sales passes. Each sale
                            // is therefore summarised either as a sale or as a return, never as
                            // both.
                            if (!isDateMinValue(pReportData.Transactions[i].ReturnedDate))
                            {
                                if (!BUFFER.Contains(pReportData.Transactions[i].GLCode))
                                {
                                    BUFFER.Add(pReportData.Transactions[i].GLCode);
                                    // As in the sales passes, each GL code is summarised once per
                                    // tax pair, and once per lookup entry when revenue centres are
                                    // mapped.
                                    for (int x = 0; x < lTaxList.Count; x++)
                                    {
                                        decimal lAmt = 0;
                                        decimal lTaxAmount = 0;

                                        var Balances = new List<BalanceStruct>();
                                        if(SdlCache.ActiveVenue.MapRevCentres)
                                        {
                                            foreach (var lookUp in lLookUps)
                                            {
                                                Balances.Add(new BalanceStruct()
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = lTaxList[x],
                                                    IsReturns = true,
                                                    PosRevenueID = lookUp.ID
                                                });
                                            }
                                        }else
                                        {
                                            Balances.Add(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                                ExcludeOthers = true,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                Tax = lTaxList[x],
                                                IsReturns = true,
                                                PosRevenueID = -1
                                            });
                                        }
                                        
                                        // getSalesBalances is called with IsReturns true, so this
                                        // GL code's total for the pass is requested from the
                                        // returns side.
                                        foreach (var xReconBalance in Balances)
                                        {
                                            getSalesBalances(xReconBalance, out lAmt, out lTaxAmount);
                                            if (lAmt != 0)
                                            {
                                                // These lines are marked IsReturns true and IsAccom
                                                // false, whatever the product type of the triggering
                                                // transaction.
                                                lRetval.Add(new AccountingLineItem()
                                                {
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    GLDescription = pReportData.Transactions[i].GLDescription,
                                                    Debtor = pReportData.Balances.Debtor,
                                                    IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                                    IsRefund = false,
                                                    IsReturns = true,
                                                    IsCreditNote = false,
                                                    TransIds = new List<AccountingTransStruct>(),
                                                    Amount = lAmt,
                                                    AmountExl = lAmt - lTaxAmount,
                                                    TaxAmount = lTaxAmount,
                                                    TaxPerc = lTaxList[x].Value,
                                                    TaxID = lTaxList[x].Key,
                                                    PosRevenueID = xReconBalance.PosRevenueID,
                                                    IsAccom = false
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            #endregion

            #region .... EXPENSE ... 
                // This pass handles expenses: transactions that isExpense accepts, summarised
                // through getExpenseBalances once per GL code and tax pair.
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    BUFFER = new List<string>();
                    for (int i = 0; i < pReportData.Transactions.Count; i++) // Then do the registered...
                    {
                        if (isExpense(pReportData.Transactions[i], pAccountingType, pReconID))
                        {
                            if (!BUFFER.Contains(pReportData.Transactions[i].GLCode))
                            {
                                BUFFER.Add(pReportData.Transactions[i].GLCode);

                                // Expense types 6, 17, 18 and 19 are treated as payouts. Payouts
                                // are never split by revenue centre, and the line item is flagged
                                // IsPayment.
                                var lPayouts = ( pReportData.Transactions[i].ExpenseTypeID == 6 || pReportData.Transactions[i].ExpenseTypeID == 19 ||  pReportData.Transactions[i].ExpenseTypeID == 17 || pReportData.Transactions[i].ExpenseTypeID == 18);

                                for (int x = 0; x < lTaxList.Count; x++)
                                {
                                    decimal lAmt = decimal.Zero;
                                    decimal lTaxAmount = decimal.Zero;

                                    var Balances = new List<BalanceStruct>();
                                    // The revenue-centre split applies only when mapping is on and
                                    // the GL code is not a payout. Payouts fall to the single
                                    // request below.
                                    if (SdlCache.ActiveVenue.MapRevCentres && !lPayouts)
                                    {
                                        foreach (var lookUp in lLookUps)
                                        {
                                            Balances.Add(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                                ExcludeOthers = true,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                Tax = lTaxList[x],
                                                IsReturns = false,
                                                PosRevenueID = lookUp.ID
                                            });
                                        }
                                    }else
                                    {
                                        // The single request sets IsPayment to the payout flag and
                                        // leaves PosRevenueID and IsReturns at their struct
                                        // defaults.
                                        Balances.Add(new BalanceStruct()
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[i].GLCode,
                                            IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                            ExcludeOthers = true,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            Tax = lTaxList[x],
                                            IsPayment = lPayouts
                                        });
                                    }
                                    

                                    foreach (var xReconBalance in Balances)
                                    {
                                        getExpenseBalances(xReconBalance, out lAmt, out lTaxAmount);
                                        // This is the same non-zero test as elsewhere: positive
                                        // and negative totals are both kept.
                                        if (lAmt < 0 || lAmt > 0)
                                        {
                                            // Non-MYOB exports flip the sign of payouts and
                                            // refunds. For example, lAmt 200 with lTaxAmount 26
                                            // becomes -200 and -26, and AmountExl becomes -174.
                                            // MYOB exports keep the helper's sign.
                                            if(pAccountingType != ReportAccountingType.MYOB  )
                                            {
                                                if(lPayouts || pReportData.Transactions[i].IsReFund)
                                                {
                                                    lAmt = -1 * lAmt;
                                                    lTaxAmount = -1 * lTaxAmount;
                                                }
                                            }

                                            // Expense lines also carry DateCreated and
                                            // ExpenseTypeID from the first transaction of the GL
                                            // code, along with its IsReFund flag.
                                            lRetval.Add(new AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                GLDescription = pReportData.Transactions[i].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                                IsPayment = lPayouts,
                                                DateCreated = pReportData.Transactions[i].CreatedDate,
                                                ExpenseTypeID = pReportData.Transactions[i].ExpenseTypeID,
                                                IsRefund = pReportData.Transactions[i].IsReFund,
                                                IsCreditNote = false,
                                                TransIds = new List<AccountingTransStruct>(),
                                                Amount = lAmt,
                                                AmountExl = lAmt - lTaxAmount,
                                                TaxAmount = lTaxAmount,
                                                TaxPerc = lTaxList[x].Value,
                                                TaxID = lTaxList[x].Key,
                                                PosRevenueID = xReconBalance.PosRevenueID
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            #endregion

            #region .... Credit Note(s) ... CONFIRMED
                // Credit notes are summarised in this pass only for non-MYOB exports. MYOB exports
                // pick them up in the others pass at the end.
                if(pAccountingType != ReportAccountingType.MYOB)
                {
                    BUFFER = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < pReportData.Transactions.Count; i++) // Then do the registered...
                        {
                            if (pAccountingType != ReportAccountingType.MYOB)
                            {
                                // Transactions from other recons are skipped unless they are
                                // reversals, as in the other non-MYOB passes.
                                if (pReportData.Transactions[i].ReconID != pReconID && !pReportData.Transactions[i].IsReversal)
                                    continue;
                            }

                            // Only expense type 24 is gathered here. Each of its GL codes is
                            // summarised once per tax pair, with no revenue-centre split.
                            if (pReportData.Transactions[i].ExpenseTypeID == 24)
                            {
                                if (!BUFFER.Contains(pReportData.Transactions[i].GLCode))
                                {
                                    BUFFER.Add(pReportData.Transactions[i].GLCode);

                                    for (int x = 0; x < lTaxList.Count; x++)
                                    {
                                        decimal lAmt = decimal.Zero;
                                        decimal lTaxAmount = decimal.Zero;

                                        var Balances = new List<BalanceStruct>();
                                        // The BalanceStruct sets IsExpenseType true and
                                        // IsCreditNotes true, so getBalances is asked for the
                                        // credit-note side of the GL code's total.
                                        Balances.Add(new BalanceStruct()
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[i].GLCode,
                                            IsExpenseType = true,
                                            ExcludeOthers = true,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            Tax = lTaxList[x],
                                            IsLevies = false,
                                            IsCreditNotes = true
                                        });

                                        foreach (var xReconBalance in Balances)
                                        {
                                            List<AccountingTransStruct> TransAc;
                                            // The MapRevCentres argument is fixed to false here,
                                            // matching the lack of a revenue-centre split for
                                            // credit notes.
                                            getBalances(xReconBalance, out lAmt, out lTaxAmount, out TransAc, false);
                                            if (lAmt != 0)
                                            {
                                                // The item is built before its links are filled in,
                                                // because getCreditNoteTransactions takes both the
                                                // balance request and this item as inputs.
                                                AccountingLineItem addItem = new AccountingLineItem()
                                                {
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    GLDescription = pReportData.Transactions[i].GLDescription,
                                                    Debtor = pReportData.Balances.Debtor, 
                                                    IsWriteOff = false,
                                                    IsRefund = false,
                                                    IsCreditNote = true,
                                                    TransIds = new List<AccountingTransStruct>(),
                                                    Amount = lAmt,
                                                    AmountExl = lAmt - lTaxAmount,
                                                    TaxAmount = lTaxAmount,
                                                    TaxPerc = lTaxList[x].Value,
                                                    TaxID = lTaxList[x].Key
                                                };

                                                // Unlike the other summarising passes, credit-note
                                                // lines carry transaction links. They come from
                                                // getCreditNoteTransactions, not from the TransAc
                                                // list getBalances returned.
                                                addItem.TransIds.AddRange(getCreditNoteTransactions(xReconBalance, addItem));

                                                lRetval.Add(addItem);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            #endregion

            #region ... GET PAYMENTS ...

                #region ... UPFRONT PAYMENTS ...
                    #region ... REFUNDS ...
                        #region ... VOIDS/REFUNDS ... MINUS SALES ...
                // This pass handles refunds, voids and reversals. Each qualifying payment-type
                // transaction becomes its own line item, with no GL code grouping and no per-tax
                // loop. BUFFER is reset here but not used in this pass.
                BUFFER = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)  // Then do the registered...
                    {
                        // For non-MYOB exports, transactions from other recons are skipped unless
                        // they are reversals.
                        if (pAccountingType != ReportAccountingType.MYOB)
                        {
                            if (pReportData.Transactions[i].ReconID != pReconID && !pReportData.Transactions[i].IsReversal)
                                continue;
                        }

                        // Only transactions with a payment type are considered. The filters below
                        // then narrow them to type 31, refunds, or reversals under the PastelSales
                        // accounting system.
                        if(pReportData.Transactions[i].PaymentTypeID > 0)
                        {
                            // Skips everything that is not payment type 31, not a refund, and not
                            // a PastelSales reversal. For example, an ordinary payment with type 5
                            // that is not a refund is skipped. A PastelSales reversal with type 5
                            // is kept.
                            if(pReportData.Transactions[i].PaymentTypeID != 31 && !pReportData.Transactions[i].IsReFund && (SdlCache.ActiveVenue.AccountingSystem != (int)VenueAccountingSystem.PastelSales || !pReportData.Transactions[i].IsReversal))
                                continue;
                            // Under PastelSales, a refund is skipped when OrigTranAmount is
                            // non-zero and its negation is below Amount. For example,
                            // OrigTranAmount 200 with Amount -150 gives -200 < -150, so it is
                            // skipped. Amount -250 gives -200 < -250, which is false, so it is
                            // kept.
                            if (SdlCache.ActiveVenue.AccountingSystem == (int)VenueAccountingSystem.PastelSales && pReportData.Transactions[i].IsReFund)
                            {
                                if (pReportData.Transactions[i].OrigTranAmount != 0 && ((-1 * pReportData.Transactions[i].OrigTranAmount) < pReportData.Transactions[i].Amount))
                                    continue;

                            }
                            decimal lAmt = 0;
                            decimal lTaxAmount = 0;
                            List<AccountingTransStruct> TransAc = new List<AccountingTransStruct>();

                            // Amount and tax come straight from the transaction, not from a
                            // balance helper, because each line here represents one transaction.
                            lAmt = pReportData.Transactions[i].Amount;
                            lTaxAmount = pReportData.Transactions[i].TaxAmount;
                            
                            // Reversal handling applies only under PastelSales. Elsewhere, a
                            // reversal flag on the transaction is ignored and it goes down the
                            // non-reversal branch.
                            bool isReversal = SdlCache.ActiveVenue.AccountingSystem == (int)VenueAccountingSystem.PastelSales && pReportData.Transactions[i].IsReversal;

                            // True for a reversal tied to a reservation whose EffectiveDate falls
                            // after the original transaction's close date.
                            bool Reversal_PostPaymentPeriod =
                                    // was the reservation made in sales...
                                isReversal && pReportData.Transactions[i].ReservationID > 0 &&
                                    // was the actual payment (its reversal now) made before close date... BEFORE CLOSE date
                                pReportData.Transactions[i].EffectiveDate > pReportData.Transactions[i].OrigTranCloseDate;

                            // True for a reversal tied to a reservation whose EffectiveDate falls
                            // after this report's close date.
                            bool Reversal_DepositSpan =
                                // Was the actual payment made in a deposit period...
                            isReversal && pReportData.Transactions[i].ReservationID > 0 &&
                                pReportData.Transactions[i].EffectiveDate > pReportData.Balances.CloseDate;

                            

                            if (isReversal)
                            {
                                // The condition holds only when both date checks are false and the
                                // venue has PostPaymentReversals on. So OrigTranIsDeposit is
                                // always false in the link built here. Its RefundID repeats the
                                // transaction's own ID.
                                if (Reversal_PostPaymentPeriod == Reversal_DepositSpan && Reversal_DepositSpan == false && SdlCache.ActiveVenue.PostPaymentReversals)
                                {
                                    // We dont want to pull in the refund transactions...
                                    TransAc.Add(new AccountingTransStruct()
                                    {
                                        // these are the origianl payments id -> the sales trans id... refund id -> transaction id...
                                        RefundID = pReportData.Transactions[i].TransactionID,
                                        TransactionID = pReportData.Transactions[i].TransactionID,
                                        Amount = pReportData.Transactions[i].Amount,
                                        OrigTranIsDeposit = Reversal_DepositSpan,
                                        IsReversal = pReportData.Transactions[i].IsReversal,
                                        OrigTranReconID = pReportData.Transactions[i].ReconID, // these are the values of the original transaction... always use original transaction...
                                        OrigTranCloseDate = pReportData.Transactions[i].OrigTranCloseDate
                                    });
                                }else
                                { // We dont know what sales this was linked to... so we cant do anything...
                                    // A PastelSales reversal that fails the test above is dropped
                                    // entirely and produces no line item.
                                    continue;
                                }
                            }
                            else
                            {
                                // The amount stored in the transaction link is negated for
                                // PastelSales venues on non-MYOB exports. For example, 80 becomes
                                // -80. Other venues keep the transaction's sign.
                                decimal lTransAmt = pReportData.Transactions[i].Amount;
                                if(SdlCache.ActiveVenue.AccountingSystem == (int)VenueAccountingSystem.PastelSales && pAccountingType != ReportAccountingType.MYOB)
                                {
                                    lTransAmt = lTransAmt * (-1);
                                }

                                // The link is flagged as a deposit when the transaction has a
                                // reservation and the original transaction's effective date falls
                                // after this report's close date.
                                TransAc.Add(new AccountingTransStruct()
                                {
                                    // these are the origianl payments id -> the sales trans id... refund id -> transaction id...
                                    RefundID = pReportData.Transactions[i].RefundID,
                                    TransactionID = pReportData.Transactions[i].TransactionID,
                                    Amount = lTransAmt,
                                    OrigTranIsDeposit = pReportData.Transactions[i].ReservationID > 0 && pReportData.Transactions[i].OrigTranEffectiveDate > pReportData.Balances.CloseDate,
                                    IsReversal = false, // Always false in this case....
                                    OrigTranEffectiveDate = pReportData.Transactions[i].OrigTranEffectiveDate,
                                    OrigTranCloseDate = pReportData.Transactions[i].OrigTranCloseDate
                                });
                            }

                            // Zero-amount transactions are dropped after their link was built, so
                            // no line is added for them.
                            if (lAmt != 0)
                            {
                                if (pAccountingType != ReportAccountingType.MYOB) // For pastel we need to minus off the transactions...
                                {
                                    // && binds tighter than ||, so the sign flips for payout types
                                    // 6, 17, 18 and 19, or for refunds whose payment type is not
                                    // 31. For example, a refund of 50 with type 12 becomes -50. A
                                    // type-31 refund keeps its sign.
                                    if (pReportData.Transactions[i].ExpenseTypeID == 6 || pReportData.Transactions[i].ExpenseTypeID == 19 || pReportData.Transactions[i].ExpenseTypeID == 17 || pReportData.Transactions[i].ExpenseTypeID == 18 || pReportData.Transactions[i].IsReFund && pReportData.Transactions[i].PaymentTypeID != 31)
                                    {
                                        lAmt = -1 * lAmt;
                                        lTaxAmount = -1 * lTaxAmount;
                                    }
                                }
                                else
                                {
                                    // On MYOB exports the sign flips only when the transaction has
                                    // AdjustNegativeAmount set and is payment type 31.
                                    if (pReportData.Transactions[i].AdjustNegativeAmount)
                                    {
                                        if (pReportData.Transactions[i].PaymentTypeID == 31)
                                        {
                                            lAmt = -1 * lAmt;
                                            lTaxAmount = -1 * lTaxAmount;
                                        }
                                    }
                                }

                                // A type-31 transaction with an amount of zero or below is never
                                // flagged as a refund. Every other transaction copies its own
                                // IsReFund flag.
                                bool isRefund = false;
                                if (pReportData.Transactions[i].PaymentTypeID == 31 && pReportData.Transactions[i].Amount <= 0)
                                    isRefund = false;
                                else
                                    isRefund = pReportData.Transactions[i].IsReFund;

                                // Deposit status is judged against this report's close date
                                // through IsDeposit. The same call also routes payments between
                                // the deposits and sales-payments passes below.
                                bool lIsDeposit = IsDeposit(pReportData.Transactions[i], pReportData.Balances.CloseDate);
                                // Tax ID and percentage come from the transaction itself, not from
                                // lTaxList. IsPayment and DateCreated follow the PastelSales
                                // reversal flag: reversals use DateChanged, others CreatedDate.
                                lRetval.Add(new AccountingLineItem()
                                {
                                    GLCode = pReportData.Transactions[i].GLCode,
                                    GLDescription = pReportData.Transactions[i].GLDescription,
                                    Debtor = pReportData.Balances.Debtor,
                                    IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                    IsPayment = SdlCache.ActiveVenue.AccountingSystem == (int)VenueAccountingSystem.PastelSales ? pReportData.Transactions[i].IsReversal : false,
                                    IsRefund = isRefund,
                                    IsCreditNote = false,
                                    IsDepositPayment = lIsDeposit,
                                    TransIds = TransAc,
                                    Amount = lAmt,
                                    AmountExl = lAmt - lTaxAmount,
                                    TaxAmount = lTaxAmount,
                                    TaxPerc = pReportData.Transactions[i].TaxPercentage,
                                    TaxID = pReportData.Transactions[i].TaxID,
                                    EffectiveDate = pReportData.Transactions[i].EffectiveDate,
                                    DateCreated = SdlCache.ActiveVenue.AccountingSystem == (int)VenueAccountingSystem.PastelSales && pReportData.Transactions[i].IsReversal ?
                                                    pReportData.Transactions[i].DateChanged :
                                                    pReportData.Transactions[i].CreatedDate,
                                    PaymentTypeID = pReportData.Transactions[i].PaymentTypeID
                                });
                            }
                        }
                    }  
                }
                        #endregion 
                    #endregion
                #endregion

                #region ... DEPOSITS ...
                // This pass handles deposits: non-refund payments other than type 31 that
                // IsDeposit accepts against the report's close date.
                BUFFER = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)  // Then do the registered...
                    {
                        if (pAccountingType != ReportAccountingType.MYOB)
                        {
                            if (pReportData.Transactions[i].ReconID != pReconID && !pReportData.Transactions[i].IsReversal)
                                continue;
                        }

                        // Refunds and payment type 31 are excluded here, because the refunds pass
                        // above already produced their lines.
                        if (pReportData.Transactions[i].PaymentTypeID > 0 && !pReportData.Transactions[i].IsReFund && pReportData.Transactions[i].PaymentTypeID != 31)
                        {
                            // Payment type 20 without a positive InvoiceID is left to the
                            // payments-made passes.
                            if (pReportData.Transactions[i].PaymentTypeID == 20 && pReportData.Transactions[i].InvoiceID <= 0)
                                continue;
                            if (IsDeposit(pReportData.Transactions[i], pReportData.Balances.CloseDate))
                            {
                                // In summary mode, only the first deposit per GL code is used,
                                // since getBalances totals the whole GL code. Otherwise every
                                // deposit gets its own line and BUFFER only records codes.
                                if (SdlCache.ActiveVenue.PostPaymentsSummary && BUFFER.Contains(pReportData.Transactions[i].GLCode))
                                    continue;

                                // Reversals never produce a deposit line, in either mode.
                                if (pReportData.Transactions[i].IsReversal)
                                    continue;

                                BUFFER.Add(pReportData.Transactions[i].GLCode);

                                decimal lAmt = 0;
                                DateTime dateCreated;
                                List<AccountingTransStruct> TransAc = new List<AccountingTransStruct>();
                                // PostPaymentsSummary chooses between one total per GL code, dated
                                // at the report's close date, and one line per transaction with
                                // its own date and link.
                                if (SdlCache.ActiveVenue.PostPaymentsSummary)
                                {
                                    dateCreated = pReportData.Balances.CloseDate;
                                    // This getBalances overload returns only an amount and the
                                    // links. Deposit lines therefore carry no tax figures.
                                    getBalances(new BalanceStruct() { 
                                        Transactions = pReportData.Transactions,
                                        GLCode = pReportData.Transactions[i].GLCode,
                                        IsDeposit = true,
                                        ReconID = pReconID,
                                        AccountingType = pAccountingType,
                                        CloseDate = pReportData.Balances.CloseDate,
                                        IsLevies = false
                                    }, out lAmt, out TransAc);

                                        // there will always be a single instance of this... these are normal deposit payments...
                                }else
                                {
                                    // In per-transaction mode the link records the transaction's
                                    // RefundID, Amount and TransactionID. The line amount is the
                                    // raw transaction amount.
                                    dateCreated = pReportData.Transactions[i].CreatedDate;
                                    if (pReportData.Transactions[i].IsReversal || pReportData.Transactions[i].IsReFund) // Then created date is the effective date of the transaction effectivley...
                                        dateCreated = pReportData.Transactions[i].DateChanged;  // for refunds and reversals date created is auzfased onthe date that it was created...
                                    // since a refund or a reversal could have been made at a later...

                                    lAmt = pReportData.Transactions[i].Amount;

                                    // these are the origianl payments id -> the sales trans id... refund id -> transaction id...!!
                                    // deposits wont have invoice ids so we dont ned to futher filter things...
                                    TransAc.Add(new AccountingTransStruct()
                                    {
                                        RefundID = pReportData.Transactions[i].RefundID,
                                        Amount = pReportData.Transactions[i].Amount,
                                        TransactionID = pReportData.Transactions[i].TransactionID
                                    });
                                }

                                if (lAmt != 0)
                                {
                                    // Non-MYOB exports negate deposit amounts. For example, a 300
                                    // deposit posts as -300. MYOB keeps the sign.
                                    if (pAccountingType != ReportAccountingType.MYOB)
                                    {
                                        lAmt = lAmt * (-1);
                                    }

                                    // Deposit lines are flagged both IsDepositPayment and
                                    // IsPayment. IsPaymentMade is true only for payment type 20.
                                    lRetval.Add(new AccountingLineItem()
                                    {
                                        GLCode = pReportData.Transactions[i].GLCode,
                                        GLDescription = pReportData.Transactions[i].GLDescription,
                                        Debtor = pReportData.Balances.Debtor, 
                                        IsWriteOff = false,
                                        IsRefund = false,
                                        IsCreditNote = false,
                                        TransIds = TransAc,
                                        Amount = lAmt,
                                        IsDepositPayment = true,
                                        IsPaymentMade = pReportData.Transactions[i].PaymentTypeID == 20,
                                        IsPayment = true,
                                        DateCreated = dateCreated
                                    });
                                }
                            }
                        }
                    }
                }
                #endregion

                #region ... SALES PAYMENTS ...
                // This pass handles sales payments: the same payments as the deposits pass, but
                // those IsDeposit rejects. Together the two passes split each qualifying payment
                // by the report's close date.
                BUFFER = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)  // Then do the registered...
                    {
                        if (pAccountingType != ReportAccountingType.MYOB)
                        {
                            if (pReportData.Transactions[i].ReconID != pReconID && !pReportData.Transactions[i].IsReversal)
                                continue;
                        }

                        if (pReportData.Transactions[i].PaymentTypeID > 0 && !pReportData.Transactions[i].IsReFund && pReportData.Transactions[i].PaymentTypeID != 31)
                        {
                            // PastelSales reversals are never posted as sales payments. The
                            // refunds pass is the only place they can produce a line.
                            if (SdlCache.ActiveVenue.AccountingSystem == (int)VenueAccountingSystem.PastelSales && pReportData.Transactions[i].IsReversal) // On pastel we only want to post sales reversals of Refunds due to the way it works...
                                continue;
                            if (pReportData.Transactions[i].PaymentTypeID == 20 && pReportData.Transactions[i].InvoiceID <= 0)
                                continue;
                            // The negated IsDeposit test keeps a payment from appearing in both
                            // this pass and the deposits pass.
                            if (!IsDeposit(pReportData.Transactions[i], pReportData.Balances.CloseDate))
                            {
                                // As with deposits, summary mode uses only the first payment per
                                // GL code, and per-transaction mode posts every payment.
                                if (SdlCache.ActiveVenue.PostPaymentsSummary && BUFFER.Contains(pReportData.Transactions[i].GLCode))
                                    continue;

                                BUFFER.Add(pReportData.Transactions[i].GLCode);

                                decimal lAmt = 0;
                                decimal lTaxAmount = 0;
                                DateTime dateCreated;
                                List<AccountingTransStruct> TransAc = new List<AccountingTransStruct>();
                                if (SdlCache.ActiveVenue.PostPaymentsSummary)
                                {
                                    dateCreated = pReportData.Balances.CloseDate;
                                    // Summary mode asks getPaymentBalances for the GL code across
                                    // all taxes (AllTaxes true), outside payments made and not
                                    // invoiced. It uses the report's close date.
                                    getPaymentBalances(new BalanceStruct() {
                                        Transactions = pReportData.Transactions,
                                        GLCode = pReportData.Transactions[i].GLCode,
                                        IsDeposit = false,
                                        ReconID = pReconID,
                                        AccountingType = pAccountingType,
                                        CloseDate = pReportData.Balances.CloseDate,
                                        PaymentsMade = false,
                                        AllTaxes = true,
                                        Invoiced = false
                                    }, out lAmt, out lTaxAmount, out TransAc);
                                }
                                else
                                {
                                    // Per-transaction mode dates a reversal by DateChanged and any
                                    // other payment by CreatedDate.
                                    dateCreated = pReportData.Transactions[i].CreatedDate;
                                    if (pReportData.Transactions[i].IsReversal)
                                        dateCreated = pReportData.Transactions[i].DateChanged;

                                    lAmt = pReportData.Transactions[i].Amount;
                                    lTaxAmount = pReportData.Transactions[i].TaxAmount;

                                    TransAc.Add(new AccountingTransStruct()
                                    {
                                        RefundID = pReportData.Transactions[i].RefundID,
                                        Amount = pReportData.Transactions[i].Amount,
                                        TransactionID = pReportData.Transactions[i].TransactionID
                                    });
                                }

                                // Non-MYOB exports negate the amount, as in the deposits pass. The
                                // computed lTaxAmount is not set on the line item.
                                if (lAmt != 0)
                                {
                                    if (pAccountingType != ReportAccountingType.MYOB)
                                    {
                                        lAmt = lAmt * (-1);
                                    }

                                    lRetval.Add(new AccountingLineItem()
                                    {
                                        GLCode = pReportData.Transactions[i].GLCode,
                                        GLDescription = pReportData.Transactions[i].GLDescription,
                                        Debtor = pReportData.Balances.Debtor,
                                        IsWriteOff = false,
                                        IsRefund = false,
                                        IsCreditNote = false,
                                        TransIds = TransAc,
                                        Amount = lAmt,
                                        IsPaymentMade = pReportData.Transactions[i].PaymentTypeID == 20,
                                        IsPayment = true,
                                        DateCreated = dateCreated
                                    });
                                }
                            }
                        }
                    }
                }
                #endregion

                #region ... PAYMENTS MADE ... SALES
                // For MYOB exports only, this pass posts payment type 20 transactions without a
                // positive InvoiceID. It does not filter by ReconID.
                if (pAccountingType == ReportAccountingType.MYOB)
                {
                    BUFFER = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < pReportData.Transactions.Count; i++)  // Then do the registered...
                        {
                            if ( pReportData.Transactions[i].PaymentTypeID == 20 && pReportData.Transactions[i].InvoiceID <= 0  )
                            {
                                if (SdlCache.ActiveVenue.AccountingSystem == (int)VenueAccountingSystem.PastelSales && pReportData.Transactions[i].IsReversal) // On pastel we only want to post sales reversals of Refunds due to the way it works...
                                    continue;
                                // In summary mode, each GL code is totalled once per tax pair. In
                                // per-transaction mode, every type-20 payment without an invoice
                                // is posted.
                                if (SdlCache.ActiveVenue.PostPaymentsSummary && BUFFER.Contains(pReportData.Transactions[i].GLCode))
                                    continue;

                                BUFFER.Add(pReportData.Transactions[i].GLCode);

                                for (int x = 0; x < lTaxList.Count; x++)
                                {
                                    decimal iAmt = 0;
                                    decimal iTaxAmount = 0;
                                    DateTime dateCreated;

                                    List<AccountingTransStruct> TransAc = new List<AccountingTransStruct>();
                                    // Summary mode requests the GL code's payments-made total for
                                    // the current tax pair only (AllTaxes false, PaymentsMade
                                    // true). The line is dated at the report's close date.
                                    if (SdlCache.ActiveVenue.PostPaymentsSummary)
                                    {
                                        dateCreated = pReportData.Balances.CloseDate;
                                        getPaymentBalances(new BalanceStruct() { 
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[i].GLCode,
                                            IsExpenseType = false,
                                            ExcludeOthers = true,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            CloseDate = pReportData.Balances.CloseDate,
                                            Tax = lTaxList[x],
                                            PaymentsMade = true,
                                            AllTaxes = false,
                                            Invoiced = false
                                        }, out iAmt, out iTaxAmount, out TransAc);
                                    }
                                    else
                                    {
                                        // Per-transaction mode posts the transaction only under
                                        // the tax pair that matches its own TaxID and percentage.
                                        // So each transaction yields exactly one line, not one per
                                        // tax pair.
                                        if (pReportData.Transactions[i].TaxID != lTaxList[x].Key || pReportData.Transactions[i].TaxPercentage != lTaxList[x].Value)
                                            continue;

                                        dateCreated = pReportData.Transactions[i].CreatedDate;

                                        iAmt = pReportData.Transactions[i].Amount;
                                        iTaxAmount = pReportData.Transactions[i].TaxAmount;

                                        TransAc.Add(new AccountingTransStruct()
                                        {
                                            RefundID = pReportData.Transactions[i].RefundID,
                                            Amount = pReportData.Transactions[i].Amount,
                                            TransactionID = pReportData.Transactions[i].TransactionID
                                        });
                                    }

                                    // Keep going with the code...
                                    if (iAmt != 0)
                                    {
                                        // MYOB payments-made lines keep the sign from the
                                        // transaction or balance and set TaxPerc but not TaxID.
                                        lRetval.Add(new AccountingLineItem()
                                        {
                                            GLCode = pReportData.Transactions[i].GLCode,
                                            GLDescription = pReportData.Transactions[i].GLDescription,
                                            Debtor = pReportData.Balances.Debtor, 
                                            IsWriteOff = false,
                                            IsRefund = false,
                                            IsCreditNote = false,
                                            TransIds = TransAc, 
                                            Amount = iAmt,
                                            AmountExl = iAmt - iTaxAmount,
                                            TaxAmount = iTaxAmount,
                                            TaxPerc = lTaxList[x].Value,
                                            IsPaymentMade = true,
                                            IsPayment = true,
                                            DateCreated = dateCreated
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region ... PAYMENTS MADE ... RETURNS
                // For non-MYOB exports, this pass posts the same payments-made transactions as the
                // MYOB pass. It adds the recon filter and a forced sign flip.
                if (pAccountingType != ReportAccountingType.MYOB)
                {

                    BUFFER = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < pReportData.Transactions.Count; i++)  // Then do the registered...
                        {
                            // Transactions from other recons are skipped unless they are
                            // reversals.
                            if (pReportData.Transactions[i].ReconID != pReconID && !pReportData.Transactions[i].IsReversal)
                                continue;

                            if (pReportData.Transactions[i].PaymentTypeID == 20 && pReportData.Transactions[i].InvoiceID <= 0)
                            {
                                if (SdlCache.ActiveVenue.AccountingSystem == (int)VenueAccountingSystem.PastelSales && pReportData.Transactions[i].IsReversal) // On pastel we only want to post sales reversals of Refunds due to the way it works...
                                    continue;
                                if (SdlCache.ActiveVenue.PostPaymentsSummary && BUFFER.Contains(pReportData.Transactions[i].GLCode))
                                    continue;

                                BUFFER.Add(pReportData.Transactions[i].GLCode);

                                for (int x = 0; x < lTaxList.Count; x++)
                                {
                                    decimal iAmt = 0;
                                    decimal iTaxAmount = 0;
                                    DateTime dateCreated;

                                    List<AccountingTransStruct> TransAc = new List<AccountingTransStruct>();
                                    // This is the same summary-versus-per-transaction choice as
                                    // the MYOB payments-made pass, with the same
                                    // getPaymentBalances request.
                                    if (SdlCache.ActiveVenue.PostPaymentsSummary)
                                    {
                                        dateCreated = pReportData.Balances.CloseDate;
                                        getPaymentBalances(new BalanceStruct()
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[i].GLCode,
                                            IsExpenseType = false,
                                            ExcludeOthers = true,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            CloseDate = pReportData.Balances.CloseDate,
                                            Tax = lTaxList[x],
                                            PaymentsMade = true,
                                            AllTaxes = false,
                                            Invoiced = false
                                        }, out iAmt, out iTaxAmount, out TransAc);
                                    }
                                    else
                                    {
                                        // Only the tax pair matching the transaction's own tax
                                        // produces a line in per-transaction mode.
                                        if (pReportData.Transactions[i].TaxID != lTaxList[x].Key || pReportData.Transactions[i].TaxPercentage != lTaxList[x].Value)
                                            continue;

                                        dateCreated = pReportData.Transactions[i].CreatedDate;

                                        iAmt = pReportData.Transactions[i].Amount;
                                        iTaxAmount = pReportData.Transactions[i].TaxAmount;

                                        TransAc.Add(new AccountingTransStruct()
                                        {
                                            RefundID = pReportData.Transactions[i].RefundID,
                                            Amount = pReportData.Transactions[i].Amount,
                                            TransactionID = pReportData.Transactions[i].TransactionID
                                        });
                                    }

                                    // Keep going with the code...
                                    if (iAmt != 0)
                                    {
                                        // Every non-zero amount is negated here. For example, 120
                                        // with tax 15.65 becomes -120 and -15.65, giving AmountExl
                                        // -104.35.
                                        iAmt = -1 * iAmt;
                                        iTaxAmount = -1 * iTaxAmount;

                                        lRetval.Add(new AccountingLineItem()
                                        {
                                            GLCode = pReportData.Transactions[i].GLCode,
                                            GLDescription = pReportData.Transactions[i].GLDescription,
                                            Debtor = pReportData.Balances.Debtor, 
                                            IsWriteOff = false,
                                            IsRefund = false,
                                            IsCreditNote = false,
                                            TransIds = TransAc,
                                            Amount = iAmt,
                                            AmountExl = iAmt - iTaxAmount,
                                            TaxAmount = iTaxAmount,
                                            TaxPerc = lTaxList[x].Value,
                                            IsPaymentMade = true,
                                            IsPayment = true,
                                            DateCreated = dateCreated
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

            #endregion

            #region ... PROCESS OTHERS ... OTHER EXPENSES..
                // For MYOB exports only, this pass posts other expenses. These are expense-type
                // transactions not excluded from others, summarised through getBalances with
                // ExcludeOthers false.
                if (pAccountingType == ReportAccountingType.MYOB)
                {

                    BUFFER = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < pReportData.Transactions.Count; i++)  // Then do the registered...
                        {
                            // PaymentTypeID 31 is excluded. A refund passes only if it is expense
                            // type 24 or its GL code ends in " (Credit Note)". Every other
                            // expense-type transaction not flagged ExcludeFromOthers passes.
                            if (pReportData.Transactions[i].ExpenseTypeID > 0 && !pReportData.Transactions[i].ExcludeFromOthers && pReportData.Transactions[i].PaymentTypeID != 31 && !(pReportData.Transactions[i].IsReFund && pReportData.Transactions[i].ExpenseTypeID != 24 && !pReportData.Transactions[i].GLCode.EndsWith(" (Credit Note)")))
                            { // This criteria nullifies any expnese lines that are only cash returns or credit notes..
                                // it could bt that these are part of some other journal posting group...

                                if (!BUFFER.Contains(pReportData.Transactions[i].GLCode))
                                {
                                    // Expense types 6, 17, 18 and 19 are treated as payments here,
                                    // the same set the expense pass treats as payouts.
                                    var lPayment = pReportData.Transactions[i].ExpenseTypeID == 17 ||
                                        pReportData.Transactions[i].ExpenseTypeID == 19 ||
                                        pReportData.Transactions[i].ExpenseTypeID == 18 ||
                                        pReportData.Transactions[i].ExpenseTypeID == 6;

                                    // Payment GL codes are recorded in BUFFER only in summary
                                    // mode. Without summary, every payment transaction of a GL
                                    // code is posted separately.
                                    if(!lPayment || SdlCache.ActiveVenue.PostPaymentsSummary)
                                    BUFFER.Add(pReportData.Transactions[i].GLCode);

                                    for (int x = 0; x < lTaxList.Count; x++)
                                    {
                                        decimal iAmt = 0;
                                        decimal iTaxAmount = 0;
                                        List<AccountingTransStruct> TransAc = new List<AccountingTransStruct>();

                                        BalanceStruct allocationStrct = new BalanceStruct();
                                        // Non-payments, and payments in summary mode, get a
                                        // GL-code total per tax pair. Payments without summary
                                        // take the single transaction's own figures.
                                        if (!lPayment || SdlCache.ActiveVenue.PostPaymentsSummary)
                                        {
                                            allocationStrct = new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                IsExpenseType = pReportData.Transactions[i].ExpenseTypeID > 0,
                                                ExcludeOthers = false,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                Tax = lTaxList[x],
                                                IsCreditNotes = false
                                            };
                                            // The MapRevCentres argument is fixed to false, so
                                            // other-expense totals are never split by revenue
                                            // centre.
                                            getBalances(allocationStrct, out iAmt, out iTaxAmount, out TransAc, false);
                                        }
                                        else
                                        {
                                            // In per-transaction mode, only the tax pair matching
                                            // the transaction's own tax yields a line.
                                            // allocationStrct stays a default BalanceStruct on
                                            // this path.
                                            if (pReportData.Transactions[i].TaxID != lTaxList[x].Key || pReportData.Transactions[i].TaxPercentage != lTaxList[x].Value)
                                                continue;

                                            iAmt = pReportData.Transactions[i].Amount;
                                            iTaxAmount = pReportData.Transactions[i].TaxAmount;

                                            TransAc.Add(new AccountingTransStruct()
                                            {
                                                RefundID = pReportData.Transactions[i].RefundID,
                                                Amount = pReportData.Transactions[i].Amount,
                                                TransactionID = pReportData.Transactions[i].TransactionID
                                            });
                                        }

                                        if (iAmt != 0)
                                        {
                                            // A line counts as a credit note for expense type 24
                                            // or any GL code containing " (Credit Note)".
                                            // IsPayment and ExpenseTypeID come from the triggering
                                            // transaction.
                                            AccountingLineItem addItem = new AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                GLDescription = pReportData.Transactions[i].GLDescription,
                                                Debtor = pReportData.Balances.Debtor, 
                                                IsWriteOff = false,
                                                IsRefund = pReportData.Transactions[i].IsReFund,
                                                IsCreditNote = pReportData.Transactions[i].ExpenseTypeID == 24 || pReportData.Transactions[i].GLCode.Contains(" (Credit Note)"),
                                                TransIds = new List<AccountingTransStruct>(),
                                                Amount = iAmt,
                                                AmountExl = iAmt - iTaxAmount,
                                                TaxAmount = iTaxAmount,
                                                TaxPerc = lTaxList[x].Value,
                                                ExpenseTypeID = pReportData.Transactions[i].ExpenseTypeID,
                                                DateCreated = pReportData.Transactions[i].CreatedDate,
                                                TaxID = lTaxList[x].Key,
                                                IsAllocation = false,
                                                IsPayment = lPayment
                                            };

                                            // Credit notes get their links from
                                            // getCreditNoteTransactions. Payments get the TransAc
                                            // list from the balance or the transaction. All other
                                            // lines keep an empty TransIds list.
                                            if (addItem.IsCreditNote)
                                                addItem.TransIds.AddRange(getCreditNoteTransactions(allocationStrct, addItem));
                                            else if (addItem.IsPayment)
                                                addItem.TransIds = TransAc;

                                            // adjustAmountNegative returns the item to be added,
                                            // so the result must be reassigned before the item is
                                            // stored.
                                            addItem = adjustAmountNegative(pAccountingType, addItem);

                                            lRetval.Add(addItem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            #endregion
            }
            catch (Exception lEx)
            {
                // The error is logged against the active venue's ID. Nothing is rethrown, so
                // callers cannot tell a partial list from a complete one.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Errors, "", lEx);
            }
            // The list holds the line items of every pass that completed, in pass order: sales,
            // levies, returns, expenses, credit notes, refunds, deposits, payments, payments made
            // and others.
            return lRetval;
        }
    }
}
