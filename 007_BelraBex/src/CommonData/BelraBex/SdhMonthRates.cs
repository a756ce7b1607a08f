/*
 * Loads one month of active rate rows from SdMonthRates and converts each row into an
 * APIRateValues entry that holds 31 daily values per rate column. LoadRates checks the rate name
 * ID and builds the WHERE clause. APILoadRates adds it to a fixed SELECT and reads the rows in
 * order. Each row's RateType decides which comma-separated text columns are split and parsed into
 * day arrays. Any failure while reading or parsing is logged and rethrown as a wrapped exception,
 * and an empty result comes back as null.
 */
using Infrastructure.Common.Models;
using System;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using Logging;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        /// <summary>
        /// Gets the active, product-typed rates of one rate name for one month and year. The result
        /// is null when pRateNameID is zero or negative, and also when no rows match, because
        /// APILoadRates never creates an empty array.
        /// </summary>
        public static async Task<SdhMonthRatesModel.APIRateValues[]> LoadRates(int pRateNameID, int pMonth, int pYear)
        {
            if (pRateNameID <= 0) return null;
            // The numbers go into the SQL as text. For example, LoadRates(5, 3, y) filters on
            // MonthVal=3, YearVal=y and RateNameID=5. IsActive is compared with whatever literal
            // SQLBoolean(true) yields for the current database.
            return await APILoadRates($" WHERE MonthVal={pMonth.ToString()} AND YearVal={pYear.ToString()} AND RateNameID={pRateNameID.ToString()}" +
                            $" AND ProductTypeID IS NOT NULL AND IsActive = {DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}");
        }

        /// <summary>
        /// pWhereSTR is added straight after the FROM clause, so it must start with a space and
        /// WHERE. The ORDER BY is added after it, so the caller must not supply its own ordering.
        /// </summary>
        private static async Task<SdhMonthRatesModel.APIRateValues[]> APILoadRates(string pWhereSTR)
        {
            try
            {
                // Stays null until add runs for the first row, which is why a query with no rows
                // returns null.
                SdhMonthRatesModel.APIRateValues[] vItems = null;
                char[] vSplits = new char[] { ',' };
                // The reader below reads these columns by position (0 to 24), so any column added,
                // removed or reordered here must be matched in every index used in the loop.
                string vSQL = "SELECT MonthRateID,ProductTypeID,MonthVal,YearVal,RateType," + "Adult1,Adult2,Adult3,Adult4,Adult5,Adult6,Adult7,Adult8,Adult9p,Child1,Child2,Child3,Unit,Adultpp,Child1pp,Child2pp,Child3pp" +
                                    ",RateNameID," +
                                    "(CASE WHEN (SdMonthRates.ProductTypeID IS NOT NULL) THEN (SELECT Name FROM SdlProductTypes P WITH (NOLOCK) WHERE P.ProductTypeID=SdMonthRates.ProductTypeID) ELSE (SELECT '') END)," +
                                    "(SELECT Name FROM SdlRateNames R WITH (NOLOCK) WHERE R.RateNameID=SdMonthRates.RateNameID) " +
                                    "FROM SdMonthRates WITH (NOLOCK) ";
                // This ordering decides the order of the entries in the returned array.
                vSQL += pWhereSTR + " ORDER BY ProductTypeID,RateNameID,ProductID,YearVal,MonthVal";
                // The handler is disposed when the block ends, and the reader is disposed before
                // it, so it does not outlive the connection.
                using (var vDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    vDB.CreateCommand(vSQL);

                    using (var vDR = await vDB.ExecuteReader(true))
                    {
                        while (await vDR.ReadAsync())
                        {
                            // The typed getters must match the column types: MonthVal must be read
                            // as a byte and YearVal as a 16-bit integer. A different stored type
                            // throws an InvalidCastException, which the catch block logs and
                            // wraps.
                            int vMonth = vDR.GetByte(2);
                            int vYear = vDR.GetInt16(3);
                            int vMonthRateID = await vDB.SQLGetId(vDR, 0);
                            int vRoomTypeID = await vDB.SQLGetId(vDR, 1);
                            // The byte is cast to the enum without a range check. A value with no
                            // named member still gets through, and ToString then gives its number
                            // instead of a name.
                            RateTypeConsts vRateType = (RateTypeConsts)vDR.GetByte(4);
                            string vRateTypeSTR = vRateType.ToString();
                            // The lines after this write into vItems[vItems.Length - 1], so they
                            // depend on add leaving this row's entry at the end of the array.
                            add(ref vItems, vRoomTypeID, vRateTypeSTR, vMonth, vYear);
                            vItems[vItems.Length - 1].MonthRateID = vMonthRateID;
                            vItems[vItems.Length - 1].RoomTypeID = vRoomTypeID;
                            vItems[vItems.Length - 1].Month = vMonth;
                            vItems[vItems.Length - 1].Year = vYear;
                            vItems[vItems.Length - 1].RateType = vRateTypeSTR;
                            // Columns 5 to 21 are read as text holding comma-separated daily
                            // values. The switch below uses only the columns that belong to the
                            // row's rate type.
                            string vRates0 = await vDB.SQLGetString(vDR, 5);
                            string vRates1 = await vDB.SQLGetString(vDR, 6);
                            string vRates2 = await vDB.SQLGetString(vDR, 7);
                            string vRates3 = await vDB.SQLGetString(vDR, 8);
                            string vRates4 = await vDB.SQLGetString(vDR, 9);
                            string vRates5 = await vDB.SQLGetString(vDR, 10);
                            string vRates6 = await vDB.SQLGetString(vDR, 11);
                            string vRates7 = await vDB.SQLGetString(vDR, 12);
                            string vRates8 = await vDB.SQLGetString(vDR, 13);
                            string vRates9 = await vDB.SQLGetString(vDR, 14);
                            string vRates10 = await vDB.SQLGetString(vDR, 15);
                            string vRates11 = await vDB.SQLGetString(vDR, 16);
                            string vRates12 = await vDB.SQLGetString(vDR, 17);
                            string vRates13 = await vDB.SQLGetString(vDR, 18);
                            string vRates14 = await vDB.SQLGetString(vDR, 19);
                            string vRates15 = await vDB.SQLGetString(vDR, 20);
                            string vRates16 = await vDB.SQLGetString(vDR, 21);
                            vItems[vItems.Length - 1].RateNameID = await vDB.SQLGetId(vDR, 22);
                            vItems[vItems.Length - 1].RoomTypeName = await vDB.SQLGetString(vDR, 23);
                            vItems[vItems.Length - 1].RateName = await vDB.SQLGetString(vDR, 24);
                            int vCnt = 0;
                            // NIGHTLY fills Single, Sharing, Adult3 to Adult9p and Child1 to
                            // Child3 from columns 5 to 16. WEEKLY fills Unit from column 17.
                            // PERPERSON fills Adultpp and the three child per-person arrays from
                            // columns 18 to 21. Any other rate type leaves every day array as add
                            // created it.
                            switch ((RateTypeConsts)vDR.GetByte(4))
                            {
                                case RateTypeConsts.NIGHTLY:
                                    // Each list must have at least 31 entries, one per day slot.
                                    // Entries after the 31st are ignored, and a shorter list
                                    // throws IndexOutOfRangeException. Convert.ToDecimal parses
                                    // with the current culture and throws on an empty or
                                    // non-numeric entry. For example, "10,10,12,…" with 31 values
                                    // sets Single[0]=10, Single[1]=10 and Single[2]=12.
                                    string[] vArr = vRates0.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Single[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    vArr = vRates1.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Sharing[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    vArr = vRates2.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Adult3[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    // Adult4 to Adult9p are filled only when their text is
                                    // non-empty, so a room type without these occupancies can
                                    // leave them NULL. Adult1 to Adult3 and Child1 to Child3 are
                                    // split without this check.
                                    if (!string.IsNullOrEmpty(vRates3))
                                    {
                                        vArr = vRates3.Split(vSplits);
                                        for (vCnt = 0; vCnt < 31; vCnt++)
                                            vItems[vItems.Length - 1].Adult4[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    }
                                    if (!string.IsNullOrEmpty(vRates4))
                                    {
                                        vArr = vRates4.Split(vSplits);
                                        for (vCnt = 0; vCnt < 31; vCnt++)
                                            vItems[vItems.Length - 1].Adult5[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    }
                                    if (!string.IsNullOrEmpty(vRates5))
                                    {
                                        vArr = vRates5.Split(vSplits);
                                        for (vCnt = 0; vCnt < 31; vCnt++)
                                            vItems[vItems.Length - 1].Adult6[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    }
                                    if (!string.IsNullOrEmpty(vRates6))
                                    {
                                        vArr = vRates6.Split(vSplits);
                                        for (vCnt = 0; vCnt < 31; vCnt++)
                                            vItems[vItems.Length - 1].Adult7[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    }
                                    if (!string.IsNullOrEmpty(vRates7))
                                    {
                                        vArr = vRates7.Split(vSplits);
                                        for (vCnt = 0; vCnt < 31; vCnt++)
                                            vItems[vItems.Length - 1].Adult8[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    }
                                    if (!string.IsNullOrEmpty(vRates8))
                                    {
                                        vArr = vRates8.Split(vSplits);
                                        for (vCnt = 0; vCnt < 31; vCnt++)
                                            vItems[vItems.Length - 1].Adult9p[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    }
                                    vArr = vRates9.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Child1[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    vArr = vRates10.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Child2[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    vArr = vRates11.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Child3[vCnt] = Convert.ToDecimal(vArr[vCnt]);
                                    break;
                                case RateTypeConsts.WEEKLY:
                                    // A weekly row keeps its daily values only in Unit.
                                    var vArrW = vRates12.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Unit[vCnt] = Convert.ToDecimal(vArrW[vCnt]);
                                    break;
                                case RateTypeConsts.PERPERSON:
                                    var vArrPP = vRates13.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Adultpp[vCnt] = Convert.ToDecimal(vArrPP[vCnt]);
                                    vArrPP = vRates14.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Child1pp[vCnt] = Convert.ToDecimal(vArrPP[vCnt]);
                                    vArrPP = vRates15.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Child2pp[vCnt] = Convert.ToDecimal(vArrPP[vCnt]);
                                    vArrPP = vRates16.Split(vSplits);
                                    for (vCnt = 0; vCnt < 31; vCnt++)
                                        vItems[vItems.Length - 1].Child3pp[vCnt] = Convert.ToDecimal(vArrPP[vCnt]);
                                    break;
                            }
                            // Every one of these strings is read again at the top of the next
                            // iteration, so no value carries over from one row to the next.
                            vRates0 = null;
                            vRates1 = null;
                            vRates2 = null;
                            vRates3 = null;
                            vRates4 = null;
                            vRates5 = null;
                            vRates6 = null;
                            vRates7 = null;
                            vRates8 = null;
                            vRates9 = null;
                            vRates10 = null;
                            vRates11 = null;
                            vRates12 = null;
                            vRates13 = null;
                            vRates14 = null;
                            vRates15 = null;
                            vRates16 = null;
                        }
                    }
                }
                // The array holds one entry per row read, in query order, or is null if the reader
                // returned no rows.
                return vItems;
            }
            catch (Exception ex)
            {
                // The error is logged against the active venue before it is wrapped. Callers of
                // LoadRates get an exception whose InnerException holds the original SQL, cast,
                // index or format error.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, string.Empty, ex, false);
                throw new Exception("Could not load the Rate", ex);
            }
        }
    }
}
