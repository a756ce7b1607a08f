/*
 * Builds the front-desk lists of reservations that arrive or depart on a given day, and estimates
 * the rate total of a single reservation. Each list loader composes one SQL statement with fixed
 * status and flag filters and binds the date as a parameter. It then turns each reader row into a
 * view model, enriching it with product, housekeeping, account or contact lookups. The forecast
 * prices either a custom rate or the month rate tables night by night. An optional
 * RateForecastCache lets a caller that forecasts many reservations reuse month and custom rate
 * loads across calls. The loaders and the forecast wrap failures in a new Exception that carries
 * the cause as InnerException.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Helpers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Returns one entry per row that arrives on pArrivalDate and passes the status and flag
        /// filters. With pCheckAllGuests true, each contact linked through SxReservationContacts
        /// yields its own entry, so a reservation with three linked guests appears three times.
        /// With false, the reservation's own ContactID supplies the guest data. If no rows match,
        /// the result is an empty list.
        /// </summary>
        public static async Task<List<ReadyForCheckInReservations>> loadReadyForCheckInReservations(DateTime pArrivalDate, Boolean pCheckAllGuests)
        {
            List<ReadyForCheckInReservations> resers = new List<ReadyForCheckInReservations>();

            try
            {
                // The column order here fixes the ordinals read in the loop below, from 0 for
                // ReservationID to 10 for PreCheckIn. Adding or moving a column means renumbering
                // the SQLGet calls. WITH (NOLOCK) reads without shared locks, so rows from
                // transactions that are not yet committed can be returned.
                string sqlstr = "SELECT A.ReservationID,A.ProductID,C.ContactID,C.Firstname,C.Lastname,A.Remarks,A.GroupName,A.DateArrival,A.DateDepart,X.PreCheckInSent,X.PreCheckIn" +
                    " FROM SdReservations A WITH (NOLOCK)";

                // True makes SxReservationContacts the driving join: the inner joins require a
                // link row, and the name comes from the linked contact. False takes the name from
                // A.ContactID. The LEFT JOIN then attaches the pre-check-in columns only when that
                // same contact has a link row for this reservation; otherwise the X columns are
                // NULL. The contacts table name is supplied by SdlCache.GetSharedTableName rather
                // than written in.
                if (pCheckAllGuests)
                    sqlstr += " INNER JOIN SxReservationContacts X WITH (NOLOCK) ON A.ReservationID = X.ReservationID" +
                    " INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON X.ContactID = C.ContactID";
                else
                    sqlstr += " INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON A.ContactID=C.ContactID" +
                       " LEFT JOIN SxReservationContacts X WITH (NOLOCK) ON X.ContactID=A.ContactID AND A.ReservationID = X.ReservationID ";

                // Only the arrival date is bound as a parameter. The excluded ReservationStatusID
                // values 2, 3 and 5 and the flag literals from DatabaseHandler.SQLBoolean are
                // written into the text. Plain equality on DateArrival matches only stored values
                // that equal pArrivalDate exactly, so a time part on either side prevents a match.
                sqlstr += " WHERE A.DateArrival=@DateArrival" +
                   " AND A.ReservationStatusID<>" + 2.ToString() +
                   " AND A.ReservationStatusID<>" + 3.ToString() +
                   " AND A.ReservationStatusID<>" + 5.ToString() +
                   " AND A.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND A.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                   " AND A.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND A.IsActive=" + DatabaseHandler.SQLBoolean(true);

                // The handler is disposed when this block ends, which happens only after the
                // reader has been fully consumed into the list.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlstr);
                    DB.AddParameter("@DateArrival", DbType.DateTime, pArrivalDate, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ReadyForCheckInReservations res = new ReadyForCheckInReservations();
                            // The SQLGet helpers read by column ordinal, so each index must match
                            // the SELECT order above.
                            res.ReservationID = await DB.SQLGetId(SQLdta, 0);
                            res.ProductID = await DB.SQLGetId(SQLdta, 1);
                            // Column 2 is C.ContactID. Under pCheckAllGuests this is the linked
                            // guest, not necessarily the reservation's main contact.
                            res.ContactID = await DB.SQLGetId(SQLdta, 2);
                            // The room label is built from product lookups, not from the query:
                            // name and description joined with " - ". For example, a product named
                            // 101 with description Double gives "101 - Double".
                            res.RoomName = SdhProduct.GetProductName(res.ProductID) + " - " + SdhProduct.GetProductDescription(res.ProductID);
                            res.FirstName = await DB.SQLGetString(SQLdta, 3);
                            res.LastName = await DB.SQLGetString(SQLdta, 4);
                            res.Remarks = await DB.SQLGetString(SQLdta, 5);
                            res.GroupName = await DB.SQLGetString(SQLdta, 6);
                            res.ArrivalDate = await DB.SQLGetDateTime(SQLdta, 7);
                            res.DepartureDate = await DB.SQLGetDateTime(SQLdta, 8);
                            // Columns 9 and 10 come from X. With pCheckAllGuests false and no link
                            // row for the main contact, these database values are NULL.
                            res.PreCheckInSent = await DB.SQLGetDateTime(SQLdta, 9);
                            res.PreCheckIn = await DB.SQLGetDateTime(SQLdta, 10);
                            // The housekeeping status is looked up separately for each row by
                            // product ID, so the number of lookups grows with the number of
                            // returned rows.
                            res.HousekeepingStatus = SdhProductStatus.LoadRoomStatus(res.ProductID).ProductStatusName;
                            resers.Add(res);
                        }
                    }
                };
                return resers;
            }
            catch (Exception e)
            {
                // Any failure in building, querying or enriching rows surfaces as this wrapped
                // exception, so the caller never receives a partly filled list.
                throw new Exception("Could not load reservations", e);
            }
        }

        /// <summary>
        /// Returns month rates for a rate name, month and year. When pCache is given, it is
        /// consulted first and then filled. Without a cache, each call loads afresh.
        /// </summary>
        private static async Task<SdhMonthRatesModel> loadForecastMonthRates(RateForecastCache pCache, int pRateNameID, int pMonth, int pYear)
        {
            if (pCache == null)
                return await SdhMonthRates.Load(pRateNameID, pMonth, pYear);

            // The key joins the three numbers with '|'. For example, rate name 4 in month 11 gives
            // "4|11|" followed by the year. The separator keeps combinations such as 1 and 12
            // apart from 11 and 2.
            string key = pRateNameID.ToString() + "|" + pMonth.ToString() + "|" + pYear.ToString();
            SdhMonthRatesModel res;
            if (!pCache.MonthRates.TryGetValue(key, out res))
            {
                res = await SdhMonthRates.Load(pRateNameID, pMonth, pYear);
                // Whatever Load returns is stored under the key. Later requests for the same key
                // on this cache get that object back without another load.
                pCache.MonthRates[key] = res;
            }
            return res;
        }

        /// <summary>
        /// Same caching scheme as the month rates, keyed by the custom rate ID alone. A null pCache
        /// means a direct load on every call.
        /// </summary>
        private static async Task<SdhCustomRateModel> loadForecastCustomRate(RateForecastCache pCache, int pCustomRateID)
        {
            if (pCache == null)
                return await SdhCustomRate.Load(pCustomRateID, null);

            SdhCustomRateModel res;
            if (!pCache.CustomRates.TryGetValue(pCustomRateID, out res))
            {
                res = await SdhCustomRate.Load(pCustomRateID, null);
                // The stored value is reused for the lifetime of pCache, so rate changes made
                // after the first load are not seen through the same cache.
                pCache.CustomRates[pCustomRateID] = res;
            }
            return res;
        }

        /// <summary>
        /// Passes a null cache, so every custom or month rate this forecast needs is loaded
        /// directly on each call.
        /// </summary>
        public static async Task<decimal> GetReservationRateForcast(SdhReservationModel pRes)
        {
            return await GetReservationRateForcast(pRes, null);
        }

        /// <summary>
        /// RateNameID 1 selects a custom rate. Its total is computed once and is not multiplied by
        /// the number of nights. Any other RateNameID prices each night from that rate name's month
        /// tables. Guest counts come from Adults and Child1 to Child3.
        /// </summary>
        public static async Task<decimal> GetReservationRateForcast(SdhReservationModel pRes, RateForecastCache pCache)
        {
            decimal total = 0;

            // This check sits before the try, so a null reservation yields 0 instead of a wrapped
            // exception.
            if (pRes == null) return total;

            try
            {
                if (pRes.RateNameID == 1) //custom rate
                {
                    // A custom rate reservation without a positive CustomRateID forecasts as 0 and
                    // loads nothing.
                    if (pRes.CustomRateID <= 0) return total;

                    SdhCustomRateModel customRate = await loadForecastCustomRate(pCache, pRes.CustomRateID);

                    // Only the three listed rate types add anything. Any other RateType value
                    // leaves the total at 0.
                    switch (customRate.RateType)
                    {
                        case (int)RateType.UnitRate:
                            // A unit rate is one flat amount, independent of adult and child
                            // counts.
                            total = customRate.Unit;
                            break;

                        case (int)RateType.PersonRate:
                            // Person rate example: Adultpp 40 with 2 adults gives 80, plus
                            // Child1pp 15 for one Child1 guest, for 95 in total. A child count of
                            // 0 or less adds nothing.
                            total = total + (customRate.Adultpp * (decimal)pRes.Adults);
                            total = total + (pRes.Child1 > 0 ? (customRate.Child1pp * (decimal)pRes.Child1) : 0);
                            total = total + (pRes.Child2 > 0 ? (customRate.Child2pp * (decimal)pRes.Child2) : 0);
                            total = total + (pRes.Child3 > 0 ? (customRate.Child3pp * (decimal)pRes.Child3) : 0);
                            break;

                        case (int)RateType.AdultRate:
                            // Adult rate picks the band for the adult count and charges it per
                            // adult. For example, 2 adults with Adult2 at 50 give 100. Adult1 is
                            // taken once. Nine adults use Adult9p times 9. Counts of 0 or above 9
                            // match no case, so the adult amount stays 0.
                            switch (pRes.Adults)
                            {
                                case 1: total = customRate.Adult1; break;
                                case 2: total = customRate.Adult2 * 2; break;
                                case 3: total = customRate.Adult3 * 3; break;
                                case 4: total = customRate.Adult4 * 4; break;
                                case 5: total = customRate.Adult5 * 5; break;
                                case 6: total = customRate.Adult6 * 6; break;
                                case 7: total = customRate.Adult7 * 7; break;
                                case 8: total = customRate.Adult8 * 8; break;
                                case 9: total = customRate.Adult9p * 9; break;
                            }
                            // Child amounts are added per child on top of the adult band. For
                            // example, the 100 above plus two Child1 guests at 20 gives 140.
                            total = total + (pRes.Child1 > 0 ? (customRate.Child1 * (decimal)pRes.Child1) : 0);
                            total = total + (pRes.Child2 > 0 ? (customRate.Child2 * (decimal)pRes.Child2) : 0);
                            total = total + (pRes.Child3 > 0 ? (customRate.Child3 * (decimal)pRes.Child3) : 0);
                            break;
                    }
                }
                else //month rate
                {
                    // Month rate path: the stay runs from arrival up to, but not including,
                    // departure, and each night is priced from the per-day arrays of its month.
                    DateTime startDate = pRes.DateArrival;
                    DateTime endDate = pRes.DateDeparture;

                    int productType = SdhProduct.GetProductTypeID(pRes.ProductID);
                    // Nights are the whole days between arrival and departure. Arriving on the
                    // 10th and leaving on the 13th gives 3. TimeSpan.Days drops partial days, so
                    // time parts can shorten the count. A same-day or reversed stay is charged as
                    // 1 night.
                    int days = (endDate - startDate).Days;
                    if (days <= 0) days = 1;

                    // index is the zero-based day-of-month position into the per-day rate arrays.
                    // An arrival on the 10th starts at position 9.
                    int index = startDate.Day - 1;
                    // This default is replaced by the rate type of whichever month entry matches
                    // the product type.
                    int rateType = (int)RateType.AdultRate;

                    //get rates for start month
                    SdhMonthRatesModel mRates = await loadForecastMonthRates(pCache, pRes.RateNameID, startDate.Month, startDate.Year);
                    // One pass per night, with i counting nights from arrival. index is advanced
                    // inside the mRateVals null check, so it moves only while rate values are
                    // present.
                    for (int i = 0; i < days; i++)
                    {
                        if (mRates.mRateVals != null)
                        {
                            // The loaded month is identified by its first entry's mMonth and
                            // mYear. A rate is added for night i only when these equal the month
                            // and year of arrival plus i days.
                            if (mRates.mRateVals[0].mMonth == startDate.AddDays(i).Month && mRates.mRateVals[0].mYear == startDate.AddDays(i).Year)
                            {
                                // Fetches rates for night i's month again. With a cache, a key
                                // already loaded is served from the dictionary; without one, this
                                // is a fresh load for every night.
                                mRates = await loadForecastMonthRates(pCache, pRes.RateNameID, startDate.AddDays(i).Month, startDate.AddDays(i).Year);
                                if (mRates != null && mRates.mRateVals != null)
                                {
                                    for (int x = 0; x < mRates.mRateVals.Count; x++)
                                    {
                                        // The first entry whose product type equals the
                                        // reservation's product type supplies the night's rate,
                                        // from SdhProduct.GetProductTypeID. If no entry matches,
                                        // nothing is added for that night.
                                        if (mRates.mRateVals[x].mProductTypeID == productType) // found the product type match
                                        {
                                            rateType = mRates.mRateVals[x].mRateType;

                                            switch (rateType)
                                            {
                                                case (int)RateType.UnitRate:
                                                    // The unit rate for the night at position index,
                                                    // independent of guest counts. With unit values of
                                                    // 80 at positions 9, 10 and 11, the three-night
                                                    // example adds 240.
                                                    total = total + mRates.mRateVals[x].mUnit[index];
                                                    break;

                                                case (int)RateType.PersonRate:
                                                    // The person rate for this night: the adult
                                                    // per-person value times Adults, plus each child
                                                    // band times its count when that count is positive.
                                                    total = total + (mRates.mRateVals[x].mAdultpp[index] * (decimal)pRes.Adults);
                                                    total = total + (pRes.Child1 > 0 ? (mRates.mRateVals[x].mChild1pp[index] * (decimal)pRes.Child1) : 0);
                                                    total = total + (pRes.Child2 > 0 ? (mRates.mRateVals[x].mChild2pp[index] * (decimal)pRes.Child2) : 0);
                                                    total = total + (pRes.Child3 > 0 ? (mRates.mRateVals[x].mChild3pp[index] * (decimal)pRes.Child3) : 0);
                                                    break;

                                                case (int)RateType.AdultRate:
                                                    // The same adult bands as the custom rate path, read
                                                    // at position index for this night. Adult counts
                                                    // outside 1 to 9 add no adult amount.
                                                    switch (pRes.Adults)
                                                    {
                                                        case 1: total = total + mRates.mRateVals[x].mAdult1[index]; break;
                                                        case 2: total = total + (mRates.mRateVals[x].mAdult2[index] * 2); break;
                                                        case 3: total = total + (mRates.mRateVals[x].mAdult3[index] * 3); break;
                                                        case 4: total = total + (mRates.mRateVals[x].mAdult4[index] * 4); break;
                                                        case 5: total = total + (mRates.mRateVals[x].mAdult5[index] * 5); break;
                                                        case 6: total = total + (mRates.mRateVals[x].mAdult6[index] * 6); break;
                                                        case 7: total = total + (mRates.mRateVals[x].mAdult7[index] * 7); break;
                                                        case 8: total = total + (mRates.mRateVals[x].mAdult8[index] * 8); break;
                                                        case 9: total = total + (mRates.mRateVals[x].mAdult9p[index] * 9); break;
                                                    }
                                                    // Child amounts for the night are added per child,
                                                    // after the adult band.
                                                    total = total + (pRes.Child1 > 0 ? (mRates.mRateVals[x].mChild1[index] * (decimal)pRes.Child1) : 0);
                                                    total = total + (pRes.Child2 > 0 ? (mRates.mRateVals[x].mChild2[index] * (decimal)pRes.Child2) : 0);
                                                    total = total + (pRes.Child3 > 0 ? (mRates.mRateVals[x].mChild3[index] * (decimal)pRes.Child3) : 0);
                                                    break;
                                            }
                                            // Stops scanning entries once the product type has
                                            // matched, so any later duplicate entry for the same
                                            // type is never used.
                                            break; // found the product type match
                                        }
                                    }
                                }
                            }
                            else
                                index = 0;

                            // Moves to the next day-of-month position for the following night.
                            index++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures inside the pricing, including lookups or array reads, are rethrown
                // wrapped with the cause as InnerException.
                throw new Exception("Could not get reservation rate forecast", e);
            }

            // The sum of all priced nights or the custom rate amount. It stays 0 when no rate type
            // or product type matched.
            return total;
        }

        /// <summary>
        /// Returns billing lines for reservations departing on pDepartureDate. On a reservation's
        /// first row, it adds lines for the booker account, the pay-for accounts and the guest.
        /// Further rows of the same reservation add only their contact's guest line. With
        /// pZeroBalanceIsActive true, a line is added only when its party's balance is non-zero;
        /// with false, each qualifying party is added regardless of balance.
        /// </summary>
        public static async Task<List<ReadyForCheckOutReservations>> loadReadyForCheckOutReservations(DateTime pDepartureDate, Boolean pZeroBalanceIsActive)
        {
            // ResIDs records reservations already handled. The contact join returns one row per
            // linked contact, and this list limits the account lines to the first of those rows.
            List<int> ResIDs = new List<int>();
            List<ReadyForCheckOutReservations> resers = new List<ReadyForCheckOutReservations>();

            try
            {
                // The inner join on SxReservationContacts gives one row per linked contact and
                // drops reservations with none. Each OUTER APPLY sums the non-cancelled
                // transactions of one party. The guest balance covers the row's contact with no
                // account. The other sums cover Other_AccountID, Agent_AccountID and
                // Agent2_AccountID. SUM over no rows is NULL. The SELECT order fixes ordinals 0 to
                // 16.
                string sqlstr =
                    "SELECT SdReservations.ReservationID,SdReservations.IsConference,SdlProducts.Name,SdlProducts.Description,SdReservations.DateArrival,SdReservations.DateDepart," +
                    "SxReservationContacts.ContactID,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.Agent2_AccountID,SdReservations.GroupName,SC.Firstname,SC.Lastname," +
                    "GuestBal.BalanceGuest,OtherBal.BalanceOther,AgentBal.BalanceAgent,Agent2Bal.BalanceAgent2" +
                    " FROM SdReservations WITH (NOLOCK)" +
                    " INNER JOIN SxReservationContacts WITH (NOLOCK) ON SxReservationContacts.ReservationID=SdReservations.ReservationID" +
                    " LEFT JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdReservations.ProductID" +
                    " LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") +
                    " SC WITH (NOLOCK) ON SC.ContactID=SxReservationContacts.ContactID" +
                    " OUTER APPLY (" +
                        " SELECT SUM(T.Amount) AS BalanceGuest" +
                        " FROM SdTransactions T WITH (NOLOCK)" +
                        " WHERE T.ReservationID=SdReservations.ReservationID" +
                        " AND T.AccountID IS NULL" +
                        " AND T.ContactID=SxReservationContacts.ContactID" +
                        " AND T.Cancel_TransactionID IS NULL" +
                    " ) AS GuestBal" +
                    " OUTER APPLY (" +
                        " SELECT SUM(T.Amount) AS BalanceOther" +
                        " FROM SdTransactions T WITH (NOLOCK)" +
                        " WHERE T.ReservationID=SdReservations.ReservationID" +
                        " AND T.AccountID=SdReservations.Other_AccountID" +
                        " AND T.Cancel_TransactionID IS NULL" +
                    " ) AS OtherBal" +
                    " OUTER APPLY (" +
                        " SELECT SUM(T.Amount) AS BalanceAgent" +
                        " FROM SdTransactions T WITH (NOLOCK)" +
                        " WHERE T.ReservationID=SdReservations.ReservationID" +
                        " AND T.AccountID=SdReservations.Agent_AccountID" +
                        " AND T.Cancel_TransactionID IS NULL" +
                    " ) AS AgentBal" +
                    " OUTER APPLY (" +
                        " SELECT SUM(T.Amount) AS BalanceAgent2" +
                        " FROM SdTransactions T WITH (NOLOCK)" +
                        " WHERE T.ReservationID=SdReservations.ReservationID" +
                        " AND T.AccountID=SdReservations.Agent2_AccountID" +
                        " AND T.Cancel_TransactionID IS NULL" +
                    " ) AS Agent2Bal" +

                    " WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                    " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.DateDepart=@DateDepart" +
                    " AND SdReservations.ReservationStatusID<>" + 3.ToString() +
                    " AND SdReservations.ReservationStatusID<>" + 4.ToString() +
                    " AND SdReservations.ReservationStatusID<>" + 5.ToString();

                // The same handler later runs the bill-to query in the conference path, and it is
                // disposed only after the outer reader closes.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlstr);
                    DB.AddParameter("@DateDepart", DbType.DateTime, pDepartureDate, ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ReadyForCheckOutReservations res = new ReadyForCheckOutReservations();
                            // Values used on several paths are read once here. Ordinals 6 to 9, 11
                            // and 12 are read again where each branch needs them.
                            int resID = await DB.SQLGetId(SQLdta, 0);
                            bool isConference = await DB.SQLGetBoolean(SQLdta, 1);
                            // The product name and description are trimmed and joined, for example
                            // "101 - Double".
                            string room = (await DB.SQLGetString(SQLdta, 2)).Trim() + " - " + (await DB.SQLGetString(SQLdta, 3)).Trim();
                            DateTime arrival = await DB.SQLGetDateTime(SQLdta, 4);
                            DateTime departure = await DB.SQLGetDateTime(SQLdta, 5);
                            string group = (await DB.SQLGetString(SQLdta, 10)).Trim();
                            // Ordinals 13 to 16 are the GuestBal, OtherBal, AgentBal and Agent2Bal
                            // sums, in that order.
                            decimal balanceGuest = await DB.SQLGetDecimal(SQLdta, 13);
                            decimal balanceOther = await DB.SQLGetDecimal(SQLdta, 14);
                            decimal balanceAgent = await DB.SQLGetDecimal(SQLdta, 15);
                            decimal balanceAgent2 = await DB.SQLGetDecimal(SQLdta, 16);

                            // This branch runs on a reservation's first row. The else branch
                            // handles the same reservation's later contact rows.
                            if (!ResIDs.Contains(resID))
                            {
                                ResIDs.Add(resID);

                                // Column 1 is IsConference. This path labels every line
                                // "Conference" and leaves Group empty.
                                if (isConference)
                                {
                                    // Column 7 is Other_AccountID, used as the booking company. If
                                    // it is set, a line is added with its balance and account
                                    // name. Otherwise, a guest line is added with the contact's
                                    // balance and "First - Last" name.
                                    int bookByCompanyID = await DB.SQLGetId(SQLdta, 7);
                                    if (bookByCompanyID > 0)
                                    {
                                        // This is the zero-balance rule used throughout: with the
                                        // flag on, a line is added only when its balance is
                                        // non-zero.
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceOther != 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                res.AccountID = bookByCompanyID;
                                                res.Room = "Conference";
                                                res.Name = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 7));
                                                res.Group = "";
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceOther;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                            res.AccountID = bookByCompanyID;
                                            res.Room = "Conference";
                                            res.Name = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 7));
                                            res.Group = "";
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceOther;
                                            resers.Add(res);
                                        }
                                    }
                                    else
                                    {
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceGuest != 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                // AccountID -1 marks the line as belonging to the
                                                // guest contact rather than an account.
                                                res.AccountID = -1;
                                                res.Room = "Conference";
                                                string name = (await DB.SQLGetString(SQLdta, 11)).Trim();
                                                res.Name = name + " - " + (await DB.SQLGetString(SQLdta, 12)).Trim();
                                                res.Group = "";
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceGuest;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                            res.AccountID = -1;
                                            res.Room = "Conference";
                                            string name = (await DB.SQLGetString(SQLdta, 11)).Trim();
                                            res.Name = name + " - " + (await DB.SQLGetString(SQLdta, 12)).Trim();
                                            res.Group = "";
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceGuest;
                                            resers.Add(res);
                                        }
                                    }

                                    // Column 8 is Agent_AccountID. It gets its own line only when
                                    // set and different from the booking company, so an account in
                                    // both roles is listed once.
                                    int payByCompanyID = await DB.SQLGetId(SQLdta, 8);
                                    if (payByCompanyID > 0 && bookByCompanyID != payByCompanyID)
                                    {
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceAgent != 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                res.AccountID = payByCompanyID;
                                                res.Room = "Conference";
                                                res.Name = await GarletorAccount.GetName(payByCompanyID);
                                                res.Group = "";
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceAgent;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                            res.AccountID = payByCompanyID;
                                            res.Room = "Conference";
                                            res.Name = await GarletorAccount.GetName(payByCompanyID);
                                            res.Group = "";
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceAgent;
                                            resers.Add(res);
                                        }
                                    }

                                    //link bill-to accounts and guests
                                    string sqlstr1 = "SELECT S.ContactID,S.AccountID FROM SxReservationBillAccounts S WITH (NOLOCK)" +
                                    " WHERE S.ReservationID=" + DBUtils.SQLSetIdParm(resID) +
                                    " AND (" +
                                    "S.ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=S.ContactID)" +
                                    " OR S.AccountID IN (SELECT AccountID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=S.AccountID)" +
                                    ")";

                                    // Reads bill-to links for this reservation whose contact or
                                    // account exists in the shared tables. The reservation ID is
                                    // written into the text through DBUtils.SQLSetIdParm. This
                                    // replaces the command on DB while the outer reader is still
                                    // open.
                                    DB.CreateCommand(sqlstr1);
                                    using (DbDataReader SQLdta1 = await DB.ExecuteReader())
                                    {
                                        while (await SQLdta1.ReadAsync())
                                        {
                                            // An account ID takes precedence over a contact ID
                                            // when choosing the name for this bill-to row.
                                            if (await DB.SQLGetId(SQLdta1, 1) > 0)
                                                res.Name = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta1, 1));
                                            else if (await DB.SQLGetId(SQLdta1, 0) > 0)
                                            {
                                                SdlContactModel contact = await SdlContact.getContact(await DB.SQLGetId(SQLdta1, 0));
                                                // If the contact lookup returns null, the name set
                                                // earlier is kept.
                                                if (contact != null)
                                                    res.Name = contact.Firstname + " - " + contact.Lastname;
                                            }

                                            // Bill-to lines have no balance of their own. They are
                                            // added with balance 0 and only when the zero-balance
                                            // filter is off, because a 0 balance would fail that
                                            // filter anyway.
                                            if (!pZeroBalanceIsActive)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                res.AccountID = await DB.SQLGetId(SQLdta1, 1);
                                                res.Room = "Conference";
                                                res.Group = "";
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = 0;
                                                resers.Add(res);
                                            }
                                        }
                                    };
                                }
                                else
                                {
                                    //lookup booker account
                                    if (await DB.SQLGetId(SQLdta, 7) > 0)
                                    {
                                        // Booker line for non-conference reservations: the
                                        // Other_AccountID account, with its OtherBal balance, room
                                        // label and group.
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceOther != 0)
                                            {
                                                res.ReservationID = resID;
                                                // ContactID -1 marks an account line. Guest lines
                                                // use AccountID -1 instead.
                                                res.ContactID = -1;
                                                res.AccountID = await DB.SQLGetId(SQLdta, 7);
                                                res.Room = room;
                                                res.Name = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 7));
                                                res.Group = group;
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceOther;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = -1;
                                            res.AccountID = await DB.SQLGetId(SQLdta, 7);
                                            res.Room = room;
                                            res.Name = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 7));
                                            res.Group = group;
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceOther;
                                            resers.Add(res);
                                        }
                                    }

                                    // The pay-for line is skipped when Agent_AccountID repeats the
                                    // booker. For example, Other 12 and Agent 12 give only the
                                    // booker line.
                                    if (await DB.SQLGetId(SQLdta, 8) > 0 && await DB.SQLGetId(SQLdta, 7) != await DB.SQLGetId(SQLdta, 8))
                                    {//lookup payfor account
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceAgent != 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = -1;
                                                res.AccountID = await DB.SQLGetId(SQLdta, 8);
                                                res.Room = room;
                                                res.Name = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 8));
                                                res.Group = group;
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceAgent;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = -1;
                                            res.AccountID = await DB.SQLGetId(SQLdta, 8);
                                            res.Room = room;
                                            res.Name = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 8));
                                            res.Group = group;
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceAgent;
                                            resers.Add(res);
                                        }
                                    }

                                    // The second pay-for needs to differ from both earlier
                                    // accounts. For example, Other 12, Agent 15 and Agent2 15
                                    // produce no Agent2 line.
                                    if (await DB.SQLGetId(SQLdta, 9) > 0 && await DB.SQLGetId(SQLdta, 9) != await DB.SQLGetId(SQLdta, 7) && await DB.SQLGetId(SQLdta, 9) != await DB.SQLGetId(SQLdta, 8))
                                    {//lookup second payfor account
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceAgent2 != 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = -1;
                                                res.AccountID = await DB.SQLGetId(SQLdta, 9);
                                                res.Room = room;
                                                res.Name = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 9));
                                                res.Group = group;
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceAgent2;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = -1;
                                            res.AccountID = await DB.SQLGetId(SQLdta, 9);
                                            res.Room = room;
                                            res.Name = await GarletorAccount.GetName(await DB.SQLGetId(SQLdta, 9));
                                            res.Group = group;
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceAgent2;
                                            resers.Add(res);
                                        }
                                    }

                                    // The guest line for this first row's contact closes the
                                    // reservation's first-row output.
                                    if (pZeroBalanceIsActive)
                                    {
                                        if (balanceGuest != 0)
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                            res.AccountID = -1;
                                            res.Room = room;
                                            string name = (await DB.SQLGetString(SQLdta, 11)).Trim();
                                            res.Name = name + " - " + (await DB.SQLGetString(SQLdta, 12)).Trim();
                                            res.Group = group;
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceGuest;
                                            resers.Add(res);
                                        }
                                    }
                                    else
                                    {
                                        res.ReservationID = resID;
                                        res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                        res.AccountID = -1;
                                        res.Room = room;
                                        string name = (await DB.SQLGetString(SQLdta, 11)).Trim();
                                        res.Name = name + " - " + (await DB.SQLGetString(SQLdta, 12)).Trim();
                                        res.Group = group;
                                        res.ArrivalDate = arrival;
                                        res.DepartureDate = departure;
                                        res.Balance = balanceGuest;
                                        resers.Add(res);
                                    }
                                }
                            }
                            else
                            {
                                // Later rows of an already handled reservation add only a guest
                                // line for that row's contact, with its own GuestBal sum.
                                if (isConference)
                                {
                                    res.Group = "";
                                    res.Name = group;
                                }
                                else
                                {
                                    string name = (await DB.SQLGetString(SQLdta, 11)).Trim();
                                    res.Name = name + " - " + (await DB.SQLGetString(SQLdta, 12)).Trim();
                                }

                                // The guest line's name is reset here to "First - Last" from
                                // columns 11 and 12.
                                if (pZeroBalanceIsActive)
                                {
                                    if (balanceGuest != 0)
                                    {
                                        res.ReservationID = resID;
                                        res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                        res.AccountID = -1;
                                        res.Room = room;
                                        string name = (await DB.SQLGetString(SQLdta, 11)).Trim();
                                        res.Name = name + " - " + (await DB.SQLGetString(SQLdta, 12)).Trim();
                                        res.Group = group;
                                        res.ArrivalDate = arrival;
                                        res.DepartureDate = departure;
                                        res.Balance = balanceGuest;
                                        resers.Add(res);
                                    }
                                }
                                else
                                {
                                    res.ReservationID = resID;
                                    res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                    res.AccountID = -1;
                                    res.Room = room;
                                    string name = (await DB.SQLGetString(SQLdta, 11)).Trim();
                                    res.Name = name + " - " + (await DB.SQLGetString(SQLdta, 12)).Trim();
                                    res.Group = group;
                                    res.ArrivalDate = arrival;
                                    res.DepartureDate = departure;
                                    res.Balance = balanceGuest;
                                    resers.Add(res);
                                }
                            }
                            // A fresh object is started so the next row does not write into the
                            // last one added.
                            res = new ReadyForCheckOutReservations();
                        }
                    }
                };
                return resers;
            }
            catch (Exception e)
            {
                // Any failure in the query, the bill-to lookups or the name lookups is rethrown
                // wrapped, and no partial list is returned.
                throw new Exception("Could not find reservations", e);
            }
        }
    }
}
