/*
 * Builds the "Functions by Day" report model for the active venue. It loads conference-room
 * reservations that overlap the requested dates, each joined to its active parent conference
 * reservation, and copies each one into a row for every calendar day it covers inside the range.
 * Those rows are grouped by day, then by booking, then listed venue by venue, and each group emits
 * its own heading, detail, remarks and optional setup rows. Before that loop, balances, contact
 * names, account names, setups and menu item names are fetched in bulk, and per-conference
 * summaries are cached so that each is resolved once. FunctionsByDayReport is the entry point and
 * drives the whole sequence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BelraBex;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;

namespace TorteBex.Conference
{
    public class FunctionsByDay
    {
        /// <summary>
        /// Shared by every instance and built once when the class is first used; formatCurrency
        /// formats every balance with it.
        /// </summary>
        private static readonly CultureInfo mCurrencyCulture = createCurrencyCulture();
        /// <summary>
        /// Full-width cells (banners, blank rows, remarks, "Out of Service") span this many
        /// columns, which matches the ten columns added in FunctionsByDayReport. The other rows
        /// split the same grid into single cells plus one wider cell of span 4, 5, or 3/3/2.
        /// </summary>
        private const int mColumnCount = 10;

        /// <summary>
        /// One venue booking joined to its parent conference fields. Each day the booking covers
        /// gets its own copy, and the copies differ only in FunctionDate.
        /// </summary>
        private struct FunctionRow
        {
            /// <summary>
            /// Set during day expansion in loadFunctionRows, not read from the database. It is the
            /// key the report groups on.
            /// </summary>
            public DateTime FunctionDate;
            public DateTime VenueStartDate;
            public DateTime VenueEndDate;
            public string VenueStartTime;
            public string VenueEndTime;
            /// <summary>
            /// Stored as 0 when the reader yields -1, so the Pax column never shows -1.
            /// </summary>
            public int VenuePax;
            public int VenueProductID;
            public int VenueRateNameID;
            public int VenueReservationID;
            /// <summary>
            /// A value of zero or below means the left join found no active conference parent.
            /// Throughout the report, such a venue booking is treated as out of service.
            /// </summary>
            public int ConfReservationID;
            public string ConfName;
            public int ConfTypeID;
            public int ContactID;
            public int AccountID;
            public int CoordinatorUserID;
            public int ReservationStatusID;
            public string Remarks;
            public string VenueRemarks;
        }

        /// <summary>
        /// Display strings for one conference reservation, built by loadReservationSummary and
        /// cached per conference ID in buildFunctionDateRows.
        /// </summary>
        private struct ReservationSummary
        {
            public string Contact;
            public string Company;
            public string Coordinator;
            public string Status;
            public string ConfType;
            public decimal Balance;
        }

        /// <summary>
        /// A conference setup line keyed by conference and product. A null ReservationID makes it
        /// apply to every venue booking of that product in the conference. Otherwise it applies
        /// only to the venue booking with that ID.
        /// </summary>
        private struct SetupRow
        {
            public int ConfID;
            public int ProductID;
            public int? ReservationID;
            public ConferenceSetupData Data;
        }

        /// <summary>
        /// Creates every section, column, row and cell. No state of the report itself is kept here
        /// between calls.
        /// </summary>
        private ReportBuilder mBuilder;

        public FunctionsByDay()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Both ends of the range are cut to midnight and treated as inclusive days;
        /// loadFunctionRows widens the end by one day to achieve this.
        /// </summary>
        public async Task<ReportModel> FunctionsByDayReport(FunctionsByDayReportOptions pOptions)
        {
            DateTime fromDate = pOptions.StartDate.Date;
            DateTime toDate = pOptions.EndDate.Date;

            List<string> subHeading = new List<string>
            {
                "A consolidated list of conference reservations and the conference venues linked to them, grouped by Function Date.",
            };

            // The second argument is an empty list; the description line goes in the sub-heading
            // list.
            ReportModel report = new ReportModel("Functions by Day", new List<string>(), subHeading, fromDate, toDate);
            ReportModel.Section section = mBuilder.NewSection();

            // The ten columns have no titles and fixed widths. Headings are written as bold rows
            // inside each block, because reservation, venue and setup blocks use different labels
            // in the same columns.
            section.Columns.Add(mBuilder.NewColumn("", true, false, "", "", 0, 0, 160));
            section.Columns.Add(mBuilder.NewColumn("", true, false, "", "", 0, 0, 130));
            section.Columns.Add(mBuilder.NewColumn("", true, false, "", "", 0, 0, 150));
            section.Columns.Add(mBuilder.NewColumn("", true, false, "", "", 0, 0, 150));
            section.Columns.Add(mBuilder.NewColumn("", true, false, "", "", 0, 0, 170));
            section.Columns.Add(mBuilder.NewColumn("", true, false, "", "", 0, 0, 130));
            section.Columns.Add(mBuilder.NewColumn("", true, false, "", "", 0, 0, 170));
            section.Columns.Add(mBuilder.NewColumn("", true, false, "", "", 0, 0, 110));
            section.Columns.Add(mBuilder.NewColumn("", true, false, "", "", 0, 0, 110));
            section.Columns.Add(mBuilder.NewColumn("", true, false, "", "", 0, 0, 110));

            // A negative coordinator or status value turns that filter off; see loadFunctionRows.
            List<FunctionRow> functions = await loadFunctionRows(fromDate, toDate, pOptions.CoordinatorID, pOptions.Status, pOptions.InclOutOfService);

            section.Rows.AddRange(await buildFunctionDateRows(functions, pOptions.ShowRemarks, pOptions.InclConferenceSetup));

            report.AddSection(section);

            return report;
        }

        /// <summary>
        /// Returns one FunctionRow per venue booking per day. The days are clipped to the range, so
        /// a booking spanning four days inside the range yields four rows that share the same
        /// fields.
        /// </summary>
        private async Task<List<FunctionRow>> loadFunctionRows(DateTime pStartDate, DateTime pEndDate, int pCoordinatorID, int pStatus, bool pInclOutOfService)
        {
            List<FunctionRow> results = new List<FunctionRow>();

            // The range test keeps any venue booking that departs on or after the start and
            // arrives before the day after the end. The conference and active checks sit in the
            // join condition, so a venue booking without a matching parent still comes back with
            // NULL parent columns.
            string sql = "SELECT V.DateArrival,V.DateDepart,V.StartTime,V.EndTime,V.Adults,V.ProductID,V.RateNameID,V.ReservationID,P.ReservationID,P.GroupName,P.ConferenceTypeID,P.ContactID,P.Other_AccountID,P.Responsible_UserID,P.ReservationStatusID,P.Remarks,V.Remarks" +
                         " FROM SdReservations V WITH (NOLOCK) LEFT JOIN SdReservations P WITH (NOLOCK) ON P.ReservationID=V.Conf_ReservationID" +
                         " AND P.IsConference=" + DatabaseHandler.SQLBoolean(true) + " AND P.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                         " WHERE V.IsConfRoom=" + DatabaseHandler.SQLBoolean(true) + " AND V.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                         " AND V.DateDepart>=@StartDate AND V.DateArrival<@EndDate AND V.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();

            // Without the out-of-service option, venue bookings with no conference parent are
            // dropped, and so are venue rows with the status ID given here.
            if (!pInclOutOfService)
            {
                sql += " AND P.ReservationID IS NOT NULL";
                sql += " AND V.ReservationStatusID<>" + 5.ToString();
            }

            // These filters test the joined parent's columns in WHERE, so a venue row with no
            // parent fails the comparison and is dropped as well.
            if (pCoordinatorID >= 0)
            {
                sql += " AND P.Responsible_UserID=" + pCoordinatorID.ToString();
            }

            if (pStatus >= 0)
            {
                sql += " AND P.ReservationStatusID=" + pStatus.ToString();
            }

            // GroupBy keeps source order, so this ORDER BY decides the order of bookings within
            // each day in buildFunctionDateRows.
            sql += " ORDER BY V.DateArrival, P.ReservationID, V.StartTime";

            List<DBParam> dbparams = new List<DBParam>();

            DBParam start = new DBParam();
            start.Name = "@StartDate";
            start.DBType = DbType.DateTime;
            start.Value = pStartDate;
            dbparams.Add(start);

            DBParam end = new DBParam();
            end.Name = "@EndDate";
            end.DBType = DbType.DateTime;
            // One day is added so that the exclusive "<" still includes arrivals on the last day.
            // For 1 to 3 March the query tests DateArrival < 4 March 00:00.
            end.Value = pEndDate.AddDays(1);
            dbparams.Add(end);

            // The indexes below follow the column order of the SELECT above. Adding or reordering
            // columns there means renumbering these reads.
            DataTable dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, dbparams));

            foreach (DataRow row in dataTable.Rows)
            {
                FunctionRow function = new FunctionRow();
                function.VenueStartDate = DBUtils.SQLObjectGetDateTime(row[0]);
                function.VenueEndDate = DBUtils.SQLObjectGetDateTime(row[1]);
                function.VenueStartTime = DBUtils.SQLObjectGetString(row[2]);
                function.VenueEndTime = DBUtils.SQLObjectGetString(row[3]);
                // -1 is mapped to 0 here.
                int venuePax = DBUtils.SQLObjectGetId(row[4]);
                function.VenuePax = venuePax == -1 ? 0 : venuePax;
                function.VenueProductID = DBUtils.SQLObjectGetId(row[5]);
                function.VenueRateNameID = DBUtils.SQLObjectGetId(row[6]);
                function.VenueReservationID = DBUtils.SQLObjectGetId(row[7]);
                function.ConfReservationID = DBUtils.SQLObjectGetId(row[8]);
                function.ConfName = DBUtils.SQLObjectGetString(row[9]);
                function.ConfTypeID = DBUtils.SQLObjectGetId(row[10]);
                function.ContactID = DBUtils.SQLObjectGetId(row[11]);
                function.AccountID = DBUtils.SQLObjectGetId(row[12]);
                function.CoordinatorUserID = DBUtils.SQLObjectGetId(row[13]);
                function.ReservationStatusID = DBUtils.SQLObjectGetId(row[14]);
                function.Remarks = DBUtils.SQLObjectGetString(row[15]);
                function.VenueRemarks = DBUtils.SQLObjectGetString(row[16]);

                // Clips the booking's own days to the requested range, and both ends count. For a
                // range of 10 to 12 March and a booking from 8 to 11 March, this gives start2 = 10
                // and end2 = 11, so rows are made for 10 and 11 March.
                DateTime start2 = function.VenueStartDate.Date > pStartDate ? function.VenueStartDate.Date : pStartDate;
                DateTime end2 = function.VenueEndDate.Date < pEndDate ? function.VenueEndDate.Date : pEndDate;

                for (DateTime date = start2; date <= end2; date = date.AddDays(1))
                {
                    // FunctionRow is a struct, so this assignment makes an independent copy.
                    // Setting FunctionDate on the copy does not change the other days' rows.
                    FunctionRow bucketed = function;
                    bucketed.FunctionDate = date;
                    results.Add(bucketed);
                }
            }

            return results;
        }

        /// <summary>
        /// Works in two phases. First it bulk-loads every lookup for all rows. Then it walks day,
        /// booking and venue in order, appending rows, so the order of the output list is the
        /// printed layout.
        /// </summary>
        private async Task<List<ReportModel.Row>> buildFunctionDateRows(List<FunctionRow> pRows, bool pShowRemarks, bool pInclConferenceSetup)
        {
            List<ReportModel.Row> output = new List<ReportModel.Row>();
            // A conference spanning several days appears under each of them. This cache makes its
            // summary load once, not once per day.
            Dictionary<int, ReservationSummary> summaryCache = new Dictionary<int, ReservationSummary>();

            // The order of this list also sets the display order of setup types in addSetupRows.
            List<ConfSetupType> setupTypes = pInclConferenceSetup
                ? await SdhConferenceSetup.GetConfSetupTypes(true)
                : new List<ConfSetupType>();

            // Only real conference IDs, with duplicates removed. loadBalances splits them into
            // chunks of 1000.
            Dictionary<int, decimal> balances = await loadBalances(
                pRows.Where(pRow => pRow.ConfReservationID > 0).Select(pRow => pRow.ConfReservationID).Distinct().ToList());

            // Contacts are needed only for conference bookings, since out-of-service blocks show
            // no contact.
            Dictionary<int, string> contactNames = await loadContactNames(
                pRows.Where(pRow => pRow.ConfReservationID > 0 && pRow.ContactID > 0).Select(pRow => pRow.ContactID).Distinct().ToList());

            // When setups are excluded, an empty lookup is used instead and no query runs.
            ILookup<ValueTuple<int, int>, SetupRow> setupLookup = pInclConferenceSetup
                ? await loadSetups(pRows.Where(pRow => pRow.ConfReservationID > 0).Select(pRow => pRow.ConfReservationID).Distinct().ToList())
                : Enumerable.Empty<SetupRow>().ToLookup(pRow => new ValueTuple<int, int>(pRow.ConfID, pRow.ProductID));

            // Built from the shared account cache. On a duplicate ID the first name wins. If the
            // cache is null, the dictionary stays empty and loadReservationSummary looks each
            // account up on its own.
            Dictionary<int, string> accountNames = new Dictionary<int, string>();
            if (SdlCache.Accounts != null)
            {
                foreach (AccountsStruct pair in SdlCache.Accounts)
                {
                    if (!accountNames.ContainsKey(pair.mAccountID))
                    {
                        accountNames.Add(pair.mAccountID, pair.mName);
                    }
                }
            }

            // Unlike the account map, a repeated menu item ID here overwrites the earlier name.
            Dictionary<int, string> menuItemNames = new Dictionary<int, string>();
            if (pInclConferenceSetup)
            {
                List<ComboStruct> menuItems = await SdhConferenceSetup.LoadConferenceMenuItems();
                foreach (ComboStruct pair in menuItems)
                {
                    menuItemNames[pair.ID] = pair.Text;
                }
            }

            bool firstDate = true;

            // Days are emitted in ascending order whatever the source order.
            foreach (IGrouping<DateTime, FunctionRow> functionDate in pRows.GroupBy(pRow => pRow.FunctionDate).OrderBy(pGroup => pGroup.Key))
            {
                // The gap between days is a blank row with a medium bottom border and then a plain
                // blank row. Bookings and venues use a thin border instead.
                if (!firstDate)
                {
                    addBlankRow(output, "medium");
                    addBlankRow(output);
                }

                firstDate = false;

                // Day banner spanning all columns, with dates always written as dd/MM/yyyy
                // whatever the current culture.
                ReportModel.Row bookingRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "LightGray", 11, 40);
                bookingRow.Cells.Add(mBuilder.NewCell("Function Date - " + functionDate.Key.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                    -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 11, mColumnCount, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                output.Add(bookingRow);

                addBlankRow(output);

                bool firstBooking = true;

                // Conference bookings group by their conference ID. An out-of-service venue
                // booking groups by its negated venue reservation ID, so venue 812 becomes key
                // -812 and forms its own group that never merges with a conference.
                foreach (IGrouping<int, FunctionRow> booking in functionDate.GroupBy(pRow => pRow.ConfReservationID > 0 ? pRow.ConfReservationID : -pRow.VenueReservationID))
                {
                    if (!firstBooking)
                    {
                        addBlankRow(output, "thin");
                        addBlankRow(output);
                    }

                    firstBooking = false;

                    // Keys of zero or below are the negated out-of-service groups from the
                    // grouping above.
                    if (booking.Key <= 0)
                    {
                        addOutOfServiceRows(output, booking.First(), pShowRemarks);
                    }
                    else
                    {
                        ReservationSummary summary;
                        if (!summaryCache.TryGetValue(booking.Key, out summary))
                        {
                            // The first row supplies the parent fields. They come from the same
                            // joined parent row, so every row in the group has the same values.
                            summary = await loadReservationSummary(booking.First(), balances, contactNames, accountNames);
                            summaryCache[booking.Key] = summary;
                        }

                        addReservationRows(output, booking.Key, booking.First(), summary, pShowRemarks);
                    }

                    bool firstVenue = true;

                    // Ordered by start date and then by start time compared as text, not as a
                    // parsed time.
                    foreach (FunctionRow venue in booking.OrderBy(pRow => pRow.VenueStartDate).ThenBy(pRow => pRow.VenueStartTime))
                    {
                        if (!firstVenue)
                        {
                            addBlankRow(output, "thin");
                            addBlankRow(output);
                        }

                        firstVenue = false;

                        addVenueRows(output, venue);

                        if (pInclConferenceSetup)
                        {
                            addSetupRows(output, venue, setupTypes, setupLookup, menuItemNames);
                        }
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Appends a spacer made of a single empty cell spanning the full width. The optional
        /// argument names the style of its bottom border, which is how the thin and medium
        /// separators are drawn.
        /// </summary>
        private void addBlankRow(List<ReportModel.Row> pRows, string pBorderBottom = "")
        {
            ReportModel.Row row = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);

            row.Cells.Add(mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, mColumnCount, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", pBorderBottom));

            pRows.Add(row);
        }

        /// <summary>
        /// Writes a reference banner, a header row, a detail row, optional remarks and a trailing
        /// blank row. The banner and the detail row carry the conference ID and entity type, and
        /// the other rows carry -1.
        /// </summary>
        private void addReservationRows(List<ReportModel.Row> pRows, int pConfReservationID, FunctionRow pReservation, ReservationSummary pSummary, bool pShowRemarks)
        {
            ReportModel.Row refRow = mBuilder.NewRow(pConfReservationID, ReportModel.EntityTypeEnum.ConferenceReservation, true, false, "", "LightBlue", 0, 30);
            refRow.Cells.Add(mBuilder.NewCell("Ref no: " + pConfReservationID.ToString(),
                -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, mColumnCount, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            pRows.Add(refRow);

            ReportModel.Row headerRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
            headerRow.Cells.Add(mBuilder.NewCell("Conference Name", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("Conference Type", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("Booked By Contact", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("Booked By Company", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("Co-Ordinator", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("Status", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            // The Balance cell spans four columns so that the row fills the ten-column grid.
            headerRow.Cells.Add(mBuilder.NewCell("Balance", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 4, ReportBuilder.XLDrawingHorizontalAlignment.right, "General"));
            pRows.Add(headerRow);

            ReportModel.Row detailRow = mBuilder.NewRow(pConfReservationID, ReportModel.EntityTypeEnum.ConferenceReservation, false, false, "", "", 0, 30);
            detailRow.Cells.Add(mBuilder.NewCell(pReservation.ConfName, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            detailRow.Cells.Add(mBuilder.NewCell(pSummary.ConfType, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            detailRow.Cells.Add(mBuilder.NewCell(pSummary.Contact, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            detailRow.Cells.Add(mBuilder.NewCell(pSummary.Company, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            detailRow.Cells.Add(mBuilder.NewCell(pSummary.Coordinator, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            detailRow.Cells.Add(mBuilder.NewCell(pSummary.Status, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            detailRow.Cells.Add(mBuilder.NewCell(formatCurrency(pSummary.Balance), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 4, ReportBuilder.XLDrawingHorizontalAlignment.right, "General"));
            pRows.Add(detailRow);

            // Uses the parent conference's remarks. Venue-level remarks are shown only for
            // out-of-service blocks.
            addRemarksRows(pRows, pReservation.Remarks, pShowRemarks);
            addBlankRow(pRows);
        }

        /// <summary>
        /// Writes the heading for a venue booking that has no conference parent. Only the remarks
        /// of the group's first row are used.
        /// </summary>
        private void addOutOfServiceRows(List<ReportModel.Row> pRows, FunctionRow pVenue, bool pShowRemarks)
        {
            ReportModel.Row headerRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
            headerRow.Cells.Add(mBuilder.NewCell("Out of Service", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, mColumnCount, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            pRows.Add(headerRow);

            addRemarksRows(pRows, pVenue.VenueRemarks, pShowRemarks);
            addBlankRow(pRows);
        }

        /// <summary>
        /// Adds nothing at all, not even the blank spacer, when remarks are turned off or the text
        /// is empty or whitespace.
        /// </summary>
        private void addRemarksRows(List<ReportModel.Row> pRows, string pRemarks, bool pShowRemarks)
        {
            if (!pShowRemarks || string.IsNullOrWhiteSpace(pRemarks))
            {
                return;
            }

            addBlankRow(pRows);

            ReportModel.Row headerRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
            headerRow.Cells.Add(mBuilder.NewCell("Remarks", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, mColumnCount, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            pRows.Add(headerRow);

            ReportModel.Row remarkRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
            remarkRow.Cells.Add(mBuilder.NewCell(pRemarks, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, mColumnCount, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            pRows.Add(remarkRow);
        }

        /// <summary>
        /// Writes a header row and a detail row for one venue booking. For out-of-service bookings,
        /// the pax and rate headings and values are left blank and no rate lookup is made.
        /// </summary>
        private void addVenueRows(List<ReportModel.Row> pRows, FunctionRow pVenue)
        {
            bool outOfService = pVenue.ConfReservationID <= 0;
            SdhRateNameModel rate = outOfService ? null : SdhRateName.GetRateNameModel(pVenue.VenueRateNameID);

            ReportModel.Row headerRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
            headerRow.Cells.Add(mBuilder.NewCell("Venue", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("Start Date & Time", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("End Date & Time", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell(outOfService ? "" : "Pax", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General"));
            headerRow.Cells.Add(mBuilder.NewCell(outOfService ? "" : "Rate Name", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell(outOfService ? "" : "Rate Description", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 5, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));

            pRows.Add(headerRow);

            ReportModel.Row detailRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
            detailRow.Cells.Add(mBuilder.NewCell(SdhProduct.GetProductName(pVenue.VenueProductID), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            // Joins the date with the stored time text as it stands, so the cell holds a string
            // and not a parsed date and time.
            detailRow.Cells.Add(mBuilder.NewCell(pVenue.VenueStartDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + " " + pVenue.VenueStartTime, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "dd/MM/yyyy HH:mm"));
            detailRow.Cells.Add(mBuilder.NewCell(pVenue.VenueEndDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + " " + pVenue.VenueEndTime, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "dd/MM/yyyy HH:mm"));
            detailRow.Cells.Add(mBuilder.NewCell(outOfService ? "" : pVenue.VenuePax.ToString(), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General"));
            detailRow.Cells.Add(mBuilder.NewCell(rate == null ? "" : rate.Name, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            detailRow.Cells.Add(mBuilder.NewCell(rate == null ? "" : rate.Description, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 5, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            pRows.Add(detailRow);
        }

        /// <summary>
        /// Lists the setup lines for one venue booking, or writes nothing when none match.
        /// </summary>
        private void addSetupRows(List<ReportModel.Row> pRows, FunctionRow pVenue, List<ConfSetupType> pSetupTypes, ILookup<ValueTuple<int, int>, SetupRow> pSetupLookup, Dictionary<int, string> pMenuItemNames)
        {
            // Takes the lines for this conference and product. Of those, it keeps lines with no
            // reservation ID and lines whose ID matches this venue booking.
            List<ConferenceSetupData> setups = pSetupLookup[new ValueTuple<int, int>(pVenue.ConfReservationID, pVenue.VenueProductID)]
                .Where(pRow => !pRow.ReservationID.HasValue || pRow.ReservationID.Value == pVenue.VenueReservationID)
                .Select(pRow => pRow.Data)
                .ToList();

            if (setups.Count == 0)
            {
                return;
            }

            // Sorts by each type's position in the setup type list. Types not in the list get
            // int.MaxValue and sort last. Ties are broken by start time, with null read as empty,
            // and then by description.
            List<int> typeDisplayOrder = pSetupTypes.Select(pType => pType.ConfSetupTypeID).ToList();
            List<ConferenceSetupData> orderedSetups = setups
                .OrderBy(pSetup =>
                {
                    int displayIndex = typeDisplayOrder.IndexOf(pSetup.TypeID);
                    return displayIndex >= 0 ? displayIndex : int.MaxValue;
                })
                .ThenBy(pSetup => pSetup.StartTime ?? "")
                .ThenBy(pSetup => pSetup.Description)
                .ToList();

            addBlankRow(pRows);

            ReportModel.Row headerRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
            headerRow.Cells.Add(mBuilder.NewCell("Conference Setup", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("Description", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 3, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("Menu Item", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 3, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("Qty", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General"));
            headerRow.Cells.Add(mBuilder.NewCell("Time", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 2, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
            pRows.Add(headerRow);

            foreach (ConferenceSetupData setup in orderedSetups)
            {
                ConfSetupType type = pSetupTypes.Find(pType => pType.ConfSetupTypeID == setup.TypeID);
                // An empty type name falls back to the generic label.
                string setupType = string.IsNullOrEmpty(type.Name) ? "Conference Setup" : type.Name;
                // Type IDs 1 and 7 are the only ones with a menu item. For type 1 the
                // running-order menu item is shown, its quantity is left blank and its start time
                // is shown. For type 7 the catering menu item is shown. Every other type shows a
                // quantity and no menu item or time.
                bool isRunningOrder = setup.TypeID == 1;
                bool isCatering = setup.TypeID == 7;
                int menuItemID = isRunningOrder ? setup.RunningOrderMenuItemID : (isCatering ? setup.CateringMenuItemID : -1);
                string menuItem;
                // TryGetValue runs only for positive IDs. Unknown IDs, and the -1 default from
                // loadSetups, end up as an empty string.
                menuItem = menuItemID > 0 && pMenuItemNames.TryGetValue(menuItemID, out menuItem) ? menuItem : "";
                bool hasStartTime = isRunningOrder && !string.IsNullOrWhiteSpace(setup.StartTime);

                ReportModel.Row detailRow = mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
                detailRow.Cells.Add(mBuilder.NewCell(setupType, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                detailRow.Cells.Add(mBuilder.NewCell(setup.Description, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 3, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                detailRow.Cells.Add(mBuilder.NewCell(menuItem, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 3, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                detailRow.Cells.Add(mBuilder.NewCell(isRunningOrder ? "" : setup.QTY.ToString(), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General"));
                detailRow.Cells.Add(mBuilder.NewCell(hasStartTime ? setup.StartTime : "", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 2, ReportBuilder.XLDrawingHorizontalAlignment.left, "General"));
                pRows.Add(detailRow);
            }
        }

        /// <summary>
        /// Resolves the display strings with fixed fallbacks: "Unknown" for a missing contact or
        /// coordinator, "&lt;Guest&gt;" for no company, "Unspecified" for an unmatched type, an
        /// empty status and a zero balance.
        /// </summary>
        private async Task<ReservationSummary> loadReservationSummary(FunctionRow pFunctionRow, Dictionary<int, decimal> pBalances, Dictionary<int, string> pContactNames, Dictionary<int, string> pAccountNames)
        {
            ReservationSummary summary;

            string contact;
            summary.Contact = pContactNames.TryGetValue(pFunctionRow.ContactID, out contact) ? contact : "";
            // Empty names are also replaced, not only missing IDs.
            summary.Contact = string.IsNullOrEmpty(summary.Contact) ? "Unknown" : summary.Contact;

            string account;
            // Makes a separate account lookup only when the account is missing from the cached
            // map. The summary cache keeps this to once per conference.
            if (!pAccountNames.TryGetValue(pFunctionRow.AccountID, out account))
            {
                account = await GarletorAccount.GetName(pFunctionRow.AccountID);
            }

            summary.Company = string.IsNullOrEmpty(account) ? "<Guest>" : account;
            summary.Coordinator = pFunctionRow.CoordinatorUserID <= 0 ? "Unknown" : SdlUser.GetUserFirstLastName(pFunctionRow.CoordinatorUserID);

            // Matched against the shared status list. An unknown status ID shows as an empty cell.
            SdlReservationStatusModel status = SdlCache.ReservationStatuses.Find(pStatus => pStatus.ReservationStatusID == pFunctionRow.ReservationStatusID);
            summary.Status = status == null ? "" : status.Description;

            SdlConferenceTypeModel type = SdlCache.ConferenceTypes.Find(pType => pType.ConferenceTypeID == pFunctionRow.ConfTypeID);
            summary.ConfType = type == null ? "Unspecified" : type.Name;

            decimal balance;
            summary.Balance = pBalances.TryGetValue(pFunctionRow.ConfReservationID, out balance) ? balance : 0M;

            return summary;
        }

        /// <summary>
        /// Queries names in chunks of 1000 IDs, so 2500 IDs run as 1000, 1000 and 500. An empty
        /// list runs no query. Missing name parts become empty, so a contact with only a first name
        /// comes back with a trailing space.
        /// </summary>
        private async Task<Dictionary<int, string>> loadContactNames(List<int> pContactIDs)
        {
            Dictionary<int, string> names = new Dictionary<int, string>();

            try
            {
                for (int offset = 0; offset < pContactIDs.Count; offset += 1000)
                {
                    List<int> chunk = pContactIDs.GetRange(offset, Math.Min(1000, pContactIDs.Count - offset));

                    // The IDs are inlined as a VALUES list that the IN test selects from. They are
                    // always ints produced by ToString.
                    string sql = "SELECT C.ContactID, ISNULL(C.Firstname,'') + ' ' + ISNULL(C.LastName,'')" +
                                 " FROM " + SdlCache.GetSharedTableName("SdContacts") + " AS C WITH (NOLOCK)" +
                                 " WHERE C.ContactID IN (SELECT v.ID FROM (VALUES " + string.Join(",", chunk.Select(pID => "(" + pID.ToString() + ")")) + ") v(ID))";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);

                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // A NULL name is stored as empty, which loadReservationSummary
                                // then shows as "Unknown".
                                names[await DB.SQLGetId(SQLdta, 0)] = await SQLdta.IsDBNullAsync(1) ? "" : SQLdta.GetString(1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in any chunk ends the whole load. The message is wrapped and the
                // original exception is kept as the inner exception.
                throw new Exception("Could not load contact names", ex);
            }

            return names;
        }

        /// <summary>
        /// Loads setup lines for the given conferences, in chunks of 1000, keeping only those whose
        /// setup ID is among the active setups. Within each chunk the lines come in LinkID order,
        /// and the returned lookup keeps that order under each (conference, product) key.
        /// </summary>
        private async Task<ILookup<ValueTuple<int, int>, SetupRow>> loadSetups(List<int> pConfIDs)
        {
            List<SetupRow> setups = new List<SetupRow>();

            try
            {
                for (int offset = 0; offset < pConfIDs.Count; offset += 1000)
                {
                    List<int> chunk = pConfIDs.GetRange(offset, Math.Min(1000, pConfIDs.Count - offset));

                    string sql = "SELECT S.Conf_ReservationID, S.ProductID, S.ReservationID, S.ConferenceSetupID, S.QTY, S.StartTime, S.Description, S.ConferenceSetupTypeID, S.CateringMenuItemID, S.RunningOrderMenuItemID, S.RunningOrderConferenceSetupID" +
                                 " FROM SxConferenceSetup AS S WITH (NOLOCK)" +
                                 " WHERE S.Conf_ReservationID IN (SELECT v.ConfID FROM (VALUES " + string.Join(",", chunk.Select(pID => "(" + pID.ToString() + ")")) + ") v(ConfID))" +
                                 " AND S.ConferenceSetupID IN (SELECT C.ConferenceSetupID FROM SdlConferenceSetups AS C WITH (NOLOCK) WHERE C.IsActive=" + DatabaseHandler.SQLBoolean(true) + ") ORDER BY S.LinkID";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);

                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                SetupRow row = new SetupRow();
                                row.ConfID = await DB.SQLGetId(SQLdta, 0);
                                row.ProductID = await DB.SQLGetId(SQLdta, 1);
                                // NULL becomes an empty int?, which addSetupRows reads as applying
                                // to every venue booking of that product.
                                row.ReservationID = await SQLdta.IsDBNullAsync(2) ? new int?() : SQLdta.GetInt32(2);

                                ConferenceSetupData setup = new ConferenceSetupData();
                                setup.ID = await DB.SQLGetId(SQLdta, 3);
                                setup.Selected = true;
                                setup.QTY = await DB.SQLGetId(SQLdta, 4);
                                setup.StartTime = await DB.SQLGetString(SQLdta, 5);
                                setup.Description = await DB.SQLGetString(SQLdta, 6);
                                setup.TypeID = await DB.SQLGetId(SQLdta, 7);
                                // These three IDs are read as text with "-1" passed as the default
                                // and then parsed. The -1 value fails the > 0 test in
                                // addSetupRows, so no menu item name is shown.
                                string cateringMenuItemID = await DB.SQLGetString(SQLdta, 8, "-1");
                                setup.CateringMenuItemID = Convert.ToInt32(cateringMenuItemID);
                                string runningOrderMenuItemID = await DB.SQLGetString(SQLdta, 9, "-1");
                                setup.RunningOrderMenuItemID = Convert.ToInt32(runningOrderMenuItemID);
                                string runningOrderConferenceSetupID = await DB.SQLGetString(SQLdta, 10, "-1");
                                setup.RunningOrderConferenceSetupID = Convert.ToInt32(runningOrderConferenceSetupID);
                                row.Data = setup;

                                setups.Add(row);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Conference Setup Info", ex);
            }

            // The key must be built the same way as the tuple in addSetupRows, or lookups will
            // find nothing.
            return setups.ToLookup(pRow => new ValueTuple<int, int>(pRow.ConfID, pRow.ProductID));
        }

        /// <summary>
        /// Works out a balance for each conference in one query per chunk of 1000 IDs. Guest totals
        /// the venue's uncancelled transactions with no account across conference and
        /// conference-room bookings linked to the conference, rounding the sum. Acct does the same
        /// for transactions with an account but rounds each amount first. Alloc adds allocated
        /// payments on uncancelled invoices. Guest and Acct count only if the conference
        /// reservation has a transaction of its own (OwnTx). With Guest 100, Acct 50 and Alloc -30
        /// this gives 120, or -30 without one.
        /// </summary>
        private async Task<Dictionary<int, decimal>> loadBalances(List<int> pConfIDs)
        {
            Dictionary<int, decimal> balances = new Dictionary<int, decimal>();
            string yes = DatabaseHandler.SQLBoolean(true);
            string no = DatabaseHandler.SQLBoolean(false);

            try
            {
                for (int offset = 0; offset < pConfIDs.Count; offset += 1000)
                {
                    List<int> chunk = pConfIDs.GetRange(offset, Math.Min(1000, pConfIDs.Count - offset));

                    // Every ID in Conf is left-joined, so each requested conference gets a row,
                    // with missing parts counted as 0.
                    string sql = ";WITH Conf AS (SELECT v.ConfID FROM (VALUES " + string.Join(",", chunk.Select(pID => "(" + pID.ToString() + ")")) + ") v(ConfID))," +
                                 "Guest AS (SELECT r.Conf_ReservationID AS ConfID, ROUND(SUM(t.Amount), 2) AS Amt FROM SdTransactions t WITH (NOLOCK) INNER JOIN SdReservations r WITH (NOLOCK) ON t.ReservationID = r.ReservationID WHERE r.Conf_ReservationID IN (SELECT ConfID FROM Conf) AND (r.IsConference = " + yes + " OR r.IsConfRoom = " + yes + ") AND t.VenueID = @VenueID AND t.AccountID IS NULL AND t.Cancel_TransactionID IS NULL GROUP BY r.Conf_ReservationID)," +
                                 "Acct AS (SELECT r.Conf_ReservationID AS ConfID, SUM(ROUND(t.Amount, 2)) AS Amt FROM SdTransactions t WITH (NOLOCK) INNER JOIN SdReservations r WITH (NOLOCK) ON t.ReservationID = r.ReservationID WHERE r.Conf_ReservationID IN (SELECT ConfID FROM Conf) AND (r.IsConference = " + yes + " OR r.IsConfRoom = " + yes + ") AND t.VenueID = @VenueID AND t.AccountID IS NOT NULL AND t.Cancel_TransactionID IS NULL GROUP BY r.Conf_ReservationID)," +
                                 "OwnTx AS (SELECT DISTINCT t.ReservationID AS ConfID FROM SdTransactions t WITH (NOLOCK) WHERE t.ReservationID IN (SELECT ConfID FROM Conf))," +
                                 "Alloc AS (SELECT i.ReservationID AS ConfID, SUM(x.Amount) AS Amt FROM SxInvoiceTransaction x WITH (NOLOCK) INNER JOIN SdInvoices i WITH (NOLOCK) ON x.InvoiceID = i.InvoiceID INNER JOIN SdTransactions t WITH (NOLOCK) ON x.TransactionID = t.TransactionID LEFT JOIN SdReservations res WITH (NOLOCK) ON res.ReservationID = i.ReservationID WHERE i.ReservationID IN (SELECT ConfID FROM Conf) AND i.IsCancelled = " + no + " AND i.AccountID IS NOT NULL AND (t.AccountID = res.Other_AccountID OR t.AccountID = res.Agent_AccountID OR t.AccountID = res.Agent2_AccountID OR EXISTS (SELECT 1 FROM SxReservationBillAccounts b WITH (NOLOCK) WHERE b.ReservationID = i.ReservationID AND b.AccountID = t.AccountID)) AND x.IsCancelled = " + no + " AND x.IsPayment = " + yes + " AND x.IsAllocated = " + yes + " AND t.Cancel_TransactionID IS NULL AND t.ReservationID IS NULL AND t.BankDate < @Now AND (t.PaymentTypeID IS NOT NULL OR t.ExpenseTypeID IS NOT NULL) GROUP BY i.ReservationID)" +
                        " SELECT c.ConfID, CASE WHEN o.ConfID IS NOT NULL THEN ISNULL(g.Amt, 0) + ISNULL(a.Amt, 0) ELSE 0 END + ISNULL(al.Amt, 0) AS Balance" +
                        " FROM Conf c LEFT JOIN Guest g ON g.ConfID = c.ConfID LEFT JOIN Acct a ON a.ConfID = c.ConfID LEFT JOIN OwnTx o ON o.ConfID = c.ConfID LEFT JOIN Alloc al ON al.ConfID = c.ConfID";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sql);
                        DB.SetCommandTimeout(0);
                        DB.AddParameter("@VenueID", DbType.Int32, SdlCache.ActiveVenue.VenueID, ParameterDirection.Input);
                        // Allocations count only when their bank date is before this current date
                        // value.
                        DB.AddParameter("@Now", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);

                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                balances[await DB.SQLGetId(SQLdta, 0)] = await DB.SQLGetDecimal(SQLdta, 1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not calculate conference balances", ex);
            }

            return balances;
        }

        /// <summary>
        /// Number formatting based on en-US with two decimal places. The "N" format then gives
        /// group separators, so 1234.5 becomes "1,234.50" and -30 becomes "-30.00".
        /// </summary>
        private static CultureInfo createCurrencyCulture()
        {
            CultureInfo culture = new CultureInfo("en-US")
            {
                NumberFormat =
                {
                    NumberDecimalDigits = 2,
                },
            };

            return culture;
        }

        /// <summary>
        /// Puts the active venue's currency symbol and a space before the formatted amount, giving
        /// "$ 1,234.50" for the symbol "$". With no symbol, only the number is returned.
        /// </summary>
        private string formatCurrency(decimal pAmount)
        {
            string amount = pAmount.ToString("N", mCurrencyCulture);
            string currency = SdlCache.ActiveVenue.CurrencySymbol;
            return string.IsNullOrEmpty(currency) ? amount : currency + " " + amount;
        }
    }
}
