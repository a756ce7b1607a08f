/*
 * Builds a key statistics spreadsheet for the active venue over a date range. The sheet is split
 * into optional sections: nationality, business source, reservation type, pax per room, booked-by
 * account, payment-responsibility account and a venue-defined category. KeyStatsReport first fixes
 * the selected product types and the overall revenue total. Then, for each enabled section, it
 * writes a header row, one row per grouping value through printSource, and a totals row.
 * printSource turns each grouping into SQL filter text, queries room nights, bed nights, pax,
 * return guests and accommodation amount, and writes them at the shared mRow/mCol cursor. It also
 * adds them to running totals, which printKeyStatTotals prints and then clears. The finished sheet
 * is converted into a ReportModel.
 */
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Excel = ClosedXML.Excel;

namespace TorteBex.Key_Statistics
{
    /// <summary>
    /// Every helper reads and writes the same cursor, date, selection and total fields. The order
    /// in which KeyStatsReport calls them therefore decides both what is queried and where on the
    /// sheet it lands.
    /// </summary>
    public class KeyStats
    {
        /// <summary>
        /// Filled by getDates with one entry per day of the period, starting at mStartDate.
        /// </summary>
        private DateTime[] mDateArray;
        /// <summary>
        /// First day of the period, used at midnight through .Date in every query parameter.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// Last moment of the last selected day (23:59:59), so comparisons with "&lt;=" include
        /// that whole day.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// The cached product types whose IDs were selected. getProductType searches only this
        /// list, so it must be set before getSelectedParametersString runs.
        /// </summary>
        List<SdhProductTypeModel> mProductTypes;
        /// <summary>
        /// Sheet under construction. Rows and columns are 1-based and addressed through mRow/mCol.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by the header, detail and totals printers. Each printer leaves mCol
        /// at 1 and mRow on the next free row.
        /// </summary>
        int mCol;
        int mRow;
        /// <summary>
        /// Quoted, comma-separated list of the dates in mDateArray, rebuilt on every getDates call.
        /// </summary>
        string mDateArrayString;
        bool mIncludeConf = true;
        /// <summary>
        /// Inclusive day count of the period, set by getDates. It stays -1 until then.
        /// </summary>
        int mPeriod = -1;

        /// <summary>
        /// Running section totals, added to by printSource for every printed row and cleared by
        /// printKeyStatTotals once the totals row is written.
        /// </summary>
        int mTotalBedNights;
        int mTotalRoomNights;
        int mTotalAdults;
        int mTotalChild1;
        int mTotalChild2;
        int mTotalChild3;
        decimal mTotalStatsAmount;
        decimal mTotalReturnBN;
        /// <summary>
        /// Accommodation revenue for the whole selection. It is computed once per report and is the
        /// denominator of each row's Revenue %.
        /// </summary>
        decimal mPreTotalRevenue;
        /// <summary>
        /// Sum of the per-row percentages of the current section, printed as the section total for
        /// the percentage columns.
        /// </summary>
        decimal mTotalRevenuePerc;
        decimal mTotalRoomNightsPerc;

