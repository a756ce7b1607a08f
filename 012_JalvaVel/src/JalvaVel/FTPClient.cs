/*
 * Downloads one file from an FTP server whose host, port and login come from the application
 * settings, with the remote folder chosen by file kind. The file is first written next to the
 * target as a ".part" file and is moved onto the local path only after the whole stream has been
 * copied, so a broken transfer does not replace an existing copy at that path. Any failure is
 * logged for the active venue and returned as false instead of being thrown.
 */
using System;
using System.IO;
using System.Net;
using Infrastructure.Common.Enums;
using Logging;

namespace JalvaVel
{
    /// <summary>
    /// Transfers files with the vendor's FTP server; host, port and login are settings (JalvaVel.Properties.Settings).
    /// </summary>
    public static partial class FTPClient
    {
        /// <summary>
        /// Downloads a file of the given kind from the FTP server to pLocalPath.
        /// </summary>
        public static bool DownloadFile(string pRemoteFile, string pLocalPath, FTPFileType pFileType)
        {
            try
            {
                Uri lUri = new Uri(string.Format("ftp://{0}:{1}/{2}/{3}", Properties.Settings.Default.FTPHost, Properties.Settings.Default.FTPPort, getFolder(pFileType), pRemoteFile));

                FtpWebRequest lRequest = (FtpWebRequest)WebRequest.Create(lUri);
                lRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                lRequest.Credentials = new NetworkCredential(Properties.Settings.Default.FTPUserName, Properties.Settings.Default.FTPPassword);
                // Binary mode transfers the bytes unchanged, with no line-ending translation.
                lRequest.UseBinary = true;

                string lTempFile = pLocalPath + ".part";
                using (FtpWebResponse lResponse = (FtpWebResponse)lRequest.GetResponse())
                using (Stream lStream = lResponse.GetResponseStream())
                using (FileStream lFile = File.Create(lTempFile))
                {
                    lStream.CopyTo(lFile);
                }

                // File.Move throws when the destination already exists, so the old copy is deleted
                // first.
                if (File.Exists(pLocalPath))
                {
                    File.Delete(pLocalPath);
                }

                File.Move(lTempFile, pLocalPath);
                return true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Error, "FTP download of " + pRemoteFile + " failed", ex);
                return false;
            }
        }

        /// <summary>
        /// The server folder that holds files of a kind.
        /// </summary>
        private static string getFolder(FTPFileType pFileType)
        {
            // Backup and Documentation have their own folder names. Any other kind uses the enum
            // member's name as the folder name.
            switch (pFileType)
            {
                case FTPFileType.Backup: return "Client_Backups";
                case FTPFileType.Documentation: return "Documentation";
                default: return pFileType.ToString();
            }
        }
    }
}
