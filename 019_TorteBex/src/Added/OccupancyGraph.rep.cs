/*
 * Computes room and bed occupancy for each night of a date range from the active venue's
 * reservations and accommodation charges. It either totals the nights for the period or turns them
 * into per-night graph points and table rows. Both public methods call getNights, which builds one
 * zero-filled entry per calendar date and fills it from two queries that share one filter string
 * from getWhereString. They also call getAvailable, which counts rooms and beds from the cached
 * products. getRooms decides which rooms belong to the selection and feeds both the SQL product
 * filter and the availability counts, so both sides of each percentage draw on the same rooms,
 * apart from ghost rooms when no single room is chosen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using BelraBex;
using static Infrastructure.Common.Models.SdlReportModels;

namespace TorteBex.Key_Statistics
{
    /// <summary>
    /// Occupancy Graph (report 100, Key Statistics): the room and bed occupancy per night of the period for the user specified criteria.
    /// A night of a date is taken by every active residential reservation that arrives on or before the date and departs after it
    /// (no-shows, conference and conference venue bookings left out; cancelled ones too unless that status is asked for).
    /// The criteria of the OccGraphStruct: BookedBy (Other_AccountID), PayResp (Agent_AccountID), BusSource (ReferalID), ResText1 (MarketCategoryID),
    /// Nationality (the guest's CountryID) when above 0; Type (ReservationTypeID) and ReservationStatus when 0 or above;
    /// Complimentary includes the complimentary reservations; Product limits it to the room Room, else to the rooms of ProductTypes (all residential rooms when none);
    /// IncludingTax shows the accommodation value with its tax.
    /// Available rooms and beds are the active residential rooms of the selection (ghost rooms left out) and the maximum pax of their types.
    /// </summary>
    public class OccupancyGraph
    {
        /// <summary>
        /// A struct, so an entry read from the list is a copy; every change is written back with
        /// nights[i] = night, and without that write-back the counts would be lost.
        /// </summary>
        private struct OccNight
        {
            public DateTime Date;
            public int RoomNights;
            public int Adults;
            public int Child1;
            public int Child2;
            public int Child3;
            /// <summary>
            /// The sum of the night's accommodation charges by effective date. Tax1 is taken off
            /// each Amount unless IncludingTax is set.
            /// </summary>
            public decimal AccValue;
        }

        /// <summary>The totals of the period: room and bed nights taken, adults and children per night, accommodation value, rooms and beds available and the occupancy.</summary>
        public static async Task<OccGraphStruct> CalculateOccupancyGraph(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            // Nights and availability are fetched afresh on each call; nothing is cached between
            // calls.
            List<OccNight> nights = await getNights(pStartDate, pEndDate, pOccGraphStruct);
            getAvailable(pOccGraphStruct, out int rooms, out int beds);

            pOccGraphStruct.RoomNights = nights.Sum(N => N.RoomNights);
            pOccGraphStruct.AdultNight = nights.Sum(N => N.Adults);
            pOccGraphStruct.ChildrenNight = nights.Sum(N => N.Child1 + N.Child2 + N.Child3);
            // Bed nights count persons: adults plus all three child categories, so a night with 2
            // adults and 1 Child2 adds 3.
            pOccGraphStruct.BedNights = pOccGraphStruct.AdultNight + pOccGraphStruct.ChildrenNight;
            pOccGraphStruct.AccValue = nights.Sum(N => N.AccValue);
            // Availability is the same every night, so the period total is the nightly count times
            // the number of nights: 20 rooms over 7 nights gives 140.
            pOccGraphStruct.TotalRooms = rooms * nights.Count;
            pOccGraphStruct.TotalBeds = beds * nights.Count;
            // For example, 98 room nights of 140 gives 70.00. With no rooms available the guard
            // yields 0 rather than dividing by zero. Reservations in ghost rooms count in
            // RoomNights but not in TotalRooms, so the result can pass 100.
            pOccGraphStruct.RoomOcc = pOccGraphStruct.TotalRooms > 0 ? Math.Round((decimal)pOccGraphStruct.RoomNights * 100 / pOccGraphStruct.TotalRooms, 2) : 0;
            pOccGraphStruct.BedOcc = pOccGraphStruct.TotalBeds > 0 ? Math.Round((decimal)pOccGraphStruct.BedNights * 100 / pOccGraphStruct.TotalBeds, 2) : 0;
            return pOccGraphStruct;
        }

        /// <summary>The graph's points (room and bed occupancy per night) and its table (one row a night).</summary>
        public static async Task<OccGraphReportData> GetOccGraphData(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            OccGraphReportData graphData = new OccGraphReportData
            {
                BedItems = new List<OccGraphItem>(),
                RoomItems = new List<OccGraphItem>(),
                TableItems = new List<OccGraphTableItem>()
            };
            List<OccNight> nights = await getNights(pStartDate, pEndDate, pOccGraphStruct);
            getAvailable(pOccGraphStruct, out int rooms, out int beds);

            foreach (OccNight night in nights)
            {
                int bedNights = night.Adults + night.Child1 + night.Child2 + night.Child3;
                // Per night the divisor is the nightly availability, not multiplied by the night
                // count: 15 of 20 rooms gives 75.
                double roomOcc = rooms > 0 ? Math.Round((double)night.RoomNights * 100 / rooms, 2) : 0;
                double bedOcc = beds > 0 ? Math.Round((double)bedNights * 100 / beds, 2) : 0;

                graphData.RoomItems.Add(new OccGraphItem { Date = night.Date, OccupancyPercentage = roomOcc });
                graphData.BedItems.Add(new OccGraphItem { Date = night.Date, OccupancyPercentage = bedOcc });
                graphData.TableItems.Add(new OccGraphTableItem
                {
                    Date = night.Date.ToString("dd/MM/yyyy"),
                    RoomNights = night.RoomNights,
                    BedNights = bedNights,
                    AdultsPerNight = night.Adults,
                    Child1PerNight = night.Child1,
                    Child2PerNight = night.Child2,
                    Child3PerNight = night.Child3,
                    RoomNightsPerc = roomOcc.ToString("0.00") + "%",
                    BedNightsPerc = bedOcc.ToString("0.00") + "%",
                    AccValue = night.AccValue,
                    TotalRooms = rooms,
                    TotalPax = beds
                });
            }
            return graphData;
        }

        private static async Task<List<OccNight>> getNights(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            // Time parts are dropped so the loop steps whole days, and the end date is included:
            // the 1st to the 3rd gives three nights.
            DateTime startDate = pStartDate.Date;
            DateTime endDate = pEndDate.Date;
            List<OccNight> nights = new List<OccNight>();
            for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
            {
                nights.Add(new OccNight { Date = date });
            }
            // An end date before the start leaves the list empty and runs no query. The callers
            // then return zero totals and empty lists.
            if (nights.Count == 0)
            {
                return nights;
            }

            string whereStr = getWhereString(pOccGraphStruct);
            List<DBParam> parameters = new List<DBParam>();
            parameters.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = startDate });
            // The day after the last date makes both date ranges below half-open, so the whole
            // last day is covered.
            parameters.Add(new DBParam { Name = "@EndNextDate", DBType = DbType.DateTime, Value = endDate.AddDays(1) });

            try
            {
                // The WHERE clause keeps only reservations that overlap the period by at least one
                // night. The loop below then decides which exact nights each one takes.
                string sqlStr = "SELECT SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3" +
                                " FROM SdReservations WITH (NOLOCK) " + getContactJoin(pOccGraphStruct) +
                                " WHERE SdReservations.DateDepart > @StartDate AND SdReservations.DateArrival < @EndNextDate" + whereStr;
                DataTable table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parameters));
                foreach (DataRow row in table.Rows)
                {
                    DateTime arrival = DBUtils.SQLObjectGetDateTime(row[0]).Date;
                    DateTime depart = DBUtils.SQLObjectGetDateTime(row[1]).Date;
                    for (int i = 0; i < nights.Count; i++)
                    {
                        OccNight night = nights[i];
                        // The arrival night counts and the departure date does not. A stay
                        // arriving on the 5th and departing on the 7th adds to the 5th and 6th
                        // only.
                        if (arrival <= night.Date && depart > night.Date)
                        {
                            night.RoomNights++;
                            // Negative guest counts are clamped to zero so they cannot reduce a
                            // night's total.
                            night.Adults += Math.Max(DBUtils.SQLObjectGetId(row[2]), 0);
                            night.Child1 += Math.Max(DBUtils.SQLObjectGetId(row[3]), 0);
                            night.Child2 += Math.Max(DBUtils.SQLObjectGetId(row[4]), 0);
                            night.Child3 += Math.Max(DBUtils.SQLObjectGetId(row[5]), 0);
                            nights[i] = night;
                        }
                    }
                }

                // the accommodation charges of those reservations, by their effective date (meal plans left out, as the key statistics do)
                sqlStr = "SELECT SdTransactions.DateEffective,SdTransactions.Amount,SdTransactions.Tax1 FROM SdTransactions WITH (NOLOCK) " +
                         " INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID=SdReservations.ReservationID " + getContactJoin(pOccGraphStruct) +
                         " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
                         " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
                         " WHERE SdlProductTypes.ProductTypeType <> " + ((int)ProductTypeTypes.MealPlan).ToString() +
                         " AND SdTransactions.ProductID>1" +
                         " AND SdTransactions.Cancel_TransactionID IS NULL" +
                         " AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                         " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective < @EndNextDate" + whereStr;
                // Charges link to reservations through TransferedFrom_ReservationID and reuse the
                // same whereStr and contact join. As a result, the status, type, account, source,
                // nationality and room filters apply to the money as well as to the nights.
                table = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, parameters));
                foreach (DataRow row in table.Rows)
                {
                    // The row's index is its day offset from the start: an effective date of the
                    // 3rd with a start on the 1st goes to index 2. Offsets outside the list are
                    // skipped.
                    int i = (DBUtils.SQLObjectGetDateTime(row[0]).Date - startDate).Days;
                    if (i < 0 || i >= nights.Count)
                    {
                        continue;
                    }
                    OccNight night = nights[i];
                    night.AccValue += DBUtils.SQLObjectGetDecimal(row[1]);
                    if (!pOccGraphStruct.IncludingTax)
                    {
                        night.AccValue -= DBUtils.SQLObjectGetDecimal(row[2]);
                    }
                    nights[i] = night;
                }
            }
            catch (Exception Ex)
            {
                // The failure is rethrown with the same message and the original kept as the inner
                // exception.
                throw new Exception(Ex.Message, Ex);
            }
            return nights;
        }

        private static string getContactJoin(OccGraphStruct pOccGraphStruct)
        {
            // The contacts table is joined only when filtering by nationality. getWhereString adds
            // its CountryID condition under the same test, so the two must change together or the
            // SQL would name an unjoined table.
            if (pOccGraphStruct.Nationality <= 0)
            {
                return "";
            }
            return " INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID=SdReservations.ContactID ";
        }

        private static string getWhereString(OccGraphStruct pOccGraphStruct)
        {
            // These conditions are always present, so the string always starts with " AND" and can
            // follow the date conditions of either query. Only the dates go in as parameters; the
            // other values are numbers concatenated into the text.
            string whereStr = " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                              " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                              " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) +
                              " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                              " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();

            // A negative status means any status except cancelled.
            if (pOccGraphStruct.ReservationStatus >= 0)
            {
                whereStr += " AND SdReservations.ReservationStatusID=" + pOccGraphStruct.ReservationStatus.ToString();
            }
            else
            {
                whereStr += " AND SdReservations.ReservationStatusID <> " + ((int)ReservationStatuses.Cancelled).ToString();
            }
            if (pOccGraphStruct.Type >= 0)
            {
                whereStr += " AND SdReservations.ReservationTypeID=" + pOccGraphStruct.Type.ToString();
            }
            // The IS NULL branch keeps reservations without a type, because in SQL a NULL compared
            // with <> is not true and those rows would otherwise drop out.
            if (!pOccGraphStruct.Complimentary)
            {
                whereStr += " AND (SdReservations.ReservationTypeID IS NULL OR SdReservations.ReservationTypeID <> " + ((int)ReservationTypes.Complimentary).ToString() + ")";
            }
            if (pOccGraphStruct.BookedBy > 0)
            {
                whereStr += " AND SdReservations.Other_AccountID=" + pOccGraphStruct.BookedBy.ToString();
            }
            if (pOccGraphStruct.PayResp > 0)
            {
                whereStr += " AND SdReservations.Agent_AccountID=" + pOccGraphStruct.PayResp.ToString();
            }
            if (pOccGraphStruct.BusSource > 0)
            {
                whereStr += " AND SdReservations.ReferalID=" + pOccGraphStruct.BusSource.ToString();
            }
            if (pOccGraphStruct.ResText1 > 0)
            {
                whereStr += " AND SdReservations.MarketCategoryID=" + pOccGraphStruct.ResText1.ToString();
            }
            if (pOccGraphStruct.Nationality > 0)
            {
                whereStr += " AND " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID=" + pOccGraphStruct.Nationality.ToString();
            }

            // Ghost rooms stay in this list so their reservations are still counted. When no room
            // matches, the filter keeps only reservations without a ProductID, since an empty IN
            // list is not valid SQL.
            List<int> productIDs = getRooms(pOccGraphStruct, false).Select(P => P.ProductID).ToList();
            if (productIDs.Count > 0)
            {
                whereStr += " AND SdReservations.ProductID IN (" + string.Join(",", productIDs) + ")";
            }
            else
            {
                whereStr += " AND SdReservations.ProductID IS NULL";
            }
            return whereStr;
        }

        private static void getAvailable(OccGraphStruct pOccGraphStruct, out int pRooms, out int pBeds)
        {
            pRooms = 0;
            pBeds = 0;
            foreach (SdhProductModel product in getRooms(pOccGraphStruct, true))
            {
                // Beds are the MaxPax of each room's type. For example, two rooms of MaxPax 2 and
                // one of MaxPax 4 give 3 rooms and 8 beds.
                SdhProductTypeModel productType = SdlCache.ProductTypes.FirstOrDefault(T => T.ProductTypeID == product.ProductTypeID);
                pRooms++;
                pBeds += productType == null ? 0 : productType.MaxPax;
            }
        }

        // the residential rooms of the selection: the one room, or the active rooms of the selected product types (all types when none is selected);
        // rooms are the accommodation product types that are not conference rooms (the product type's ProductTypeType setter clears Is24Hours of every accommodation type, so it can't tell them apart)
        private static List<SdhProductModel> getRooms(OccGraphStruct pOccGraphStruct, bool pAvailableOnly)
        {
            List<SdhProductModel> rooms = new List<SdhProductModel>();
            // When the cache has no products or types, the result is empty: availability is then
            // zero and the SQL filter falls to ProductID IS NULL.
            if (SdlCache.Products == null || SdlCache.ProductTypes == null)
            {
                return rooms;
            }
            foreach (SdhProductModel product in SdlCache.Products)
            {
                SdhProductTypeModel productType = SdlCache.ProductTypes.FirstOrDefault(T => T.ProductTypeID == product.ProductTypeID);
                // Only rooms whose type is a Room-type product and not a conference room are kept;
                // everything else is skipped.
                if (productType == null || productType.IsConferenceRoom || productType.ProductTypeType != ProductTypeTypes.Room)
                {
                    continue;
                }
                // With a single room chosen, only that ProductID passes. The active, type and
                // ghost checks are bypassed, so it counts even if it is inactive or a ghost room.
                if (pOccGraphStruct.Product)
                {
                    if (product.ProductID != pOccGraphStruct.Room)
                    {
                        continue;
                    }
                }
                else
                {
                    if (!product.IsActive)
                    {
                        continue;
                    }
                    // Types are matched on TypeID. A null or empty selection lets every room type
                    // through.
                    if (pOccGraphStruct.ProductTypes != null && pOccGraphStruct.ProductTypes.Count > 0 && !pOccGraphStruct.ProductTypes.Any(T => T.TypeID == productType.ProductTypeID))
                    {
                        continue;
                    }
                    // Ghost rooms are left out only of availability, not of the reservation
                    // filter.
                    if (pAvailableOnly && productType.IsGhostRoom)
                    {
                        continue;
                    }
                }
                rooms.Add(product);
            }
            return rooms;
        }
    }
}
