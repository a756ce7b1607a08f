using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JalvaVel;

namespace Server
{
    public partial class Server : Form
    {
        #region Variables - Services

        /// <summary>
        /// The host the services listen on and are reached at: the ServicesHost setting of SemperConfig.json, else pDefault
        /// </summary>
        string servicesHost(string pDefault)
        {
            return string.IsNullOrWhiteSpace(mLordaliaConfig.ServicesHost) ? pDefault : mLordaliaConfig.ServicesHost.Trim();
        }

        /// <summary>
        /// The process of each service this Server starts (key: (int)StandaloneApps), -1 while it is not running
        /// </summary>
        Dictionary<int, int> servicesProcesses = Enum.GetValues(typeof(StandaloneApps)).Cast<int>().Distinct().ToDictionary(app => app, app => -1);

        /// <summary>
        /// Processes started by the Server and the replication processes, killed when the Server stops
        /// </summary>
        static List<int> mRunningProcesses = new List<int>();
        List<int> mREPProcesses = new List<int>();

        /// <summary>
        /// The port of the web host killed with the Server; when set, a restart keeps the Server's own process
        /// </summary>
        static int mWebHostPort = -1;
        static bool mDoRestart = false;

        /// <summary>
        /// Developer mode (command line /DEV): the dev venue and the dev API addresses, no services started
        /// </summary>
        bool mDevMode = Environment.GetCommandLineArgs().Any(a => string.Equals(a, "/DEV", StringComparison.OrdinalIgnoreCase));

        SulWaitDiag mSplash = null;

        /// <summary>
        /// The third party POS socket listener, when the POS interface file type is the socket
        /// </summary>
        ObvoTec.SuhSocketInterface mPOSSocket = null;

        Color mSelectedTabColour = Color.FromArgb(25, 118, 210);
        Color mUnSelectedTabColour = Color.FromArgb(131, 172, 199);

        #endregion

        #region Service programs

        // The programs of the services, in the install's folders beside the Server's folder (SERVER):
        // WEB (Apache, Lordalia WEB), SEMPERAPI (Lordalia.Api), WEBAPI (the venue's WEBAPI), POSAPI (the standalone POS API).
        // A folder set in SemperConfig.json (LordaliaWebDir, LordaliaAPIDir, WebAPIDir, POSAPIDir) is used instead.
        const string mApacheFileName = "httpd";
        const string mWEBAPIFileName = "Lordalia.Api";
        const string mWEBHostFileName = "WEBAPI";
        const string mPOSAPIFileName = "POS";

        string mApacheDir
        {
            get { return serviceDir(mLordaliaConfig.LordaliaWebDir, "WEB", "bin"); }
        }

        string mWEBAPIDir
        {
            get { return serviceDir(mLordaliaConfig.LordaliaAPIDir, "SEMPERAPI"); }
        }

        string mWEBHostDir
        {
            get { return serviceDir(mLordaliaConfig.WebAPIDir, "WEBAPI"); }
        }

        string mPOSAPIDir
        {
            get { return serviceDir(mLordaliaConfig.POSAPIDir, "POSAPI"); }
        }

        /// <summary>
        /// The folder of a service program, ending in a directory separator
        /// </summary>
        static string serviceDir(string pConfigured, params string[] pInstallFolder)
        {
            string dir = pConfigured;
            if (string.IsNullOrWhiteSpace(dir))
            {
                dir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                foreach (string folder in pInstallFolder)
                {
                    dir = Path.Combine(dir, folder);
                }
            }

            dir = dir.Trim();
            if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !dir.EndsWith("\\"))
            {
                dir += Path.DirectorySeparatorChar;
            }

            return dir;
        }

        #endregion
    }
}
