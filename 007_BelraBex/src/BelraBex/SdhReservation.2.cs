/*
 * Static data-access helpers for reservations. Each database method gets a handler from
 * DatabaseHandler.GetDatabaseHandler, or borrows one from the caller. It builds a SQL string, runs
 * it through CreateCommand and then ExecuteReader, ExecuteNonQuery or ExecuteScalar, and maps the
 * result to a primitive or a model. The methods list, add and remove bill-account links in
 * SxReservationBillAccounts, update flags and dates on SdReservations rows, look up names, status
 * and related IDs, and assemble cancellation reports and filtered reservation lists. Methods that
 * accept an optional IDatabase and DbTransaction can run inside a caller's transaction, and they
 * dispose the handler only when they created it. Most failures are rethrown wrapped in a new
 * Exception, sometimes after logging with the active venue ID, while ListReservations logs and
 * returns what it has built.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Reads every bill-account link of one reservation and gives each a DisplayText. The text
        /// is the account name when AccountID is positive, otherwise the contact's name and
        /// surname. Each row read costs one extra awaited name lookup before the next row is
        /// fetched.
        /// </summary>
        public static async Task<List<BillAccount>> GetConfBillAccounts(int pReservationID)
        {
            var accounts = new List<BillAccount>();
            try
            {
                // NOLOCK lets this read go ahead without waiting on locks held by concurrent
                // writers.
                var strQry = "SELECT AccountID,ContactID FROM SxReservationBillAccounts WITH (NOLOCK) WHERE ReservationID=" + pReservationID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var dta = new BillAccount();
                            // Column 0 is AccountID and column 1 is ContactID, following the
                            // SELECT order.
                            dta.AccountID = await DB.SQLGetId(SQLdta, 0);
                            dta.ContactID = await DB.SQLGetId(SQLdta, 1);
                            var bill = dta;
                            var displayText = "";
                            // A link is identified by its account when AccountID is above zero and
                            // by its contact otherwise, the same rule RemoveConfBillAccount uses
                            // to choose its filter.
                            if (bill.AccountID > 0)
                            {
                                displayText = await GarletorAccount.GetName(bill.AccountID);
                            }
                            else
                            {
                                displayText = await SdlContact.GetNameSurname(bill.ContactID);
                            }
                            bill.DisplayText = displayText;
                            accounts.Add(bill);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from the name lookups, reaches the caller as this
                // wrapper with the original exception as InnerException.
                throw new Exception("Could not load Conf Bill Account", e);
            }
            return accounts;
        }

        /// <summary>
        /// Inserts one link row for the reservation and returns true when the insert affected a
        /// row. The row's LinkID comes from SdlSequence.GetNextValue keyed by the table name.
        /// </summary>
        public static async Task<bool> AddConfBillAccount(int pReservationID, BillAccount pBillAccount)
        {
            var saved = false;

            // The sequence value is fetched before the try block, so a failure here propagates
            // unwrapped instead of as "Could not save Bill Account".
            var nextLinkID = await SdlSequence.GetNextValue("SxReservationBillAccounts");
            // The handler is created outside the try so that the finally block can dispose it on
            // every path; the null-conditional call covers a handler that was never assigned.
            var DB = DatabaseHandler.GetDatabaseHandler("");
            try
            {
                // Both ContactID and AccountID are written whatever their values. The caller sets
                // the one that identifies the link, and the other is left as the caller supplied
                // it.
                var strQry = "INSERT INTO SxReservationBillAccounts (LinkID,ReservationID,ContactID,AccountID) VALUES (" + DBUtils.SQLSetIdStr(nextLinkID) + "," +
                             DBUtils.SQLSetIdStr(pReservationID) + "," +
                             DBUtils.SQLSetIdStr(pBillAccount.ContactID) + "," +
                             DBUtils.SQLSetIdStr(pBillAccount.AccountID) + ")";

                DB.CreateCommand(strQry);
                var recAffected = await DB.ExecuteNonQuery();
                saved = recAffected > 0;
            }
            catch (Exception e)
            {
                throw new Exception("Could not save Bill Account", e);
            }
            finally
            {
                DB?.Dispose();
            }
            return saved;
        }

        /// <summary>
        /// Convenience overload that removes by account. If pAccountID is 12, the delete gets "AND
        /// AccountID=12". If pAccountID is 0 or negative, the ContactID branch runs instead and
        /// deletes rows of the reservation whose ContactID is -1.
        /// </summary>
        public static async Task<bool> RemoveConfBillAccount(int pAccountID, int pReservationID)
        {
            return await RemoveConfBillAccount(new BillAccount() { AccountID = pAccountID, ContactID = -1, DisplayText = "" }, pReservationID);
        }

        /// <summary>
        /// Deletes the reservation's links that match the given account or contact and returns true
        /// when at least one row went. Duplicate links with the same key are all removed by one
        /// call.
        /// </summary>
        public static async Task<bool> RemoveConfBillAccount(BillAccount pBillAccount, int pReservationID)
        {
            try
            {
                var strQry = "DELETE FROM SxReservationBillAccounts WHERE ReservationID=" + pReservationID;
                // The ContactID filter is used only when AccountID is not positive, so a
                // BillAccount carrying both IDs is matched by account alone.
                if (pBillAccount.AccountID > 0)
                {
                    strQry += " AND AccountID=" + pBillAccount.AccountID;
                }
                else
                {
                    strQry += " AND ContactID=" + pBillAccount.ContactID;
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry);
                    var recAffected = await DB.ExecuteNonQuery();
                    return (recAffected > 0);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not delete Bill Account", e);
            }
        }

        /// <summary>
        /// Clears CRS_GroupID and CRSFolio. pWhere is appended verbatim right after the SET list,
        /// so it must start with a space and the WHERE keyword, for example " WHERE
        /// ReservationID=5". With the default value the update applies to every row of
        /// SdReservations.
        /// </summary>
        public static async Task ResetCRSIDs(string pWhere = "")
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    var strQry = "UPDATE SdReservations SET CRS_GroupID = NULL, CRSFolio = NULL" + pWhere;
                    DB.CreateCommand(strQry);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // The failure is logged against the active venue before being rethrown wrapped.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
                throw new Exception("Could not Update Reservation details", e);
            }
        }

        /// <summary>
        /// Sets IsAutoCancel to pIsAutoCancel and AutoCancelDate to DateTime.MaxValue for one
        /// reservation. Returns true when the row existed and was updated.
        /// </summary>
        public static async Task<bool> CancelAutoCancelDate(int pResID, bool pIsAutoCancel)
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    var strQry = "UPDATE SdReservations SET AutoCancelDate=@AutoCancelDate, IsAutoCancel=" + DatabaseHandler.SQLBoolean(pIsAutoCancel) + " WHERE ReservationID = " + pResID;
                    DB.CreateCommand(strQry);
                    // The date is sent as a typed DateTime parameter, while the flag and ID are
                    // concatenated into the text.
                    DB.AddParameter("@AutoCancelDate", DbType.DateTime, DateTime.MaxValue, ParameterDirection.Input);

                    var recAffected = await DB.ExecuteNonQuery();
                    return (recAffected > 0);
                }
            }
            catch (Exception e)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
                throw new Exception("Could not Update Reservation details", e);
            }
        }

        /// <summary>
        /// Returns the trimmed name of the account in the reservation's Agent_AccountID column.
        /// Returns an empty string when the name is NULL, when the reservation does not exist, or
        /// when no account matches, because the INNER JOIN then yields no row.
        /// </summary>
        public static async Task<string> GetPayRespName(int pResID)
        {
            try
            {
                // The accounts table name is resolved through SdlCache.GetSharedTableName, while
                // SdReservations is named directly.
                var accountTable = SdlCache.GetSharedTableName("SdAccounts");
                var strQry = "SELECT A.Name FROM SdReservations WITH (NOLOCK) INNER JOIN " + accountTable +
                             " A WITH (NOLOCK) ON SdReservations.Agent_AccountID=A.AccountID WHERE ReservationID = " + pResID;
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            var name = await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0).Trim();
                            return name;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load the account details", e);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the reservation contact's first and last name joined by a space and trimmed.
        /// Returns an empty string when the reservation or contact row is absent.
        /// </summary>
        public static async Task<string> GetGuestName(int pResID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // doDispose records ownership. Only a handler created here is disposed in finally, and
            // a caller's handler stays open so it can keep working in the same transaction.
            var doDispose = DB == null;

            try
            {
                var contactTable = SdlCache.GetSharedTableName("SdContacts");
                // ISNULL turns each missing part into empty text. A missing first name leaves a
                // leading space that Trim removes, and two missing parts give a single space that
                // trims to "".
                var strQry = "SELECT (ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,'')) FROM SdReservations R WITH (NOLOCK) INNER JOIN " + contactTable + " C WITH (NOLOCK) ON R.ContactID=C.ContactID WHERE R.ReservationID = " + pResID;
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler("");
                }
                // The command is enlisted in pDBTran, so when a caller passes its handler and
                // transaction the read sees that transaction's uncommitted changes.
                DB.CreateCommand(strQry, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        var name = await SQLdta.IsDBNullAsync(0) ? "" : SQLdta.GetString(0).Trim();
                        return name;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load the guest details", e);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets IntChecked to true for every listed reservation in one UPDATE. For example, IDs 3
        /// and 7 produce "IN ( 3,7)". Returns true when at least one row changed.
        /// </summary>
        public static async Task<bool> SetWebChecked(List<int> pResIDs, int pActiveUserID)
        {

            // An empty list returns false before any database work. The list must not be null,
            // because Count is read outside the try block.
            if (pResIDs.Count <= 0)
            {
                return false;
            }

            var saved = false;
            try
            {
                var strQry = "UPDATE SdReservations SET IntChecked=" + DatabaseHandler.SQLBoolean(true) +
                             " WHERE ReservationID IN ( " + string.Join(",", pResIDs) + ")";

                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry);
                    var recAffected = await DB.ExecuteNonQuery();
                    saved = recAffected > 0;
                }

                // Activity entries are written only when the update touched a row and a positive
                // user ID was given. One entry is added per ID in the list, including IDs that
                // matched no row.
                if (saved && pActiveUserID > 0)
                {
                    foreach (var resID in pResIDs)
                    {
                        await SdlActivityLog.AddActivity($"User removed folio #{resID} from reservation manager.", ActivityCategory.Modify, -1, pActiveUserID);
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is logged under LordaliaLogType.HR and then rethrown wrapped, so a
                // failure in the activity logging also surfaces here after the flags were already
                // saved.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.HR, "", e);
                throw new Exception("Could not change the web reservations", e);
            }
            return saved;
        }

        /// <summary>
        /// Builds display models for reservations chosen by one of three date modes, with optional
        /// NoShow and IsActive filters. Rows come from LoadReservations and are mapped to
        /// ReservationModel with status text, source, nights, room and guest details. Exceptions
        /// are logged and not rethrown, so the caller gets whatever was built before the failure,
        /// possibly an empty list.
        /// </summary>
        public static async Task<List<ReservationModel>> ListReservations(DateTime pStartDate, DateTime pEndDate, bool pIsByArrival = true, bool? pIsActive = true, bool? pNoShow = false, bool pAllInPeriod = false)
        {
            var resers = new List<ReservationModel>();

            try
            {
                // Both bounds are cut to midnight by .Date. For example, an end of day 10 at 14:00
                // becomes day 10 at 00:00, so an arrival on day 10 at 14:00 fails "DateArrival <=
                // @EndDate" when the column holds a time.
                List<DBParam> sqlParams = new List<DBParam>() { new DBParam { DBType = DbType.DateTime, Name = "@StartDate", Value = pStartDate.Date },
                                                                new DBParam { DBType = DbType.DateTime, Name = "@EndDate", Value = pEndDate.Date } };

                // A null flag means no filter on that column, and its parameter is only added when
                // the clause below uses it. The flag values are sent as strings holding
                // DatabaseHandler.SQLBoolean's output.
                if (pIsActive != null)
                {
                    sqlParams.Add(new DBParam { DBType = DbType.String, Name = "@IsActive", Value = DatabaseHandler.SQLBoolean((bool)pIsActive) });
                }

                if (pNoShow != null)
                {
                    sqlParams.Add(new DBParam { DBType = DbType.String, Name = "@NoShow", Value = DatabaseHandler.SQLBoolean((bool)pNoShow) });
                }

                // Trace of the assembled clause: pNoShow false and pIsActive true give " WHERE
                // NoShow=@NoShow AND IsActive=@IsActive AND (date clause)". Both flags null give "
                // WHERE (date clause)".
                var where = " WHERE";

                if (pNoShow != null)
                {
                    where += " NoShow=@NoShow";
                }

                if (pIsActive != null)
                {
                    if (pNoShow != null)
                    {
                        where += " AND";
                    }

                    where += " IsActive=@IsActive";
                }

                // This AND joins the flag conditions to the date condition and is needed only when
                // at least one flag clause was written.
                if (pNoShow != null || pIsActive != null)
                {
                    where += " AND";
                }

                // pAllInPeriod wins over pIsByArrival and selects stays overlapping the period
                // with strict comparisons. With a start of day 10, a stay from day 8 to day 10 is
                // excluded and a stay from day 8 to day 11 is included.
                if (pAllInPeriod)
                {
                    where += " ((DateArrival < @EndDate) AND (DateDepart > @StartDate))";
                }
                else if (pIsByArrival)
                {
                    where += " (DateArrival >= @StartDate AND DateArrival <= @EndDate)";
                }
                else
                {
                    where += " ((DateChanged IS NULL AND IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND DateCreated >= @StartDate AND DateCreated <= @EndDate)";
                    where += " OR (DateChanged IS NULL AND IsActive = " + DatabaseHandler.SQLBoolean(false) + " AND CancelDate >= @StartDate AND CancelDate <= @EndDate)";
                    where += " OR (DateChanged IS NOT NULL AND DateChanged >= @StartDate AND DateChanged <= @EndDate))";
                }

                // LoadReservations receives the clause and the parameter list together, so every
                // @name used above must have a matching DBParam.
                List<SdhReservationModel> reservations = await LoadReservations(where, sqlParams);

                if (!SdlCache.ListIsNullOrEmpty(reservations))
                {
                    foreach (var reservation in reservations)
                    {
                        string status = string.Empty;

                        // The order of precedence is cancelled, then no-show, then the status ID
                        // text. A status ID outside GetResStatusText's cases gives an empty
                        // status.
                        if (!reservation.IsActive)
                            status = "Cancelled";
                        else if (reservation.NoShow)
                            status = "NoShow";
                        else
                            status = GetResStatusText(reservation.ReservationStatusID);

                        // The source name comes from OtherAccID. AgentName reuses it only when
                        // that ID is positive and otherwise shows the literal "Guest".
                        string source = GarletorAccount.GetAccountName(reservation.OtherAccID);

                        // Nights takes the whole days of the TimeSpan and truncates any remainder.
                        // Arrival on day 1 at 14:00 and departure on day 4 at 10:00 is 2 days 20
                        // hours, so Nights is 2. Total adds BalanceGuest and BalanceCompany.
                        var newMod = new ReservationModel()
                        {
                            ReservationID = reservation.ReservationID,
                            Status = status,
                            CheckInDate = reservation.DateArrival,
                            CheckOutDate = reservation.DateDeparture,
                            CreatedDate = reservation.DateCreated,
                            Source = source,
                            Nights = (reservation.DateDeparture - reservation.DateArrival).Days,
                            ProductID = reservation.ProductID,
                            RoomName = SdhProduct.GetProductName(reservation.ProductID),
                            Guests = new List<ReservationContactModel>(),
                            Total = reservation.BalanceGuest + reservation.BalanceCompany,
                            AgentID = reservation.OtherAccID,
                            AgentName = reservation.OtherAccID > 0 ? source : "Guest",
                            ReferralID = reservation.ReferalID,
                            ReferralName = GarletorReferal.GetName(reservation.ReferalID)
                        };

                        // The room type takes two cached lookups: product to product type ID, then
                        // type ID to its type value.
                        int pTypeID = SdhProduct.GetProductTypeID(newMod.ProductID);
                        newMod.RoomType = SdhProductType.GetProductType(pTypeID);

                        var ReservationContacts = new List<ReservationContactModel>();
                        // Guests is always a list, and it stays empty when the reservation carries
                        // no contacts.
                        if (!SdlCache.ListIsNullOrEmpty(reservation.Contacts))
                        {
                            foreach (var contact in reservation.Contacts)
                            {
                                // Birthdate.Value is read only when BirthDateKnown is true;
                                // otherwise BirthDate is DateTime.MinValue.
                                ReservationContacts.Add(new ReservationContactModel()
                                {
                                    ID = contact.ContactID,
                                    Email = contact.EmailAddress,
                                    Firstname = contact.Firstname,
                                    Lastname = contact.Lastname,
                                    Phone = contact.TelNumberCell,
                                    Country = SdlCountry.getName(contact.CountryID),
                                    BirthDate = contact.BirthDateKnown ? contact.Birthdate.Value : DateTime.MinValue
                                });
                            }
                        }

                        newMod.Guests = ReservationContacts;

                        resers.Add(newMod);
                    }
                }
            }
            catch (Exception e)
            {
                // No rethrow here, unlike the other methods that log.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.HR, "", e);
            }

            return resers;
        }

        /// <summary>
        /// Turns a status ID into display text. Multi-word statuses get spaced wording and the
        /// others use the enum member name. Any ID outside the six cases returns an empty string.
        /// </summary>
        private static string GetResStatusText(int pResStatusID)
        {
            switch (pResStatusID)
            {
                case (int)ReservationStatusConsts.New:
                    return ReservationStatusConsts.New.ToString();
                case (int)ReservationStatusConsts.Due:
                    return ReservationStatusConsts.Due.ToString();
                case (int)ReservationStatusConsts.InHouse:
                    return "In House";
                case (int)ReservationStatusConsts.CheckedOut:
                    return "Checked Out";
                case (int)ReservationStatusConsts.ActiveOut:
                    return "Active Out";
                case (int)ReservationStatusConsts.CheckPoint:
                    return ReservationStatusConsts.CheckPoint.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets CommissionRecalc for one reservation, either on the caller's handler and
        /// transaction or on its own. If no row matches, nothing changes and nothing reports it.
        /// </summary>
        public static async Task SetCommissionRecalc(int pResID, bool pMayRecalc, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var doDispose = DB == null;
            try
            {
                // The handler is created inside the try block, so a failure to obtain it is also
                // wrapped, and the null-conditional dispose covers that case.
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler("");
                }

                var strQry = "UPDATE SdReservations SET CommissionRecalc=" + DatabaseHandler.SQLBoolean(pMayRecalc) + " WHERE ReservationID=" + pResID;
                DB.CreateCommand(strQry, pDBTran);
                await DB.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception("Could not change the commission setting for the reservation", e);
            }
            finally
            {
                if (doDispose) DB?.Dispose();
            }
        }

        /// <summary>
        /// Marks CCReported true on every reservation of the given venue whose WebResNumber
        /// matches. This may be several rows, and the method returns true if any changed.
        /// </summary>
        public static async Task<bool> SetCCReported(string pWebresNumber, int pVenueID)
        {

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    var strQry = "UPDATE SdReservations SET CCReported = " + DatabaseHandler.SQLBoolean(true) + " WHERE WebResNumber = @WebResNumber AND VenueID = " + pVenueID;
                    DB.CreateCommand(strQry);
                    // A null number is sent as "", which matches only rows whose WebResNumber is
                    // empty text.
                    DB.AddParameter("@WebResNumber", DbType.String, pWebresNumber ?? "", ParameterDirection.Input);
                    var recAffected = await DB.ExecuteNonQuery();

                    return recAffected > 0;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not Set Credit Card Reported", e);
            }
        }

        /// <summary>
        /// Builds report rows from SxConferences for the venues that SdlCache.ActiveUser has rights
        /// to, with cancel date, user and reason, company, contact, account and the first active
        /// responsible contact's details. When pFutureChecked is false, only rows with CancelDate
        /// on or before the start of today are kept.
        /// </summary>
        public static async Task<List<CancelledConference>> GetCancelledConferenceStruct(bool pFutureChecked)
        {
            var resers = new List<CancelledConference>();

            // The reading loop below accesses columns by ordinal 0 to 26, so any column added,
            // removed or moved in this SELECT must be matched there.
            var strQry = "SELECT V.VenueName,C.ReservationID,C.GroupName,CT.ConfTypeName,(ISNULL(R.Firstname,'') + ' ' + ISNULL(R.Lastname,'')) AS IsPerson,ISNULL(CO.CompanyName,'') AS O_CompanyName,";
            // Each responsible-contact subquery takes the active SdCompanyResponsible rows of the
            // conference, orders them by full name, and keeps the first. The subquery yields NULL
            // when none exist, and the reader turns that into "".
            strQry = strQry + "(SELECT TOP 1 CX.Firstname + ' ' + CX.Lastname FROM SdCompanyResponsible CR INNER JOIN SdContacts CX ON CX.ContactID=CR.ResponsibleContactID " +
                     " WHERE CR.Active=" +
                     DatabaseHandler.SQLBoolean(true) + " AND CR.ReservationID=C.ReservationID ORDER BY Firstname + ' ' + Lastname) AS HasResponsible," +
                     "R.TelNumberCell AS IsMobilePhone,R.EmailAddress AS IsEmail," +
                     "(SELECT TOP 1 CX.TelNumberCell FROM SdCompanyResponsible CR INNER JOIN SdContacts CX ON CX.ContactID=CR.ResponsibleContactID " +
                     " WHERE CR.Active=" +
                     DatabaseHandler.SQLBoolean(true) + " AND CR.ReservationID=C.ReservationID ORDER BY Firstname + ' ' + Lastname) AS HasMobilePhone,";
            // The RIGHT OUTER JOINs keep conferences that have no contact or company. The INNER
            // JOIN on the shared venues table drops any conference whose venue is absent there,
            // and the IN subquery limits the rows to the user's venues.
            strQry = strQry + "(SELECT TOP 1 CX.EmailAddress FROM SdCompanyResponsible CR INNER JOIN SdContacts CX ON CX.ContactID=CR.ResponsibleContactID " +
                     " WHERE CR.Active=" +
                     DatabaseHandler.SQLBoolean(true) + " AND CR.ReservationID=C.ReservationID ORDER BY Firstname + ' ' + Lastname) AS HasEmail," +
                     "ISNULL(CO.Tel_Number,'') AS IsTelephone ,(SELECT TOP 1 CX.Tel_Number FROM SdCompanyResponsible CR INNER JOIN SdContacts CX ON CX.ContactID=CR.ResponsibleContactID WHERE CR.Active=" +
                     DatabaseHandler.SQLBoolean(true) + " AND CR.ReservationID=C.ReservationID ORDER BY Firstname + ' ' + Lastname) AS HasTelephone," +
                     "UPPER(RTRIM(LTRIM(CONVERT(char(3),DATENAME(MONTH,C.DateArrival)) + ' ' + CONVERT(char(2),C.DateArrival,7) + ' ' + CONVERT(char(4),DATEPART(YY,C.DateArrival))))) AS DateArrivalString,"
                     +
                     "REPLACE(RTRIM(CONVERT(char(6),DateArrival,8)),':','') AS StartTimeString,UPPER(RTRIM(LTRIM(CONVERT(char(3),DATENAME(MONTH,C.DateDepart)) + ' ' + CONVERT(char(2),C.DateDepart,7) + ' ' + CONVERT(char(4),DATEPART(YY,C.DateDepart))))) AS DateDepartString,"
                     +
                     "C.NoPersons,P.ProductName,U.UserName,UPPER(RTRIM(LTRIM(CONVERT(char(3),DATENAME(MONTH,C.CancelDate)) + ' ' + CONVERT(char(2),C.CancelDate,7) + ' ' + CONVERT(char(4),DATEPART(YY,C.CancelDate))))) AS CancelledDateString,"
                     + "C.CancelReason,ReferalText,ISNULL(A.Name,'') AS AccountName,A.Email AS AccountEmail,A.Tel_Number AS AccountTelephone,A.Fax_Number AS AccountFax,A.URL AS AccountURL FROM "
                     + SdlCache.GetSharedTableName("SdRefCompanies") + " CO WITH (NOLOCK) RIGHT OUTER JOIN "
                     + SdlCache.GetSharedTableName("SdContacts") + " R WITH (NOLOCK) RIGHT OUTER JOIN "
                     + "SxConferences C WITH (NOLOCK) ON R.ContactID=C.ContactID LEFT OUTER JOIN SdConferenceTypes CT WITH (NOLOCK) ON C.ConferenceTypeID=CT.ConferenceTypeID LEFT OUTER JOIN SdUsers U WITH (NOLOCK) ON C.Cancel_UserID=U.UserID " +
                     "LEFT OUTER JOIN  SdProducts P WITH (NOLOCK) ON C.ProductID=P.ProductID LEFT OUTER JOIN  SdReferal W WITH (NOLOCK) ON C.ReferalID=W.ReferalID LEFT OUTER JOIN "
                     + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON C.Other_AccountID=A.AccountID ON CO.CompanyID=C.CompanyID INNER JOIN "
                     + SdlCache.GetSharedTableName("SdVenues") + " V WITH (NOLOCK) ON C.VenueID=V.VenueID WHERE C.VenueID IN (SELECT VenueID FROM SdVenueUserRights WHERE UserID=" +
                     SdlCache.ActiveUser.UserID + ")";
            // The cutoff is midnight at the start of today, so a cancellation stamped later today
            // is left out. GetCancelledReservationStruct compares with the current time instead.
            if (!pFutureChecked)
            {
                strQry = strQry + " AND C.CancelDate <= " + DatabaseHandler.SQLDateTime(DateTime.Now.Date);
            }
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry);
                    using (var SQLList = await DB.ExecuteReader())
                    {

                        // Rows are grouped by ReservationID. A new entry starts whenever the ID
                        // differs from the previous row's, the pending entry is added when the
                        // next ID appears, and it is added once more after the loop. IDs 5, 5, 9
                        // give two entries, with 5 taking the first row's values. -1 serves as the
                        // "nothing pending" marker.
                        var row = default(CancelledConference);
                        int lastID = -1;

                        while (await SQLList.ReadAsync())
                        {
                            // Column 1 is the ReservationID and drives the grouping; later rows
                            // with the same ID are skipped entirely.
                            int resID = await DB.SQLGetId(SQLList, 1);

                            if (lastID != resID)
                            {
                                if (lastID != -1)
                                {
                                    resers.Add(row);
                                }
                                lastID = resID;
                                row = new CancelledConference();
                                row.ReservationID = resID;
                                row.VenueName = (await SQLList.IsDBNullAsync(0) ? "" : SQLList.GetString(0).Trim());
                                row.GroupName = (await SQLList.IsDBNullAsync(2) ? "" : SQLList.GetString(2).Trim());
                                row.ConfTypeName = (await SQLList.IsDBNullAsync(3) ? "" : SQLList.GetString(3).Trim());
                                row.IsPerson = await SQLList.IsDBNullAsync(4) ? "" : SQLList.GetString(4).Trim();
                                row.O_CompanyName = (await SQLList.IsDBNullAsync(5) ? "" : SQLList.GetString(5).Trim());
                                row.HasResponsible = (await SQLList.IsDBNullAsync(6) ? "" : SQLList.GetString(6).Trim());

                                row.IsMobilePhone = await SQLList.IsDBNullAsync(7) ? "" : SQLList.GetString(7).Trim();

                                row.IsEmail = await SQLList.IsDBNullAsync(8) ? "" : SQLList.GetString(8).Trim();

                                row.HasMobilePhone = (await SQLList.IsDBNullAsync(9) ? "" : SQLList.GetString(9).Trim());

                                row.HasEmail = await SQLList.IsDBNullAsync(10) ? "" : SQLList.GetString(10).Trim();

                                row.IsTelephone = await SQLList.IsDBNullAsync(11) ? "" : SQLList.GetString(11).Trim();

                                row.HasTelephone = (await SQLList.IsDBNullAsync(12) ? "" : SQLList.GetString(12).Trim());
                                // The arrival text is column 13 plus, unless column 14 equals the
                                // literal "00:00:00:000", a space and column 14. A NULL column
                                // counts as "" in both places.
                                row.DateArrivalString = string.Concat((await SQLList.IsDBNullAsync(13) ? "" : SQLList.GetString(13).Trim()),
                                    (!(await SQLList.IsDBNullAsync(14) ? "" : SQLList.GetString(14).Trim()).Equals("00:00:00:000"))
                                        ? (" " + (await SQLList.IsDBNullAsync(14) ? "" : SQLList.GetString(14).Trim()))
                                        : "");

                                row.DateDepartString = string.Concat((await SQLList.IsDBNullAsync(15) ? "" : SQLList.GetString(15).Trim()),
                                    (!(await SQLList.IsDBNullAsync(14) ? "" : SQLList.GetString(14).Trim()).Equals("00:00:00:000"))
                                        ? (" " + (await SQLList.IsDBNullAsync(14) ? "" : SQLList.GetString(14).Trim()))
                                        : "");

                                row.NoPersons = (await SQLList.IsDBNullAsync(16) ? "" : SQLList.GetString(16).Trim());
                                row.ProductName = await SQLList.IsDBNullAsync(17) ? "" : SQLList.GetString(17).Trim();

                                row.UserName = await SQLList.IsDBNullAsync(18) ? "" : SQLList.GetString(18).Trim();

                                row.CancelDateString = string.Concat((await SQLList.IsDBNullAsync(19) ? "" : SQLList.GetString(19).Trim()),
                                    !(await SQLList.IsDBNullAsync(19) ? "" : SQLList.GetString(19).Trim()).Equals("00:00:00:000")
                                        ? (" " + (await SQLList.IsDBNullAsync(19) ? "" : SQLList.GetString(19).Trim()))
                                        : "");

                                row.CancelReason = (await SQLList.IsDBNullAsync(20) ? "" : SQLList.GetString(20).Trim());
                                row.ReferalText = await SQLList.IsDBNullAsync(21) ? "" : SQLList.GetString(21).Trim();
                                row.AccountName = (await SQLList.IsDBNullAsync(22) ? "" : SQLList.GetString(22).Trim());
                                row.AccountEmail = await SQLList.IsDBNullAsync(23) ? "" : SQLList.GetString(23).Trim();
                                row.AccountTelephone = (await SQLList.IsDBNullAsync(24) ? "" : SQLList.GetString(24).Trim());
                                row.AccountFax = await SQLList.IsDBNullAsync(25) ? "" : SQLList.GetString(25).Trim();
                                row.AccountURL = (await SQLList.IsDBNullAsync(26) ? "" : SQLList.GetString(26).Trim());

                            }
                        }

                        // Adds the last pending entry, which the loop only adds when a different
                        // ID follows.
                        if (lastID != -1)
                        {
                            resers.Add(row);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.HR, "", e);
                // The whole report fails as one unit, and entries already built are discarded with
                // the exception.
                throw new Exception("Could not load the Cancelled Reservation details", e);
            }

            return resers;
        }

        /// <summary>
        /// Builds the same kind of report from SdReservations. The INNER JOIN on SdReservationTypes
        /// drops reservations without a matching type. Adult and child counts replace NoPersons.
        /// Every result row becomes its own entry with no grouping, so join fan-out appears as
        /// repeated entries.
        /// </summary>
        public static async Task<List<CancelledReservations>> GetCancelledReservationStruct(bool pFutureChecked)
        {
            var resers = new List<CancelledReservations>();

            // The loop below reads ordinals 0 to 30 in the order of this SELECT, four more than
            // the conference report because of the four count columns.
            var strQry = "SELECT V.VenueName,C.ReservationID,C.GroupName,CT.ReservationTypeName,(ISNULL(R.Firstname,'') + ' ' + ISNULL(R.Lastname,'')) AS IsPerson,ISNULL(CO.CompanyName,'') AS O_CompanyName,";
            strQry = strQry + "(SELECT TOP 1 CX.Firstname + ' ' + CX.Lastname FROM SdCompanyResponsible CR INNER JOIN SdContacts CX ON CX.ContactID=CR.ResponsibleContactID " +
                     " WHERE CR.Active=" +
                     DatabaseHandler.SQLBoolean(true) + " AND CR.ReservationID=C.ReservationID ORDER BY Firstname + ' ' + Lastname) AS HasResponsible," +
                     "R.TelNumberCell AS IsMobilePhone,R.EmailAddress AS IsEmail," +
                     "(SELECT TOP 1 CX.TelNumberCell FROM SdCompanyResponsible CR INNER JOIN SdContacts CX ON CX.ContactID=CR.ResponsibleContactID " +
                     " WHERE CR.Active=" +
                     DatabaseHandler.SQLBoolean(true) + " AND CR.ReservationID=C.ReservationID ORDER BY Firstname + ' ' + Lastname) AS HasMobilePhone," +
                     "(SELECT TOP 1 CX.EmailAddress FROM SdCompanyResponsible CR INNER JOIN SdContacts CX ON CX.ContactID=CR.ResponsibleContactID " +
                     " WHERE CR.Active=" +
                     DatabaseHandler.SQLBoolean(true) + " AND CR.ReservationID=C.ReservationID ORDER BY Firstname + ' ' + Lastname) AS HasEmail," +
                     "ISNULL(CO.Tel_Number,'') AS IsTelephone ,(SELECT TOP 1 CX.Tel_Number FROM SdCompanyResponsible CR INNER JOIN SdContacts CX ON CX.ContactID=CR.ResponsibleContactID WHERE CR.Active=" +
                     DatabaseHandler.SQLBoolean(true) + " AND CR.ReservationID=C.ReservationID ORDER BY Firstname + ' ' + Lastname) AS HasTelephone," +
                     "UPPER(RTRIM(LTRIM(CONVERT(char(3),DATENAME(MONTH,C.DateArrival)) + ' ' + CONVERT(char(2),C.DateArrival,7) + ' ' + CONVERT(char(4),DATEPART(YY,C.DateArrival))))) AS DateArrivalString,"
                     + "REPLACE(RTRIM(CONVERT(char(6),DateArrival,8)),':','') AS StartTimeString," +
                     "UPPER(RTRIM(LTRIM(CONVERT(char(3),DATENAME(MONTH,C.DateDepart)) + ' ' + CONVERT(char(2),C.DateDepart,7) + ' ' + CONVERT(char(4),DATEPART(YY,C.DateDepart))))) AS DateDepartString,"
                     + "C.Adults,C.Child1,C.Child2,C.Child3,P.ProductName,U.UserName,UPPER(RTRIM(LTRIM(CONVERT(char(3),DATENAME(MONTH,C.CancelDate)) + ' ' + CONVERT(char(2),C.CancelDate,7) + ' ' + CONVERT(char(4),DATEPART(YY,C.CancelDate))))) AS CancelledDateString,"
                     + "C.CancelReason,ReferalText,ISNULL(A.Name,'') AS AccountName,A.Email AS AccountEmail,A.Tel_Number AS AccountTelephone,A.Fax_Number AS AccountFax,A.URL AS AccountURL FROM "
                     + SdlCache.GetSharedTableName("SdRefCompanies") + " CO WITH (NOLOCK) RIGHT OUTER JOIN "
                     + SdlCache.GetSharedTableName("SdContacts") + " R WITH (NOLOCK) RIGHT OUTER JOIN "
                     + "SdReservations C WITH (NOLOCK) ON R.ContactID=C.ContactID INNER JOIN SdReservationTypes CT ON C.ReservationTypeID=CT.ReservationTypeID LEFT OUTER JOIN SdUsers U WITH (NOLOCK) ON C.Cancel_UserID=U.UserID " +
                     "LEFT OUTER JOIN  SdProducts P WITH (NOLOCK) ON C.ProductID=P.ProductID LEFT OUTER JOIN  SdReferal W WITH (NOLOCK) ON C.ReferalID=W.ReferalID LEFT OUTER JOIN "
                     + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON C.Other_AccountID=A.AccountID ON CO.CompanyID=C.CompanyID INNER JOIN "
                     + SdlCache.GetSharedTableName("SdVenues") + " V WITH (NOLOCK) ON C.VenueID=V.VenueID WHERE C.VenueID IN (SELECT VenueID FROM SdVenueUserRights WHERE UserID=" +
                     SdlCache.ActiveUser.UserID + ")";
            if (!pFutureChecked)
            {
                // DateTime.Now keeps the time of day, so cancellations up to this moment are
                // included.
                strQry = strQry + " AND C.CancelDate <= " + DatabaseHandler.SQLDateTime(DateTime.Now);
            }

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry);
                    using (var SQLList = await DB.ExecuteReader())
                    {
                        var row = default(CancelledReservations);

                        while (await SQLList.ReadAsync())
                        {
                            // A fresh object per result row, so each entry holds its own values.
                            row = new CancelledReservations();
                            row.ReservationID = await DB.SQLGetId(SQLList, 1);
                            row.VenueName = (await SQLList.IsDBNullAsync(0) ? "" : SQLList.GetString(0).Trim());
                            row.GroupName = (await SQLList.IsDBNullAsync(2) ? "" : SQLList.GetString(2).Trim());
                            row.ConfTypeName = (await SQLList.IsDBNullAsync(3) ? "" : SQLList.GetString(3).Trim());
                            row.IsPerson = await SQLList.IsDBNullAsync(4) ? "" : SQLList.GetString(4).Trim();
                            row.O_CompanyName = (await SQLList.IsDBNullAsync(5) ? "" : SQLList.GetString(5).Trim());
                            row.HasResponsible = (await SQLList.IsDBNullAsync(6) ? "" : SQLList.GetString(6).Trim());

                            row.IsMobilePhone = await SQLList.IsDBNullAsync(7) ? "" : SQLList.GetString(7).Trim();

                            row.IsEmail = await SQLList.IsDBNullAsync(8) ? "" : SQLList.GetString(8).Trim();

                            row.HasMobilePhone = (await SQLList.IsDBNullAsync(9) ? "" : SQLList.GetString(9).Trim());

                            row.HasEmail = await SQLList.IsDBNullAsync(10) ? "" : SQLList.GetString(10).Trim();

                            row.IsTelephone = await SQLList.IsDBNullAsync(11) ? "" : SQLList.GetString(11).Trim();

                            row.HasTelephone = (await SQLList.IsDBNullAsync(12) ? "" : SQLList.GetString(12).Trim());
                            row.DateArrivalString = string.Concat((await SQLList.IsDBNullAsync(13) ? "" : SQLList.GetString(13).Trim()),
                                (!(await SQLList.IsDBNullAsync(14) ? "" : SQLList.GetString(14).Trim()).Equals("00:00:00:000"))
                                    ? (" " + (await SQLList.IsDBNullAsync(14) ? "" : SQLList.GetString(14).Trim()))
                                    : "");
                            row.DateDepartString = string.Concat((await SQLList.IsDBNullAsync(15) ? "" : SQLList.GetString(15).Trim()),
                                (!(await SQLList.IsDBNullAsync(14) ? "" : SQLList.GetString(14).Trim()).Equals("00:00:00:000"))
                                    ? (" " + (await SQLList.IsDBNullAsync(14) ? "" : SQLList.GetString(14).Trim()))
                                    : "");

                            // The count columns are read with GetString and trimmed, so they
                            // arrive as text and a NULL count becomes "".
                            row.Adults = (await SQLList.IsDBNullAsync(16) ? "" : SQLList.GetString(16).Trim());
                            row.Child1 = await SQLList.IsDBNullAsync(17) ? "" : SQLList.GetString(17).Trim();

                            row.Child2 = await SQLList.IsDBNullAsync(18) ? "" : SQLList.GetString(18).Trim();

                            row.Child3 = await SQLList.IsDBNullAsync(19) ? "" : SQLList.GetString(19).Trim();

                            row.ProductName = await SQLList.IsDBNullAsync(20) ? "" : SQLList.GetString(20).Trim();

                            row.UserName = await SQLList.IsDBNullAsync(21) ? "" : SQLList.GetString(21).Trim();

                            row.CancelDateString = string.Concat((await SQLList.IsDBNullAsync(22) ? "" : SQLList.GetString(22).Trim()),
                                (!(await SQLList.IsDBNullAsync(23) ? "" : SQLList.GetString(23).Trim()).Equals("00:00:00:000"))
                                    ? (" " + (await SQLList.IsDBNullAsync(23) ? "" : SQLList.GetString(23).Trim()))
                                    : "");

                            row.CancelReason = (await SQLList.IsDBNullAsync(24) ? "" : SQLList.GetString(24).Trim());
                            row.ReferalText = await SQLList.IsDBNullAsync(25) ? "" : SQLList.GetString(25).Trim();
                            row.AccountName = (await SQLList.IsDBNullAsync(26) ? "" : SQLList.GetString(26).Trim());
                            row.AccountEmail = await SQLList.IsDBNullAsync(27) ? "" : SQLList.GetString(27).Trim();
                            row.AccountTelephone = (await SQLList.IsDBNullAsync(28) ? "" : SQLList.GetString(28).Trim());
                            row.AccountFax = await SQLList.IsDBNullAsync(29) ? "" : SQLList.GetString(29).Trim();
                            row.AccountURL = (await SQLList.IsDBNullAsync(30) ? "" : SQLList.GetString(30).Trim());
                            resers.Add(row);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.HR, "", e);
                throw new Exception("Could not load the Cancelled Reservation details", e);
            }

            return resers;
        }

        /// <summary>
        /// Returns the reservation's Group_ReservationID. A NULL column gives -1, a missing
        /// reservation gives 0, and otherwise the stored ID is returned, so callers must tell 0 and
        /// -1 apart.
        /// </summary>
        public static async Task<int> IsGroupBooking(int pResID)
        {
            var strQry = "SELECT Group_ReservationID FROM SdReservations WITH (NOLOCK) WHERE ReservationID = " + pResID;
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            var resID = await SQLdta.IsDBNullAsync(0) ? -1 : SQLdta.GetInt32(0);
                            return resID;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load the guest details", e);
            }
            return 0;
        }

        /// <summary>
        /// Full-column SELECT on SdReservations ending with a trailing space after the table hint
        /// so that WHERE clauses can be appended. Two columns are computed: the ChargeMaster of the
        /// reservation named in Conf_ReservationID (NULL when there is none), and a BIT that is 1
        /// when the condition from AutoCancelReservations.BookedByEligibleSqlString holds for the
        /// row. The column order fixes the ordinal of every field for whatever reads this result.
        /// </summary>
        static string getQueryString()
        {
            return "SELECT SdReservations.ReservationID,SdReservations.ReservationTypeID,SdReservations.VenueID,SdReservations.ContactID,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.Group_ReservationID,SdReservations.UserID,SdReservations.ProductID,SdReservations.ReferalID,SdReservations.RateNameID,SdReservations.ReservationStatusID,SdReservations.DateCreated,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,SdReservations.DepositAmount,SdReservations.GroupName,SdReservations.VATRegNo,SdReservations.WebResNumber,SdReservations.Attention,SdReservations.Voucher,SdReservations.Remarks,SdReservations.ETA,SdReservations.ETD,SdReservations.DepositPercentage,SdReservations.SpecialColor,SdReservations.TempStorage,SdReservations.ColForeR,SdReservations.ColForeG,SdReservations.ColForeB,SdReservations.ColBackR,SdReservations.ColBackG,SdReservations.ColBackB,SdReservations.StartTime,SdReservations.EndTime,SdReservations.IsActive,SdReservations.Is24Hours,SdReservations.AgentAsked,SdReservations.GuestPays,SdReservations.IsConverted,SdReservations.IgnoreAuto,SdReservations.Account_ContactID,SdReservations.CancelDate,SdReservations.CancelReason,SdReservations.Cancel_UserID,SdReservations.NoMove,SdReservations.UserField1,SdReservations.UserField2,SdReservations.UserField3,SdReservations.MarketCategoryID,SdReservations.Conf_ReservationID,SdReservations.IsConfRoom,SdReservations.IsTentative,SdReservations.ConferenceTypeID,SdReservations.IsConference,SdReservations.CommRecalc,SdReservations.ConfDepositDate,SdReservations.ConfPaymentdate,SdReservations.ConfDepositAmount,SdReservations.ConfPaymentAmount,SdReservations.ConfDepositPercentage,SdReservations.ConfPaymentPercentage,SdReservations.IntChecked,SdReservations.DepositRecalc,SdReservations.Payment_ContactID,SdReservations.BalanceGuest,SdReservations.BalanceCompany,SdReservations.Responsible_UserID,SdReservations.WebGUIDno,SdReservations.WebGroupGUIDno,SdReservations.HoldExpire,SdReservations.DepositDateType,SdReservations.DepositAccType,SdReservations.DepositLessComm,SdReservations.DepositNoDays,SdReservations.ChargeMaster,SdReservations.ReservationReasonID,SdReservations.NoShow,SdReservations.AcceptPrice,SdReservations.CommissionRecalc,SdReservations.DepositDate,SdReservations.DisableMovingRooms,SdReservations.DisableADdates,SdReservations.CRSFolio,SdReservations.InternationalGroundHandler,SdReservations.LocalGroundHandler,SdReservations.PricePerdayChild1,SdReservations.PricePerdayChild2,SdReservations.PricePerdayChild3,SdReservations.PricePerdayExtraAdult,SdReservations.PricePerdaySingle,SdReservations.PricePerdayUnit,SdReservations.AccomodationTotal,SdReservations.Agent2_AccountID,SdReservations.CRS_GroupID,SdReservations.CRS_MustCancell,SdReservations.AutomateGroupCharges,SdReservations.PricePerDaySharing,SdReservations.CreatedBy,SdReservations.ChannelID,SdReservations.NoChargeChild1,SdReservations.NoChargeChild2,SdReservations.NoChargeChild3,SdReservations.NoChargeSingleAdult,SdReservations.NoChargeSharingAdult,SdReservations.NoChargeExtraAdult,SdReservations.NoChargeUnitPrice,SdReservations.DisableCancelRooms,SdReservations.DisableSplitRooms,SdReservations.DisableRemoveFromGroup,SdReservations.CreatedByPMS,SdReservations.POSBlock,SdReservations.CustomRateID,SdReservations.RateTotal,SdReservations.IntTourOperatorID,SdReservations.CreatedVersion,SdReservations.FromVenueID,SdReservations.OnlineCommissionPerc,SdReservations.OnlineCommissionAmount,SdReservations.OnlineDepositTotal,SdReservations.OnlineCommissionDeducted,SdReservations.FromOwnWebsite,SdReservations.SurveyManualControl,SdReservations.SurveyUploaded,SdReservations.CustomDeposit,SdReservations.ForceLongStayRule,SdReservations.ExcludeCommission,SdReservations.ReservationText3ID,SdReservations.CurrencyRate,SdReservations.CurrencyDateTime,SdReservations.Split_ReservationID,(SELECT R.ChargeMaster FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=SdReservations.Conf_ReservationID),SdReservations.keyCardCreated,SdReservations.ExcludeLocalPricePDF,SdReservations.AutoCancelDate,SdReservations.IsAutoCancel,SdReservations.HasVirtualCardPayment,SdReservations.VirtualCC,SdReservations.CurrencyNumber,SdReservations.VCCCardNumber,SdReservations.VCCSeriesCode,SdReservations.VCCExpireDate,SdReservations.VCCChargeStartDate,SdReservations.VCCChargeEndDate,SdReservations.VCCMaxAmount,SdReservations.VCCChargedAmount,SdReservations.ExcludeForeignPricePDF,SdReservations.CorrespondenceSentTotal,SdReservations.CCSeriesCode,SdReservations.CardType,SdReservations.EsdPostingStage,SdReservations.VCCDoNotRetry,SdReservations.VFMSBookingNumber,SdReservations.VFMSReceiptNumber,CAST(CASE WHEN " + AutoCancelReservations.BookedByEligibleSqlString("SdReservations") + " THEN 1 ELSE 0 END AS BIT) FROM SdReservations WITH (NOLOCK) ";
        }

        static string selectQueryString(int pResID)
        {
            return getQueryString() + " WHERE ReservationID=" + pResID;
        }

        /// <summary>
        /// The Guid is written inside quotes using its default text form, with hyphenated
        /// hexadecimal groups.
        /// </summary>
        static string selectQueryString(Guid pWebGUID)
        {
            return getQueryString() + " WHERE WebGUIDno='" + pWebGUID + "'";
        }

        /// <summary>
        /// IDs 4 and 8 yield "WHERE ReservationID IN (4,8)".
        /// </summary>
        static string selectQueryString(List<int> pResIDs)
        {
            return getQueryString() + " WHERE ReservationID IN (" + string.Join(",", pResIDs.Select(x => x.ToString()).ToArray()) + ")";
        }

        /// <summary>
        /// Returns the reservation's Conf_ReservationID, or -1 when no row is found. It uses the
        /// same handler ownership rule as GetGuestName, but creates the handler before the try
        /// block, so a failure to obtain one propagates unwrapped.
        /// </summary>
        public static async Task<int> GetConferenceID(int pReservationID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var resID = -1;
            var disposeDB = DB == null;
            if (disposeDB)
            {
                DB = DatabaseHandler.GetDatabaseHandler("");
            }

            try
            {
                var strQry = "SELECT Conf_ReservationID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pReservationID;
                DB.CreateCommand(strQry, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    // With a single-ID filter, at most one row is expected, and the loop keeps the
                    // value of the last row read.
                    while (await SQLdta.ReadAsync())
                    {
                        resID = await DB.SQLGetId(SQLdta, 0);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get reservationID", e);
            }
            finally
            {
                if (disposeDB)
                {
                    DB?.Dispose();
                }
            }
            return resID;
        }

        /// <summary>
        /// Returns the reservation's ReservationStatusID, or -1 when the reservation does not
        /// exist.
        /// </summary>
        public static async Task<int> GetReservationStatusID(int pResID)
        {
            var strQry = "SELECT ReservationStatusID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pResID;
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(strQry);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get Reservation Status ID", e);
            }
            return -1;
        }

        /// <summary>
        /// Sums Amount over the conference's transactions at the active venue, leaving out
        /// cancelled ones (Cancel_TransactionID set) and payments (PaymentTypeID set). Charges of
        /// 100.00 and 250.50 plus one payment row give 350.50. A confID of zero or below returns 0
        /// without a query.
        /// </summary>
        public static async Task<decimal> CalcChargesOnConference(int confID)
        {
            if (confID <= 0) return 0;
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    var strQry = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE Conf_ReservationID=" + confID + " AND VenueID=" + SdlCache.ActiveVenue.VenueID + " AND Cancel_TransactionID IS NULL AND PaymentTypeID IS NULL";
                    DB.CreateCommand(strQry);
                    var data = await DB.ExecuteScalar();
                    // SUM over no rows returns NULL, which arrives as DBNull.Value and falls
                    // through to 0. Any other value is unboxed as decimal, so the Amount column
                    // must come back as a decimal.
                    if (data != DBNull.Value)
                    {
                        return (decimal)data;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not calculate value", e);
            }
            return 0;
        }

        /// <summary>
        /// Returns a new array of twelve fixed codes on each call, so a caller that casts and
        /// changes it affects only its own copy.
        /// </summary>
        public static IEnumerable<string> GetPayFastExclusionCodes()
        {
            return new string[] { "04", "07", "12", "14", "15", "41", "43", "46", "57", "R0", "R1", "R3", };
        }

        /// <summary>
        /// Sets VCCDoNotRetry for one reservation and returns true when the row was updated. There
        /// is no try block, so database errors reach the caller unwrapped and unlogged, unlike most
        /// methods here.
        /// </summary>
        public static async Task<bool> UpdateReservationVCCDoNotRetry(int pReservationID, bool VCCDoNotRetry)
        {
            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand("UPDATE SdReservations SET VCCDoNotRetry = " + DatabaseHandler.SQLBoolean(VCCDoNotRetry) + " WHERE ReservationID = @ReservationID");
                DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
                var recAffected = await DB.ExecuteNonQuery();
                return (recAffected > 0);
            }
        }
    }
}
