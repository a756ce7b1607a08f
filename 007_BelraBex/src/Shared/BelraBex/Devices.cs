/*
 * Grants or refuses an app on a device by reading the active venue's licence serial, and keeps a
 * Devices table of registered MAC addresses per app type. The serial is stored Base64-encoded on
 * the cached active venue. DecodeSerial turns it back into text, SubstringSerial splits it on '|',
 * and MayExecuteApp checks the fields by position: a venue-name key from field 0, a status number
 * in field 1, an expiry date in field 4, and 'appType-limit' entries from field 5 on. Save runs
 * that check before inserting a device row, and the check calls Remove and GetAppCount to enforce
 * each product's device limit. Every database call opens its own handler from DatabaseHandler and
 * disposes it when done.
 */
using DatabaseHandlers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Logging;

namespace BelraBex {
    public class Devices {

        /// <summary>
        /// Runs the licence check first and returns its result unchanged when refused, so a refused
        /// device is never inserted. When the check passes for a device with a MAC, it has already
        /// deleted any rows for the same MAC and app type, so this insert leaves a single row for
        /// that pair.
        /// </summary>
        public static async Task<DeviceExecuteInfo> Save(DeviceInfo pDeviceInfo)
        {
            var executeInfo = await MayExecuteApp(pDeviceInfo);
            if (!executeInfo.MayExecute)
            {
                return executeInfo;
            }

            // A passed check with no MAC or a non-positive app type returns the granted result
            // without writing anything, so callers see MayExecute true even though no row exists.
            if (string.IsNullOrEmpty(pDeviceInfo.MacAddress) || pDeviceInfo.AppType <= 0) {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.User, "Device Info NOT VALID (AppType: " + pDeviceInfo.AppType + " MacAddress: " + pDeviceInfo.MacAddress + ")", log: false);
                return executeInfo;
            }
            // The key comes from the shared sequence named after the table rather than from the
            // database, so it is fetched before the command text is built.
            var NextPrimaryID = await SdlSequence.GetNextValue("Devices");
            var SQLcmd = "INSERT INTO Devices (PrimaryID, AppType, MacAddress) VALUES ( " + DBUtils.SQLSetIdStr(NextPrimaryID) + "," + DBUtils.SQLSetIdStr(pDeviceInfo.AppType) + ",@MAC)";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
                try {
                    DB.CreateCommand(SQLcmd);
                    // The MAC is stored trimmed, while Remove compares the value it receives as
                    // given.
                    DB.AddParameter("@MAC", DbType.String, pDeviceInfo.MacAddress.Trim());
                    await DB.ExecuteNonQuery();
                } catch (Exception ex) {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.User, "Could not save Device Info (AppType: " + pDeviceInfo.AppType + " MacAddress: " + pDeviceInfo.MacAddress + ")", exception: ex, log: false);
                    // The failure is logged and then rethrown wrapped with the inner exception
                    // kept, so callers must handle it; no execute result is returned on this path.
                    throw new Exception("Could not save Device Info", ex);
                }
                return executeInfo;
            }
        }

        /// <summary>
        /// Deletes every row for the MAC and app type and reports whether at least one was removed.
        /// Invalid input logs and returns false without touching the database, while database
        /// failures are logged and rethrown.
        /// </summary>
        public static async Task<bool> Remove(string pMacAddr, int pAppType)
        {
            if (string.IsNullOrEmpty(pMacAddr) || pAppType <= 0)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.User, "Remove Device Info NOT VALID (AppType: " + pAppType + " MacAddress: " + pMacAddr + ")", log: false);
                return false;
            }
            try
            {
                var SQLcmd = "DELETE FROM Devices WHERE MacAddress=@MAC AND AppType=" + pAppType;
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLcmd);
                    DB.AddParameter("@MAC", DbType.String, pMacAddr);
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.User, "Could not DELETE Device Info (MacAddress: " + pMacAddr + " AppType:" + pAppType + ")", exception: ex, log: false);
                throw new Exception("Could not save Device Info", ex);
            }
        }

        /// <summary>
        /// Reads every device row into a new list in reader order. An empty table yields an empty
        /// list, and any failure is rethrown wrapped with the inner exception kept.
        /// </summary>
        public static async Task<List<DeviceInfo>> LoadAll()
        {
            var deviceInfo = new List<DeviceInfo>();
            try {
                var SQLcmd = "SELECT PrimaryID,AppType,MacAddress FROM Devices";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler()) {
                    DB.CreateCommand(SQLcmd);
                    using (DbDataReader SQLdta = await DB.ExecuteReader()) {
                        if (SQLdta.HasRows) {
                            while (await SQLdta.ReadAsync()) {
                                deviceInfo.Add(new DeviceInfo() {
                                    PrimaryID = await DB.SQLGetId(SQLdta, 0),
                                    AppType = await DB.SQLGetId(SQLdta, 1),
                                    MacAddress = await DB.SQLGetString(SQLdta, 2)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                throw new Exception("Could not LoadAll Device Info", ex);
            }
            return deviceInfo;
        }

        public static async Task<List<Infrastructure.Common.SHD.Structs.ProductCountStruct>> GetAllAppTypeCount()
        {
            List<Infrastructure.Common.SHD.Structs.ProductCountStruct> prodDevInfo = new List<Infrastructure.Common.SHD.Structs.ProductCountStruct>();
            try
            {
                // The SQL Server NOLOCK hint reads without taking shared locks, so counts may
                // include rows from uncommitted writes.
                var SQLcmd = "SELECT AppType,COUNT(*) FROM Devices WITH (NOLOCK) GROUP BY AppType";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLcmd);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                var appType = await DB.SQLGetId(SQLdta, 0);
                                // The numeric app type is turned into text and parsed by
                                // Enum.Parse, which accepts a number string and returns that value
                                // even when no member has it; for example 7 becomes (ShAppTypes)7.
                                var productCode = getProductCodeEnum(appType.ToString());
                                // App types with no named member are therefore dropped from the
                                // result rather than reported.
                                if (Enum.IsDefined(typeof(Infrastructure.Common.Enums.ShAppTypes), productCode))
                                {
                                    prodDevInfo.Add(new Infrastructure.Common.SHD.Structs.ProductCountStruct()
                                    {
                                        EnumID = (int)productCode,
                                        ProductCode = productCode.ToString(),
                                        Count = await DB.SQLGetId(SQLdta, 1)
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not LoadAll Device Info", ex);
            }
            return prodDevInfo;
        }

        /// <summary>
        /// Returns how many rows exist for the app type, and zero when the reader yields no row.
        /// </summary>
        public static async Task<int> GetAppCount(int pAppEnumID)
        {
            try
            {
                var SQLcmd = "SELECT COUNT(*) FROM Devices WITH (NOLOCK) WHERE AppType=" + pAppEnumID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLcmd);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta.HasRows)
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                return await DB.SQLGetId(SQLdta, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not LoadAll Device Info", ex);
            }
            return 0;
        }

        /// <summary>
        /// Development machines skip licensing entirely. Elsewhere the check runs with an empty
        /// MAC, which still tests serial, status, expiry and product registration but skips the
        /// device-limit step that needs a MAC.
        /// </summary>
        public static async Task<bool> MayExecuteApp(int pAppEnumID) {
            if (Methods.IsLordaliaDevelopmentPC()) {
                return true;
            }
            return (await MayExecuteApp(new DeviceInfo() { AppType = pAppEnumID })).MayExecute;
        }

        /// <summary>
        /// Starts from a granted result and flips it to refused with a message at the first failing
        /// test: decodable serial, field count, venue-name key, venue status, expiry date, product
        /// entry, device limit. Any exception inside the try, such as a short field or an
        /// unparsable number, ends as a refused result with a generic message rather than
        /// propagating.
        /// </summary>
        public static async Task<DeviceExecuteInfo> MayExecuteApp(DeviceInfo pDeviceInfo) {
            
            DeviceExecuteInfo executeInfo = new DeviceExecuteInfo {
                MayExecute = true,
                ExecuteMessage = ""
            };
            
            string MayExecuteString = "";
            
            DateTime todaysDate = Methods.GetCurrentDate().Date;
            
            // ExpiryValue must be Base64; null or undecodable text yields an empty string and is
            // refused here.
            string DecryptedSerial = DecodeSerial(GarletorCache.ActiveVenue.ExpiryValue);
            if (string.IsNullOrEmpty(DecryptedSerial)) {
                executeInfo.MayExecute = false;
                executeInfo.ExecuteMessage = "Serial number not valid for this venue.\n\nPlease contact Lordalia support.";
                return executeInfo;
            }

            var substringSerial = SubstringSerial(DecryptedSerial);

            try {
                // A serial with exactly four fields passes this test, but index 4 is read below,
                // so it throws there and ends in the catch as a refused result.
                if (substringSerial.Length <= 3) {
                    executeInfo.MayExecute = false;
                    executeInfo.ExecuteMessage = "Serial number not valid for this venue.\n\nPlease contact Lordalia support.";
                    return executeInfo;
                }
                MayExecuteString = MayExecuteString + substringSerial[0].Substring(3, 1);
                MayExecuteString = MayExecuteString + substringSerial[0].Substring(0, 1);
                MayExecuteString = MayExecuteString + substringSerial[0].Substring(2, 1);
                MayExecuteString = MayExecuteString + substringSerial[0].Substring(1, 1);

                // Field 0 needs at least four characters; shorter text throws from Substring and
                // is caught.
                if (!VenueNameMatchesSerial(substringSerial, GarletorCache.ActiveVenue.Name)) {
                    executeInfo.MayExecute = false;
                    executeInfo.ExecuteMessage = "Serial number not valid for this venue.\n\nPlease contact Lordalia support.";
                    return executeInfo;
                }

                int iInt32;
                
                // A non-numeric status is not a refusal; only a parsed value of 2 or 4 stops the
                // app.
                if (Int32.TryParse(substringSerial[1], out iInt32))
                {
                    if (iInt32 == 2 || iInt32 == 4) //2 is deleted, 4 is suspended venues
                    {
                        return new DeviceExecuteInfo() { ExecuteMessage = "Your venue is not active with Lordalia.\n\nThere may be an error with your license key, please contact Lordalia support.", MayExecute = false };
                    }
                }

                // Field 4 is read at fixed positions: characters 0-1 give the day, 3-4 the month
                // and 6-9 the year. Non-digits or an impossible date throw and are caught.
                var sInt32day = Convert.ToInt32(substringSerial[4].Substring(0, 2));
                var sInt32month = Convert.ToInt32(substringSerial[4].Substring(3, 2));
                var sInt32year = Convert.ToInt32(substringSerial[4].Substring(6, 4));

                var substringDate = new DateTime(sInt32year, sInt32month, sInt32day);
                // Strict less-than keeps the serial valid through the expiry day itself and
                // refuses from the following day.
                if (substringDate.Date < Methods.GetCurrentDate().Date)
                {
                    executeInfo.MayExecute = false;
                    executeInfo.ExecuteMessage = "Your " + ((GarletorCache.ActiveVenue.IsTrail) ? " trial " : " serial number ") + "has expired.\n\nPlease contact Lordalia support.";
                    return executeInfo;
                }

                if (substringSerial.Length > 4)
                {
                    char commaSeparator = '-';
                    var configLines = new string[] { };

                    var registeredForProduct = false;
                    // Product entries start at field 5, and each is split on '-' into an app type
                    // and a limit; the first entry whose app type equals the request wins. With
                    // exactly five fields the loop does not run and the request counts as
                    // unregistered.
                    for (var i = 5; i < substringSerial.Length; i++) {

                        configLines = substringSerial[i].Split(commaSeparator);
                        if (pDeviceInfo.AppType == Convert.ToInt32(configLines[0])) {
                            registeredForProduct = true;
                            break;
                        }
                    }

                    if (registeredForProduct) {
                        if (configLines.Length != 0 && !string.IsNullOrEmpty(pDeviceInfo.MacAddress)) {
                            // The device's own rows are removed before counting, so a device that
                            // starts again is not counted against itself. When the call came from
                            // Save, the row is then added back by its insert.
                            await Remove(pDeviceInfo.MacAddress, pDeviceInfo.AppType);
                            // A limit of zero means no limit. Otherwise the current count plus
                            // this device must not exceed it: with limit 3 and two other devices,
                            // 2 + 1 = 3 passes, and with three it is 4 > 3 and is refused. An
                            // entry with no limit part throws on index 1 and is caught.
                            if (Convert.ToInt32(configLines[1])!= 0 && (await GetAppCount(pDeviceInfo.AppType) + 1) > Convert.ToInt32(configLines[1])) {
                                executeInfo.MayExecute = false;
                                executeInfo.ExecuteMessage = "You have reached your limit for this product.\n\nPlease contact Lordalia support.";
                                return executeInfo;
                            }
                        }
                    }
                    else {
                        executeInfo.MayExecute = false;
                        executeInfo.ExecuteMessage = "You are not registered for this product.\n\nThere may be an error with your license key, please contact Lordalia support.";
                        return executeInfo;
                    }
                }
                else
                {
                    executeInfo.MayExecute = false;
                    executeInfo.ExecuteMessage = "You are not registered for any products.\n\nThere may be an error with your license key, please contact Lordalia support.";
                    return executeInfo;
                }
            } catch (Exception ex) {
                // The exception is logged under the invalid-serial type before the refused result
                // is returned.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.InvalidSerial, "", exception: ex, log: false);
                executeInfo.MayExecute = false;
                executeInfo.ExecuteMessage = "Could not validate serial number for this venue.\n\nPlease contact Lordalia support.";
            }
            return executeInfo;
        }

        /// <summary>
        /// UTF8 GetString replaces bad bytes rather than throwing, so this reports whether the text
        /// is Base64. Null input throws inside the try and also gives false.
        /// </summary>
        public static bool ValidEncryptedSerial(string pSerial) {
            try {
                var serialBytes = Convert.FromBase64String(pSerial);
                var decodedSerialString = Encoding.UTF8.GetString(serialBytes);
            } catch(Exception ex) {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.DeviceManagement, "", exception: ex, log: false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decoding happens twice, once inside the validity test and once here, and any undecodable
        /// or null input returns an empty string.
        /// </summary>
        public static string DecodeSerial(string pEncryptedSerial) {
            if (ValidEncryptedSerial(pEncryptedSerial)) {
                var serialBytes = Convert.FromBase64String(pEncryptedSerial);
                return Encoding.UTF8.GetString(serialBytes);
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks only the status field, not expiry or venue name. A null or empty ExpiryValue is
        /// unauthorised, and a non-numeric status counts as authorised. The decoded serial must
        /// split into at least two fields, otherwise indexing field 1 throws.
        /// </summary>
        public static bool IsVenueAuthorised() {
            if (string.IsNullOrEmpty(GarletorCache.ActiveVenue.ExpiryValue)) {
                return false;
            }
            var substringSerial = SubstringSerial(DecodeSerial(GarletorCache.ActiveVenue.ExpiryValue));
            int iInt32;
            if (Int32.TryParse(substringSerial[1], out iInt32))
            {
                if (iInt32 == 2 || iInt32 == 4) //2 is deleted, 4 is suspended venues
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Empty entries are kept, so every field keeps its position even when blank, which the
        /// index-based reads rely on.
        /// </summary>
        public static string[] SubstringSerial(string pDecryptedSerial) {
            return pDecryptedSerial.Split('|');
        }

        /// <summary>
        /// Builds a four-character key from field 0 by taking its characters at positions 3, 0, 2
        /// and 1 in that order, for example "abcd" gives "dacb". The venue name must begin with
        /// that key, compared case-sensitively under the current culture.
        /// </summary>
        public static bool VenueNameMatchesSerial(string[] pSubstringSerial, string pVenueName) {
            string VenueCheck = "";
            VenueCheck = VenueCheck + pSubstringSerial[0].Substring(3, 1) + pSubstringSerial[0].Substring(0, 1) + pSubstringSerial[0].Substring(2, 1) + pSubstringSerial[0].Substring(1, 1);
            return pVenueName.StartsWith(VenueCheck);
        }

        /// <summary>
        /// Numeric text is parsed as a value and other text by member name. A string that is
        /// neither makes Enum.Parse throw, which GetAllAppTypeCount wraps and rethrows.
        /// </summary>
        private static Infrastructure.Common.Enums.ShAppTypes getProductCodeEnum(string pProdCode)
        {
            Infrastructure.Common.Enums.ShAppTypes prodEnum;
            if (pProdCode == "CHECK-IN")
            {
                prodEnum = Infrastructure.Common.Enums.ShAppTypes.HseManager;
            }
            else
            {
                prodEnum = (Infrastructure.Common.Enums.ShAppTypes)Enum.Parse(typeof(Infrastructure.Common.Enums.ShAppTypes), pProdCode);
            }
            return prodEnum;
        }
    }
}
