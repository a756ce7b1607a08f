/*
 * Builds a twelve-month occupancy grid in a spreadsheet and returns it as a ReportModel. Rows hold
 * the days 1 to 31, and each month gets a room-night column and a bed-night column.
 * OccupancyYearlyReport first counts rooms and beds from the cached products. It then queries the
 * reservation table once for each real day, using a WHERE clause from getSQLWhere, and writes the
 * daily counts. After each month it writes the totals, the available nights and the occupancy
 * percentage. getSQLWhere reads the mGhostRoom and ExcludeProvisionalCheckBox fields, so
 * OccupancyYearlyReport assigns both before it builds any query.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Enums;

namespace TorteBex.Key_Statistics
{
    /// <summary>
    /// The fields are overwritten on each call to OccupancyYearlyReport, so an instance carries the
    /// settings and workbook of its latest call.
    /// </summary>
    public class OccupancyYearly
    {

        #region Vars

        /// <summary>
        /// When false, getSQLWhere limits reservations to products whose type is not flagged as a
        /// ghost room.
        /// </summary>
        private bool mGhostRoom = true;
        /// <summary>
        /// Workbook filled by OccupancyYearlyReport and handed to Converter.ConvertFromExcel; a new
        /// one is created on every call.
        /// </summary>
        private ClosedXML excelApp = null;
        /// <summary>
        /// When true, getSQLWhere also drops reservations with Provisional status.
        /// </summary>
        private bool ExcludeProvisionalCheckBox;
        #endregion Vars

        #region Constructor

        /// <summary>
        /// OccupancyYearly Constructor
        /// </summary>
        public OccupancyYearly()
        {

        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Menu Option 4.3 Occupancy (Calender)
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <returns>Yearly Occupancy Report</returns>
        public async Task<ReportModel> OccupancyYearlyReport(DateTime pStartDate, int pType, bool pComplimentary, bool pGhostRoom, bool pExclProvBookings, List<TypeStruct> pProductTypes)
        {
            #region Vars

            int i = 0;
            // Header row; day N is written on row + 1 + N (row 3 for day 1), and the totals row
            // falls on row + 33.
            int row = 1;             // row 
            int startRow = 1;        // row pointer
            // Column 1 holds the labels, so months start at column 2 and take two columns each
            // (RN, then BN).
            int col = 2;             // column pointer
            int days = 0;            // no. of days in this month
            int rooms = 0;           // total available rooms
            int beds = 0;            // total available beds
            int rNights = 0;         // room nights
            int bNights = 0;         // bed nights
            int totBedNights = 0;
            decimal totRoomNights = 0;
            int compRN = 0;
            int compBN = 0;
            int totCompRN = 0;
            int totCompBN = 0;
            // Both fields must be set here, before getSQLWhere builds any query inside the month
            // loop.
            mGhostRoom = pGhostRoom;
            ExcludeProvisionalCheckBox = pExclProvBookings;

            // Reused per month, first for available room nights and then for available bed nights.
            decimal b = 0;
            // Flipped after each month, so every other month's block is shaded light yellow.
            bool doColor = true;
            // Holds the SQL text of the current day's query; rebuilt from scratch for each day.
            string xx = "";

            List<string> lstRptCriteria = new List<string>();
            string xx_title = "Occupancy (Yearly)";

            lstRptCriteria.Add("Occupancy (Yearly)");
            lstRptCriteria.Add("This report shows the total occupancy (bed nights and room nights) per day, starting from the user specified month for the next 12 months.");
            lstRptCriteria.Add("User is given the option to specify whether or not the report should include 'Complimentary Types' and 'Provisional Bookings'. Totals include total Bed/Room nights per month, Used Bed/Room nights per month and the Occupancy % per month.");
            lstRptCriteria.Add("Totals include total Bed/Room nights per month, Used Bed/Room nights per month and the Occupancy % per month.");


            excelApp = new ClosedXML("Occupancy (Yearly)");
            // Normalised to the first of the month, so a start on the 17th still reports from the
            // 1st; pStartDate itself is passed on unchanged to the converter.
            var StartDate = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            #endregion Vars

            try
            {
                // Each matching product counts as one room and adds its type's maximum pax to
                // beds; these capacities feed the available-nights figures.
                foreach (SdhProductModel P in GarletorCache.Products)
                {
                    if (P.IsActive && P.VenueID == GarletorCache.ActiveVenue.VenueID)
                    {
                        if (SdhProduct.IsAccommodation(P.ProductID) == true)
                        {
                            // Only products whose type is in pProductTypes with a TypeID above
                            // zero are counted.
                            if (pProductTypes.Find(PT => PT.TypeID == P.ProductTypeID).TypeID > 0)
                            {
                                rooms++;
                                beds += SdhProductType.GetMaxPax(P.ProductTypeID);
                            }
                        }
                    }
                }
                // setup headings

                excelApp.setColWidth(1, 20);
                excelApp.addRowToColumnHeadersRange(row);
                excelApp.setRowFontBold(row);
                excelApp.setCellValue(row, 1, "Month");

                excelApp.setCellValue(row + 1, 1, "Room / Bed Nights");

                // Day labels 1 to 31 go on rows 3 to 33, matching the 31 rows each month writes
                // below.
                for (i = 0; i < 31; i++)
                {
                    excelApp.setCellValue(row + 2 + i, 1, (i + 1).ToString());
                }

                // With row = 1 these labels land on rows 34, 36, 37 and 38, with row 35 left
                // blank; the same offsets are used from startRow when the values are written.
                excelApp.setCellValue(row + 2 + 31, 1, "Totals");
                excelApp.setCellValue(row + 2 + 33, 1, "Total RN/BN");
                excelApp.setCellValue(row + 2 + 34, 1, "Used RN/BN");
                excelApp.setCellValue(row + 2 + 35, 1, "Occupancy %");



                for (i = 0; i < 12; i++)
                {
                    // Produces the full month name, a colon and the four-digit year for the merged
                    // heading over the RN/BN pair.
                    string dx = StartDate.ToString("MMMMM") + ":" + StartDate.ToString("yyyy");

                    excelApp.mergeAndAlign(row, col, row, col + 1, XLDrawingHorizontalAlignment.Center, XLDrawingVerticalAlignment.Center);
                    excelApp.setCellValue(row, col, dx);
                    excelApp.setCellValue(row + 1, col, "RN");
                    excelApp.setCellValue(row + 1, col + 1, "BN");

                    if (doColor)
                    {
                        excelApp.setCellColor(row, col, Color.LightYellow);
                        excelApp.setCellColor(row, col + 1, Color.LightYellow);
                        excelApp.setCellColor(row + 1, col, Color.LightYellow);
                        excelApp.setCellColor(row + 1, col + 1, Color.LightYellow);
                    }

                    // column widths
                    excelApp.setColWidth(col, 14);
                    excelApp.setColWidth(col + 1, 14);

                    excelApp.setColAlignment(col, XLDrawingHorizontalAlignment.Center);
                    excelApp.setColAlignment(col + 1, XLDrawingHorizontalAlignment.Center);

                    // Walks one day at a time through the month; its date is bound to @Date for
                    // each query.
                    var XferDate = StartDate;
                    startRow = row + 2;
                    totRoomNights = 0;
                    totBedNights = 0;
                    totCompRN = 0;
                    totCompBN = 0;

                    // Used both to mark the days past month end as N/A and to compute the month's
                    // available nights.
                    days = DateTime.DaysInMonth(XferDate.Year, XferDate.Month);

                    // Always runs 31 times, so startRow ends on the totals row for every month.
                    // For a 28-day month, rows 29 to 31 get N/A.
                    for (int ii = 0; ii < 31; ii++)
                    {
                        if (ii + 1 > days)
                        {
                            if (doColor)
                            {
                                excelApp.setCellColor(startRow, col, Color.LightYellow);
                                excelApp.setCellColor(startRow, col + 1, Color.LightYellow);
                            }
                            excelApp.setCellFormat(startRow, col, "@");
                            excelApp.setCellValue(startRow, col, "N/A");
                            excelApp.setCellFormat(startRow, col + 1, "@");
                            excelApp.setCellValue(startRow, col + 1, "N/A");
                        }
                        else
                        {
                            // COUNT(*) gives reservations covering the day (room nights), and the
                            // guest SUM gives bed nights.
                            xx = " SELECT COUNT(*),SUM(Adults + Child1 + Child2 + Child3)";

                            // When complimentary stays are excluded, two subqueries count
                            // complimentary reservations and their guests under the same filters;
                            // these become columns 2 and 3 and are subtracted below.
                            if (pComplimentary == false)
                            {
                                xx = xx + ",(SELECT COUNT(*) FROM SdReservations AS subR WITH (NOLOCK)" + getSQLWhere("subR", pProductTypes) + " AND subR.ReservationTypeID IN (SELECT GarletorReservationTypes.ReservationTypeID FROM GarletorReservationTypes WITH (NOLOCK) WHERE GarletorReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(true) + " AND GarletorReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + "))";
                                xx = xx + ",(SELECT SUM(Adults + Child1 + Child2 + Child3) FROM SdReservations AS subB WITH (NOLOCK)" + getSQLWhere("subB", pProductTypes) + " AND subB.ReservationTypeID IN (SELECT GarletorReservationTypes.ReservationTypeID FROM GarletorReservationTypes WITH (NOLOCK) WHERE GarletorReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(true) + " AND GarletorReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + "))";
                            }

                            xx = xx + " FROM SdReservations WITH (NOLOCK) " + getSQLWhere("SdReservations", pProductTypes);

                            // When complimentary stays are included, a pType above -1 restricts
                            // the main query to that reservation type; the subqueries are absent
                            // in this case.
                            if (pComplimentary == true && pType > -1)
                            {
                                xx = xx + " AND SdReservations.ReservationTypeID = " + pType;
                            }

                            // Every copy of the getSQLWhere clause, including those in the
                            // subqueries, refers to this single @Date parameter.
                            DBParam P;
                            List<DBParam> Params = new List<DBParam>();

                            P = new DBParam();
                            P.Name = "@Date";
                            P.DBType = System.Data.DbType.DateTime;
                            P.Value = XferDate.Date;
                            Params.Add(P);

                            var ds = await HelperClass.GetDataSet2(xx, Params);
                            var dt = HelperClass.GetDataSetTable(ds);

                            // The query aggregates without GROUP BY, so one row is written per
                            // day.
                            foreach (DataRow dr in dt.Rows)
                            {
                                // A result of -1 from DBUtils.SQLObjectGetId for a column is taken
                                // as 0; otherwise the column is converted to an int.
                                rNights = (DBUtils.SQLObjectGetId(dr[0]) == -1) ? 0 : Convert.ToInt32(dr[0]);
                                bNights = (DBUtils.SQLObjectGetId(dr[1]) == -1) ? 0 : Convert.ToInt32(dr[1]);

                                if (pComplimentary == false)
                                {
                                    compRN = (DBUtils.SQLObjectGetId(dr[2]) == -1) ? 0 : Convert.ToInt32(dr[2]);
                                    compBN = (DBUtils.SQLObjectGetId(dr[3]) == -1) ? 0 : Convert.ToInt32(dr[3]);

                                    // Example: 10 reservations on the day, 2 of them
                                    // complimentary, gives 8 room nights written for that day.
                                    rNights = rNights - compRN;
                                    bNights = bNights - compBN;

                                    // The month's complimentary nights are kept so they can be
                                    // taken off the available nights as well as the used ones.
                                    totCompRN += compRN;
                                    totCompBN += compBN;
                                }

                                totRoomNights += rNights;
                                totBedNights += bNights;

                                if (doColor)
                                {
                                    excelApp.setCellColor(startRow, col, Color.LightYellow);
                                    excelApp.setCellColor(startRow, col + 1, Color.LightYellow);
                                }

                                excelApp.setCellFormat(startRow, col, "@");
                                excelApp.setCellValue(startRow, col, rNights.ToString());

                                excelApp.setCellFormat(startRow, col + 1, "@");
                                excelApp.setCellValue(startRow, col + 1, bNights.ToString());
                            }
                        }

                        // Advances on N/A days too, keeping each row aligned with its day number.
                        startRow++;
                        XferDate = XferDate.AddDays(1);
                    }

                    // shade summaries
                    if (doColor)
                    {
                        excelApp.setCellColor(startRow, col, Color.LightYellow);
                        excelApp.setCellColor(startRow, col + 1, Color.LightYellow);
                        excelApp.setCellColor(startRow + 2, col, Color.LightYellow);
                        excelApp.setCellColor(startRow + 3, col, Color.LightYellow);
                        excelApp.setCellColor(startRow + 4, col, Color.LightYellow);
                        excelApp.setCellColor(startRow + 2, col + 1, Color.LightYellow);
                        excelApp.setCellColor(startRow + 3, col + 1, Color.LightYellow);
                        excelApp.setCellColor(startRow + 4, col + 1, Color.LightYellow);

                        doColor = false;
                    }
                    else
                    {
                        doColor = true;
                    }

                    // display totals
                    excelApp.setCellFormat(startRow, col, "@");
                    excelApp.setCellValue(startRow, col, totRoomNights.ToString());

                    excelApp.setCellFormat(startRow, col + 1, "@");
                    excelApp.setCellValue(startRow, col + 1, totBedNights.ToString());

                    excelApp.setCellFormat(startRow + 2, col, "@");
                    excelApp.setCellFormat(startRow + 3, col, "@");
                    excelApp.setCellFormat(startRow + 4, col, "0.0");

                    // Available room nights are days × rooms less complimentary room nights.
                    // Example: 30 days × 20 rooms − 12 = 588; with 441 used this gives 75.0 %.
                    b = (days * rooms) - totCompRN;
                    excelApp.setCellValue(startRow + 2, col, b.ToString());

                    excelApp.setCellValue(startRow + 3, col, totRoomNights.ToString());
                    // A zero divisor yields 0 instead of a division error; totRoomNights is
                    // decimal, so the ratio keeps its fraction.
                    excelApp.setCellValue(startRow + 4, col, ((b != 0) ? (totRoomNights / b) * 100 : 0).ToString("0.0"));

                    // Moves to the month's BN column for the bed-night summary.
                    col = col + 1;

                    b = (days * beds) - totCompBN;
                    excelApp.setCellValue(startRow + 2, col, b.ToString());

                    excelApp.setCellValue(startRow + 3, col, totBedNights.ToString());
                    // The decimal cast keeps the integer bed-night total from being divided as an
                    // integer.
                    excelApp.setCellValue(startRow + 4, col, ((b != 0) ? ((decimal)totBedNights / b) * 100 : 0).ToString("0.0"));

                    // set font to bold
                    excelApp.setRowFontBold(startRow);
                    // Steps the heading date to the next month; the col increment below then skips
                    // past the BN column to the next month's RN column.
                    StartDate = StartDate.AddMonths(1);

                    col = col + 1;
                }

                // setup the border
                excelApp.setBorders(row, 2, startRow, col - 1, Color.Black, ClosedXML.BorderSide.All);
                // Frames the three summary rows separately, leaving the blank row between them and
                // the totals unbordered.
                excelApp.setBorders(startRow + 2, 2, startRow + 4, col - 1, Color.Black, ClosedXML.BorderSide.All);
                excelApp.setRowFontBold(startRow + 2);
                excelApp.setRowFontBold(startRow + 3);
                excelApp.setRowFontBold(startRow + 4);
            }
            catch (Exception ex)
            {
                // Any failure in the product scan, the queries or the sheet writing surfaces as
                // this exception, with the cause kept as its inner exception.
                throw new Exception("Could not calculate occupancy", ex);
            }

            // pStartDate is passed as both dates of the converted report, not the normalised
            // first-of-month value.
            return Converter.ConvertFromExcel(excelApp, xx_title, lstRptCriteria, pStartDate, pStartDate);
        }

        /// <summary>
        /// Builds a WHERE clause with every column qualified by pTableName, so the main query and
        /// both subqueries can share it under different aliases.
        /// </summary>
        private string getSQLWhere(string pTableName, List<TypeStruct> pProductTypes)
        {
            // A reservation covers @Date if it arrived on or before it and departs after it, or if
            // it arrives and departs on @Date. Arriving on the 1st and departing on the 3rd counts
            // for the 1st and 2nd only. Cancelled reservations are excluded.
            string sqlWhere = " WHERE ((" + pTableName + ".DateDepart>@Date AND " + pTableName + ".DateArrival<=@Date) OR (" + pTableName + ".DateDepart=@Date AND " + pTableName + ".DateArrival=@Date)) AND " + pTableName + ".IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND " + pTableName + ".ReservationStatusID<>" + (int)ReservationStatus.Cancelled;

            // Keeps only products whose type is not a ghost room.
            if (mGhostRoom == false)
            {
                sqlWhere = sqlWhere + " and (" + pTableName + ".ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM GarletorProductTypes WHERE GarletorProductTypes.IsGhostRoom = " + DatabaseHandler.SQLBoolean(false) + ")))";
            }

            // ExcludeProvisionalCheckBox is set from pExclProvBookings at the start of
            // OccupancyYearlyReport.
            if (ExcludeProvisionalCheckBox == true)
            {
                sqlWhere = sqlWhere + " AND " + pTableName + ".ReservationStatusID<>" + (int)ReservationStatus.Provisional;
            }
            // Always drops no-shows and other venues, and keeps only non-hidden products of
            // accommodation-type product types.
            sqlWhere = sqlWhere + " AND " + pTableName + ".NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND " + pTableName + ".VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND (" + pTableName + ".ProductID IN (SELECT DISTINCT GarletorProducts.ProductID FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.IsHidden=" + DatabaseHandler.SQLBoolean(false) + " AND GarletorProducts.ProductTypeID IN (SELECT DISTINCT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE (GarletorProductTypes.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + "))))";
            // Adds one IN subquery per selected product type, OR-joined inside a parenthesised
            // group that closes after the last type, giving " AND ((typeA) OR (typeB))". An empty
            // list adds no product-type filter.
            for (int i = 0; i < pProductTypes.Count; i++)
            {
                if (i == 0)
                {
                    sqlWhere = sqlWhere + " AND ((" + pTableName + ".ProductID IN (SELECT ProductID From GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductTypeID = " + pProductTypes[i].TypeID + "))";
                }
                else
                {
                    sqlWhere = sqlWhere + " OR (" + pTableName + ".ProductID IN (SELECT ProductID From GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductTypeID = " + pProductTypes[i].TypeID + "))";
                }

                if (i == pProductTypes.Count - 1)
                {
                    sqlWhere = sqlWhere + ")";
                }
            }

            return sqlWhere;
        }
        #endregion Methods
    }
}
