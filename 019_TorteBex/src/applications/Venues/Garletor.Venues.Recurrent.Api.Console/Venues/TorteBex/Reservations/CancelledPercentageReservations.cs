/*
 * Builds a one-row report of how many reservations overlapping a date range are active, how many
 * are cancelled, their sum and the cancelled share as a percentage. A single SQL query counts both
 * groups with conditional `COUNT`s. The counts are then written as four centred cells under four
 * headers. The percentage text goes through a decimal format, is parsed back, and is reformatted
 * with the Excel "General" format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using ExcelNumberFormat;
using BelraBex;

namespace TorteBex.Reservations
{
    /// <summary>
    /// The builder and general formatter are created with the instance and reused by every call.
    /// Unlike the balances report, this class keeps no per-call state.
    /// </summary>
    public class CancelledPercentageReservations
    {
        private const string Header = "Cancelled Reservations";
        private const string FontColor = "Black";
        private const string BackColor = "Transparent";
        private const string GeneralFormat = "";
        /// <summary>
        /// Pattern used by `decimal.ToString` to give one decimal place before the value is
        /// reformatted.
        /// </summary>
        private const string PercentageFormat = "0.0";
        private const int PixelsPerCharacter = 9;
        private readonly ReportBuilder mBuilder = new ReportBuilder();
        private readonly NumberFormat mGeneralFormatter = new NumberFormat("General");

        /// <summary>
        /// The four columns are added in the same order as the four cells in `newCountsRow`.
        /// Reordering one list without the other would put values under the wrong headers. The
        /// start and end dates also become the report model's period.
        /// </summary>
        public async Task<ReportModel> CancelledPercentageReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            var description = new List<string>
            {
                "This report shows the amount of cancelled reservations expressed as a percentage.",
                "Percentage is worked out by dividing the amount of cancelled reservations by the amount of active reservation " +
                    "where the arrival date falls within the user specified time period."
            };
            var counts = await loadCounts(pStartDate, pEndDate);
            var section = mBuilder.NewSection();

            // Widths are in characters, so 15 and 20 become 135 and 180 pixels.
            addColumn(section, "Active", 15);
            addColumn(section, "Cancelled", 15);
            addColumn(section, "Total Reservations", 20);
            addColumn(section, "% Cancelled", 15);
            section.Rows.Add(newCountsRow(counts));

            var model = new ReportModel(Header, new List<string>(), description, pStartDate, pEndDate, false)
            {
                DateGenerated = Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss"),
                HideDefaultPage = false
            };

            model.AddSection(section);
            return model;
        }

        private void addColumn(ReportModel.Section pSection, string pHeader, int pWidth)
        {
            pSection.Columns.Add(mBuilder.NewColumn(pHeader,
                                                    true,
                                                    false,
                                                    FontColor,
                                                    BackColor,
                                                    0,
                                                    0,
                                                    pWidth * PixelsPerCharacter,
                                                    1, //Header is at layer 1.
                                                    ReportBuilder.XLDrawingHorizontalAlignment.center,
                                                    new List<int>()));
        }

        private ReportModel.Row newCountsRow(ReservationCounts pCounts)
        {
            var row = mBuilder.NewRow(-1,
                                      (ReportModel.EntityTypeEnum)(-1),
                                      false,
                                      false,
                                      string.Empty,
                                      string.Empty,
                                      0,
                                      30);

            row.Cells.Add(newCell(formatGeneral(pCounts.Active)));
            row.Cells.Add(newCell(formatGeneral(pCounts.Cancelled)));
            // Total reservations is the sum of the two counts. It is also the divisor for the
            // percentage.
            row.Cells.Add(newCell(formatGeneral(pCounts.Active + pCounts.Cancelled)));
            row.Cells.Add(newCell(formatPercentage(pCounts)));
            return row;
        }

        private ReportModel.Cell newCell(string pText)
        {
            return mBuilder.NewCell(pText,
                                    -1,
                                    (ReportModel.EntityTypeEnum)(-1),
                                    false,
                                    false,
                                    FontColor,
                                    BackColor,
                                    0,
                                    1, //Content is at layer 1.
                                    ReportBuilder.XLDrawingHorizontalAlignment.center,
                                    string.Empty,
                                    string.Empty,
                                    false);
        }

        /// <summary>
        /// Divides cancelled by active plus cancelled and multiplies by 100. For example, 30 active
        /// and 10 cancelled give 10/40*100 = 25, so "25.0" becomes 25 and is shown as "25". When
        /// both counts are 0 the divisor is 1, so the result is "0".
        /// </summary>
        private string formatPercentage(ReservationCounts pCounts)
        {
            int divisor = pCounts.Active + pCounts.Cancelled > 0 ? (pCounts.Active + pCounts.Cancelled) : 1;
            // `ToString` here uses the current culture, but the parse below uses the invariant
            // culture. Under a culture with a comma decimal separator, "25,0" fails to parse and
            // is returned as it is.
            string percentage = ((decimal)pCounts.Cancelled / (decimal)divisor * 100).ToString(PercentageFormat);
            if (!double.TryParse(percentage, NumberStyles.Float, CultureInfo.InvariantCulture, out double outPercentage))
            {
                return percentage;
            }

            return formatGeneral(outPercentage);
        }

        private string formatGeneral(double pValue)
        {
            return mGeneralFormatter.Format(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs the count query with the range and boolean parameters. If no row comes back, both
        /// counts stay at 0. Failures are logged against the active venue and rethrown wrapped in
        /// an exception with the same message.
        /// </summary>
        private async Task<ReservationCounts> loadCounts(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(getCountsSql(), null);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
                    DB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
                    DB.AddParameter("@False", DbType.Boolean, false, ParameterDirection.Input);

                    using (DbDataReader reader = await DB.ExecuteReader(pCloseSQLcmd: true))
                    {
                        var counts = new ReservationCounts();
                        if (await reader.ReadAsync())
                        {
                            counts.Active = await DB.SQLGetZeroId(reader, 0);
                            counts.Cancelled = await DB.SQLGetZeroId(reader, 1);
                        }

                        return counts;
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "The Cancelled Percentage report could not count its reservations.";
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.DataError, message, ex);
                throw new Exception(message, ex);
            }
        }

        private string getCountsSql()
        {
            // A reservation is counted when its stay overlaps the range: it departs after the
            // start and arrives on or before the end. `IsActive` true counts as active and false
            // counts as cancelled, so rows where `IsActive` is null are in neither count.
            return "SELECT COUNT(CASE WHEN R.IsActive = @True THEN 1 END) AS Active, " +
                          "COUNT(CASE WHEN R.IsActive = @False THEN 1 END) AS Cancelled " +
                     "FROM SdReservations R WITH (NOLOCK) " +
                    "WHERE R.DateDepart > @StartDate AND R.DateArrival <= @EndDate";
        }

        /// <summary>
        /// Holds the two counts read from the query. Both default to 0 when no row is read.
        /// </summary>
        private sealed class ReservationCounts
        {
            public int Active;
            public int Cancelled;
        }
    }
}
