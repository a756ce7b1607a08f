/*
 * Launches one of two remote-support tools kept as executables beside the application. GetSupport
 * picks the provider from a flag and returns it behind IClientSupport. Start downloads the
 * executable over FTP if it is absent, showing a wait dialog meanwhile. Only if the file then
 * exists does it end running processes of that tool and start the local copy. Both providers
 * follow the same steps and differ only in file names and process name.
 */
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace JalvaVel
{
    public class SdlClientSupport
    {
        #region Support Providers

        private class TeamViewer : IClientSupport
        {
            public string StartupPath { get { return Application.StartupPath + @"\TeamViewer_Lordalia.exe"; } }

            public void Start()
            {
                if (!Exists())
                    Download();

                // Existence is checked again after the download, so nothing is launched when the
                // file is still not there.
                if (Exists())
                {
                    // Running instances are ended first so the freshly started copy is the only
                    // one.
                    Kill();
                    Process.Start(StartupPath);
                }
            }

            public bool Exists()
            {
                return System.IO.File.Exists(StartupPath);
            }

            public void Download()
            {
                SulWaitDiag diag = new SulWaitDiag("Downloading TeamViewer" + "\n\nPlease wait...", "");
                FTPClient.DownloadFile("TeamViewerQS.exe", StartupPath, Infrastructure.Common.Enums.FTPFileType.SymPhonyV2);
                diag.kill();
            }

            public void Kill()
            {
                try
                {
                    // Processes are matched by name, so every running instance of the tool is
                    // ended, not just one started here; errors while ending them are ignored.
                    foreach (Process item in Process.GetProcessesByName("TeamViewer"))
                        item.Kill();
                }
                catch { }
            }

        }

        /// <summary>
        /// Same flow as the other provider, with its own executable, download file and process
        /// name.
        /// </summary>
        private class AnyDesk : IClientSupport
        {
            public string StartupPath { get { return Application.StartupPath + @"\AnyDesk_Lordalia.exe"; } }
            public void Start()
            {
                if (!Exists())
                    Download();

                if (Exists())
                {
                    Kill();
                    Process.Start(StartupPath);
                }
            }
            public bool Exists()
            {
                return System.IO.File.Exists(StartupPath);
            }
            public void Download()
            {
                SulWaitDiag diag = new SulWaitDiag("Downloading AnyDesk" + "\n\nPlease wait...", "");
                FTPClient.DownloadFile("AnyDesk.exe", StartupPath, Infrastructure.Common.Enums.FTPFileType.SymPhonyV2);
                diag.kill();
            }
            public void Kill()
            {
                try
                {
                    foreach (Process item in Process.GetProcessesByName("AnyDesk"))
                        item.Kill();
                }
                catch { }
            }
        }

        #endregion


        #region Strucure

        /// <summary>
        /// True selects the second provider and false the first; a new instance is returned on each
        /// call.
        /// </summary>
        public static IClientSupport GetSupport(bool pAnyDesk)
        {
            if (pAnyDesk)
                return new AnyDesk();
            else
                return new TeamViewer();
        }

        public interface IClientSupport
        {
            string StartupPath { get; }
            void Start();
            bool Exists();
            void Download();
            void Kill();
        }

        #endregion

    }
}
