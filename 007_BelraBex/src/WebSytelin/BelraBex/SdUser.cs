/*
 * Reads and writes rows of the SdUsers table as SdlUserModel objects and keeps SdlCache.Users, an
 * in-memory list of all users, in step with that table. Load and LoadAll map one ordered column
 * list onto the model, while Save builds a single INSERT or UPDATE, runs it in a transaction
 * together with the dashboard setup, and then reloads the whole cache. Smaller methods update
 * single columns such as recent folios, the float amount, calendar preferences or the super-user
 * flag. The password is stored encrypted in SQL with the username as the passphrase, and the reads
 * decrypt it back into LoginPassword. Login checks, name lookups and display names search only
 * SdlCache.Users, so LoadAll must have filled the cache before any of them runs.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// Static data-access and lookup helpers for users. The class has no state of its own;
    /// everything it shares lives in SdlCache.Users and SdlCache.ActiveVenue.
    /// </summary>
    public class SdlUser
    {
        ///<Summary>
        ///   Loads a User from the Users table matching UserID.
        ///</Summary>
        public static async Task<SdlUserModel> Load(int userID)
        {
            SdlUserModel user = new SdlUserModel();
            // A zero or negative id never reaches the database and yields the default model with
            // Saved left unset.
            if (userID <= 0) return user;

            try
            {
                // The reader below reads columns by position, so this column order must stay in
                // step with the indexes used in the mapping. Column 2 decrypts Password with the
                // row's own Username as the passphrase, which returns the plain text only if the
                // password was encrypted under the same username; Save keeps that true by
                // re-encrypting on every write.
                string SQLstr = " SELECT UserID,Username,cast(DecryptByPassPhrase(Username, [Password]) as nvarchar)" +
                                ",IsSuperUser,Pref3DView,PrefCellSize,PrefRoomDescSize,PrefShowSurname" +
                                ",PrefShowName,PrefShowGroupName,MaySwitchVenues,PrefTreeView,Last_VenueID,RibbonSettings" +
                                ",RibbonSettingsCMS,RibbonSettingsCSS,ThemeSelection,RecentFolios,LastLogin" +
                                ",Lastname,Firstname,IsActive,AuthApps,RefreshSpeed" +
                                ",FingerPrintImage1,FingerPrintImage2,FingerPrintImage3,RecentCMSFolios,AcceptedTerms" +
                                ",CommCalculateExclTaxes,CommDeductCCPerc,CommPercOnPosSales,CommPercOnAccomSales,CommPercOnConfSales" +
                                ",CommInclResExtras,CommInclConfExtras,AutoLogOffTime,FloatControl,FloatAmount,WebHomePageID" +
                                ",PrefTheme,PrefRoomsVisibleSimultaneously,TimeAndAttendance,PerHourRate,AutoLogout,CellNumber,CellCountryCode,MFA_GUID" +
                                " FROM SdUsers WITH (NOLOCK) WHERE UserID=" + userID.ToString();

                // The handler is disposed by the using block even when reading throws; the catch
                // further down then logs and wraps the error.
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // Only the first row is read. UserID is the key in the WHERE clause,
                            // so at most one row is expected.
                            user.UserID = await DB.SQLGetId(SQLdta, 0);
                            user.LoginName = SQLdta.GetString(1);
                            user.LoginPassword = SQLdta.GetString(2);
                            // The model is newly built at this point, so the flag read from column
                            // 3 is used only if the model's default DoSave is true; otherwise
                            // IsSuperUser is forced to true.
                            user.IsSuperUser = user.DoSave ? SQLdta.GetBoolean(3) : true;
                            user.Draw3D = SQLdta.GetBoolean(4);
                            user.CellSize = SQLdta.GetByte(5);
                            user.RoomDescSize = SQLdta.GetByte(6);
                            user.ShowSurname = SQLdta.GetBoolean(7);
                            user.ShowName = SQLdta.GetBoolean(8);
                            user.ShowGroupNames = SQLdta.GetBoolean(9);
                            user.MaySwitchVenues = SQLdta.GetBoolean(10);
                            // Nullable text columns become empty strings so callers never see
                            // null. Index 12 is skipped, so the ribbon settings start at 13.
                            user.TreeLayout = await SQLdta.IsDBNullAsync(11) ? "" : SQLdta.GetString(11);
                            user.RibbonSettings = await SQLdta.IsDBNullAsync(13) ? "" : SQLdta.GetString(13);
                            user.RibbonSettingsCMS = await SQLdta.IsDBNullAsync(14) ? "" : SQLdta.GetString(14);
                            user.RibbonSettingsCSS = await SQLdta.IsDBNullAsync(15) ? "" : SQLdta.GetString(15);
                            user.ThemeSelection = await SQLdta.IsDBNullAsync(16) ? 0 : SQLdta.GetInt32(16);

                            string foliostr = await SQLdta.IsDBNullAsync(17) ? "" : SQLdta.GetString(17);
                            // A NULL LastLogin becomes SQL Server's minimum datetime instead of
                            // DateTime.MinValue, which keeps the value writable back through the
                            // @LastLogin parameter in Save.
                            user.LastLogin = await SQLdta.IsDBNullAsync(18) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : SQLdta.GetDateTime(18);
                            user.Lastname = await SQLdta.IsDBNullAsync(19) ? "" : SQLdta.GetString(19);
                            user.Firstname = await SQLdta.IsDBNullAsync(20) ? "" : SQLdta.GetString(20);
                            user.IsActive = SQLdta.GetBoolean(21);
                            user.AuthApps = (ShAppTypes)(await DB.SQLGetId(SQLdta, 22));
                            user.RefreshSpeed = await DB.SQLGetId(SQLdta, 23);
                            // RecentFolios is stored as comma-separated ids. For example
                            // "12,34,56" becomes the three strings "12", "34" and "56". An empty
                            // or NULL column leaves the list empty after the Clear.
                            user.RecentFolios.Clear();
                            if (foliostr != "")
                            {
                                var folios = foliostr.Split(',');
                                if (folios != null)
                                {
                                    for (int i = 0; i < folios.Length; i++) user.RecentFolios.Add(folios[i]);
                                }
                            }
                            // A NULL fingerprint column leaves the model's field as it was built
                            // instead of assigning anything. Save later writes a null field as an
                            // empty byte array.
                            if (await SQLdta.IsDBNullAsync(24) == false)
                            {
                                user.Fingerprint1 = (byte[])SQLdta.GetValue(24);
                            }
                            if (await SQLdta.IsDBNullAsync(25) == false)
                            {
                                user.Fingerprint2 = (byte[])SQLdta.GetValue(25);
                            }
                            if (await SQLdta.IsDBNullAsync(26) == false)
                            {
                                user.Fingerprint3 = (byte[])SQLdta.GetValue(26);
                            }
                            // The same variable is reused for the CMS folio list, which is parsed
                            // the same way as RecentFolios.
                            foliostr = await SQLdta.IsDBNullAsync(27) ? "" : SQLdta.GetString(27);
                            user.RecentCMSFolios.Clear();
                            if (foliostr != "")
                            {
                                var folios = foliostr.Split(',');
                                if (folios != null)
                                {
                                    for (int i = 0; i < folios.Length; i++) user.RecentCMSFolios.Add(folios[i]);
                                }
                            }

                            user.TCsAccepted = SQLdta.GetBoolean(28);
                            
                            user.CommCalculateExclTaxes = SQLdta.GetBoolean(29);
                            user.CommDeductCCPerc = await SQLdta.IsDBNullAsync(30) ? 0 : SQLdta.GetDouble(30);
                            user.CommPercOnPosSales = await SQLdta.IsDBNullAsync(31) ? 0 : SQLdta.GetDouble(31);
                            user.CommPercOnAccomSales = await SQLdta.IsDBNullAsync(32) ? 0 : SQLdta.GetDouble(32);
                            user.CommPercOnConfSales = await SQLdta.IsDBNullAsync(33) ? 0 : SQLdta.GetDouble(33);
                            user.CommInclResExtras = (await SQLdta.IsDBNullAsync(34)) ? false : SQLdta.GetBoolean(34);
                            user.CommInclConfExtras = (await SQLdta.IsDBNullAsync(35)) ? false : SQLdta.GetBoolean(35);

                            user.AutoLogOffTime = await DB.SQLGetId(SQLdta, 36);
                            user.FloatControl = await DB.SQLGetBoolean(SQLdta, 37);
                            user.FloatAmount = await SQLdta.IsDBNullAsync(38) ? 0 : SQLdta.GetDecimal(38);

                            user.WebHomePageID = await DB.SQLGetId(SQLdta, 39);

                            // A NULL PrefTheme falls back to the Light calendar theme.
                            user.CalendarTheme = (CalendarThemes)((await SQLdta.IsDBNullAsync(40)) ? (int)CalendarThemes.Light : SQLdta.GetInt32(40));

                            // A NULL value is read as -1. Save writes it back through
                            // DBUtils.SQLSetIdStr, and GetCalendarProperties applies the same
                            // default.
                            user.RoomsVisibleSimultaneously = (await SQLdta.IsDBNullAsync(41)) ? -1 : SQLdta.GetInt32(41);

                            user.TimeAndAttendance = (await SQLdta.IsDBNullAsync(42)) ? false : SQLdta.GetBoolean(42);
                            user.PerHourRate = (await SQLdta.IsDBNullAsync(43)) ? 0 : SQLdta.GetDecimal(43);
                            // A missing AutoLogout is read as enabled, unlike the other NULL
                            // booleans here, which default to false.
                            user.AutoLogout = (await SQLdta.IsDBNullAsync(44)) ? true : SQLdta.GetBoolean(44);
                            user.CellNumber = (await SQLdta.IsDBNullAsync(45)) ? "" : SQLdta.GetString(45);
                            user.CellCountryCode = (await SQLdta.IsDBNullAsync(46)) ? "" : SQLdta.GetString(46);
                            user.MFA_GUID = (await SQLdta.IsDBNullAsync(47)) ? "" : SQLdta.GetString(47);

                            // Saved marks a row that was found and fully mapped. Only then is the
                            // dashboard setup fetched, which avoids a lookup for a user that does
                            // not exist.
                            user.Saved = true;
                        }
                    }
                }

                if (user.Saved) user.DashboardItems = await Dashboard.LoadUsersDashboardSetup(user.UserID);
            }
            catch (Exception e)
            {
                // The error is logged against the active venue and then rethrown wrapped, so
                // callers still see the failure.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                   , LordaliaLogType.SDLErrorLog
                   , string.Empty
                   , e);
                throw new Exception("SdlUsers : Error in Users table, could not load User with ContactID(" +
                    userID.ToString() + ")'s details...", e);
            }

            return user;
        }

        /// <summary>
        ///   Gets Users Calendar Properties
        /// </summary>
        public static async Task<CalendarProperties> GetCalendarProperties(int pUserID)
        {
            // If no row matches, the default CalendarProperties object is returned unchanged, with
            // its UserID left unset rather than set to pUserID.
            CalendarProperties properties = new CalendarProperties();

            try
            {
                StringBuilder SQLstr = new StringBuilder();
                SQLstr.Append("SELECT");
                SQLstr.Append(" Pref3DView");
                SQLstr.Append(",PrefShowName");
                SQLstr.Append(",PrefShowSurname");
                SQLstr.Append(",PrefShowGroupName");
                SQLstr.Append(",PrefTheme");
                SQLstr.Append(",PrefCellSize");
                SQLstr.Append(",PrefRoomDescSize");
                SQLstr.Append(",PrefRoomsVisibleSimultaneously");
                SQLstr.Append(",UserID");
                SQLstr.Append(" FROM SdUsers WITH (NOLOCK)");
                SQLstr.Append(" WHERE UserID=@UserID");

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr.ToString());

                    // Unlike Load, this query binds the id as a parameter instead of building it
                    // into the SQL text.
                    DB.AddParameter("@UserID", System.Data.DbType.Int32, pUserID, System.Data.ParameterDirection.Input);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // The SQLGetBoolean and SQLGetId helpers do the reading here.
                            // PrefCellSize and PrefRoomDescSize are tinyint columns, read as bytes
                            // and widened to int.
                            properties.Draw3D = await DB.SQLGetBoolean(SQLdta, 0);
                            properties.ShowName = await DB.SQLGetBoolean(SQLdta, 1);
                            properties.ShowSurname = await DB.SQLGetBoolean(SQLdta, 2);
                            properties.ShowGroupNames = await DB.SQLGetBoolean(SQLdta, 3);
                            properties.Theme = (CalendarThemes)(await DB.SQLGetId(SQLdta, 4));
                            properties.CellSize = Convert.ToInt32(SQLdta.GetByte(5));
                            properties.RoomDescSize = Convert.ToInt32(SQLdta.GetByte(6));
                            // A NULL RoomsVisibleSimultaneously becomes -1, the same default that
                            // Load uses.
                            properties.RoomsVisibleSimultaneously = await SQLdta.IsDBNullAsync(7) ? -1 : SQLdta.GetInt32(7);
                            properties.UserID = await DB.SQLGetId(SQLdta, 8);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get Users Calendar Properties, UserID: " + pUserID.ToString(), e);
            }

            return properties;
        }

        ///<Summary>
        ///   Saves the User
        ///</Summary>
        public static async Task<SdlUserModel> Save(SdlUserModel pModel, int pActiveUserID = -1)
        {
            // Saved is reset first, so every early return below reports "not saved" even if the
            // model was saved before.
            pModel.Saved = false;

            // The reserved support login is never written to the table. UserExist marks a model
            // with DoSave=false when it logs in through the venue super password, and the next
            // check makes Save skip that model as well.
            if (pModel.LoginName == "LordaliaSupport") return pModel;
            if (!pModel.DoSave) return pModel;

            string loginName = pModel.LoginName.Trim();
            string loginPassword = pModel.LoginPassword.Trim();
            // Both the login name and the password must be non-blank after trimming. Otherwise
            // nothing is written and Saved stays false.
            if (loginName.Length <= 0 || loginPassword.Length <= 0) return pModel;

            bool insert = false;

            // A zero or negative UserID means a new user. The next id is taken from the SdUsers
            // sequence and stored on the model right away, so the model keeps that id even if the
            // insert later fails.
            if (pModel.UserID <= 0)
            {
                insert = true;
                pModel.UserID = await SdlSequence.GetNextValue("SdUsers");
            }

            string SQLstr;
            string recentFoliosStr = "";
            string recentCMSFoliosStr = "";

            if (insert)
            {
                // The password is encrypted with EncryptByPassPhrase using the username as the
                // passphrase. That is why the username value is formatted a second time, through
                // the Username column, as loginpasswordwherestr. Load and LoadAll decrypt with the
                // stored Username, so both values must come from the same loginName.
                string tableidstr = DBUtils.SQLSetIdStr(pModel.UserID);

                string loginnamesqlstr = await Tables.SQLString("SdUsers", "Username"
                    , loginName
                    , true);

                string loginpasswordwherestr = await Tables.SQLString("SdUsers", "Username"
                    , loginName
                    , false);

                string loginpasswordsqlstr = await Tables.SQLString("SdUsers", "Password"
                    , loginPassword
                    , false);


                string isactivesqlstr = DatabaseHandler.SQLBoolean(pModel.IsActive);
                string issupersqlstr = DatabaseHandler.SQLBoolean(pModel.IsSuperUser);
                // A new user always starts with fixed display defaults: 3D view on, surname and
                // name hidden, group names shown, venue switching allowed. The INSERT below also
                // fixes PrefCellSize at 18 and PrefRoomDescSize at 160, so the model's own values
                // for these fields are ignored on insert.
                string draw3dsqlstr = DatabaseHandler.SQLBoolean(true);
                string showsurnamesqlstr = DatabaseHandler.SQLBoolean(false);
                string shownamesqlstr = DatabaseHandler.SQLBoolean(false);
                string mayswitchventuresqlstr = DatabaseHandler.SQLBoolean(true);
                string showgroupnamesqlstr = DatabaseHandler.SQLBoolean(true); 
                string ribbonSettingsSQLstr = DBUtils.SQLString(pModel.RibbonSettings, true);
                string ribbonSettingsCMSSQLstr = DBUtils.SQLString(pModel.RibbonSettingsCMS, true);
                string ribbonSettingsCSSSQLstr = DBUtils.SQLString(pModel.RibbonSettingsCSS, true);
                string themeSelectionSQLstr = pModel.ThemeSelection.ToString();
                string lastnamesqlstr = await Tables.SQLString("SdUsers", "Lastname", pModel.Lastname, false);
                string firstnamesqlstr = await Tables.SQLString("SdUsers", "Firstname", pModel.Firstname, true);

                // The VALUES list is built by position and must match the column list exactly.
                // LastLogin, RecentFolios and the three fingerprints are bound as parameters
                // later, and the rest is inlined as SQL literals.
                SQLstr = "INSERT INTO SdUsers" +
                       "(UserID,Username,Password,PrefCellSize,PrefRoomDescSize" +
                       ",IsActive,IsSuperUser,Pref3DView,PrefShowSurname,PrefShowName" +
                       ",PrefShowGroupName,MaySwitchVenues" +
                       ",RibbonSettings,RibbonSettingsCMS,RibbonSettingsCSS,ThemeSelection" +
                       ",LastLogin,Lastname,Firstname" +
                       ",AuthApps,RefreshSpeed,RecentFolios" +
                       ",FingerPrintImage1,FingerPrintImage2,FingerPrintImage3,AcceptedTerms" +
                       ",CommCalculateExclTaxes,CommDeductCCPerc,CommPercOnPosSales,CommPercOnAccomSales" +
                       ",CommPercOnConfSales,CommInclResExtras,CommInclConfExtras" +
                       ",AutoLogOffTime,FloatControl,FloatAmount" +
                       ",WebHomePageID,PrefTheme,PrefRoomsVisibleSimultaneously,TimeAndAttendance,PerHourRate,AutoLogout" +
                       ",CellNumber,CellCountryCode,MFA_GUID,ESDExported)" +
                       " VALUES (" +
                       tableidstr + "," + loginnamesqlstr + ",EncryptByPassPhrase(" + loginpasswordwherestr + 
                       ", CONVERT(nvarchar, " + loginpasswordsqlstr + ")),18,160," + 
                       isactivesqlstr + "," + issupersqlstr + "," + draw3dsqlstr + "," + showsurnamesqlstr +
                       "," + shownamesqlstr + "," + showgroupnamesqlstr + "," + mayswitchventuresqlstr + "," +
                       ribbonSettingsSQLstr + "," + ribbonSettingsCMSSQLstr + "," + ribbonSettingsCSSSQLstr + "," +
                       themeSelectionSQLstr + ",@LastLogin,"  + lastnamesqlstr +
                       "," + firstnamesqlstr + "," + DBUtils.SQLSetIdStr((int)pModel.AuthApps) +
                       "," + DBUtils.SQLSetIdStr(pModel.RefreshSpeed);

                string foliostr = "";
                if (pModel.RecentFolios != null)
                {
                    int count = pModel.RecentFolios.Count;
                    // At most the first 20 recent folios are stored. For example, a list of 25 ids
                    // gives the first 20 joined by commas, with the trailing comma removed. This
                    // is the same logic as getRecentFolioCommaStr.
                    if (count > 20) count = 20;
                    for (int i = 0; i < count;i++)
                    {
                        foliostr += pModel.RecentFolios[i] + ",";
                    }
                }
                if (foliostr.Length > 0) foliostr = foliostr.Substring(0, foliostr.Length - 1);
                recentFoliosStr = foliostr;
                // The INSERT has no RecentCMSFolios column, which is why @RecentCMSFolios is bound
                // only for updates further down.
                SQLstr = SQLstr + ",@RecentFolios";

                string fp1sqlstr = ",@Fingerprint1";
                string fp2sqlstr = ",@Fingerprint2";
                string fp3sqlstr = ",@Fingerprint3";
                string tcssqlstr = DatabaseHandler.SQLBoolean(pModel.TCsAccepted);
                string commcalculateexclsqlstr = DatabaseHandler.SQLBoolean(pModel.CommCalculateExclTaxes);
                string commdeductccpercsqlstr = pModel.CommDeductCCPerc.ToString();
                string commpercpossalessqlstr = pModel.CommPercOnPosSales.ToString();
                string commpercaccomsalessqlstr = pModel.CommPercOnAccomSales.ToString();
                string commpercconfsalessqlstr = pModel.CommPercOnConfSales.ToString();
                string comminclressqlstr = DatabaseHandler.SQLBoolean(pModel.CommInclResExtras);
                string comminclconfsqlstr = DatabaseHandler.SQLBoolean(pModel.CommInclConfExtras);
                string autologofftimesqlstr = DBUtils.SQLSetIdStr(pModel.AutoLogOffTime);
                string floatcontrolsqlstr = DatabaseHandler.SQLBoolean(pModel.FloatControl);
                // A float amount of zero or less is stored as NULL. Load reads NULL back as 0, so
                // negative amounts do not survive a round trip.
                string floatamountsqlstr = (pModel.FloatAmount > 0) ? pModel.FloatAmount.ToString() : "null";
                string webhomepagelvlsqlstr = pModel.WebHomePageID.ToString();
                string prefthemesqlstr = Convert.ToInt32(pModel.CalendarTheme).ToString();
                string roomsvisiblestr = DBUtils.SQLSetIdStr(pModel.RoomsVisibleSimultaneously);
                string timeandattendencesqlstr = DatabaseHandler.SQLBoolean(pModel.TimeAndAttendance);
                string perhourratesqlstr = pModel.PerHourRate.ToString();
                // AutoLogout is always inserted as true, whatever the model holds. The UPDATE
                // branch writes the model's value instead.
                string autologoutsqlstr = DatabaseHandler.SQLBoolean(true);
                string cellNumbersqlstr = await Tables.SQLString("SdUsers", "CellNumber", pModel.CellNumber, true);
                string cellCodesqlstr = await Tables.SQLString("SdUsers", "CellCountryCode", pModel.CellCountryCode, true);
                string mfaGuidsqlstr = await Tables.SQLString("SdUsers", "MFA_GUID", pModel.MFA_GUID, true);

                SQLstr = SQLstr + fp1sqlstr + fp2sqlstr + fp3sqlstr
                    + "," + tcssqlstr
                    + "," + commcalculateexclsqlstr
                    + "," + commdeductccpercsqlstr
                    + "," + commpercpossalessqlstr
                    + "," + commpercaccomsalessqlstr
                    + "," + commpercconfsalessqlstr
                    + "," + comminclressqlstr
                    + "," + comminclconfsqlstr
                    + "," + autologofftimesqlstr
                    + "," + floatcontrolsqlstr
                    + "," + floatamountsqlstr
                    + "," + webhomepagelvlsqlstr
                    + "," + prefthemesqlstr
                    + "," + roomsvisiblestr
                    + "," + timeandattendencesqlstr
                    + "," + perhourratesqlstr
                    + "," + autologoutsqlstr
                    + "," + cellNumbersqlstr
                    + "," + cellCodesqlstr
                    + "," + mfaGuidsqlstr
                    + "," + DatabaseHandler.SQLBoolean(false) + ")";
            }
            else
            {
                // The update rewrites Username and re-encrypts Password under the new username in
                // the same statement. Because of this, a rename keeps the password decryptable
                // with the passphrase that Load uses.
                string loginnamesqlstr = await Tables.SQLString("SdUsers", "Username", loginName, true);
                string loginpasswordwherestr = await Tables.SQLString("SdUsers", "Username", loginName, false);
                string loginpasswordsqlstr = await Tables.SQLString("SdUsers", "Password", loginPassword, false);
                string treelayoutsqlstr = await Tables.SQLString("SdUsers", "PrefTreeView", pModel.TreeLayout, true);
                string cellsizesqlstr = pModel.CellSize.ToString();
                string roomDesqlstr = pModel.RoomDescSize.ToString();
                string isactivesqlstr = DatabaseHandler.SQLBoolean(pModel.IsActive);
                string issupersqlstr = DatabaseHandler.SQLBoolean(pModel.IsSuperUser);
                string draw3dsqlstr = DatabaseHandler.SQLBoolean(pModel.Draw3D);
                string shownamesqlstr = DatabaseHandler.SQLBoolean(pModel.ShowName);
                string showsurnamesqlstr = DatabaseHandler.SQLBoolean(pModel.ShowSurname);
                string ribbonSettingsSQLstr = DBUtils.SQLString(pModel.RibbonSettings, true);
                string ribbonSettingsCMSSQLstr = DBUtils.SQLString(pModel.RibbonSettingsCMS, true);
                string ribbonSettingsCSSSQLstr = DBUtils.SQLString(pModel.RibbonSettingsCSS, true);
                string showgroupnamesqlstr = DatabaseHandler.SQLBoolean(pModel.ShowGroupNames);
                string mayswitchventuresqlstr = DatabaseHandler.SQLBoolean(pModel.MaySwitchVenues);
                string themeSelectionSQLstr = pModel.ThemeSelection.ToString();
                string firstnamesqlstr = await Tables.SQLString("SdUsers", "Firstname", pModel.Firstname, true);
                string lastnamesqlstr = await Tables.SQLString("SdUsers", "Lastname", pModel.Lastname, false);
                
                // Unlike the insert, every preference is taken from the model, including cell
                // sizes, tree layout and visibility flags. ESDExported is reset to false on every
                // save.
                SQLstr = "UPDATE SdUsers SET Username=" + loginnamesqlstr + ",Password=EncryptByPassPhrase(" + loginpasswordwherestr + 
                    ", CONVERT(nvarchar, " + loginpasswordsqlstr + "))" + ",PrefTreeView=" + treelayoutsqlstr + 
                    ",PrefCellSize=" + cellsizesqlstr + ",PrefRoomDescSize=" + roomDesqlstr + 
                    ",IsActive=" + isactivesqlstr + ",IsSuperUser=" + issupersqlstr + 
                    ",Pref3DView=" + draw3dsqlstr + 
                    ",PrefShowSurname=" + showsurnamesqlstr + ",PrefShowName=" + shownamesqlstr + 
                    ",RibbonSettings=" + ribbonSettingsSQLstr + ",RibbonSettingsCMS=" + ribbonSettingsCMSSQLstr + ",RibbonSettingsCSS=" + ribbonSettingsCSSSQLstr +
                    ",PrefShowGroupName=" + showgroupnamesqlstr + ",MaySwitchVenues=" + mayswitchventuresqlstr +
                    ",ThemeSelection=" + themeSelectionSQLstr + ",LastLogin=" + "@LastLogin" +
                    ",Firstname=" + firstnamesqlstr+ ",Lastname=" + lastnamesqlstr +
                    ",AuthApps=" + DBUtils.SQLSetIdStr((int)pModel.AuthApps) + ",RefreshSpeed=" + DBUtils.SQLSetIdStr(pModel.RefreshSpeed) + 
                    ",AcceptedTerms=" + DatabaseHandler.SQLBoolean(pModel.TCsAccepted) + 
                    ",ESDExported=" + DatabaseHandler.SQLBoolean(false);

                // The recent folio list is capped at 20 entries and passed as a parameter rather
                // than inlined.
                string ids = getRecentFolioCommaStr(pModel.RecentFolios);
                recentFoliosStr = ids;
                SQLstr = SQLstr + ",RecentFolios=@RecentFolios" +
                                ",FingerPrintImage1=@Fingerprint1,FingerPrintImage2=@Fingerprint2,FingerPrintImage3=@Fingerprint3";


                // Only the UPDATE contains RecentCMSFolios, so this value is bound just when
                // insert is false.
                ids = getRecentFolioCommaStr(pModel.RecentCMSFolios);
                recentCMSFoliosStr = ids;
                SQLstr = SQLstr + ",RecentCMSFolios=@RecentCMSFolios";

                SQLstr = SQLstr + ",CommCalculateExclTaxes=" + DatabaseHandler.SQLBoolean(pModel.CommCalculateExclTaxes) +
                                 ",CommDeductCCPerc=" + pModel.CommDeductCCPerc.ToString() +
                                 ",CommPercOnPosSales=" + pModel.CommPercOnPosSales.ToString() +
                                 ",CommPercOnAccomSales=" + pModel.CommPercOnAccomSales.ToString() +
                                 ",CommPercOnConfSales=" + pModel.CommPercOnConfSales.ToString() +
                                 ",CommInclResExtras=" + DatabaseHandler.SQLBoolean(pModel.CommInclResExtras) +
                                 ",CommInclConfExtras=" + DatabaseHandler.SQLBoolean(pModel.CommInclConfExtras) +
                                 ",AutoLogOffTime=" + DBUtils.SQLSetIdStr(pModel.AutoLogOffTime) +
                                 ",FloatControl=" + DatabaseHandler.SQLBoolean(pModel.FloatControl) +
                                 ",FloatAmount=" + ((pModel.FloatAmount > 0) ? pModel.FloatAmount.ToString() : "null") +
                                 ",WebHomePageID=" + pModel.WebHomePageID.ToString() +
                                 ",PrefTheme=" + Convert.ToInt32(pModel.CalendarTheme).ToString() +
                                 ",PrefRoomsVisibleSimultaneously=" + DBUtils.SQLSetIdStr(pModel.RoomsVisibleSimultaneously) +
                                 ",TimeAndAttendance=" + DatabaseHandler.SQLBoolean(pModel.TimeAndAttendance) +
                                 ",PerHourRate=" + pModel.PerHourRate.ToString() +
                                 ",AutoLogout=" + DatabaseHandler.SQLBoolean(pModel.AutoLogout) +
                                 ",CellNumber=" + DBUtils.SQLString(pModel.CellNumber, true) +
                                 ",CellCountryCode=" + DBUtils.SQLString(pModel.CellCountryCode, true) +
                                 ",MFA_GUID=" + DBUtils.SQLString(pModel.MFA_GUID, true);

                // The statement is limited to this user's row. Saved later requires exactly one
                // affected row.
                SQLstr = SQLstr + " WHERE UserID=" + pModel.UserID.ToString();
            }

            // The handler and the transaction are disposed in the finally block instead of a using
            // block, because both are shared with the activity log and the dashboard save inside
            // the same transaction.
            DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            System.Data.Common.DbTransaction dbTran = await DB.BeginTransaction();

            try
            {
                DB.CreateCommand(SQLstr, dbTran);

                // Only the date part of LastLogin is stored. For example, a value of 14:35 on some
                // day is written as midnight of that day.
                DB.AddParameter("@LastLogin", System.Data.DbType.DateTime, pModel.LastLogin.Date, System.Data.ParameterDirection.Input);

                // A null fingerprint is written as an empty byte array rather than NULL. On the
                // next read Load therefore gets a non-NULL, empty array.
                DB.AddParameter("@Fingerprint1", System.Data.DbType.Binary
                    , (pModel.Fingerprint1 == null) ? new byte[0] : pModel.Fingerprint1, System.Data.ParameterDirection.Input);
                DB.AddParameter("@Fingerprint2", System.Data.DbType.Binary
                    , (pModel.Fingerprint2 == null) ? new byte[0] : pModel.Fingerprint2, System.Data.ParameterDirection.Input);
                DB.AddParameter("@Fingerprint3", System.Data.DbType.Binary
                    , (pModel.Fingerprint3 == null) ? new byte[0] : pModel.Fingerprint3, System.Data.ParameterDirection.Input);

                DB.AddParameter("@RecentFolios", System.Data.DbType.String, recentFoliosStr, System.Data.ParameterDirection.Input);
                // Adding @RecentCMSFolios on an insert would bind a parameter that the INSERT text
                // does not use.
                if (!insert) DB.AddParameter("@RecentCMSFolios", System.Data.DbType.String, recentCMSFoliosStr, System.Data.ParameterDirection.Input);

                int rowsaffected = await DB.ExecuteNonQuery();
                // Saved is true only for exactly one affected row. Zero rows, for example an
                // UPDATE on an id that no longer exists, leaves it false and skips the follow-up
                // work.
                pModel.Saved = (rowsaffected == 1) ? true : false;

                if (pModel.Saved)
                {
                    // The activity entry is written only for a newly created user when an acting
                    // user id was given. It runs in the same transaction, so a rollback removes it
                    // too.
                    if (pActiveUserID > 0 && insert)
                    {
                        await SdlActivityLog.AddActivity("User created new user - Name - " + pModel.Firstname + " " + pModel.Lastname
                            + ", Username - " + pModel.LoginName
                            , ActivityCategory.Configuration, -1, pActiveUserID, DB, dbTran);
                    }
                    // Saved ends up as the dashboard save's result. A false result still leads to
                    // a commit, so the user row stays written while the caller sees Saved=false.
                    pModel.Saved = await Dashboard.SaveUsersDashboardSetup(pModel.DashboardItems, pModel.UserID, DB, dbTran);
                }

                // The commit is reached whenever nothing throws, whether Saved is true or false.
                dbTran.Commit();

            }
            catch (Exception e)
            {
                // The rollback is attempted only while the transaction still has a connection, and
                // the error is rethrown wrapped.
                if (dbTran?.Connection != null) dbTran.Rollback();
                throw new Exception("SdlUsers : Error in Users table, could not save the User's details...", e);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }

            // The whole user cache is rebuilt from the table after every completed save attempt,
            // so the cached models are new objects and earlier references to cached users go
            // stale.
            SdlCache.Users = await LoadAll("");

            return pModel;
        }

        /// <summary>
        ///   Stores Users Calendar Properties
        /// </summary>
        public static async Task<bool> SaveCalendarProperties(CalendarProperties pCalendarProperties)
        {
            // The values are written as inline literals and the id as a parameter. The method
            // returns true only when exactly one row changed, and any error is rethrown wrapped.
            try
            {
                StringBuilder SQLstr = new StringBuilder();
                SQLstr.Append("UPDATE SdUsers SET");
                SQLstr.Append(" Pref3DView=" + DatabaseHandler.SQLBoolean(pCalendarProperties.Draw3D));
                SQLstr.Append(",PrefShowName=" + DatabaseHandler.SQLBoolean(pCalendarProperties.ShowName));
                SQLstr.Append(",PrefShowSurname=" + DatabaseHandler.SQLBoolean(pCalendarProperties.ShowSurname));
                SQLstr.Append(",PrefShowGroupName=" + DatabaseHandler.SQLBoolean(pCalendarProperties.ShowGroupNames));
                SQLstr.Append(",PrefTheme=" + (Convert.ToInt32(pCalendarProperties.Theme)).ToString());
                SQLstr.Append(",PrefCellSize=" + pCalendarProperties.CellSize.ToString());
                SQLstr.Append(",PrefRoomDescSize=" + pCalendarProperties.RoomDescSize.ToString());
                // -1 is written as is here, while Save sends this field through
                // DBUtils.SQLSetIdStr.
                SQLstr.Append(",PrefRoomsVisibleSimultaneously=" + pCalendarProperties.RoomsVisibleSimultaneously.ToString());
                SQLstr.Append(" WHERE UserID=@UserID");

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr.ToString());
                    DB.AddParameter("@UserID", System.Data.DbType.Int32, pCalendarProperties.UserID, System.Data.ParameterDirection.Input);

                    // The using block disposes the handler once the row count has been compared.
                    return (await DB.ExecuteNonQuery() == 1);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get Users Calendar Properties, UserID: " + pCalendarProperties.UserID.ToString(), e);
            }
        }

        /// <summary>
        ///   Saves recent folio id to user.
        /// </summary>
        public static async Task<bool> AddRecentFolio(int pReservationID, int pUserID, ShAppTypes pCurrentApp, bool pIsConference)
        {
            // Non-positive ids return false without touching the database.
            if (pReservationID <= 0 || pUserID <= 0) return false;

            try
            {
                // The list to modify is read from the column chosen by pCurrentApp, where CSS
                // selects RecentCMSFolios. The write below picks its column from pIsConference
                // instead.
                List<string> folios = await loadRecentFolioIDs(pUserID, pCurrentApp);
                if (folios.Count > 0)
                {
                    // If the reservation is already at the front, the method returns true without
                    // writing. A non-numeric first entry makes Convert.ToInt32 throw, and the
                    // catch wraps that error.
                    if (Convert.ToInt32(folios[0]) == pReservationID) return true;
                    if (folios.Contains(pReservationID.ToString())) folios.Remove(pReservationID.ToString());
                }
                // The id moves to the front, so the list is ordered from most recent to oldest.
                // For example, adding 9 to [5, 9, 12] gives [9, 5, 12], and adding 7 gives [7, 5,
                // 9, 12].
                folios.Insert(0, pReservationID.ToString());

                // Only the first 20 entries are kept, so the oldest entry drops off once the list
                // is full.
                string foliostr = getRecentFolioCommaStr(folios);

                // pIsConference chooses the target column. The folio string is bound as a
                // parameter and the user id is inlined.
                string SQLstr = "UPDATE SdUsers SET " + ((pIsConference) ? "RecentCMSFolios" : "RecentFolios")
                    + " =@Folios WHERE UserID=" + pUserID.ToString();

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    DB.AddParameter("@Folios", System.Data.DbType.String, foliostr, System.Data.ParameterDirection.Input);
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not save recent folios for User (" + pUserID.ToString() + ")...", e);
            }
        }

        /// <summary>
        /// Joins up to the first 20 entries with commas and no trailing comma. A null or empty list
        /// gives an empty string.
        /// </summary>
        private static string getRecentFolioCommaStr(List<string> pRecentFolios)
        {
            string foliostr = "";
            if (pRecentFolios != null)
            {
                int count = pRecentFolios.Count;
                if (count > 20) count = 20;
                for (int i = 0; i < count; i++)
                {
                    foliostr += pRecentFolios[i] + ",";
                }
            }
            if (foliostr.Length > 0) foliostr = foliostr.Substring(0, foliostr.Length - 1);

            return foliostr;
        }

        /// <summary>
        /// Reads one user's stored folio string and splits it on commas. A missing user, a NULL
        /// column or an empty string all give an empty list.
        /// </summary>
        private static async Task<List<string>> loadRecentFolioIDs(int pUserID, ShAppTypes pCurrentApp)
        {
            List<string> recentFolioIDs = new List<string>();

            // CSS reads RecentCMSFolios, and every other app type reads RecentFolios.
            string SQLstr = "SELECT " + ((pCurrentApp == ShAppTypes.CSS) ? "RecentCMSFolios" : "RecentFolios")
                + " FROM SdUsers WITH (NOLOCK) WHERE UserID=" + pUserID.ToString();

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            string recentFolioIDsStr = (await SQLdta.IsDBNullAsync(0)) ? "" : SQLdta.GetString(0);

                            if (recentFolioIDsStr != "")
                            {
                                // Entries are kept as strings exactly as stored. Callers convert
                                // them to int where they need to.
                                var ss = recentFolioIDsStr.Split(',');
                                if (ss != null)
                                {
                                    for (int i = 0; i < ss.Length; i++) recentFolioIDs.Add(ss[i]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get recent folios for User (" + pUserID.ToString() + ")...", e);
            }

            return recentFolioIDs;
        }

        /// <summary>
        ///   Returns a list of recent folio ids and displays text based on user id paramater.
        /// </summary>
        public static async Task<List<RecentFolioInfo>> LoadRecentFolios(int pUserID, ShAppTypes pCurrentApp)
        {
            List<RecentFolioInfo> recentFolios = new List<RecentFolioInfo>();
            // A non-positive id returns an empty list without any database call.
            if (pUserID <= 0) return recentFolios;

            try
            {
                List<string> recentFolioIDs = await loadRecentFolioIDs(pUserID, pCurrentApp);

                if (recentFolioIDs != null && recentFolioIDs.Count > 0)
                {
                    // Each entry costs one guest-name query, so the work grows with the list,
                    // which Save and AddRecentFolio cap at 20. For example, id "1234" with guest
                    // "Smith" gives the display text "1234 - Smith".
                    for (int i = 0; i < recentFolioIDs.Count; i++)
                    {
                        RecentFolioInfo info = new RecentFolioInfo();
                        info.ReservationID = Convert.ToInt32(recentFolioIDs[i]);
                        var folioID = recentFolioIDs[i];
                        // A non-numeric stored id throws here, and the catch below wraps the
                        // error.
                        string guestname = await SdhReservation.GetGuestName(Convert.ToInt32(recentFolioIDs[i]));
                        info.DisplayText = folioID + " - " + guestname;
                        recentFolios.Add(info);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get recent folios for User (" + pUserID.ToString() + ")...", e);
            }

            return recentFolios;
        }

        /// <summary>
        ///   Updates Float Amount for the user designated by the userID parameter and update SDCache.Users
        /// </summary>
        public static async Task<bool> UpdateFloatAmount(decimal pFloatAmount, int pUserID)
        {
            // Unlike most methods here, a failure is logged and reported as false instead of
            // thrown.
            bool saved = false;

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The amount is written as an inline literal using the decimal's ToString.
                    // Unlike Save, zero is stored as 0 and not as NULL.
                    string SQLstr = "UPDATE SdUsers SET FloatAmount = " + pFloatAmount.ToString()
                        + " where UserID = " + pUserID.ToString();
                    DB.CreateCommand(SQLstr);

                    int rows = await DB.ExecuteNonQuery();
                    saved = (rows > 0) ? true : false;
                }
                // The full cache is rebuilt only after a successful update, so SdlCache.Users
                // shows the new float amount.
                if (saved) SdlCache.Users = await LoadAll("");
            }
            catch (Exception e)
            {
                // The error is logged with the default log type and swallowed, so the method
                // returns false.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                   , default(LordaliaLogType)
                   , "", e);
            }

            return saved;
        }

        #region Exists
        /// <summary>
        /// Checks if the user password already exists and returns the Id of the user from users cache. Exists(UserName,Password)
        /// the password is trimed before query.
        /// </summary>
        public static async Task<int> Exist(string userName, string userPassword)
        {
            // Normal login: only active users are searched and they are matched on LoginName. The
            // result is the user id, or 0 if nothing matches.
            return await UserExist(userName, userPassword, false);
        }

        /// <summary>
        /// Checks if the user password already exists and returns the Id of the user from users cache. Exists(UserName,Password)
        /// the password is trimed before query.
        /// </summary>
        public static async Task<int> CRSExist(string userName, string userPassword)
        {
            // CRS login: users are matched on Lastname, inactive users are included, and the
            // stored password must be the literal "CRS".
            return await UserExist(userName, userPassword, isCRSUser: true);
        }

        /// <summary>
        /// Scans the cache in order and returns the first matching user id, or 0. Name and password
        /// comparisons are case-sensitive, and both inputs are trimmed first, so a null input stays
        /// null.
        /// </summary>
        private static async Task<int> UserExist(string userName, string userPassword, bool isCRSUser)
        {
            userName = userName?.Trim();
            userPassword = userPassword?.Trim();

            // The cache must have been loaded by LoadAll before any login check.
            if (SdlCache.Users == null) throw new Exception("User cache not loaded yet. Program logic error...");

            string superPassword = "";

            // LordaliaSupport User will only be used in the case of User = LordaliaSupport and Password is a valid value
            // SuperPassword for the used venue...
            if (string.IsNullOrEmpty(userPassword) == false && userName == "LordaliaSupport")
            {
                // The venue super password is fetched only for the reserved support login name
                // with a non-empty password. For every other name superPassword stays empty and
                // that branch below never fires.
                superPassword = await Utils.GetSuperPassword(SdlCache.ActiveVenue.VenueID);
            }

            // The cached model objects themselves are changed below through DoSave and
            // IsSuperUser. Those changes last only until the cache is rebuilt.
            foreach (var U in SdlCache.Users)
            {
                // Inactive users are skipped for normal logins only.
                if (isCRSUser == false)
                {
                    if (U.IsActive == false) continue;
                }
                // A user whose name does not match is skipped before DoSave is touched, so only
                // the matched users are changed.
                if (isCRSUser)
                {
                    if (string.Compare(U.Lastname, userName, false) != 0) continue;
                }
                else if (string.Compare(U.LoginName, userName, false) != 0) continue;

                // A match on the super password returns right away. The user's DoSave becomes
                // false, which makes Save return without writing, and IsSuperUser is raised on the
                // cached copy only.
                if (string.IsNullOrEmpty(superPassword) == false && userPassword == superPassword)
                {
                    // !!!  Possible security issue, but vendor support must be able to help  !!!
                    await SdlCache.ReadPasswordWriteLog(superPassword, U.UserID);

                    // With DoSave false, a later Save of this model returns at once, so the raised
                    // super-user flag is never written to the table.
                    U.DoSave = false;
                    U.IsSuperUser = true;

                    return U.UserID;
                }
                // Any name match that did not use the super password clears an earlier
                // DoSave=false left from a super-password login.
                U.DoSave = true;

                // For CRS users the supplied password is ignored. Only the stored value is
                // checked.
                if (isCRSUser)
                {
                    if (string.Compare(U.LoginPassword, "CRS", false) != 0) continue;

                    return U.UserID;
                }
                else if (string.Compare(U.LoginPassword, userPassword, false) == 0) return U.UserID;
            }

            // 0 means no user matched. Valid user ids are positive.
            return 0;
        }
        #endregion

        /// <summary>
        ///   Gets a User from Users cache.
        /// </summary>
        public static SdlUserModel getUserFromUserID(int userID)
        {
            // Returns the cached model object itself, not a copy, or null when the cache is
            // missing or the id is not positive.
            if (SdlCache.Users != null && userID > 0)
            {
                foreach (var U in SdlCache.Users)
                {
                    if (userID == U.UserID) return U;
                }
            }
            return null;
        }

        /// <summary>
        ///   Gets a Users firstname and lastname from Users cache. Seperated by a space
        /// </summary>
        public static string GetUserFirstLastName(int userID)
        {
            // Unlike getUserFromUserID, this lookup does not check that the cache exists. It
            // returns null, not an empty string, for an unknown or non-positive id.
            if (userID > 0)
            {
                foreach (var U in SdlCache.Users)
                {
                    if (userID == U.UserID) return U.Firstname + " " + U.Lastname;
                }
            }
            return null;
        }

        /// <summary>
        /// Cuts the value to at most maxLength characters. Null or empty input is returned
        /// unchanged.
        /// </summary>
        private static string getStringMax(string pValue, int maxLength)
        {
            if (string.IsNullOrEmpty(pValue)) return pValue;
            if (pValue.Length > maxLength) pValue = pValue.Substring(0, maxLength);
            return pValue;
        }

        /// <summary>
        /// Looks for if pWaiterName already exists, then returns the UserID. If it does not exist it creates a
        /// user with the Lastname as only pWaiterName's Lastname and returns the new UserID. 
        /// The FirstName is the first part of pWaiterName that is delineated by a space. 
        /// If pWaiterName = Peter Rabbit then Firstname = Peter and Lastname = Rabbit.
        /// </summary>
        public static async Task<int> GetEmployeeID(string pWaiterName)
        {
            // The name is cut to 16 characters before it is split. For example, a 20-character
            // "Alexandra Johnson" becomes "Alexandra Johnso" before the first and last names are
            // taken from it.
            pWaiterName = getStringMax(pWaiterName, 16);

            string FirstName = string.Empty;
            string Lastname = pWaiterName;
            // The split happens at the first space. "Peter Rabbit" gives Peter and Rabbit, "Mary
            // Ann Smith" gives Mary and "Ann Smith", and a name without a space, or one starting
            // with a space, gives an empty first name with the whole value as the last name.
            int spfnaindx = pWaiterName.IndexOf(" ");
            if (spfnaindx > 0)
            {
                FirstName = pWaiterName.Substring(0, spfnaindx);
                Lastname = pWaiterName.Substring(spfnaindx + 1);
            }
            FirstName = FirstName.Trim();
            Lastname = Lastname.Trim();

            // The comparison ignores case and surrounding spaces, and the first cached user whose
            // first and last names both match is returned. Inactive users are included.
            if (SdlCache.Users != null)
            {
                foreach (var U in SdlCache.Users)
                {
                    if (U.Lastname.Trim().ToUpper() == Lastname.Trim().ToUpper()
                        && U.Firstname.Trim().ToUpper() == FirstName.Trim().ToUpper())
                    {
                        return U.UserID;
                    }
                }
            }

            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                   , LordaliaLogType.WebServicesEvent
                   , "Waiter not found: " + pWaiterName
                   + " (FirstName:" + FirstName + ", LastName:" + Lastname + "), Creating a new User");

            // A new user is created through Save, which assigns the id from the sequence because
            // UserID is -1. This user is not a super user.
            SdlUserModel model = new SdlUserModel();
            model.UserID = -1;
            model.IsSuperUser = false;
            model.LoginName = (FirstName + " " + Lastname).Trim();
            model.Firstname = FirstName;
            model.Lastname = Lastname;
            // The new user gets a fixed literal password and a LoginName made from the first and
            // last names.
            model.LoginPassword = "pos";

            // Save also rebuilds the cache, so a second call with the same name finds the new user
            // instead of creating another.
            model = await Save(model);
            if (model.Saved) return model.UserID;

            return -1;
        }

        /// <summary>
        ///   Gets a List of Super User objects from the Users table.
        /// </summary>
        public static async Task<List<SdlUserModel>> LoadAllSuperUsers()
        {
            // The filter is passed to LoadAll as raw SQL text.
            return await LoadAll("WHERE IsSuperUser=" + DatabaseHandler.SQLBoolean(true));
        }

        /// <summary>
        ///   Gets a List of User objects from the Users table.
        /// </summary>
        public static async Task<List<SdlUserModel>> LoadAll(string pSQLWhere = "")
        {
            // pSQLWhere is inserted as raw SQL between FROM and ORDER BY. It must therefore be
            // empty or a complete WHERE clause, as LoadAllSuperUsers passes.
            List<SdlUserModel> mUsers = new List<SdlUserModel>();

            try
            {
                // This is the same column list as Load plus ESDExported at index 48, and the
                // mapping below reads by the same positions. The rows are ordered by last name,
                // which is the order of SdlCache.Users.
                string SQLstr = " SELECT UserID,Username,cast(DecryptByPassPhrase(Username, [Password]) as nvarchar)" +
                                ",IsSuperUser,Pref3DView,PrefCellSize,PrefRoomDescSize,PrefShowSurname" +
                                ",PrefShowName,PrefShowGroupName,MaySwitchVenues,PrefTreeView,Last_VenueID,RibbonSettings" +
                                ",RibbonSettingsCMS,RibbonSettingsCSS,ThemeSelection,RecentFolios,LastLogin" +
                                ",Lastname,Firstname,IsActive,AuthApps,RefreshSpeed" +
                                ",FingerPrintImage1,FingerPrintImage2,FingerPrintImage3,RecentCMSFolios,AcceptedTerms" +
                                ",CommCalculateExclTaxes,CommDeductCCPerc,CommPercOnPosSales,CommPercOnAccomSales,CommPercOnConfSales" +
                                ",CommInclResExtras,CommInclConfExtras,AutoLogOffTime,FloatControl,FloatAmount,WebHomePageID" +
                                ",PrefTheme,PrefRoomsVisibleSimultaneously,TimeAndAttendance,PerHourRate,AutoLogout,CellNumber,CellCountryCode,MFA_GUID,ESDExported" +
                                " FROM SdUsers WITH (NOLOCK) " + pSQLWhere + " ORDER BY LastName";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);
                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        // Each row is mapped as in Load. The same default rules apply for NULL
                        // columns, for the comma-separated folio lists and for the
                        // DoSave-dependent super-user flag.
                        while (await SQLdta.ReadAsync())
                        {
                            var user = new SdlUserModel();
                            user.UserID = await DB.SQLGetId(SQLdta, 0);
                            user.LoginName = SQLdta.GetString(1);
                            user.LoginPassword = SQLdta.GetString(2);
                            user.IsSuperUser = user.DoSave ? SQLdta.GetBoolean(3) : true;
                            user.Draw3D = SQLdta.GetBoolean(4);
                            user.CellSize = SQLdta.GetByte(5);
                            user.RoomDescSize = SQLdta.GetByte(6);
                            user.ShowSurname = SQLdta.GetBoolean(7);
                            user.ShowName = SQLdta.GetBoolean(8);
                            user.ShowGroupNames = SQLdta.GetBoolean(9);
                            user.MaySwitchVenues = SQLdta.GetBoolean(10);
                            user.TreeLayout = await SQLdta.IsDBNullAsync(11) ? "" : SQLdta.GetString(11);
                            user.RibbonSettings = await SQLdta.IsDBNullAsync(13) ? "" : SQLdta.GetString(13);
                            user.RibbonSettingsCMS = await SQLdta.IsDBNullAsync(14) ? "" : SQLdta.GetString(14);
                            user.RibbonSettingsCSS = await SQLdta.IsDBNullAsync(15) ? "" : SQLdta.GetString(15);
                            user.ThemeSelection = await SQLdta.IsDBNullAsync(16) ? 0 : SQLdta.GetInt32(16);

                            string foliostr = await SQLdta.IsDBNullAsync(17) ? "" : SQLdta.GetString(17);
                            user.LastLogin = await SQLdta.IsDBNullAsync(18) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : SQLdta.GetDateTime(18);
                            user.Lastname = await SQLdta.IsDBNullAsync(19) ? "" : SQLdta.GetString(19);
                            user.Firstname = await SQLdta.IsDBNullAsync(20) ? "" : SQLdta.GetString(20);
                            user.IsActive = SQLdta.GetBoolean(21);
                            user.AuthApps = (ShAppTypes)(await DB.SQLGetId(SQLdta, 22));
                            user.RefreshSpeed = await DB.SQLGetId(SQLdta, 23);
                            user.RecentFolios.Clear();
                            if (foliostr != "")
                            {
                                var folios = foliostr.Split(',');
                                if (folios != null)
                                {
                                    for (int i = 0; i < folios.Length; i++) user.RecentFolios.Add(folios[i]);
                                }
                            }
                            if (await SQLdta.IsDBNullAsync(24) == false)
                            {
                                user.Fingerprint1 = (byte[])SQLdta.GetValue(24);
                            }
                            if (await SQLdta.IsDBNullAsync(25) == false)
                            {
                                user.Fingerprint2 = (byte[])SQLdta.GetValue(25);
                            }
                            if (await SQLdta.IsDBNullAsync(26) == false)
                            {
                                user.Fingerprint3 = (byte[])SQLdta.GetValue(26);
                            }
                            foliostr = await SQLdta.IsDBNullAsync(27) ? "" : SQLdta.GetString(27);
                            user.RecentCMSFolios.Clear();
                            if (foliostr != "")
                            {
                                var folios = foliostr.Split(',');
                                if (folios != null)
                                {
                                    for (int i = 0; i < folios.Length; i++) user.RecentCMSFolios.Add(folios[i]);
                                }
                            }

                            user.TCsAccepted = SQLdta.GetBoolean(28);

                            user.CommCalculateExclTaxes = SQLdta.GetBoolean(29);
                            user.CommDeductCCPerc = await SQLdta.IsDBNullAsync(30) ? 0 : SQLdta.GetDouble(30);
                            user.CommPercOnPosSales = await SQLdta.IsDBNullAsync(31) ? 0 : SQLdta.GetDouble(31);
                            user.CommPercOnAccomSales = await SQLdta.IsDBNullAsync(32) ? 0 : SQLdta.GetDouble(32);
                            user.CommPercOnConfSales = await SQLdta.IsDBNullAsync(33) ? 0 : SQLdta.GetDouble(33);
                            user.CommInclResExtras = (await SQLdta.IsDBNullAsync(34)) ? false : SQLdta.GetBoolean(34);
                            user.CommInclConfExtras = (await SQLdta.IsDBNullAsync(35)) ? false : SQLdta.GetBoolean(35);

                            user.AutoLogOffTime = await DB.SQLGetId(SQLdta, 36);
                            user.FloatControl = await DB.SQLGetBoolean(SQLdta, 37);
                            user.FloatAmount = await SQLdta.IsDBNullAsync(38) ? 0 : SQLdta.GetDecimal(38);

                            user.WebHomePageID = await DB.SQLGetId(SQLdta, 39);
                            user.CalendarTheme = (CalendarThemes)((await SQLdta.IsDBNullAsync(40)) ? (int)CalendarThemes.Light : SQLdta.GetInt32(40));
                            user.RoomsVisibleSimultaneously = (await SQLdta.IsDBNullAsync(41)) ? -1 : SQLdta.GetInt32(41);
                            
                            user.TimeAndAttendance = (await SQLdta.IsDBNullAsync(42)) ? false : SQLdta.GetBoolean(42);
                            user.PerHourRate = (await SQLdta.IsDBNullAsync(43)) ? 0 : SQLdta.GetDecimal(43);
                            user.AutoLogout = (await SQLdta.IsDBNullAsync(44)) ? true : SQLdta.GetBoolean(44);
                            user.CellNumber = (await SQLdta.IsDBNullAsync(45)) ? "" : SQLdta.GetString(45);
                            user.CellCountryCode = (await SQLdta.IsDBNullAsync(46)) ? "" : SQLdta.GetString(46);
                            user.MFA_GUID = (await SQLdta.IsDBNullAsync(47)) ? "" : SQLdta.GetString(47);
                            // Only the list load reads ESDExported. Load leaves it at the model
                            // default.
                            user.ESDExported = (await SQLdta.IsDBNullAsync(48)) ? false : SQLdta.GetBoolean(48);

                            // Every user needs one extra dashboard query, so rebuilding the cache
                            // costs one query per user plus this select.
                            user.DashboardItems = await Dashboard.LoadUsersDashboardSetup(user.UserID);

                            mUsers.Add(user);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("SdlUsers : Error in Users table, could not read all the Users' details...", e);
            }

            return mUsers;
        }

        ///<Summary>
        ///   Save only the Super User flag in the Users table, the setting is based on pSuperUser parameter.
        ///</Summary>
        public static async Task<bool> SetSuperUser(int pUserID, bool pSuperUser, int pActiveUserID)
        {
            bool saved = false;
            // Both the target user and the acting user must be positive ids, because the activity
            // log entry needs the acting user.
            if (pUserID <= 0 || pActiveUserID <= 0) return false;

            try
            {
                string SQLstr = "UPDATE SdUsers SET IsSuperUser=" + DatabaseHandler.SQLBoolean(pSuperUser)
                                                + " WHERE UserID=" + pUserID.ToString();

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr);

                    int rowsaffected = await DB.ExecuteNonQuery();
                    saved = (rowsaffected > 0) ? true : false;
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so the method returns false rather than
                // throwing.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID
                   , LordaliaLogType.SDLErrorLog
                   , "", e);
            }
            // The activity entry is written before the cache reload, so GetUserFirstLastName reads
            // the name from the cache as it was before the change.
            if (saved)
            {
                await SdlActivityLog.AddActivity("User changed security settings for " + GetUserFirstLastName(pUserID)
                    , ActivityCategory.Configuration, -1, pActiveUserID);
                SdlCache.Users = await LoadAll("");
            }

            return saved;
        }

        ///<Summary>
        ///   Check if pPassword already exists.
        ///</Summary>
        public static async Task<bool> PasswordExists(int pUserID, string pPassword)
        {
            // Every other user's password is decrypted in SQL and compared with pPassword. pUserID
            // is excluded, so the check finds a clash with a different user only.
            return await DBUtils.Exists("SdUsers", "WHERE cast(DecryptByPassPhrase(Username, [Password]) as nvarchar)="
                + DBUtils.SQLString(pPassword, false)
                + " AND UserID<>" + pUserID.ToString());
        }

        ///<Summary>
        ///   Check if pUsername already exists.
        ///</Summary>
        public static bool UsernameExists(int pUserID, string pUsername)
        {
            // The username check reads only the cache. It ignores case and surrounding spaces,
            // checks only active users, and excludes pUserID.
            pUsername = pUsername.ToLower().Trim();
            return (SdlCache.Users.Any(U => (U.IsActive
                                             && U.UserID != pUserID
                                             && U.LoginName.ToLower().Trim().Equals(pUsername))));
        }

        /// <summary>
        /// For a cached user, clears that user's open reservations, recipes and rates and returns
        /// true. An id not in the cache returns false and nothing is removed.
        /// </summary>
        public static async Task<bool> ActivateUser(int uID)
        {
            foreach (var U in SdlCache.Users)
            {
                if (U.UserID == uID)
                {
                    await SdlOpenReservations.RemoveUserReservations(U.UserID);
                    await SdlOpenRecipes.RemoveUserRecipes(U.UserID);
                    await SdlOpenRates.RemoveUserRates(U.UserID);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns "" for an id that is not in the cache, unlike GetUserFirstLastName, which
        /// returns null.
        /// </summary>
        public static string UserDisplayName(int pUserID)
        {
            foreach (var S in SdlCache.Users)
            {
                if (pUserID == S.UserID) return UserDisplayName(S);
            }
            return "";
        }

        /// <summary>
        /// A null user gives "". Otherwise the first and last names are joined with one space, even
        /// if one of them is empty.
        /// </summary>
        public static string UserDisplayName(SdlUserModel pUser)
        {
            if (pUser == null) return "";

            return pUser.Firstname + " " + pUser.Lastname;
        }

        /// <summary>
        /// Same as getUserFromUserID except that a null cache is not checked first.
        /// </summary>
        public static SdlUserModel GetUserFromUserID(int userID)
        {
            if (userID > 0)
            {
                foreach (var U in SdlCache.Users)
                {
                    if (userID == U.UserID) return U;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the id from POSUserExist only if that user is a super user, and -1 otherwise. A
        /// failed lookup (0) therefore also comes back as -1.
        /// </summary>
        public static async Task<int> GetSuperUserPassword(string pPassword)
        {
            bool mAllow = false;

            int result = await POSUserExist(pPassword);
            if (result > 0)
            {
                SdlUserModel U = GetUserFromUserID(result);
                if (U.IsSuperUser) mAllow = true;
            }

            // Any id from POSUserExist is positive and belongs to a cached user, so the lookup
            // above found it.
            if (mAllow) return result;
            return -1;
        }

        /// <summary>
        /// Finds a POS user from a password alone. The first active user with the POS app flag
        /// whose stored password matches is returned, so a shared password resolves to whichever
        /// user comes first in last-name order. The result is 0 if nothing matches.
        /// </summary>
        public static async Task<int> POSUserExist(string pPassword)
        {
            string superPassword = pPassword;
            
            string Test = await Utils.GetSuperPassword(SdlCache.ActiveVenue.VenueID);

            // The venue super password returns the first active super user that has POS rights and
            // a stored password other than the CRS literal. If no such user exists, the search
            // falls through to the normal password match below.
            if (string.Compare(superPassword, Test, false) == 0)
            {
                for (int i = 0; i < SdlCache.Users.Count; i++)
                {
                    if ((SdlCache.Users[i].IsActive) && (SdlCache.Users[i].IsSuperUser)
                        && ((SdlCache.Users[i].AuthApps & ShAppTypes.POS) == ShAppTypes.POS) 
                        && (string.Compare(SdlCache.Users[i].LoginPassword, "CRS", false) != 0))
                    {
                        return SdlCache.Users[i].UserID;
                    }
                }
            }

            // Users whose stored password is the CRS literal are excluded, so typing that literal
            // never matches them here.
            for (int i = 0; i < SdlCache.Users.Count; i++)
            {
                SdlUserModel U = SdlCache.Users[i];
                if (((U.IsActive)
                    && ((U.AuthApps & ShAppTypes.POS) == ShAppTypes.POS) 
                    && (string.Compare(U.LoginPassword, "CRS", false) != 0)
                    && (string.Compare(U.LoginPassword, pPassword, false) == 0)))
                {
                    return U.UserID;
                }
            }
            return 0;
        }
    }
}
