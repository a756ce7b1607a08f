/*
 * Turns a flat list of folio transactions into mTransactions, a list of display rows that each
 * carry one or more source transactions and, for charges, running levy and tax totals. The layout
 * depends on mTransView. The first-transaction view gives one row per transaction. The quote view
 * groups section by section under the active venue's invoice settings. The full view groups
 * packages, POS items, products, levies, payments and expenses. Each group takes an anchor at
 * index x, scans forward from x for lines that share its key, and passes the members to
 * packDispInfo. Group data is loaded first when the reservation has a group folio, and rows are
 * sorted last when mDoSort is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    public partial class SdhTransactionLayout
    {
        /// <summary>
        /// Rebuilds mTransactions from pTranArr on every call. The order of pTranArr matters: every
        /// inner scan starts at its anchor, so a line that comes before the anchor is never added
        /// to that anchor's row. pIsQuote is only passed on to the two standard-summary setup
        /// calls. If mTransView matches none of the three views, the list stays empty, and it is
        /// still sorted when mDoSort is set.
        /// </summary>
        public async System.Threading.Tasks.Task packTransactions(List<SdhTransactionModel> pTranArr, bool pIsQuote = false)
        {
            try
            {
                // The await completes before any row is built, so the group load always comes
                // before packing. A null mRes, or a GroupReservationFolio of zero or less, skips
                // the load entirely.
                if (mRes != null && mRes.GroupReservationFolio > 0)
                {
                    await loadGroup(mRes.GroupReservationFolio);
                }

                // One Info variable is reused for every row. Each group follows the same steps:
                // set Info.mTransacts to the group's list, pass that list into packDispInfo, which
                // reassigns Info through its out parameter, then add Info to mTransactions.
                sTransDispInfo Info = new sTransDispInfo();
                
                // A new list on each call, so rows built by an earlier call never appear in this
                // one.
                mTransactions = new List<sTransDispInfo>();

                #region First Transaction Only

                // First-transaction view: no grouping and no levy gathering. Each transaction
                // becomes its own row, in pTranArr order, with zero passed for both the levy and
                // the tax totals.
                if (mTransView == TransactionViewConsts.FIRST_TRAN_ONLY)
                {
                    foreach (var Tran in pTranArr)
                    {
                        // The single-member list is stored on Info first because that same list is
                        // the argument packDispInfo builds the row from.
                        Info.mTransacts = new List<SdhTransactionModel> { Tran };
                        packDispInfo(out Info, Tran, Info.mTransacts, false, 0, 0);
                        mTransactions.Add(Info);
                    }
                }
                #endregion

                #region Quote Up Only
                else if (mTransView == TransactionViewConsts.QUOTE_UP_ONLY)
                {
                    List<SdhTransactionModel> LevyTrans = new List<SdhTransactionModel>();
                    // Despite its name, this holds every transaction whose LevyID is zero or less.
                    // The final catch-all pass of the quote view uses it to find such lines that
                    // no section placed in a row. The empty list created on the line above is
                    // replaced straight away.
                    LevyTrans = pTranArr.Where(T => T.LevyID <= 0).ToList();

                    // With standard summary on, the summary setup for packages and then
                    // accommodation runs before any grouping. The package grouping and the
                    // accommodation section below are then skipped whenever either
                    // mAccStandardSummaryAccomListCheck or mAccStandardSummaryPackageListCheck is
                    // set. POS, non-accommodation, levy, payment and expense grouping still run.
                    if (SdlCache.ActiveVenue.InvoiceStandardSummary)
                    {
                        doInvoiceSetupSummaryPackages(pTranArr, pIsQuote);
                        doInvoiceSetupSummaryAccom(pTranArr, pIsQuote);
                    }

                    // Running levy and tax totals passed by ref to getTotalLevies. Sections reset
                    // them before starting a group so that one row's totals do not include another
                    // row's amounts.
                    decimal newLevies = 0, newTaxes = 0;

                    #region Packages
                    // A single pass over anchors. For each x, package grouping is tried first and
                    // POS grouping second, so one anchor can start both a package row and a POS
                    // row if it qualifies for both.
                    for (int x = 0; x < pTranArr.Count; x++)
                    {
                        //This has to stay in unless we get bigger lists from the server.
                        if (SdlCache.ActiveVenue.InvoiceStandardSummary && (mAccStandardSummaryAccomListCheck || mAccStandardSummaryPackageListCheck))
                        {
                            //we've done this already
                        }
                        else
                        {
                            #region Summarise Packages

                            // Package grouping runs when the venue summarises packages or
                            // mExtrasToBeCharged is set. The anchor must also be a package per
                            // SdhRateName.IsPackage, and transactionExist must return false for
                            // its id.
                            if (SdlCache.ActiveVenue.InvoiceSummarisePackages || mExtrasToBeCharged)
                            {
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) && transactionExist(pTranArr[x].TransactionID) == false)
                                {
                                    #region Exclude Levies from packages

                                    // When the venue excludes levies from packages and the anchor
                                    // is a levy line, levy lines get a row of their own per levy.
                                    // Members must share the anchor's PackageID, pass
                                    // checkReservationID against its ReservationID, and share its
                                    // AccountID, ContactID and LevyID.
                                    if (SdlCache.ActiveVenue.InvoiceExclLevyFromPackage && pTranArr[x].LevyID > 0)
                                    {
                                        Info.mTransacts = new List<SdhTransactionModel>();
                                        // The scan starts at the anchor itself, so the anchor is
                                        // its own first candidate and earlier lines are never
                                        // reconsidered.
                                        for (int y = x; y < pTranArr.Count; y++)
                                        {
                                            if (pTranArr[y].PackageID == pTranArr[x].PackageID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                            {
                                                // With InvoiceSummarisePackagesByReservation on, a
                                                // levy member must also share the anchor's
                                                // OriginalReservationID. Without it, LevyID is the
                                                // only extra match on top of the shared package key.
                                                if (SdlCache.ActiveVenue.InvoiceSummarisePackagesByReservation)
                                                {
                                                    if (pTranArr[y].OriginalReservationID == pTranArr[x].OriginalReservationID && pTranArr[y].LevyID == pTranArr[x].LevyID)
                                                    {
                                                        Info.mTransacts.Add(pTranArr[y]);
                                                    }
                                                }
                                                else
                                                {
                                                    if (pTranArr[y].LevyID == pTranArr[x].LevyID)
                                                    {
                                                        Info.mTransacts.Add(pTranArr[y]);
                                                    }
                                                }
                                            }
                                        }

                                        // An empty member list adds no row.
                                        if (Info.mTransacts.Count >= 1)
                                        {
                                            packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                            mTransactions.Add(Info);
                                        }
                                    }
                                    #endregion

                                    #region Include Levies in packages
                                    else
                                    {

                                        // Totals restart for each combined package group, so the
                                        // levies and taxes collected in the scan below belong to
                                        // this package row only.
                                        newLevies = 0;
                                        newTaxes = 0;

                                        Info.mTransacts = new List<SdhTransactionModel>();
                                        for (int y = x; y < pTranArr.Count; y++)
                                        {


                                            // Three grouping rules, tried in order: by pax, then
                                            // by day, then by package alone. If the venue has both
                                            // the by-pax and the by-day settings on, by-pax wins
                                            // and the date is ignored.
                                            if (SdlCache.ActiveVenue.InvoiceSummarisePackagesByPax)
                                            {
                                                // Because && binds tighter than ||, a candidate
                                                // matches when it shares the anchor's package,
                                                // reservation, account and contact, and either all
                                                // four pax counts are zero or at least one non-zero
                                                // count equals the anchor's. Example: for an anchor
                                                // with Adults 2 and Child1 1, a candidate with
                                                // Adults 2 and Child1 0 joins through Adults. One
                                                // with Adults 3 and Child1 2 does not join, and one
                                                // with all counts 0 always joins.
                                                if (pTranArr[y].PackageID == pTranArr[x].PackageID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID &&
                                                (pTranArr[y].Adults == 0 && pTranArr[y].Child1 == 0 && pTranArr[y].Child2 == 0 && pTranArr[y].Child3 == 0 || (

                                                pTranArr[y].Adults != 0 && pTranArr[y].Adults == pTranArr[x].Adults ||
                                                pTranArr[y].Child1 != 0 && pTranArr[y].Child1 == pTranArr[x].Child1 ||
                                                pTranArr[y].Child2 != 0 && pTranArr[y].Child2 == pTranArr[x].Child2 ||
                                                pTranArr[y].Child3 != 0 && pTranArr[y].Child3 == pTranArr[x].Child3)))
                                                {
                                                    // A levy member adds to the group's running levy and
                                                    // tax totals through getTotalLevies before it is
                                                    // appended to the row.
                                                    if (pTranArr[y].LevyID > 0)
                                                    {
                                                        getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                    }
                                                    else if (SdlCache.ActiveVenue.InvoiceExclLevyFromPackage && pTranArr[y].LevyID > 0)
                                                    {
                                                        continue;
                                                    }
                                                    
                                                    Info.mTransacts.Add(pTranArr[y]);
                                                }
                                            }
                                            else if (SdlCache.ActiveVenue.InvoiceSummarisePackagesByDay)
                                            {

                                                // By-day grouping splits one package across calendar
                                                // days. A member first needs the anchor's package
                                                // and reservation. It then needs the same
                                                // DateEffective date, compared through .Date so the
                                                // time of day is ignored, plus the same account and
                                                // contact.
                                                if (pTranArr[y].PackageID == pTranArr[x].PackageID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false))
                                                {
                                                    if (pTranArr[y].DateEffective.Date == pTranArr[x].DateEffective.Date && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                                    {
                                                        // With by-reservation also on, members must share
                                                        // the anchor's OriginalReservationID as well, so
                                                        // lines from different original reservations fall
                                                        // into separate rows even on the same day.
                                                        if (SdlCache.ActiveVenue.InvoiceSummarisePackagesByReservation)
                                                        {
                                                            if (pTranArr[y].OriginalReservationID == pTranArr[x].OriginalReservationID)
                                                            {
                                                                if (pTranArr[y].LevyID > 0)
                                                                {
                                                                    getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                                }
                                                                else if (SdlCache.ActiveVenue.InvoiceExclLevyFromPackage && pTranArr[y].LevyID > 0)
                                                                {
                                                                    continue;
                                                                }
                                                                Info.mTransacts.Add(pTranArr[y]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (pTranArr[y].LevyID > 0)
                                                            {
                                                                getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                            }
                                                            else if (SdlCache.ActiveVenue.InvoiceExclLevyFromPackage && pTranArr[y].LevyID > 0)
                                                            {
                                                                continue;
                                                            }
                                                            Info.mTransacts.Add(pTranArr[y]);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Default package grouping ignores date and pax. It
                                                // makes one row per package, reservation, account
                                                // and contact, split further by
                                                // OriginalReservationID when by-reservation is on.
                                                if (pTranArr[y].PackageID == pTranArr[x].PackageID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                                {
                                                    if (SdlCache.ActiveVenue.InvoiceSummarisePackagesByReservation)
                                                    {
                                                        if (pTranArr[y].OriginalReservationID == pTranArr[x].OriginalReservationID)
                                                        {
                                                            if (pTranArr[y].LevyID > 0)
                                                            {
                                                                getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                            }
                                                            else if (SdlCache.ActiveVenue.InvoiceExclLevyFromPackage && pTranArr[y].LevyID > 0)
                                                            {
                                                                continue;
                                                            }
                                                            Info.mTransacts.Add(pTranArr[y]);
                                                        }
                                                    }
                                                    else
                                                    {


                                                        // In this branch getTotalLevies is called for every
                                                        // member, with no LevyID test first, before the
                                                        // member is appended.
                                                        getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                        Info.mTransacts.Add(pTranArr[y]);
                                                    }
                                                }
                                            }
                                        }
                                        if (Info.mTransacts.Count >= 1)
                                        {
                                            // Only this combined package group passes true as the
                                            // fourth argument. The levy-only package rows above,
                                            // and every other quote-view row, pass false.
                                            packDispInfo(out Info, pTranArr[x], Info.mTransacts, true, newLevies, newTaxes);
                                            mTransactions.Add(Info);
                                        }
                                    }
                                    #endregion
                                }
                            }
                            #endregion
                        }

                        #region POS Summarise

                        // Totals are reset before the POS group of this same anchor, so anything
                        // the package branch gathered is not carried into it.
                        newLevies = 0;
                        newTaxes = 0;

                        // POS grouping applies when the venue summarises POS transactions,
                        // isPosTransaction accepts the anchor, and transactionExist returns false
                        // for the anchor's id.
                        if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans && isPosTransaction(pTranArr[x]) && !transactionExist(pTranArr[x].TransactionID))
                        {
                            // Read as: not a package, or (packages not summarised and standard
                            // summary off). A POS line that is a package is therefore left out of
                            // POS grouping whenever either package setting is on.
                            if (!SdhRateName.IsPackage(pTranArr[x].PackageID) || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                            {
                                Info.mTransacts = new List<SdhTransactionModel>();

                                for (int y = x; y < pTranArr.Count; y++)
                                {
                                    // Only non-payment lines (PaymentTypeID zero or less) join a
                                    // POS group. POS payments are handled in the payments section,
                                    // which admits them when transactionExist returns false.
                                    if (pTranArr[y].PaymentTypeID <= 0)
                                    {
                                        if (SdhRateName.IsPackage(pTranArr[y].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                                        {
                                            // A member must be paired with the anchor by
                                            // matchingPOSTrans and must share its reservation,
                                            // account and contact. The transactionExist test just
                                            // below keeps a line that is already in a row from
                                            // being listed a second time.
                                            if (matchingPOSTrans(pTranArr[y], pTranArr[x]) && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                            {
                                                getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                if (transactionExist(pTranArr[y].TransactionID) == false)
                                                {
                                                    Info.mTransacts.Add(pTranArr[y]);
                                                }
                                            }
                                        }
                                    }
                                }

                                // The list is checked for null and for being empty; either case
                                // adds no row.
                                if (Info.mTransacts != null && Info.mTransacts.Count > 0)
                                {
                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                    mTransactions.Add(Info);
                                }
                                
                            }
                        }

                        #endregion
                    }
                    #endregion

                    //This has to stay in unless we get bigger lists from the server.
                    if (SdlCache.ActiveVenue.InvoiceStandardSummary && (mAccStandardSummaryAccomListCheck || mAccStandardSummaryPackageListCheck))
                    {

                    }
                    else
                    {

                        #region Accommodation

                        // Accommodation section: anchors are lines with a ProductID above zero
                        // that SdhProduct.IsNonAccommodation rejects. Summarised package lines are
                        // excluded, and so are POS lines when POS summarising is on.
                        newLevies = 0;
                        newTaxes = 0;

                        #region Summarise Per Day
                        // The grouping key depends on InvoiceSummariseAcc. A value that matches no
                        // case builds no accommodation rows here; those lines then get single rows
                        // from the final catch-all pass if their LevyID is zero or less.
                        switch (SdlCache.ActiveVenue.InvoiceSummariseAcc)
                        {
                            case (int)SummariseAccConsts.PerDay:
                                for (int x = 0; x < pTranArr.Count; x++)
                                {
                                    // Unlike the non-accommodation section, this package filter
                                    // has no standard summary term: a package line can still be an
                                    // anchor here whenever InvoiceSummarisePackages is off.
                                    if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false)
                                    {
                                        if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false)
                                        {
                                            if (pTranArr[x].ProductID > 0 && SdhProduct.IsNonAccommodation(pTranArr[x].ProductID) == false)
                                            {
                                                newLevies = 0;
                                                newTaxes = 0;

                                                // Products that mayBeSummarised rejects are never
                                                // grouped. Each becomes a single row with its own
                                                // levy totals through the else branch.
                                                if (mayBeSummarised(pTranArr[x].ProductID))
                                                {
                                                    // The guard passes the same fields the scan groups
                                                    // on: product, package, DateEffective, reservation,
                                                    // account, contact and the unit price from
                                                    // getUnitPriceFromAmount. Only an anchor for which
                                                    // productExist returns false starts a new group.
                                                    if (productExist(pTranArr[x].ProductID, pTranArr[x].PackageID, pTranArr[x].DateEffective, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, getUnitPriceFromAmount(pTranArr[x])) == false)
                                                    {
                                                        Info.mTransacts = new List<SdhTransactionModel>();
                                                        for (int y = x; y < pTranArr.Count; y++)
                                                        {

                                                            // Members go through the same package and POS
                                                            // filters as the anchor, so an accommodation row
                                                            // never takes in a summarised package line or a
                                                            // summarised POS line.
                                                            if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && SdlCache.ActiveVenue.InvoiceSummarisePackages != false) continue;

                                                            if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans != false && isPosTransaction(pTranArr[y]))
                                                            {
                                                                continue;
                                                            }
                                                            if (pTranArr[y].ProductID == pTranArr[x].ProductID)
                                                            {
                                                                // Per-day key: same product, same DateEffective
                                                                // calendar day, reservation, account, contact and
                                                                // unit price. Example: three lines of one product,
                                                                // two on the same day at 120 and one on the next day
                                                                // at 120, give two rows: one with two members and
                                                                // one with one member.
                                                                if (pTranArr[y].DateEffective.Date == pTranArr[x].DateEffective.Date && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && getUnitPriceFromAmount(pTranArr[y]) == getUnitPriceFromAmount(pTranArr[x]))
                                                                {
                                                                    getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                                    Info.mTransacts.Add(pTranArr[y]);
                                                                }
                                                            }
                                                        }
                                                        packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                        mTransactions.Add(Info);
                                                    }
                                                }
                                                else
                                                {
                                                    // Single-row path: the line's own levies are
                                                    // totalled into the freshly reset values, and then
                                                    // the line is packed alone.
                                                    getTotalLevies(pTranArr[x].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                    Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                    mTransactions.Add(Info);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            #endregion

                            #region Summarise Per Reservation
                            // Per reservation and per transaction share this code. There is no
                            // date in the key, so every line of one product at one unit price for
                            // a reservation, account and contact folds into a single row.
                            case (int)SummariseAccConsts.PerReservation:
                            case (int)SummariseAccConsts.PerTransaction:
                                // TransactionIDs this case has already placed in a row. The scan
                                // skips them, so no transaction joins two rows here, even when
                                // compareProductIDs matches it against more than one anchor.
                                List<int> productsDone = new List<int>();
                                for (int x = 0; x < pTranArr.Count; x++)
                                {
                                    if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false)
                                    {
                                        if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false)
                                        {
                                            if (pTranArr[x].ProductID > 0 && SdhProduct.IsNonAccommodation(pTranArr[x].ProductID) == false)
                                            {
                                                newLevies = 0;
                                                newTaxes = 0;

                                                if (mayBeSummarised(pTranArr[x].ProductID))
                                                {
                                                    // The guard leaves out the date, in line with the
                                                    // dateless key the scan uses.
                                                    if (productExist(pTranArr[x].ProductID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, getUnitPriceFromAmount(pTranArr[x])) == false)
                                                    {
                                                        Info.mTransacts = new List<SdhTransactionModel>();
                                                        for (int y = x; y < pTranArr.Count; y++)
                                                        {
                                                            if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && SdlCache.ActiveVenue.InvoiceSummarisePackages != false) continue;

                                                            if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans != false && isPosTransaction(pTranArr[y]))
                                                            {
                                                                continue;
                                                            }
                                                            // Product matching here goes through
                                                            // compareProductIDs, not the plain equality the
                                                            // per-day case uses.
                                                            if (compareProductIDs(pTranArr[y].ProductID, pTranArr[x].ProductID))
                                                            {
                                                                if (checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && getUnitPriceFromAmount(pTranArr[y]) == getUnitPriceFromAmount(pTranArr[x]) && !productsDone.Contains(pTranArr[y].TransactionID))
                                                                {
                                                                    getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                                    Info.mTransacts.Add(pTranArr[y]);
                                                                    productsDone.Add(pTranArr[y].TransactionID);
                                                                }
                                                            }
                                                        }
                                                        // A row is added only when at least one member was
                                                        // collected. Members already recorded in
                                                        // productsDone are not collected again.
                                                        if (Info.mTransacts.Count > 0)
                                                        {
                                                            packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                            mTransactions.Add(Info);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    getTotalLevies(pTranArr[x].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                    Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                    mTransactions.Add(Info);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            #endregion

                            #region Summarise Per Product
                            // Per product: the key drops both the date and the unit price, so
                            // every line of a product for one reservation, account and contact
                            // goes into one row whatever its price.
                            case (int)SummariseAccConsts.PerProduct:
                                for (int x = 0; x < pTranArr.Count; x++)
                                {
                                    if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false)
                                    {
                                        if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false)
                                        {
                                            if (pTranArr[x].ProductID > 0 && SdhProduct.IsNonAccommodation(pTranArr[x].ProductID) == false)
                                            {
                                                newLevies = 0;
                                                newTaxes = 0;

                                                if (mayBeSummarised(pTranArr[x].ProductID))
                                                {
                                                    // The guard leaves out the unit price as well, in
                                                    // line with the scan's key.
                                                    if (productExist(pTranArr[x].ProductID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID) == false)
                                                    {
                                                        Info.mTransacts = new List<SdhTransactionModel>();
                                                        for (int y = x; y < pTranArr.Count; y++)
                                                        {

                                                            if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && SdlCache.ActiveVenue.InvoiceSummarisePackages != false)
                                                            {
                                                                continue;
                                                            }

                                                            if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans != false && isPosTransaction(pTranArr[y]))
                                                            {
                                                                continue;
                                                            }
                                                            if (compareProductIDs(pTranArr[y].ProductID, pTranArr[x].ProductID))
                                                            {
                                                                if (checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                                                {
                                                                    getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                                    Info.mTransacts.Add(pTranArr[y]);
                                                                }
                                                            }
                                                        }
                                                        packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                        mTransactions.Add(Info);
                                                    }
                                                }
                                                else
                                                {
                                                    getTotalLevies(pTranArr[x].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                    Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                    mTransactions.Add(Info);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            #endregion

                            #region Do Not Summarise
                            case (int)SummariseAccConsts.DoNotSummarise:
                                #region Summarise all - no date
                                // Do-not-summarise still builds one combined row. The first
                                // summarisable accommodation anchor collects every summarisable
                                // accommodation line after it that shares its reservation, account
                                // and contact. The flag then stops any later summarisable anchor
                                // from building another row, so such lines for a different
                                // reservation, account or contact get no row here and are left to
                                // the final catch-all pass.
                                bool SummarisedAll = false;

                                for (int x = 0; x < pTranArr.Count; x++)
                                {
                                    if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false)
                                    {
                                        if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false)
                                        {
                                            if (pTranArr[x].ProductID > 0 && SdhProduct.IsNonAccommodation(pTranArr[x].ProductID) == false)
                                            {
                                                newLevies = 0;
                                                newTaxes = 0;

                                                if (mayBeSummarised(pTranArr[x].ProductID))
                                                {
                                                    if (SummarisedAll == false)
                                                    {
                                                        SummarisedAll = true;
                                                        Info.mTransacts = new List<SdhTransactionModel>();
                                                        for (int y = x; y < pTranArr.Count; y++)
                                                        {
                                                            // Each member is tested as accommodation itself,
                                                            // because this scan does not match on product.
                                                            if (pTranArr[y].ProductID > 0 && SdhProduct.IsNonAccommodation(pTranArr[y].ProductID) == false)
                                                            {
                                                                if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && SdlCache.ActiveVenue.InvoiceSummarisePackages != false)
                                                                {
                                                                    continue;
                                                                }

                                                                if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans != false && isPosTransaction(pTranArr[y]))
                                                                {
                                                                    continue;
                                                                }
                                                                // Only summarisable products join the combined row.
                                                                // Others get single rows through the else branch
                                                                // when they come up as anchors.
                                                                if (mayBeSummarised(pTranArr[y].ProductID))
                                                                {
                                                                    if (checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                                                    {
                                                                        getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                                        Info.mTransacts.Add(pTranArr[y]);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                        mTransactions.Add(Info);
                                                    }
                                                }
                                                else
                                                {
                                                    getTotalLevies(pTranArr[x].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                    Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                    mTransactions.Add(Info);
                                                }
                                            }
                                        }
                                    }
                                }
                                #endregion
                                break;
                            #endregion

                            #region Summarise Per Rate Type
                            // Per rate type: no grouping. Every charge line that is neither a
                            // payment nor an expense, and has either no product or an
                            // accommodation product, gets its own row with its own levy totals.
                            case (int)SummariseAccConsts.PerRateType:
                                for (int x = 0; x < pTranArr.Count; x++)
                                {
                                    if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false)
                                    {
                                        if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false)
                                        {
                                            if (pTranArr[x].PaymentTypeID <= 0 && pTranArr[x].ExpenseTypeID <= 0)
                                            {
                                                // A ProductID of zero or less passes this test, so
                                                // in this mode charges without a product appear in
                                                // the accommodation section. IsNonAccommodation is
                                                // only called for positive ids.
                                                if (pTranArr[x].ProductID <= 0 || SdhProduct.IsNonAccommodation(pTranArr[x].ProductID) == false)
                                                {
                                                    newLevies = 0;
                                                    newTaxes = 0;
                                                    getTotalLevies(pTranArr[x].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                    Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                    mTransactions.Add(Info);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Values not listed add no accommodation rows.
                            default:
                                break;
                                #endregion
                        }

                        #endregion
                    }

                    #region non accommodation
                    // The non-accommodation section mirrors the accommodation cases. It is keyed
                    // on InvoiceSummariseNonAcc and takes products that
                    // SdhProduct.IsNonAccommodation accepts.
                    newLevies = 0;
                    newTaxes = 0;

                    //Summarise Non Accommodation
                    switch (SdlCache.ActiveVenue.InvoiceSummariseNonAcc)
                    {
                        #region Summarise Per Day
                        case (int)SummariseAccConsts.PerDay:
                            for (int x = 0; x < pTranArr.Count; x++)
                            {
                                // Read as: not a package, or (packages not summarised and standard
                                // summary off). Example: a package line with
                                // InvoiceSummarisePackages off but InvoiceStandardSummary on is
                                // not an anchor here.
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                                {
                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false)
                                    {
                                        if (pTranArr[x].ProductID > 0 && SdhProduct.IsNonAccommodation(pTranArr[x].ProductID))
                                        {
                                            newLevies = 0;
                                            newTaxes = 0;

                                            if (mayBeSummarised(pTranArr[x].ProductID))
                                            {
                                                if (productExist(pTranArr[x].ProductID, pTranArr[x].PackageID, pTranArr[x].DateEffective, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, getUnitPriceFromAmount(pTranArr[x])) == false)
                                                {
                                                    Info.mTransacts = new List<SdhTransactionModel>();
                                                    for (int y = x; y < pTranArr.Count; y++)
                                                    {

                                                        // The member skip test is the exact complement of
                                                        // the anchor's package filter, so anchors and
                                                        // members follow the same package rule.
                                                        if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && (SdlCache.ActiveVenue.InvoiceSummarisePackages != false || SdlCache.ActiveVenue.InvoiceStandardSummary))
                                                        {
                                                            continue;
                                                        }

                                                        if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans != false && isPosTransaction(pTranArr[y]))
                                                        {
                                                            continue;
                                                        }
                                                        if (pTranArr[y].ProductID == pTranArr[x].ProductID)
                                                        {
                                                            // Same per-day key as for accommodation:
                                                            // DateEffective day, reservation, account, contact
                                                            // and the unit price from getUnitPriceFromAmount.
                                                            if (pTranArr[y].DateEffective.Date == pTranArr[x].DateEffective.Date && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && getUnitPriceFromAmount(pTranArr[y]) == getUnitPriceFromAmount(pTranArr[x]))
                                                            {
                                                                getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                                Info.mTransacts.Add(pTranArr[y]);
                                                            }
                                                        }
                                                    }
                                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                    mTransactions.Add(Info);
                                                }
                                            }
                                            else
                                            {
                                                newLevies = 0;
                                                newTaxes = 0;
                                                getTotalLevies(pTranArr[x].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                mTransactions.Add(Info);
                                            }
                                        }
                                    }
                                }
                            }

                            break;
                        #endregion
                        #region Summarise Per Reservation
                        // Per reservation and per transaction: product through compareProductIDs,
                        // reservation, account, contact and unit price, with no date. This section
                        // keeps no productsDone list, so only the productExist guard decides which
                        // anchors start rows.
                        case (int)SummariseAccConsts.PerReservation:
                        case (int)SummariseAccConsts.PerTransaction:
                            for (int x = 0; x < pTranArr.Count; x++)
                            {
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                                {
                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false)
                                    {
                                        if (pTranArr[x].ProductID > 0 && SdhProduct.IsNonAccommodation(pTranArr[x].ProductID))
                                        {
                                            newLevies = 0;
                                            newTaxes = 0;

                                            if (mayBeSummarised(pTranArr[x].ProductID))
                                            {
                                                if (productExist(pTranArr[x].ProductID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, getUnitPriceFromAmount(pTranArr[x])) == false)
                                                {
                                                    Info.mTransacts = new List<SdhTransactionModel>();
                                                    for (int y = x; y < pTranArr.Count; y++)
                                                    {

                                                        if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && (SdlCache.ActiveVenue.InvoiceSummarisePackages != false || SdlCache.ActiveVenue.InvoiceStandardSummary))
                                                            continue;

                                                        if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans != false && isPosTransaction(pTranArr[y]))
                                                        {
                                                            continue;
                                                        }
                                                        if (compareProductIDs(pTranArr[y].ProductID, pTranArr[x].ProductID))
                                                        {
                                                            if (checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && getUnitPriceFromAmount(pTranArr[y]) == getUnitPriceFromAmount(pTranArr[x]))
                                                            {
                                                                getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                                Info.mTransacts.Add(pTranArr[y]);
                                                            }
                                                        }
                                                    }
                                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                    mTransactions.Add(Info);
                                                }
                                            }
                                            else
                                            {
                                                getTotalLevies(pTranArr[x].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                mTransactions.Add(Info);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        #endregion
                        #region Summarise Per Product
                        // Per product: one row per product, reservation, account and contact,
                        // whatever the date or price.
                        case (int)SummariseAccConsts.PerProduct:
                            for (int x = 0; x < pTranArr.Count; x++)
                            {
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                                {
                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false)
                                    {
                                        if (pTranArr[x].ProductID > 0 && SdhProduct.IsNonAccommodation(pTranArr[x].ProductID))
                                        {
                                            newLevies = 0;
                                            newTaxes = 0;

                                            if (mayBeSummarised(pTranArr[x].ProductID))
                                            {
                                                if (productExist(pTranArr[x].ProductID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID) == false)
                                                {
                                                    Info.mTransacts = new List<SdhTransactionModel>();
                                                    for (int y = x; y < pTranArr.Count; y++)
                                                    {

                                                        if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && (SdlCache.ActiveVenue.InvoiceSummarisePackages != false || SdlCache.ActiveVenue.InvoiceStandardSummary))
                                                        {
                                                            continue;
                                                        }

                                                        if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans != false && isPosTransaction(pTranArr[y]))
                                                        {
                                                            continue;
                                                        }
                                                        if (compareProductIDs(pTranArr[y].ProductID, pTranArr[x].ProductID))
                                                        {
                                                            if (checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                                            {
                                                                getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                                Info.mTransacts.Add(pTranArr[y]);
                                                            }
                                                        }
                                                    }
                                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                    mTransactions.Add(Info);
                                                }
                                            }
                                            else
                                            {
                                                getTotalLevies(pTranArr[x].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                mTransactions.Add(Info);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        #endregion
                        #region Do Not Summarise
                        case (int)SummariseAccConsts.DoNotSummarise:
                            //Summarise all - no date
                            bool summarisedAll = false;

                            // This combined non-accommodation row has its own flag, separate from
                            // the accommodation one. It holds every summarisable non-accommodation
                            // line that shares the first anchor's reservation, account and
                            // contact, and later summarisable anchors start no further row.
                            for (int x = 0; x < pTranArr.Count; x++)
                            {
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                                {
                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false)
                                    {
                                        if (pTranArr[x].ProductID > 0 && SdhProduct.IsNonAccommodation(pTranArr[x].ProductID))
                                        {
                                            newLevies = 0;
                                            newTaxes = 0;

                                            if (mayBeSummarised(pTranArr[x].ProductID))
                                            {
                                                if (summarisedAll == false)
                                                {
                                                    summarisedAll = true;
                                                    Info.mTransacts = new List<SdhTransactionModel>();
                                                    for (int y = x; y < pTranArr.Count; y++)
                                                    {
                                                        // Each member is tested as non-accommodation itself,
                                                        // because no product match is required.
                                                        if (pTranArr[y].ProductID > 0 && SdhProduct.IsNonAccommodation(pTranArr[y].ProductID))
                                                        {
                                                            if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && (SdlCache.ActiveVenue.InvoiceSummarisePackages != false || SdlCache.ActiveVenue.InvoiceStandardSummary))
                                                                continue;

                                                            if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans != false && isPosTransaction(pTranArr[y]))
                                                            {
                                                                continue;
                                                            }
                                                            if (mayBeSummarised(pTranArr[y].ProductID))
                                                            {
                                                                if (checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                                                {
                                                                    getTotalLevies(pTranArr[y].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                                    Info.mTransacts.Add(pTranArr[y]);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                    mTransactions.Add(Info);
                                                }
                                            }
                                            else
                                            {
                                                getTotalLevies(pTranArr[x].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                mTransactions.Add(Info);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        #endregion
                        #region Summarise Per Rate Type
                        case (int)SummariseAccConsts.PerRateType:
                            for (int x = 0; x < pTranArr.Count; x++)
                            {
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                                {
                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false)
                                    {
                                        // Per rate type: every non-accommodation product line that
                                        // is neither a payment nor an expense gets its own row
                                        // with its levy totals.
                                        if (pTranArr[x].PaymentTypeID <= 0 && pTranArr[x].ExpenseTypeID <= 0 && pTranArr[x].ProductID > 0)
                                        {
                                            if (pTranArr[x].ProductID <= 0 || SdhProduct.IsNonAccommodation(pTranArr[x].ProductID))
                                            {
                                                newLevies = 0;
                                                newTaxes = 0;
                                                getTotalLevies(pTranArr[x].TransactionID, pTranArr, ref newLevies, ref newTaxes);
                                                Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                packDispInfo(out Info, pTranArr[x], Info.mTransacts, false, newLevies, newTaxes);
                                                mTransactions.Add(Info);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        #endregion
                    }
                    #endregion

                    #region Refunds
                    // Levy lines (LevyID above zero) get one row each, but only when
                    // transactionExist returns false for them. With standard summary on, only levy
                    // lines for which levySouceTranIsNonAccom returns true are taken. Package levy
                    // lines are skipped while InvoiceSummarisePackages is on.
                    for (int x = 0; x < pTranArr.Count; x++)
                    {
                        if (pTranArr[x].LevyID > 0)
                        {
                            if (!SdlCache.ActiveVenue.InvoiceStandardSummary || levySouceTranIsNonAccom(pTranArr, pTranArr[x]))
                            {
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false)
                                {
                                    if (transactionExist(pTranArr[x].TransactionID) == false)
                                    {
                                        Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                        // Packed without the package flag or totals arguments, as
                                        // every payment and expense row below is too.
                                        packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                        mTransactions.Add(Info);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Payments and Expenses
                    newLevies = 0;
                    newTaxes = 0;

                    // Payment and expense grouping depends on InvoiceSummarisePayExp. Within one
                    // iteration the payment check and the expense check are separate ifs, so a
                    // line with both type ids set can start one row of each kind.
                    switch (SdlCache.ActiveVenue.InvoiceSummarisePayExp)
                    {
                        case (int)SummarisePayExpConsts.DontSummarise:
                            for (int x = 0; x < pTranArr.Count; x++)
                            {
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                                {
                                    // A POS line is an anchor here only when POS summarising is
                                    // off, or when it is a payment for which transactionExist
                                    // returns false. POS charges were already grouped in the POS
                                    // pass.
                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false ||
                                      isPosTransaction(pTranArr[x]) && pTranArr[x].PaymentTypeID > 0 && transactionExist(pTranArr[x].TransactionID) == false)
                                    {
                                        // Payment key in this mode: PaymentTypeID, BankDate day,
                                        // reservation, account, contact and UnitPrice. Example:
                                        // two card payments of 50 on the same bank day make one
                                        // row of two; a third payment of 75 that day makes its own
                                        // row.
                                        if (pTranArr[x].PaymentTypeID > 0 && paymentExist(pTranArr[x].PaymentTypeID, pTranArr[x].PackageID, pTranArr[x].BankDate, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, pTranArr[x].UnitPrice) == false)
                                        {
                                            Info.mTransacts = new List<SdhTransactionModel>();
                                            for (int y = x; y < pTranArr.Count; y++)
                                            {
                                                // Members go through the same package and POS
                                                // filters as the anchor.
                                                if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && (SdlCache.ActiveVenue.InvoiceSummarisePackages != false || SdlCache.ActiveVenue.InvoiceStandardSummary))
                                                    continue;
                                                if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[y]) == false ||
                                                  isPosTransaction(pTranArr[y]) && pTranArr[y].PaymentTypeID > 0 && transactionExist(pTranArr[y].TransactionID) == false)
                                                {
                                                    if (pTranArr[y].PaymentTypeID == pTranArr[x].PaymentTypeID)
                                                    {
                                                        if (pTranArr[y].BankDate.Date == pTranArr[x].BankDate.Date && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && pTranArr[y].UnitPrice == pTranArr[x].UnitPrice)
                                                        {
                                                            Info.mTransacts.Add(pTranArr[y]);
                                                        }
                                                    }
                                                }
                                            }
                                            packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                            mTransactions.Add(Info);
                                        }
                                        // Expense key: ExpenseTypeID, DateCreated day,
                                        // reservation, account, contact and UnitPrice. Expenses
                                        // are grouped by creation date, while payments are grouped
                                        // by BankDate.
                                        if (pTranArr[x].ExpenseTypeID > 0 && expenseExist(pTranArr[x].ExpenseTypeID, pTranArr[x].PackageID, pTranArr[x].DateCreated, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, pTranArr[x].UnitPrice) == false)
                                        {
                                            // We do not want to summarise the to be paid by room account because it has a different reservation id
                                            if (pTranArr[x].ExpenseTypeID != 2 || pTranArr[x].Amount != 0)
                                            {
                                                Info.mTransacts = new List<SdhTransactionModel>();
                                                for (int y = x; y < pTranArr.Count; y++)
                                                {
                                                    if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && (SdlCache.ActiveVenue.InvoiceSummarisePackages != false || SdlCache.ActiveVenue.InvoiceStandardSummary))
                                                        continue;
                                                    // Unlike payments, a POS expense line never joins
                                                    // while POS summarising is on, even when
                                                    // transactionExist returns false for it.
                                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[y]) == false)
                                                    {
                                                        if (pTranArr[y].ExpenseTypeID == pTranArr[x].ExpenseTypeID)
                                                        {
                                                            if (pTranArr[y].DateCreated.Date == pTranArr[x].DateCreated.Date && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && pTranArr[y].UnitPrice == pTranArr[x].UnitPrice)
                                                            {
                                                                Info.mTransacts.Add(pTranArr[y]);
                                                            }
                                                        }
                                                    }
                                                }
                                                packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                                mTransactions.Add(Info);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        // Per reservation: the same keys as above without the date, so all
                        // payments of one type and unit price for a reservation, account and
                        // contact share a row.
                        case (int)SummarisePayExpConsts.PerReservation:
                            for (int x = 0; x < pTranArr.Count; x++)
                            {
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                                {
                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false ||
                                      isPosTransaction(pTranArr[x]) && pTranArr[x].PaymentTypeID > 0 && transactionExist(pTranArr[x].TransactionID) == false)
                                    {
                                        if (pTranArr[x].PaymentTypeID > 0 && paymentExist(pTranArr[x].PaymentTypeID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, pTranArr[x].UnitPrice) == false)
                                        {
                                            Info.mTransacts = new List<SdhTransactionModel>();
                                            for (int y = x; y < pTranArr.Count; y++)
                                            {
                                                if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && (SdlCache.ActiveVenue.InvoiceSummarisePackages != false || SdlCache.ActiveVenue.InvoiceStandardSummary))
                                                    continue;
                                                if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[y]) == false ||
                                                  isPosTransaction(pTranArr[y]) && pTranArr[y].PaymentTypeID > 0 && transactionExist(pTranArr[y].TransactionID) == false)
                                                {
                                                    if (pTranArr[y].PaymentTypeID == pTranArr[x].PaymentTypeID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && pTranArr[y].UnitPrice == pTranArr[x].UnitPrice)
                                                    {
                                                        Info.mTransacts.Add(pTranArr[y]);
                                                    }
                                                }
                                            }
                                            packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                            mTransactions.Add(Info);
                                        }
                                        if (pTranArr[x].ExpenseTypeID > 0 && expenseExist(pTranArr[x].ExpenseTypeID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, pTranArr[x].UnitPrice) == false)
                                        {
                                            // We do not want to summarise the to be paid by room account because it has a different reservation id
                                            if (pTranArr[x].ExpenseTypeID != 2 || pTranArr[x].Amount != 0)
                                            {
                                                Info.mTransacts = new List<SdhTransactionModel>();
                                                for (int y = x; y < pTranArr.Count; y++)
                                                {
                                                    if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && (SdlCache.ActiveVenue.InvoiceSummarisePackages != false || SdlCache.ActiveVenue.InvoiceStandardSummary))
                                                        continue;
                                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[y]) == false)
                                                    {
                                                        if (pTranArr[y].ExpenseTypeID == pTranArr[x].ExpenseTypeID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && pTranArr[y].UnitPrice == pTranArr[x].UnitPrice)
                                                        {
                                                            Info.mTransacts.Add(pTranArr[y]);
                                                        }
                                                    }
                                                }
                                                packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                                mTransactions.Add(Info);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        // Per transaction: both the date and UnitPrice are dropped, so payments of
                        // one type for a reservation, account and contact share a row whatever
                        // their amounts.
                        case (int)SummarisePayExpConsts.PerTransaction:
                            for (int x = 0; x < pTranArr.Count; x++)
                            {
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                                {
                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false ||
                                      isPosTransaction(pTranArr[x]) && pTranArr[x].PaymentTypeID > 0 && transactionExist(pTranArr[x].TransactionID) == false)
                                    {
                                        if (pTranArr[x].PaymentTypeID > 0 && paymentExist(pTranArr[x].PaymentTypeID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID) == false)
                                        {
                                            Info.mTransacts = new List<SdhTransactionModel>();
                                            for (int y = x; y < pTranArr.Count; y++)
                                            {
                                                if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && (SdlCache.ActiveVenue.InvoiceSummarisePackages != false || SdlCache.ActiveVenue.InvoiceStandardSummary))
                                                    continue;
                                                if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[y]) == false ||
                                                  isPosTransaction(pTranArr[y]) && pTranArr[y].PaymentTypeID > 0 && transactionExist(pTranArr[y].TransactionID) == false)
                                                {
                                                    if (pTranArr[y].PaymentTypeID == pTranArr[x].PaymentTypeID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                                    {
                                                        Info.mTransacts.Add(pTranArr[y]);
                                                    }
                                                }
                                            }
                                            packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                            mTransactions.Add(Info);
                                        }
                                        if (pTranArr[x].ExpenseTypeID > 0 && expenseExist(pTranArr[x].ExpenseTypeID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID) == false)
                                        {
                                            // We do not want to summarise the to be paid by room account because it has a different reservation id
                                            if (pTranArr[x].ExpenseTypeID != 2 || pTranArr[x].Amount != 0)
                                            {
                                                Info.mTransacts = new List<SdhTransactionModel>();
                                                for (int y = x; y < pTranArr.Count; y++)
                                                {
                                                    if (SdhRateName.IsPackage(pTranArr[y].PackageID) != false && (SdlCache.ActiveVenue.InvoiceSummarisePackages != false || SdlCache.ActiveVenue.InvoiceStandardSummary))
                                                        continue;
                                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[y]) == false)
                                                    {
                                                        if (pTranArr[y].ExpenseTypeID == pTranArr[x].ExpenseTypeID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                                        {
                                                            Info.mTransacts.Add(pTranArr[y]);
                                                        }
                                                    }
                                                }
                                                packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                                mTransactions.Add(Info);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        // Per payment type: no grouping. Every line with no product and no levy
                        // gets its own row. This covers payments, expenses and any other charge
                        // without a product.
                        case (int)SummarisePayExpConsts.PerPaymentType:
                            for (int x = 0; x < pTranArr.Count; x++)
                            {
                                if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false || SdlCache.ActiveVenue.InvoiceSummarisePackages == false && !SdlCache.ActiveVenue.InvoiceStandardSummary)
                                {
                                    // The POS condition here admits any line with a payment type
                                    // and does not call transactionExist.
                                    if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false || pTranArr[x].PaymentTypeID > 0)
                                    {
                                        if (pTranArr[x].ProductID <= 0 && pTranArr[x].LevyID <= 0)
                                        {
                                            // We do not want to summarise the to be paid by room account because it has a different reservation id
                                            if (pTranArr[x].ExpenseTypeID != 2 || pTranArr[x].Amount != 0)
                                            {
                                                Info.mTransacts = new List<SdhTransactionModel>(1) { pTranArr[x] };
                                                packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                                mTransactions.Add(Info);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    #endregion

                    // Catch-all for the quote view: the ids of every line with LevyID zero or
                    // less, collected earlier. Lines that no section placed in a row get one here.
                    // These include lines under an InvoiceSummarise value with no matching case,
                    // and the do-not-summarise leftovers for other reservations.
                    var rowIDs = new HashSet<int>(LevyTrans.Select(o => o.TransactionID));

                    // For each id this checks the members of every row built so far. Example: if
                    // ids 10 and 11 have no levy and only 10 sits in a row, missingIDs becomes a
                    // list holding 11.
                    var missingIDs = rowIDs.Where(id => !mTransactions.SelectMany(T => T.mTransacts).Any(T2 => T2.TransactionID == id)).ToList();

                    if (missingIDs.Count > 0)
                    {
                        // Rows are added in pTranArr order, not id order. If an id occurs more
                        // than once in pTranArr, each occurrence gets its own row.
                        foreach (SdhTransactionModel Tran in pTranArr.Where(x => missingIDs.Contains(x.TransactionID)))
                        {
                            Info.mTransacts = new List<SdhTransactionModel>() { Tran };
                            packDispInfo(out Info, Tran, Info.mTransacts);
                            mTransactions.Add(Info);
                        }
                    }
                }
                #endregion
                #region Full View
                else if (mTransView == TransactionViewConsts.FULL_VIEW)
                {
                    // Full view, first pass: packages and POS charges. A package anchor for which
                    // transactionExist returns false collects every later line with the same
                    // package, reservation, account and contact, with no date, pax or levy split.
                    for (int x = 0; x < pTranArr.Count; x++)
                    {
                        if (SdhRateName.IsPackage(pTranArr[x].PackageID) && transactionExist(pTranArr[x].TransactionID) == false)
                        {
                            Info.mTransacts = new List<SdhTransactionModel>();
                            for (int y = x; y < pTranArr.Count; y++)
                            {
                                if (pTranArr[y].PackageID == pTranArr[x].PackageID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                {
                                    Info.mTransacts.Add(pTranArr[y]);
                                }
                            }
                            // Full-view package rows pass true as the fourth argument and no
                            // totals. No levy totals are gathered anywhere in this view.
                            packDispInfo(out Info, pTranArr[x], Info.mTransacts, true);
                            mTransactions.Add(Info);
                        }
                        else if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans && isPosTransaction(pTranArr[x]) && transactionExist(pTranArr[x].TransactionID) == false &&
                          !SdhRateName.IsPackage(pTranArr[x].PackageID) && pTranArr[x].PaymentTypeID <= 0)
                        {
                            // POS charge group: a non-package, non-payment POS anchor collects
                            // later non-package, non-payment lines that matchingPOSTrans pairs
                            // with it and that share its reservation, account and contact.
                            Info.mTransacts = new List<SdhTransactionModel>();

                            for (int y = x; y < pTranArr.Count; y++)
                            {
                                if (!SdhRateName.IsPackage(pTranArr[y].PackageID) && pTranArr[y].PaymentTypeID <= 0 && matchingPOSTrans(pTranArr[y], pTranArr[x]) && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                {
                                    Info.mTransacts.Add(pTranArr[y]);
                                }
                            }

                            packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                            mTransactions.Add(Info);
                        }
                    }
                    // Second pass over non-package lines. For one line, the product row, levy row,
                    // payment row and expense row are each tried in turn, every one behind its own
                    // existence check.
                    for (int x = 0; x < pTranArr.Count; x++)
                    {
                        if (SdhRateName.IsPackage(pTranArr[x].PackageID) == false)
                        {
                            if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[x]) == false ||
                              isPosTransaction(pTranArr[x]) && pTranArr[x].PaymentTypeID > 0 && transactionExist(pTranArr[x].TransactionID) == false)
                            {
                                // Product key: product, reservation, account, contact and the unit
                                // price from getUnitPriceFromAmount. This view has no date and no
                                // accommodation split.
                                if (pTranArr[x].ProductID > 0 && productExist(pTranArr[x].ProductID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, getUnitPriceFromAmount(pTranArr[x])) == false)
                                {
                                    Info.mTransacts = new List<SdhTransactionModel>();
                                    for (int y = x; y < pTranArr.Count; y++)
                                    {
                                        if (SdhRateName.IsPackage(pTranArr[y].PackageID) == false)
                                        {
                                            // While POS summarising is on, POS lines never join
                                            // product rows; they belong to the POS groups from the
                                            // first pass.
                                            if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[y]) == false)
                                            {
                                                if (pTranArr[y].ProductID == pTranArr[x].ProductID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && getUnitPriceFromAmount(pTranArr[y]) == getUnitPriceFromAmount(pTranArr[x]))
                                                {
                                                    Info.mTransacts.Add(pTranArr[y]);
                                                }
                                            }
                                        }
                                    }
                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                    mTransactions.Add(Info);
                                }
                                // Levy rows are keyed by LevyID, reservation, account and contact.
                                // levyExist receives SqlDateTime.MinValue.Value as its date
                                // argument and true as its last argument.
                                if (pTranArr[x].LevyID > 0 && !levyExist(pTranArr, pTranArr[x], System.Data.SqlTypes.SqlDateTime.MinValue.Value, true))
                                {
                                    // This continue also skips the payment and expense checks
                                    // below for this line, not just the levy row.
                                    if (transactionExist(pTranArr[x].TransactionID))
                                    {
                                        continue;
                                    }
                                    Info.mTransacts = new List<SdhTransactionModel>();
                                    for (int y = x; y < pTranArr.Count; y++)
                                    {
                                        if (SdhRateName.IsPackage(pTranArr[y].PackageID) == false)
                                        {
                                            if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[y]) == false)
                                            {
                                                if (pTranArr[y].LevyID == pTranArr[x].LevyID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID)
                                                {
                                                    Info.mTransacts.Add(pTranArr[y]);
                                                }
                                            }
                                        }
                                    }
                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                    mTransactions.Add(Info);
                                }
                                // Payment key: PaymentTypeID, reservation, account, contact and
                                // UnitPrice, with no date.
                                if (pTranArr[x].PaymentTypeID > 0 && paymentExist(pTranArr[x].PaymentTypeID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, pTranArr[x].UnitPrice) == false)
                                {
                                    Info.mTransacts = new List<SdhTransactionModel>();
                                    for (int y = x; y < pTranArr.Count; y++)
                                    {
                                        if (SdhRateName.IsPackage(pTranArr[y].PackageID) == false)
                                        {
                                            // A POS line joins a payment group when
                                            // transactionExist returns false for it. The
                                            // PaymentTypeID match below means only lines of the
                                            // anchor's payment type are taken.
                                            if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[y]) == false ||
                                              isPosTransaction(pTranArr[y]) && transactionExist(pTranArr[y].TransactionID) == false)
                                            {
                                                if (pTranArr[y].PaymentTypeID == pTranArr[x].PaymentTypeID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && pTranArr[y].UnitPrice == pTranArr[x].UnitPrice)
                                                {
                                                    Info.mTransacts.Add(pTranArr[y]);
                                                }
                                            }
                                        }
                                    }
                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                    mTransactions.Add(Info);
                                }
                                // Expense key: ExpenseTypeID, reservation, account, contact and
                                // UnitPrice, with no date. POS lines are excluded while POS
                                // summarising is on.
                                if (pTranArr[x].ExpenseTypeID > 0 && expenseExist(pTranArr[x].ExpenseTypeID, pTranArr[x].PackageID, pTranArr[x].ReservationID, pTranArr[x].AccountID, pTranArr[x].ContactID, pTranArr[x].UnitPrice) == false)
                                {
                                    Info.mTransacts = new List<SdhTransactionModel>();
                                    for (int y = x; y < pTranArr.Count; y++)
                                    {
                                        if (SdhRateName.IsPackage(pTranArr[y].PackageID) == false)
                                        {
                                            if (SdlCache.ActiveVenue.InvoiceSummarisePOSTrans == false || isPosTransaction(pTranArr[y]) == false)
                                            {
                                                if (pTranArr[y].ExpenseTypeID == pTranArr[x].ExpenseTypeID && checkReservationID(pTranArr[y], pTranArr[x].ReservationID, false) && pTranArr[y].AccountID == pTranArr[x].AccountID && pTranArr[y].ContactID == pTranArr[x].ContactID && pTranArr[y].UnitPrice == pTranArr[x].UnitPrice)
                                                {
                                                    Info.mTransacts.Add(pTranArr[y]);
                                                }
                                            }
                                        }
                                    }
                                    packDispInfo(out Info, pTranArr[x], Info.mTransacts);
                                    mTransactions.Add(Info);
                                }
                            }
                        }
                    }

                }
                #endregion

                // Sorting runs on the finished list for every view. DoSorting receives
                // mTransactions by ref, so it can replace the list as well as reorder it.
                if (mDoSort)
                {
                    SdhTransactionLayoutSorter s = new SdhTransactionLayoutSorter();
                    s.DoSorting(ref mTransactions);
                }
            }
            catch (Exception Ex)
            {

                // Logs against the active venue id with the default log type and category. The
                // bare throw then rethrows the same exception with its stack trace, so the caller
                // still sees the failure, and mTransactions keeps whatever rows were built before
                // the error.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, default(LordaliaLogType), "", Ex, false, default(LordaliaLogCategory));
                throw;
            }

          


        }
    }
}