        /// <summary>
        /// Runs the enabled sections in a fixed order: nationality, business source, reservation
        /// types, pax, booked by, payment responsibility, then the venue text category. The end
        /// date is widened to 23:59:59 so the last selected day counts. The product filter string
        /// is built by the first enabled section and reused by the rest.
        /// </summary>
        public async Task<ReportModel> KeyStatsReport(DateTime pStartDate, DateTime pEndDate, bool pShowAmountVatIncl, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp,
          bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            List<string> description = new List<string>();
            // Must come before any getSelectedParametersString call, because getProductType
            // resolves product types only from mProductTypes.
            mProductTypes = getProductTypes(pProductTypes);
            string header = "Key Statistics";
            string selectedParString;

            description.Add("Key Statistics");
            description.Add("This reports selects all reservations where any part of the reservation falls within the start and end date to determine if it is included in the statistics.");

            description.Add("The bed nights is calculated by the number of adults  +  number of children * the number of nights of the reservation.");

            description.Add("Only those days that fall within the period selected will be calculated.");
            description.Add("The Return Guests column gets calculated by adding the bed nights for all reservations where the main guest has visited the venue on at least one previous occasion.");
            description.Add("The accommodation total displayed can either be displayed inclusive (default) or exclusive of tax depending whether the tax inclusive is selected or not.");

            // A fresh sheet and cursor for this run. Rows start at 1 and each section appends
            // below the previous one.
            mExcelView = new ClosedXML("Key Statistics");
            mCol = 1;
            mRow = 1;

            mStartDate = pStartDate;
            // Example: an end date of 30 Apr 00:00 becomes 30 Apr 23:59:59, so reservations
            // arriving any time on 30 Apr still match "DateArrival <= end".
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            selectedParString = string.Empty;

            // Calculated before any section, because printSource divides each row's amount by
            // mPreTotalRevenue. It uses the SdTransactions alias, so no reservation-type filter is
            // added to this total.
            mPreTotalRevenue = await preCalcualteTotalRevenueAmount(getSelectedParametersString("SdTransactions", pIncludeCompTypes, pShowGhostRooms, pProductTypes), pShowAmountVatIncl);
            // getSelectedParametersString never returns an empty string, so only the first enabled
            // section builds it and later sections reuse the same text.
            if (pNationality)
            {
                if (string.IsNullOrEmpty(selectedParString))
                {
                    selectedParString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                mCol = 1;
                printStatsDetailedHeader("Nationality");
                await printNationality(selectedParString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                // Prints and clears this section's totals and moves two rows down. The extra mRow
                // += 1 below leaves two blank rows before the next header.
                printKeyStatTotals();
                mRow += 1;
                mCol = 1;
            }


            // The same sequence repeats for each section: build the filter once, write the header,
            // add one row per grouping value, then print the totals.
            if (pBusSource)
            {
                if (string.IsNullOrEmpty(selectedParString))
                {
                    selectedParString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                mCol = 1;
                printStatsDetailedHeader("Business Source");
                printReferal(selectedParString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow += 1;
                mCol = 1;
            }
            if (pResType)
            {
                if (string.IsNullOrEmpty(selectedParString))
                {
                    selectedParString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                printStatsDetailedHeader("Reservation Types");
                printReservationType(selectedParString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow += 1;
                mCol = 1;
            }
            if (pResPax)
            {
                if (string.IsNullOrEmpty(selectedParString))
                {
                    selectedParString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                printStatsDetailedHeader("Reservation Adult Pax");
                printReservationPax(selectedParString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow += 1;
                mCol = 1;
            }
            if (pBookedBy)
            {
                if (string.IsNullOrEmpty(selectedParString))
                {
                    selectedParString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                printStatsDetailedHeader("Booked By");
                printBookedBy(selectedParString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow += 1;
                mCol = 1;
            }
            if (pPayResp)
            {
                if (string.IsNullOrEmpty(selectedParString))
                {
                    selectedParString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                printStatsDetailedHeader("Payment Responsibility");
                printPayResponsibility(selectedParString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow += 1;
                mCol = 1;
            }
            if (pResText1)
            {
                if (string.IsNullOrEmpty(selectedParString))
                {
                    selectedParString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                // The header text for this section comes from the venue's own name for the
                // category, not from a fixed label.
                printStatsDetailedHeader(SdlCache.ActiveVenue.ReservationText1);
                printUserCats(selectedParString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow += 1;
                mCol = 1;
            }

            // Only the finished sheet and the description lines are handed on. The original,
            // unwidened start and end dates are passed for display.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Sums accommodation transaction amounts for active, non-no-show reservations of the
        /// active venue that match the product filter. When VAT exclusion is requested, it deducts
        /// tax from the total through returnAmountExclVat.
        /// </summary>
        private async Task<decimal> preCalcualteTotalRevenueAmount(string pWhereStr, bool pShowAmountVatIncl)
        {
            decimal amount;
            amount = decimal.Zero;
            // Starts with " AND " because getAccomAmountSumSQLStr appends this text directly after
            // its own WHERE conditions.
            string whereStr = " AND SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
              + " AND SdReservations.ReservationStatusID <> " + 5.ToString() + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + (string.IsNullOrEmpty(pWhereStr) ? "" : pWhereStr);
            string dt = getAccomAmountSumSQLStr(mStartDate, mEndDate, whereStr, false);
            // Both dates are bound at midnight. @EndDate is therefore the start of the last
            // selected day, not mEndDate's 23:59:59.
            List<DBParam> parameters = new List<DBParam>
      {
        new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate.Date },
        new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate.Date }
      };
            // The aggregate yields a single row. A DBNull sum, which happens when no transaction
            // matches, is counted as zero.
            DataTable dt1 = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(dt, parameters));
            foreach (DataRow row in dt1.Rows)
            {
                amount += row[0] == DBNull.Value ? decimal.Zero : BelraBex.DBUtils.SQLObjectGetDecimal(row[0]);
            }
            // Here tax is removed from the grand total by a venue tax rate. printSource instead
            // subtracts the summed Tax1 of the matching transactions.
            if (!pShowAmountVatIncl)
            {
                returnAmountExclVat(ref amount);
            }
            return amount;
        }

        /// <summary>
        /// Builds the SQL fragment that limits rows to the selected accommodation products. For
        /// alias "SdReservations" and products 12 and 15 it yields " AND (SdReservations.ProductID
        /// = 12 OR SdReservations.ProductID = 15)". It appends " AND
        /// SdReservations.ReservationTypeID &lt;&gt;1" when comp types are excluded and the alias
        /// is not SdTransactions.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias, bool pIncludeCompTypes, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            string productIDStr = "";
            // A blank alias leaves column names unqualified. Otherwise the alias gets a trailing
            // dot, so "R" becomes "R.ProductID".
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias = pTableAlias + ".";
            }
            // With no selected types the loop is skipped and the IS NULL branch below is used.
            if (pProductTypes.Count > 0)
            {
                foreach (SdhProductModel T in SdlCache.Products)
                {
                    // Returns null for products whose type is not among the selected types, so
                    // those products are left out.
                    SdhProductTypeModel PT = getProductType(T.ProductTypeID);
                    if (PT != null && T.IsActive)
                    {
                        // Only 24-hour accommodation types that are neither conference rooms nor
                        // conference types contribute product IDs.
                        if (BelraBex.SdhProductType.IsTypeAccommodation(T.ProductTypeID) && PT.Is24Hours && !PT.IsConferenceRoom && !PT.IsConference)
                        {
                            // Ghost-room products are added only when pShowGhostRooms is set.
                            // Every other qualifying product is added in both cases.
                            if (pShowGhostRooms)
                            {
                                productIDStr = productIDStr + pTableAlias + "ProductID = " + T.ProductID.ToString() + " OR ";
                            }
                            else
                            {
                                if (!PT.IsGhostRoom)
                                {
                                    productIDStr = productIDStr + pTableAlias + "ProductID = " + T.ProductID.ToString() + " OR ";
                                }
                            }
                        }

                    }

                }
            }




            if (!string.IsNullOrEmpty(productIDStr.Trim()))
            {
                // Drops the final " OR " (4 characters) that each appended product leaves behind.
                productIDStr = productIDStr.Substring(0, productIDStr.Length - 4);
                productIDStr = " AND (" + productIDStr + ")";
            }
            else
            {
                // When no product qualifies, the filter becomes "ProductID IS NULL" rather than an
                // empty string, so callers still get a restriction.
                productIDStr = " AND " + pTableAlias + "ProductID IS NULL";
            }
            // The "." appended earlier keeps "SdTransactions." containing "SdTransactions", so
            // transaction queries never get the reservation-type condition.
            if (!pIncludeCompTypes && !pTableAlias.Contains("SdTransactions"))
            {
                productIDStr = productIDStr + " AND " + pTableAlias + "ReservationTypeID <>" + 1.ToString();

            }

            return productIDStr;

        }

        /// <summary>
        /// Writes a bold section header at mRow and sets widths, alignments and formats for the 12
        /// columns that printSource and printKeyStatTotals fill. The order is: label, account
        /// number, room nights, room nights %, bed nights, adults, three child columns, return
        /// guests, amount, revenue %.
        /// </summary>
        private void printStatsDetailedHeader(string pSourceHeader)
        {
            // Shrinks the font of columns 1 to 8 to size 8.
            for (int a = 1; a <= 8; a++)
            {
                mExcelView.setColFontSize(a, 8);
            }
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            // Column 1 holds the grouping label and is widened to 25 and set to text format.
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, pSourceHeader);
            mCol += 1;
            // Only account-based sections get an "Account Number" heading. The other sections
            // still skip column 2, keeping every later column in the same position.
            if (pSourceHeader == "Booked By" || pSourceHeader == "Payment Responsibility")
            {

                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Account Number");
                mCol += 1;
            }
            else
            {
                mCol += 1;
            }

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Room Nights");
            mCol += 1;

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Center);
            // A percentage format, so the fraction stored by printSource (for example 0.15) shows
            // as 15.0%.
            mExcelView.setColFormat(mCol, "0.0%");
            mExcelView.setCellValue(mRow, mCol, "Room Nights %");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Bed Nights");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Adults");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            // Columns 7 to 9 are text-formatted because their headings come from venue-defined
            // child labels.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, SdlCache.ActiveVenue.Child1Text);
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, SdlCache.ActiveVenue.Child2Text);
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, SdlCache.ActiveVenue.Child3Text);
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Return Guests");
            mCol += 1;

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Center);
            // The amount column uses the sheet's currency format.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mCol += 1;

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, Excel.XLDrawingHorizontalAlignment.Center);
            mExcelView.setColFormat(mCol, "0.0%");
            mExcelView.setCellValue(mRow, mCol, "Revenue %");
            // Detail rows start on the row under the header at column 1.
            mRow += 1;
            mCol = 1;
        }
        /// <summary>
        /// Writes one row per country of the main contact. The reservation IDs are looked up first
        /// and passed to printSource as an IN list. Countries whose lookup returns no reservations
        /// are skipped without a row.
        /// </summary>
        private async Task printNationality(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            string whereStr = "";
            List<int> reservationIDList = null;
            string reserIDStr = "";
            // The country list covers every reservation overlapping the period. It is narrowed per
            // country by the product filter and by getFoliosFromRes's own conditions.
            CountryStruct[] Countries = await selectDistinctCountries(mStartDate, mEndDate);
            for (int i = 0; i < Countries.Length; i++)
            {
                reservationIDList = null;
                reserIDStr = "";
                // The contacts table name is resolved at run time through
                // SdlCache.GetSharedTableName, so the CountryID column is qualified with that
                // name.
                whereStr = " AND " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + Countries[i].CountryID.ToString()
                          + (string.IsNullOrEmpty(pSelectedParametersString) ? getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes) : pSelectedParametersString);
                // Looks up by stay dates (pDateEffective false), so these are the reservations
                // overlapping the period, not the ones with transactions in it.
                reservationIDList = await getFoliosFromRes(mStartDate, mEndDate, true, whereStr, false);
                if (reservationIDList != null)
                {
                    foreach (int reservationID in reservationIDList)
                    {
                        reserIDStr = reserIDStr + reservationID.ToString() + ",";
                    }
                }
                // Example: IDs 101 and 104 give "101,104," and the trailing comma is then dropped.
                if (!string.IsNullOrEmpty(reserIDStr.Trim()))
                {
                    reserIDStr = reserIDStr.Remove(reserIDStr.Length - 1, 1);
                    // Passes the product filter in the pAmountWhere slot and an empty
                    // pSelectedParametersString, so printSource rebuilds the reservation filter
                    // itself.
                    printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl
                        , "", "", Countries[i].CountryName, " AND SdReservations.ReservationID in ( " + reserIDStr + " )", pSelectedParametersString, "");
                }
            }
        }

        /// <summary>
        /// Country ID and display name read from the database for the nationality section.
        /// </summary>
        struct CountryStruct
        {
            public int CountryID;
            public string CountryName;
        }

        /// <summary>
        /// Lists each distinct contact country among active reservations of the active venue that
        /// overlap the period. Reservations with ReservationStatusID 5 are excluded.
        /// </summary>
        private async Task<CountryStruct[]> selectDistinctCountries(DateTime pStartDate, DateTime pEndDate)
        {
            List<CountryStruct> countries = new List<CountryStruct>();
            string contactsTableName = SdlCache.GetSharedTableName("SdContacts");
            // The overlap test "DateDepart > start AND DateArrival <= end" ignores the departure
            // day. For 1 to 3 Apr, a stay from 31 Mar to 1 Apr is excluded, while one arriving 3
            // Apr is included.
            string strBase = " FROM " + contactsTableName + "  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON  "
              + contactsTableName + ".ContactID = SdReservations.ContactID INNER JOIN SlCountries WITH (NOLOCK) "
              + " ON " + contactsTableName + ".CountryID = SlCountries.CountryID " + " WHERE "
              + " DateDepart > @DateArrival AND DateArrival<= @DateDepart "
                + " AND SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.ReservationStatusID <> "
                + 5.ToString() + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();

            // DISTINCT on ID and name gives one entry per country, even when many reservations
            // share it.
            string strSQL = "SELECT DISTINCT " + contactsTableName + ".CountryID,SlCountries.Name " + strBase;
            try
            {
                List<DBParam> parameters = new List<DBParam>
        {
          new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = pStartDate.Date },
          new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = pEndDate }
        };
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(strSQL, parameters));
                foreach (DataRow row in dt.Rows)
                {
                    countries.Add(new CountryStruct()
                    {
                        CountryID = BelraBex.DBUtils.SQLObjectGetId(row[0]),
                        CountryName = BelraBex.DBUtils.SQLObjectGetString(row[1])

                    });
                }
            }
            catch (Exception exc)
            {
                // Rethrows with the same message and keeps the original exception as
                // InnerException.
                throw new Exception(exc.Message, exc);
            }
            return countries.ToArray();
        }

        /// <summary>
        /// Returns IDs of reservations for the active venue that match pWhereStr. Matching is by
        /// stay overlap or, with pDateEffective, by having a transaction dated in the period. The
        /// list can be empty but is never null.
        /// </summary>
        private async Task<List<int>> getFoliosFromRes(DateTime pStartDate, DateTime pEndDate, bool pIsActive, string pWhereStr, bool pDateEffective)
        {
            string strSQL;
            // Recomputes the end of the last day, so any time passed in becomes 23:59:59 of that
            // date.
            pEndDate = pEndDate.Date.AddDays(1);
            pEndDate = pEndDate.AddSeconds(-1);
            List<int> folios = new List<int>();
            strSQL = "SELECT SdReservations.ReservationID FROM SdReservations  WITH (NOLOCK) INNER JOIN "
              + SdlCache.GetSharedTableName("SdContacts")
              + " WITH (NOLOCK) ON  " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID";
            // The transaction join is added only for the effective-date variant, because only that
            // WHERE branch references SdTransactions.
            if (pDateEffective)
            {
                strSQL = strSQL + " INNER JOIN SdTransactions WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID";

            }

            strSQL = strSQL + " WHERE ";
            if (pDateEffective)
            {
                strSQL = strSQL + " SdTransactions.DateEffective >= @DateArrival  AND SdTransactions.DateEffective<= @DateDepart ";
            }
            else
            {
                strSQL = strSQL + " DateDepart > @DateArrival  AND DateArrival<= @DateDepart ";
            }

            // Rows flagged as conference rooms, no-shows or temporary storage are excluded.
            // pWhereStr is appended last and must begin with " AND".
            strSQL = strSQL + " AND SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) + " AND IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
              + " AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
              + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString()
              + " AND SdReservations.ReservationStatusID <> " + 5.ToString() + " " + pWhereStr;
            // The transaction join can repeat a reservation once per transaction, so GROUP BY
            // collapses the result to one ID each.
            if (pDateEffective)
            {
                strSQL = strSQL + " GROUP BY SdReservations.ReservationID";

            }


            try
            {
                List<DBParam> parameters = new List<DBParam>
        {
          new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = pStartDate.Date },
          new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = pEndDate }
        };
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(strSQL, parameters));
                foreach (DataRow row in dt.Rows)
                {
                    folios.Add(BelraBex.DBUtils.SQLObjectGetId(row[0]));
                }
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message, exc);
            }
            return folios;
        }

        /// <summary>
        /// Computes and writes one statistics row for a grouping value. The value is given either
        /// as a column name plus ID (pFieldDBName and pFieldID) or as ready SQL (pWhere), which
        /// takes precedence when not empty. It returns false and writes nothing when the grouping
        /// has no room nights. Every caller here passes pIsYearlyReport false, so the full
        /// 12-column row is written.
        /// </summary>
        private bool printSource(bool pIsYearlyReport, bool pIncludeCompTypes, bool pShowGhostRooms, List<TypeStruct> pProductTypes, bool pShowAmountVatIncl, string pFieldID, string pFieldDBName,
          string pFieldName, string pWhere, string pAmountWhere, string pSelectedParametersString = "")
        {
            bool rtn = false;
            int nrOfAdults = 0;
            int nrOfChild1 = 0;
            int nrOfChild2 = 0;
            int nrOfChild3 = 0;
            decimal roomNightPercentage = 0;
            decimal bedNightPercentage = 0;
            int returnBedNights = 0;
            decimal totalAmount = 0;
            string whereStr;
            string accomAmountSumWhereStr;
            int totalProductAvailableBedNights = 0;
            int totalProductAvailableRoomNights = 0;
            int bedNights = 0;
            int roomNights = 0;
            decimal totalTax = 0;
            // Rebuilds mDateArray and mPeriod for the current mStartDate/mEndDate. Both dates are
            // passed back unchanged.
            getDates(mStartDate, mEndDate);
            // Base reservation conditions without a leading AND. They are reused for both the
            // reservation filter and the transaction-amount filter.
            whereStr = " SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID <> " + 5.ToString() + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();
            accomAmountSumWhereStr = whereStr;
            // pWhere already carries its own AND, as in "AND SdReservations.Agent_AccountID IS
            // NULL".
            if (pWhere.Length > 0)
            {
                whereStr = whereStr + " " + pWhere + (string.IsNullOrEmpty(pSelectedParametersString) ? getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes) : pSelectedParametersString);
                // The amount filter always rebuilds the product filter with the SdTransactions
                // alias, so transaction sums never get the reservation-type condition.
                accomAmountSumWhereStr = accomAmountSumWhereStr + " " + pWhere + getSelectedParametersString("SdTransactions", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
            }
            else
            {
                // Example: pFieldDBName "ReferalID" and pFieldID "7" produce " AND
                // SdReservations.ReferalID = 7" followed by the product filter.
                whereStr = whereStr + " AND SdReservations." + pFieldDBName + " = " + pFieldID + (string.IsNullOrEmpty(pSelectedParametersString) ? getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes) : pSelectedParametersString);
                accomAmountSumWhereStr = accomAmountSumWhereStr + " AND SdReservations." + pFieldDBName + " = " + pFieldID + getSelectedParametersString("SdTransactions", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
            }
            // Room and bed nights are counted per night inside the period, so a stay partly
            // outside the range contributes only its nights within it.
            getRNBN(whereStr, out bedNights, out roomNights);
            // Queried again for every row, although it depends only on the period and the product
            // selection.
            getTotalAvailabaleRNBN(pProductTypes, pIncludeCompTypes, pShowGhostRooms, out totalProductAvailableBedNights, out totalProductAvailableRoomNights);

            // Groupings with no room nights in the period produce no row and add nothing to the
            // totals.
            if (roomNights > 0)
            {
                rtn = true;
                // The two reservation filters add the stay-overlap test in brackets. The pax
                // filter also carries the WHERE keyword, because getSourceDetails inserts it right
                // after the table name.
                getSourceDetails(" AND " + accomAmountSumWhereStr,
                    " AND " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)",
                    "WHERE " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)"
                    , pIsYearlyReport, out nrOfAdults, out nrOfChild1, out nrOfChild2, out nrOfChild3, out returnBedNights, out totalAmount, out totalTax);
                // Deducts the summed Tax1 of the same transactions from the amount.
                if (!pShowAmountVatIncl)
                {
                    totalAmount = totalAmount - totalTax;
                }
                if (!pIsYearlyReport)
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, pFieldName);
                    mCol += 1;
                }
                //Account no is only printed for Booked By and Payment Responsibility otherwise blank column
                if ((pFieldDBName == "Other_AccountID" || pFieldDBName == "Agent_AccountID"))
                {
                    // getAccountNumber is awaited synchronously. For the "Guest" rows pFieldID is
                    // " IS NULL ", which returns an empty string without a query.
                    mExcelView.setCellFormatText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, Task.Run(async () => await getAccountNumber(pFieldID)).Result);
                }
                else
                {
                    // Column 2 is written empty, so every later value lands under its header.
                    mExcelView.setCellValue(mRow, mCol, string.Empty);
                }
                // From here the write order must match printStatsDetailedHeader: room nights in
                // column 3 through revenue % in column 12.
                mCol += 1;
                mExcelView.setCellValue(mRow, mCol, roomNights);
                mCol += 1;
                if (!pIsYearlyReport)
                {
                    // Share of available room nights. Example: 45 of 300 available gives 0.15,
                    // shown as 15.0%. A zero availability writes 0 instead of dividing.
                    roomNightPercentage = totalProductAvailableRoomNights != 0 ? ((decimal)roomNights / (decimal)totalProductAvailableRoomNights) : decimal.Zero;

                    mExcelView.setCellValue(mRow, mCol, roomNightPercentage);
                    mCol += 1;
                }
                mExcelView.setCellValue(mRow, mCol, bedNights);
                mCol += 1;
                if (!pIsYearlyReport)
                {
                    mExcelView.setCellValue(mRow, mCol, nrOfAdults);
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, nrOfChild1);
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, nrOfChild2);
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, nrOfChild3);
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, returnBedNights);
                    mCol += 1;
                }
                mExcelView.setCellValue(mRow, mCol, totalAmount);
                mCol += 1;
                if (!pIsYearlyReport)
                {
                    // Share of the report-wide accommodation revenue. Example: 2,000 of 40,000
                    // gives 0.05. A zero total writes 0.
                    bedNightPercentage = mPreTotalRevenue != decimal.Zero ? (totalAmount / mPreTotalRevenue) : decimal.Zero;
                    mExcelView.setCellValue(mRow, mCol, bedNightPercentage);
                    mCol += 1;
                }
                if (!pIsYearlyReport)
                {
                    mRow += 1;
                }
                // Running totals for printKeyStatTotals. The percentage totals are plain sums of
                // the row percentages.
                mTotalBedNights += bedNights;
                mTotalRoomNights += roomNights;
                if (!pIsYearlyReport)
                {
                    mTotalAdults += nrOfAdults;
                    mTotalChild1 += nrOfChild1;
                    mTotalChild2 += nrOfChild2;
                    mTotalChild3 += nrOfChild3;
                    mTotalRevenuePerc += bedNightPercentage;
                    mTotalRoomNightsPerc += roomNightPercentage;
                }
                mTotalStatsAmount += totalAmount;
                mTotalReturnBN += returnBedNights;
            }
            return rtn;

        }
        /// <summary>
        /// Sets mPeriod to the inclusive number of days and fills mDateArray and mDateArrayString
        /// with those days.
        /// </summary>
        private void getDates(DateTime pStartDate, DateTime pEndDate)
        {
            mDateArrayString = "";
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            // Example: start 1 Apr, end 3 Apr 23:59:59 gives 3 Apr minus 31 Mar, that is 3 days.
            // mPeriod is 0 only when the end date is the day before the start.
            mPeriod = (mEndDate.Date - mStartDate.AddDays(-1).Date).Days;
            if (mPeriod >= 0)
            {
                // The zero case stores just the start date, formatted dd/MM/yyyy and without
                // quotes.
                if (mPeriod == 0)
                {
                    mDateArray = new DateTime[1];
                    mDateArray[0] = mStartDate.Date;
                    mDateArrayString = mStartDate.ToString("dd/MM/yyyy");
                }
                else
                {
                    // Example: for 3 days the string is built as 'd1','d2','d3', using the current
                    // culture's short date format.
                    mDateArray = new DateTime[mPeriod];
                    for (int i = 0; i < mPeriod; i++)
                    {
                        mDateArray[i] = mStartDate.AddDays(i).Date;
                        mDateArrayString += "'" + mDateArray[i].ToShortDateString() + "',";
                    }
                }
            }
            // In the multi-day case this strips the trailing comma left by the loop.
            if (mDateArrayString.Length > 1)
            {
                mDateArrayString = mDateArrayString.Remove(mDateArrayString.Length - 1, 1);
            }
        }



        /// <summary>
        /// Counts bed nights (persons per occupied night) and room nights (reservations per
        /// occupied night) for reservations matching pWhereStr. Only nights from the period start
        /// to its end are counted.
        /// </summary>
        private void getRNBN(string pWhereStr, out int bedNights, out int roomNights)
        {
            // Both outputs start at zero, so a period with no matching stays yields zero without
            // any special case.
            roomNights = bedNights = 0;
            try
            {
                List<DBParam> parameters = new List<DBParam>
        {
          new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate.Date },
          new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate }
        };
                // The T-SQL walks the period in blocks of up to 101 days. Each block uses a
                // recursive CTE of single days and returns one result set, with a row per day
                // holding the persons in house and the count of reservations in house. The blocks
                // stay within SQL Server's default recursion limit of 100. A night counts when the
                // guest arrived on or before that day and departs after it.
                string strSQL = "DECLARE @Date AS DATETIME; "
                    + "SET @Date = @StartDate; "
                    + "DECLARE @ToDate AS DATETIME;"
                    + "IF(@EndDate > DATEADD(DAY, 100, @StartDate)) "
                    + "set @ToDate = DATEADD(DAY, 100, @StartDate); "
                    + "ELSE "
                    + "set @ToDate = @EndDate;"
                    + "WHILE(@Date <= @EndDate) "
                    + "BEGIN; "
                    + "WITH mycte AS ("
                    + "	SELECT CAST(@Date AS DATETIME) DateValue "
                    + "UNION ALL "
                    + "SELECT DATEADD(DAY,1,DateValue) "
                    + "FROM mycte "
                    + "WHERE DATEADD(DAY,1,DateValue) <= @ToDate) "
                    + "SELECT (SELECT SUM( Adults + Child1 + Child2 + Child3 ) "
                    + "FROM SdReservations WITH (NOLOCK) "
                    + "WHERE " + pWhereStr + " AND SdReservations.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND DateDepart> DateValue AND DateArrival<= DateValue),"
                    + "(SELECT COUNT(*) "
                    + " From SdReservations WITH (NOLOCK) WHERE "
                    + " DateDepart> DateValue AND DateArrival<= DateValue AND "
                    + " IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)
                    + " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString()
                    + " AND " + pWhereStr + " AND SdReservations.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
                    + " AND SdReservations.ReservationStatusID <> " + 5.ToString()
                    + ") "
                    + "FROM mycte; SET @Date = (@ToDate + 1); IF(@EndDate > DATEADD(DAY, 100, @Date)) set @ToDate = DATEADD(DAY, 100, @Date); ELSE set @ToDate = @EndDate; END;";


                // The query is awaited synchronously. One DataTable comes back per 101-day block.
                DataSet recordSet = Task.Run(async () => await HelperClass.GetDataSet2(strSQL, parameters)).Result;
                // Every row of every block is summed. Example: 2 adults and 1 child staying 1 to 3
                // Apr inside the period count 2 room nights and 6 bed nights, because 3 Apr is the
                // departure day.
                if (recordSet != null && recordSet.Tables != null && recordSet.Tables.Count > 0)
                {
                    foreach (DataTable dataTable in recordSet.Tables)
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            // A day with no matching reservation returns NULL from SUM, which is
                            // counted as zero.
                            bedNights = bedNights + (row[0] == DBNull.Value ? 0 : Convert.ToInt32(row[0]));
                            roomNights = roomNights + (row[1] == DBNull.Value ? 0 : Convert.ToInt32(row[1]));
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                // Rethrows with the same message, keeping the original as InnerException.
                throw new Exception(exc.Message, exc);
            }
        }

        /// <summary>
        /// Calculates total available room nights and bed nights for the period
        /// </summary>
        private void getTotalAvailabaleRNBN(List<TypeStruct> pProductTypes, bool pIncludeCompTypes, bool pShowGhostRooms, out int totAvailableBN, out int totAvailableRN)
        {
            //Calculates total available room nights and bed nights for the period
            totAvailableRN = totAvailableBN = 0;

            // Counts each active accommodation product of the active venue whose type is selected,
            // 24-hour and not a conference type. Each such product adds one room and its type's
            // MaxPax beds.
            foreach (SdhProductModel P in SdlCache.Products)
            {
                if (P.IsActive && P.VenueID == SdlCache.ActiveVenue.VenueID && BelraBex.SdhProduct.IsAccommodation(P.ProductID))
                {
                    // Unlike getSelectedParametersString, this checks the passed pProductTypes
                    // directly rather than mProductTypes.
                    if (pProductTypes.Count(PT => PT.TypeID == P.ProductTypeID) > 0)
                    {
                        if (BelraBex.SdhProductType.IsType24Hours(P.ProductTypeID))
                        {
                            if (!BelraBex.SdhProduct.IsConference(P.ProductTypeID))
                            {
                                totAvailableRN = totAvailableRN + 1;
                                // Beds come from the first cached type with the product's ID that
                                // is not a conference room. A product whose matching type is a
                                // conference room still counts as a room but adds no beds.
                                foreach (SdhProductTypeModel PT in SdlCache.ProductTypes)
                                {
                                    if (P.ProductTypeID == PT.ProductTypeID && !PT.IsConferenceRoom)
                                    {
                                        totAvailableBN = totAvailableBN + PT.MaxPax;
                                        break;
                                    }

                                }
                            }
                        }
                    }

                }
            }

            // Multiplies by the inclusive number of days. Example: 10 rooms of MaxPax 2 over 1 to
            // 30 Apr give 300 room nights and 600 bed nights.
            totAvailableRN = totAvailableRN * ((mEndDate.Date - mStartDate.Date).Days + 1);
            totAvailableBN = totAvailableBN * ((mEndDate.Date - mStartDate.Date).Days + 1);


            // Sums the room and bed nights of reservations with ReservationStatusID 5 that touch
            // the period, counting only nights inside it. The nested CASE picks the overlap: a
            // stay fully inside counts arrival to departure; a stay covering the whole period
            // counts the period days plus one; a stay that starts inside counts arrival to the end
            // plus one; a stay that ends inside counts the start to departure. ISNULL turns an
            // empty match into 0.
            string strSQL = "SELECT ISNULL(SUM(singleRN),0) AS totalRNBlocked,ISNULL(SUM(singleBN),0) AS totalBNBlocked FROM SdReservations AS R WITH (NOLOCK) INNER JOIN "
                + "(SELECT rnR.ReservationID,CASE WHEN ((@StartDate <= rnR.DateArrival) AND (@EndDate >= rnR.DateDepart)) THEN SUM(DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) "
                + "ELSE CASE WHEN ((@StartDate > rnR.DateArrival) AND (@EndDate < rnR.DateDepart)) THEN SUM(DATEDIFF(DAY, @StartDate, @EndDate) + 1) "
                + "ELSE CASE WHEN (@StartDate <= rnR.DateArrival) THEN SUM(DATEDIFF(DAY, rnR.DateArrival, @EndDate) + 1) "
                + "ELSE CASE WHEN (@EndDate >= rnR.DateArrival) THEN SUM(DATEDIFF(DAY, @StartDate, rnR.DateDepart)) "
                + "ELSE SUM(DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) end end end end AS singleRN,"

              + "CASE WHEN ((@StartDate <= rnR.DateArrival) AND (@EndDate >= rnR.DateDepart)) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) "
                + "ELSE CASE WHEN ((@StartDate > rnR.DateArrival) AND (@EndDate < rnR.DateDepart)) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * (DATEDIFF(DAY, @StartDate, @EndDate) + 1)) "
                + "ELSE CASE WHEN (@StartDate <= rnR.DateArrival) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * (DATEDIFF(DAY, rnR.DateArrival, @EndDate) + 1)) "
                + "ELSE CASE WHEN (@EndDate >= rnR.DateArrival) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, @StartDate, rnR.DateDepart)) "
                + "ELSE SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) end end end end AS singleBN "
                + "FROM SdReservations AS rnR WITH (NOLOCK) "
                + "INNER JOIN (SELECT P.ProductID, (SELECT PT.MaxPax FROM SdlProductTypes AS PT WITH (NOLOCK) WHERE PT.ProductTypeID=P.ProductTypeID) AS maxPax FROM SdlProducts P WITH (NOLOCK)) P ON rnR.ProductID = P.ProductID "
                + "GROUP BY rnR.DateArrival, rnR.DateDepart, rnR.ReservationID) rnR "
                + "ON rnR.ReservationID=R.ReservationID "
                + "WHERE R.DateArrival <= @EndDate AND R.DateDepart >=@StartDate "
              + "AND R.ReservationStatusID = " + 5.ToString()
              + " AND R.IsConfRoom = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
                 + " AND R.IsConference = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
                + " AND R.IsActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)
                + getSelectedParametersString("R", pIncludeCompTypes, pShowGhostRooms, pProductTypes);

            // @EndDate is 23:59:59 of the last day. DATEDIFF(DAY) counts only date boundaries, so
            // 1 Apr to 30 Apr 23:59:59 gives 29, and 30 with the +1.
            List<DBParam> parameters = new List<DBParam>();
            DBParam pm = new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate.Date };
            parameters.Add(pm);
            pm = new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate };
            parameters.Add(pm);

            // The query is awaited synchronously by reading Result.
            DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, parameters).Result);

            int roomNightsBlocked = 0;
            int bedNightsBlocked = 0;

            // The aggregate returns one row. Its values are the counts to subtract.
            foreach (DataRow row in dt.Rows)
            {
                roomNightsBlocked = Convert.ToInt32(row[0]);
                bedNightsBlocked = Convert.ToInt32(row[1]);
            }

            // Available nights are reduced by the nights taken by those reservations. Example: 300
            // available minus 20 gives 280.
            totAvailableRN = totAvailableRN - roomNightsBlocked;
            totAvailableBN = totAvailableBN - bedNightsBlocked;
        }
        /// <summary>
        /// Runs one combined SELECT and returns the accommodation amount, its Tax1 sum, the
        /// return-guest count and, unless pIsYearlyReport is set, adult and child sums. All filters
        /// are passed in as finished SQL text.
        /// </summary>
        private void getSourceDetails(string paccomAmountSumWhereStr, string pReturnBNWhere, string pPaxAllWhere,
          bool pIsYearlyReport, out int pAdults, out int pChild1, out int pChild2, out int pChild3, out int pReturnBN, out decimal pAmount, out decimal pTotalTax)
        {
            pAdults = pChild1 = pChild2 = pChild3 = pReturnBN = 0;
            pAmount = pTotalTax = decimal.Zero;
            // pEffectiveDate is passed as false. The resulting text already ends with the
            // DateEffective range on @StartDate/@EndDate.
            string accomAmountSumStr = getAccomAmountSumSQLStr(mStartDate, mEndDate, paccomAmountSumWhereStr, false);
            // The tax query is the amount query with only its SUM replaced. It depends on
            // getAccomAmountSumSQLStr producing exactly "SUM(Amount)", and if that text changes
            // the replacement silently does nothing.
            string accomTaxSumStr = accomAmountSumStr.Replace("SUM(Amount)", "SUM(SdTransactions.Tax1)");
            // pReturnBNWhere already includes the stay-overlap test on @DateArrival/@DateDepart.
            string returnBNStr = getReturnBNSQLStr(pReturnBNWhere);
            try
            {
                // Both parameter name pairs are needed: the amount subqueries use
                // @StartDate/@EndDate, while the return-guest and pax subqueries use
                // @DateArrival/@DateDepart.
                List<DBParam> parameters = new List<DBParam>
        {
          new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = mStartDate.Date },
          new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = mEndDate },
          new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate.Date },
          new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate }
        };
                // Each part is a scalar subquery, so the statement yields one row with one column
                // per value, read by position below.
                string strSQL = "Select (" + accomAmountSumStr + "),(" + accomTaxSumStr + "),(" + returnBNStr + ")";
                // The four pax subqueries add columns 3 to 6, which the reading loop uses only in
                // the same non-yearly case.
                if (!pIsYearlyReport)
                {
                    strSQL = strSQL + ",(SELECT SUM(Adults) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child1) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child2) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child3) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + ")";
                }
                // The query is awaited synchronously through Task.Run.
                DataTable dt = HelperClass.GetDataSetTable(Task.Run(async () => await HelperClass.GetDataSet2(strSQL, parameters)).Result);
                // Any subquery that matches nothing returns NULL, which is read as zero.
                foreach (DataRow row in dt.Rows)
                {
                    pAmount += row[0] == DBNull.Value ? decimal.Zero : BelraBex.DBUtils.SQLObjectGetDecimal(row[0]);
                    pTotalTax += row[1] == DBNull.Value ? decimal.Zero : BelraBex.DBUtils.SQLObjectGetDecimal(row[1]);
                    pReturnBN += row[2] == DBNull.Value ? 0 : Convert.ToInt32(row[2]);
                    if (!pIsYearlyReport)
                    {
                        pAdults += row[3] == DBNull.Value ? 0 : Convert.ToInt32(row[3]);
                        pChild1 += row[4] == DBNull.Value ? 0 : Convert.ToInt32(row[4]);
                        pChild2 += row[5] == DBNull.Value ? 0 : Convert.ToInt32(row[5]);
                        pChild3 += row[6] == DBNull.Value ? 0 : Convert.ToInt32(row[6]);
                    }
                }

            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message, exc);
            }
        }

        public static String getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            // Appended after pWhereStr, so the effective-date range always applies, whatever
            // filter the caller adds.
            string dateWhereStr = " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
            String strSQL = "SELECT SUM(Amount) FROM SdTransactions  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID  INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID WHERE SdlProductTypes.ProductTypeType <> " + 1.ToString() + " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString()
              + " AND SdReservations.ReservationStatusID <> " + 5.ToString() + " " + pWhereStr;

            return strSQL + dateWhereStr;

        }

        /// <summary>
        /// Builds a count of reservation-contact links for active reservations of the active venue
        /// that overlap the period and match pWhere. Only contacts linked to more than one
        /// reservation in SxReservationContacts are counted. The result is a count of such links.
        /// </summary>
        private string getReturnBNSQLStr(string pWhere)
        {
            // References to "SdReservations." in pWhere are rewritten to the alias "R." used in
            // this query.
            string whereClause = " WHERE R.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND R.ReservationStatusID <> "
                + 5.ToString() + " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND R.DateDepart > @DateArrival AND R.DateArrival <= @DateDepart "
                + pWhere.Replace("SdReservations.", "R.");

            // The inner COUNT has no date or venue filter, so any earlier or later link of the
            // same contact makes it count.
            return "SELECT COUNT(*) FROM SxReservationContacts RC WITH (NOLOCK) INNER JOIN SdReservations R ON R.ReservationID = RC.ReservationID" + whereClause + " AND ((SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=RC.ContactID) > 1)";
        }
        /// <summary>
        /// Returns a one-row SUM of adults and of the three child columns for reservations matching
        /// pWhereStr. pWhereStr must include the WHERE keyword.
        /// </summary>
        private string getPaxAllSQLStr(string pWhereStr)
        {
            string strRec = "SELECT SUM(Adults),SUM(Child1),SUM(Child2),SUM(Child3) FROM SdReservations WITH (NOLOCK) " + pWhereStr;
            return strRec;
        }
        /// <summary>
        /// Replaces the amount with its value less tax, where the tax is computed by
        /// BelraBex.SdhTaxes.CalculateTax on the first entry returned by GetExpenseTaxInfos(2).
        /// </summary>
        private void returnAmountExclVat(ref decimal pAmountInclVat)
        {
            // A null list leaves the amount unchanged, because the deducted amount stays zero.
            List<TaxInfo> TaxInfos = BelraBex.SdhTaxes.GetExpenseTaxInfos(2);
            decimal amount;
            amount = decimal.Zero;
            if (TaxInfos != null)
            {
                for (int i = 0; i < TaxInfos.Count; i++)
                {
                    if (TaxInfos[i].mIsActive)
                    {
                        // Only index 0 can satisfy this test, so tax is computed only when the
                        // first tax entry is active. Otherwise the amount is returned unchanged.
                        if (i == 0)
                        {
                            amount = BelraBex.SdhTaxes.CalculateTax(pAmountInclVat, TaxInfos[i].mTaxID);
                            break;
                        }
                    }
                }

            }
            // Example: if CalculateTax returns 15 for 115, the amount becomes 100.
            pAmountInclVat = pAmountInclVat - amount;
        }


        /// <summary>
        /// Looks up the account number for an account ID that is already in SQL-ready text. It
        /// returns an empty string for empty input, for the " IS NULL " marker used by the Guest
        /// rows, and for IDs with no row.
        /// </summary>
        public static async Task<string> getAccountNumber(string pAccountID)
        {
            string AccountNumber = string.Empty;
            // The check trims first, so " IS NULL " from printBookedBy and printPayResponsibility
            // matches.
            if (string.IsNullOrEmpty(pAccountID) || pAccountID.Trim() == "IS NULL")
            {
                return AccountNumber;
            }
            // The account ID is inserted into the SQL as text, so callers pass a numeric ID or the
            // IS NULL marker handled above.
            string strSQL = "SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountNumber FROM "
              + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE "
              + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=" + pAccountID;

            try
            {
                // Uses GetDataSet1 with an empty second argument, unlike the parameterised
                // GetDataSet2 calls elsewhere.
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(strSQL, ""));
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // With several rows, the last one's number is returned.
                    foreach (DataRow row in dt.Rows)
                    {
                        AccountNumber = BelraBex.DBUtils.SQLObjectGetString(row[0]);
                    }
                }

            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message, exc);
            }
            return AccountNumber;
        }
        #region Usefull huge procedures
        /// <summary>
        /// Writes the section totals in bold on the current row, using the same columns 3 to 12 as
        /// the detail rows. It then clears every running total so the next section starts from
        /// zero, and moves the cursor two rows down.
        /// </summary>
        private void printKeyStatTotals()

        {
            // Column 3 is the room nights column. Columns 1 and 2 stay empty on the totals row.
            mCol = 3;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, mTotalRoomNights);
            mCol += 1;
            mExcelView.setCellValue(mRow, mCol, mTotalRoomNightsPerc);
            mCol += 1;
            mExcelView.setCellValue(mRow, mCol, mTotalBedNights);
            mCol += 1;
            mExcelView.setCellValue(mRow, mCol, mTotalAdults);
            mCol += 1;
            mExcelView.setCellValue(mRow, mCol, mTotalChild1);
            mCol += 1;
            mExcelView.setCellValue(mRow, mCol, mTotalChild2);
            mCol += 1;
            mExcelView.setCellValue(mRow, mCol, mTotalChild3);
            mCol += 1;
            mExcelView.setCellValue(mRow, mCol, mTotalReturnBN);
            mCol += 1;
            mExcelView.setCellValue(mRow, mCol, mTotalStatsAmount);
            mCol += 1;
            mExcelView.setCellValue(mRow, mCol, mTotalRevenuePerc);

            // Without this reset, later sections would add their figures to earlier ones.
            mTotalBedNights = mTotalRoomNights = mTotalAdults = mTotalChild1 = mTotalChild2 = mTotalChild3 = 0;
            mTotalReturnBN = mTotalStatsAmount = 0;
            mTotalRevenuePerc = mTotalRoomNightsPerc = decimal.Zero;

            // The first step moves past the totals row and the second leaves a blank row.
            mRow += 1;
            mRow += 1;
            mCol = 1;
        }


        /// <summary>
        /// One row per cached referral, keyed on SdReservations.ReferalID. Referrals with no room
        /// nights get no row.
        /// </summary>
        void printReferal(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            foreach (SdlReferalModel R in SdlCache.Referals)
            {
                printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl, R.ReferalID.ToString(), "ReferalID", R.Name, "", "", pSelectedParametersString);
            }
        }
        /// <summary>
        /// One row per cached reservation type, labelled with its code. Comp types are excluded by
        /// the filter string unless pIncludeCompTypes is set.
        /// </summary>
        void printReservationType(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            foreach (SdlReservationTypeModel A in SdlCache.ResTypes)
            {
                printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl, A.ReservationTypeID.ToString(), "ReservationTypeID", A.Code, "", "", pSelectedParametersString);
            }
        }
        /// <summary>
        /// Groups reservations by the total persons in the room, adults plus the three child
        /// columns. This gives rows for exactly 0 to 5, then one row for 6 or more.
        /// </summary>
        void printReservationPax(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            string adultCheckStr = " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3)";
            int A;
            // A keeps its value after the loop, so the row below uses 6.
            for (A = 0; A < 6; A++)
            {
                printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl, "", "", "Pax per Room = " + A.ToString(), adultCheckStr + " = " + A.ToString(), adultCheckStr + " = " + A.ToString(), pSelectedParametersString);
            }
            // Example: a room with 4 adults and 3 children falls in "Pax per Room >= 6".
            printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl, "", "", "Pax per Room >= " + A.ToString(), adultCheckStr + " >= " + A.ToString(), adultCheckStr + " >= " + A.ToString(), pSelectedParametersString);
        }
        /// <summary>
        /// The first row covers reservations with no Agent_AccountID, labelled "Guest". It is
        /// followed by one row per cached account with a positive ID.
        /// </summary>
        void printPayResponsibility(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            // Passes an empty selection string, so printSource rebuilds the product filter for
            // this row.
            printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl, " IS NULL ", "Agent_AccountID", "Guest", "AND SdReservations.Agent_AccountID IS NULL", "AND SdReservations.Agent_AccountID IS NULL", "");

            for (int A = 0; A < SdlCache.Accounts.Count; A++)
            {
                // Accounts with an ID of 0 or less are skipped.
                if (SdlCache.Accounts[A].mAccountID > 0)
                {
                    printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl, SdlCache.Accounts[A].mAccountID.ToString(), "Agent_AccountID",
                      SdlCache.Accounts[A].mName, "", "", pSelectedParametersString);
                }
            }
        }

        /// <summary>
        /// Same layout as printPayResponsibility, but grouped on Other_AccountID.
        /// </summary>
        void printBookedBy(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            // The Guest row matches reservations with no Other_AccountID. Its account number cell
            // is left empty.
            printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl, " IS NULL ", "Other_AccountID", "Guest", "AND SdReservations.Other_AccountID IS NULL", "AND SdReservations.Other_AccountID IS NULL", "");

            for (int A = 0; A < SdlCache.Accounts.Count; A++)
            {
                if (SdlCache.Accounts[A].mAccountID > 0)
                {
                    printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl, SdlCache.Accounts[A].mAccountID.ToString(), "Other_AccountID",
                      SdlCache.Accounts[A].mName, "", "", pSelectedParametersString);
                }
            }
        }

        /// <summary>
        /// One row per market category, keyed on SdReservations.MarketCategoryID. When the cache
        /// has no category list, only the header and a zero totals row are printed.
        /// </summary>
        void printUserCats(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            if (SdlCache.MarketCategories != null)
            {
                foreach (SdlMarketCategoryModel M in SdlCache.MarketCategories)
                {
                    printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl, M.MarketCategoryID.ToString(), "MarketCategoryID", M.Name, "", "", pSelectedParametersString);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the cached product types whose IDs appear in the selection. Types missing from
        /// the cache are dropped.
        /// </summary>
        List<SdhProductTypeModel> getProductTypes(List<TypeStruct> pProductTypes)
        {
            return (from a in SdlCache.ProductTypes where pProductTypes.Any(b => b.TypeID == a.ProductTypeID) select a).ToList();
        }


        /// <summary>
        /// Linear search of mProductTypes. It returns null when the type was not selected or
        /// mProductTypes has no such entry.
        /// </summary>
        private SdhProductTypeModel getProductType(int pProductTypeID)
        {
            foreach (SdhProductTypeModel PT in mProductTypes)
            {
                if (PT.ProductTypeID == pProductTypeID)
                {
                    return PT;
                }
            }
            return null;
        }

    }
}
