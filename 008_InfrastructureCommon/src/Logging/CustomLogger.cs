/*
 * Builds one pipe-separated log line for a venue, writes it to Trace and Console, then appends it
 * to a per-venue daily text file. All four CreateLog overloads end in writeLog and differ only in
 * the flags they pass: full exception text or just its message, file or no file, machine name or
 * not. Appends are serialized by one static lock, and a failed write goes to Trace instead of
 * being thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Infrastructure.Common.Enums;

namespace Logging
{
    /// <summary>
    /// Writes Lordalia log lines to the venue's daily log file (folder from the LORDALIA_LOGS setting, else Logs beside the binaries)
    /// and to the Console/Trace.
    /// </summary>
    public static class CustomLogger
    {
        /// <summary>
        /// One lock shared by every caller, so concurrent appends to the same daily file do not
        /// interleave.
        /// </summary>
        private static readonly object mLock = new object();

        /// <summary>
        /// Read again on each write, so a changed LORDALIA_LOGS variable takes effect on the next
        /// line.
        /// </summary>
        public static string LogFolder
        {
            get
            {
                string folder = System.Environment.GetEnvironmentVariable("LORDALIA_LOGS");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                return folder;
            }
        }

        public static void CreateLog(int venueId, LordaliaLogType pType, string popupMessage, Exception pExceptionObject = null, bool logException = true, LordaliaLogCategory pLogCategory = LordaliaLogCategory.Default)
        {
            writeLog(venueId, pType, pLogCategory, popupMessage, pExceptionObject, logException, true, true);
        }

        /// <summary>
        /// When only an exception is given, its Message becomes the line text and the same
        /// exception is logged in full.
        /// </summary>
        public static void CreateLog(int venueId, LordaliaLogType pType, Exception popupMessage, Exception pExceptionObject = null, bool logException = true, LordaliaLogCategory category = LordaliaLogCategory.Default)
        {
            writeLog(venueId, pType, category, popupMessage?.Message, pExceptionObject ?? popupMessage, logException, true, true);
        }

        /// <summary>
        /// Here log decides the file write: false sends the line to Trace and Console only.
        /// </summary>
        public static void CreateLog(int venueId, LordaliaLogType pType, string popupMessage, bool log, Exception exception = null)
        {
            writeLog(venueId, pType, LordaliaLogCategory.Default, popupMessage, exception, true, log, true);
        }

        /// <summary>
        /// replace_log_terminalinfo only decides whether the machine name appears; the file is
        /// always written.
        /// </summary>
        public static void CreateLog(int venueId, LordaliaLogType pType, string popupMessage, bool replace_log_terminalinfo)
        {
            writeLog(venueId, pType, LordaliaLogCategory.Default, popupMessage, null, true, true, replace_log_terminalinfo);
        }

        private static void writeLog(int pVenueID, LordaliaLogType pType, LordaliaLogCategory pCategory, string pMessage, Exception pException, bool pLogException, bool pToFile, bool pTerminalInfo)
        {
            StringBuilder line = new StringBuilder();
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            line.Append(" | ").Append(pVenueID);
            line.Append(" | ").Append(pType);
            line.Append(" | ").Append(pCategory);
            if (pTerminalInfo)
                line.Append(" | ").Append(System.Environment.MachineName);
            line.Append(" | ").Append(pMessage ?? string.Empty);
            if (pException != null)
                line.Append(" | ").Append(pLogException ? pException.ToString() : pException.Message);

            string text = line.ToString();
            try
            {
                Trace.WriteLine(text);
                Console.WriteLine(text);
            }
            catch
            {
                // the console may be closed in a service
            }

            if (!pToFile)
                return;

            try
            {
                string folder = LogFolder;
                // Venue IDs of zero or below share the 0 file; for example venue 12 writes Log_12_
                // followed by the yyyyMMdd date and .txt.
                string file = Path.Combine(folder, "Log_" + (pVenueID > 0 ? pVenueID.ToString() : "0") + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                lock (mLock)
                {
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                    File.AppendAllText(file, text + System.Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Could not write log file: " + ex.Message);
            }
        }
    }
}
