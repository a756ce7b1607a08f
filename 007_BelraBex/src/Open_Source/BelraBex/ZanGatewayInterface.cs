/*
 * Sends reservation bookings and the hotel profile to a remote tax gateway as JSON POSTs.
 * toBooking turns each reservation into a Booking. It loads the reservation's transactions and
 * totals accommodation revenue, other revenue, their tax and future-dated payments, which count as
 * the deposit. The reservation overload of PushBookings drops archived reservations, builds the
 * bookings and hands them to the Booking overload, which adds the hotel code and posts them.
 * InitialiseBookings drives that overload for every reservation departing on or after a date. Each
 * POST first waits on one static rate limiter shared by all callers, then goes through doRequest
 * and isErrorStatus, and every non-200 reply or exception becomes a logged null result.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Utils;

namespace BelraBex
{
    public class ZanGatewayInterface
    {
#region Push bookings constants

        /// <summary>
        /// Both paths are appended to BaseURL after any trailing slash is trimmed, so a base URL
        /// with or without a final "/" gives the same endpoint.
        /// </summary>
        private const string PushBookingsPath = "/api/v1/pms/zanzibar/bookings";

        private const string PushHotelInfoPath = "/api/v1/pms/zanzibar/hotel-info";

        // Value of Booking.Status when pushing a new reservation
        private const string StatusNew = "New";

        // Value of Booking.Status for an update of an existing reservation
        private const string StatusModify = "Modify";

        // Value of Booking.Status for a cancelation
        private const string StatusCancel = "Cancel";

        // Value of Booking.CurrentStatus for guests who have arrived
        private const string CurrentStatusArrived = "Arrived";

        // Value of Booking.CurrentStatus for guests who are in-house or have departed
        private const string CurrentStatusCheckedOut = "Checked Out";

        // Value of Booking.CurrentStatus for canceled reservations
        private const string CurrentStatusCancel = "Cancel";
#endregion

        // Base URL for the Zan Gateway API
        // Staging used for Lordalia PCs - Production used elsewhere
        private static readonly string BaseURL = Methods.IsLordaliaPC() ? "https://zangw-staging.zanrevenue.org" : "https://zangateway.zanrevenue.org";

        // API key for Zan Gateway- holel assigned unique key
        // Testing/Staging used for Lordalia PCs - Production used elsewhere
        private static readonly string ApiKey = Methods.IsLordaliaPC() ? "<ZAN_GATEWAY_STAGING_API_KEY>" : "<ZAN_GATEWAY_API_KEY>";

#region Rate limiter helper
        // Rate limit is 100 requests/minute/venue - wait moment if too frequent
        private static class RateLimiter
        {
            /// <summary>
            /// Length of the rolling window. Timestamps older than this no longer count against the
            /// limit.
            /// </summary>
            private static readonly TimeSpan mWindow = TimeSpan.FromMinutes(1);
            /// <summary>
            /// Times at which slots were granted, oldest at the head because they are only ever
            /// enqueued with the current time. It is read and changed only while mLock is held.
            /// </summary>
            private static readonly Queue<DateTime> mRequestTimes = new Queue<DateTime>();
            /// <summary>
            /// A one-permit semaphore used as an async mutex, so callers waiting their turn await
            /// it instead of blocking a thread.
            /// </summary>
            private static readonly SemaphoreSlim mLock = new SemaphoreSlim(1, 1);
            private const int mMaxRequestsPerMinute = 100;

            /// <summary>
            /// Returns once the caller may send. Under the lock, it drops expired timestamps, then
            /// records now and returns if fewer than 100 remain. Otherwise it works out when the
            /// oldest entry expires, releases the lock, sleeps and tries again. Example: if 100
            /// entries are held and the oldest is 20 s old, the wait is 40 s + 50 ms.
            /// </summary>
            public static async Task WaitForSlotAsync()
            {
                while (true)
                {
                    TimeSpan wait = TimeSpan.Zero;
                    await mLock.WaitAsync();
                    try
                    {
                        DateTime now = DateTime.UtcNow;
                        // Because the queue is in time order, the loop can stop at the first entry
                        // still younger than the window. Entries exactly one minute old count as
                        // expired.
                        while (mRequestTimes.Count > 0 && (now - mRequestTimes.Peek()) >= mWindow)
                            mRequestTimes.Dequeue();

                        if (mRequestTimes.Count < mMaxRequestsPerMinute)
                        {
                            mRequestTimes.Enqueue(now);
                            // Break leaves the outer loop with the slot already recorded. The
                            // finally block still releases the lock, and the delay below is
                            // skipped.
                            break;
                        }

                        // The extra 50 ms makes sure the oldest entry has fully aged out by the
                        // retry, so the dequeue loop removes it rather than computing a zero wait
                        // again.
                        wait = (mRequestTimes.Peek() + mWindow - now) + TimeSpan.FromMilliseconds(50);
                    }
                    finally
                    {
                        mLock.Release();
                    }

                    // The sleep runs outside the lock so other callers are not held up. After
                    // waking, the whole check repeats because another caller may already have
                    // taken the freed slot.
                    await Task.Delay(wait);
                }
            }
        }
#endregion

#region Push bookings models

        /// <summary>
        /// One reservation as sent to the gateway. Unlike the other payloads it has no JsonProperty
        /// attributes. Dates are "yyyy-MM-dd" strings and amounts are doubles, all filled in by
        /// toBooking.
        /// </summary>
        public class Booking
        {
            public string ReservationNo { get; set; }
            public string ReservationDate { get; set; }
            public string Status { get; set; }
            public string CurrentStatus { get; set; }
            public string CancelDate { get; set; }
            public string FolioNo { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string ArrivalDate { get; set; }
            public string DepartureDate { get; set; }
            public string ArrivalTime { get; set; }
            public string DepartureTime { get; set; }
            public int? NoOfGuest { get; set; }
            public double TotalTax { get; set; }
            public double TotalInclusiveTax { get; set; }
            public double TotalExclusivTax { get; set; }
            public double OtherRevenueExclusiveTax { get; set; }
            public double OtherRevenueInclusiveTax { get; set; }
            public double DueAmount { get; set; }
            public double Deposit { get; set; }
            public int? Adult { get; set; }
            public int? Child { get; set; }
        }

        /// <summary>
        /// Envelope for a bookings push. The hotel code is the active venue ID as a string.
        /// </summary>
        public class PushBookingsRequest
        {
            [JsonProperty("hotel_code")]
            public string HotelCode { get; set; }

            [JsonProperty("bookings")]
            public List<Booking> Bookings { get; set; }
        }

        /// <summary>
        /// Reply to a bookings push. Callers treat a null reply or Ok false as a failed push.
        /// </summary>
        public class PushBookingsResponse
        {
            [JsonProperty("ok")]
            public bool Ok { get; set; }

            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("hotel_code")]
            public string HotelCode { get; set; }

            [JsonProperty("booking_count")]
            public int BookingCount { get; set; }
        }
#endregion

#region Hotel info push models

        //<summary>
        // Hotel/property profile payload (pushHotelInfo 'HotelInfo' - hotel_info object).
        //</summary>
        public class HotelInfo
        {
            /// <summary>
            /// The hotel_info object uses capitalised keys (Hotel_Code, Property_Type), unlike the
            /// lowercase keys of the envelope and replies.
            /// </summary>
            [JsonProperty("Hotel_Code")]
            public string HotelCode { get; set; }

            [JsonProperty("Hotel_Name")]
            public string HotelName { get; set; }

            [JsonProperty("City")]
            public string City { get; set; }

            [JsonProperty("State")]
            public string State { get; set; }

            [JsonProperty("Zipcode")]
            public string Zipcode { get; set; }

            [JsonProperty("Country")]
            public string Country { get; set; }

            [JsonProperty("Property_Type")]
            public string PropertyType { get; set; }

            [JsonProperty("Address")]
            public string Address { get; set; }

            // 3-letter ISO 4217 currency code the property trades in
            [JsonProperty("CurrencyCode")]
            public string CurrencyCode { get; set; }
        }

        // Success payload (pushHotelInfo 'HotelInfoPushResponse')
        public class PushHotelInfoResponse
        {
            /// <summary>
            /// Reply to a hotel info push. Unlike PushBookingsResponse, its id is numeric here.
            /// </summary>
            [JsonProperty("ok")]
            public bool Ok { get; set; }

            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("hotel_code")]
            public string HotelCode { get; set; }

            [JsonProperty("pms_supplier_id")]
            public int PmsSupplierId { get; set; }

            [JsonProperty("tax_region")]
            public string TaxRegion { get; set; }

            /// <summary>
            /// Nullable, so a reply without this timestamp, or with a null one, still deserialises.
            /// </summary>
            [JsonProperty("hotel_info_fetched_at")]
            public DateTime? HotelInfoFetchedAt { get; set; }

            [JsonProperty("ztn_number")]
            public string ZtnNumber { get; set; }
        }
#endregion

        //<summary>
        // Populates a Booking payload object for the supplied reservation.
        //</summary>
        private static async Task<Booking> toBooking(SdhReservationModel pReservation, bool pIsNewReservation)
        {
            // Only a cancelled reservation gets a cancel date. New and modified bookings send
            // null.
            string cancelDate = null;

            // A reservation is cancelled when it is marked inactive
            // Otherwise the caller decides whether it is a new reservation or an update
            bool isCancelled = !pReservation.IsActive;

            string status;
            string currentStatus;

            // Cancellation takes precedence over pIsNewReservation: an inactive reservation passed
            // in as new is still sent as Cancel with its CancelDate.
            if (isCancelled)
            {
                status = StatusCancel;
                currentStatus = CurrentStatusCancel;
                cancelDate = pReservation.CancelDate.ToString("yyyy-MM-dd");
            }
            else if (pIsNewReservation)
            {
                status = StatusNew;
                // A new booking carries no CurrentStatus. Only updates map the reservation status
                // through toCurrentStatus.
                currentStatus = null;
            }
            else
            {
                status = StatusModify;
                currentStatus = toCurrentStatus(pReservation.ReservationStatusID);
            }
            
            // The primary contact is the one whose ID matches the reservation's ContactID, else
            // the first contact, else null when Contacts is null or empty. In that last case both
            // name fields go out null.
            SdlContactModel primaryContact = pReservation.Contacts?.Find(c => c.ContactID == pReservation.ContactID) ?? pReservation.Contacts?.FirstOrDefault();

            // The three child fields are summed into a single Child count, which is also added to
            // Adults for NoOfGuest.
            int childCount = pReservation.Child1 + pReservation.Child2 + pReservation.Child3;

            string whereClause;
            // A group member (folio > 0 and not its own ID) takes transactions transferred from
            // it. The group master (ID equals folio) takes those transferred from it that are also
            // still on it. A standalone reservation takes its own. Example: folio 500, reservation
            // 501 matches TransferedFrom_ReservationID = 501.
            if (pReservation.GroupReservationFolio > 0 && pReservation.ReservationID != pReservation.GroupReservationFolio)
                whereClause = $"WHERE SdTransactions.TransferedFrom_ReservationID = {pReservation.ReservationID}";
            else if (pReservation.GroupReservationFolio > 0 && pReservation.ReservationID == pReservation.GroupReservationFolio)
                whereClause = $"WHERE SdTransactions.TransferedFrom_ReservationID = {pReservation.ReservationID} AND SdTransactions.ReservationID={pReservation.ReservationID}";
            else
                whereClause = $"WHERE SdTransactions.ReservationID = {pReservation.ReservationID}";

            // A null load is treated as no transactions, so every total stays zero.
            List<SdhTransactionModel> transactions = await SdhTransaction.LoadTransactions(whereClause) ?? new List<SdhTransactionModel>();

            // Tax-inclusive accommodation/other revenue accumulators (gross, includes tax)
            decimal accommodationInclusive = 0;
            // Totals are kept in decimal and converted to double only when the Booking is built.
            decimal accommodationTax = 0;
            decimal otherRevenueInclusive = 0;
            decimal otherRevenueTax = 0;
            decimal depositAmount = 0;

            // Walk every transaction on the reservation and split it into one
            //  of three buckets - payments (deposit source),
            //  accommodation/other revenue, or skip it
            foreach (SdhTransactionModel trans in transactions)
            {
                // Skip cancelled transactions outright
                if (trans.IsCancelled)
                    continue;

                // Payments effective after the day they were captured count as a deposit
                if (trans.PaymentTypeID > 0 && trans.DateEffective.Date > trans.DateCreated.Date)
                {
                    // A payment whose effective date falls on a later day than its capture date
                    // counts toward Deposit and nothing else.
                    depositAmount += trans.Amount;
                    continue;
                }

                // Payments not caught above and all expense postings are left out of the revenue
                // totals.
                bool isPayment = trans.PaymentTypeID > 0;
                bool isExpense = trans.ExpenseTypeID > 0;
                if (isPayment || isExpense)
                    continue;

                bool isAccommodation = false;
                bool isNonAccommodation = false;

                // Accommodation is checked first, so a product counts toward accommodation
                // whenever IsAccommodation is true for its ID.
                if (trans.ProductID > 0 && SdhProduct.IsAccommodation(trans.ProductID))
                {
                    isAccommodation = true;
                }
                else if (trans.LevyID > 0)
                {
                    // Levy postings inherit accommodation status from their source transaction
                    SdhTransactionModel levySource = transactions.Find(t => t.TransactionID == trans.LevySource_TransactionID);
                    // A levy whose source transaction is not in the loaded set adds to neither
                    // total.
                    if (levySource == null)
                        continue;
                    // A levy lands in exactly one bucket, decided by its source transaction's
                    // product.
                    isAccommodation = SdhProduct.IsAccommodation(levySource.ProductID);
                    isNonAccommodation = !isAccommodation;
                }
                else if (trans.ProductID > 0 && SdhProduct.IsNonAccommodation(trans.ProductID))
                {
                    isNonAccommodation = true;
                }

                // A transaction that is neither, such as a non-levy line with product ID 0,
                // contributes nothing.
                if (isAccommodation)
                {
                    accommodationInclusive += trans.Amount;
                    accommodationTax += trans.Tax1;
                }
                else if (isNonAccommodation)
                {
                    otherRevenueInclusive += trans.Amount;
                    otherRevenueTax += trans.Tax1;
                }
            }

            // FirstName falls back to the last name when the first name is blank, so a contact
            // with only a last name sends it in both FirstName and LastName.
            string fullName = string.IsNullOrWhiteSpace(primaryContact?.Firstname) ? primaryContact?.Lastname : primaryContact.Firstname;

            // Both ReservationNo and FolioNo are the reservation ID. Exclusive amounts are
            // inclusive minus summed Tax1: accommodation of 1150 with tax 150 sends
            // TotalInclusiveTax 1150, TotalExclusivTax 1000 and TotalTax 150. DueAmount is the
            // guest plus company balance, forced to 0 for a cancellation.
            return new Booking
            {
                ReservationNo = pReservation.ReservationID.ToString(),
                ReservationDate = pReservation.DateCreated.ToString("yyyy-MM-dd"),
                Status = status,
                CurrentStatus = currentStatus,
                CancelDate = cancelDate,
                FolioNo = pReservation.ReservationID.ToString(),
                FirstName = fullName,
                LastName = primaryContact?.Lastname,
                ArrivalDate = pReservation.DateArrival.ToString("yyyy-MM-dd"),
                DepartureDate = pReservation.DateDeparture.ToString("yyyy-MM-dd"),
                ArrivalTime = pReservation.ETA,
                DepartureTime = pReservation.ETD,
                NoOfGuest = pReservation.Adults + childCount,
                Adult = pReservation.Adults,
                Child = childCount,
                TotalTax = Convert.ToDouble(accommodationTax),
                TotalInclusiveTax = Convert.ToDouble(accommodationInclusive),
                TotalExclusivTax = Convert.ToDouble(accommodationInclusive - accommodationTax),
                OtherRevenueExclusiveTax = Convert.ToDouble(otherRevenueInclusive - otherRevenueTax),
                OtherRevenueInclusiveTax = Convert.ToDouble(otherRevenueInclusive),
                DueAmount = isCancelled ? 0 : Convert.ToDouble(pReservation.BalanceGuest + pReservation.BalanceCompany),
                Deposit = Convert.ToDouble(depositAmount)
            };
        }

        // Maps a Lordalia reservation status ID onto the Zan Gateway Booking.CurrentStatus vocabulary.
        // Returns null for any other status.
        private static string toCurrentStatus(int pReservationStatusID)
        {
            // Only the Modify path in toBooking calls this, so Arrived and Checked Out never
            // appear on New or Cancel bookings. Status 2 maps to Arrived, and 3 and 4 both map to
            // Checked Out.
            switch (pReservationStatusID)
            {
                case 2:
                    return CurrentStatusArrived;
                case 3:
                case 4:
                    return CurrentStatusCheckedOut;
                default:
                    return null;
            }
        }

        //<summary>
        // Pushes the supplied bookings (booking_count = bookings.length) to the gateway.
        // 200 on accepted - POST /api/v1/pms/zanzibar/bookings
        //</summary>
        public static async Task<PushBookingsResponse> PushBookings(List<Booking> pBookings)
        {
            // The try covers the rate-limit wait, the request and the parse, so any exception is
            // logged and returned as null.
            try
            {
                // The gateway's hotel code is the active venue ID, and toHotelInfo sends the same
                // value.
                string hotelCode = SdlCache.ActiveVenue.VenueID.ToString();
                if (string.IsNullOrWhiteSpace(BaseURL) || string.IsNullOrWhiteSpace(ApiKey) || string.IsNullOrWhiteSpace(hotelCode))
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, "Zan Gateway PushBookings aborted: BaseURL/ApiKey/HotelCode is not configured.");
                    return null;
                }

                // An empty or null list aborts before a rate-limit slot is taken.
                if (SdlCache.ListIsNullOrEmpty(pBookings))
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, "Zan Gateway PushBookings aborted: no bookings supplied.");
                    return null;
                }

                PushBookingsRequest request = new PushBookingsRequest
                {
                    HotelCode = hotelCode,
                    Bookings = pBookings
                };

                // Block until inside gateway 100 req/min/venue window
                await RateLimiter.WaitForSlotAsync();

                // The slot is taken before this call, so a request that then fails still counts
                // toward the 100 per minute.
                string responseText = doRequest(BaseURL.TrimEnd('/') + PushBookingsPath, SdlCache.ConvertJsonToString(request), out var statusCode);

                // Any status other than 200 returns null once isErrorStatus has logged it.
                if (isErrorStatus(statusCode, "bookings push", responseText))
                    return null;

                // The body must be a JSON object. Anything else throws, and the catch below turns
                // that into a logged null.
                return JObject.Parse(responseText).ToObject<PushBookingsResponse>();
            }
            catch (Exception pEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, "", pEx);
                return null;
            }
        }

        //<summary>
        // Initialises the gateway with every reservation departing on or after pStartDate.
        //
        // Standalone reservations (GroupReservationFolio <= 0) are pushed one at a
        //  time; group reservations are pushed grouped by their
        //  GroupReservationFolio.
        //</summary>
        public static async Task<ESDMessageResponseStruct> InitialiseBookings(DateTime pStartDate)
        {
            // The date filter is passed as a DateTime parameter. Selecting by departure includes
            // reservations that arrived before pStartDate but depart on or after it.
            List<SdhReservationModel> reservations = await SdhReservation.LoadReservations(
                " WHERE SdReservations.DateDepart >= @StartDate",
                new List<DBParam> { new DBParam { DBType = System.Data.DbType.DateTime, Name = "@StartDate", Value = pStartDate } });

            if (SdlCache.ListIsNullOrEmpty(reservations))
            {
                // Finding nothing to push counts as success and comes with an explanatory message.
                return new ESDMessageResponseStruct
                {
                    Result = true,
                    Message = "No reservations found on or after the specified start date."
                };
            }

            bool allOk = true;

            // A folio of zero or below marks a standalone reservation. Every other reservation is
            // grouped under its folio number.
            List<SdhReservationModel> standalone = reservations.Where(r => r.GroupReservationFolio <= 0).ToList();
            List<IGrouping<int, SdhReservationModel>> groups = reservations
                .Where(r => r.GroupReservationFolio > 0)
                .GroupBy(r => r.GroupReservationFolio)
                .ToList();

            foreach (SdhReservationModel r in standalone)
            {
                // pIsNewReservation is false, so each active reservation goes out as Modify with a
                // mapped CurrentStatus, or as Cancel when inactive, never as New.
                PushBookingsResponse res = await PushBookings(new List<SdhReservationModel> { r }, false);
                // A failure is only recorded and the loop carries on, so one bad push does not
                // stop the rest.
                if (res == null || !res.Ok)
                    allOk = false;
            }

            // Each group is one request holding all its members: three reservations under folio
            // 500 make one push of up to three bookings, fewer if some are archived. Every push
            // waits on the rate limiter, so large initialisations are throttled to 100 requests a
            // minute.
            foreach (IGrouping<int, SdhReservationModel> grp in groups)
            {
                PushBookingsResponse res = await PushBookings(grp.ToList(), false);
                if (res == null || !res.Ok)
                    allOk = false;
            }

            return new ESDMessageResponseStruct
            {
                Result = allOk,
                Message = allOk ? "" : "One or more bookings failed to push - see logs for details."
            };
        }

        //<summary>
        // Builds bookings for the supplied reservations and pushes them to the gateway.
        // 200 on accepted - POST /api/v1/pms/zanzibar/bookings
        //</summary>
        public static async Task<PushBookingsResponse> PushBookings(List<SdhReservationModel> pResers, bool pIsNewReservation)
        {
            // A null or empty list is logged and gives null, which InitialiseBookings counts as a
            // failure.
            if (pResers == null || pResers.Count <= 0)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, "Zan Gateway PushBooking aborted: no reservation supplied.");
                return null;
            }

            // Archived reservations are not sent to the gateway
            List<SdhReservationModel> activeReservations = pResers.Where(r => r.ReservationStatusID != (int)EReservationStatus.Archived).ToList();
            // When every reservation is archived, no request is made and an Ok reply with
            // BookingCount 0 is returned, so callers count it as success.
            if (activeReservations.Count <= 0)
            {
                // nothing to send, but not an error
                return new PushBookingsResponse { Ok = true, BookingCount = 0 };
            }

            List<Booking> bookings = new List<Booking>();
            // Bookings are built one after another, each awaiting its own transaction load before
            // the next starts.
            foreach (SdhReservationModel res in activeReservations)
                bookings.Add(await toBooking(res, pIsNewReservation));

            // Sends everything in one request through the Booking overload, which adds the hotel
            // code and the rate-limit wait.
            return await PushBookings(bookings);
        }

        //<summary>
        // Builds a HotelInfo payload from the active venue's details.
        // hotel_code is the venue ID and State is AddressWorkProv.
        // Country is the three-letter code of the venue's work address country.
        //</summary>
        private static async Task<HotelInfo> toHotelInfo()
        {
            // Every field comes from the cached active venue. The currency is looked up by the
            // venue's currency number and its code sent as CurrencyCode.
            SdlVenueInfoModel venue = SdlCache.ActiveVenue;
            CurrencyCodes.CurrencyCode venueCurrency = SdlCache.CurrencyCodes.Get(venue.CurrencyNumber);
            return new HotelInfo
            {
                HotelCode = SdlCache.ActiveVenue.VenueID.ToString(),
                HotelName = venue.Name,
                City = venue.AddressWorkCity,
                State = venue.AddressWorkProv,
                Zipcode = venue.AddressWorkCode,
                Country = await SdlCountry.GetCode(SdlCountry.getName(venue.AddressWorkCntryID), venue.AddressWorkCntryID, AlphaCode.Alpha3),
                PropertyType = venue.VenueType,
                Address = venue.AddressWorkAddress,
                CurrencyCode = venueCurrency.Code
            };
        }

        //<summary>
        // Builds the hotel_info push payload from the current venue configuration
        // and POSTs it to /api/v1/pms/zanzibar/hotel-info.
        // 200 on accepted
        //</summary>
        public static async Task<PushHotelInfoResponse> PushHotelInfo()
        {
            // The star grading is sent only when it is positive. Zero or less leaves star_rating
            // out of the body, and this overload never sends a ZTN number.
            return await PushHotelInfo(await toHotelInfo(), SdlCache.ActiveVenue.StarGrading > 0 ? (int?)SdlCache.ActiveVenue.StarGrading : null);
        }
        //<summary>
        // Pushes hotel/property profile data to the gateway.
        // 200 accepted - POST /api/v1/pms/zanzibar/hotel-info
        //</summary>
        public static async Task<PushHotelInfoResponse> PushHotelInfo(HotelInfo pHotelInfo, int? pStarRating = null, string pZtnNumber = null, bool pUpdateZtnNumber = false)
        {
            try
            {
                // A missing payload is logged and returns null before any slot is taken or request
                // made.
                if (pHotelInfo == null)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, "Zan Gateway PushHotelInfo aborted: no hotel info supplied.");
                    return null;
                }

                if (string.IsNullOrWhiteSpace(BaseURL) || string.IsNullOrWhiteSpace(ApiKey))
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, "Zan Gateway PushHotelInfo aborted: BaseURL/ApiKey is not configured.");
                    return null;
                }

                // Inline the optional flags onto the HotelInfoPushRequest envelope - they live outside hotel_info
                JObject body = new JObject { ["hotel_info"] = JObject.FromObject(pHotelInfo) };
                // star_rating and ztn_number sit beside hotel_info at the top level of the body,
                // not inside it.
                if (pStarRating != null)
                    body["star_rating"] = pStarRating.Value;
                // The pUpdateZtnNumber flag, not a check on pZtnNumber, decides whether a
                // ztn_number key is added at all.
                if (pUpdateZtnNumber)
                    body["ztn_number"] = pZtnNumber;

                // Block until inside the 100 req/min/venue window
                await RateLimiter.WaitForSlotAsync();

                // The body is written as compact JSON and posted with the same API-key header used
                // for bookings.
                string responseText = doRequest(BaseURL.TrimEnd('/') + PushHotelInfoPath, body.ToString(Formatting.None), out var statusCode);

                if (isErrorStatus(statusCode, "hotel info push", responseText))
                    return null;

                // As with bookings, a 200 body that is not a JSON object throws and is logged by
                // the catch as a null result.
                return JObject.Parse(responseText).ToObject<PushHotelInfoResponse>();
            }
            catch (Exception pEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, "", pEx);
                return null;
            }
        }

        //<summary>
        // POSTs the pre-serialized JSON body to the supplied URL with the API key header
        //  and returns the response text; pCode receives the HTTP status code.
        //</summary>
        private static string doRequest(string pURL, string pJsonBody, out HttpStatusCode pCode) => WebRequests.DoWebRequest(new WebRequests.RequestStruct
        {
            URL = pURL,
            Data = pJsonBody,
            Method = "POST",
            ContentType = "application/json",
            LogType = LordaliaLogType.ITMessage,
            ExtraHeaders = new List<WebRequests.ExtraHeader>
            {
                new WebRequests.ExtraHeader("X-API-Key", ApiKey)
            }
        }, out pCode);

        // Logs gateway error responses; returns false only for 200
        private static bool isErrorStatus(HttpStatusCode pCode, string pAction, string pResponseText)
        {
            // Only 200 counts as success. Any other code, including other 2xx codes, is logged
            // with the raw reply text and reported as an error.
            switch (pCode)
            {
                case HttpStatusCode.OK:
                    return false;

                case HttpStatusCode.BadRequest:
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, $"Zan Gateway rejected the {pAction} (400 invalid request): {pResponseText}");
                    return true;

                case HttpStatusCode.Unauthorized:
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, $"Zan Gateway rejected the {pAction} (401 invalid or missing API key): {pResponseText}");
                    return true;

                case HttpStatusCode.UnsupportedMediaType:
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, $"Zan Gateway rejected the {pAction} (415 unsupported Content-Encoding): {pResponseText}");
                    return true;

                case HttpStatusCode.BadGateway:
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, $"Zan Gateway accepted but failed to forward the {pAction} to the sync service (502): {pResponseText}");
                    return true;

                // 429 is written as a cast from its numeric value. It means the gateway refused
                // the request for exceeding its rate limit.
                case (HttpStatusCode)429:
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, $"Zan Gateway rate limit exceeded (429) on {pAction}: {pResponseText}");
                    return true;

                default:
                    // Any code not listed is logged by number, so a 503 reply reads "failed (503)"
                    // followed by the reply text.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ITMessage, $"Zan Gateway {pAction} failed ({(int)pCode}): {pResponseText}");
                    return true;
            }
        }
    }
}
