/*
 * Checks whether a product is free for a stay by running one SQL existence query against stored
 * reservations. It also holds the data shapes used around reservations: per-date availability
 * counts, a rate cache, reservation and guest records, and a cancellation exception. The
 * availability check opens its own database handler on each call, binds three parameters, reads a
 * single scalar and disposes the handler, so it keeps no state between calls. Failures are logged
 * against the active venue and reported as not available instead of being thrown. The other types
 * only carry data and run no logic of their own.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Helpers;
using Infrastructure.Common.Models;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// A wrapper class for Reservation object.
    /// </summary>
    public partial class SdhReservation
    {
        #region Public Methods

        /// <summary>
        /// Returns true when no counted reservation for the product overlaps the requested stay. A
        /// reservation counts only if it is active, not marked no-show and not in temporary
        /// storage. It overlaps when it arrives before the window's end and departs after the
        /// window's start.
        /// </summary>
        public static async Task<bool> IsAvailable(DateTime pDateArrival, DateTime pDateDeparture, Int32 pProductID)
        {
            // The pieces are joined with tab characters and no line breaks, so the tabs are the
            // only whitespace between tokens; dropping one would fuse keywords such as CASE and
            // WHEN. The query yields 0 when a blocking reservation exists and 1 otherwise.
            const string sqlTemplate = "SELECT CASE" +
                                       "\t\tWHEN EXISTS" +
                                       "\t\t(" +
                                       "\t\t\tSELECT" +
                                       "\t\t\t\t1" +
                                       "\t\t\tFROM" +
                                       "\t\t\t\tSdReservations R" +
                                       "\t\t\tWHERE" +
                                       "\t\t\t\tR.ProductID = @ProductID" +
                                       "\t\t\t\tAND R.IsActive = 1" +
                                       "\t\t\t\tAND R.NoShow = 0" +
                                       "\t\t\t\tAND R.TempStorage = 0" +
                                       "\t\t\t\tAND R.DateArrival < @DateDeparture" +
                                       "\t\t\t\tAND R.DateDeparture > @DateArrival" +
                                       "\t\t)" +
                                       "\t\tTHEN 0" +
                                       "\t\tELSE 1" +
                                       "\tEND";


            try
            {
                // Open a connection
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(string.Empty))
                {
                    DB.CreateCommand(sqlTemplate, null);
                    DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
                    DB.AddParameter("@DateArrival", DbType.DateTime, pDateArrival, ParameterDirection.Input);
                    // The window's end is the departure moved back one day. With arrival on day 10
                    // and departure on day 12, the end becomes day 11. An existing reservation
                    // arriving on day 11 is then not counted, while one arriving on day 10 and
                    // leaving on day 11 is counted.
                    DB.AddParameter("@DateDeparture", DbType.DateTime, pDateDeparture.AddDays(-1), ParameterDirection.Input);

                    // A scalar of 1 becomes true and 0 becomes false, so true means the product is
                    // free.
                    return (Int32)await DB.ExecuteScalar() > 0;
                }
            }
            catch (Exception exception)
            {
                // Create a message
                var message = string.Format("Error checking availability between {0} and {1} for product with id {2}.", pDateArrival, pDateDeparture, pProductID);

                // Send to the Global Error Handler
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, message, exception, false, LordaliaLogCategory.Database);
                // Errors are logged and answered as unavailable, so a caller cannot tell a failed
                // query from a booked product.
                return false;
            }
        }
        #endregion Public Methods
        #region Public Structs
        /// <summary>
        /// One count per date; as a struct it is copied on assignment, so changing a copy taken
        /// from a collection leaves the stored element unchanged.
        /// </summary>
        public struct Availability
        {
            #region Public Properties
            public DateTime Date
            {
                get;
                set;
            }

            public Int32 Available
            {
                get;
                set;
            }
            #endregion Public Properties
        }
        /// <summary>
        /// Adds capacity figures to the per-date count; nothing here checks that Available,
        /// OutOfService and Total agree with one another.
        /// </summary>
        public struct PMSAvailability
        {
            #region Public Properties
            public DateTime Date
            {
                get;
                set;
            }

            public Int32 Available
            {
                get;
                set;
            }

            public Int32 MaxPax
            {
                get;
                set;
            }

            public Int32 OutOfService
            {
                get;
                set;
            }

            public Int32 Total
            {
                get;
                set;
            }
            #endregion Public Properties
        }
        #endregion Public Structs
        #region Other Classes
        /// <summary>
        /// The readonly fields fix which dictionary object each field refers to, but entries can
        /// still be added and removed. Because the fields are internal, only code in this assembly
        /// can fill them. Dictionary is not thread-safe, so a shared instance written from several
        /// threads needs outside locking.
        /// </summary>
        public class RateForecastCache
        {
            #region Fields
            internal readonly Dictionary<string, SdhMonthRatesModel> MonthRates = new Dictionary<string, SdhMonthRatesModel>();
            internal readonly Dictionary<Int32, SdhCustomRateModel> CustomRates = new Dictionary<int, SdhCustomRateModel>();
            #endregion Fields
        }
        /// <summary>
        /// Nights, Total and the agent and referral names are stored values, not derived from the
        /// dates or IDs, so whoever fills them must keep them consistent with CheckInDate,
        /// CheckOutDate, AgentID and ReferralID.
        /// </summary>
        public class ReservationModel
        {
            #region Public Properties

            public Int32 ReservationID
            {
                get;
                set;
            }

            public string Status
            {
                get;
                set;
            }

            public DateTime CheckInDate
            {
                get;
                set;
            }

            public DateTime CheckOutDate
            {
                get;
                set;
            }

            public DateTime CreatedDate
            {
                get;
                set;
            }

            public string Source
            {
                get;
                set;
            }

            public Int32 Nights
            {
                get;
                set;
            }

            public Int32 ProductID
            {
                get;
                set;
            }

            public string RoomName
            {
                get;
                set;
            }

            /// <summary>
            /// A list of guests on the reservations
            /// </summary>
            public List<ReservationContactModel> Guests
            {
                // Guests has no initializer, so it stays null until assigned; readers should check
                // it before iterating.
                get;
                set;
            }

            /// <summary>
            /// The room type of this reservation
            /// </summary>
            public SdhProductTypeModel RoomType
            {
                // RoomType likewise starts as null.
                get;
                set;
            }

            public decimal Total
            {
                get;
                set;
            }

            public Int32 AgentID
            {
                get;
                set;
            }

            public string AgentName
            {
                get;
                set;
            }

            public Int32 ReferralID
            {
                get;
                set;
            }

            public string ReferralName
            {
                get;
                set;
            }
            #endregion Public Properties
        }
        public class ReservationContactModel
        {
            #region Public Properties

            public Int32 ID
            {
                get;
                set;
            }

            public string Email
            {
                get;
                set;
            }

            public string Firstname
            {
                get;
                set;
            }

            public string Lastname
            {
                get;
                set;
            }

            public string Phone
            {
                get;
                set;
            }

            public string Country
            {
                get;
                set;
            }

            /// <summary>
            /// DateTime cannot be null, so DateTime.MinValue marks a birth date that was never set.
            /// </summary>
            public DateTime BirthDate { get; set; } = DateTime.MinValue;
            #endregion Public Properties
        }
        #endregion Other Classes
        #region Custom Exceptions

        /// <summary>
        /// Raised when cancelling a reservation fails.
        /// </summary>
        internal sealed class CancellationFailedException : Exception
        {
            #region Constructors

            /// <summary>
            /// Both arguments go straight to Exception, so the underlying failure stays reachable
            /// through InnerException.
            /// </summary>
            public CancellationFailedException(string pUserMessage, Exception pInnerException)
                : base(pUserMessage, pInnerException)
            {
            }
            #endregion Constructors
        }
        #endregion Custom Exceptions
    }
}
