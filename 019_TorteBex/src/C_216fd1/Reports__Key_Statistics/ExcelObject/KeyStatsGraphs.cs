/*
 * Builds the Key Statistics report, either as an Excel workbook with pie charts (the constructor)
 * or as plain table and graph data (GetKeyStatsGraphData). Each selected grouping (nationality,
 * business source, reservation type, pax per room, booked by, payment responsibility, market
 * category) is split into groups, and each group goes through printSource. printSource composes
 * one SQL filter and runs per-day room-night and bed-night counts plus period pax, return-guest
 * and amount queries. Any group with room nights appends one KeyStatsGraphTableItem to the static
 * mTableItems list. Dates, option flags, the selected product types and that list are static, so
 * every instance and call shares them. The product types must be loaded into mProductTypes before
 * any filter is built, because getSelectedParametersString reads them through getProductType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using BelraBex;

namespace TorteBex.Key_Statistics {
    /// <summary>
    /// Both entry points set the static options first and only then run queries, since the SQL
    /// builders read those statics directly rather than taking them as arguments.
    /// </summary>
    public class KeyStatsGraphs {
        /// <summary>
        /// Workbook wrapper that every print method writes into; it exists only on the constructor
        /// path, so the static GetKeyStatsGraphData path never touches it.
        /// </summary>
        private ExcelApplication mExcelView;
        /// <summary>
        /// Period bounds shared by all queries; mEndDate is pushed to the last second of the end
        /// day by both entry points.
        /// </summary>
        private static DateTime mStartDate;
        private static DateTime mEndDate;
        /// <summary>
        /// When false, getSelectedParametersString adds a clause that leaves out complimentary
        /// reservations.
        /// </summary>
        private static bool mCheckBoxInclCompTypesChecked = false;
        /// <summary>
        /// When false, products whose type is flagged as a ghost room are left out of the product
        /// filter.
        /// </summary>
        private static bool mShowGhostRooms = false;
        /// <summary>
        /// When false, printSource subtracts the Tax1 sum from the accommodation amount.
        /// </summary>
        private static bool mShowAmountVatIncl = false;

        /// <summary>
        /// One-based sheet cursor; methods that write a row advance mRow and reset mCol to 1 when
        /// they finish.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        /// <summary>
        /// Day count worked out by getDates; it stays -1 until getDates runs.
        /// </summary>
        private static int mPeriod = -1;
        /// <summary>
        /// Label column for the charts; it must match the first column written by
        /// printStatsDetailedHeader.
        /// </summary>
        private string mNamesCol = "A";

        /// <summary>
        /// Days of the period, one entry per night that printSource queries.
        /// </summary>
        private static DateTime[] mDateArray;
        /// <summary>
        /// Totals that printKeyStatTotals writes under a section and then zeroes, so each section
        /// starts again from zero.
        /// </summary>
        private static int mTotalBedNights = 0;
        private static int mTotalRoomNights = 0;
        private static int mTotalAdults = 0;
        private static int mTotalChild1 = 0;
        private static int mTotalChild2 = 0;
        private static int mTotalChild3 = 0;
        private static decimal mTotalStatsAmount = 0;
        private static decimal mTotalReturnBN = 0;
        private string mKeyStatsRoomCol = "B";
        private string mKeyStatsAccAmountCol = "I";

        private static List<SdhProductTypeModel> mProductTypes;
        private static string mDateArrayString = "";
        /// <summary>
        /// Rows produced by printSource; the list is static and is shared by all instances, and
        /// GetKeyStatsGraphData clears it before filling it.
        /// </summary>
        private static List<KeyStatsGraphTableItem> mTableItems = new List<KeyStatsGraphTableItem>();

        /// <summary>
        /// Writes the intro block at the top of the sheet, then for each flag set to true writes a
        /// section: venue header, title, column headers, the grouped statistics, a totals row and
        /// two pie charts. All the work, database calls included, happens in this constructor;
        /// GetBytes then returns the finished file.
        /// </summary>
        public KeyStatsGraphs(DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp,
                                bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality,
                                bool pShowAmountVatIncl, bool pShowGhostRooms,
                                List<TypeStruct> pProductTypes) {

            // The workbook must exist before any print method runs, because each one writes
            // through mExcelView.
            mExcelView = new ExcelApplication("Key Statistics");
            // This runs before any section, so getProductType can find the selected types when the
            // product filter is built.
            mProductTypes = getProductTypes(pProductTypes);
            mCol = 1;
            mRow = 1;
            mStartDate = pStartDate;
            // Extends the end to the last second of the end day, so that a time-stamped value on
            // that day still counts as inside the period.
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            mCheckBoxInclCompTypesChecked = pIncludeCompTypes;
            mShowGhostRooms = pShowGhostRooms;
            mShowAmountVatIncl = pShowAmountVatIncl;

            // Outer bounds of the data rows in each section, handed to printGraph as the chart's
            // source range.
            int pStartRow = 0;
            int pEndRow = 0;

            // The intro uses rows from 1 downward: the venue name, the title with its generated
            // line, and six description rows, leaving mRow on the row after a blank line.
            printEstHeaderInfo();
            printReportName("Key Statistics for " + pStartDate.ToString("dd/MM/yyyy") + " to " + pEndDate.ToString("dd/MM/yyyy"));
            mExcelView.setCellValue(mRow++, mCol, "This report generates graphs that show the statistics of room occupancy as well as accommodation value " +
                "grouped by user specified criteria, between the user specified time period.");
            mExcelView.setCellValue(mRow++, mCol, "Statistics on the report includes pax information, bed nights, room nights and accommodation values per nationality.");
            mExcelView.setCellValue(mRow++, mCol, "The bed nights is calculated by the number of adults + number of children * the number of nights of the reservation.");
            mExcelView.setCellValue(mRow++, mCol, "Only those days that fall within the period selected will be calculated.");
            mExcelView.setCellValue(mRow++, mCol, "The Return Guests column gets calculated by adding the bed nights for all reservations where the main guest has visited the venue on at least one previous occasion.");
            mExcelView.setCellValue(mRow++, mCol, "The amount displayed is the accommodation total of all reservations and excludes taxes.");

            mRow++;

            // Each section sets mRow to 64 before it writes, so every section starts at that same
            // row and does not continue below the one before it.
            if (pNationality) {
                mRow = 64;
                printEstHeaderInfo();
                printReportName("Nationality for " + pStartDate.ToString("dd/MM/yyyy") + " to " + pEndDate.ToString("dd/MM/yyyy"));
                printStatsDetailedHeader("Nationality");
                pStartRow = mRow;
                // Wait blocks the constructor until the async query chain completes, because the
                // following totals and chart rows depend on the state that chain leaves behind.
                printNationality(pProductTypes).Wait();
                printKeyStatTotals();
                // printKeyStatTotals leaves mRow two rows below the totals row, so mRow - 3 is the
                // row just above the totals row and the chart range stops short of the totals.
                pEndRow = (mRow - 3);
                printGraph("Nationality", pStartRow, pEndRow);
                mRow++;
                mCol = 1;
            }

            // The remaining sections repeat the nationality sequence and differ only in their
            // title and in the print method that splits the data into groups.
            if (pBusSource) {
                mRow = 64;
                printEstHeaderInfo();
                printReportName("Business Source for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
                printStatsDetailedHeader("Business Source");
                pStartRow = mRow;
                printReferal(pProductTypes).Wait();
                printKeyStatTotals();
                pEndRow = (mRow - 3);
                printGraph("Business Source", pStartRow, pEndRow);
                mRow++;
                mCol = 1;
            }

            if (pResType) {
                mRow = 64;
                printEstHeaderInfo();
                printReportName("Reservation Types for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
                printStatsDetailedHeader("Reservation Types");
                pStartRow = mRow;
                printReservationType(pProductTypes).Wait();
                printKeyStatTotals();
                pEndRow = (mRow - 3);
                printGraph("Reservation Types", pStartRow, pEndRow);
                mRow++;
                mCol = 1;
            }

            if (pResPax) {
                mRow = 64;
                printEstHeaderInfo();
                printReportName("Reservation Adult Pax for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
                printStatsDetailedHeader("Reservation Adult Pax");
                pStartRow = mRow;
                printReservationPax(pProductTypes).Wait();
                printKeyStatTotals();
                pEndRow = (mRow - 3);
                printGraph("Reservation Adult Pax", pStartRow, pEndRow);
                mRow++;
                mCol = 1;
            }

            if (pBookedBy) {
                mRow = 64;
                printEstHeaderInfo();
                printReportName("Booked By for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
                printStatsDetailedHeader("Booked By");
                pStartRow = mRow;
                printBookedBy(pProductTypes).Wait();
                printKeyStatTotals();
                pEndRow = (mRow - 3);
                printGraph("Booked By", pStartRow, pEndRow);
                mRow++;
                mCol = 1;
            }

            if (pPayResp) {
                mRow = 64;
                printEstHeaderInfo();
                printReportName("Payment Responsibility for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
                printStatsDetailedHeader("Payment Responsibility");
                pStartRow = mRow;
                printPayResponsibility(pProductTypes).Wait();
                printKeyStatTotals();
                pEndRow = (mRow - 3);
                printGraph("Payment Responsibility", pStartRow, pEndRow);
                mRow++;
                mCol = 1;
            }

            if (pResText1) {
                mRow = 64;
                printEstHeaderInfo();
                // Both the title and the label come from the venue's ReservationText1 setting, and
                // the groups are the cached market categories.
                printReportName(SdlCache.ActiveVenue.ReservationText1.Trim() + " for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
                printStatsDetailedHeader(SdlCache.ActiveVenue.ReservationText1.Trim());
                pStartRow = mRow;
                printUserCats(pProductTypes).Wait();
                printKeyStatTotals();
                pEndRow = (mRow - 3);
                printGraph(SdlCache.ActiveVenue.ReservationText1.Trim(), pStartRow, pEndRow);
                mRow++;
                mCol = 1;
            }
        }

        /// <summary>
        /// Writes the active venue's name in bold, 10-point type in column 1 and moves down one
        /// row.
        /// </summary>
        private void printEstHeaderInfo() {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setCellValue(mRow, mCol, SdlCache.ActiveVenue.Name);
            mRow++;
        }

        /// <summary>
        /// Takes three rows: the bold title, a bold generated-on timestamp, and a blank row.
        /// </summary>
        private void printReportName(string pReportString) {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pReportString);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, "Generated on " + Methods.GetCurrentDate().ToString("dd/MM/yyyy  HH:mm:ss"));
            mRow++;
        }

        /// <summary>
        /// Writes the nine-column header row and sets each column's width, alignment and format for
        /// the rows below; printKeyStatTotals and the chart columns both depend on this order
        /// (label, Room Nights, Bed Nights, Adults, Child1-3, Return Guests, Amount).
        /// </summary>
        private void printStatsDetailedHeader(string pSourceHeader) {
            // Sets the font size of columns 1 to 8 only; the Amount column in position 9 keeps its
            // default size.
            for (int xx = 1; xx <= 8; xx++) {
                mExcelView.setColFontSize(xx, 8);
            }
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol++, pSourceHeader);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Room Nights");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bed Nights");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Adults");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The three child column headings are the venue's own child-category texts and not
            // fixed labels.
            mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.Child1Text);
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.Child2Text);
            // The width, text format and alignment for column 7 are set twice before the Child3
            // heading goes in; running them a second time has no further effect.
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.Child3Text);
            mExcelView.setColWidth(mCol, 10);
            // The format "@" makes Excel treat the Return Guests column as text.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Return Guests");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // Only the Amount column gets the currency format and right alignment.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            mRow++;
            mCol = 1;
        }


        /// <summary>
        /// Lists the distinct countries of guests staying in the period, gathers the matching
        /// reservation IDs for each one, and passes them on as a single ReservationID IN filter so
        /// printSource builds one row per country.
        /// </summary>
        private async Task printNationality(List<TypeStruct> pProductTypes) {
            string sqlString = "";
            List<int> folios = null;
            string reserIDStr = "";
            string countryName = "";

            int[] CountryIDs = await selectDistinctCountryIDs(mStartDate, mEndDate);
            for (int i = 0; i < CountryIDs.Length; i++) {
                folios = null;
                reserIDStr = "";
                // Limits the reservation search to this country and to the selected product types;
                // the complimentary exclusion is added as well when that option is off.
                sqlString = " AND " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + CountryIDs[i] + getSelectedParametersString("SdReservations", pProductTypes);
                folios = await getFoliosFromRes(mStartDate, mEndDate, true, sqlString);
                if (folios != null) {
                    foreach (int FolioID in folios) {
                        // Joins the IDs with a trailing comma, which is removed below; for example
                        // 12 and 15 give "12,15," and then "12,15".
                        reserIDStr = reserIDStr + FolioID + ",";
                    }
                    // A country with no matching reservations gives an empty string and is
                    // skipped, so it never reaches printSource with an empty IN list.
                    if (!string.IsNullOrEmpty(reserIDStr.Trim())) {
                        reserIDStr = reserIDStr.Remove(reserIDStr.Length - 1, 1);
                        // Looks up the display name through a linear search of the cached
                        // countries and stops at the first ID that matches.
                        for (int j = 0; j < SdlCache.Countries.Count; j++) {
                            if (CountryIDs[i] == SdlCache.Countries[j].ID) {
                                countryName = SdlCache.Countries[j].Name;
                                break;
                            }
                        }
                        await printSource(false, "", "", countryName, " AND SdReservations.ReservationID in ( " + reserIDStr + " )", pProductTypes);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the distinct CountryID values of contacts with an active, non-cancelled
        /// reservation at the active venue that overlaps the period; if no row matches, the result
        /// is an empty array and never null.
        /// </summary>
        private static async Task<int[]> selectDistinctCountryIDs(DateTime pStartDate, DateTime pEndDate) {
            int row = 0;
            int[] IDArray = new int[0];
            string sqlStr = "";
            // The overlap test keeps a reservation that departs after the start day and arrives on
            // or before the end day; both parameters are passed as date-only values.
            string strCmd = " FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) " +
                            " INNER JOIN SdReservations WITH (NOLOCK) ON  " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID" +
                            " WHERE  DateDepart > @DateArrival AND DateArrival<= @DateDepart " +
                            " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                            " AND SdReservations.ReservationStatusID <> " + ((int)ReservationStatuses.Cancelled).ToString() +
                            " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();
            sqlStr = "SELECT DISTINCT " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID " + strCmd;
            try {
                List<DBParam> parameters = new List<DBParam>();
                parameters.Add(new DBParam { Name = "@DateArrival", DBType = System.Data.DbType.DateTime, Value = pStartDate.Date });
                parameters.Add(new DBParam { Name = "@DateDepart", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date });
                System.Data.DataTable Table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parameters));
                // The array has exactly one slot per returned row, and row moves forward in step
                // with each row filled.
                if (Table.Rows.Count > 0) {
                    IDArray = new int[Table.Rows.Count];
                    foreach (System.Data.DataRow Row in Table.Rows) {
                        IDArray[row] = Row[0].SQLObjectGetId();
                        row++;
                    }
                }
                return IDArray;
            } catch (Exception Ex) {
                // Any failure is wrapped in a new Exception that keeps the message and has the
                // original as its InnerException, so callers see the failure.
                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Builds the SQL fragment that limits rows to the selected accommodation products; unless
        /// complimentary types are included, it also leaves out complimentary reservations. The
        /// result always starts with " AND ", so callers can append it directly to an existing
        /// WHERE clause.
        /// </summary>
        private static string getSelectedParametersString(string pTableAlias, List<TypeStruct> pProductTypes) {
            string productIDsStr = "";
            // With an alias such as "SdReservations" the columns become
            // "SdReservations.ProductID"; an empty or blank alias leaves the column names without
            // a prefix.
            if (!string.IsNullOrEmpty(pTableAlias.Trim())) {
                pTableAlias = pTableAlias + ".";
            }

            #region Products
            // A product is kept only when its type is among the selected types and the product is
            // active.
            if (pProductTypes.Count > 0) {
                foreach (SdhProductModel product in SdlCache.Products) {
                    SdhProductTypeModel pProd = getProductType(product.ProductTypeID);
                    if (pProd != null && product.IsActive) {
                        // The product must also count as accommodation or conference, while its
                        // type must be 24-hour, must not be a conference room and must not be of
                        // the Conference type.
                        if (SdhProduct.IsAccommodation(product.ProductID) || SdhProduct.IsConference(product.ProductID)) {
                            if (pProd.Is24Hours && pProd.IsConferenceRoom == false && pProd.ProductTypeType != ProductTypeTypes.Conference) {
                                // Ghost-room products are added only when the option to show ghost
                                // rooms is on.
                                if (mShowGhostRooms) {
                                    productIDsStr = productIDsStr + pTableAlias + "ProductID = " + product.ProductID + " OR ";
                                } else {
                                    if (pProd.IsGhostRoom == false) {
                                        productIDsStr = productIDsStr + pTableAlias + "ProductID = " + product.ProductID + " OR ";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(productIDsStr.Trim())) {
                // Removes the trailing " OR " (four characters); for example products 5 and 7 give
                // " AND (SdReservations.ProductID = 5 OR SdReservations.ProductID = 7)".
                productIDsStr = productIDsStr.Substring(0, productIDsStr.Length - 4);
                productIDsStr = " AND (" + productIDsStr + ")";
            } else {
                // With no qualifying products, for instance with an empty selection, the filter
                // only matches reservations that have no ProductID.
                productIDsStr = " AND " + pTableAlias + "ProductID IS NULL";
            }
            #endregion Products

            if (mCheckBoxInclCompTypesChecked == false) {
                // Transaction aliases do not get the reservation-type clause; the callers shown
                // pass "SdReservations", so there the clause is always added.
                if (!(pTableAlias.Contains("SdTransactions"))) {
                    productIDsStr = productIDsStr + " AND " + pTableAlias + "ReservationTypeID <>" + ((int)ReservationTypes.Complimentary).ToString();
                }
            }

            return productIDsStr;
        }

        /// <summary>
        /// Returns the IDs of reservations at the active venue that overlap the period and have the
        /// given active state, are not conference rooms, no-shows, temporary or cancelled, and also
        /// match the extra pWhereStr conditions. The list can be empty but is never null.
        /// </summary>
        private static async Task<List<int>> getFoliosFromRes(DateTime pStartDate, DateTime pEndDate, bool pIsActive, string pWhereStr) {
            string sqlStr = "";
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            List<int> folios = new List<int>();
            // This overlap uses DateDepart >= start, so a reservation departing on the start day
            // is included here, while the other overlap queries use a strict greater-than.
            sqlStr = "SELECT ReservationID FROM SdReservations WITH (NOLOCK) " +
                        "INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON  " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID" +
                        " WHERE  DateDepart >= @DateArrival  AND DateArrival<= @DateDepart " +
                        " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) +
                        " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                        " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                        " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                        " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                        " AND SdReservations.ReservationStatusID <> " + ((int)ReservationStatuses.Cancelled).ToString() + " " + pWhereStr;

            try {
                List<DBParam> parameters = new List<DBParam>();
                // Both bounds are passed as dates only, so the end bound is midnight at the start
                // of the end day.
                parameters.Add(new DBParam { Name = "@DateArrival", DBType = System.Data.DbType.DateTime, Value = pStartDate.Date });
                parameters.Add(new DBParam { Name = "@DateDepart", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date });
                System.Data.DataTable Table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parameters));
                foreach (System.Data.DataRow Row in Table.Rows) {
                    folios.Add(Row[0].SQLObjectGetId());
                }
                return folios;
            } catch (Exception Ex) {
                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Makes one group's statistics row and appends it to mTableItems; when the group has no
        /// room nights in the period, nothing is added and the result is false. Either pWhere or
        /// the pair pFieldDBName and pFieldID chooses the group. The sheet itself is not written
        /// here.
        /// </summary>
        private static async Task<bool> printSource(bool pIsYearlyReport, string pFieldID, string pFieldDBName, string pFieldName, string pWhere, List<TypeStruct> pProductTypes) {
            KeyStatsGraphTableItem tableItem = new KeyStatsGraphTableItem();
            int roomNights = 0;
            int bedNights = 0;
            int adults = 0;
            int child1 = 0;
            int child2 = 0;
            int child3 = 0;
            decimal amount = 0;
            int returnBN = 0;

            // Rebuilds mDateArray from the shared period before the loop below reads it.
            getDates(mStartDate, mEndDate);
            // Base conditions shared by every query in this method: active, not a no-show, not
            // cancelled, at the active venue.
            string whereStr = " SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                " AND SdReservations.ReservationStatusID <> " + ((int)ReservationStatuses.Cancelled).ToString() +
                                " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();
            // When pWhere is given it replaces the field test; in that case pFieldID and
            // pFieldDBName are ignored, as with the "Guest" rows that use IS NULL.
            if (pWhere.Length > 0) {
                whereStr = whereStr + " " + pWhere + getSelectedParametersString("SdReservations", pProductTypes);
            } else {
                // Builds an equality test such as " AND SdReservations.ReferalID = 3", with the ID
                // inserted into the SQL as text.
                whereStr = whereStr + " AND SdReservations." + pFieldDBName + " = " + pFieldID + getSelectedParametersString("SdReservations", pProductTypes);
            }

            // Runs one pair of queries for each night, because a reservation counts once for every
            // night it covers inside the period and not once overall.
            for (int i = 0; i < mDateArray.Length; i++) {
                DateTime CurrentDate = mDateArray[i];
                // For each night, a reservation counts when it arrived on or before that day and
                // departs after it. With both dates at midnight, a stay from day 1 to day 3 with 2
                // adults and 1 child is counted on days 1 and 2, giving 6 bed nights.
                bedNights = bedNights + await getPax("Adults + Child1 + Child2 + Child3", CurrentDate, CurrentDate, " WHERE " + whereStr + " AND SdReservations.IsConference=0 AND DateDepart> @DateArrival AND DateArrival<= @DateDepart");
                // The same stay adds one room night for each matching night, so 2 in that example;
                // conference reservations are left out of both counts.
                roomNights = roomNights + await getRoomNight("SdReservations", CurrentDate, CurrentDate, true, " AND " + whereStr + " AND SdReservations.IsConference=0 AND SdReservations.ReservationStatusID <> " + ((int)ReservationStatuses.Cancelled).ToString());
            }

            // The remaining queries run only for groups that have occupancy; every other group is
            // dropped and adds no row.
            if (roomNights > 0) {
                // Pax counts cover the whole period, so each overlapping reservation is counted
                // once and not once per night.
                adults = await getPax("Adults", mStartDate, mEndDate, " WHERE " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)");
                child1 = await getPax("Child1", mStartDate, mEndDate, " WHERE " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)");
                child2 = await getPax("Child2", mStartDate, mEndDate, " WHERE " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)");
                child3 = await getPax("Child3", mStartDate, mEndDate, " WHERE " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)");
                // getReturnBN rewrites the SdReservations prefixes in this clause so that they
                // apply to its own alias.
                returnBN = await getReturnBN(mStartDate, mEndDate, " AND " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)");
                // The fourth argument is not used in the body of getAccomAmountSum.
                amount = await getAccomAmountSum(mStartDate, mEndDate, " AND " + whereStr, false);
                decimal taxSum = await getAccommodationTaxAmountSum(mStartDate, mEndDate, " AND " + whereStr);
                // With VAT excluded, the amount drops by the Tax1 sum; for example 1150 with 150
                // tax becomes 1000.
                if (!mShowAmountVatIncl) {
                    amount = amount - taxSum;
                }
                tableItem.ReportType = pFieldName;
                tableItem.RoomNights = roomNights;
                tableItem.BedNights = bedNights;
                tableItem.AdultsPerNight = adults;
                tableItem.Child1PerNight = child1;
                tableItem.Child2PerNight = child2;
                tableItem.Child3PerNight = child3;
                tableItem.ReturnGuest = returnBN;
                tableItem.AccValue = amount;
                // Because mTableItems is static, rows add up across every printSource call until
                // the list is cleared.
                mTableItems.Add(tableItem);
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Fills mDateArray with each day from the start date up to and including the end day, and
        /// builds mDateArrayString, a comma-separated list of quoted short dates. It also writes
        /// the given bounds back into the static period.
        /// </summary>
        private static void getDates(DateTime pStartDate, DateTime pEndDate) {
            mDateArrayString = "";
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            // The start is moved back one day so that the end day is counted as well; from day 1
            // to day 3 this gives 3, and the days are 1, 2 and 3.
            mPeriod = (mEndDate.Date - mStartDate.AddDays(-1).Date).Days;
            if (mPeriod >= 0) {
                // A count of 0 is only reached when the end day is the day before the start; the
                // array then holds the start date alone. A negative count leaves mDateArray and
                // mPeriod's earlier array untouched.
                if (mPeriod == 0) {
                    mDateArray = new DateTime[1];
                    mDateArray[0] = mStartDate.Date;
                    mDateArrayString = mStartDate.ToString("dd/MM/yyyy");
                } else {
                    mDateArray = new DateTime[mPeriod];
                    for (int i = 0; i < mPeriod; i++) {
                        mDateArray[i] = mStartDate.AddDays(i).Date;
                        // Each entry adds a quoted date and a comma, for example "'d1','d2',"; the
                        // last comma is removed below.
                        mDateArrayString = mDateArrayString + "'" + mDateArray[i].ToShortDateString() + "',";
                    }
                }
            }
            if (mDateArrayString.Length > 1) {
                mDateArrayString = mDateArrayString.Remove(mDateArrayString.Length - 1, 1);
            }
        }

        /// <summary>
        /// Returns the SUM of pDBFieldName, which may be an expression such as "Adults + Child1 +
        /// Child2 + Child3", over the rows of SdReservations that match pWhereStr. A NULL SUM,
        /// which happens when no row matches, gives 0.
        /// </summary>
        private static async Task<int> getPax(string pDBFieldName, DateTime pStartDate, DateTime pEndDate, string pWhereStr) {
            int pax = 0;
            // pWhereStr must supply the full WHERE clause, with the @DateArrival and @DateDepart
            // placeholders that are bound below.
            string strCmd = "SELECT SUM( " + pDBFieldName + " ) FROM SdReservations WITH (NOLOCK) " + pWhereStr;

            try {
                List<DBParam> parameters = new List<DBParam>();
                parameters.Add(new DBParam { Name = "@DateArrival", DBType = System.Data.DbType.DateTime, Value = pStartDate.Date });
                parameters.Add(new DBParam { Name = "@DateDepart", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date });
                System.Data.DataTable Table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(strCmd, parameters));
                foreach (System.Data.DataRow Row in Table.Rows) {
                    // The cast expects the SUM to come back as an int.
                    if (Row[0] != DBNull.Value) {
                        pax = (int)Row[0];
                    }
                }
                return pax;
            } catch (Exception Ex) {
                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Counts the rows of pTableName that match the given active state, are not no-shows, are
        /// at the active venue and overlap the given day or range. pWhere has to begin with " AND
        /// ".
        /// </summary>
        private static async Task<int> getRoomNight(string pTableName, DateTime pStartDate, DateTime pEndDate, bool pIsActive, string pWhere) {
            int rows = 0;
            string strCmd = "";
            strCmd = "SELECT COUNT(*) " +
                          " From " + pTableName + " WITH (NOLOCK) " +
                          " WHERE  DateDepart> @DateArrival AND DateArrival<= @DateDepart AND " +
                                    " IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) +
                                    " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                    " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + pWhere;

            try {
                List<DBParam> parameters = new List<DBParam>();
                parameters.Add(new DBParam { Name = "@DateArrival", DBType = System.Data.DbType.DateTime, Value = pStartDate.Date });
                // Unlike the start bound, the end bound is passed with its time part; printSource
                // passes midnight dates, so in that case both are the same.
                parameters.Add(new DBParam { Name = "@DateDepart", DBType = System.Data.DbType.DateTime, Value = pEndDate });
                System.Data.DataTable Table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(strCmd, parameters));
                foreach (System.Data.DataRow Row in Table.Rows) {
                    // Only an int result is read; any other type leaves the count at 0.
                    if (Row[0].GetType() == typeof(int)) {
                        rows = (int)Row[0];
                    }
                }
                return rows;
            } catch (Exception Ex) {
                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Counts reservation-contact links for reservations in the period that match pWhere, where
        /// the linked contact appears in more than one link row in total. For example, a
        /// reservation with two contacts, one of whom also sits on an earlier reservation, adds 1.
        /// </summary>
        private static async Task<int> getReturnBN(DateTime pStartDate, DateTime pEndDate, string pWhere) {
            int returnBN = 0;
            string strCmd = "";
            // pWhere is written against SdReservations, so its prefix is changed to the alias R;
            // column names in it that have no prefix are left unchanged.
            string aliasedWhere = "WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                    " AND R.ReservationStatusID <> " + ((int)ReservationStatuses.Cancelled).ToString() +
                                    " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                                    " AND R.DateDepart > @DateArrival AND R.DateArrival <= @DateDepart " +
                                    pWhere.Replace("SdReservations.", "R.");
            strCmd = "SELECT COUNT(*) " +
                        "FROM SxReservationContacts RC WITH (NOLOCK) " +
                        "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = RC.ReservationID " + aliasedWhere +
                        " AND ((SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=RC.ContactID) > 1)";

            try {
                List<DBParam> parameters = new List<DBParam>();
                parameters.Add(new DBParam { Name = "@DateArrival", DBType = System.Data.DbType.DateTime, Value = pStartDate.Date });
                parameters.Add(new DBParam { Name = "@DateDepart", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date });
                System.Data.DataTable Table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(strCmd, parameters));
                foreach (System.Data.DataRow Row in Table.Rows) {
                    // COUNT returns a single row, so the loop just reads that row's value.
                    returnBN = returnBN + Convert.ToInt32(Row[0]);
                }
                return returnBN;
            } catch (Exception Ex) {
                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Sums transaction amounts carried over from reservations, with meal-plan product types,
        /// cancelled transactions, rows without a product and ProductID 1 or lower left out. The
        /// rows must belong to the active venue, to a non-cancelled reservation and to pWhereStr,
        /// whose reservation columns resolve through the join.
        /// </summary>
        public static async Task<decimal> getAccomAmountSum(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate) {
            decimal amount = 0;
            string sqlStr = "";
            sqlStr = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) " +
                              " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID " +
                              " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
                              " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
                              " WHERE SdlProductTypes.ProductTypeType <> " + ((int)ProductTypeTypes.MealPlan).ToString() +
                              " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL" +
                              " AND SdTransactions.ProductID IS NOT NULL" +
                              " AND SdTransactions.ProductID>1" +
                              " AND SdTransactions.Cancel_TransactionID IS NULL" +
                              " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                              " AND SdReservations.ReservationStatusID <> " + ((int)ReservationStatuses.Cancelled).ToString() + " " + pWhereStr;

            // The effective-date test always applies; since both bounds are passed as dates only,
            // the upper bound is midnight at the start of the end day.
            sqlStr += " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
            try {
                List<DBParam> parameters = new List<DBParam>();
                parameters.Add(new DBParam { Name = "@StartDate", DBType = System.Data.DbType.DateTime, Value = pStartDate.Date });
                parameters.Add(new DBParam { Name = "@EndDate", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date });
                System.Data.DataTable Table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parameters));
                foreach (System.Data.DataRow Row in Table.Rows) {
                    amount = amount + Row[0].SQLObjectGetDecimal();
                }
                return amount;
            } catch (Exception Ex) {
                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Uses the same joins and filters as getAccomAmountSum but sums Tax1, so that printSource
        /// can subtract tax from a matching amount; a NULL sum counts as 0.
        /// </summary>
        private static async Task<decimal> getAccommodationTaxAmountSum(DateTime pStartDate, DateTime pEndDate, string pWhereStr) {
            decimal taxAmount = 0;
            string SQLStr = "SELECT SUM(SdTransactions.Tax1) FROM SdTransactions WITH (NOLOCK) " +
                                " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID " +
                                " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
                                " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
                                " WHERE SdlProductTypes.ProductTypeType <> " + ((int)ProductTypeTypes.MealPlan).ToString() +
                                " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL" +
                                " AND SdTransactions.ProductID IS NOT NULL" +
                                " AND SdTransactions.ProductID>1" +
                                " AND SdTransactions.Cancel_TransactionID IS NULL" +
                                " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                                " AND SdReservations.ReservationStatusID <> " + ((int)ReservationStatuses.Cancelled).ToString() + " " + pWhereStr;

            SQLStr += " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";

            try {
                List<DBParam> parameters = new List<DBParam>();
                parameters.Add(new DBParam { Name = "@StartDate", DBType = System.Data.DbType.DateTime, Value = pStartDate.Date });
                parameters.Add(new DBParam { Name = "@EndDate", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date });
                System.Data.DataTable Table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(SQLStr, parameters));
                foreach (System.Data.DataRow Row in Table.Rows) {
                    taxAmount = taxAmount + (Row[0] == DBNull.Value ? 0 : Row[0].SQLObjectGetDecimal());
                }
            } catch (Exception Ex) {
                throw new Exception(Ex.Message, Ex);
            }
            return taxAmount;
        }

        /// <summary>
        /// Writes the totals row for a section in columns 2 to 9, in the same order as the header,
        /// then zeroes every total and leaves mRow two rows further down with the column reset to
        /// 1.
        /// </summary>
        private void printKeyStatTotals() {
            mCol = 2;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, mTotalRoomNights);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalBedNights);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalAdults);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalChild1);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalChild2);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalChild3);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalReturnBN);
            mCol++;
            // The amount is written as text with the venue's currency symbol in front; with "$",
            // for example, 1234.5 becomes "$ 1,234.50".
            mExcelView.setCellValue(mRow, mCol, mTotalStatsAmount.ToString(SdlCache.ActiveVenue.CurrencySymbol + " ##,###0.00"));
            mCol++;

            mTotalChild3 = mTotalChild2 = mTotalChild1 = mTotalAdults = mTotalRoomNights = mTotalBedNights = 0;
            mTotalReturnBN = 0;
            mTotalStatsAmount = 0;
            mRow++;
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// One printSource call for each cached business source, filtered on ReferalID.
        /// </summary>
        private async Task printReferal(List<TypeStruct> pProductTypes) {
            foreach (SdlReferalModel referal in SdlCache.Referals) {
                await printSource(false, referal.ReferalID.ToString(), "ReferalID", referal.Name, "", pProductTypes);
            }
        }

        /// <summary>
        /// One printSource call for each cached reservation type, filtered on ReservationTypeID and
        /// labelled with the type's code.
        /// </summary>
        private async Task printReservationType(List<TypeStruct> pProductTypes) {
            foreach (SdlReservationTypeModel resType in SdlCache.ResTypes) {
                await printSource(false, resType.ReservationTypeID.ToString(), "ReservationTypeID", resType.Code, "", pProductTypes);
            }
        }

        /// <summary>
        /// Groups reservations by total occupants: exact counts from 0 to 5, then one bucket for 6
        /// or more, seven groups in all. For example 2 adults and 1 child go into "Pax per Room =
        /// 3".
        /// </summary>
        private async Task printReservationPax(List<TypeStruct> pProductTypes) {
            for (int i = 0; i < 6; i++) {
                await printSource(false, "", "", "Pax per Room = " + i,
                    " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) = " + i, pProductTypes);
            }
            await printSource(false, "", "", "Pax per Room >= " + 6,
                " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) >= " + 6, pProductTypes);
        }

        /// <summary>
        /// The first group is "Guest", made up of reservations that have no Other_AccountID; every
        /// cached account with an ID above 0 then gets a group of its own.
        /// </summary>
        private async Task printBookedBy(List<TypeStruct> pProductTypes) {
            await printSource(false, " IS NULL ", "Other_AccountID", "Guest", "AND SdReservations.Other_AccountID IS NULL", pProductTypes);
            for (int i = 0; i < SdlCache.Accounts.Count; i++) {
                if (SdlCache.Accounts[i].mAccountID > 0) {
                    await printSource(false, SdlCache.Accounts[i].mAccountID.ToString(), "Other_AccountID", SdlCache.Accounts[i].mName, "", pProductTypes);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as printBookedBy but groups on Agent_AccountID.
        /// </summary>
        private async Task printPayResponsibility(List<TypeStruct> pProductTypes) {
            await printSource(false, " IS NULL ", "Agent_AccountID", "Guest", "AND SdReservations.Agent_AccountID IS NULL", pProductTypes);
            for (int i = 0; i < SdlCache.Accounts.Count; i++) {
                if (SdlCache.Accounts[i].mAccountID > 0) {
                    await printSource(false, SdlCache.Accounts[i].mAccountID.ToString(), "Agent_AccountID", SdlCache.Accounts[i].mName, "", pProductTypes);
                }
            }
        }

        /// <summary>
        /// A null market-category cache produces no groups at all.
        /// </summary>
        private async Task printUserCats(List<TypeStruct> pProductTypes) {
            if (SdlCache.MarketCategories != null) {
                foreach (SdlMarketCategoryModel cat in SdlCache.MarketCategories) {
                    await printSource(false, cat.MarketCategoryID.ToString(), "MarketCategoryID", cat.Name, "", pProductTypes);
                }
            }
        }

        /// <summary>
        /// Adds two 3D pie charts over the same rows: one takes its labels from column A and its
        /// values from column B (room nights), and the other takes labels from column A and values
        /// from column I (amount). They differ only in the value column, the title and the 120 or
        /// 400 placement argument.
        /// </summary>
        private void printGraph(string pString, int pStartRow, int pEndRow) {
            mExcelView.CreateChart(1, 120, 475, 300, pStartRow.ToString(), pEndRow.ToString(), mNamesCol, mKeyStatsRoomCol, "Room Occupancy for " + mStartDate.ToString("dd MMMM yyyy") + " - " + mEndDate.ToString("dd MMMM yyyy") + " grouped by " + pString, ExcelApplication.ChartTypes.xl3DPie);
            mExcelView.CreateChart(1, 400, 475, 300, pStartRow.ToString(), pEndRow.ToString(), mNamesCol, mKeyStatsAccAmountCol, "Accommodation Value for " + mStartDate.ToString("dd MMMM yyyy") + " - " + mEndDate.ToString("dd MMMM yyyy") + " grouped by " + pString, ExcelApplication.ChartTypes.xl3DPie);
        }

        /// <summary>
        /// Call this only after construction is finished; it returns the workbook as a byte array.
        /// </summary>
        public byte[] GetBytes() {
            return mExcelView.GetAsStreamBytes();
        }

        /// <summary>
        /// Keeps the cached product types whose ProductTypeID matches a TypeID in the selection; an
        /// empty selection gives an empty list.
        /// </summary>
        private static List<SdhProductTypeModel> getProductTypes(List<TypeStruct> pProductTypes) {
            return SdlCache.ProductTypes.Where(a => pProductTypes.Any(b => b.TypeID == a.ProductTypeID)).ToList();
        }

        /// <summary>
        /// Finds a selected product type by a linear search, returning null when it is not there;
        /// mProductTypes has to be set first, which both entry points do.
        /// </summary>
        private static SdhProductTypeModel getProductType(int pProductTypeID) {
            foreach (SdhProductTypeModel pProductType in mProductTypes) {
                if (pProductType.ProductTypeID == pProductTypeID) {
                    return pProductType;
                }
            }
            return null;
        }

        /// <summary>
        /// Subtracts, through the reference, the tax that SdhTaxes.CalculateTax returns for the
        /// first tax in the list, and only when that first tax is active; any later taxes are
        /// skipped.
        /// </summary>
        private static void returnAmountExclVat(ref decimal pAmountInclVat) {
            List<TaxInfo> taxes = SdhTaxes.GetExpenseTaxInfos(2);
            decimal taxrate = 0;
            if (taxes != null) {
                for (int i = 0; i < taxes.Count; i++) {
                    if (taxes[i].mIsActive) {
                        if (i == 0) {
                            taxrate = SdhTaxes.CalculateTax(pAmountInclVat, taxes[i].mTaxID);
                        }
                    }
                }
            }
            pAmountInclVat = pAmountInclVat - taxrate;
        }

        /// <summary>
        /// Runs the same groupings as the constructor without building a workbook. It returns the
        /// table rows, plus two graph series (room nights and amount) holding only named rows that
        /// have a positive value.
        /// </summary>
        public static async Task<KeyStatsGraphReportData> GetKeyStatsGraphData(DateTime pStartDate,
                                                                DateTime pEndDate,
                                                                bool pIncludeCompTypes,
                                                                bool pBookedBy,
                                                                bool pPayResp,
                                                                bool pResPax,
                                                                bool pResText1,
                                                                bool pResType,
                                                                bool pBusSource,
                                                                bool pNationality,
                                                                bool pShowAmountVatIncl,
                                                                bool pShowGhostRooms,
                                                                List<TypeStruct> pProductTypes) {
            KeyStatsGraphReportData graphData = new KeyStatsGraphReportData();
            // Unlike the constructor, this path cuts the start down to its date before storing it.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            mProductTypes = getProductTypes(pProductTypes);
            mShowAmountVatIncl = pShowAmountVatIncl;
            mCheckBoxInclCompTypesChecked = pIncludeCompTypes;
            mShowGhostRooms = pShowGhostRooms;
            // Clearing here keeps rows left over from earlier runs, which share this static list,
            // out of the result.
            mTableItems.Clear();
            // Follows the same country, reservation-ID and printSource sequence as
            // printNationality.
            if (pNationality) {
                string sqlString = "";
                List<int> folios = null;
                string reserIDStr = "";
                string countryName = "";
                int[] CountryIDs = await selectDistinctCountryIDs(mStartDate, mEndDate);
                for (int i = 0; i < CountryIDs.Length; i++) {
                    folios = null;
                    reserIDStr = "";
                    sqlString = " AND " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + CountryIDs[i] + getSelectedParametersString("SdReservations", pProductTypes);
                    folios = await getFoliosFromRes(mStartDate, mEndDate, true, sqlString);
                    if (folios != null) {
                        foreach (int FolioID in folios) {
                            reserIDStr = reserIDStr + FolioID + ",";
                        }
                        if (!string.IsNullOrEmpty(reserIDStr.Trim())) {
                            reserIDStr = reserIDStr.Remove(reserIDStr.Length - 1, 1);
                            for (int j = 0; j < SdlCache.Countries.Count; j++) {
                                if (CountryIDs[i] == SdlCache.Countries[j].ID) {
                                    countryName = SdlCache.Countries[j].Name;
                                    break;
                                }
                            }
                            await printSource(false, "", "", countryName, " AND SdReservations.ReservationID in ( " + reserIDStr + " )", pProductTypes);
                        }
                    }
                }
            }
            // The blocks below repeat printReferal, printReservationType, printReservationPax,
            // printBookedBy, printPayResponsibility and printUserCats, in that order.
            if (pBusSource) {
                foreach (SdlReferalModel referal in SdlCache.Referals) {
                    await printSource(false, referal.ReferalID.ToString(), "ReferalID", referal.Name, "", pProductTypes);
                }
            }
            if (pResType) {
                foreach (SdlReservationTypeModel resType in SdlCache.ResTypes) {
                    await printSource(false, resType.ReservationTypeID.ToString(), "ReservationTypeID", resType.Code, "", pProductTypes);
                }
            }
            if (pResPax) {
                for (int i = 0; i < 6; i++) {
                    await printSource(false, "", "", "Pax per Room = " + i, " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) = " + i, pProductTypes);
                }
                await printSource(false, "", "", "Pax per Room >= " + 6, " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) >= " + 6, pProductTypes);
            }
            if (pBookedBy) {
                await printSource(false, " IS NULL ", "Other_AccountID", "Guest", "AND SdReservations.Other_AccountID IS NULL", pProductTypes);
                for (int i = 0; i < SdlCache.Accounts.Count; i++) {
                    if (SdlCache.Accounts[i].mAccountID > 0) {
                        await printSource(false, SdlCache.Accounts[i].mAccountID.ToString(), "Other_AccountID", SdlCache.Accounts[i].mName, "", pProductTypes);
                    }
                }
            }
            if (pPayResp) {
                await printSource(false, " IS NULL ", "Agent_AccountID", "Guest", "AND SdReservations.Agent_AccountID IS NULL", pProductTypes);
                for (int i = 0; i < SdlCache.Accounts.Count; i++) {
                    if (SdlCache.Accounts[i].mAccountID > 0) {
                        await printSource(false, SdlCache.Accounts[i].mAccountID.ToString(), "Agent_AccountID", SdlCache.Accounts[i].mName, "", pProductTypes);
                    }
                }
            }
            if (pResText1) {
                if (SdlCache.MarketCategories != null) {
                    foreach (SdlMarketCategoryModel cat in SdlCache.MarketCategories) {
                        await printSource(false, cat.MarketCategoryID.ToString(), "MarketCategoryID", cat.Name, "", pProductTypes);
                    }
                }
            }

            // The returned object refers to the shared static list itself, so a later run that
            // clears it also changes this result.
            graphData.TableItems = mTableItems;
            // If there are no rows, Graph1Items and Graph2Items stay unassigned.
            if (graphData.TableItems.Count > 0) {
                List<KeyStatsGraphItem> Graph1Items = new List<KeyStatsGraphItem>();
                List<KeyStatsGraphItem> Graph2Items = new List<KeyStatsGraphItem>();
                foreach (KeyStatsGraphTableItem item in graphData.TableItems) {
                    KeyStatsGraphItem Graph1Item = new KeyStatsGraphItem();
                    KeyStatsGraphItem Graph2Item = new KeyStatsGraphItem();
                    Graph1Item.Name = item.ReportType;
                    Graph2Item.Name = item.ReportType;
                    Graph1Item.Amount = item.RoomNights;
                    Graph2Item.Amount = item.AccValue;
                    // A row joins both graphs only when it has a name and either positive room
                    // nights or a positive amount, so the two graph lists always stay the same
                    // length and order.
                    if (!string.IsNullOrEmpty(item.ReportType)) {
                        if (item.RoomNights > 0 || item.AccValue > 0) {
                            Graph1Items.Add(Graph1Item);
                            Graph2Items.Add(Graph2Item);
                        }
                    }
                }
                graphData.Graph1Items = Graph1Items;
                graphData.Graph2Items = Graph2Items;
            }
            return graphData;
        }
    }
}
