/*
 * Counts room-days and bed totals per occupancy category over a run of consecutive days. Each
 * public counter first calls getWindowAsync. On first use for a given first/last date pair, that
 * method queries reservations whose stay touches the window, adds product-type flags to each row
 * and caches the list in mWindows; later calls for the same window reuse that list. The counters
 * then walk every day against every cached row, apply their own status, type, overlap and
 * product-type gates, and sum across all days, so a stay covering three days of the window adds
 * three rooms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;

namespace TorteBex.Revenue
{
    // Per-day occupancy counters, one counter per row group (blocked room, sold, complimentary, ...).
    // The raw candidate rows for a given date window are fetched ONCE and cached, so repeated
    // counter calls re-filter an in-memory list rather than re-querying the database.
    internal sealed class OccupancyDayCounter
    {
        /// <summary>
        /// Totals are summed over every day of the window, so Rooms is a count of room-days rather
        /// than distinct rooms; only the sold-room counter fills UnsoldBeds.
        /// </summary>
        internal struct OccupancyCounts
        {
            public int Rooms;
            public int Beds;
            public int UnsoldBeds;
        }

        // The per-candidate fields one occupancy pass cares about, kept as a plain value struct
        private struct ReservationRow
        {
            public DateTime DateArrival;
            public DateTime DateDepart;
            public int StatusID;
            public int TypeID;
            public int Guests;
            /// <summary>
            /// False when the product type is unknown, conference-related or not a ROOMS type; the
            /// ghost, 24-hour and MaxPax fields then keep their defaults (false, false, 0).
            /// </summary>
            public bool IsRoomCandidate;
            public bool IsGhostRoom;
            public bool Is24Hours;
            /// <summary>
            /// True when the row's resolved product type appears in the selected list given to the
            /// constructor.
            /// </summary>
            public bool IsSelected;
            public int MaxPax;
        }

        /// <summary>
        /// Searched by ProductTypeID to find the flags and MaxPax for each fetched row's product
        /// type.
        /// </summary>
        private readonly List<SdhProductTypeModel> mProductTypes;
        /// <summary>
        /// Drives both the SQL product-type filter and each row's IsSelected flag.
        /// </summary>
        private readonly List<SdhProductTypeModel> mSelectedProductTypes;

        // Per-window candidate cache: key "<first-date ticks>|<last-date ticks>"
        private readonly Dictionary<string, List<ReservationRow>> mWindows = new Dictionary<string, List<ReservationRow>>();

        /// <summary>
        /// Keeps the list references as given; the window cache starts empty.
        /// </summary>
        internal OccupancyDayCounter(List<SdhProductTypeModel> pProductTypes, List<SdhProductTypeModel> pSelectedProductTypes)
        {
            mProductTypes = pProductTypes;
            mSelectedProductTypes = pSelectedProductTypes;
        }

        // BLOCKED ROOM counter
        internal async Task<OccupancyCounts> CountBlockedRoomsAsync(DateTime pFirstDate, int pDays)
        {
            var rows = await getWindowAsync(pFirstDate, pDays);
            var counts = new OccupancyCounts();
            // With pDays of zero or less this loop never runs and all counts stay zero, though the
            // window fetch above still happens.
            for (int i = 0; i < pDays; i++)
            {
                DateTime day = pFirstDate.AddDays(i);
                foreach (var r in rows)
                {
                    // BLOCKED ROOM gates on status=5 (blocked), 24Hours, and a selected product type
                    if (r.StatusID != 5)
                        continue;
                    if (!isOverlapping(r, day))
                        continue;
                    // IsRoomCandidate is tested before the other flags, so the default flags of
                    // non-room rows never let them through.
                    if (!r.IsRoomCandidate || r.IsGhostRoom || !r.Is24Hours || !r.IsSelected)
                        continue;

                    counts.Rooms++;
                    // Blocked rooms add full capacity rather than guests, e.g. a MaxPax 2 room
                    // blocked across 3 days of the window adds 3 rooms and 6 beds.
                    counts.Beds += r.MaxPax;
                }
            }
            return counts;
        }

        // SOLD ROOM counter: not status=5 blocked, not complimentary
        internal async Task<OccupancyCounts> CountSoldRoomsAsync(DateTime pFirstDate, int pDays)
        {
            var rows = await getWindowAsync(pFirstDate, pDays);
            var counts = new OccupancyCounts();
            for (int i = 0; i < pDays; i++)
            {
                DateTime day = pFirstDate.AddDays(i);
                foreach (var r in rows)
                {
                    if (r.StatusID == 5)
                        continue;
                    if (r.TypeID == 1)
                        continue;
                    if (!isOverlapping(r, day))
                        continue;
                    if (!r.IsRoomCandidate || r.IsGhostRoom || !r.Is24Hours || !r.IsSelected)
                        continue;

                    counts.Rooms++;
                    counts.Beds += r.Guests;
                    // Spare capacity per room-day, e.g. MaxPax 4 with 3 guests adds 1; the value
                    // is not clamped, so more guests than MaxPax lowers the total.
                    counts.UnsoldBeds += r.MaxPax - r.Guests;
                }
            }
            return counts;
        }

        // SOLD COMPLIMENTARY counter: same as SOLD ROOM but restricted to
        // complimentary type (TypeID=1), status still not blocked
        internal async Task<OccupancyCounts> CountSoldComplimentaryRoomsAsync(DateTime pFirstDate, int pDays)
        {
            var rows = await getWindowAsync(pFirstDate, pDays);
            var counts = new OccupancyCounts();
            for (int i = 0; i < pDays; i++)
            {
                DateTime day = pFirstDate.AddDays(i);
                foreach (var r in rows)
                {
                    if (r.StatusID == 5)
                        continue;
                    if (r.TypeID != 1)
                        continue;
                    if (!isOverlapping(r, day))
                        continue;
                    if (!r.IsRoomCandidate || r.IsGhostRoom || !r.Is24Hours || !r.IsSelected)
                        continue;

                    counts.Rooms++;
                    counts.Beds += r.Guests;
                }
            }
            return counts;
        }

        // SOLD GHOST counter: restricted to ghost-room product types only,
        // and with no 24Hours/hourly split at all
        internal async Task<OccupancyCounts> CountSoldGhostRoomsAsync(DateTime pFirstDate, int pDays)
        {
            var rows = await getWindowAsync(pFirstDate, pDays);
            var counts = new OccupancyCounts();
            for (int i = 0; i < pDays; i++)
            {
                DateTime day = pFirstDate.AddDays(i);
                foreach (var r in rows)
                {
                    if (r.StatusID == 5)
                        continue;
                    if (!isOverlapping(r, day))
                        continue;
                    // No TypeID check and no Is24Hours check here, so complimentary and hourly
                    // ghost rows are both counted.
                    if (!r.IsRoomCandidate || !r.IsSelected)
                        continue;
                    if (!r.IsGhostRoom)
                        continue;

                    counts.Rooms++;
                    counts.Beds += r.Guests;
                }
            }
            return counts;
        }

        // SOLD HOURLY ROOM counter: not blocked, non-24Hours product types, no complimentary gate
        internal async Task<OccupancyCounts> CountSoldHourlyRoomsAsync(DateTime pFirstDate, int pDays)
        {
            var rows = await getWindowAsync(pFirstDate, pDays);
            var counts = new OccupancyCounts();
            for (int i = 0; i < pDays; i++)
            {
                DateTime day = pFirstDate.AddDays(i);
                foreach (var r in rows)
                {
                    if (r.StatusID == 5)
                        continue;
                    // also includes same-day arrival/depart rows the overlap test doesn't catch
                    if (!(isOverlapping(r, day) || (r.DateArrival == day && r.DateDepart == day)))
                        continue;
                    // The inverse of the 24-hour gate used by the other sold counters: only rows
                    // whose product type is not Is24Hours pass.
                    if (!r.IsRoomCandidate || r.IsGhostRoom || !r.IsSelected || r.Is24Hours)
                        continue;

                    counts.Rooms++;
                    counts.Beds += r.Guests;
                }
            }
            return counts;
        }

        private static bool isOverlapping(ReservationRow pRow, DateTime pDate)
        {
            // Half-open stay: the arrival day counts and the departure day does not, e.g. arrival
            // 1 Jan and departure 3 Jan overlap 1 and 2 Jan only; the full DateTime values are
            // compared, time of day included.
            return (pRow.DateArrival <= pDate) && (pRow.DateDepart > pDate);
        }

        // Fetches (and caches per window) every active reservation candidate row that could possibly
        // overlap any day in [pFirstDate, pFirstDate+pDays-1]. Each per-day counter then applies
        // its own status/type gates on top of this one shared fetch.
        private async Task<List<ReservationRow>> getWindowAsync(DateTime pFirstDate, int pDays)
        {
            // The last day is inclusive, e.g. first date 1 Jan with pDays 3 gives 3 Jan.
            DateTime lastDate = pFirstDate.AddDays(pDays - 1);
            // Keyed on exact ticks, so windows that differ only in time of day or in length are
            // fetched and cached separately.
            string key = pFirstDate.Ticks + "|" + lastDate.Ticks;

            List<ReservationRow> rows;
            // A hit returns the same list instance already handed to earlier callers; entries are
            // never removed for the life of this object.
            if (mWindows.TryGetValue(key, out rows))
                return rows;

            rows = new List<ReservationRow>();

            // Selected ProductTypeIDs joined with commas and spliced into the IN clause of the
            // query below.
            string productTypeIdList = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            // Both ends of the date filter are inclusive, which is wider than isOverlapping, so
            // rows departing on the first day are still fetched for the hourly counter's same-day
            // test; the per-day overlap checks discard the rest. The column order here fixes the
            // row[0] to row[5] indexes read below.
            string query = @"SELECT ProductID, (Adults+Child1+Child2+Child3), ReservationStatusID, ReservationTypeID, DateArrival, DateDepart " +
                           "FROM SdReservations " + " WITH (NOLOCK)" + " WHERE " +
                           " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                           " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                           " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                           " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                           " AND DateArrival<=@WindowEnd AND DateDepart>=@WindowStart" +
                           " AND ProductID IN (SELECT P.ProductID " +
                           "FROM SdlProducts P " + "WITH (NOLOCK)" + " WHERE P.ProductTypeID IN (" + productTypeIdList + "))";

            List<DBParam> param = new List<DBParam>();
            param.Add(new DBParam { Name = "@WindowStart", DBType = DbType.DateTime, Value = pFirstDate });
            param.Add(new DBParam { Name = "@WindowEnd", DBType = DbType.DateTime, Value = lastDate });

            DataSet resourceData = await HelperClass.GetDataSet2(query, param);
            foreach (DataRow row in HelperClass.GetDataSetTable(resourceData).Rows)
            {
                int intProductID = DBUtils.SQLObjectGetId(row[0]);
                // When the helper returns -1 for the summed guest column, the guest count is taken
                // as zero.
                int intGuests = (DBUtils.SQLObjectGetId(row[1]) != -1) ? Convert.ToInt16(row[1]) : 0;
                // The product type is resolved per row through SdhProduct, not read from the
                // query, and then matched against both lists.
                int intProductTypeID = SdhProduct.GetProductTypeID(intProductID);
                SdhProductTypeModel sdhProductType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == intProductTypeID);

                ReservationRow r = new ReservationRow();
                r.DateArrival = Convert.ToDateTime(row[4]);
                r.DateDepart = Convert.ToDateTime(row[5]);
                r.StatusID = Convert.ToInt32(row[2]);
                r.TypeID = Convert.ToInt32(row[3]);
                r.Guests = intGuests;
                r.IsSelected = mSelectedProductTypes.Any(pt => pt.ProductTypeID == intProductTypeID);
                // Any missing type lookup lands here as a non-candidate, so every counter skips
                // the row through its IsRoomCandidate check.
                r.IsRoomCandidate = !(sdhProductType == null || sdhProductType.IsConferenceRoom || sdhProductType.IsConference ||
                                      sdhProductType.ProductTypeType != ProductTypeTypes.ROOMS);
                // Type flags are read only for candidates, which also keeps sdhProductType from
                // being null on these lines.
                if (r.IsRoomCandidate)
                {
                    r.IsGhostRoom = sdhProductType.IsGhostRoom;
                    r.Is24Hours = sdhProductType.Is24Hours;
                    r.MaxPax = sdhProductType.MaxPax;
                }
                // Rows are kept whatever their status or type, because each counter applies its
                // own status and type gates later.
                rows.Add(r);
            }

            // Stored after the full read, so the cache only ever holds a window whose query
            // completed.
            mWindows[key] = rows;
            return rows;
        }
    }
}
