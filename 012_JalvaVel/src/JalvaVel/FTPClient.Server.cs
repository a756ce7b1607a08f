/*
 * Moves files between the venue and a remote FTP server. UploadBackup asks the API for a fresh
 * database backup and uploads it. UploadSurveyFiles sends the local request CSVs of each enabled
 * provider, and DownloadIntelliMetrixxSurveyFiles fetches completed surveys and then deletes them
 * from the server. Each request is built by createRequest, which takes the host, port and
 * credentials from application settings. Uploads go through uploadFile, which logs failures and
 * reports them as false, and the backup outcome is also raised as text through evUploadResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;

namespace JalvaVel
{
    /// <summary>
    /// The Server's transfers: database backups to the vendor's FTP server, survey request files out and completed
    /// surveys back. Host, port and login are settings (JalvaVel.Properties.Settings).
    /// </summary>
    public static partial class FTPClient
    {
        public delegate void delUploadResult(string pMessage);

        /// <summary>
        /// Raised with the outcome of a backup upload
        /// </summary>
        public static event delUploadResult evUploadResult;

        /// <summary>
        /// Makes a backup of the venue's database and uploads it to the backups folder of the FTP server
        /// </summary>
        public static bool UploadBackup(int pVenueID)
        {
            bool lResult = false;
            string lMessage;
            try
            {
                MessagesResponseStruct lBackup = Legacy2API.DataBaseBackUp2(pVenueID, false);
                // The backup result must carry at least two messages: the folder in Messages[0]
                // and the file name in Messages[1].
                if (!lBackup.Result || lBackup.Messages == null || lBackup.Messages.Count < 2)
                {
                    lMessage = "Backup could not be created, nothing was uploaded.";
                }
                else
                {
                    string lFile = Path.Combine(lBackup.Messages[0], lBackup.Messages[1]);
                    // The remote name is "LO", the venue ID, an underscore and the local file
                    // name; venue 7 with backup x.zip gives LO7_x.zip.
                    lResult = uploadFile(lFile, getFolder(FTPFileType.Backup), "LO" + pVenueID + "_" + Path.GetFileName(lFile));
                    lMessage = lResult ? "Backup '" + lBackup.Messages[1] + "' sent to Lordalia." : "Backup '" + lBackup.Messages[1] + "' could not be sent to Lordalia.";
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.Error, "FTP backup upload failed", ex);
                lMessage = "Backup could not be sent to Lordalia: " + ex.Message;
            }

            // Raised after success, failure and exception alike; with no subscribers, nothing is
            // raised.
            evUploadResult?.Invoke(lMessage);
            return lResult;
        }

        /// <summary>
        /// Uploads the survey request files (Surveys\Requests\*.csv beside the program) of the active survey providers
        /// to their folders on the FTP server; an uploaded file is renamed to .sent
        /// </summary>
        public static void UploadSurveyFiles(bool pGuestRevu, bool pManualControl, bool pMajestic, bool pTrustYou, bool pRevinate, bool pEverlytic, bool pTorque, bool pActiveCampaign)
        {
            // The first provider is enabled only when its flag is set and manual control is off;
            // the other flags apply directly.
            Dictionary<string, bool> lProviders = new Dictionary<string, bool>
            {
                { "GuestRevu", pGuestRevu && !pManualControl },
                { "Majestic", pMajestic },
                { "TrustYou", pTrustYou },
                { "Revinate", pRevinate },
                { "Everlytic", pEverlytic },
                { "Torque", pTorque },
                { "ActiveCampaign", pActiveCampaign },
            };

            string lRequests = Path.Combine(Application.StartupPath, "Surveys", "Requests");
            if (!Directory.Exists(lRequests))
                return;

            foreach (KeyValuePair<string, bool> lProvider in lProviders)
            {
                if (!lProvider.Value)
                    continue;

                // Picks files whose names start with the provider key and end in .csv.
                foreach (string lFile in Directory.GetFiles(lRequests, lProvider.Key + "*.csv"))
                {
                    if (uploadFile(lFile, "Surveys/" + lProvider.Key, Path.GetFileName(lFile)))
                    {
                        // Renaming to .sent takes the file out of the *.csv pattern, so it is not
                        // sent again; a failed upload leaves the .csv in place for the next run.
                        File.Move(lFile, Path.ChangeExtension(lFile, ".sent"));
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the venue's completed IntelliMetrixx (GuestRevu) surveys into Surveys\ beside the program and
        /// removes them from the FTP server
        /// </summary>
        public static void DownloadIntelliMetrixxSurveyFiles(int pVenueID, bool pGuestRevu)
        {
            if (!pGuestRevu)
                return;

            string lLocal = Path.Combine(Application.StartupPath, "Surveys");
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(lLocal);
            string lFolder = "Surveys/GuestRevu/Completed";

            try
            {
                FtpWebRequest lList = createRequest(lFolder + "/", WebRequestMethods.Ftp.ListDirectory);
                List<string> lFiles = new List<string>();
                using (FtpWebResponse lResponse = (FtpWebResponse)lList.GetResponse())
                using (StreamReader lReader = new StreamReader(lResponse.GetResponseStream()))
                {
                    string lLine;
                    while ((lLine = lReader.ReadLine()) != null)
                    {
                        string lName = Path.GetFileName(lLine.Trim());
                        // Only CSVs named with this venue's ID and an underscore are taken, such
                        // as 7_abc.csv for venue 7; Path.GetFileName strips any path that the
                        // listing includes.
                        if (lName.StartsWith(pVenueID + "_") && lName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                            lFiles.Add(lName);
                    }
                }

                // The whole listing is read and its response closed before the downloads start,
                // because each download is a separate request.
                foreach (string lName in lFiles)
                {
                    FtpWebRequest lDownload = createRequest(lFolder + "/" + lName, WebRequestMethods.Ftp.DownloadFile);
                    using (FtpWebResponse lResponse = (FtpWebResponse)lDownload.GetResponse())
                    using (Stream lStream = lResponse.GetResponseStream())
                    using (FileStream lFile = File.Create(Path.Combine(lLocal, lName)))
                    {
                        lStream.CopyTo(lFile);
                    }

                    // A remote file is deleted only after its local copy is written; an exception
                    // stops the loop and is logged, and the remaining files stay on the server.
                    createRequest(lFolder + "/" + lName, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.Error, "FTP download of completed surveys failed", ex);
            }
        }

        private static FtpWebRequest createRequest(string pPath, string pMethod)
        {
            Uri lUri = new Uri(string.Format("ftp://{0}:{1}/{2}", Properties.Settings.Default.FTPHost, Properties.Settings.Default.FTPPort, pPath));
            FtpWebRequest lRequest = (FtpWebRequest)WebRequest.Create(lUri);
            lRequest.Method = pMethod;
            lRequest.Credentials = new NetworkCredential(Properties.Settings.Default.FTPUserName, Properties.Settings.Default.FTPPassword);
            // Binary mode transfers files byte for byte, with no line-ending conversion.
            lRequest.UseBinary = true;
            return lRequest;
        }

        private static bool uploadFile(string pLocalFile, string pFolder, string pRemoteName)
        {
            try
            {
                FtpWebRequest lRequest = createRequest(pFolder + "/" + pRemoteName, WebRequestMethods.Ftp.UploadFile);
                using (FileStream lFile = File.OpenRead(pLocalFile))
                using (Stream lStream = lRequest.GetRequestStream())
                {
                    // The file is copied and the request stream closed before GetResponse, which
                    // completes the upload.
                    lFile.CopyTo(lStream);
                }
                using (FtpWebResponse lResponse = (FtpWebResponse)lRequest.GetResponse())
                {
                    // Only ClosingData (226) or FileActionOK (250) counts as success.
                    return lResponse.StatusCode == FtpStatusCode.ClosingData || lResponse.StatusCode == FtpStatusCode.FileActionOK;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged against the active venue, not a venue passed in by the
                // caller.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Error, "FTP upload of " + pLocalFile + " failed", ex);
                return false;
            }
        }
    }
}
