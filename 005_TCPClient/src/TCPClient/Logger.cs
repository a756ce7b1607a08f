/*
 * Appends timestamped entries to a text file under the working directory's Logs folder, off the
 * caller's thread. WriteLog starts a background thread per message, which runs writeLog. writeLog
 * formats any exception details, creates the folder if needed and, under a lock shared by all
 * Logger instances, opens the file through waitForFile with retries. A failed write is swallowed
 * and only reported as false inside that thread.
 */
#region

using System;
using System.IO;
using System.Threading;

#endregion

namespace TCPClient
{
    internal class Logger
    {
        /// <summary>
        /// Static, so writes from every Logger instance in the process are serialized, not just
        /// those of one object.
        /// </summary>
        private static readonly object locker = new object();

        string mDirectoryPath;
        string mFileName;

        public Logger(string pFileName, string pSubFolder = "")
        {
            this.mFileName = string.IsNullOrEmpty(pFileName) ? "log" : pFileName;
            // The path is built with backslashes, so file "client" with subfolder "net" ends up as
            // <current directory>\Logs\net\client.txt.
            this.mDirectoryPath = Environment.CurrentDirectory + "\\Logs";

            if (!string.IsNullOrEmpty(pSubFolder))
            {
                this.mDirectoryPath = mDirectoryPath + "\\" + pSubFolder;
            }
        }

        public void WriteLog(string pMessage, Exception pEx = null)
        {
            // Each message gets its own background thread, so the call returns at once. Entries
            // from calls made close together may be written in either order, and pending writes
            // can be lost if the process exits first.
            Thread vWriteLogsThread = new Thread(() => writeLog(pMessage, pEx))
            {
                Priority = ThreadPriority.Normal,
                IsBackground = true
            };
            vWriteLogsThread.Start();
        }

        private bool writeLog(string pMessage, Exception pEx = null)
        {
            try
            {
                string vResult = pMessage;
                string vMethodName = string.Empty;

                string vFileName = this.mFileName;

                // Only non-empty parts of the exception are appended, each on its own line; of the
                // inner exception, only its message and stack trace are included.
                if (pEx != null)
                {
                    if (!string.IsNullOrEmpty(pEx.Source))
                        vResult += Environment.NewLine + "Source: " + pEx.Source;

                    if (pEx.TargetSite != null && !string.IsNullOrEmpty(pEx.TargetSite.Name))
                    {
                        vMethodName = pEx.TargetSite.Name;
                        vResult += Environment.NewLine + "MethodName: " + vMethodName;
                    }

                    if (!string.IsNullOrEmpty(pEx.Message))
                        vResult += Environment.NewLine + "Message:\t" + pEx.Message;

                    if (!string.IsNullOrEmpty(pEx.StackTrace))
                        vResult += Environment.NewLine + "StackTrace:\t" + pEx.StackTrace;

                    if (pEx.InnerException != null)
                    {
                        if (!string.IsNullOrEmpty(pEx.InnerException.Message))
                            vResult += Environment.NewLine + "InnerExceptionMessage:\t" + pEx.InnerException.Message;

                        if (!string.IsNullOrEmpty(pEx.InnerException.StackTrace))
                            vResult += Environment.NewLine + "InnerExceptionStackTrace:\t" +
                                       pEx.InnerException.StackTrace;
                    }
                }

                // Done before taking the lock; CreateDirectory also succeeds when the folder
                // already exists, so threads racing past this check do not fail.
                if (!Directory.Exists(mDirectoryPath))
                {
                    Directory.CreateDirectory(mDirectoryPath);
                }

                lock (locker)
                {
                    using (FileStream vFileStream =
                        waitForFile(mDirectoryPath + "\\" + vFileName + ".txt", FileMode.Append, FileAccess.Write,
                            FileShare.Read, 10))
                    {
                        using (StreamWriter vStreamWriter = new StreamWriter(vFileStream))
                        {
                            // Each entry is three lines: the local time, the message with any
                            // exception details, and a separator.
                            vStreamWriter.WriteLine(DateTime.Now.ToString());
                            vStreamWriter.WriteLine(vResult);
                            vStreamWriter.WriteLine("====================");
                        }
                    }
                }
            }
            catch
            {
                // Any exception in formatting, folder creation or writing ends here as false,
                // which WriteLog's thread ignores.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries up to pTryCount times (10 when given 0 or less), pausing 50 ms after each
        /// IOException, so a locked file is retried for about half a second. Other exception types
        /// propagate. If every try fails it returns null, and the StreamWriter built on it then
        /// throws into writeLog's catch.
        /// </summary>
        private FileStream waitForFile(string pFullPath, FileMode pMode, FileAccess pAccess, FileShare pShare,
            int pTryCount)
        {
            if (pTryCount <= 0)
                pTryCount = 10;
            for (int vForLoopCount = 0; vForLoopCount < pTryCount; vForLoopCount++)
            {
                FileStream vFileStream = null;
                try
                {
                    vFileStream = new FileStream(pFullPath, pMode, pAccess, pShare);
                    return vFileStream;
                }
                catch (IOException)
                {
                    //if we fail to open the file, close the stream 
                    vFileStream?.Dispose();
                    Thread.Sleep(50);
                }
            }
            return null;
        }
    }
}
