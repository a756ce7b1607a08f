/*
 * Reads and writes a venue's online-ordering configuration, which is held in two tables. One
 * settings row sits in OnlineOrderingSetup, with its supported areas, and one weekly opening-hours
 * row sits in OnlineOrderingOperatingHours. The loads read only the first row returned, fill a
 * model by column ordinal, and on error log and return whatever was filled so far. Saving the
 * settings updates or inserts depending on the model's setup ID, and writes the settings row and
 * the supported areas inside one transaction. IsActiveOnline combines both loads with a device
 * authorisation check to tell a caller whether ordering is open right now, and two helpers build
 * terminal and employee lists for selection controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;

namespace BelraBex
{
    public class OnlineOrderingSetup
    {
        /// <summary>
        /// Thin entry point that awaits Load and hands back its model unchanged, including the
        /// supported areas that Load fetches when a setup row exists.
        /// </summary>
        public static async Task<OnlineOrderingSetupModel> LoadOnlineOrderingExistingSettings()
        {
            return await Load();
        }

        public static async Task<OnlineOrderingOperatingHoursModel> LoadExistingOperatingHours()
        {
            // The model is created before the try, so the caller gets an object back even when the
            // table has no row or a read fails partway through the columns.
            var model = new OnlineOrderingOperatingHoursModel();
            // Column ordinals follow this list, three per day starting with Monday: from-time,
            // to-time, closed flag. Wednesday, the third day, therefore sits at ordinals 6, 7 and
            // 8, and Sunday at 18, 19 and 20. Reordering the SELECT means renumbering every read
            // below.
            const string SQLStr = "SELECT  S.MonFromTime ,S.MonToTime,S.MonClosed,S.TueFromTime,S.TueToTime,S.TueClosed,S.WedFromTime,S.WedToTime,S.WedClosed,S.ThurFromTime,S.ThurToTime,S.ThurClosed,S.FriFromTime,S.FriToTime,S.FriClosed,S.SatFromTime,S.SatToTime,S.SatClosed,S.SunFromTime,S.SunToTime,S.SunClosed FROM OnlineOrderingOperatingHours AS S WITH (NOLOCK)";
            try
            {
                // Each method takes its own handler from DatabaseHandler.GetDatabaseHandler and
                // disposes it when the using block ends.
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLStr);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta.HasRows)
                        {
                            // Only the first row is read and any further rows are ignored, so the
                            // table is treated as holding a single weekly schedule.
                            if (await SQLdta.ReadAsync())
                            {
                                // Times stay as the strings stored in the table. They are only
                                // parsed later, by getDateTimeForToday, when IsActiveOnline builds
                                // today's window.
                                model.MonFromTime = await DB.SQLGetString(SQLdta, 0);
                                model.MonToTime = await DB.SQLGetString(SQLdta, 1);
                                model.MonClosed = await DB.SQLGetBoolean(SQLdta, 2);

                                model.TueFromTime = await DB.SQLGetString(SQLdta, 3);
                                model.TueToTime = await DB.SQLGetString(SQLdta, 4);
                                model.TueClosed = await DB.SQLGetBoolean(SQLdta, 5);

                                model.WedFromTime = await DB.SQLGetString(SQLdta, 6);
                                model.WedToTime = await DB.SQLGetString(SQLdta, 7);
                                model.WedClosed = await DB.SQLGetBoolean(SQLdta, 8);

                                model.ThurFromTime = await DB.SQLGetString(SQLdta, 9);
                                model.ThurToTime = await DB.SQLGetString(SQLdta, 10);
                                model.ThurClosed = await DB.SQLGetBoolean(SQLdta, 11);

                                model.FriFromTime = await DB.SQLGetString(SQLdta, 12);
                                model.FriToTime = await DB.SQLGetString(SQLdta, 13);
                                model.FriClosed = await DB.SQLGetBoolean(SQLdta, 14);

                                model.SatFromTime = await DB.SQLGetString(SQLdta, 15);
                                model.SatToTime = await DB.SQLGetString(SQLdta, 16);
                                model.SatClosed = await DB.SQLGetBoolean(SQLdta, 17);


                                model.SunFromTime = await DB.SQLGetString(SQLdta, 18);
                                model.SunToTime = await DB.SQLGetString(SQLdta, 19);
                                model.SunClosed = await DB.SQLGetBoolean(SQLdta, 20);

                            }

                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // The error is logged and swallowed, so a caller such as IsActiveOnline receives
                // the model as filled so far and cannot tell a failed read from an empty table.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex, false);
            }
            return model;
        }

        /// <summary>
        /// Reads the single online-ordering settings row. If a stored row with a positive ID was
        /// read, it then also loads that setup's supported areas.
        /// </summary>
        public static async Task<OnlineOrderingSetupModel> Load()
        {
            // Ordinals 0 to 25 follow this column order. OnlineOrderingSetupID sits at ordinal 15
            // rather than first, so any change to the list must be matched in the reads below.
            const string SQLStr = "SELECT  S.SupportsDelivery,S.DeliveryFee,S.SupportsCollection,S.TerminalID,S.RateNameID,S.ResponsibleEmpID,S.SMSNotificationNumber,S.OnlineOrderingActive,S.OnlinePayment,S.CardOnDelivery,S.CashOnDelivery,S.PaymentOnCollection,S.DeliveryOrderMessage,S.CollectionOrderMessage,S.VenueClosedMessage,S.OnlineOrderingSetupID,S.EmailNotificationAddress,S.SMSNotificationDetailed,S.DisplayName,S.GroupID,S.DisplayTip,S.ImageID,S.Other,S.MainScreenOption,S.CustomerDetailsOption,S.BackGroundImageID FROM OnlineOrderingSetup AS S WITH (NOLOCK)";
            var model = new OnlineOrderingSetupModel();
            try
            {
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLStr);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta.HasRows)
                        {
                            // Only the first returned row fills the model.
                            if (await SQLdta.ReadAsync())
                            {
                                model.SupportsDelivery = await DB.SQLGetBoolean(SQLdta, 0);
                                model.DeliveryFee = await DB.SQLGetDecimal(SQLdta, 1);
                                model.SupportsCollection = await DB.SQLGetBoolean(SQLdta, 2);
                                // IDs go through DB.SQLGetId, flags through SQLGetBoolean, text
                                // through SQLGetString and the fee through SQLGetDecimal. Each
                                // field's reader must match the type of its column.
                                model.TerminalID = await DB.SQLGetId(SQLdta, 3);
                                model.RateNameID = await DB.SQLGetId(SQLdta, 4);
                                model.ResponsibleEmpID = await DB.SQLGetId(SQLdta, 5);
                                model.SMSNotificationNumber = await DB.SQLGetString(SQLdta, 6);
                                model.OnlineOrderingActive = await DB.SQLGetBoolean(SQLdta, 7);
                                model.OnlinePayment = await DB.SQLGetBoolean(SQLdta, 8);
                                model.CardOnDelivery = await DB.SQLGetBoolean(SQLdta, 9);
                                model.CashOnDelivery = await DB.SQLGetBoolean(SQLdta, 10);
                                model.PaymentOnCollection = await DB.SQLGetBoolean(SQLdta, 11);
                                model.DeliveryOrderMessage = await DB.SQLGetString(SQLdta, 12);
                                model.CollectionOrderMessage = await DB.SQLGetString(SQLdta, 13);
                                model.VenueClosedMessage = await DB.SQLGetString(SQLdta, 14);
                                model.OnlineOrderingSetupID = await DB.SQLGetId(SQLdta, 15);
                                model.EmailNotificationAddress = await DB.SQLGetString(SQLdta, 16);
                                model.SMSNotificationDetailed = await DB.SQLGetBoolean(SQLdta, 17);
                                model.DisplayName = await DB.SQLGetString(SQLdta, 18);
                                model.GroupID = await DB.SQLGetId(SQLdta, 19);
                                model.DisplayTip = await DB.SQLGetBoolean(SQLdta, 20);
                                model.ImageID = await DB.SQLGetId(SQLdta, 21);
                                model.Other = await DB.SQLGetBoolean(SQLdta, 22);
                                model.MainScreenOption = await DB.SQLGetBoolean(SQLdta, 23);
                                model.CustomerDetailsOption = await DB.SQLGetBoolean(SQLdta, 24);
                                model.BackGroundImageID = await DB.SQLGetId(SQLdta, 25);
                            }
                        }
                    }
                }

                // A positive ID marks that a stored row was read. Otherwise the supported areas
                // are left as the new model holds them, and no second query is made.
                if (model.OnlineOrderingSetupID > 0)
                {
                    model.SupportedAreas = await OnlineOrderingSupportedAreas.Load();
                }


            }
            catch (Exception Ex)
            {
                // Any failure, including one raised while loading the supported areas, is logged,
                // and the model is returned as filled up to that point.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex, false);
            }
            return model;
        }

        /// <summary>
        /// Routes on the model's ID. A positive OnlineOrderingSetupID updates the existing row, and
        /// zero or less inserts a new one. Both paths log and rethrow on failure, leaving the
        /// boolean result to Save.
        /// </summary>
        private static async Task<bool> save(OnlineOrderingSetupModel pModel)
        {
            if (pModel.OnlineOrderingSetupID > 0)
            {
                return await updateOnlineSetup(pModel);
            }

            return await insertOnlineSetup(pModel);
        }



        public static async Task<bool> Save(OnlineOrderingSetupModel pModel)
        {
            // Saved is cleared first, so a thrown exception leaves it false rather than holding
            // the outcome of an earlier save on the same model.
            pModel.Saved = false;
            try
            {
                // The private save picks update or insert; whichever runs sets pModel.Saved
                // itself, and the result is stored again here.
                pModel.Saved = await save(pModel);
            }
            catch (Exception Ex)
            {
                // The update and insert paths already log before rethrowing, so one failure
                // produces two log entries. Here the exception is swallowed and false is returned.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex, false);
            }
            return pModel.Saved;
        }

        /// <summary>
        /// Updates the settings columns. When at least one row changed, it then saves the supported
        /// areas on the same handler and transaction, so both are committed together.
        /// </summary>
        private static async Task<bool> updateOnlineSetup(OnlineOrderingSetupModel pModel)
        {
            pModel.Saved = false;

            // Flags and IDs are placed into the text in their .NET string form, so a true flag
            // becomes 'True' inside quotes. The free-text fields and SMSNotificationDetailed go
            // through parameters instead. The statement has no WHERE clause, so it applies to
            // every row of OnlineOrderingSetup.
            string SQLstr = "UPDATE OnlineOrderingSetup SET " +
                   " SupportsDelivery ='" + pModel.SupportsDelivery + "'," +
                   "DeliveryFee ='" + pModel.DeliveryFee + "'," +
                   "SupportsCollection ='" + pModel.SupportsCollection + "'," +
                   "TerminalID ='" + pModel.TerminalID + "'," +
                   "RateNameID ='" + pModel.RateNameID + "'," +
                   "ResponsibleEmpID ='" + pModel.ResponsibleEmpID + "'," +
                   "SMSNotificationNumber = @SMSNotificationNumber," +
                   "OnlineOrderingActive ='" + pModel.OnlineOrderingActive + "'," +
                   "OnlinePayment ='" + pModel.OnlinePayment + "'," +
                   "CardOnDelivery ='" + pModel.CardOnDelivery + "'," +
                   "CashOnDelivery ='" + pModel.CashOnDelivery + "'," +
                   "PaymentOnCollection ='" + pModel.PaymentOnCollection + "'," +
                   "DeliveryOrderMessage = @DeliveryOrderMessage," +
                   "CollectionOrderMessage = @CollectionOrderMessage," +
                   "VenueClosedMessage = @VenueClosedMessage," +
                   "EmailNotificationAddress = @EmailNotificationAddress," +
                   "SMSNotificationDetailed = @SMSNotificationDetailed," +
                   "DisplayName = @DisplayName," +
                    "GroupID ='" + pModel.GroupID + "'," +
                    "DisplayTip='" + pModel.DisplayTip + "'," +
                    "Other='" + pModel.Other + "'," +
                     "MainScreenOption='" + pModel.MainScreenOption + "'," +
                    "CustomerDetailsOption='" + pModel.CustomerDetailsOption + "'" +
               "" + "";
            // The handler and transaction are created outside the try, so the finally block can
            // dispose both however the command ends.
            var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                DB.CreateCommand(SQLstr, dbTran);

                // The four message fields fall back to an empty string when null.
                // EmailNotificationAddress and DisplayName are passed exactly as the model holds
                // them.
                DB.AddParameter("@SMSNotificationNumber", DbType.String, pModel.SMSNotificationNumber ?? string.Empty, ParameterDirection.Input);
                DB.AddParameter("@DeliveryOrderMessage", DbType.String, pModel.DeliveryOrderMessage ?? string.Empty, ParameterDirection.Input);
                DB.AddParameter("@CollectionOrderMessage", DbType.String, pModel.CollectionOrderMessage ?? string.Empty, ParameterDirection.Input);
                DB.AddParameter("@VenueClosedMessage", DbType.String, pModel.VenueClosedMessage ?? string.Empty, ParameterDirection.Input);
                DB.AddParameter("@EmailNotificationAddress", DbType.String, pModel.EmailNotificationAddress, ParameterDirection.Input);
                DB.AddParameter("@SMSNotificationDetailed", DbType.Boolean, pModel.SMSNotificationDetailed, ParameterDirection.Input);
                DB.AddParameter("@DisplayName", DbType.String, pModel.DisplayName, ParameterDirection.Input);



                // Saved is true only when the update touched at least one row. With an empty table
                // it stays false, and the supported areas are not written.
                pModel.Saved = await DB.ExecuteNonQuery() > 0;

                if (pModel.Saved)
                {
                    // The supported areas are written through the same handler and transaction. A
                    // failure there reaches the catch below and rolls back the settings update as
                    // well.
                    pModel.SupportedAreas = await OnlineOrderingSupportedAreas.Save(pModel.SupportedAreas, DB, dbTran);
                }
                // Commit runs whether or not any row changed.
                dbTran.Commit();
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, @"Could not Update OnlineOrderingSetupID", Ex, false);
                // Rollback is attempted only while the transaction is still bound to a connection.
                // The wrapped exception then carries the setup ID up to Save.
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception(@"Could not Update OnlineOrderingSetupID " + pModel.OnlineOrderingSetupID.ToString(), Ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            return pModel.Saved;
        }

        /// <summary>
        /// Inserts a new settings row. When the insert reports an affected row, it saves the
        /// supported areas in the same transaction before committing.
        /// </summary>
        private static async Task<bool> insertOnlineSetup(OnlineOrderingSetupModel pModel)
        {
            pModel.Saved = false;
            // Flags are formatted by DatabaseHandler.SQLBoolean and IDs by DBUtils.SQLSetIdStr
            // before being placed in the text. The text fields, SMSNotificationDetailed and
            // GroupID are bound as parameters. The column list and the value list must stay in the
            // same order, with 23 entries each.
            string SQLStr = "INSERT INTO OnlineOrderingSetup (SupportsDelivery,DeliveryFee,SupportsCollection,TerminalID,RateNameID,ResponsibleEmpID,SMSNotificationNumber,OnlineOrderingActive,OnlinePayment,CardOnDelivery,CashOnDelivery,PaymentOnCollection,DeliveryOrderMessage,CollectionOrderMessage,VenueClosedMessage,EmailNotificationAddress,SMSNotificationDetailed,DisplayName,GroupID,DisplayTip,Other,MainScreenOption,CustomerDetailsOption) VALUES(" +
                            DatabaseHandler.SQLBoolean(pModel.SupportsDelivery) + "," +
                            "'" + pModel.DeliveryFee + "'," +
                            "'" + DatabaseHandler.SQLBoolean(pModel.SupportsCollection) + "'," +
                            "'" + DBUtils.SQLSetIdStr(pModel.TerminalID) + "'," +
                            "'" + DBUtils.SQLSetIdStr(pModel.RateNameID) + "'," +
                            "'" + DBUtils.SQLSetIdStr(pModel.ResponsibleEmpID) + "'," +
                            "@SMSNotificationNumber," +
                            "'" + DatabaseHandler.SQLBoolean(pModel.OnlineOrderingActive) + "'," +
                            "'" + DatabaseHandler.SQLBoolean(pModel.OnlinePayment) + "'," +
                            "'" + DatabaseHandler.SQLBoolean(pModel.CardOnDelivery) + "'," +
                            "'" + DatabaseHandler.SQLBoolean(pModel.CashOnDelivery) + "'," +
                            "'" + DatabaseHandler.SQLBoolean(pModel.PaymentOnCollection) + "'," +
                            "@DeliveryOrderMessage," +
                            "@CollectionOrderMessage," +
                            "@VenueClosedMessage," +
                            "@EmailNotificationAddress," +
                            "@SMSNotificationDetailed," +
                            "@DisplayName," +
                            "@GroupID," +
                            "'" + DatabaseHandler.SQLBoolean(pModel.DisplayTip) + "'," +
                            "'" + DatabaseHandler.SQLBoolean(pModel.Other) + "'," +
                            "'" + DatabaseHandler.SQLBoolean(pModel.MainScreenOption) + "'," +
                            "'" + DatabaseHandler.SQLBoolean(pModel.CustomerDetailsOption) + "')";

            // As in the update, the handler and transaction live outside the try so the finally
            // block can dispose them on every path.
            var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                DB.CreateCommand(SQLStr, dbTran);

                DB.AddParameter("@SMSNotificationNumber", DbType.String, pModel.SMSNotificationNumber ?? string.Empty, ParameterDirection.Input);
                DB.AddParameter("@DeliveryOrderMessage", DbType.String, pModel.DeliveryOrderMessage ?? string.Empty, ParameterDirection.Input);
                DB.AddParameter("@CollectionOrderMessage", DbType.String, pModel.CollectionOrderMessage ?? string.Empty, ParameterDirection.Input);
                DB.AddParameter("@VenueClosedMessage", DbType.String, pModel.VenueClosedMessage ?? string.Empty, ParameterDirection.Input);
                DB.AddParameter("@EmailNotificationAddress", DbType.String, pModel.EmailNotificationAddress, ParameterDirection.Input);
                DB.AddParameter("@SMSNotificationDetailed", DbType.Boolean, pModel.SMSNotificationDetailed, ParameterDirection.Input);
                DB.AddParameter("@DisplayName", DbType.String, pModel.DisplayName, ParameterDirection.Input);
                // Unlike the update, GroupID is bound here as an Int32 parameter rather than
                // written into the text.
                DB.AddParameter("@GroupID", DbType.Int32, pModel.GroupID, ParameterDirection.Input);

                // Saved reflects whether the insert reported an affected row. Only then are the
                // supported areas saved inside the same transaction.
                pModel.Saved = await DB.ExecuteNonQuery() > 0;

                if (pModel.Saved)
                {
                    pModel.SupportedAreas = await OnlineOrderingSupportedAreas.Save(pModel.SupportedAreas, DB, dbTran);
                }
                dbTran.Commit();
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, @"Could not Insert OnlineOrderingSetupID", Ex, false);
                if (dbTran?.Connection != null)
                {
                    dbTran.Dispose();
                }
                // The wrapped exception reaches Save, which logs it a second time and returns
                // false.
                throw new Exception(@"Could not Insert OnlineOrderingSetupID ", Ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return pModel.Saved;
        }

        /// <summary>
        /// Builds a terminal list from SdlCache.Terminals. It keeps only active terminals and
        /// leaves out the names TERMINAL 1, TERMINAL 2 and POSADMIN, compared in upper case, so
        /// 'Terminal 1' is dropped while 'Kiosk' is kept. The list is empty when the cache holds no
        /// terminal collection.
        /// </summary>
        public static List<SdhTerminalModel> OnlineOrderingSetupTerminalLoad()
        {
            var list = new List<SdhTerminalModel>();
            if (SdlCache.Terminals != null)
            {
                foreach (SdhTerminalModel item in SdlCache.Terminals)
                {
                    if (item.IsActive && item.TermName.ToUpper() != "TERMINAL 1" && item.TermName.ToUpper() != "TERMINAL 2" && item.TermName.ToUpper() != "POSADMIN")
                    {
                        list.Add(item);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Calls DBUtils.Exists on OnlineOrderingOperatingHours to choose between updating and
        /// inserting the weekly schedule. Both helpers log and rethrow, so a failure is logged
        /// twice and reported here as false.
        /// </summary>
        public static async Task<bool> SaveOnlineOrderingOperatingHours(OnlineOrderingOperatingHoursModel pHours)
        {
            try
            {
                bool exists = await DBUtils.Exists("OnlineOrderingOperatingHours", "");

                if (exists)
                {
                    return await UpdateHours(pHours);
                }

                return await SaveHours(pHours);
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex, false);
            }

            return false;
        }

        /// <summary>
        /// Writes all seven days. The from and to times are bound as string parameters, and the
        /// closed flags are formatted by DatabaseHandler.SQLBoolean into the text. With no WHERE
        /// clause every row of the table receives these values, and the result is true when at
        /// least one row changed.
        /// </summary>
        private static async Task<bool> UpdateHours(OnlineOrderingOperatingHoursModel pHours)
        {
            string SQLStr = "UPDATE OnlineOrderingOperatingHours SET " +
                                  " MonFromTime = @MonFromTime ," +
                                  "MonToTime = @MonToTime," +
                                  "MonClosed ='" + DatabaseHandler.SQLBoolean(pHours.MonClosed) + "'," +
                                  "TueFromTime = @TueFromTime," +
                                  "TueToTime = @TueToTime," +
                                  "TueClosed ='" + DatabaseHandler.SQLBoolean(pHours.TueClosed) + "'," +
                                  "WedFromTime = @WedFromTime," +
                                  "WedToTime = @WedToTime," +
                                  "WedClosed ='" + DatabaseHandler.SQLBoolean(pHours.WedClosed) + "'," +
                                  "ThurFromTime = @ThurFromTime," +
                                  "ThurToTime = @ThurToTime," +
                                  "ThurClosed ='" + DatabaseHandler.SQLBoolean(pHours.ThurClosed) + "'," +
                                  "FriFromTime = @FriFromTime," +
                                  "FriToTime = @FriToTime," +
                                  "FriClosed = '" + DatabaseHandler.SQLBoolean(pHours.FriClosed) + "'," +
                                  "SatFromTime = @SatFromTime," +
                                  "SatToTime = @SatToTime," +
                                  "SatClosed ='" + DatabaseHandler.SQLBoolean(pHours.SatClosed) + "'," +
                                  "SunFromTime = @SunFromTime," +
                                  "SunToTime = @SunToTime," +
                                  "SunClosed ='" + DatabaseHandler.SQLBoolean(pHours.SunClosed) + "'" +
                                  "" + "";
            try
            {
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLStr);

                    // Parameter names must match the placeholders in SQLStr exactly, two per day.
                    // The closed flags need no parameter because they are already in the text.
                    DB.AddParameter("@MonFromTime", DbType.String, pHours.MonFromTime, ParameterDirection.Input);
                    DB.AddParameter("@MonToTime", DbType.String, pHours.MonToTime, ParameterDirection.Input);

                    DB.AddParameter("@TueFromTime", DbType.String, pHours.TueFromTime, ParameterDirection.Input);
                    DB.AddParameter("@TueToTime", DbType.String, pHours.TueToTime, ParameterDirection.Input);

                    DB.AddParameter("@WedFromTime", DbType.String, pHours.WedFromTime, ParameterDirection.Input);
                    DB.AddParameter("@WedToTime", DbType.String, pHours.WedToTime, ParameterDirection.Input);

                    DB.AddParameter("@ThurFromTime", DbType.String, pHours.ThurFromTime, ParameterDirection.Input);
                    DB.AddParameter("@ThurToTime", DbType.String, pHours.ThurToTime, ParameterDirection.Input);

                    DB.AddParameter("@FriFromTime", DbType.String, pHours.FriFromTime, ParameterDirection.Input);
                    DB.AddParameter("@FriToTime", DbType.String, pHours.FriToTime, ParameterDirection.Input);

                    DB.AddParameter("@SatFromTime", DbType.String, pHours.SatFromTime, ParameterDirection.Input);
                    DB.AddParameter("@SatToTime", DbType.String, pHours.SatToTime, ParameterDirection.Input);

                    DB.AddParameter("@SunFromTime", DbType.String, pHours.SunFromTime, ParameterDirection.Input);
                    DB.AddParameter("@SunToTime", DbType.String, pHours.SunToTime, ParameterDirection.Input);

                    int rows = await DB.ExecuteNonQuery();
                    return rows > 0;
                }
            }
            catch (Exception Ex)
            {
                // The failure is logged here and rethrown wrapped, and
                // SaveOnlineOrderingOperatingHours catches it, logs it again and returns false.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, @"Could not Update OnlineOrderingOperatingHours", Ex, false);
                throw new Exception(@"Could not Update OnlineOrderingOperatingHours ", Ex);
            }
        }

        /// <summary>
        /// Returns the DisplayName of the first settings row, or an empty string when the table has
        /// no rows. Unlike Load, a failure here is logged under the OnlineOrdering log type and
        /// rethrown to the caller.
        /// </summary>
        public static async Task<string> LoadSetupDisplayName()
        {
            const string SQLStr = @"SELECT DisplayName FROM OnlineOrderingSetup WITH (NOLOCK)";
            try
            {
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLStr);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // No HasRows check is needed, since ReadAsync returning false on an empty
                        // result leads straight to the empty-string return.
                        if (await SQLdta.ReadAsync())
                        {
                            return await DB.SQLGetString(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.OnlineOrdering, @"Could not load Online Order DisplayName", Ex, false);
                throw new Exception(@"Could not load Online Order DisplayName", Ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Inserts the weekly schedule as one row. The value list keeps the same from, to and
        /// closed order per day as the column list, 21 values in all, with the flags inlined and
        /// the times bound as parameters.
        /// </summary>
        private static async Task<bool> SaveHours(OnlineOrderingOperatingHoursModel pHours)
        {
            string SQLStr = "INSERT INTO OnlineOrderingOperatingHours (MonFromTime,MonToTime,MonClosed,TueFromTime,TueToTime,TueClosed,WedFromTime,WedToTime,WedClosed,ThurFromTime,ThurToTime,ThurClosed,FriFromTime,FriToTime,FriClosed,SatFromTime,SatToTime,SatClosed,SunFromTime,SunToTime,SunClosed) VALUES( @MonFromTime , @MonToTime," +
                              "'" + DatabaseHandler.SQLBoolean(pHours.MonClosed) + "'," +
                              " @TueFromTime, @TueToTime," +
                              "'" + DatabaseHandler.SQLBoolean(pHours.TueClosed) + "'," +
                              " @WedFromTime, @WedToTime," +
                              "'" + DatabaseHandler.SQLBoolean(pHours.WedClosed) + "'," +
                              " @ThurFromTime, @ThurToTime," +
                              "'" + DatabaseHandler.SQLBoolean(pHours.ThurClosed) + "'," +
                              " @FriFromTime, @FriToTime," +
                              "'" + DatabaseHandler.SQLBoolean(pHours.FriClosed) + "'," +
                              " @SatFromTime, @SatToTime," +
                              "'" + DatabaseHandler.SQLBoolean(pHours.SatClosed) + "'," +
                              " @SunFromTime, @SunToTime," +
                              "'" + DatabaseHandler.SQLBoolean(pHours.SunClosed) + "')";

            try
            {
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLStr);

                    DB.AddParameter("@MonFromTime", DbType.String, pHours.MonFromTime, ParameterDirection.Input);
                    DB.AddParameter("@MonToTime", DbType.String, pHours.MonToTime, ParameterDirection.Input);

                    DB.AddParameter("@TueFromTime", DbType.String, pHours.TueFromTime, ParameterDirection.Input);
                    DB.AddParameter("@TueToTime", DbType.String, pHours.TueToTime, ParameterDirection.Input);

                    DB.AddParameter("@WedFromTime", DbType.String, pHours.WedFromTime, ParameterDirection.Input);
                    DB.AddParameter("@WedToTime", DbType.String, pHours.WedToTime, ParameterDirection.Input);

                    DB.AddParameter("@ThurFromTime", DbType.String, pHours.ThurFromTime, ParameterDirection.Input);
                    DB.AddParameter("@ThurToTime", DbType.String, pHours.ThurToTime, ParameterDirection.Input);

                    DB.AddParameter("@FriFromTime", DbType.String, pHours.FriFromTime, ParameterDirection.Input);
                    DB.AddParameter("@FriToTime", DbType.String, pHours.FriToTime, ParameterDirection.Input);

                    DB.AddParameter("@SatFromTime", DbType.String, pHours.SatFromTime, ParameterDirection.Input);
                    DB.AddParameter("@SatToTime", DbType.String, pHours.SatToTime, ParameterDirection.Input);

                    DB.AddParameter("@SunFromTime", DbType.String, pHours.SunFromTime, ParameterDirection.Input);
                    DB.AddParameter("@SunToTime", DbType.String, pHours.SunToTime, ParameterDirection.Input);

                    // True when the insert reported at least one affected row. An exception goes
                    // to the catch, which logs it and rethrows it wrapped.
                    int rows = await DB.ExecuteNonQuery();
                    return rows > 0;
                }
            }
            catch (Exception Ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, @"Could not Insert OnlineOrderingSetupID", Ex, false);
                throw new Exception(@"Could not Insert OnlineOrderingSetupID ", Ex);
            }
        }

        /// <summary>
        /// Combines the date of pReferenceDate with the hours and minutes parsed from pTimeString,
        /// fixing the seconds at 59. For example, '17:30' gives 17:30:59 of the reference day, so a
        /// check at 17:30:40 still falls inside a window ending at 17:30. A check at 09:00:30 is
        /// still before a window starting at 09:00. Any days or seconds in the string are dropped.
        /// </summary>
        private static DateTime getDateTimeForToday(DateTime pReferenceDate, string pTimeString)
        {
            // TimeSpan.Parse throws on null or on text it cannot read as a time, and nothing here
            // catches it.
            var ts = TimeSpan.Parse(pTimeString);
            return new DateTime(pReferenceDate.Year, pReferenceDate.Month, pReferenceDate.Day, ts.Hours, ts.Minutes, 59);
        }

        /// <summary>
        /// Decides whether online ordering is open now, returning a ResponseStruct whose Result and
        /// MessageText give the outcome. The checks run in a fixed order: the setup's
        /// OnlineOrderingActive flag, then the device's authorisation for the online-ordering app,
        /// then today's closed flag, then today's time window.
        /// </summary>
        public static async Task<ResponseStruct> IsActiveOnline()
        {
            // The hours are loaded and all fourteen times parsed before the try block. Each day's
            // strings must therefore parse whatever today is, and a parse failure propagates to
            // the caller without being logged here.
            var existingOperatingHours = await LoadExistingOperatingHours();
            // The value from Methods.GetCurrentDate supplies both the calendar day for every
            // window and the moment compared against them.
            DateTime today = Methods.GetCurrentDate();
            DateTime mondayFrom = getDateTimeForToday(today, existingOperatingHours.MonFromTime);
            DateTime mondayTo = getDateTimeForToday(today, existingOperatingHours.MonToTime);

            DateTime tueFrom = getDateTimeForToday(today, existingOperatingHours.TueFromTime);
            DateTime tueTo = getDateTimeForToday(today, existingOperatingHours.TueToTime);

            DateTime wedFrom = getDateTimeForToday(today, existingOperatingHours.WedFromTime);
            DateTime wedTo = getDateTimeForToday(today, existingOperatingHours.WedToTime);

            DateTime thursFrom = getDateTimeForToday(today, existingOperatingHours.ThurFromTime);
            DateTime thursTo = getDateTimeForToday(today, existingOperatingHours.ThurToTime);

            DateTime friFrom = getDateTimeForToday(today, existingOperatingHours.FriFromTime);
            DateTime friTo = getDateTimeForToday(today, existingOperatingHours.FriToTime);

            DateTime satFrom = getDateTimeForToday(today, existingOperatingHours.SatFromTime);
            DateTime satTo = getDateTimeForToday(today, existingOperatingHours.SatToTime);

            DateTime sunFrom = getDateTimeForToday(today, existingOperatingHours.SunFromTime);
            DateTime sunTo = getDateTimeForToday(today, existingOperatingHours.SunToTime);

            // The response starts as a positive result. Each failing check overwrites Result and
            // MessageText and returns early, and passing every check returns it unchanged.
            var resp = new ResponseStruct { Result = true, CaptionText = @"", MessageText = @"Venue is Active" };
            var weekDay = today.DayOfWeek;
            // The settings are loaded after the hours. Their OnlineOrderingActive flag is the
            // first condition tested, ahead of any authorisation or hours check.
            var onlineSetup = await Load();
            try
            {
                if (!onlineSetup.OnlineOrderingActive)
                {
                    resp.Result = false;
                    resp.MessageText = @"Disabled Online Ordering";
                    return resp;
                }

                // When Methods.IsLordaliaDevelopmentPC returns true, the && stops there and
                // Devices.MayExecuteApp is not called at all.
                if (!Methods.IsLordaliaDevelopmentPC() && !await Devices.MayExecuteApp((int)ShAppTypes.OnlineOrdering))
                {
                    resp.Result = false;
                    resp.MessageText = @"Not Authorised for Online Ordering";
                    return resp;
                }

                // Only the branch for the current weekday is used. For example, with Tuesday hours
                // 10:00 to 22:00, a check at 22:00:30 is open because the end becomes 22:00:59,
                // while one at 22:01:10 is refused with a message quoting both stored times.
                switch (weekDay)
                {
                    case DayOfWeek.Monday:
                        if (existingOperatingHours.MonClosed)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Venue is closed";
                            return resp;
                        }

                        // Both bounds are inclusive and fall on the same calendar day. A window
                        // whose end is earlier than its start, such as 18:00 to 02:00, therefore
                        // matches no moment of the day.
                        if (today < mondayFrom || today > mondayTo)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Online ordering opens  from " + existingOperatingHours.MonFromTime + @" to " + existingOperatingHours.MonToTime;
                            return resp;
                        }

                        break;
                    case DayOfWeek.Tuesday:
                        if (existingOperatingHours.TueClosed)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Venue is closed";
                            return resp;
                        }

                        if (today < tueFrom || today > tueTo)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Online ordering opens from " + existingOperatingHours.TueFromTime + @" to " + existingOperatingHours.TueToTime;
                            return resp;
                        }

                        break;

                    case DayOfWeek.Wednesday:
                        if (existingOperatingHours.WedClosed)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Venue is closed";
                            return resp;
                        }

                        if (today < wedFrom || today > wedTo)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Online ordering opens from " + existingOperatingHours.WedFromTime + @" to " + existingOperatingHours.WedToTime;
                            return resp;
                        }

                        break;
                    case DayOfWeek.Thursday:
                        if (existingOperatingHours.ThurClosed)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Venue is closed";
                            return resp;
                        }

                        if (today < thursFrom || today > thursTo)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Online ordering opens from " + existingOperatingHours.ThurFromTime + @" to " + existingOperatingHours.ThurToTime;
                            return resp;
                        }

                        break;
                    case DayOfWeek.Friday:
                        if (existingOperatingHours.FriClosed)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Venue is closed";
                            return resp;
                        }

                        if (today < friFrom || today > friTo)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Online ordering opens from " + existingOperatingHours.FriFromTime + @" to " + existingOperatingHours.FriToTime;
                            return resp;
                        }

                        break;

                    case DayOfWeek.Saturday:
                        if (existingOperatingHours.SatClosed)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Venue is closed";
                            return resp;
                        }

                        if (today < satFrom || today > satTo)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Online ordering opens from " + existingOperatingHours.SatFromTime + @" to " + existingOperatingHours.SatToTime;
                            return resp;
                        }

                        break;
                    case DayOfWeek.Sunday:
                        if (existingOperatingHours.SunClosed)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Venue is closed";
                            return resp;
                        }

                        if (today < sunFrom || today > sunTo)
                        {
                            resp.Result = false;
                            resp.MessageText = @"Online ordering opens from " + existingOperatingHours.SunFromTime + @" to " + existingOperatingHours.SunToTime;
                            return resp;
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception Ex)
            {
                // Exceptions raised inside the checks, such as from the authorisation call, are
                // logged and replaced by a general offline exception that keeps the original as
                // its inner exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, @"", Ex, false);
                throw new Exception(@"The Online Website is offline", Ex);
            }

            return resp;
        }

        /// <summary>
        /// Lists users whose IsActive matches pIsActive, leaving out one fixed support account by
        /// username and ordering the rest by last name.
        /// </summary>
        public static async Task<List<EmployeeUsers>> LoadEmployeesDropDown(bool pIsActive)
        {
            var Users = new List<EmployeeUsers>();
            string SQLStr = "SELECT UserID, Firstname, Lastname, AuthApps FROM SdUsers WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) + " AND Username != 'LordaliaSupport' ORDER BY LastName";
            try
            {
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLStr);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Null first or last names become empty strings. AuthApps is read
                            // through SQLGetId and cast to ShAppTypes, so the stored integer is
                            // taken directly as that enum's value.
                            Users.Add(new EmployeeUsers
                            {
                                UserID = await DB.SQLGetId(SQLdta, 0),
                                Firstname = (await (SQLdta.IsDBNullAsync(1)) ? "" : SQLdta.GetString(1)),
                                Lastname = (await (SQLdta.IsDBNullAsync(2)) ? "" : SQLdta.GetString(2)),
                                AuthApps = (ShAppTypes)(await DB.SQLGetId(SQLdta, 3))
                            });
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Errors are not logged in this method. They are wrapped with a message about the
                // users table and rethrown to the caller.
                throw new Exception("SdlUsers : Error in Users table, could not read all the Users' details...", Ex);
            }

            return Users;
        }
    }
}
