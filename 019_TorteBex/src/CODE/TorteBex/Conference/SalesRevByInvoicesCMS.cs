/*
 * Builds an Excel revenue sheet of reservations that arrive within a date range and have at least
 * one non-cancelled invoice. A flag picks either a conference mode or a non-conference mode. Each
 * public entry resets the shared sheet, the row and column cursor and the date bounds.
 * printConfDetails then writes the header and runs one main query. It batch-loads per-reservation
 * counts and sums into dictionaries through chunked queries, writes one row per reservation with a
 * per-row total formula, and adds totals and occupancy rows. The header comes first because it
 * fixes the column layout and moves the row cursor on.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Threading.Tasks;

namespace TorteBex.Conference
{
    /// <summary>
    /// Report state lives in instance fields that the methods read and move, so each run depends on
    /// the entry point resetting them at its start.
    /// </summary>
    public class SalesRevByInvoicesCMS
    {
        /// <summary>
        /// One report row, filled from the main query by column position and from the lookup
        /// dictionaries; the money and room fields end up 0 when a dictionary has no entry for the
        /// reservation.
        /// </summary>
        struct ConfStruct
        {
            public int ReservationID;
            public DateTime DateArrival;
            public DateTime DateDepart;
            public string GroupName;
            public int ConfPax;
            public string BookedBy;
            public string BBContact;
            public string BBWorkTel;
            public string BBEmail;
            public string RateName;
            public string ConfStatus;
            public string UserName;
            public string ConfType;
            public int NoAccRooms;
            public decimal AccValue;
            public decimal LevyValue;
            public decimal ConfValue;
        }

        /// <summary>
        /// Pairs a product with the reservation key it was found under; getAccConfProdDetails
        /// stores that key in mFunctionID, and in conference mode the key is the parent
        /// Conf_ReservationID.
        /// </summary>
        struct FunctionIDProductID
        {
            public int mProductID;
            public int mFunctionID;
        }

        /// <summary>
        /// Sheet writer used by every method; each entry point replaces it with a new one.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Row cursor: the header writes at it and moves it on by one, each data row moves it on,
        /// and the totals code uses its final value to bound the SUM ranges.
        /// </summary>
        int mRow;
        /// <summary>
        /// Column cursor, set back to 1 at the start of each row and incremented after each cell
        /// write, so the order of the writes fixes the column layout.
        /// </summary>
        int mCol;
        /// <summary>
        /// Start of the range, cut to midnight.
        /// </summary>
        DateTime mStartDate;
        /// <summary>
        /// Last second of the end day, so the arrival filter takes in the whole end date.
        /// </summary>
        DateTime mEndDate;
        SdlContact mContact;
        /// <summary>
        /// Largest number of reservation IDs put into one IN list; longer ID lists are split into
        /// several queries whose results are merged into one dictionary.
        /// </summary>
        private const int ChunkSize = 1000;
        //*********************************************************************************************
        //
        /// <summary>   Sales Revenue by Invoices - CMS. </summary>
        //
        //*********************************************************************************************
        public async Task<Infrastructure.Common.Models.ReportModel> SalesRevByInvoicesCMSReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Conference mode: the bounds are normalised before any query, so every query and the
            // occupancy-day count use the same range.
            mStartDate = pStartDate.Date;
            // Moves the end to 23:59:59 on its own day: an end at 14:00 on day D becomes the start
            // of day D+1 minus one second, which still counts arrivals late on day D.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            List<string> description = new List<string>();
            string header = "Sales Revenue by Invoices - CMS";
            description.Add("This report generates a list of all active conference sales revenues between a user specified time period.");

            // A fresh sheet and a cursor at row 1, column 1 are needed because the totals row sums
            // from mFirstDataRow, row 2, which assumes the header sits on row 1.
            mExcelView = new ClosedXML("Sales Revenue by Invoices - CMS");
            mRow = 1;
            mCol = 1;

            // true selects the conference queries and the extra conference columns.
            await printConfDetails(true, mStartDate, mEndDate);

            // Converter gets the caller's original bounds rather than the normalised ones,
            // together with the finished sheet.
            var result = Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
            return result;

        }
        /// <summary>
        /// Non-conference entry point; it matches the conference one except for the sheet name, the
        /// header text and the false flag passed to printConfDetails.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> SalesRevByInvoicesRESReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            List<string> description = new List<string>();
            string header = "Sales Revenue by Invoices - RES";
            description.Add("This report generates a list of all active conference sales revenues between a user specified time period.");

            mExcelView = new ClosedXML("Sales Revenue by Invoices - RES");
            mRow = 1;
            mCol = 1;

            // false selects the standalone-reservation queries, which have no conference type,
            // Rooms or Conf columns.
            await printConfDetails(false, mStartDate, mEndDate);

            var result = Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
            return result;

        }

        /// <summary>
        /// Writes the whole sheet body. The non-accommodation product IDs found first decide both
        /// the header's trailing money columns and the order of the amounts in each row, so the
        /// same array drives both.
        /// </summary>
        async Task printConfDetails(bool isConf, DateTime pStartDate, DateTime pEndDate)
        {
            // Product discovery runs before the header because the header needs these product
            // names for its money columns.
            int[] pNonAccProductIDsArray = await getDistinctNonAccConfProdIDs(isConf, pStartDate, pEndDate, true);
            // Reservation-to-product pairs that feed the per-product count columns.
            List<FunctionIDProductID> lFunctionProducts = await getAccConfProdDetails(isConf, pStartDate, pEndDate);

            // One running sum per non-accommodation product column, in the same order as
            // pNonAccProductIDsArray.
            decimal[] mProductColSums = new decimal[pNonAccProductIDsArray.Length];
            decimal mAccSum = 0;
            decimal mLevySum = 0;
            decimal mSum = 0;
            int mLoop = 0;

            //Excel Columns defined
            int mTotalRows = 0;
            int mSEarches = 0;
            // The header takes row 1, so data starts on row 2; the totals SUM ranges begin here.
            int mFirstDataRow = 2;
            int mFirstProduct = 0;
            int mLastProduct = 0;
            // Fixed column for the occupancy-day value and for the no-results message.
            const int mTotalCol = 2;

            string mItemLevy = "";
            string mItemConf = "";
            // Formula text for the per-row total, built as =(cell+cell+...) while the money cells
            // are written.
            string mItemAcc = "=(";

            string mSQL = "";
            int mStartRow = 0;
            int mFunctionCount = 0;

            // Writes the header on the current row and moves mRow to the first data row; the data
            // loop below must write its columns in exactly this header order.
            printConfDetailsHeader(isConf, pNonAccProductIDsArray);

            // Counts the active conference products in the product cache.
            foreach (Infrastructure.Common.Models.SdhProductModel mProductRow in SdlCache.Products)
            {
                if (mProductRow.IsActive)
                {
                    if (SdhProduct.IsConference(mProductRow.ProductID))
                    {
                        mSEarches++;
                    }
                }

            }

            // Conference mode selects reservations flagged IsConference that have a
            // Conf_ReservationID, arrive within the range at the active venue, are active and not
            // cancelled, and have a non-cancelled invoice on their Conf_ReservationID. Rows are
            // later read by position: 0 ID, 1 arrival, 2 departure, 3 group, 4 pax sum, 5 booked
            // by, 6 rate, 7 status, 8 user, 9 conference type, 10 contact ID, 11 to 14 contact
            // details.
            if (isConf)
            {
                mSQL = "SELECT SdReservations.ReservationID, SdReservations.DateArrival, SdReservations.DateDepart, SdReservations.GroupName," +
                       "SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3, Acc.Name AS BookedBy, RateNames.Name AS RateName, Statuses.Description AS ReservationStatus," +
                       " Users.Firstname AS UserName, " +
                       " ConfTypes.Name AS ConfType, " +
                       " SdReservations.Account_ContactID, " +
                       " Contacts.Firstname, " +
                       " Contacts.Lastname, " +
                       " Contacts.TelNumberWork, " +
                       " Contacts.EmailAddress " +
                       " FROM SdReservations WITH (NOLOCK) " +
                       " LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " Acc WITH (NOLOCK) ON Acc.AccountID = SdReservations.Other_AccountID" +
                       " LEFT JOIN SdlRateNames RateNames WITH (NOLOCK) ON RateNames.RateNameID = SdReservations.RateNameID" +
                       " LEFT JOIN SdlReservationStatuses Statuses WITH (NOLOCK) ON Statuses.ReservationStatusID = SdReservations.ReservationStatusID" +
                       " LEFT JOIN SdUsers Users WITH (NOLOCK) ON Users.UserID = SdReservations.Responsible_UserID" +
                       " LEFT JOIN SdlConferenceTypes ConfTypes WITH (NOLOCK) ON ConfTypes.ConferenceTypeID = SdReservations.ConferenceTypeID" +
                       " LEFT JOIN SdContacts Contacts WITH (NOLOCK) ON Contacts.ContactID = SdReservations.Account_ContactID" +
                       " WHERE (SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate ) " +
                       " AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID = " + SdlCache.ActiveVenue.VenueID +
                       " AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.Conf_ReservationID IS NOT NULL " +
                       " AND SdReservations.ReservationStatusID <> " + (int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled +
                       " AND EXISTS (SELECT 1 FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.ReservationID = SdReservations.Conf_ReservationID AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                       ") ORDER BY SdReservations.DateArrival";
            }
            else
            {
                // Same column order, but it selects reservations not flagged as conference with no
                // Conf_ReservationID, and it needs a non-cancelled invoice on the reservation
                // itself.
                mSQL = "SELECT SdReservations.ReservationID, SdReservations.DateArrival, SdReservations.DateDepart, SdReservations.GroupName," +
                       "SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3, Acc.Name AS BookedBy, RateNames.Name AS RateName, Statuses.Description AS ReservationStatus," +
                       " Users.Firstname AS UserName, " +
                       " ConfTypes.Name AS ConfType, " +
                       " SdReservations.Account_ContactID, " +
                       " Contacts.Firstname, " +
                       " Contacts.Lastname, " +
                       " Contacts.TelNumberWork, " +
                       " Contacts.EmailAddress " +
                       " FROM SdReservations WITH (NOLOCK) " +
                       " LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " Acc WITH (NOLOCK) ON Acc.AccountID = SdReservations.Other_AccountID" +
                       " LEFT JOIN SdlRateNames RateNames WITH (NOLOCK) ON RateNames.RateNameID = SdReservations.RateNameID" +
                       " LEFT JOIN SdlReservationStatuses Statuses WITH (NOLOCK) ON Statuses.ReservationStatusID = SdReservations.ReservationStatusID" +
                       " LEFT JOIN SdUsers Users WITH (NOLOCK) ON Users.UserID = SdReservations.Responsible_UserID" +
                       " LEFT JOIN SdlConferenceTypes ConfTypes WITH (NOLOCK) ON ConfTypes.ConferenceTypeID = SdReservations.ConferenceTypeID" +
                       " LEFT JOIN SdContacts Contacts WITH (NOLOCK) ON Contacts.ContactID = SdReservations.Account_ContactID" +
                       " WHERE (SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate ) " +
                       " AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID = " + SdlCache.ActiveVenue.VenueID +
                       " AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.Conf_ReservationID IS NULL " +
                       " AND SdReservations.ReservationStatusID <> " + (int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled +
                       " AND EXISTS (SELECT 1 FROM SdInvoices WITH (NOLOCK) WHERE SdInvoices.ReservationID = SdReservations.ReservationID AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                       ") ORDER BY SdReservations.DateArrival";
            }

            List<DBParam> mParameters = new List<DBParam>();
            // The start goes in as its date and the end keeps its 23:59:59 time, so the arrival
            // filter covers every moment of both edge days.
            mParameters.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
            mParameters.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });

            // One query for all report rows, ordered by arrival.
            DataSet mDataSet = await HelperClass.GetDataSet2(mSQL, mParameters);

            DataTable mDS = HelperClass.GetDataSetTable(mDataSet);

            // Remembers the first data row; if mRow still equals it after the loop, no reservation
            // was written.
            mStartRow = mRow;

            // Collects the row IDs so the per-reservation values can be fetched in a few batched
            // queries instead of one query per row.
            List<int> mResIDs = new List<int>();
            foreach (DataRow mRow0 in mDS.Rows)
            {
                mResIDs.Add(DBUtils.SQLObjectGetId(mRow0[0]));
            }

            // Rooms and conference values exist only in conference mode; in the other mode these
            // dictionaries stay null and are read only behind isConf checks.
            Dictionary<int, int> dictNoAccRooms = null;
            if (isConf)
            {
                dictNoAccRooms = await loadNoAccRooms(mResIDs);
            }

            // Sums of accommodation-type transactions; the final false picks the Accommodation
            // product type.
            Dictionary<int, decimal> dictAccValue = await loadAccValues(isConf, mResIDs, false);
            Dictionary<int, decimal> dictConfValue = null;
            if (isConf)
            {
                // The same loader with true, summing conference-type transactions for the Conf
                // column.
                dictConfValue = await loadAccValues(isConf, mResIDs, true);
            }
            // Levy sums per reservation key.
            Dictionary<int, decimal> dictLevyValue = await loadLevyValues(isConf, mResIDs);

            // Amounts per (reservation, product) for the non-accommodation products; empty when
            // that product list is empty.
            Dictionary<(int, int), decimal> dictProductValue = await loadProductAmounts(mResIDs, pNonAccProductIDsArray);

            // Rebuilds the product list with the same active and type test and in the same cache
            // order as the header loop, so each count lands under its own product heading.
            List<int> mDisplayProductIDs = new List<int>();
            foreach (var mProductRow in SdlCache.Products)
            {
                if (mProductRow.IsActive)
                {
                    bool pIsConferenceVenue = isConf;
                    bool lShow = pIsConferenceVenue ? SdhProduct.IsConference(mProductRow.ProductID) : SdhProduct.IsAccommodation(mProductRow.ProductID);
                    if (lShow) mDisplayProductIDs.Add(mProductRow.ProductID);
                }
            }

            // Counts how often each (ProductID, FunctionID) pair occurs: three pairs of product 7
            // with reservation key 42 give an entry of 3.
            Dictionary<(int, int), int> dictFunctionCount = new Dictionary<(int, int), int>(); // key: (ProductID, FunctionID)
            foreach (var item in lFunctionProducts)
            {
                var key = (item.mProductID, item.mFunctionID);
                dictFunctionCount.TryGetValue(key, out int count);
                dictFunctionCount[key] = count + 1;
            }

            // One sheet row per reservation, in arrival order.
            foreach (DataRow mRow0 in mDS.Rows)
            {
                int mResID;
                ConfStruct mConf;
                int mItemLoop;

                // Per-row state: mLoop indexes mProductColSums and mSum totals this row's money.
                mLoop = 0;
                mSum = 0;
                mConf.ReservationID = DBUtils.SQLObjectGetId(mRow0[0]);
                mConf.DateArrival = DBUtils.SQLObjectGetDateTime(mRow0[1]);
                mConf.DateDepart = DBUtils.SQLObjectGetDateTime(mRow0[2]);
                mConf.GroupName = DBUtils.SQLObjectGetString(mRow0[3]).Trim();
                // Column 4 is the SQL sum of the adults and three child counts.
                mConf.ConfPax = Convert.ToInt16(mRow0[4]);

                mConf.BookedBy = DBUtils.SQLObjectGetString(mRow0[5]).Trim();
                // Column 10 is the account contact ID. When SQLObjectGetId gives -1 it becomes 0
                // and the contact cells stay empty; otherwise the first and last names are joined
                // with a space.
                mResID = (DBUtils.SQLObjectGetId(mRow0[10]) == -1) ? 0 : Convert.ToInt32(mRow0[10]);
                if (mResID > 0)
                {
                    mConf.BBContact = DBUtils.SQLObjectGetString(mRow0[11]) + " " + DBUtils.SQLObjectGetString(mRow0[12]);
                    mConf.BBWorkTel = DBUtils.SQLObjectGetString(mRow0[13]);
                    mConf.BBEmail = DBUtils.SQLObjectGetString(mRow0[14]);
                }
                else
                {
                    mConf.BBContact = "";
                    mConf.BBWorkTel = "";
                    mConf.BBEmail = "";
                }
                mConf.RateName = DBUtils.SQLObjectGetString(mRow0[6]).Trim();
                mConf.ConfStatus = DBUtils.SQLObjectGetString(mRow0[7]).Trim();
                mConf.UserName = DBUtils.SQLObjectGetString(mRow0[8]).Trim();
                // Defaults for non-conference mode, where these columns are not written.
                mConf.ConfType = "";
                mConf.NoAccRooms = 0;
                if (isConf)
                {
                    // A blank conference type is shown as None.
                    mConf.ConfType = DBUtils.SQLObjectGetString(mRow0[9]) == "" ? "None" : DBUtils.SQLObjectGetString(mRow0[9]).Trim();
                    // TryGetValue writes 0 into the field when the reservation has no
                    // accommodation rows.
                    dictNoAccRooms.TryGetValue(mConf.ReservationID, out mConf.NoAccRooms);
                }

                // A missing key leaves 0, so a reservation with no matching transactions shows
                // zero values.
                dictAccValue.TryGetValue(mConf.ReservationID, out mConf.AccValue);
                if (isConf) dictConfValue.TryGetValue(mConf.ReservationID, out mConf.ConfValue);
                else mConf.ConfValue = 0;
                dictLevyValue.TryGetValue(mConf.ReservationID, out mConf.LevyValue);

                // From here the writes follow the header order: detail columns, per-product
                // counts, Pax, Days, Rooms and Conf in conference mode, Levy, Acc,
                // non-accommodation products, Totals.
                mCol = 1;



                mExcelView.setCellValue(mRow, mCol++, mConf.DateArrival.ToString());
                mExcelView.setCellValue(mRow, mCol++, mConf.DateDepart.ToString());
                mExcelView.setCellValue(mRow, mCol++, mConf.ReservationID);
                mExcelView.setCellValue(mRow, mCol++, mConf.GroupName);
                // An empty booking account is shown as <Guest>.
                mExcelView.setCellValue(mRow, mCol++, string.IsNullOrEmpty(mConf.BookedBy) ? "<Guest>" : mConf.BookedBy);
                mExcelView.setCellValue(mRow, mCol++, mConf.BBContact);
                mExcelView.setCellValue(mRow, mCol++, mConf.BBWorkTel);
                mExcelView.setCellValue(mRow, mCol++, mConf.BBEmail);
                if (isConf)
                {
                    mExcelView.setCellValue(mRow, mCol++, mConf.ConfType);
                }
                mExcelView.setCellValue(mRow, mCol++, mConf.ConfStatus);
                mExcelView.setCellValue(mRow, mCol++, mConf.UserName);
                // First count column, the same on every row: 12 in conference mode after eleven
                // detail columns, 11 in the other mode.
                mFirstProduct = mCol;

                if (lFunctionProducts != null)
                {
                    foreach (int mProdRow in mDisplayProductIDs)
                    {
                        // Number of pairs for this product keyed by the row's ReservationID, or 0
                        // when there are none.
                        dictFunctionCount.TryGetValue((mProdRow, mConf.ReservationID), out mFunctionCount);
                        mExcelView.setCellValue(mRow, mCol++, mFunctionCount);
                    }
                }

                // Last count column; it equals mFirstProduct - 1 when no product qualifies.
                mLastProduct = mCol - 1;

                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, mConf.ConfPax);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                // Whole calendar days between the departure and arrival dates, ignoring times:
                // arrival at 14:00 on day D and departure at 10:00 on day D+3 give 3.
                mExcelView.setCellValue(mRow, mCol++, (mConf.DateDepart.Date - mConf.DateArrival.Date).Days);
                if (isConf)
                {
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, mConf.NoAccRooms);
                }

                // Starts this row's total formula again; each money cell's name and a plus sign
                // are added just before its value is written.
                mItemAcc = "=(";
                if (isConf)
                {
                    mItemConf = mExcelView.getCellName(mRow, mCol) + "+";
                    mItemAcc = mItemAcc + mItemConf;
                    mExcelView.setCellValue(mRow, mCol++, mConf.ConfValue);
                }
                // Levy and Acc are always added, so the formula has at least two terms and ends
                // with a plus sign.
                mItemLevy = mExcelView.getCellName(mRow, mCol) + "+";
                mItemAcc = mItemAcc + mItemLevy;
                mExcelView.setCellValue(mRow, mCol++, mConf.LevyValue);

                mItemAcc = mItemAcc + mExcelView.getCellName(mRow, mCol) + "+";
                mExcelView.setCellValue(mRow, mCol++, mConf.AccValue);

                // Running totals across all rows.
                mTotalRows = mTotalRows + mConf.NoAccRooms;

                mAccSum = mAccSum + mConf.AccValue;
                mLevySum = mLevySum + mConf.LevyValue;

                mSum = mConf.AccValue + mConf.LevyValue;

                // Writes one money cell per non-accommodation product, in the array's order,
                // adding each amount to the row sum, the column sum and the formula.
                if (pNonAccProductIDsArray != null && pNonAccProductIDsArray.Length != 0)
                {
                    // Amounts come back in pNonAccProductIDsArray order, with 0 for any product
                    // the reservation has no amount for.
                    decimal[] amounts = getAmounts(dictProductValue, mConf.ReservationID, pNonAccProductIDsArray);
                    for (mItemLoop = 0; mItemLoop < amounts.Length; mItemLoop++)
                    {
                        var mValue = amounts[mItemLoop];
                        mItemAcc = mItemAcc + mExcelView.getCellName(mRow, mCol) + "+";
                        mExcelView.setCellValue(mRow, mCol++, mValue);
                        mSum = mSum + mValue;
                        mProductColSums[mLoop++] += mValue;
                    }
                }

                // Drops the trailing plus and closes the bracket: with cells named a, b and c the
                // text becomes =(a+b+c).
                mItemAcc = mItemAcc.Remove(mItemAcc.Length - 1, 1);
                mItemAcc = mItemAcc + ")";
                // The total formula goes in the last column, under the Totals heading.
                mExcelView.setCellFormula1(mRow, mCol++, mItemAcc);


                // Moves to the next reservation row.
                mRow++;


            }

            // With no data rows, the message goes into column 2 of the row after the header and no
            // totals are written.
            if (mStartRow == mRow)
            {
                mCol = mTotalCol;
                mExcelView.setCellValue(mRow, mCol++, "No results were found!");
            }
            else
            {
                mCol = 1;

                // Totals row directly under the last data row, labelled in the column just before
                // the first count column.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mFirstProduct - 1, "Totals");
                // Sums rows 2 to the last data row for each count column plus the two after it,
                // Pax and Days. In non-conference mode with four accommodation products, that is
                // columns 11 to 14, then 15 and 16.
                for (int count = mFirstProduct; count <= mLastProduct + 2; count++)
                {
                    mExcelView.setCellSumFormula(mRow, count, mFirstDataRow, count, mRow - 1, count);
                }

                // Occupancy row below the totals.
                mRow++;
                mCol = 1;

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Occupancy Days");
                mExcelView.setCellFormat(mRow, mTotalCol, "0.00");
                
                DateTime startDate = mStartDate.Date;
                DateTime endDate = mEndDate.Date;
                
                // Number of days in the range, counting both ends, taken from the normalised
                // bounds: a start of day D and an end of day D+6 give 7.
                int occupancyDays = (endDate - startDate).Days + 1;
                mExcelView.setCellValue(mRow, mTotalCol, occupancyDays);

                mCol = mFirstProduct;

                // Cell note on the label column that explains the percentages written to its
                // right.
                mExcelView.addComments(mRow, mCol - 1, "Calculation: Totals/OccupancyDays*100");

                // Each count column gets its total divided by the occupancy days, times 100: a
                // total of 14 over 7 days gives 200.00. Pax and Days get no percentage.
                for (int count = mFirstProduct; count <= mLastProduct; count++)
                {
                    mExcelView.setCellFormat(mRow, count, "0.00");
                    mExcelView.setCellFormulaR1C1(mRow, count, "=(" + mExcelView.getCellName(mRow - 1, count) + "/" + mExcelView.getCellName(mRow, mTotalCol) + " * 100)");
                }
            }
        }

        /// <summary>
        /// Finds products, other than accommodation and conference types, on positive uncancelled
        /// transactions at the active venue that link to non-cancelled invoices of reservations
        /// arriving in the range. Conference mode looks at reservations with a Conf_ReservationID
        /// and the other mode at those without one. The returned order drives both the header and
        /// the rows within a run.
        /// </summary>
        async Task<int[]> getDistinctNonAccConfProdIDs(bool isConf, DateTime pStartDate, DateTime pEndDate, bool pIsActive)
        {
            string mSQL = "";

            List<int> prodIDArray = new List<int>();
            if (isConf)
            {
                // Transactions are tied to invoices through SxInvoiceTransaction, and NOT IN drops
                // every product whose type is Accommodation or Conference.
                mSQL = @"SELECT DISTINCT SdTransactions.ProductID " +
                        @"FROM SdTransactions WITH (NOLOCK) " +
                        @"INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                        @"INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID               = SxInvoiceTransaction.InvoiceID " +
                        @"WHERE " +
                        @" SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(false) + " AND SdInvoices.ReservationID IN ( " +
                        @"SELECT SdReservations.ReservationID " +
                        @"FROM SdReservations WITH (NOLOCK) " +
                        @" WHERE " +
                        @"(SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate ) " +
                        @" AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                        @" AND SdReservations.Conf_ReservationID IS NOT NULL " +
                        @" AND SdReservations.ReservationStatusID <> " + (int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled + @" " +
                        @") " +
                        @"AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID +
                        @" AND SdTransactions.Amount > 0 AND SdTransactions.ProductID NOT IN " +
                        @"(SELECT ProductID FROM SdlProducts WITH (NOLOCK) INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                        @"WHERE " +
                        @" (SdlProductTypes.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation + ") OR " +
                        @"(SdlProductTypes.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Conference + "))";
            }
            else
            {
                // The same query for reservations without a Conf_ReservationID.
                mSQL = @"SELECT DISTINCT SdTransactions.ProductID " +
                        @"FROM SdTransactions WITH (NOLOCK) " +
                        @"INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                        @"INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID " +
                        @"WHERE " +
                        @" SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(false) + " AND SdInvoices.ReservationID IN ( " +
                        @"SELECT SdReservations.ReservationID " +
                        @"FROM SdReservations WITH (NOLOCK) " +
                        @" WHERE " +
                        @"(SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate ) " +
                        @" AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                        @" AND SdReservations.Conf_ReservationID IS NULL " +
                        @" AND SdReservations.ReservationStatusID <> " + (int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled + @" " +
                        @") " +
                        @"AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID +
                        @" AND SdTransactions.Amount > 0 AND SdTransactions.ProductID NOT IN " +
                        @"(SELECT ProductID FROM SdlProducts WITH (NOLOCK) INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                        @"WHERE " +
                        @" (SdlProductTypes.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation + ") OR " +
                        @"(SdlProductTypes.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Conference + "))";
            }



            List<DBParam> mParameters = new List<DBParam>();
            // The bounds are used as given; the callers shown pass the range that is already
            // normalised.
            mParameters.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate });
            mParameters.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });

            DataSet mDataSet = await HelperClass.GetDataSet2(mSQL, mParameters);

            DataTable mDS = HelperClass.GetDataSetTable(mDataSet);
            // A null table or no rows gives an empty array. That removes the non-accommodation
            // columns and skips the product-amount queries.
            if (mDS != null)
            {
                if (mDS.Rows.Count > 0)
                {
                    foreach (DataRow mRow0 in mDS.Rows)
                    {
                        prodIDArray.Add(DBUtils.SQLObjectGetId(mRow0[0]));
                    }
                }
            }

            return prodIDArray.ToArray();

        }

        /// <summary>
        /// Lists (reservation key, product) pairs for active, not cancelled reservations that are
        /// not flagged as conference, have a product and arrive in the range at the active venue.
        /// Conference mode keys reservations linked to a conference by their Conf_ReservationID;
        /// otherwise standalone reservations are keyed by their own ID. Duplicates are kept so that
        /// they can be counted.
        /// </summary>
        async Task<List<FunctionIDProductID>> getAccConfProdDetails(bool isConf, DateTime pStartDate, DateTime pEndDate)
        {
            List<FunctionIDProductID> lFunctionProducts = new List<FunctionIDProductID>();
            // One struct is reused; List.Add stores a copy of the value type, so later changes do
            // not alter entries already added.
            FunctionIDProductID lFunctionProduct = new FunctionIDProductID();
            string mSQL = "";
            if (isConf)
            {
                // The INNER JOIN drops reservations whose product is not in SdlProducts.
                mSQL = @"SELECT SdReservations.Conf_ReservationID, SdReservations.ProductID " +
                       @" FROM SdReservations WITH (NOLOCK) " +
                       @" INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID =  SdReservations.ProductID " +
                       @" WHERE " +
                       @"(SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate ) " +
                       @" AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID= " + SdlCache.ActiveVenue.VenueID +
                       @" AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false) +
                       @" AND SdReservations.Conf_ReservationID IS NOT NULL " +
                       @" AND SdReservations.ProductID IS NOT NULL " +
                       @" AND SdReservations.ReservationStatusID <> " + (int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled +
                       @" ORDER BY SdReservations.DateArrival";
            }
            else
            {
                // Standalone reservations, keyed by their own ID.
                mSQL = @"SELECT SdReservations.ReservationID, SdReservations.ProductID " +
                       @" FROM SdReservations WITH (NOLOCK) " +
                       @" INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID =  SdReservations.ProductID " +
                       @" WHERE " +
                       @"(SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate ) " +
                       @" AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID = " + SdlCache.ActiveVenue.VenueID +
                       @" AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false) +
                       @" AND SdReservations.Conf_ReservationID IS NULL " +
                       @" AND SdReservations.ProductID IS NOT NULL " +
                       @" AND SdReservations.ReservationStatusID <> " + (int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled +
                       @" ORDER BY SdReservations.DateArrival";
            }

            List<DBParam> mParameters = new List<DBParam>();
            mParameters.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
            mParameters.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });

            DataSet mDataSet = await HelperClass.GetDataSet2(mSQL, mParameters);

            DataTable mDS = HelperClass.GetDataSetTable(mDataSet);
            foreach (DataRow mRow0 in mDS.Rows)
            {
                // Column 0 is the grouping reservation ID and column 1 is the product.
                lFunctionProduct.mFunctionID = DBUtils.SQLObjectGetId(mRow0[0]);
                lFunctionProduct.mProductID = DBUtils.SQLObjectGetId(mRow0[1]);
                lFunctionProducts.Add(lFunctionProduct);
            }
            return lFunctionProducts;
        }

        /// <summary>
        /// Writes the header row and sets each column's font size, width, format, alignment and
        /// colour, moving mCol on per column; this layout is what printConfDetails fills in.
        /// </summary>
        void printConfDetailsHeader(bool isConf, int[] pNonAccProductIDsArray)
        {
            // The money columns use mLightYellow, whose value is Color.LightCyan.
            Color mCyan = Color.LightYellow;
            Color mLightYellow = Color.LightCyan;

            mCol = 1;
            mExcelView.setPageOrientation(true);
            // Marks the current row as the column-header row before it is styled.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowHeight(mRow, 30);

            //'##### Arrival
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            //'##### Departure
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            //'#####Conf ID -Folio ID 
            mExcelView.setColFontSize(mCol, 8);
            // @ is the Excel text format, so IDs and names are not turned into numbers.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            //'##### Group Name - Group Name ID
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

            if (isConf)
            {
                // Column 4 is headed Function Name in conference mode and Group Name otherwise; in
                // both modes it holds the group name.
                mExcelView.setCellValue(mRow, mCol++, "Function Name");
            }
            else
            {
                mExcelView.setCellValue(mRow, mCol++, "Group Name");
            }

            //'##### Booked by - Company
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Booked By");
            //'##### BB Contact
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "BB Contact");
            //'##### BB Work Tel
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "BB Work Tel");
            //'##### BB Email
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "BB Email");
            // Conference Type appears only in conference mode, matching the conditional cell in
            // the data row.
            if (isConf)
            {
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Conference Type");
            }
            //'##### Status
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Status");

            //'##### Consultant - Initials of user of responsible
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 12);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            if (isConf)
            {
                mExcelView.setCellValue(mRow, mCol++, "Co-ordinator");
            }
            else
            {
                mExcelView.setCellValue(mRow, mCol++, "Employee");
            }

            //   Product values

            foreach (Infrastructure.Common.Models.SdhProductModel mProductRow in SdlCache.Products)
            {
                // One narrow integer column per active product of the mode's type: conference
                // products in conference mode, accommodation products otherwise.
                if (mProductRow.IsActive)
                {
                    if (isConf)
                    {
                        if (SdhProduct.IsConference(mProductRow.ProductID))
                        {
                            mExcelView.setColFontSize(mCol, 8);
                            mExcelView.setColFormat(mCol, "0");
                            mExcelView.setColWidth(mCol, 7);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

                            mExcelView.setCellValue(mRow, mCol++, mProductRow.Name);
                        }

                    }
                    else
                    {
                        if (SdhProduct.IsAccommodation(mProductRow.ProductID))
                        {
                            mExcelView.setColFontSize(mCol, 8);
                            mExcelView.setColFormat(mCol, "0");
                            mExcelView.setColWidth(mCol, 7);
                            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

                            mExcelView.setCellValue(mRow, mCol++, mProductRow.Name);
                        }
                    }

                }
            }
            //'##### Pax
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Pax");

            //'##### Days
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Days");

            //'##### No of Rooms
            if (isConf)
            {
                // Rooms and Conf columns exist only in conference mode.
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColWidth(mCol, 7);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Rooms");

                mExcelView.setColFontSize(mCol, 8);
                // Money columns take the sheet's currency format.
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColColor(mCol, mLightYellow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Conf");
            }

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColColor(mCol, mLightYellow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Levy");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColColor(mCol, mLightYellow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);

            mExcelView.setCellValue(mRow, mCol++, "Acc");

            // One money column per discovered product ID, named from the product cache, in the
            // array's order.
            foreach (var mItem in pNonAccProductIDsArray)
            {
                foreach (var mProductRow in SdlCache.Products)
                {
                    if (mProductRow.ProductID == mItem)
                    {
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setColWidth(mCol, 12);
                        mExcelView.setColColor(mCol, mLightYellow);
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, mProductRow.Name);
                    }
                }
            }
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColColor(mCol, mLightYellow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The last column holds each row's total formula.
            mExcelView.setCellValue(mRow, mCol++, "Totals");

            // Moves to the first data row.
            mRow++;

        }

        /// <summary>
        /// Maps each conference reservation ID to the number of active reservations at the active
        /// venue that point to it through Conf_ReservationID and carry an accommodation-type
        /// product. IDs go through in chunks of ChunkSize, so 2500 IDs run as 1000, 1000 and 500.
        /// An empty list runs no query and returns an empty map.
        /// </summary>
        async Task<Dictionary<int, int>> loadNoAccRooms(List<int> pConfResIDs)
        {
            var rooms = new Dictionary<int, int>();
            for (int start = 0; start < pConfResIDs.Count; start += ChunkSize)
            {
                var chunk = pConfResIDs.GetRange(start, Math.Min(ChunkSize, pConfResIDs.Count - start));
                string pResIDString = string.Join(",", chunk);
                // The WHERE test on ProductTypeType rejects rows that the LEFT JOINs left without
                // a product type, so only reservations with a known accommodation product are
                // counted.
                string mSQL = " SELECT SdReservations.Conf_ReservationID, COUNT(*) " + 
                              @" FROM SdReservations WITH (NOLOCK) " +
                              " LEFT JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID = SdReservations.ProductID" +
                              " LEFT JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID" +
                              " WHERE " +
                              " SdReservations.Conf_ReservationID IN (" + pResIDString + ")" +
                              " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                              " AND SdlProductTypes.ProductTypeType = " + (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation +
                              " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID +
                              " GROUP BY SdReservations.Conf_ReservationID";
                // IDs are integers joined with commas straight into the SQL text, so this query
                // takes no parameters.
                DataSet mDataSet = await HelperClass.GetDataSet1(mSQL, "");

                DataTable mDS = HelperClass.GetDataSetTable(mDataSet);
                if (mDS != null)
                {
                    foreach (DataRow mRow in mDS.Rows)
                    {
                        // A count of -1 from SQLObjectGetId is stored as 0.
                        rooms[DBUtils.SQLObjectGetId(mRow[0])] = (DBUtils.SQLObjectGetId(mRow[1]) == -1) ? 0 : Convert.ToInt32(mRow[1]);
                    }
                }
            }
            return rooms;
        }

        /// <summary>
        /// Sums transaction amounts per reservation key for one product type: Conference when
        /// pConfVenue is true, otherwise Accommodation. In conference mode the key is
        /// Conf_ReservationID, so transactions on linked reservations are grouped under that ID;
        /// otherwise each reservation's own ID is the key.
        /// </summary>
        async Task<Dictionary<int, decimal>> loadAccValues(bool isConf, List<int> pResIDs, bool pConfVenue)
        {
            var values = new Dictionary<int, decimal>();
            var key = isConf ? "SdReservations.Conf_ReservationID" : "SdReservations.ReservationID";
            for (int start = 0; start < pResIDs.Count; start += ChunkSize)
            {
                var chunk = pResIDs.GetRange(start, Math.Min(ChunkSize, pResIDs.Count - start));
                var ids = string.Join(",", chunk);
                // The filters sit in the INNER JOIN conditions, which for inner joins limit rows
                // just as a WHERE would: not cancelled reservations, and uncancelled,
                // untransferred transactions at the active venue that have a reservation and a
                // product.
                var sql = "SELECT " + key + ", SUM(Amount) FROM SdTransactions WITH (NOLOCK) " +
                          " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID = SdReservations.ReservationID " +
                          " AND SdReservations.ReservationStatusID <> " + (int)Infrastructure.Common.Enums.ReservationStatuses.Cancelled +
                          " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
                          " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
                          " AND SdlProductTypes.ProductTypeType = " + (pConfVenue ? (int)Infrastructure.Common.Enums.ProductTypeTypes.Conference : (int)Infrastructure.Common.Enums.ProductTypeTypes.Accommodation) +
                          " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND SdTransactions.Cancel_TransactionID IS NULL" +
                          " AND SdTransactions.IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID +
                          " AND " + key + " IN (" + ids + ") GROUP BY " + key;
                var ds = await HelperClass.GetDataSet1(sql, "");
                var dt = HelperClass.GetDataSetTable(ds);
                if (dt != null)
                {
                    // Each group row sets the sum for its key; the caller reads keys missing from
                    // the result as 0.
                    foreach (DataRow row in dt.Rows)
                        values[DBUtils.SQLObjectGetId(row[0])] = DBUtils.SQLObjectGetDecimal(row[1]);
                }
            }
            return values;
        }

        /// <summary>
        /// Sums levy transactions, those with a LevyID, per reservation key, using the same key
        /// choice and chunking as loadAccValues; unlike it, there is no product type or reservation
        /// status condition.
        /// </summary>
        async Task<Dictionary<int, decimal>> loadLevyValues(bool isConf, List<int> pResIDs)
        {
            var values = new Dictionary<int, decimal>();
            var key = isConf ? "SdReservations.Conf_ReservationID" : "SdReservations.ReservationID";
            for (int start = 0; start < pResIDs.Count; start += ChunkSize)
            {
                var chunk = pResIDs.GetRange(start, Math.Min(ChunkSize, pResIDs.Count - start));
                var ids = string.Join(",", chunk);
                // Only uncancelled, untransferred transactions with a reservation at the active
                // venue count.
                var sql = "SELECT " + key + ", SUM(Amount) FROM SdTransactions WITH (NOLOCK) " +
                          " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID =SdReservations.ReservationID " +
                          " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.LevyID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL" +
                          " AND SdTransactions.IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID +
                          " AND " + key + " IN (" + ids + ") GROUP BY " + key;
                var ds = await HelperClass.GetDataSet1(sql, "");
                var dt = HelperClass.GetDataSetTable(ds);
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                        values[DBUtils.SQLObjectGetId(row[0])] = DBUtils.SQLObjectGetDecimal(row[1]);
                }
            }
            return values;
        }

        /// <summary>
        /// Sums non-cancelled transactions on non-cancelled invoices per (invoice reservation ID,
        /// product) for the given products and the reservations in pResIDs, at the active venue.
        /// Unlike product discovery, there is no condition on the sign of the amount.
        /// </summary>
        async Task<Dictionary<(int, int), decimal>> loadProductAmounts(List<int> pResIDs, int[] pNonAccProductIDsArray)
        {
            var amounts = new Dictionary<(int, int), decimal>();
            // With no product columns there is nothing to load, so no query runs.
            if (pNonAccProductIDsArray == null || pNonAccProductIDsArray.Length == 0)
            {
                return amounts;
            }
            // Product IDs are the same in every chunk; only the reservation list changes.
            var productIDs = string.Join(",", pNonAccProductIDsArray);
            for (int start = 0; start < pResIDs.Count; start += ChunkSize)
            {
                var chunk = pResIDs.GetRange(start, Math.Min(ChunkSize, pResIDs.Count - start));
                var pResIDString = string.Join(",", chunk);
                string mSQL = "SELECT SdInvoices.ReservationID, SdTransactions.ProductID, SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK)" +
                              " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID" +
                              " INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" +
                              " WHERE" +
                              " SdTransactions.ProductID IN (" + productIDs + ")" +
                              " AND SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(false) +
                              " AND SdInvoices.ReservationID IN (" + pResIDString + ")" +
                              " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID +
                              " GROUP BY SdInvoices.ReservationID, SdTransactions.ProductID";
                DataSet mDataSet = await HelperClass.GetDataSet1(mSQL, "");

                DataTable mDS = HelperClass.GetDataSetTable(mDataSet);
                if (mDS != null)
                {
                    foreach (DataRow mRow in mDS.Rows)
                    {
                        // SUM returns NULL when every amount in the group is NULL; such groups are
                        // skipped and are later read as 0.
                        if (mRow[2] != DBNull.Value)  // Only dont use if NULL
                        {
                            amounts[(DBUtils.SQLObjectGetId(mRow[0]), DBUtils.SQLObjectGetId(mRow[1]))] = Convert.ToDecimal(mRow[2]);
                        }
                    }
                }
            }
            return amounts;
        }

        /// <summary>
        /// Returns one amount per product, in pNonAccProductIDsArray order, for a reservation: with
        /// products [5, 9] and only (R, 9) = 120 in the map, the result is [0, 120].
        /// </summary>
        decimal[] getAmounts(Dictionary<(int, int), decimal> pAmounts, int pResID, int[] pNonAccProductIDsArray)
        {
            var values = new decimal[pNonAccProductIDsArray.Length];
            for (int i = 0; i < pNonAccProductIDsArray.Length; i++)
                pAmounts.TryGetValue((pResID, pNonAccProductIDsArray[i]), out values[i]);
            return values;
        }
    }
}
