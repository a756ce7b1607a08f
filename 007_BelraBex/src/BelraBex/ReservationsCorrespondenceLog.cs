/*
 * Records and reads back the emails sent for a reservation. AddCorrospondenceLog writes one
 * SdReservationCorrespondenceLog row per recipient address. Each row gets its own ID from
 * SdlSequence and shares the same user name, document name, method and body.
 * GetCorrespondenceLogList reads every row for a reservation back into models, splitting the
 * address column into a list and turning the method code into a label. Both methods log database
 * errors against the active venue before rethrowing them wrapped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data;
using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using System.Data.Common;

namespace BelraBex
{
    public class ReservationsCorrespondenceLog
    {

        public static async Task AddCorrospondenceLog(int pReservationID, int pUserID,string pDocName, CorrespondenceMethod pMethod,string pEmailBody, List<string> pEmails)
        {
            // Without a positive reservation ID and at least one address, the method writes
            // nothing and returns without error.
            if (pReservationID <= 0)
            {
                return;
            }
            if (pEmails == null || pEmails.Count<=0)
            {
                return;
            }

            // Opened outside the try so the finally block can dispose it whether the loop finishes
            // or throws. The same handler is reused for every insert.
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            try
            {
                // Looked up once and shared by every row written below.
                string userName = SdlUser.GetUserFirstLastName(pUserID);
                // Names longer than 149 characters are cut to their first 149. A null pDocName
                // throws here and surfaces as the wrapped exception.
                pDocName = pDocName.Substring(0, Math.Min(pDocName.Length, 149));

                foreach (var address in pEmails)
                {
                    // Each address takes its own sequence value before its insert runs. Rows
                    // already inserted for earlier addresses stay in place if a later one fails,
                    // because nothing here undoes them.
                    int LogEntryID = await SdlSequence.GetNextValue("SdReservationCorrespondenceLog");
                    string sql = @"INSERT INTO SdReservationCorrespondenceLog ( LogEntryID,ReservationID,UserID,UserName,DocumentName,SentToEmail,Method,EmailBody,SentDate) VALUES (" + LogEntryID + "," + pReservationID + "," + pUserID + ",@UserName,@DocumentName,@SentToEmail," + (int)pMethod + ",@EmailBody,@SentDate)";

                    DB.CreateCommand(sql);
                    DB.AddParameter("@UserName", DbType.String, (object)userName ?? DBNull.Value, ParameterDirection.Input);
                    DB.AddParameter("@DocumentName", DbType.String, (object)pDocName ?? DBNull.Value, ParameterDirection.Input);
                    DB.AddParameter("@SentToEmail", DbType.String, (object)address ?? DBNull.Value, ParameterDirection.Input);
                    DB.AddParameter("@EmailBody", DbType.String, (object)pEmailBody ?? DBNull.Value, ParameterDirection.Input);
                    DB.AddParameter("@SentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
                return;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ReservationCorrespondenceLogError, "Error adding reservation corrrespondence log ", ex);
                throw new Exception("Error adding reservation corrrespondence log", ex);
            }
            finally
            {
                DB?.Dispose();
            }
        }


        /// <summary>
        /// Returns every log row for the reservation in whatever order the database returns them,
        /// since the query has no ORDER BY. A reservation with no rows gives an empty list.
        /// </summary>
        public static async Task<List<ReservationsCorrespondenceLogModel>> GetCorrespondenceLogList(int pReservationID)
        {
            List<ReservationsCorrespondenceLogModel> logs = new List<ReservationsCorrespondenceLogModel>();
            try
            {
                string sql = "SELECT LogEntryID,ReservationID,UserID,UserName,DocumentName,SentToEmail,Method,EmailBody,SentDate FROM SdReservationCorrespondenceLog WITH (NOLOCK) WHERE ReservationID =" + pReservationID;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            ReservationsCorrespondenceLogModel log = new ReservationsCorrespondenceLogModel();
                            log.LogEntryID= await DB.SQLGetId(SQLdta, 0);
                            log.ReservationID= await DB.SQLGetId(SQLdta, 1);
                            log.UserID = await DB.SQLGetId(SQLdta, 2);
                            log.UserName = await DB.SQLGetString(SQLdta, 3);
                            log.DocumentName = await DB.SQLGetString(SQLdta, 4);

                            // The address column is split on commas into SentToEmail, which the
                            // model must already have initialised; the raw text is also kept in
                            // SentToEmailStr. For example, "one,two" adds two entries.
                            if (!string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, 5)))
                            {
                                foreach (var item in (await DB.SQLGetString(SQLdta, 5)).Split(','))
                                {
                                    log.SentToEmail.Add(item);
                                }
                            }

                            log.Method= await DB.SQLGetId(SQLdta, 6);
                            // Codes other than Automatic and Manual leave MethodStr at whatever
                            // default the model sets.
                            if (log.Method == (int)CorrespondenceMethod.Automatic)
                            {
                                log.MethodStr = "Automatic";
                            }
                            else if (log.Method == (int)CorrespondenceMethod.Manual)
                            {
                                log.MethodStr = "Manual";
                            }
                            log.EmailBody = await DB.SQLGetString(SQLdta, 7);
                            log.SentDate= await DB.SQLGetDateTime(SQLdta, 8);

                            log.SentToEmailStr = await DB.SQLGetString(SQLdta, 5);

                            logs.Add(log);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Database, "Error getting reservation corrrespondence logs",ex);
                throw new Exception("Error getting reservation corrrespondence logs", ex);
            }

            return logs;
        }

    }
}
