/*
 * Builds a report listing, for each day in a range, the guest groups that have stay-over
 * reservations on that day, with each group's guest count and reservation count, a totals row per
 * day and a grand total. GroupPaxListReport sets up the report and its four columns, then fills
 * the section with rows from GetPaxListGroupReport. That method runs one SQL batch that loops over
 * the days and returns one result set per day. It flattens these into groupPaxDetails records and
 * walks them in order, adding a date heading and a day total whenever the date changes. Errors are
 * logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using System.Globalization;
using Infrastructure.Common.Models;

namespace TorteBex.FrontDesk
{
    public class GroupPaxList
    {
        /// <summary>
        /// Creates the section, columns, rows and cells; the constructor makes one instance that
        /// both methods use.
        /// </summary>
        private ReportBuilder mBuilder;

        /// <summary>
        /// One result-set row: the day, the group name, the guests summed over that group's
        /// reservations, and the count of those reservations (RN).
        /// </summary>
        private struct groupPaxDetails
        {
            public DateTime CurrentDate;
            public string GroupName;
            public int Pax;
            public int RN;
        }

        public GroupPaxList()
        {
            this.mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Returns a report with one section; the two dates go to the query and are also stored on
        /// the report model.
        /// </summary>
        public async Task<ReportModel> GroupPaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();

            description.Add("Pax List Group (StayOvers)");
            description.Add("This report generates a list of all group pax numbers associated with Stay Over Reservations, that fall within the user specified time period.");

            var report = new ReportModel("Pax List Group (StayOvers)", new List<string>(), description, pStartDate, pEndDate);
            report.DateGenerated = Infrastructure.Common.Utilities.Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");

            var paxList = this.mBuilder.NewSection();

            // Column order Date, Group Name, Pax, RN must match the four cells that every row from
            // GetPaxListGroupReport adds.
            var c = this.mBuilder.NewColumn("Date", true, false, "", "", 0, 0, 100, 0, ReportBuilder.XLDrawingHorizontalAlignment.left);
            c.Style.Sticky = true;
            paxList.Columns.Add(c);

            c = this.mBuilder.NewColumn("Group Name", true, false, "", "", 0, 0, 150, 0, ReportBuilder.XLDrawingHorizontalAlignment.left);
            c.Style.Sticky = true;
            paxList.Columns.Add(c);

            c = this.mBuilder.NewColumn("Pax", true, false, "", "", 0, 0, 75, 0, ReportBuilder.XLDrawingHorizontalAlignment.center);
            c.Style.Sticky = true;
            paxList.Columns.Add(c);

            c = this.mBuilder.NewColumn("RN", true, false, "", "", 0, 0, 75, 0, ReportBuilder.XLDrawingHorizontalAlignment.center);
            c.Style.Sticky = true;
            paxList.Columns.Add(c);

            // Rows arrive already ordered with headings and totals in place; after a failure this
            // list may be empty or partial.
            paxList.Rows.AddRange(await GetPaxListGroupReport(pStartDate, pEndDate));

            report.AddSection(paxList);

            return report;
        }

        /// <summary>
        /// Runs the per-day query and turns its records into display rows of four cells each.
        /// </summary>
        private async Task<List<ReportModel.Row>> GetPaxListGroupReport(DateTime pStartdate, DateTime pEndDate)
        {
            var details = new List<groupPaxDetails>();

            // The batch steps @Date from @StartDate to @EndDate inclusive, one day at a time, and
            // runs one SELECT per day, so the DataSet holds one table per day, empty on days with
            // no groups. A reservation counts on a day when it arrived on or before that day and
            // departs after it: arriving on day 1 and departing on day 3 counts on days 1 and 2
            // only.
            string query = "DECLARE @Date AS DateTime ";
            query += "SET @Date = @StartDate; ";
            query += "WHILE (@Date <= @EndDate) ";
            query += "BEGIN ";
            query += "SELECT @Date AS [Date],";
            query += "R.GroupName,";
            // Pax sums adults and the three child counts over the group's in-house reservations
            // that day. For example, 2 adults and 1 child on one reservation plus 2 adults on
            // another gives 5, and ISNULL turns an empty sum into 0.
            query += "(SELECT isnull(SUM(groupPax.Adults + groupPax.Child1 + groupPax.Child2 + groupPax.Child3),0) ";
            query += "FROM SdReservations groupPax WITH (NOLOCK) ";
            query += "WHERE groupPax.Group_ReservationID = R.Group_ReservationID AND groupPax.DateDepart > @Date AND groupPax.DateArrival <= @Date ";
            query += "AND groupPax.Group_ReservationID = R.Group_ReservationID ";
            query += "AND groupPax.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND groupPax.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
            query += " AND groupPax.IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND groupPax.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
            query += " AND groupPax.VenueID=" + BelraBex.GarletorCache.ActiveVenue.VenueID.ToString();
            query += ") AS GroupPax,";
            // RN counts the group's reservations for that day under the same filters as Pax.
            query += "(SELECT isnull(COUNT(groupRN.ReservationID),0) FROM SdReservations groupRN WITH (NOLOCK) ";
            query += "WHERE groupRN.Group_ReservationID = R.Group_ReservationID AND groupRN.DateDepart > @Date AND groupRN.DateArrival <= @Date ";
            query += "AND groupRN.Group_ReservationID = R.Group_ReservationID AND groupRN.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
            query += " AND groupRN.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND groupRN.IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
            query += " AND groupRN.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND groupRN.VenueID=" + BelraBex.GarletorCache.ActiveVenue.VenueID.ToString();
            query += ") AS GroupRN ";
            query += "FROM SdReservations R WITH (NOLOCK) ";
            // Only reservations with a group are listed, one row per group ID and name per day.
            // The boolean filters come from SQLBoolean, and the active venue's ID is written into
            // the text.
            query += "WHERE Group_ReservationID IS NOT NULL AND R.DateDepart > @Date AND R.DateArrival<=@Date ";
            query += "AND IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
            query += " AND IsConfRoom=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false);
            query += " AND VenueID=" + BelraBex.GarletorCache.ActiveVenue.VenueID.ToString() + " ";
            query += "GROUP BY R.Group_ReservationID, R.GroupName ";
            query += "SET @Date = (DATEADD(D, 1, @Date)) END";

            var result = new List<ReportModel.Row>();

            try
            {
                var parameters = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                // Only the date part is passed, so any time on the inputs is dropped and the end
                // day is covered in full.
                param.Value = pStartdate.Date;
                parameters.Add(param);

                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate.Date;
                parameters.Add(param);

                DataSet ds = await HelperClass.GetDataSet2(query, parameters);

                // Tables are read in order, so details is sorted by date; within a day no ORDER BY
                // is given, so group order is up to the server.
                foreach (DataTable dt in ds.Tables)
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        groupPaxDetails d = new groupPaxDetails();

                        d.CurrentDate = BelraBex.DBUtils.SQLObjectGetDateTime(r[0]);
                        d.GroupName = BelraBex.DBUtils.SQLObjectGetString(r[1]);
                        // Both subqueries return 0 rather than NULL, so these conversions receive
                        // numbers.
                        d.Pax = Convert.ToInt32(r[2]);
                        d.RN = Convert.ToInt32(r[3]);

                        details.Add(d);
                    }
                }

                // currentDate holds the last date seen, pax and rn sum the current day, grandPax
                // and grandRN sum the whole range, and rows counts detail rows.
                bool isFirst = true;
                bool hasModified = false;
                int rows = 0;
                var currentDate = pStartdate;
                int pax = 0;
                int rn = 0;
                int grandPax = 0;
                int grandRN = 0;
                bool firstGroup = true;

                foreach (groupPaxDetails r in details)
                {
                    // A record whose date differs from the previous one starts a new day; the flag
                    // stays set until the branch that closes the previous day clears it.
                    if (DateTime.Compare(r.CurrentDate, currentDate.Date) != 0)
                    {
                        hasModified = true;
                    }

                    if (r.GroupName == "" && isFirst == false)
                    {
                        firstGroup = false;
                    }
                    else if (firstGroup == true)
                    {
                        // The first record gets only a date heading row, dated in the invariant
                        // culture with three blank cells; there is no earlier day to close yet.
                        var row = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
                        row.Cells.Add(this.mBuilder.NewCell(r.CurrentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "dd\"/\"MM\"/\"yyyy", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
                        result.Add(row);

                        firstGroup = false;
                    }
                    else if (hasModified == true)
                    {
                        // Add a row containing total "Pax" and "RN" for all group reservations
                        var row = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);

                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("Totals:", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell(pax.ToString(), -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell(rn.ToString(), -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General", "", false));

                        // pax and rn still hold the finished day's sums here, because this record
                        // is added to them only after its detail row is written.
                        result.Add(row);

                        // Add an empty row
                        row = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);

                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));

                        result.Add(row);

                        // A heading row for the new date follows, so each day reads as heading,
                        // details, totals.
                        row = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
                        // This format uses the current culture, so '/' becomes that culture's date
                        // separator.
                        row.Cells.Add(this.mBuilder.NewCell(r.CurrentDate.ToString("dd/MM/yyyy"), -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "dd\"/\"MM\"/\"yyyy", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
                        result.Add(row);

                        // Clears the flag and the day sums before this record is counted below.
                        hasModified = false;
                        pax = 0;
                        rn = 0;
                    }

                    // Every record adds one detail row, whichever branch ran above.
                    var dRow = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 30);
                    dRow.Cells.Add(this.mBuilder.NewCell(r.CurrentDate.ToString("dd/MM/yyyy"), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "dd\"/\"MM\"/\"yyyy", "", false));
                    dRow.Cells.Add(this.mBuilder.NewCell(r.GroupName, -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                    dRow.Cells.Add(this.mBuilder.NewCell(r.Pax.ToString(), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General", "", false));
                    dRow.Cells.Add(this.mBuilder.NewCell(r.RN.ToString(), -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General", "", false));

                    result.Add(dRow);

                    // For example, day 1 with groups at Pax 4/RN 2 and 3/1, then day 2 with 4/2,
                    // gives day totals 7/3 and 4/2 and grand totals 11/5.
                    currentDate = r.CurrentDate;
                    grandPax += r.Pax;
                    grandRN += r.RN;
                    pax += r.Pax;
                    rn += r.RN;

                    ++rows;
                }

                // When no group was in-house on any day, no totals are added and the list stays
                // empty.
                if (rows > 0)
                {
                    // Closes the last day's block, whose totals the loop never wrote because no
                    // later date followed it.
                    if (currentDate <= pEndDate)
                    {
                        var row = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);

                        row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell("Totals:", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell(pax.ToString(), -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General", "", false));
                        row.Cells.Add(this.mBuilder.NewCell(rn.ToString(), -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General", "", false));

                        result.Add(row);
                    }

                    // A blank spacer row separates the day blocks from the grand total.
                    var gtRow = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);
                    gtRow.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                    gtRow.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                    gtRow.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                    gtRow.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                    result.Add(gtRow);

                    // Grand totals add up every detail row across all days.
                    var t1Row = this.mBuilder.NewRow(-1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 30);

                    t1Row.Cells.Add(this.mBuilder.NewCell("", -1, ReportModel.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.left, "General", "", false));
                    t1Row.Cells.Add(this.mBuilder.NewCell("Grand Totals :", -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.right, "General", "", false));
                    t1Row.Cells.Add(this.mBuilder.NewCell(grandPax.ToString(), -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General", "", false));
                    t1Row.Cells.Add(this.mBuilder.NewCell(grandRN.ToString(), -1, ReportModel.EntityTypeEnum.None, true, false, "", "", 0, 0, ReportBuilder.XLDrawingHorizontalAlignment.center, "General", "", false));

                    result.Add(t1Row);
                }
            }
            catch (Exception e)
            {
                // Any failure, from the query or from reading a column, is logged as critical for
                // the active venue and not rethrown; the rows built before it are still returned.
                Logging.CustomLogger.CreateLog(BelraBex.GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Critical, "", e, false);
            }

            return result;
        }
    }
}
