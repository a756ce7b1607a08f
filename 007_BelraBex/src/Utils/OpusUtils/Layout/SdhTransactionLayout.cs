/*
 * Builds the display lines that an invoice or quote layout shows for transactions, and formats
 * their amounts. doInvoiceSetupSummaryAccom groups non-package accommodation charges into summary
 * rows and appends them to mTransactions. setCustomText adds people, day or night counts and a
 * unit rate to a row's description. getExchangeValue and getAmountString turn amounts into
 * currency strings, using the reservation held in mRes when it is set. loadGroup fills
 * mGroupDetails through addGroupDetailsToStruct, and getRoomName reads from that array, so a group
 * must be loaded before room names can be found.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data.Common;

namespace BelraBex
{
    public partial class SdhTransactionLayout
    {
        #region Summarised Accommodation

        /// <summary>
        /// Each summary row covers one reservation, contact and account combination, split further
        /// by room product for quotes or by unit amount for invoices. For example, three nights at
        /// 100 and two at 120 on one reservation give two invoice rows. The full pTranArr is still
        /// passed to the levy lookup, because levies are not in the filtered list.
        /// </summary>
        void doInvoiceSetupSummaryAccom(List<SdhTransactionModel> pTranArr, bool pIsQuote = false)
        {
            List<accInfo> accommodationHandled = new List<accInfo>();
            List<SdhTransactionModel> transactionList = pTranArr.FindAll(delegate (SdhTransactionModel T) { return (SdhProduct.IsAccommodation(T.ProductID) && !(SdhRateName.IsPackage(T.PackageID))); });
            if (transactionList.Count > 0)
            {
                // This flag stays set for later layout steps whenever at least one qualifying
                // accommodation charge exists; an empty match leaves it unchanged.
                mAccStandardSummaryAccomListCheck = true;
            }

            foreach (var T in transactionList)
            {
                accInfo accCombination = new accInfo()
                {
                    ResID = T.OriginalReservationID,
                    ContactID = T.ContactID,
                    AccountID = T.AccountID
                };
                // accInfo is a struct, so Contains compares ResID, ContactID and AccountID by
                // value. Each combination is therefore processed once, even though the outer loop
                // visits every one of its transactions.
                if (!accommodationHandled.Contains(accCombination))
                {
                    accommodationHandled.Add(accCombination);
                    var accResultsAll = new List<SdhTransactionModel>();
                    // Grouping uses OriginalReservationID, so charges that share an original
                    // reservation are summarised together.
                    accResultsAll.AddRange(transactionList.FindAll(delegate (SdhTransactionModel R) { return R.OriginalReservationID == T.OriginalReservationID && R.AccountID == T.AccountID && R.ContactID == T.ContactID; }));

                    List<decimal> amountList = new List<decimal>();
                    List<int> productIDList = new List<int>();

                    foreach (var sub in accResultsAll)
                    {
                        if (SdhProduct.IsAccommodation(sub.ProductID))
                        {
                            //Allows for a summary line for each Room Type and ignore the dates
                            List<SdhTransactionModel> searchResults;
                            if (pIsQuote)
                            {
                                // For quotes, the first transaction of each ProductID claims the
                                // row, and later ones of that product are skipped because they are
                                // already inside searchResults.
                                if (productIDList.Contains(sub.ProductID))
                                {
                                    continue;
                                }
                                productIDList.Add(sub.ProductID);
                                searchResults = accResultsAll.FindAll(delegate (SdhTransactionModel P) { return P.ProductID == sub.ProductID; });
                            }
                            else
                            {
                                // For invoices the key is the exact Amount, so the same room type
                                // at two different rates gives two rows, and two room types at one
                                // rate share a row.
                                if (amountList.Contains(sub.Amount))
                                {
                                    continue;
                                }
                                amountList.Add(sub.Amount);
                                searchResults = accResultsAll.FindAll(delegate (SdhTransactionModel P) { return P.Amount == sub.Amount; });
                            }

                            decimal levyTotal = new decimal();
                            decimal levyUnitTotal = new decimal();
                            List<int> addedLevyIDs = new List<int>();
                            List<SdhTransactionModel> levyTransArr = new List<SdhTransactionModel>();
                            // The levy totals, levy IDs and levy transactions are gathered through
                            // ref parameters that start empty for each summary row, so no levy
                            // total carries over between rows.
                            getTotalLeviesForAcc(accCombination, searchResults, ref levyTotal, ref levyUnitTotal, pTranArr, ref addedLevyIDs, ref levyTransArr);

                            sTransDispInfo transInfo;
                            // The first transaction of the subgroup supplies the row's descriptive
                            // fields, while the whole subgroup and the levy totals supply the
                            // sums.
                            packStandardSummaryDispInfo(out transInfo, searchResults.First(), searchResults, false, levyTotal, levyUnitTotal, pIsQuote, addedLevyIDs, levyTransArr);

                            mTransactions.Add(transInfo);

                        }
                    }
                }
            }
        }
        #endregion Summarised Accommodation

        /// <summary>
        /// Rounds to cents with halves moved away from zero: 2.345 becomes 2.35 and -2.345 becomes
        /// -2.35.
        /// </summary>
        decimal removeExtraDecimals(decimal pAmount)
        {
            return Math.Round(pAmount, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds to one decimal with halves moved away from zero: 2.25 becomes 2.3.
        /// </summary>
        decimal removeToSingleDecimal(decimal pAmount)
        {
            return Math.Round(pAmount, 1, MidpointRounding.AwayFromZero);
        }

        #region Supplimentary Stuff

        /// <summary>
        /// Does a linear search of the cached rate names and returns the flag of the first matching
        /// ID. It returns false when the cache is null, the ID is zero or negative, or no entry
        /// matches.
        /// </summary>
        bool isChargeMonthlyRate(int pRateNameID)
        {
            if (SdlCache.RateNames != null && pRateNameID > 0)
            {
                for (int i = 0; i < SdlCache.RateNames.Count; i++)
                {
                    if (SdlCache.RateNames[i].RateNameID == pRateNameID)
                    {
                        return SdlCache.RateNames[i].IsChargeMonthlyRate;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Appends " for N …" phrases and an "@ unit rate" suffix to info.mDescription, and sets
        /// info.mLocalDescription. It does this only when the computed people count passes the
        /// UsageList test; otherwise the description is left untouched.
        /// </summary>
        void setCustomText(ref sTransDispInfo info, SdhTransactionModel trans)
        {
            int validDayCount = 1;
            int validPeopleCount = 0;

            var hasAdults = false;

            // In the two summary modes every transaction's adults and children are added straight
            // up and the day count stays at 1. For example, two rows of 2 adults and 1 child give
            // 6.
            if (SdlCache.ActiveVenue.InvoiceSummariseAcc == (short)SummariseAccValues.StandardSummary || SdlCache.ActiveVenue.InvoiceSummariseAcc == (short)SummariseAccValues.Summarised)
            {
                foreach (var T in info.mTransacts)
                {
                    if (T.Adults != (short)0)
                    {
                        hasAdults = true;
                        validPeopleCount += T.Adults;
                    }
                    validPeopleCount += T.Child1;
                    validPeopleCount += T.Child2;
                    validPeopleCount += T.Child3;
                }
            }
            else
            {
                // In the other modes each ProductID adds people only once, and the day count is
                // the number of transactions carrying a guest category divided by the number of
                // distinct products.
                short adultPeople = 0, child1People = 0, child2People = 0, child3People = 0;
                int validAdults = 0, validChild1 = 0, validChild2 = 0, validChild3 = 0;
                List<int> producteOnceCheck = new List<int>();

                foreach (var T in info.mTransacts)
                {
                    adultPeople = 0; child1People = 0; child2People = 0; child3People = 0;

                    // This writes the -2 marker back into the transaction object itself, so quote
                    // transactions keep Adults = -2 after this call.
                    if (T.IsQoute)
                    {
                        T.Adults = -2;
                    }

                    if (T.Adults != 0)
                    {
                        hasAdults = true;

                        // A product is claimed by the first non-zero category on its first
                        // transaction. If adults claim it, that transaction's Child1 to Child3 add
                        // no people, although they still count toward days.
                        if (!producteOnceCheck.Contains(T.ProductID))
                        {
                            producteOnceCheck.Add(T.ProductID);
                            adultPeople += T.Adults;
                        }
                        validAdults++;
                    }
                    if (T.Child1 != 0)
                    {
                        if (!producteOnceCheck.Contains(T.ProductID))
                        {
                            producteOnceCheck.Add(T.ProductID);
                            child1People += T.Child1;
                        }
                        validChild1++;
                    }
                    if (T.Child2 != 0)
                    {
                        if (!producteOnceCheck.Contains(T.ProductID))
                        {
                            producteOnceCheck.Add(T.ProductID);
                            child2People += T.Child2;
                        }
                        validChild2++;
                    }
                    if (T.Child3 != 0)
                    {
                        if (!producteOnceCheck.Contains(T.ProductID))
                        {
                            producteOnceCheck.Add(T.ProductID);
                            child3People += T.Child3;
                        }
                        validChild3++;
                    }

                    if (validAdults > 0)
                    {
                        if (adultPeople > 0)
                        {
                            validPeopleCount += adultPeople;
                        }
                        else if (adultPeople < 0)
                        {
                            // A negative adult count, such as the quote marker -2, replaces the
                            // running total with -2 instead of adding to it.
                            validPeopleCount = -2;
                        }
                        // This uses integer division. Two rooms with 2 adults over 3 nights give
                        // validAdults 6 and 2 products, so 3 days; people total 2 + 2 = 4. Each
                        // later category that is present overwrites this value, so the last one
                        // present wins.
                        validDayCount = validAdults / producteOnceCheck.Count;
                    }
                    if (validChild1 > 0)
                    {
                        if (child1People > 0)
                        {
                            validPeopleCount += child1People;
                        }
                        validDayCount = validChild1 / producteOnceCheck.Count;
                    }
                    if (validChild2 > 0)
                    {
                        if (child2People > 0)
                        {
                            validPeopleCount += child2People;
                        }
                        validDayCount = validChild2 / producteOnceCheck.Count;
                    }
                    if (validChild3 > 0)
                    {
                        if (child3People > 0)
                        {
                            validPeopleCount += child3People;
                        }
                        validDayCount = validChild3 / producteOnceCheck.Count;
                    }

                }

            }

            // A division that truncates to 0, or a row with no guest categories, still reads as
            // one day or night.
            if (validDayCount <= 0)
            {
                validDayCount = 1;
            }

            // The -2 quote marker passes only through the QuoteFullHouse equality; any other count
            // must exceed the Closed value.
            if ((validPeopleCount == (short)UsageList.QuoteFullHouse) || (validPeopleCount > (short)UsageList.Closed))
            {
                // Conference products always show days, and they show pax only when the count is
                // positive.
                if (SdhProduct.IsConference(trans.ProductID))
                {
                    if (validPeopleCount > 0)
                    {
                        info.mDescription += " for " + (validPeopleCount <= 1 ? "1 pax" : validPeopleCount.ToString() + " pax");
                    }
                    info.mDescription += " for " + (validDayCount <= 1 ? "1 day" : validDayCount.ToString() + " days");
                }
                else
                {
                    if (validPeopleCount > 0)
                    {
                        // In these modes the people count is called "guests"; in the summary modes
                        // hasAdults chooses between "adults" and "children", even when the total
                        // mixes both.
                        if (SdlCache.ActiveVenue.InvoiceSummariseAcc == (short)SummariseAccValues.SummarisedNoPeople || SdlCache.ActiveVenue.InvoiceSummariseAcc == (short)SummariseAccValues.Detailed)
                        {
                            info.mDescription += " for " + (validPeopleCount <= 1 ? "1 guest" : validPeopleCount.ToString() + " guests");
                        }
                        else
                        {
                            if(hasAdults)
                            {
                                info.mDescription += " for " + (validPeopleCount <= 1 ? "1 adult" : validPeopleCount.ToString() + " adults");
                            }
                            else
                            {
                                info.mDescription += " for " + (validPeopleCount <= 1 ? "1 child" : validPeopleCount.ToString() + " children");
                            }
                        }
                    }

                    // The unit word follows the rate's charge-monthly flag, and the same
                    // validDayCount is shown as either months or nights.
                    if (isChargeMonthlyRate(info.mRateNameID))
                    {
                        info.mDescription += " for " + (validDayCount <= 1 ? "1 month" : validDayCount.ToString() + " months");
                    }
                    else
                    {
                        info.mDescription += " for " + (validDayCount <= 1 ? "1 night" : validDayCount.ToString() + " nights");
                    }
                }

                // The unit price is (amount + levies) / quantity, shown with two decimals. For
                // example, amount 300, levies 30 and quantity 3 give 110.00. A zero mQuantity
                // throws DivideByZeroException for decimal. The local description always uses the
                // venue currency symbol.
                info.mLocalDescription = info.mDescription + " @ " + SdlCache.ActiveVenue.CurrencySymbol + ((info.mAmount + info.mLevies) / (decimal)info.mQuantity).ToString("0.00");
                
                if (mShowLocalRates)
                {
                    info.mDescription += " @ " + SdlCache.ActiveVenue.CurrencySymbol + ((info.mAmount + info.mLevies) / (decimal)info.mQuantity).ToString("0.00");
                }
                else
                {
                    // When local rates are not shown, the unit price is converted through the
                    // reservation's currency rate and formatted with that currency's symbol.
                    info.mDescription += " @ " + getExchangeValue((info.mAmount + info.mLevies) / (decimal)info.mQuantity, true);
                }
            }
        }

        /// <summary>
        /// Sums Quantity over accommodation-type rows. ProductID 0 or less and non-accommodation
        /// products are excluded. The result is a short, so a very large total can overflow.
        /// </summary>
        short getPackageCount(List<SdhTransactionModel> translist)
        {
            short packCount = (short)0;

            if (translist != null && translist.Count > 0)
            {
                foreach (var T in translist)
                {
                    if (T.ProductID > 0 && !SdhProduct.IsNonAccommodation(T.ProductID))
                    {
                        packCount += T.Quantity;
                    }
                }

                // If that sum is 0, the fallback counts the most repeated ProductID instead. For
                // example, products 5, 5 and 7 give 2. Null or empty input returns 0.
                if (packCount == (short)0)
                {
                    //Handles Lodge Like, not Str/Quantities, but more Roll Up, Consolidated Charges
                    short prodCountOccurance = 0;
                    foreach (var T in translist)
                    {
                        prodCountOccurance = 0;
                        foreach (var L in translist)
                        {
                            if (T.ProductID == L.ProductID)
                            {
                                prodCountOccurance++;
                            }
                        }
                        if (prodCountOccurance > packCount)
                        {
                            packCount = prodCountOccurance;
                        }
                    }
                }
            }

            return packCount;
        }

        /// <summary>
        /// Returns the product name for the first group entry whose reservation matches
        /// tran.ReservationID. It returns an empty string when the array is null or nothing
        /// matches, so loadGroup must have run to find anything.
        /// </summary>
        string getRoomName(groupDetails[] groupList, SdhTransactionModel tran)
        {
            if (groupList != null)
            {
                for (int i = 0; i < groupList.Length; i++)
                {
                    if (tran.ReservationID == groupList[i].mResID)
                    {
                        return (SdhProduct.GetProductName(groupList[i].mProductID));
                    }
                }
            }

            return (string.Empty);
        }

        private async Task loadGroup(int pGroupResID)
        {
            if (pGroupResID <= 0)
            {
                //Ignore nothing was passed in...
                return;
            }

            // Clearing first means a group with no active rows leaves mGroupDetails null, and rows
            // from an earlier group never mix in.
            mGroupDetails = null;
            var sql = "SELECT ReservationID, ProductID FROM SdReservations WITH (NOLOCK) WHERE Group_ReservationID=" + pGroupResID + " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true);

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql, null);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        var groupDetail = initGroupDetails();
                        // Column 0 is ReservationID and column 1 is ProductID, in the order of the
                        // SELECT list.
                        int z = await DB.SQLGetId(SQLdta, 0);
                        groupDetail.mResID = z;

                        z = await DB.SQLGetId(SQLdta, 1);
                        groupDetail.mProductID = z;

                        addGroupDetailsToStruct(groupDetail);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the terminal name with a trailing " - " so it can be prefixed directly to text.
        /// It returns an empty string for a null or empty ID, an unknown terminal, or a NULL name.
        /// If several rows match, the last non-null one wins.
        /// </summary>
        async Task<string> getPosTerminalName(string pPOSTerminalID)
        {
            if (string.IsNullOrEmpty(pPOSTerminalID))
            {
                return ("");
            }

            string retVal = "";

            string sql;
            sql = "SELECT TerminalName ";
            sql += "FROM SdPosTerminals WITH (NOLOCK) ";
            sql += "WHERE TerminalNo=" + DBUtils.SQLString(pPOSTerminalID, true);

            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql, null);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        if (!await SQLdta.IsDBNullAsync(0))
                        {
                            retVal = SQLdta.GetString(0) + " - ";
                        }
                    }
                }
            }

            return (retVal);
        }

        /// <summary>
        /// Uses -1 for both fields so an unfilled entry cannot match a real reservation in
        /// getRoomName.
        /// </summary>
        groupDetails initGroupDetails()
        {
            groupDetails details = new groupDetails()
            {
                mResID = -1,
                mProductID = -1
            };

            return (details);
        }

        /// <summary>
        /// The array grows by exactly one per call, copying all existing entries each time, so
        /// insertion order is kept and the first match in getRoomName is the earliest row read.
        /// </summary>
        void addGroupDetailsToStruct(groupDetails record)
        {
            if (mGroupDetails == null)
            {
                mGroupDetails = new groupDetails[1];
                mGroupDetails[0] = record;
                return;
            }

            groupDetails[] tempGroupDetails = new groupDetails[mGroupDetails.Length + 1];

            for (int i = 0; i < mGroupDetails.Length; i++)
            {
                tempGroupDetails[i] = mGroupDetails[i];
            }

            tempGroupDetails[mGroupDetails.Length] = record;

            mGroupDetails = tempGroupDetails;
        }

        #endregion Supplimentary Stuff

        #region Get Amount String

        /// <summary>
        /// The amount is multiplied by the reservation's CurrencyRate only when both the amount and
        /// the rate are non-zero and the rate is positive. For example, 100 at a rate of 0.5 gives
        /// 50. Without a reservation or with a rate of zero or less, the amount is formatted
        /// unconverted.
        /// </summary>
        string getExchangeValue(decimal pAmmDecimal, bool pPDF3IncludeSymbol = false)
        {
            decimal tempExchangeRate = new decimal();

            if (mRes != null)
            {
                tempExchangeRate = mRes.CurrencyRate;
            }

            if (pAmmDecimal != decimal.Zero && tempExchangeRate > decimal.Zero)
            {
                pAmmDecimal = pAmmDecimal * tempExchangeRate;
            }

            return getAmountString(pAmmDecimal, pPDF3IncludeSymbol, true);
        }

        /// <summary>
        /// Retrieves the amount string formatted with the venue currency symbol,
        /// or the reservation's currency symbol when an alternative currency is requested.
        /// </summary>
        string getAmountString(decimal pAmount, bool pPDF3IncludeSymbol = false, bool pIsAltCurr = false)
        {

            string tempCurr = "";
            try
            {
                // With the symbol flag set, the currency record is looked up by number and falls
                // back to the venue's currency unless an alternative currency is asked for and the
                // reservation's number is zero or more.
                if (pPDF3IncludeSymbol)
                {
                    var tempCurrNum = SdlCache.ActiveVenue.CurrencyNumber;
                    if (pIsAltCurr && mRes != null && mRes.CurrencyNumber >= 0)
                    {
                        tempCurrNum = mRes.CurrencyNumber;
                    }
                    tempCurr = SdlCache.CurrencyCodes.Get(tempCurrNum).Symbol;
                }
                else
                {
                    tempCurr = SdlCache.ActiveVenue.CurrencySymbol;
                    // Without the symbol flag, an alternative currency always takes the
                    // reservation's symbol, with no check on its currency number.
                    if (pIsAltCurr && mRes != null)
                    {
                        tempCurr = SdlCache.CurrencyCodes.GetSymbol(mRes.CurrencyNumber);
                    }
                }

                return ExtensionMethods.CurrenceyFormat(pAmount, tempCurr);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion Get Amount String

        /// <summary>
        /// Grouping key for summary rows, compared by value across all three IDs.
        /// </summary>
        struct accInfo
        {
            public int ResID;
            public int ContactID;
            public int AccountID;
        }

        /// <summary>
        /// Pairs a levy ID with its amount.
        /// </summary>
        struct levInfo
        {
            public int LevyID;
            public decimal Amount;
        }

    }
}
