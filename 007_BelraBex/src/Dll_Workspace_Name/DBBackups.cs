/*
 * Creates, prunes, transfers and restores SQL Server database backups for a venue. DataBaseBackup
 * picks a folder and file name pattern from hosting, migration and hybrid POS state, runs BACKUP
 * DATABASE, and for non-migrated setups zips the file and may copy it to an alternate folder
 * before deleteOldBackups removes files older than 31 days. The upload and download methods move
 * zipped backups to and from an FTP server. DataBaseRestore can download first, then unzips into
 * the Backup folder and restores over the current database through the master catalog. zipFile and
 * unzipFile rely on a .zip and a .dat sharing one base name in one folder.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Ionic.Zip;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Infrastructure.Common.Structs;
using System.Threading.Tasks;
using Infrastructure.Common.Utilities;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public class DBBackups
    {
        /// <summary>
        /// Builds the per-venue folder on the S: drive with a trailing backslash, e.g. venue 42
        /// gives S:\42\, so a file name can be appended directly.
        /// </summary>
        private static string getRemoteVenueDirectory(int pVenueID)
        {
            return @"S:\" + pVenueID.ToString() + @"\";
        }

        /// <summary>
        /// Returns false at once for a SymDS client, leaving both out values empty. Otherwise
        /// backPath receives the folder and backFile the final file name: .zip for non-migrated
        /// setups when zipping succeeds, .dat otherwise. Any exception is logged and gives false,
        /// and the out values may then be partly set.
        /// </summary>
        public static bool DataBaseBackup(int venueID, bool pIsSymDSClient, out string backPath, out string backFile, DateTime pToday, bool pIsHyrbidPos = false)
        {
            backPath = backFile = "";
            if (pIsSymDSClient)
            {
                return false;
            }


            try
            {
                string path = "";
                bool isMigrated = Methods.IsDBMigrated(venueID);
                // Hosted, non-hybrid venues use the S: share when migrated or a Database folder
                // inside the base directory; every other case uses a Database folder one level
                // above the base directory.
                if (Methods.IsHosted() && !pIsHyrbidPos)
                {
                    if (isMigrated)
                    {
                        path = getRemoteVenueDirectory(venueID);
                    }
                    else
                    {
                        path = AppDomain.CurrentDomain.BaseDirectory + "\\Database";
                    }
                }
                else
                {
                    path = AppDomain.CurrentDomain.BaseDirectory + "..\\Database";
                }

                if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }

                // Only non-migrated setups nest a Backup subfolder and append a trailing
                // separator.
                if (!isMigrated)
                {
                    path += "\\Backup";
                }
                if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }

                if (!isMigrated)
                {
                    path += "\\";
                }
                // Both formats are minute-precise; non-migrated names use dashes and migrated ones
                // underscores. deleteOldBackups matches only the prefix, so the date part does not
                // affect pruning.
                string date = "";
                if (!isMigrated)
                {
                    date = pToday.ToString("yyyy-MM-dd-HH-mm");
                }
                else
                {
                    date = pToday.ToString("yyyy_MM_dd_HH_mm");
                }

                backPath = path;
                // Patterns: hybrid POS lo<venue>-hybridPOS-<date>.dat, migrated
                // <venue>_<date>.dat, otherwise lo<venue>-<date>.dat. Hybrid takes precedence even
                // when migrated, and zipped hybrid files still match the lo<venue>-*.zip pruning
                // pattern.
                if (pIsHyrbidPos)
                {
                    backFile = "lo" + venueID.ToString() + "-hybridPOS-" + date + ".dat";
                }
                else if (isMigrated)
                {
                    backFile = venueID.ToString() + "_" + date + ".dat";
                }
                else
                {
                    backFile = "lo" + venueID.ToString() + "-" + date + ".dat";
                }

                using (IDatabase DBHandle = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The path is embedded in the T-SQL text, so it is resolved by the SQL Server
                    // service on its own machine. WITH FORMAT overwrites existing media at that
                    // path, a timeout of 0 removes the time limit, and Wait blocks until the
                    // backup ends.
                    var excuteStr = "BACKUP DATABASE [" + DBHandle.Database() + "] TO DISK='" + backPath + backFile + "' WITH FORMAT";
                    DBHandle.CreateCommand(excuteStr, null);
                    DBHandle.SetCommandTimeout(0);
                    DBHandle.ExecuteScalar().Wait();
                }

                var tempInternalPath = string.Empty;
                // On a successful zip the .dat is deleted and backFile switches to the .zip name;
                // if zipping fails, the .dat is kept and returned.
                if (!isMigrated)
                {
                    var tempFile = backFile.Replace(".dat", ".zip");
                    if (zipFile(tempFile, backPath, false, backFile, ""))
                    {
                        File.Delete(backPath + backFile);
                        backFile = tempFile;
                    }

                    #region Lordalia Config

                    // An optional JSON config one folder above the base directory may name an
                    // AlternatePath. When that folder exists, the backup is copied there,
                    // overwriting a file of the same name, and that folder is pruned too. Errors
                    // here are logged but do not fail the backup.
                    var tempLordaliaConfigPath = AppDomain.CurrentDomain.BaseDirectory + "..\\LordaliaConfig.json";
                    try
                    {
                        if (File.Exists(tempLordaliaConfigPath))
                        {
                            var tempLordaliaConfig = JsonConvert.DeserializeObject<LordaliaConfig>(File.ReadAllText(tempLordaliaConfigPath));
                            var tempAlternatePath = tempLordaliaConfig.AlternatePath;
                            if (!string.IsNullOrEmpty(tempAlternatePath) && Directory.Exists(tempAlternatePath))
                            {
                                File.Copy(backPath + backFile, Path.Combine(tempAlternatePath, backFile), true);

                                tempInternalPath = tempAlternatePath;
                            }
                        }
                    }
                    catch (Exception tempE) { CustomLogger.CreateLog(venueID, LordaliaLogType.CLIENT_BACKUPS, tempE.Message, tempE); }

                    #endregion
                }

                // Pruning runs only after the new file is written. tempInternalPath stays empty
                // unless the alternate copy succeeded, and an empty path is skipped because
                // Directory.Exists returns false for it.
                deleteOldBackups(venueID, backPath, tempInternalPath, pToday, isMigrated);

                return true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(venueID, LordaliaLogType.CLIENT_BACKUPS, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes backups whose creation date is more than 31 whole days before pToday's date.
        /// Example: if pToday is day 40, a file from day 8 (32 days) is deleted and one from day 9
        /// (31 days) is kept. Migrated layouts match &lt;venue&gt;_*.dat in path only; others match
        /// lo&lt;venue&gt;-*.zip in both path and secondryPath. Missing folders are skipped.
        /// </summary>
        private static void deleteOldBackups(int venueID, string path, string secondryPath, DateTime pToday, bool pIsMigrated)
        {
            if (pIsMigrated)
            {
                if (Directory.Exists(path))
                {
                    var directory = new DirectoryInfo(path);
                    var files = directory.GetFiles(venueID.ToString() + "_*.dat");
                    foreach (var file in files)
                    {
                        if ((pToday.Date - file.CreationTime.Date).Days > 31)
                            File.Delete(file.FullName);
                    }
                }
            }
            else
            {
                if (Directory.Exists(path))
                {
                    var directory = new DirectoryInfo(path);
                    var files = directory.GetFiles("lo" + venueID.ToString() + "-*.zip");
                    foreach (var file in files)
                    {
                        if ((pToday.Date - file.CreationTime.Date).Days > 31)
                            File.Delete(file.FullName);
                    }
                }

                if (Directory.Exists(secondryPath))
                {
                    var directory = new DirectoryInfo(secondryPath);
                    var files = directory.GetFiles("lo" + venueID.ToString() + "-*.zip");
                    foreach (var file in files)
                    {
                        if ((pToday.Date - file.CreationTime.Date).Days > 31)
                            File.Delete(file.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches &lt;pFilename&gt;.zip from the Client_Backups folder on the FTP server into the
        /// Database\Backup folder one level above the base directory. That folder must already
        /// exist, as DataBaseRestore ensures; any error is logged and gives false.
        /// </summary>
        public static bool DownloadBackupFile(string pFilename)
        {
            try
            {
                using (var request = new WebClient())
                {
                    request.Credentials = new NetworkCredential("ftpuser1", "FTP_PASSWORD_PLACEHOLDER");

                    var tempUrl = new Uri(string.Format("ftp://{0}:{1}/{2}", "ftp-backups.example", 21, "Client_Backups/" + pFilename + ".zip"));
                    request.DownloadFile(tempUrl, AppDomain.CurrentDomain.BaseDirectory + "..\\DataBase\\Backup\\" + pFilename + ".zip");
                }
                return true;
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.NORMAL, e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Returns a backup's bytes after appending .zip to pBackup.BackupName, which changes the
        /// caller's object. onCloud takes precedence: the file is streamed from the FTP server into
        /// a temporary file in the current directory and read back, and a failure returns null
        /// without trying the local copy. Otherwise onLocal reads from Database\Backup; a missing
        /// folder gives null, while a missing file throws. With neither flag set the result is
        /// null.
        /// </summary>
        public static async Task<byte[]> DownloadWEBBackupFile(BackupDetails pBackup)
        {
            pBackup.BackupName += ".zip";
            if (pBackup.onCloud)
            {
                try
                {
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://ftp-backups.example:21/Client_Backups/" + pBackup.BackupName);
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = new NetworkCredential("ftpuser1", "FTP_PASSWORD_PLACEHOLDER");
                    request.UsePassive = true;
                    request.UseBinary = true;
                    request.EnableSsl = false;
                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            using (FileStream fileStream = new FileStream(pBackup.BackupName, FileMode.Create))
                            {
                                await responseStream.CopyToAsync(fileStream);
                            }
                            return File.ReadAllBytes(pBackup.BackupName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(-1, LordaliaLogType.NORMAL, ex.Message, ex);
                    return null;
                }
                finally
                {
                    // finally runs after the bytes are read, so the temporary file is removed on
                    // success and failure alike.
                    if (File.Exists(pBackup.BackupName))
                        File.Delete(pBackup.BackupName);
                }
            }

            if (pBackup.onLocal)
            {
                string path;
                // Uses the same folder choice as a non-migrated DataBaseBackup but ignores hybrid
                // POS and migration state.
                if (Methods.IsHosted())
                {
                    path = AppDomain.CurrentDomain.BaseDirectory + "\\Database";
                }
                else
                {
                    path = AppDomain.CurrentDomain.BaseDirectory + "..\\Database";
                }

                if (!Directory.Exists(path)) { return null; }

                path += "\\Backup";
                if (!Directory.Exists(path)) { return null; }

                path = path + "\\" + pBackup.BackupName;

                return File.ReadAllBytes(path);
            }

            return null;
        }

        /// <summary>
        /// Uploads pSource to Client_Backups/&lt;pFilename&gt; on the FTP server, returns quietly
        /// if the source is missing, and logs any error against the active venue. A .dat name is
        /// zipped first: the folder is pSource up to and including Backup\, e.g.
        /// C:\App\Database\Backup\x.dat gives C:\App\Database\Backup\. After a successful zip the
        /// .dat is deleted and both names switch to .zip.
        /// </summary>
        public static void UploadBackupFile(string pSource, string pFilename)
        {
            try
            {
                if (!File.Exists(pSource))
                    return;

                using (var request = new WebClient())
                {
                    request.Credentials = new NetworkCredential("ftpuser1", "FTP_PASSWORD_PLACEHOLDER");

                    if (pFilename.Contains(".dat"))
                    {
                        int tempPosition = pSource.IndexOf(@"Backup\");
                        string tempDestination = tempPosition != -1 ? pSource.Substring(0, tempPosition + 7) : pSource; // +7 to take the 'Backup\' part of the path into account

                        var tempFile = pFilename.Replace(".dat", ".zip");
                        if (zipFile(tempFile, tempDestination, false, pFilename, ""))
                        {
                            File.Delete(tempDestination + pFilename);
                            pFilename = pFilename.Replace(".dat", ".zip");
                            pSource = pSource.Replace(".dat", ".zip");
                        }
                    }


                    request.UploadFileCompleted += Request_UploadFileCompleted;

                    var tempUrl = new Uri(string.Format("ftp://{0}:{1}/{2}", "ftp-backups.example", 21, "Client_Backups/" + pFilename));
                    request.UploadFile(tempUrl, pSource);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CLIENT_BACKUPS, "", ex);
            }
        }

        private static void Request_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            CustomLogger.CreateLog(-1, LordaliaLogType.NORMAL, "Database uploaded succesfully");
        }

        private static void Request_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            CustomLogger.CreateLog(-1, LordaliaLogType.NORMAL, "Database uploaded succesfully");
        }

        /// <summary>
        /// Restores &lt;pFile&gt;.dat, unzipped from &lt;pFile&gt;.zip in the Database\Backup
        /// folder one level above the base directory, over the configured database. It returns a
        /// success message with pDoRestart true, an empty string when the zip or the extracted .dat
        /// is missing or unzipping fails, or an error message when an exception occurs. A failed
        /// download is only logged, so a local zip is used if one is present.
        /// </summary>
        public static string DataBaseRestore(string pFile, out bool pDoRestart, bool FromInternet)
        {
            string path = string.Empty;
            string result = string.Empty;

            // The connection targets master because a database cannot be restored while the
            // restoring session is using it.
            string tConnectionString = "Data Source=" + DBUtils.DatabaseServerName() + ";Initial Catalog=" + "master" + DBUtils.SQLUsernamePassword();

            pDoRestart = false;

            try
            {
                path = AppDomain.CurrentDomain.BaseDirectory + "..\\Database";

                if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }

                path += "\\Backup";
                if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }

                path += "\\";

                if (FromInternet)
                {
                    DownloadBackupFile(pFile);
                }


                if (pFile != "" && File.Exists(path + pFile + ".zip"))
                {
                    if (unzipFile(path + pFile + ".zip", path) == true)
                    {
                        if (File.Exists(path + pFile + ".dat"))
                        {
                            using (SqlConnection tConnection = new SqlConnection(tConnectionString))
                            {
                                tConnection.Open();
                                // SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects
                                // other sessions so RESTORE gets exclusive access, and MULTI_USER
                                // afterwards reopens the database. An exception in any step goes
                                // to the catch, which deletes the .dat and reports the message.
                                using (SqlCommand tSQLCommand = new SqlCommand("ALTER DATABASE [" + DBUtils.DatabaseName() + "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE", tConnection))
                                {
                                    tSQLCommand.ExecuteScalar();
                                }
                                using (SqlCommand tSQLCommand = new SqlCommand("RESTORE DATABASE [" + DBUtils.DatabaseName() + "] FROM DISK=@BackupFile", tConnection))
                                {
                                    // The backup path is passed as a parameter, and a timeout of 0
                                    // removes the time limit on the restore.
                                    tSQLCommand.Parameters.AddWithValue("@BackupFile", path + pFile + ".dat");
                                    tSQLCommand.CommandTimeout = 0;
                                    tSQLCommand.ExecuteScalar();
                                }
                                using (SqlCommand tSQLCommand = new SqlCommand("ALTER DATABASE [" + DBUtils.DatabaseName() + "] SET MULTI_USER WITH NO_WAIT", tConnection))
                                {
                                    tSQLCommand.ExecuteScalar();
                                }

                                pDoRestart = true;
                                result = "Backup restored successfully...";
                                // The extracted .dat is deleted after a successful restore, while
                                // the .zip is kept for reuse.
                                File.Delete(path + pFile + ".dat");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.NORMAL, ex.Message, ex);
                File.Delete(path + pFile + ".dat");
                pDoRestart = false;
                result = "Error restoring backup...\n" + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Requests the venue's backup listing page over HTTPS and returns its body decoded as
        /// UTF-8. The result is empty when the status is anything other than OK, and exceptions
        /// from the request reach the caller.
        /// </summary>
        public static string GetWebBackups(int pVenueID)
        {
            string result = "";


            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create("https://backup-portal.example/VenueBackups/VenueBackups.aspx?LONumber=" + pVenueID.ToString());
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        System.Text.Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
                        using (StreamReader readStream = new StreamReader(stream, encode))
                        {
                            Char[] read = new Char[512];
                            // Read 512 charcters at a time.
                            int count = readStream.Read(read, 0, 512);
                            while (count > 0)
                            {
                                String str = new String(read, 0, count);
                                result += str;
                                // Read the next 512 characters
                                count = readStream.Read(read, 0, 512);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// First deletes a .dat with the zip's base name, e.g. Backup\x.zip removes Backup\x.dat,
        /// so a stale file cannot be mistaken for fresh output. It then extracts every entry into
        /// targetDirectory, overwriting files, and logs and returns false on any error.
        /// </summary>
        public static bool unzipFile(string zipFileName, string targetDirectory)
        {
            try
            {
                if (File.Exists(zipFileName.Replace(".zip", ".dat")))
                    File.Delete(zipFileName.Replace(".zip", ".dat"));

                using (ZipFile zipFile = ZipFile.Read(zipFileName))
                {
                    zipFile.ExtractAll(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.NORMAL, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Writes sourceDirectory + zipFileName containing one file, the same name with zip
        /// replaced by dat, e.g. lo42-x.zip packs lo42-x.dat at the archive root. sourceDirectory
        /// must end with a separator, and Zip64 is switched on as needed so backups over 4 GB fit.
        /// </summary>
        public static bool zipFile(string zipFileName, string sourceDirectory, bool recursive, string fileFilter, string directoryFilter)
        {
            try
            {
                using (var zip = new ZipFile())
                {
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                    zip.AddFile(sourceDirectory + zipFileName.Replace("zip", "dat"), "");
                    zip.Save(sourceDirectory + zipFileName);
                }

                return true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.NORMAL, ex.Message, ex);
                return false;
            }
        }


    }
}
