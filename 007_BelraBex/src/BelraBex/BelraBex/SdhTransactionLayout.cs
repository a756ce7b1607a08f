/*
 * Builds a transaction layout for a reservation or a quote by loading the reservation, quote and
 * transaction records and handing them to packTransactions. Each constructor blocks on the
 * asynchronous loaders with Result or Wait, so it finishes only after all loading and packing is
 * done. The view, document type, sort and levy options must be set before packTransactions runs,
 * because they are assigned just before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace BelraBex
{
    public partial class SdhTransactionLayout
    {
        /// <summary>
        /// Stays false when a constructor returns early on empty records, even though the
        /// constructors' sort parameter defaults to true.
        /// </summary>
        private bool mDoSort = false;
        public List<sTransDispInfo> Transactions { get { return mTransactions; } set { mTransactions = value; } }
        private TransactionViewConsts mTransView = TransactionViewConsts.STANDARD;
        private List<sTransDispInfo> mTransactions = new List<sTransDispInfo>();
        private groupDetails[] mGroupDetails;
        SdhReservationModel mRes;
        SdhQuoteModel mQuote = new SdhQuoteModel();
        HTMLDocType mDocType = HTMLDocType.SCREEN;
        private bool mExcludeLevyFromPDFAmount = false;
        private bool mAccStandardSummaryPackageListCheck = false;
        private bool mAccStandardSummaryAccomListCheck = false;
        private bool mExtrasToBeCharged = false;

        private bool mShowLocalRates = true;

        /// <summary>
        /// A positive reservation ID takes precedence over the quote ID. The quote is loaded only
        /// when the reservation ID is zero or less.
        /// </summary>
        public SdhTransactionLayout(TransactionViewConsts pTransView, int pReservationID, int pQuoteID, HTMLDocType pDocType, bool pDoSort = true)
        {
            mRes = SdhReservation.Load(pReservationID).Result;


            List<SdhTransactionModel> records = new List<SdhTransactionModel>();
            if (pReservationID > 0)
            {
                // When the reservation belongs to a group (folio above zero), the group folio is
                // passed with the flag true. Otherwise the reservation's own ID is passed with
                // false.
                records = SdhTransaction.GetResGroupTrans(mRes.GroupReservationFolio > 0 ? mRes.GroupReservationFolio : mRes.ReservationID, (mRes.GroupReservationFolio > 0)).Result;
            }
            else if (pQuoteID > 0)
            {
                mQuote = SdhQuote.Load(pQuoteID).Result;
                // Copies the quote's rate identifiers onto the loaded reservation model so it
                // carries the quote's rates.
                mRes.CustomRateID = mQuote.CustomRateID;
                mRes.RateNameID = mQuote.RateNameID;
                records = SdhTransaction.GetQuoteTransactions(pQuoteID).Result;
            }

            // With no records, the document type, view and sort fields keep their defaults and
            // Transactions stays an empty list.
            if (records == null || records.Count <= 0)
                return;

            mDocType = pDocType;
            mDoSort = pDoSort;
            mTransView = pTransView;
            packTransactions(records, pQuoteID > 0).Wait();
        }

        /// <summary>
        /// Uses records supplied by the caller instead of loading them. Only this constructor takes
        /// the levy-exclusion choice from a parameter.
        /// </summary>
        public SdhTransactionLayout(TransactionViewConsts pTransView, SdhReservationModel pRes, List<SdhTransactionModel> pTranArr, HTMLDocType pDocType, bool pDoSort = true, bool pIsQuote = false, bool pExcludeLevyFromPDFAmount = false)
        {
            if (pTranArr == null || pTranArr.Count <= 0)
                return;

            mDocType = pDocType;
            mDoSort = pDoSort;
            mExcludeLevyFromPDFAmount = pExcludeLevyFromPDFAmount;
            mRes = pRes;
            mTransView = pTransView;
            packTransactions(pTranArr, pIsQuote).Wait();
        }

        public SdhTransactionLayout(int pReservationID, int pQuoteID, bool pIsQuote)
        {
            mRes = SdhReservation.Load(pReservationID).Result;

            List<SdhTransactionModel> records = new List<SdhTransactionModel>();
            // The quote is loaded whatever the IDs are, unlike the first constructor, and is kept
            // even when the reservation branch is taken.
            SdhQuoteModel quote = SdhQuote.Load(pQuoteID).Result;
            mQuote = quote;

            if (pReservationID > 0)
            {
                records = SdhTransaction.GetResGroupTrans(mRes.GroupReservationFolio > 0 ? mRes.GroupReservationFolio : mRes.ReservationID, (mRes.GroupReservationFolio > 0)).Result;
            }
            else if (pQuoteID > 0)
            {
                mRes.CustomRateID = quote.CustomRateID;
                mRes.RateNameID = quote.RateNameID;
                records = SdhTransaction.GetQuoteTransactions(pQuoteID).Result;
            }

            if (records == null || records.Count <= 0)
                return;

            // This constructor always produces a sorted PDF view that excludes the levy from PDF
            // amounts.
            mDocType = HTMLDocType.PDF;
            mDoSort = true;
            mExcludeLevyFromPDFAmount = true;
            mTransView = TransactionViewConsts.PDFTRANSVIEW;
            packTransactions(records, pIsQuote).Wait();
        }
    }
}
