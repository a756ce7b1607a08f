/*
 * Builds the display lines (sTransDispInfo) that summarise a reservation's or quote's
 * transactions, grouping packaged and non-package conference and accommodation charges by
 * reservation, account and contact, and attaching the levies raised from them. Each constructor
 * gathers a reservation model and its transactions, then blocks on initialize, which runs the
 * package summary and then the non-package summary, each once for conference and once for
 * accommodation products. Both summary methods append to Transactions, so it must already hold a
 * list before initialize runs, and they set flags recording what kinds of lines were found. Levy
 * totals come from getTotalLeviesForAcc, which matches levy transactions to grouped lines through
 * LevySource_TransactionID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    public partial class ConfTransactionLayout
    {
        private bool                                mDoSort;
        /// <summary>
        /// Every constructor overwrites this, but the second constructor returns before doing so
        /// for an empty list, leaving this default in place.
        /// </summary>
        private TransactionViewConsts               mTransView = TransactionViewConsts.FoodAndBeverage;
        private HTMLDocType                         mDocType;
        private SdhReservationModel                 mConference;
        /// <summary>
        /// Replaced only on the quote path of the first constructor, where its rate IDs are also
        /// copied onto mConference.
        /// </summary>
        private SdhQuoteModel                       mQuote = new SdhQuoteModel();
        private groupDetails[]                      mGroupDetails;
        private Boolean                             mShowLocalRates = true;
        /// <summary>
        /// Receives every summary line, in the order the four passes of initialize produce them;
        /// the setter swaps the whole list reference.
        /// </summary>
        private List<sTransDispInfo>                mTransactions;
        public  List<sTransDispInfo>                Transactions
        {
            get { return mTransactions; }
            set { mTransactions = value; }
        }
        private List<SdhTransactionModel>           mPackedLeviesNewDisplay;
        /// <summary>
        /// Set when either package pass finds conference or accommodation package lines; nothing
        /// here clears it.
        /// </summary>
        private bool                                mAccStandardSummaryPackageListCheck;
        private bool                                mAccStandardSummaryAccomListCheck;
        /// <summary>
        /// summaryMethod is the same in both passes, so this is set if either pass lacks its own
        /// package lines while packaged extras exist. For example, packaged accommodation plus
        /// packaged extras with no packaged conference sets it during the conference pass.
        /// </summary>
        private bool                                mExtrasToBeCharged;
        /// <summary>
        /// Set only by the second constructor.
        /// </summary>
        private bool                                mExcludeLevyFromPDFAmount;
        public ConfTransactionLayout(TransactionViewConsts pTransView, int pReservationID, int pQuoteID,HTMLDocType pDocType, Boolean pDoSort = true, bool pExcludeLevyFromPDFAmount = false)
        {
            // .Result blocks until the load finishes; the model is loaded before the ID checks, so
            // the quote path writes its rate IDs onto this loaded reservation.
            mConference = SdhReservation.Load(pReservationID).Result;
            var tranArr = new List<SdhTransactionModel>();

            mDocType = pDocType;
            mDoSort = pDoSort;
            mTransView = pTransView;

            // A positive reservation ID wins over the quote ID; if neither is positive, tranArr
            // stays empty and initialize produces no lines.
            if (pReservationID > 0)
            {
               tranArr = SdhTransaction.GetResGroupTrans(mConference.ConfResID).Result;
            }
            else if (pQuoteID > 0)
            {

                mQuote = SdhQuote.Load(pQuoteID).Result;
                // From here mConference carries the quote's CustomRateID and RateNameID rather
                // than its own.
                mConference.CustomRateID = mQuote.CustomRateID;
                mConference.RateNameID = mQuote.RateNameID;
                tranArr = SdhTransaction.GetQuoteTransactions(pQuoteID).Result;
            }
            // Runs after the transactions are fetched and before initialize; Wait blocks the
            // calling thread.
            loadGroup(mConference.ConfResID).Wait();
            mPackedLeviesNewDisplay = new List<SdhTransactionModel>();
            try
            {
                // Quote grouping is chosen by pQuoteID alone, so with both IDs positive the
                // reservation's transactions are grouped by the quote rules.
                initialize(tranArr, pQuoteID > 0).Wait();
            }
            catch (Exception e)
            {
                // The error is logged against the active venue and rethrown; because initialize is
                // waited on, it surfaces wrapped in an AggregateException.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
                throw;
            }
        }

        /// <summary>
        /// Works on a caller-supplied reservation and transaction list, does not call loadGroup and
        /// does not log failures; a null or empty list returns at once with mPackedLeviesNewDisplay
        /// left null.
        /// </summary>
        public ConfTransactionLayout(TransactionViewConsts pTransView, SdhReservationModel pRes, List<SdhTransactionModel> pTranArr,HTMLDocType pDocType, Boolean pDoSort = true, Boolean pIsQuote = false, bool pExcludeLevyFromPDFAmount = false)
        {
            if (pTranArr == null || pTranArr.Count <= 0)
                return;

            mDocType = pDocType;
            mDoSort = pDoSort;
            mExcludeLevyFromPDFAmount = pExcludeLevyFromPDFAmount;
            mConference = pRes;
            mTransView = pTransView;
            mPackedLeviesNewDisplay = new List<SdhTransactionModel>();
            initialize(pTranArr, pIsQuote).Wait();
        }

        /// <summary>
        /// Like the previous constructor but loads the group and logs failures, and always uses the
        /// non-quote grouping rules.
        /// </summary>
        public ConfTransactionLayout(TransactionViewConsts pTransView,SdhReservationModel pConference, List<SdhTransactionModel> pTranArr, HTMLDocType pDocType, Boolean pDoSort = true)
        {
            mTransView = pTransView;
            mConference = pConference;
            mDocType = pDocType;
            mDoSort = pDoSort;
            loadGroup(pConference.ConfResID).Wait();
            mPackedLeviesNewDisplay = new List<SdhTransactionModel>();
            try
            {
                initialize(pTranArr).Wait();
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
                throw;
            }
        }

        
        
        /// <summary>
        /// Contains no await, so it runs to completion synchronously; the call order fixes the
        /// order of lines in Transactions.
        /// </summary>
        public async Task initialize(List<SdhTransactionModel>pTranArr, Boolean pIsQuote = false)
        {
            doInvoiceSetupSummaryPackages(pTranArr, true, pIsQuote);
            doInvoiceSetupSummaryPackages(pTranArr, false, pIsQuote);
            doInvoiceSetupSummaryAccom(pTranArr, true, pIsQuote);
            doInvoiceSetupSummaryAccom(pTranArr, false, pIsQuote);
        }

        //1.  to group packages by reservation and account
        //2.  to build an arylist of all packages
        //3.  the corresponding levies that fall within that package for that reservation/account
        /**********************************************************************************/
        private void doInvoiceSetupSummaryPackages(List<SdhTransactionModel> pTranArr, Boolean pIsConf, Boolean pIsQuote = false)
        {
            #region Setup
            decimal totLevies = 0;
            decimal levyTaxes = 0;
            sTransDispInfo info = new sTransDispInfo();
            var accArr = new List<accInfo>();
            var performedPackages = new HashSet<int>();

            // Lines gathered for the display line being built; declared outside the key loop, so
            // unflushed lines carry over to the next key.
            var loopThruSubPackages = new List<SdhTransactionModel>();
            var packages= new List<SdhTransactionModel>();//find all packages
            var summaryMethod = new List<SdhTransactionModel>();
            var source = new List<int>();
            var accomPackageSumamries = new List<SdhTransactionModel>();
            //grab all packages
            if (pIsConf)
            {
                // pIsConf picks conference or accommodation products; only lines whose PackageID
                // is a package are kept.
                packages = pTranArr.FindAll(T => SdhProduct.IsConference(T.ProductID) &&
                   SdhRateName.IsPackage(T.PackageID));
            }
            else
            {
                packages = pTranArr.FindAll(T => SdhProduct.IsAccommodation(T.ProductID) &&
                   SdhRateName.IsPackage(T.PackageID));
            }
            // Packaged lines of every other product; they are merged into the group of the
            // matching reservation, account and contact.
            summaryMethod.AddRange(pTranArr.FindAll(T => T.ProductID > 0 &&
                !SdhProduct.IsAccommodation(T.ProductID) && !SdhProduct.IsConference(T.ProductID) && SdhRateName.IsPackage(T.PackageID)));
            if (packages.Count > 0)
                mAccStandardSummaryPackageListCheck = true;
            if (packages.Count <= 0 && summaryMethod.Count > 0)
                mExtrasToBeCharged = true;
            #endregion

            // One pass per key already seen, as judged by accInfo equality. For quotes a line is
            // skipped only when both its PackageID and its key were seen before, in any pairing:
            // package 5 for key A, package 7 for key B, then package 5 for key B is skipped.
            foreach (var T in packages)//fo each package, create a seperate list of levies that fall within the packages
            {
                var Acc  = new accInfo() {ResID = T.OriginalReservationID, ContactID = T.ContactID, AccountID = T.AccountID};

                if (pIsQuote)
                {
                    if (performedPackages.Contains(T.PackageID) && accArr.Contains(Acc))
                        continue;

                    performedPackages.Add(T.PackageID);
                    accArr.Add(Acc);
                }
                else
                {
                    if(accArr.Contains(Acc))
                        continue;

                    accArr.Add(Acc);
                }
                #region Setup
                // Package lines come first and extras after, so packageSubTrans[0] is a package
                // line; T matches its own filter, so the list is never empty and Last() below has
                // a value.
                var packageSubTrans = new List<SdhTransactionModel>();//find all packages by the unique combination of RESID/AccountID-.ContactID
                if (pIsQuote)
                {
                    packageSubTrans.AddRange(packages.FindAll(R => R.OriginalReservationID == T.OriginalReservationID && R.AccountID == T.AccountID
                        && R.ContactID == T.ContactID && R.PackageID == T.PackageID));
                    packageSubTrans.AddRange(summaryMethod.FindAll(R => R.OriginalReservationID == T.OriginalReservationID && R.AccountID == T.AccountID
                        && R.ContactID == T.ContactID && R.PackageID == T.PackageID));
                }
                else
                {
                    packageSubTrans.AddRange(packages.FindAll(R => R.OriginalReservationID == T.OriginalReservationID &&
                    R.AccountID == T.AccountID && R.ContactID == T.ContactID));
                    packageSubTrans.AddRange(summaryMethod.FindAll(R => R.OriginalReservationID == T.OriginalReservationID && R.AccountID == T.AccountID
                        && R.ContactID == T.ContactID));
                }
                var levies = new List<levInfo>();
                var packedLevyIDList = new List<int>();
                // A change of PackageID between consecutive lines flushes the gathered lines into
                // one display line before the next package starts.
                var performedPackageID = -1;
                var totalLines = new List<sTransDispInfo>();

                var prevPackageTran = packageSubTrans.Last();
                var levyTrans = new List<SdhTransactionModel>();
                foreach (var sub in packageSubTrans)
                {
                    if (performedPackageID != sub.PackageID)
                    {
                        totLevies = 0;
                        levyTaxes = 0;
                        source = new List<int>();
                        levyTrans = new List<SdhTransactionModel>();
                        if (loopThruSubPackages.Count > 0)
                        {
                            getTotalLeviesForAcc(Acc, loopThruSubPackages, ref totLevies, ref levyTaxes, pTranArr, out source, out levyTrans);

                            // The mode follows the incoming line's LevyID: with a levy, false and
                            // no source IDs are passed; without one, true and the levy IDs found.
                            if (sub.LevyID > 0)
                            {
                                packStandardSummaryDispInfo(out info, loopThruSubPackages.First(), loopThruSubPackages, false, totLevies, levyTaxes, pIsQuote, null, levyTrans);
                            }
                            else
                            {
                                packStandardSummaryDispInfo(out info, loopThruSubPackages.First(), loopThruSubPackages, true, totLevies, levyTaxes, pIsQuote, source, levyTrans);
                            }
                            totalLines.Add(info);
                            Transactions.Add(info);
                            loopThruSubPackages = new List<SdhTransactionModel>();
                        }
                        performedPackageID = sub.PackageID;
                        packedLevyIDList.Add(performedPackageID);
                    }
                    #endregion
                    //need to get all levies used in the packages
                    var levy = new levInfo() {Amount = sub.Amount, LevyID = sub.LevyID};

                    if (levies.Contains(levy))
                        continue;

                    if (levy.LevyID > 0)
                        levies.Add(levy);

                    // A conference line pulls in every conference line of the same amount, so
                    // equally priced lines share one display line.
                    if (!loopThruSubPackages.Contains(sub) && SdhProduct.IsConference(sub.ProductID))
                    {
                        loopThruSubPackages.AddRange(packageSubTrans.FindAll(P => P.Amount == sub.Amount && SdhProduct.IsConference(P.ProductID)));
                    }
                    // Only the first line of the key gathers the non-conference lines with Adults
                    // equal to -2 or above zero.
                    if (packageSubTrans[0].TransactionID == sub.TransactionID)
                    {
                        loopThruSubPackages.AddRange(packageSubTrans.FindAll(P => !SdhProduct.IsConference(P.ProductID) && (P.Adults == -2 || P.Adults > 0)));
                    }
                    // Each child category gathers the non-conference lines with the same count for
                    // it, unless this line was already gathered; AddRange does not remove
                    // duplicates.
                    if (sub.Child1 > 0 && !loopThruSubPackages.Contains(sub))
                    {
                        loopThruSubPackages.AddRange(packageSubTrans.FindAll(P => !SdhProduct.IsConference(P.ProductID) && P.Child1 == sub.Child1));
                    }
                    if (sub.Child2 > 0 && !loopThruSubPackages.Contains(sub))
                    {
                        loopThruSubPackages.AddRange(packageSubTrans.FindAll(P => !SdhProduct.IsConference(P.ProductID) && P.Child2 == sub.Child2));
                    }
                    if (sub.Child3 > 0 && !loopThruSubPackages.Contains(sub))
                    {
                        loopThruSubPackages.AddRange(packageSubTrans.FindAll(P => !SdhProduct.IsConference(P.ProductID) && P.Child3 == sub.Child3));
                    }
                    // Lines with no adults or children are gathered together as their own set.
                    if (sub.Adults == 0 && sub.Child1 == 0 && sub.Child2 == 0 && sub.Child3 == 0 && !loopThruSubPackages.Contains(sub))
                    { 
                        loopThruSubPackages.AddRange(packageSubTrans.FindAll(P => !SdhProduct.IsConference(P.ProductID) &&  P.Adults == 0 && P.Child1 == 0 && P.Child2 == 0 && P.Child3 == 0));
                    }
                    
                    // Reaching the key's last line with lines gathered and no display line yet
                    // made for this key closes the group here, so a key holding a single package
                    // still yields a line.
                    if ((loopThruSubPackages.Count > 0 && accomPackageSumamries.Count > 0) ||
                        (loopThruSubPackages.Count > 0 && sub == prevPackageTran && (totalLines.Count == 0 || totalLines == null)))
                    {
                        totLevies = 0;
                        levyTaxes = 0;
                        source = new List<int>();
                        levyTrans = new List<SdhTransactionModel>();
                        getTotalLeviesForAcc(Acc, loopThruSubPackages, ref totLevies, ref levyTaxes, pTranArr, out source, out levyTrans);

                        if (sub.LevyID > 0)
                        {
                            packStandardSummaryDispInfo(out info, loopThruSubPackages.First(), loopThruSubPackages, false, totLevies, levyTaxes, pIsQuote, null, levyTrans);
                        }
                        else
                        {
                            packStandardSummaryDispInfo(out info, loopThruSubPackages.First(), loopThruSubPackages, true, totLevies, levyTaxes, pIsQuote, source, levyTrans);
                        }
                        totalLines.Add(info);
                        Transactions.Add(info);
                        loopThruSubPackages = new List<SdhTransactionModel>();
                    }
                }
            }
        }
        /// <summary>
        /// For charges outside packages, each reservation, account and contact key is split into
        /// groups, by ProductID for quotes or by Amount otherwise, and each group becomes one
        /// display line with its levy totals.
        /// </summary>
        private void doInvoiceSetupSummaryAccom(List<SdhTransactionModel> pTranArr, Boolean pIsConf, Boolean pIsQuote = false)
        {

            var accArr = new List<accInfo>();
            var accommSubTrans = new List<SdhTransactionModel>();
            //grab all packages
            if (pIsConf)
            {
                accommSubTrans = pTranArr.FindAll(T => SdhProduct.IsConference(T.ProductID) &&
                !SdhRateName.IsPackage(T.PackageID));
            }
            else
            {
                accommSubTrans = pTranArr.FindAll(T => SdhProduct.IsAccommodation(T.ProductID) && !SdhRateName.IsPackage(T.PackageID));
            }
            if (accommSubTrans.Count > 0)
                mAccStandardSummaryAccomListCheck = true;
            foreach (var T in accommSubTrans)//fo each package, create a seperate list of levies that fall within the packages
            {
                var Acc  = new accInfo() {ResID = T.OriginalReservationID, ContactID = T.ContactID, AccountID = T.AccountID};

                if(accArr.Contains(Acc))
                    continue;
                
                accArr.Add(Acc);
                var packageSubTrans = new List<SdhTransactionModel>();//find all packages by the unique combination of RESID/AccountID-.ContactID
                // T satisfies this filter itself, so the group is never empty and First() below
                // has a value.
                packageSubTrans.AddRange(accommSubTrans.FindAll(R => R.OriginalReservationID == T.OriginalReservationID &&
                   R.AccountID == T.AccountID && R.ContactID == T.ContactID));

                var bAmounts = new List<decimal>();
                var bProducts = new List<int>();
                foreach (var sub in packageSubTrans)
                {
                    // Every line reaching here passes, since each pass keeps only conference or
                    // only accommodation products.
                    if (SdhProduct.IsAccommodation(sub.ProductID) || SdhProduct.IsConference(T.ProductID))
                    {
                        List<SdhTransactionModel> packedTrans;
                        if (pIsQuote)
                        {
                            // Quote grouping is per product: product 12 at amounts 100 and 120
                            // gives one line, while the reservation path gives two lines, one for
                            // 100 and one for 120.
                            if (bProducts.Contains(sub.ProductID))
                                continue;
                            bProducts.Add(sub.ProductID);
                            packedTrans = packageSubTrans.FindAll(P=>P.ProductID == sub.ProductID);
                        }
                        else
                        {
                            if (bAmounts.Contains(sub.Amount))
                                continue;

                            bAmounts.Add(sub.Amount);
                            // Amount grouping crosses products, so different products charged the
                            // same amount share a line.
                            packedTrans = packageSubTrans.FindAll(P => P.Amount == sub.Amount);
                        }
                        {
                            decimal totLevies = 0;
                            decimal levyTaxes = 0;
                            List<int> packedlevyIDList = new List<int>();
                            List<SdhTransactionModel> packedLevyTrans = new List<SdhTransactionModel>();
                            // Totals start at zero for each group; the levy IDs go to the display
                            // line, while the levy transactions themselves are not passed on.
                            getTotalLeviesForAcc(Acc, packedTrans, ref totLevies, ref levyTaxes, pTranArr, out packedlevyIDList, out packedLevyTrans);
                            sTransDispInfo packedInfo;
                            packStandardSummaryDispInfo(out packedInfo, packedTrans.First(), packedTrans, false, totLevies, levyTaxes, pIsQuote, packedlevyIDList, null);
                            Transactions.Add(packedInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A levy transaction counts when its LevySource_TransactionID equals the TransactionID of
        /// a grouped line belonging to the key; Amount and Tax1 are added to the running totals.
        /// For grouped IDs 10 and 11 with levies of 5 (tax 0.5) on each, totals rise by 10 and 1.
        /// </summary>
        private void getTotalLeviesForAcc(accInfo pAcc, List<SdhTransactionModel> pTranArr, ref decimal pTotLevies, ref decimal pLevyTaxes, List<SdhTransactionModel> pAllTranArray, out List<int> pLevyIDs, out List<SdhTransactionModel> pLevyTrans)
        {
            pLevyIDs = new List<int>();
            pLevyTrans = new List<SdhTransactionModel>();
            // On null or empty input the output lists stay empty and the totals passed by
            // reference are left unchanged, which is why callers zero them first.
            if(pTranArr == null || pTranArr.Count <= 0)
                return;
            foreach (var T in pAllTranArray)
            {
                if (T.LevySource_TransactionID > 0)
                {
                    // Each grouped line is checked separately, so a line listed twice adds its
                    // levies twice.
                    for (var tr = 0; tr < pTranArr.Count; tr++)
                    {
                        if (pTranArr[tr].OriginalReservationID == pAcc.ResID && pTranArr[tr].AccountID == pAcc.AccountID &&
                            pTranArr[tr].ContactID == pAcc.ContactID && pTranArr[tr].TransactionID == T.LevySource_TransactionID)
                        {
                            pTotLevies = pTotLevies + T.Amount;
                            pLevyTaxes = pLevyTaxes + T.Tax1;
                            pLevyIDs.Add(T.LevyID);
                            pLevyTrans.Add(T);
                        }
                    }
                }
            }
        }
    }
}
