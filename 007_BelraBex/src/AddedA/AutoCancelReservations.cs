/*
 * Loads and saves the venue's single auto-cancel settings row and runs the sweep.
 * DoAutoCancelReservations reads every active, provisional, auto-cancel reservation not booked
 * through a channel, with its due date and guest details. For each one, it cancels the reservation
 * once the date has come, or sends the one-time warning once the date is within WarningDays.
 * notify turns the chosen template into an e-mail and/or SMS. Save sets
 * SdVenues.AutoCancelReservations and the cached venue flag that the sweep checks first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Utilities;
using Logging;
using Wrapper;

namespace BelraBex
{
    /// <summary>
    /// Automatic cancellation of provisional reservations that were not confirmed in time. The venue's settings (one row,
    /// SdlAutoCancelReservations) say when a reservation flagged IsAutoCancel falls due: CancelDays after it was made
    /// (ByCreatedDate) or CancelDays before arrival; the guest is warned WarningDays before that date and told when the
    /// reservation is cancelled, by e-mail and/or SMS. SdVenues.AutoCancelReservations switches it on.
    /// </summary>
    public static class AutoCancelReservations
    {
        /// <summary>
        /// Only the row with the lowest AutoCancelID is read, and Save updates that same row.
        /// </summary>
        const string SELECT_SETTINGS = "SELECT TOP 1 AutoCancelID,ByCreatedDate,WarningDays,WarningSMS,WarningSubject,WarningMessage,WarningEmail," +
                                       "CancelDays,CancelSMS,CancelSubject,CancelMessage,CancelEmail FROM SdlAutoCancelReservations WITH (NOLOCK) ORDER BY AutoCancelID";

        /// <summary>The venue's auto-cancel settings (the defaults when none were saved yet).</summary>
        public static async Task<AutoCancelReservationsModel> Load(IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            // This model is returned with Saved false when the table is empty or the read fails;
            // callers tell a stored row from the defaults by Saved.
            var model = new AutoCancelReservationsModel();
            IDatabase DB = pDB;
            // A handler passed in belongs to the caller and is left open, so Load can run inside
            // the caller's pDBTran; only a handler created here is disposed.
            bool dispose = DB == null;
            try
            {
                if (DB == null)
                    DB = DatabaseHandler.GetDatabaseHandler();

                DB.CreateCommand(SELECT_SETTINGS, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        model.AutoCancelID = await DB.SQLGetId(SQLdta, 0);
                        model.ByCreatedDate = await DB.SQLGetBoolean(SQLdta, 1);
                        model.WarningDays = await DB.SQLGetId(SQLdta, 2);
                        model.WarningSMS = await DB.SQLGetBoolean(SQLdta, 3);
                        model.WarningSubject = await DB.SQLGetString(SQLdta, 4);
                        model.WarningMessage = await DB.SQLGetString(SQLdta, 5);
                        model.WarningEmail = await DB.SQLGetBoolean(SQLdta, 6);
                        model.CancelDays = await DB.SQLGetId(SQLdta, 7);
                        model.CancelSMS = await DB.SQLGetBoolean(SQLdta, 8);
                        model.CancelSubject = await DB.SQLGetString(SQLdta, 9);
                        model.CancelMessage = await DB.SQLGetString(SQLdta, 10);
                        model.CancelEmail = await DB.SQLGetBoolean(SQLdta, 11);
                        // Negative day counts are read as 0. This keeps the offsets that
                        // DoAutoCancelReservations pastes after a minus sign non-negative, so "-"
                        // and a negative number never join into "--", which SQL Server reads as
                        // the start of a comment.
                        if (model.WarningDays < 0) model.WarningDays = 0;
                        if (model.CancelDays < 0) model.CancelDays = 0;
                        model.Saved = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Read errors are logged and not thrown, so the caller gets the defaults.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DB, "AutoCancelReservations.Load", ex);
            }
            finally
            {
                if (dispose)
                    DB?.Dispose();
            }

            return model;
        }

        /// <summary>Saves the settings and switches auto-cancel on or off for the venue (SdVenues.AutoCancelReservations).</summary>
        public static async Task<AutoCancelReservationsModel> Save(AutoCancelReservationsModel pModel, bool pAutoCancelActivated)
        {
            // A null model gives null. Otherwise the same model comes back, with Saved telling
            // whether both writes went through.
            if (pModel == null)
                return null;

            pModel.Saved = false;
            try
            {
                // The stored row decides between insert and update. When a row exists, a model
                // without an ID takes the stored ID so the UPDATE hits that row; when none exists,
                // a new ID is drawn from the table's sequence.
                var existing = await Load();
                if (existing.Saved && pModel.AutoCancelID <= 0)
                    pModel.AutoCancelID = existing.AutoCancelID;

                bool isNew = !existing.Saved;
                if (isNew && pModel.AutoCancelID <= 0)
                    pModel.AutoCancelID = await SdlSequence.GetNextValue("SdlAutoCancelReservations");

                string sql = isNew
                    ? "INSERT INTO SdlAutoCancelReservations (AutoCancelID,ByCreatedDate,WarningDays,WarningSMS,WarningSubject,WarningMessage,WarningEmail,CancelDays,CancelSMS,CancelSubject,CancelMessage,CancelEmail)" +
                      " VALUES (@AutoCancelID,@ByCreatedDate,@WarningDays,@WarningSMS,@WarningSubject,@WarningMessage,@WarningEmail,@CancelDays,@CancelSMS,@CancelSubject,@CancelMessage,@CancelEmail)"
                    : "UPDATE SdlAutoCancelReservations SET ByCreatedDate=@ByCreatedDate,WarningDays=@WarningDays,WarningSMS=@WarningSMS,WarningSubject=@WarningSubject," +
                      "WarningMessage=@WarningMessage,WarningEmail=@WarningEmail,CancelDays=@CancelDays,CancelSMS=@CancelSMS,CancelSubject=@CancelSubject," +
                      "CancelMessage=@CancelMessage,CancelEmail=@CancelEmail WHERE AutoCancelID=@AutoCancelID";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@AutoCancelID", DbType.Int32, pModel.AutoCancelID, ParameterDirection.Input);
                    DB.AddParameter("@ByCreatedDate", DbType.Boolean, pModel.ByCreatedDate, ParameterDirection.Input);
                    // Negative day counts are stored as 0, matching how Load reads them.
                    DB.AddParameter("@WarningDays", DbType.Int32, Math.Max(0, pModel.WarningDays), ParameterDirection.Input);
                    DB.AddParameter("@WarningSMS", DbType.Boolean, pModel.WarningSMS, ParameterDirection.Input);
                    // Null texts are stored as empty strings.
                    DB.AddParameter("@WarningSubject", DbType.String, pModel.WarningSubject ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@WarningMessage", DbType.String, pModel.WarningMessage ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@WarningEmail", DbType.Boolean, pModel.WarningEmail, ParameterDirection.Input);
                    DB.AddParameter("@CancelDays", DbType.Int32, Math.Max(0, pModel.CancelDays), ParameterDirection.Input);
                    DB.AddParameter("@CancelSMS", DbType.Boolean, pModel.CancelSMS, ParameterDirection.Input);
                    DB.AddParameter("@CancelSubject", DbType.String, pModel.CancelSubject ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@CancelMessage", DbType.String, pModel.CancelMessage ?? string.Empty, ParameterDirection.Input);
                    DB.AddParameter("@CancelEmail", DbType.Boolean, pModel.CancelEmail, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Sets the flag on every venue row with a positive VenueID. This write and the
                    // settings write share a connection but no transaction.
                    DB.CreateCommand("UPDATE SdVenues SET AutoCancelReservations=" + DatabaseHandler.SQLBoolean(pAutoCancelActivated) + " WHERE VenueID>0");
                    await DB.ExecuteNonQuery();
                }

                // The cached flag changes only after both writes succeed; DoAutoCancelReservations
                // reads this cached flag, not the table.
                SdlCache.ActiveVenue.AutoCancelReservations = pAutoCancelActivated;
                pModel.Saved = true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DB, "AutoCancelReservations.Save", ex);
            }

            return pModel;
        }

        /// <summary>
        /// A reservation's AutoCancelDate holds no date: NULL (read as DateTime.MaxValue or the minimum) or SQL Server's
        /// last day (CancelAutoCancelDate stores DateTime.MaxValue, which reads back as 9999-12-31 23:59:59.997).
        /// </summary>
        public static bool IsAutoCancelDateUnset(DateTime pAutoCancelDate)
        {
            // For example, 9999-12-31 23:59:59.997 and DateTime.MaxValue both have Year 9999, and
            // DateTime.MinValue and 1753-01-01 fall at or below SqlDateTime.MinValue. Any of these
            // reads as unset.
            return pAutoCancelDate.Year >= 9999 || pAutoCancelDate <= SqlDateTime.MinValue.Value;
        }

        /// <summary>
        /// SQL condition on a reservation row (table or alias pTable) that is true when who booked it lets it be cancelled
        /// automatically: bookings taken by the venue or its own website, not those from a channel (OTA / channel manager),
        /// which hold their own guarantee and cancellation rules.
        /// </summary>
        public static string BookedByEligibleSqlString(string pTable)
        {
            // For example, "R" gives "(ISNULL(R.ChannelID,0)<=0)", so a NULL or zero ChannelID
            // qualifies and any positive ChannelID is left out.
            return "(ISNULL(" + pTable + ".ChannelID,0)<=0)";
        }

        /// <summary>
        /// Warns the guests of provisional reservations that fall due within WarningDays (once each), and cancels those
        /// whose auto-cancel date has come.
        /// </summary>
        public static async Task DoAutoCancelReservations()
        {
            // Nothing runs unless the cached venue flag is on.
            if (!SdlCache.ActiveVenue.AutoCancelReservations)
                return;

            var settings = await Load();
            // Due dates are compared as dates only, against today's date from
            // Methods.GetCurrentDate.
            DateTime today = Methods.GetCurrentDate().Date;
            // Candidates are collected first and handled only after the reader and its connection
            // are closed, so cancelling and notifying never run while the reader is open.
            var due = new List<(int ReservationID, DateTime AutoCancelDate, bool WarningSent, string Name, string Email, string Mobile)>();

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // For example, with ByCreatedDate and CancelDays 3, a reservation made on the
                    // 10th falls due on the 13th. Otherwise, with CancelDays 5 and arrival on the
                    // 20th, it falls due on the 15th.
                    string dueDate = settings.ByCreatedDate
                        ? "DATEADD(DAY," + settings.CancelDays + ",R.DateCreated)"
                        : "DATEADD(DAY,-" + settings.CancelDays + ",R.DateArrival)";
                    // A stored AutoCancelDate wins over the computed date, which only fills in
                    // where the column is NULL.
                    DB.CreateCommand("SELECT R.ReservationID,ISNULL(R.AutoCancelDate," + dueDate + ") AS CancelOn," +
                                     "(SELECT TOP 1 RD.AutoCancelWarningSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID)," +
                                     "C.FirstName,C.LastName,C.EmailAddress,C.TelNumberCell" +
                                     " FROM SdReservations R WITH (NOLOCK) LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID=R.ContactID" +
                                     " WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                     " AND R.IsAutoCancel=" + DatabaseHandler.SQLBoolean(true) +
                                     " AND R.ReservationStatusID=" + (int)ReservationStatusConsts.Provisional +
                                     " AND " + BookedByEligibleSqlString("R"));
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int resID = await DB.SQLGetId(SQLdta, 0);
                            DateTime cancelOn = await DB.SQLGetDateTime(SQLdta, 1);
                            // Dates that read as unset are skipped, which covers a stored
                            // AutoCancelDate of the maximum date.
                            if (IsAutoCancelDateUnset(cancelOn))
                                continue;
                            // The warning flag comes from one ReservationDocuments row of the
                            // reservation, picked by TOP 1 without any ordering.
                            bool warned = await DB.SQLGetBoolean(SQLdta, 2);
                            // Trim drops the joining space when the first or last name is empty.
                            string name = ((await DB.SQLGetString(SQLdta, 3)) + " " + (await DB.SQLGetString(SQLdta, 4))).Trim();
                            // Only the date part is kept, so the time of day of a due date plays
                            // no part in the comparisons below.
                            due.Add((resID, cancelOn.Date, warned, name, await DB.SQLGetString(SQLdta, 5), await DB.SQLGetString(SQLdta, 6)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed read aborts the whole run, so nothing is cancelled or sent.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DB, "AutoCancelReservations.DoAutoCancelReservations", ex);
                return;
            }

            // Cancellations and messages are recorded under the venue's interface user.
            int userID = SdlCache.ActiveVenue.InterfaceUserID;
            foreach (var res in due)
            {
                // Each reservation has its own try, so one failure is logged and the others still
                // run.
                try
                {
                    // For example, a reservation due on the 15th is cancelled on any run from the
                    // 15th on. The cancel message goes only when CancelResAndTrans reports
                    // success.
                    if (res.AutoCancelDate <= today)
                    {
                        string reason = "Automatically cancelled: not confirmed by " + res.AutoCancelDate.ToString("dd/MM/yyyy");
                        if (await SdhReservation.CancelResAndTrans(res.ReservationID, false, reason, reason, userID))
                            await notify(res.ReservationID, res.Name, res.Email, res.Mobile, settings.CancelEmail, settings.CancelSMS,
                                settings.CancelSubject, settings.CancelMessage, res.AutoCancelDate, userID);
                    }
                    else if (!res.WarningSent && res.AutoCancelDate.AddDays(-settings.WarningDays) <= today)
                    {
                        // With WarningDays 2 and a due date of the 15th, the warning goes on the
                        // first run from the 13th, unless it was sent before. On the 15th itself
                        // the cancel branch takes over instead.
                        await notify(res.ReservationID, res.Name, res.Email, res.Mobile, settings.WarningEmail, settings.WarningSMS,
                            settings.WarningSubject, settings.WarningMessage, res.AutoCancelDate, userID);
                        // The flag is set only after notify returns, so a notify that throws
                        // leaves it unset and the warning is tried again on the next run. A failed
                        // e-mail is only logged inside notify, so it still counts as sent.
                        await ReservationDocuments.SetAutoCancelSent(res.ReservationID);
                    }
                }
                catch (Exception ex)
                {
                    // Logged as an error; the loop moves on to the next reservation.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Auto cancel of reservation #" + res.ReservationID, ex);
                }
            }
        }

        /// <summary>
        /// Sends one message built from a template. An empty template sends nothing at all.
        /// Otherwise it goes by e-mail when pByEmail is set and an address exists, and by SMS when
        /// pBySMS is set and a mobile number exists.
        /// </summary>
        static async Task notify(int pReservationID, string pName, string pEmail, string pMobile, bool pByEmail, bool pBySMS,
            string pSubject, string pMessage, DateTime pCancelDate, int pUserID)
        {
            if (string.IsNullOrEmpty(pMessage))
                return;

            // Each placeholder is replaced wherever it appears: [ReservationID] for reservation 42
            // gives "42", and [CancelDate] is written as dd/MM/yyyy. The same text serves both the
            // e-mail and the SMS.
            string text = pMessage.Replace("[GuestName]", pName).Replace("[ReservationID]", pReservationID.ToString())
                                  .Replace("[CancelDate]", pCancelDate.ToString("dd/MM/yyyy")).Replace("[VenueName]", SdlCache.ActiveVenue.Name);

            if (pByEmail && !string.IsNullOrEmpty(pEmail))
            {
                OnlineMailModel.MailAttributes mail = new OnlineMailModel.MailAttributes();
                mail.ToAddresses.Add(new OnlineMailModel.Address() { EmailAddress = pEmail, Name = pName });
                mail.IsBodyHtml = true;
                // An empty subject falls back to the venue name followed by "reservation #" and
                // the ID.
                mail.Subject = string.IsNullOrEmpty(pSubject) ? SdlCache.ActiveVenue.Name + " reservation #" + pReservationID : pSubject;
                // The body is sent as HTML, so newlines become <br/> tags to keep the line breaks.
                mail.Body = text.Replace("\n", "<br/>");
                mail.Sender = new OnlineMailModel.Address() { Name = SdlCache.ActiveVenue.Name, EmailAddress = SdlCache.ActiveVenue.EmailManager };
                mail.VenueID = SdlCache.ActiveVenue.VenueID;
                var response = await new CommunicationWrapper(APIs.PMS2Web).PostAsync<OnlineMailModel.SendResponse>("/Utility/SendEmail", mail);
                // A failed send is logged with the service's error message and is not retried.
                if (!response.Success)
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "Auto cancel e-mail for reservation #" + pReservationID + ": " + response.ErrorMessage);
            }

            if (pBySMS && !string.IsNullOrEmpty(pMobile))
            {
                // recipientField starts empty; the guest's name and mobile number are passed to
                // SendSMS separately.
                var sms = new SMSModel()
                {
                    customerIDField = "Lordalia CRM",
                    senderNameField = SdlCache.ActiveVenue.Name,
                    senderEMailField = SdlCache.ActiveVenue.EmailManager,
                    senderIDField = "",
                    sMSCIDField = "",
                    appNameField = "Lordalia CRM",
                    appVersionField = "1.0",
                    appBuildField = "199",
                    typeField = 0,
                    dataHeaderField = "",
                    dataEncodingField = "A",
                    dataClassField = "1",
                    tTLField = 6,
                    dataField = text,
                    recipientField = new List<SMSModel.RecipientModel>()
                };
                await GuestOnlineAccount.SendSMS(sms, pUserID, pName, pMobile);
            }
        }
    }
}
