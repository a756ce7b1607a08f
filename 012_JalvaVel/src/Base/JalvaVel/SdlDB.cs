/*
 * Acts as the shared static hub of a Windows Forms application. Constructing an instance records
 * which app type is running and creates the GuestAPI client. It then folds older configuration
 * files into a JSON config file and loads service endpoints into static fields; for every app type
 * except GuestPortal it also clears older registry keys and sets browser emulation. The static
 * members serve the rest of the program: SQL literal builders and null-safe reader conversions,
 * SQL fragments for financial reports, form and process handling, network and time checks, logging
 * through CustomLogger, and backup restore and device registration through Legacy2API. Because
 * endpoints, the current app and the reports path live in static fields, an instance must be
 * constructed before GuestAPI or the API connection properties are read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Infrastructure.Common.Utilities;
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.NetworkInformation;
using System.IO.Compression;
using System.Globalization;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System.Security.Principal;
using System.Management;
using System.Security.AccessControl;
using System.Net.Sockets;
using Logging;
using Newtonsoft.Json;
using Environment = System.Environment;

namespace JalvaVel
{
    /// <summary>
    /// Only initialise, setIEKeyforWebBrowserControl and mergeConfigs are instance methods; every
    /// other member is static, so an instance mostly runs the startup sequence and overwrites the
    /// shared mCurrentApp.
    /// </summary>
    public class SdlDB
    {
        public const string SupportEmail = "helpdesk@vendor.example";
        public const string DevelopmentEmail = "development@vendor.example";
        /// <summary>
        /// Created on first read of the PMS2EMAIL property and reused after that.
        /// </summary>
        static PMS2EMAIL.PMS2EMAIL mPMS2EMAIL;
        /// <summary>
        /// Stays null until a constructor runs initialise; mergeConfigs and ReadLordaliaConfig then
        /// set its Url.
        /// </summary>
        static GuestAPI.GuestAPI mGuestAPI;
        public const string ChatBotURL = "https://api.whatsapp.com/send?phone=00000000000";
        /// <summary>
        /// Filled from LordaliaSHD.config in mergeConfigs or from the JSON file in
        /// ReadLordaliaConfig, and exposed read-only through LordaliaAPIConnection.
        /// </summary>
        static string mLordaliaAPIConnection;
        /// <summary>
        /// Filled the same way as mLordaliaAPIConnection and exposed through
        /// LordaliaStandaloneAPIConnection.
        /// </summary>
        static string mLordaliaStandaloneAPIConnection;
        public readonly static int mDevVenueID = 58717;
        public readonly static int mDevServerEnvironment = 1;
        public readonly static string mOnlineLordaliaAPIURLDebug = "https://debugapi.services.example";
        public readonly static string mOnlineLordaliaAPIURL = "https://api-prod.services.example";
        /// <summary>
        /// mergeConfigs falls back to this when a loaded JSON config has an empty ShortURLAPI.
        /// </summary>
        public readonly static string mShortURLAPIURL = "https://links.pms.example";


        public const string SMSPassword = "SMS_PASSWORD";
        public const string SMSUserName = "sms@vendor.example";
        public const string SystemOrderNumber = "LORDALIA VARIANCE";

        /// <summary>
        /// Backing field for Active; this class only stores it and never reads it for its own
        /// logic.
        /// </summary>
        private static bool mActive = false;

        /// <summary>
        /// mCurrentApp is assigned before initialise because initialise branches on it, and because
        /// it is static, each new instance changes the app type seen by all callers.
        /// </summary>
        public SdlDB(ShAppTypes pApp)
        {
            mCurrentApp = pApp;
            initialise();
        }

        /// <summary>
        /// The order matters: the GuestAPI client must exist before mergeConfigs and
        /// ReadLordaliaConfig assign its Url, or those calls hit a null reference.
        /// </summary>
        public void initialise()
        {
            mGuestAPI = new GuestAPI.GuestAPI();
   
            mergeConfigs();

            // The guest portal stops after loading the config, so it keeps its working directory
            // and does no registry cleanup or browser emulation setup.
            if (mCurrentApp == ShAppTypes.GuestPortal)
            {
                ReadLordaliaConfig();
                return;
            }

            // Later relative paths, such as the Lordalia.config file in writeToConfig, resolve
            // against the executable's folder because of this.
            Directory.SetCurrentDirectory(Application.StartupPath);

            ReadLordaliaConfig();
       
            // With Expect100Continue off, HTTP POSTs send their body at once instead of first
            // waiting for a 100-Continue reply from the server.
            ServicePointManager.Expect100Continue = false;

            // Each subtree is deleted only if it can be opened; any failure, such as lacking write
            // access to LocalMachine, is swallowed so startup continues.
            try
            {
                Microsoft.Win32.RegistryKey key;

                //Remove User registry
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Lordalia\CRM");
                if (key != null)
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Lordalia\CRM");

                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Lordalia\User");
                if (key != null)
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Lordalia\User");

                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Lordalia\INT");
                if (key != null)
                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Lordalia\INT");

                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Lordalia\Server");
                if (key != null)
                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Lordalia\Server");

                // CreateSubKey opens the Run key writable, creating it if it is missing, and
                // DeleteValue with false does not throw when the value is absent.
                key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                if (key != null)
                {
                    key.DeleteValue("ShServer", false);
                }
            }
            catch { }

            // Done last, after all config and registry steps have run.
            setIEKeyforWebBrowserControl();
        }

        /// <summary>
        /// Copies from the stream's current position in 16 KB chunks until Read returns 0, and does
        /// not rewind or close the input; a 40,000-byte stream reads 16,384, 16,384, 7,232 and then
        /// 0 bytes.
        /// </summary>
        public static byte[] SreamToByteArray(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }

        }

        /// <summary>
        /// The size is taken from FileInfo before the file is opened, and the long is cast to int,
        /// so a file over int.MaxValue bytes gives a negative count that ReadBytes rejects; a file
        /// that shrinks in between yields fewer bytes.
        /// </summary>
        public static byte[] GetDocumentBytes(string filePath)
        {

            FileInfo fileInfo = new FileInfo(filePath);
            long numBytes = fileInfo.Length;

            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            BinaryReader reader = new BinaryReader(fs);
            byte[] bytes = reader.ReadBytes((int)numBytes);
            reader.Close();
            fs.Close();
            fs.Dispose();

            return bytes;
        }


        /// <summary>
        /// The port is carried in the name of the first *.port file in the app folder, so a file
        /// named 2525.port gives 2525.
        /// </summary>
        public static int EmailAPIPort()
        {
            int port = 587;
            try
            {
                //get the app folder
                string tmpFolder = AppDomain.CurrentDomain.BaseDirectory;

                DirectoryInfo appDir = new DirectoryInfo(tmpFolder);

                //get the smtp port config file
                FileInfo[] file = appDir.GetFiles("*.port");
                if ((file != null) && (file.Length > 0))
                {
                    // TryParse sets port to 0 when it fails, so the default is put back here; a
                    // non-numeric name such as abc.port therefore still yields 587.
                    if (!int.TryParse(file[0].Name.Replace(".port", ""), out port))
                    {
                        //default to 587 if failure occured
                        port = 587;
                    }
                }
            }
            catch
            {
                //default to 587 if failure occured
                port = 587;
            }

            return port;
        }

        /// <summary>
        /// Returns a new array on each call, so changing the returned array does not affect later
        /// calls; Undefined comes first and the rest follow in alphabetical order.
        /// </summary>
        public static string[] GetVenueTypes()
        {
            return new string[]{//venue types
                                                "Undefined",
                                                "Activities",
                                                "ApartHotel",
                                                "Apartment",
                                                "B&B",
                                                "Backpacker",
                                                "Boatel",
                                                "Boutique",
                                                "Boutique Hotel",
                                                "Bungalow",
                                                "Cabin",
                                                "Campground",
                                                "Capsule Hotel",
                                                "Caravan Park",
                                                "Castle",
                                                "Chalet",
                                                "Charm hotel",
                                                "Condominium",
                                                "Country house",
                                                "Cruise",
                                                "Efficiency / studio",
                                                "Ferry",
                                                "Game Lodge",
                                                "Guest farm",
                                                "Guest House",
                                                "Guest house limited service",
                                                "Holiday Home",
                                                "Holiday resort",
                                                "Homestay",
                                                "Hostel",
                                                "Hotel",
                                                "Inn",
                                                "Japanese - style Business Hotel",
                                                "Lodge",
                                                "Love Hotel",
                                                "Manor",
                                                "Meeting resort",
                                                "Mobile - home",
                                                "Monastery",
                                                "Motel",
                                                "Pension",
                                                "Ranch",
                                                "Recreational vehicle park",
                                                "Residential apartment",
                                                "Resort",
                                                "Riad",
                                                "Ryokan",
                                                "Sailing ship",
                                                "Self Catering",
                                                "Self catering accommodation",
                                                "Tent",
                                                "Vacation home",
                                                "Villa",
                                                "Wildlife reserve"};
        }

        /// <summary>
        /// disable a datagridview
        /// </summary>
        /// <param name="pDataGridView"></param>
        public static void DisableDataGrid(ref DataGridView pDataGridView)
        {
            // Every style layer gets the same grey, including selection colours, so selected cells
            // look no different from the rest.
            Color lockText = SystemColors.GrayText;
            Color lockBack = SystemColors.Control;

            pDataGridView.ForeColor = lockText;
            pDataGridView.DefaultCellStyle.BackColor = lockBack;
            pDataGridView.DefaultCellStyle.ForeColor = lockText;
            pDataGridView.DefaultCellStyle.SelectionBackColor = lockBack;
            pDataGridView.DefaultCellStyle.SelectionForeColor = lockText;
            pDataGridView.ColumnHeadersDefaultCellStyle.BackColor = lockBack;
            pDataGridView.ColumnHeadersDefaultCellStyle.ForeColor = lockText;
            pDataGridView.RowsDefaultCellStyle.BackColor = lockBack;
            pDataGridView.RowsDefaultCellStyle.ForeColor = lockText;
            pDataGridView.ReadOnly = true;
            // Without this, visual styles would override the header colours set above.
            pDataGridView.EnableHeadersVisualStyles = false;
            pDataGridView.Enabled = false;
        }

        /// <summary>
        /// Sets webbrower emulation to ie11
        /// </summary>
        private void setIEKeyforWebBrowserControl()
        {
            // The value is keyed by the running executable name, for example app.exe, and a
            // LocalMachine key opened writable needs admin rights; if the open fails, the method
            // returns or the exception is swallowed.
            Microsoft.Win32.RegistryKey RegistryKey = null;
            string appName = null;
            try
            {
                appName = System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe";

                //get the key from the registry
                if (Is64bitOS())
                {
                    // On a 64-bit OS the Wow6432Node path is used, which is where settings for
                    // 32-bit processes are stored.
                    RegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\\Wow6432Node\\Microsoft\\Internet Explorer\\MAIN\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }
                else
                {
                    RegistryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }

                //assert we could access the registry key
                if (RegistryKey == null)
                {
                    return;
                }

                //get the value from the registry
                string findAppkey = Convert.ToString(RegistryKey.GetValue(appName));

                //point the browser to ie11
                int ieEmulatorKeyValue = 11001;

                //if the value is already where we need it to be then exit
                if (findAppkey == ieEmulatorKeyValue.ToString())
                {
                    RegistryKey.Close();
                    return;
                }

                RegistryKey.SetValue(appName, ieEmulatorKeyValue, Microsoft.Win32.RegistryValueKind.DWord);
            }
            catch
            {
                //do nothing it failed to read the registry
            }
            finally
            {
                //we are done with the registry key
                if (RegistryKey != null)
                {
                    RegistryKey.Close();
                }
            }
        }

        /// <summary>
        /// Downloads &lt;name&gt;.zip from the Client_Backups FTP folder into DataBase\Backup, one
        /// level above the app folder, and overwrites any file of that name; any failure is logged
        /// and returns false.
        /// </summary>
        public static bool DownloadBackupFile(string pFilename)
        {

            try
            {
                WebClient request = new WebClient();

                request.Credentials = new NetworkCredential("FTP_USERNAME", "FTP_PASSWORD");

                Uri uri = new Uri(string.Format("ftp://{0}:{1}/{2}", "files.vendor.example", 21, "Client_Backups/" + pFilename + ".zip"));

                request.DownloadFile(uri, AppDomain.CurrentDomain.BaseDirectory + @"..\DataBase\Backup\" + pFilename + ".zip");
                WriteLog("Database uploaded succesfully", null, LordaliaLogType.Error);
                return true;
            }
            catch (Exception e)
            {
                WriteLog("", e, LordaliaLogType.Error);
                return false;
            }
        }

        /// <summary>
        /// Closes every other process whose trimmed name starts with SH in any letter case, except
        /// the one whose name matches this product name.
        /// </summary>
        public static void killLordaliaApps()
        {

            Process[] prs = Process.GetProcesses();
            if (prs != null)
            {
                foreach (Process pr in prs)
                {
                    if (pr != null)
                    {
                        if ((pr.ProcessName.Trim().ToUpper() != Application.ProductName.Trim().ToUpper()) && (pr.ProcessName.Trim().Substring(0, 2).ToUpper() == "SH"))
                        {
                            KillProcess(pr.ProcessName);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Closing a form removes it from OpenForms, so the index steps back to revisit the slot
        /// now held by the next form; pForm is the only form skipped.
        /// </summary>
        public static void killOpenForms(Form pForm)
        {
            var openForms = Application.OpenForms;
            if (openForms != null)
            {
                for (int i = 0; i < openForms.Count; i++)
                {
                    if (openForms[i] != pForm)
                    {
                        openForms[i].Close();
                        i--;
                    }
                }
            }

        }

        /// <summary>
        /// Checks with the vendor's default service host.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            return IsConnectedToInternet("services.vendor.example");
        }

        /// <summary>
        /// Only a DNS lookup is made, with no HTTP request: success means the name resolved, and
        /// any exception, including one from a null argument, returns false.
        /// </summary>
        public static bool IsConnectedToInternet(string pWebUrl)
        {
            try
            {
                //lets search for an ip address if dnf it means we have no internet
                Dns.GetHostEntry(pWebUrl.Trim());

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the NIST daytime service on TCP port 13, with three results: DateTime.Now when
        /// offline or on an exception, the NIST time in local time on a healthy reply, and
        /// DateTime.MinValue when the reply is empty or unhealthy.
        /// </summary>
        public static DateTime GetNISTDate()
        {
            if (!IsConnectedToInternet())
            {
                return DateTime.Now;
            }

            DateTime nistDate = DateTime.MinValue;

            try
            {
                string response = string.Empty;
                using (StreamReader reader = new StreamReader(new TcpClient("time.nist.gov", 13).GetStream()))
                {
                    response = reader.ReadToEnd();
                }

                if (!string.IsNullOrEmpty(response))
                {
                    string[] parts = response.Split(' ');
                    // In the daytime reply, the sixth space-separated field is the server health
                    // flag, and 0 means healthy; the two-digit year in the date field gets 2000
                    // added.
                    if ((parts.Length >= 6) && (parts[5] == "0"))
                    {
                        string[] dateParts = parts[1].Split('-');
                        string[] timeParts = parts[2].Split(':');
                        DateTime utcDate = new DateTime(Convert.ToInt32(dateParts[0]) + 2000, Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[2]),
                                                        Convert.ToInt32(timeParts[0]), Convert.ToInt32(timeParts[1]), Convert.ToInt32(timeParts[2]));
                        nistDate = utcDate.ToLocalTime();
                        return nistDate;
                    }
                }
            }
            catch
            {
                nistDate = DateTime.Now;
            }

            return nistDate;
        }

        /// <summary>
        /// Asks each matching process to close its main window first, and kills it only when no
        /// close message could be posted; the first exception ends the loop silently.
        /// </summary>
        private static void KillProcess(string processName)
        {
            try
            {
                foreach (Process process in Process.GetProcessesByName(processName))
                {
                    if (!process.CloseMainWindow())
                    {
                        process.Kill();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Built lazily on first access, with an authentication header whose password is the Base64
        /// of UTF-8 bytes; later reads return the same client.
        /// </summary>
        public static PMS2EMAIL.PMS2EMAIL PMS2EMAIL
        {
            get
            {
                if (mPMS2EMAIL == null)
                {
                    mPMS2EMAIL = new PMS2EMAIL.PMS2EMAIL();
                    PMS2EMAIL.AuthenticationHeader auth = new PMS2EMAIL.AuthenticationHeader
                    {
                        UserID = 1234,
                        Password = Convert.ToBase64String(Encoding.UTF8.GetBytes("1234"))
                    };

                    mPMS2EMAIL.AuthenticationHeaderValue = auth;
                }

                return mPMS2EMAIL;
            }
        }

        /// <summary>
        /// Returns null until an SdlDB instance has been constructed.
        /// </summary>
        public static GuestAPI.GuestAPI GuestAPI
        {
            get
            {
                return mGuestAPI;
            }
        }

        public static string LordaliaAPIConnection
        {
            get
            {
                return mLordaliaAPIConnection;
            }
        }

        public static string LordaliaStandaloneAPIConnection
        {
            get
            {
                return mLordaliaStandaloneAPIConnection;
            }
        }

        /// <summary>
        /// Reads HybridPOS until a constructor sets another value.
        /// </summary>
        public static ShAppTypes CurrentApp
        {
            get
            {
                return mCurrentApp;
            }
        }

        /// <summary>
        /// Picks the first IPv4 address of the local host; if there is none, it keeps the first
        /// address of any family, and an empty address list throws.
        /// </summary>
        public static string GetCurrentIP()
        {
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress ipStr = host.AddressList[0];
            for (int i = 0; i < host.AddressList.Length; i++)
            {
                if (host.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    ipStr = host.AddressList[i];
                    break;
                }
            }

            return ipStr.ToString();
        }

        public static bool Active
        {
            get
            {
                return mActive;
            }
            set
            {
                mActive = value;
            }
        }

        /// <summary>
        /// The getter adds a trailing backslash and stores it back, so C:\Reports becomes
        /// C:\Reports\ and the empty default becomes a lone backslash; a null value set here makes
        /// the getter throw.
        /// </summary>
        public static string DefaultReportsPath
        {
            get
            {

                if (!mReportsPath.EndsWith("\\"))
                {
                    mReportsPath = mReportsPath + @"\";
                }

                return mReportsPath;
            }
            set
            {
                mReportsPath = value;
            }
        }

        /// <summary>
        /// Set from the old Semper.config during mergeConfigs.
        /// </summary>
        public static bool AutoSave { get; set; }

        private static string mReportsPath = "";
        private static ShAppTypes mCurrentApp = ShAppTypes.HybridPOS;

        /// <summary>
        /// Nothing in this class reads this flag.
        /// </summary>
        public static bool RepaintCalendar = true;

        /// <summary>
        /// Set to true by CheckServerError just before it calls Application.Exit.
        /// </summary>
        public static bool IgnoreException = false;

        // sql helpers
        public static string SQLBoolean(bool doTRUE)
        {

            if (doTRUE)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// Builds a quoted literal for concatenated SQL: null or whitespace-only input gives NULL
        /// when mayNull is true and '?' when it is false, and the text is trimmed.
        /// </summary>
        public static string SQLString(string source, bool mayNull)
        {

            if (source == null)
            {
                if (!mayNull)
                    return "'?'";
                else
                    return "NULL";
            }

            string val = source.Trim();

            if (val.Length <= 0)
            {
                if (!mayNull)
                    return "'?'";
                else
                    return "NULL";
            }

            // Apostrophes are swapped for a typographic right quote rather than doubled, so the
            // stored text changes: it's becomes 'it’s'.
            val = val.Replace("'", "’");

            val = "'" + val + "'";

            return val;
        }

        /// <summary>
        /// Same rules as SQLString but for parameter values: no quotes are added, empty input gives
        /// DBNull.Value or an unquoted ?, and apostrophes are still swapped.
        /// </summary>
        public static object SQLStringPar(string pString, bool mayNull)
        {
            if (pString != null)
            {
                pString = pString.Trim();
            }

            if ((pString == null) || (pString.Length <= 0))
            {
                if (!mayNull)
                    return "?";
                else
                    return DBNull.Value;
            }

            return pString.Trim().Replace("'", "’");
        }

        public static string GetSQLParamString(List<DBParam> pParameters)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DBParam param in pParameters)
            {
                sb.Append("DECLARE " + param.Name);
                sb.Append(" AS " + param.DBType);
                sb.Append(" SET " + param.Name);
                sb.Append("=");

                switch (param.DBType)
                {
                    case System.Data.DbType.DateTime:
                        // DateTime values use the invariant culture with milliseconds; the three
                        // date cases cast Value to DateTime, so any other type throws
                        // InvalidCastException.
                        string pDate = ((DateTime)param.Value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        sb.Append("'" + pDate + "'");
                        break;
                    case System.Data.DbType.Date:
                        // Unlike the other date cases, this format passes no culture, so the
                        // current culture's calendar applies.
                        string pDate2 = ((DateTime)param.Value).ToString("yyyy-MM-dd");
                        sb.Append("'" + pDate2 + "'");
                        break;
                    case System.Data.DbType.Time:
                        string pTime = ((DateTime)param.Value).ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        sb.Append("'" + pTime + "'");
                        break;
                    case System.Data.DbType.String:
                        // Apostrophes are doubled here, which is the T-SQL escape, unlike the
                        // typographic swap in SQLString.
                        sb.Append("'" + Convert.ToString(param.Value).Replace("'", "''") + "'");
                        break;
                    default:
                        // Other types append Value.ToString(), and a null value appends nothing,
                        // leaving SET @x= with no value.
                        sb.Append(param.Value);
                        break;
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Maps null or DBNull to -1, which SQLSetIdParm and SQLSetIdStr turn back into NULL, so an
        /// absent id survives a read and write round trip.
        /// </summary>
        public static int SQLGetId(object pDBField)
        {

            if (pDBField != DBNull.Value && pDBField != null)
                return Convert.ToInt32(pDBField);

            return -1;
        }

        /// <summary>
        /// Same as SQLGetId, except an absent id becomes 0.
        /// </summary>
        public static int SQLGetZeroId(object pDBField)
        {

            if (pDBField != DBNull.Value && pDBField != null)
                return Convert.ToInt32(pDBField);

            return 0;
        }
        public static bool SQLGetBoolean(object pDBField)
        {

            if (pDBField != DBNull.Value && pDBField != null)
                return Convert.ToBoolean(pDBField);

            return false;
        }

        public static string SQLGetString(object pDBField)
        {

            if (pDBField != DBNull.Value && pDBField != null)
                return pDBField.ToString();

            return "";
        }

        public static decimal SQLGetDecimal(object pDBField)
        {

            if (pDBField != DBNull.Value && pDBField != null)
                return Convert.ToDecimal(pDBField);

            return decimal.Zero;
        }

        public static double SQLGetDouble(object pDBField)
        {

            if (pDBField != DBNull.Value && pDBField != null)
                return Convert.ToDouble(pDBField);

            return 0.0d;
        }

        /// <summary>
        /// Both null and values earlier than SqlDateTime.MinValue, such as DateTime.MinValue, come
        /// back as SqlDateTime.MinValue, the earliest value a SQL Server datetime column accepts.
        /// </summary>
        public static DateTime SQLGetDateTime(object pDBField)
        {
            DateTime result;
            if ((pDBField == DBNull.Value) || (pDBField == null))
            {
                result = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
            else
            {
                result = Convert.ToDateTime(pDBField);
            }

            if (result < System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                return System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Any negative id becomes DBNull.Value; 0 is kept as a real id.
        /// </summary>
        public static object SQLSetIdParm(int id)
        {

            if (id < 0)
                return System.DBNull.Value;

            return id;
        }

        public static string SQLSetIdStr(int id)
        {

            if (id >= 0)
                return id.ToString();

            return "NULL";
        }



        /// <summary>
        /// The argument is pasted in as raw SQL: DATEDIFF counts whole days since day 0 and DATEADD
        /// adds them back, giving midnight of that day, so T.Date becomes DATEADD(dd, DATEDIFF(dd,
        /// 0, T.Date), 0).
        /// </summary>
        public static string SQLSetDateNoTimeStr(string pDBField)
        {
            return "DATEADD(dd, DATEDIFF(dd, 0, " + pDBField + "), 0)";
        }

        /// <summary>
        /// Get refund string for financial reports
        /// </summary>
        /// <param name="pShowRefund"></param>
        /// <param name="pTableAlies"></param>
        /// <returns></returns>
        public static string GetIsRefundString(bool pShowRefund, string pTableAlies = "T")
        {
            // A correlated subquery that compares the ShowRefund flag of the row's payment type
            // with 1 or 0; the alias must name an outer table that has a PaymentTypeID column.
            return "((SELECT SdlPaymentTypes.ShowRefund FROM SdlPaymentTypes WITH (NOLOCK) WHERE " + pTableAlies + ".PaymentTypeID=SdlPaymentTypes.PaymentTypeID)=" + SQLBoolean(pShowRefund) + ")";
        }

        /// <summary>
        /// Get refund payment id for financial reports
        /// </summary>
        /// <returns></returns>
        public static string GetRefundIDString()
        {
            // Expects outer alias T. It uses an explicit Refund_TransactionID first; otherwise,
            // for a refund-type payment on a reservation, it looks up the matching earlier payment
            // through GetPaymentIDString, and else gives NULL.
            return "(CASE WHEN (T.Refund_TransactionID IS NOT NULL) THEN (SELECT T.Refund_TransactionID) ELSE CASE WHEN ((T.PaymentTypeID IS NOT NULL) AND (T.ReservationID IS NOT NULL) AND (" + GetIsRefundString(true, "T") + ")) THEN " + GetPaymentIDString("T.SalesReconID", "T.ReservationID", "T.ContactID", "T.AccountID") + " ELSE (SELECT NULL) END END)";
        }

        /// <summary>
        /// Get cancellation refund payment id for financial reports
        /// </summary>
        /// <returns></returns>
        public static string GetCancellationIDString()
        {
            // Same pattern as GetRefundIDString, keyed on the cancel-reservation product id, which
            // is inlined as an integer literal.
            return "(CASE WHEN (T.Cancellation_TransactionID IS NOT NULL) THEN (SELECT T.Cancellation_TransactionID) ELSE CASE WHEN ((T.ProductID=" + ((int)BaseProductIDValues.CancelReservation).ToString() + ") AND (T.ReservationID IS NOT NULL)) THEN " + GetPaymentIDString("T.SalesReconID", "T.ReservationID", "T.ContactID", "T.AccountID") + " ELSE (SELECT NULL) END END)";
        }

        /// <summary>
        /// Get refund payment id for financial reports
        /// </summary>
        /// <param name="pResIDSTR"></param>
        /// <param name="pContactID"></param>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public static string GetPaymentIDString(string pReconID, string pResIDSTR = "T.ReservationID", string pContactID = "T.ContactID", string pAccountID = "T.AccountID")
        {
            // A correlated subquery that picks a payment transaction on the same reservation with
            // a recon id no greater than pReconID, from the shared transactions table named by
            // Cache.
            string sqlString = "(SELECT TOP 1 T2.TransactionID FROM " + Cache.GetSharedTableName("SdTransactions") + " T2 WITH (NOLOCK) WHERE T2.PaymentTypeID IS NOT NULL AND (T2.SalesReconID<=" + pReconID + ") AND T2.ReservationID=" + pResIDSTR;
            // A C# null demands a NULL column; otherwise NULL in the outer value matches NULL in
            // T2, which a plain = never does in SQL.
            if (pContactID == null)
            {
                sqlString += " AND T2.ContactID IS NULL";
            }
            else
            {
                sqlString += " AND (((" + pContactID + " IS NULL) AND (T2.ContactID IS NULL)) OR (T2.ContactID=" + pContactID + "))";
            }

            if (pAccountID == null)
            {
                sqlString += " AND T2.AccountID IS NULL";
            }
            else
            {
                sqlString += " AND (((" + pAccountID + " IS NULL) AND (T2.AccountID IS NULL)) OR (T2.AccountID=" + pAccountID + "))";
            }

            // Limits matches to payment types whose ShowRefund is 0, and the final parenthesis
            // closes the subquery opened at the start.
            sqlString += " AND ((SELECT SdlPaymentTypes.ShowRefund FROM SdlPaymentTypes WITH (NOLOCK) WHERE T2.PaymentTypeID=SdlPaymentTypes.PaymentTypeID)=" + SQLBoolean(false) + "))";
            return sqlString;
        }

        public static string SQLNull()
        {
            return "NULL";
        }

        public static string getDailyLordaliaPassword()
        {
            int day = DateTime.Now.Day * DateTime.Now.Month;
            return "sem" + day;
        }

        /// <summary>
        /// The ProgramFiles(x86) variable exists only on 64-bit Windows, and both 32-bit and 64-bit
        /// processes there see it.
        /// </summary>
        public static bool Is64bitOS()
        {
            return (System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") != null);
        }

        /// <summary>
        /// Compares the lower-cased message with a list of connection-failure fragments; on a match
        /// it shows an error, sets IgnoreException and asks the app to exit, returning true so the
        /// caller can stop work, since Application.Exit returns rather than ending the process at
        /// once.
        /// </summary>
        public static bool CheckServerError(Exception pException)
        {
            if (pException != null)
            {
                if (!string.IsNullOrEmpty(pException.Message))
                {
                    if ((pException.Message.ToLower().Contains("no connection could be made...")) ||
                        pException.Message.ToLower().Contains("could not connect to") ||
                        (pException.Message.ToLower().Contains("connection attempt failed")) ||
                        (pException.Message.ToLower().Contains("could not find endpoint element")) ||
                        (pException.Message.ToLower().Contains("no configuration file was found for your application")) ||
                        (pException.Message.ToLower().Contains("no endpoint element matching this name could be found in the client element")) ||
                        (pException.Message.ToLower().Contains("no endpoint listening at")) ||
                        (pException.Message.ToLower().Contains("remote name could not be resolved")) ||
                        (pException.Message.ToLower().Contains("no connection could be made because the target machine actively refused it")) ||
                        (pException.Message.ToLower().Contains("an incorrect address or soap action")) ||
                        (pException.Message.ToLower().Contains("underlying connection")))
                    {
                        MessageBox.Show("Could not connect to server.\n\nCheck your connection and try again !", "Lordalia", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        IgnoreException = true;
                        Application.Exit();
                        return true;
                    }

                }

            }

            return false;
        }

        #region event and delagates

        /// <summary>
        /// The two flags say whether products, bookings or both need to be redrawn.
        /// </summary>
        public delegate void delRefreshCalender(bool products, bool bookings);
        /// <summary>
        /// Raised with (false, true) by appsBookingsChanged and with (true, false) by
        /// appsProductsChanged.
        /// </summary>
        public static event delRefreshCalender evRefreshCalender = null;

        #endregion

        #region Static Methods

        /// <summary>
        /// Empty in this class, so calling it has no effect.
        /// </summary>
        public static void appEnding()
        {
        }

        public static void appLogin(int venueID, int userID)
        {
        }

        public static void appLogout()
        {
        }

        /// <summary>
        /// venueID is not used, and the null check skips the call when there are no subscribers.
        /// </summary>
        public static void appsBookingsChanged(int venueID)
        {
            if (evRefreshCalender != null)
            {
                evRefreshCalender(false, true);
            }
        }

        public static void appsProductsChanged(int venueID)
        {
            if (evRefreshCalender != null)
            {
                evRefreshCalender(true, false);
            }
        }

        public static void appBookingsReloaded() { }
        public static void appProductsReloaded() { }

        public static void appsMustExit(int venueID, string mustExitReason)
        {
        }

        /// <summary>
        /// A list of active users
        /// </summary>
        /// <returns></returns>
        public static int[] appLoggedonUserIDs()
        {
            return null;
        }

        public struct LoggedOnUsers
        {
            public int UserID;
            public DateTime AppHandle;
        }

        #endregion


        /// <summary>
        /// Merges legacy configs to new json lordalia config
        /// </summary>
        private void mergeConfigs()
        {
            try
            {
                LordaliaConfig connectionOptions;
                bool invalidConfig = false;
                //read content of current config file into struct
                connectionOptions = new LordaliaConfig();
                // A missing JSON file sets DoRegistry, and a JSON file that cannot be parsed also
                // sets invalidConfig, which forces the default branches below.
                try
                {
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json"))
                    {
                        connectionOptions = JsonConvert.DeserializeObject<LordaliaConfig>(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json"));
                        if (string.IsNullOrWhiteSpace(connectionOptions.ShortURLAPI))
                        {
                            connectionOptions.ShortURLAPI = mShortURLAPIURL;
                        }
                    }
                    else
                    {
                        connectionOptions.DoRegistry = true;
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("Error reading semperconfig.json, will create new config", ex, LordaliaLogType.Error);
                    connectionOptions.DoRegistry = true;
                    invalidConfig = true;
                }
                string line = "";

                string tmpFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(SdlDB)).CodeBase) + "\\LordaliaSHD.config";
                tmpFile = tmpFile.Replace(@"file:\", "");

                // The non-short-circuit | gives the same result as || here; defaults apply when
                // neither the legacy file nor the JSON file exists, or when the JSON file was
                // invalid.
                if ((!(File.Exists(tmpFile))
                    && !File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json"))
                    | invalidConfig)
                {
                    connectionOptions.LordaliaWebPort = 4200;
                    connectionOptions.LordaliaAPIPort = 50868;
                    connectionOptions.WebAPIPort = 8200;
                    connectionOptions.PosAPIPort = 44391;

                    connectionOptions.ShortURLAPI = "https://links.pms.example";

                    // The development-PC check comes first, so such a machine gets localhost
                    // endpoints even if it would also pass IsLordaliaPC.
                    if (Methods.IsLordaliaDevelopmentPC())
                    {
                        connectionOptions.GuestAPI = "http://localhost:2340/GuestAPI.asmx";
                        connectionOptions.SHD2WEB = "https://debugshdapi.services.example";
                        connectionOptions.PMS2Web = "https://pms2webdebug.services.example";
                        connectionOptions.LordaliaAPI = "http://localhost:7054";
                        connectionOptions.LordaliaStandaloneAPI = "http://localhost:44391";                       
                        connectionOptions.EGuestURL = "http://localhost:4200/self-service";
                        connectionOptions.DocumentViewerURL = "http://localhost:4300";
                        connectionOptions.GOSURL = "https://internal.vendor.example/GuestOnlineServiceDebug/account";
                    }
                    else if (Methods.IsLordaliaPC())
                    {
                        connectionOptions.GuestAPI = "https://services.vendor.example/GuestAPI/GuestAPI.asmx";
                        connectionOptions.SHD2WEB = "https://debugshdapi.services.example";
                        connectionOptions.PMS2Web = "https://pms2webdebug.services.example";
                        connectionOptions.LordaliaAPI = "https://debugapi.services.example";
                        connectionOptions.LordaliaStandaloneAPI = "http://localhost:44391";                      
                        connectionOptions.EGuestURL = "https://debugwebapps.services.example/self-service";
                        connectionOptions.DocumentViewerURL = "https://debugwebdocs.services.example";
                        connectionOptions.GOSURL = "https://internal.vendor.example/GuestOnlineServiceDebug/account";
                    }
                    else
                    {
                        connectionOptions.GuestAPI = "https://services.vendor.example/GuestAPI/GuestAPI.asmx";
                        connectionOptions.SHD2WEB = "https://apishd-prod.services.example";
                        connectionOptions.PMS2Web = "https://pms2web-prod.services.example";
                        connectionOptions.LordaliaAPI = "https://api-prod.services.example";
                        connectionOptions.LordaliaStandaloneAPI = "http://localhost:44391";                      
                        connectionOptions.EGuestURL = "https://webapps-prod.services.example/self-service";
                        connectionOptions.DocumentViewerURL = "https://webdocs-prod.services.example";
                        connectionOptions.GOSURL = "https://iis-prod.services.example/GuestOnlineService/account";
                    }
                }
                else if (File.Exists(tmpFile))//try read from config file LordaliaSHD.config
                {
                    using (StreamReader sr = new StreamReader(tmpFile))
                    {
                        line = sr.ReadLine();

                        // Reading stops at the first empty or whitespace-only line, so settings
                        // after a blank line are ignored.
                        while (!(line == null || line.Trim() == ""))
                        {
                            if (line.Contains("GuestAPI="))
                            {
                                // The chained assignment also points the live GuestAPI client at
                                // the new URL.
                                connectionOptions.GuestAPI = mGuestAPI.Url = line.Replace("GuestAPI=", "");
                            }

                            if (line.Contains("SHD2WEB="))
                            {
                                connectionOptions.SHD2WEB = line.Replace("SHD2WEB=", "");
                            }

                            if (line.Contains("LordaliaAPI="))
                            {
                                connectionOptions.LordaliaAPI = mLordaliaAPIConnection = line.Replace("LordaliaAPI=", "");
                            }

                            if (line.Contains("LordaliaStandaloneAPI="))
                            {
                                connectionOptions.LordaliaStandaloneAPI = mLordaliaStandaloneAPIConnection = line.Replace("LordaliaStandaloneAPI=", "");
                            }

                            line = sr.ReadLine();
                        }
                    }

                    // When the file had no LordaliaAPI line, the debug or production endpoint is
                    // chosen by machine type.
                    if (string.IsNullOrEmpty(mLordaliaAPIConnection))
                    {
                        if (Methods.IsLordaliaPC())
                        {
                            connectionOptions.LordaliaAPI = mLordaliaAPIConnection = "https://debugapi.services.example";// debug;
                        }
                        else
                        {
                            connectionOptions.LordaliaAPI = mLordaliaAPIConnection = "https://api-prod.services.example";// production
                        }
                    }

                    if (string.IsNullOrEmpty(mLordaliaStandaloneAPIConnection))
                    {

                        connectionOptions.LordaliaStandaloneAPI = mLordaliaStandaloneAPIConnection = "http://localhost:44391";
                    }

                    // Deleting the migrated file means later starts skip this branch.
                    File.Delete(tmpFile);

                }

                //retrieve old config
                string tmpCfg = AppDomain.CurrentDomain.BaseDirectory + @"\Semper.config";
                if ((!(File.Exists(tmpCfg))
                    && !File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json"))
                    | invalidConfig)
                {
                    // The registry view is chosen by the OS bitness, not the process bitness, so a
                    // 32-bit process still reads the 64-bit SQL Server keys.
                    Microsoft.Win32.RegistryView r_View = (Environment.Is64BitOperatingSystem) ? Microsoft.Win32.RegistryView.Registry64 : Microsoft.Win32.RegistryView.Registry32;

                    using (Microsoft.Win32.RegistryKey r_Key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, r_View))
                    {
                        // The connection string uses the first SQL Server instance name found
                        // under this key; if the key is missing, ConnectionString keeps its
                        // earlier value.
                        Microsoft.Win32.RegistryKey regInstance = r_Key.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);

                        if (regInstance != null)
                        {
                            System.Collections.Generic.List<string> instanceNames = regInstance.GetValueNames().ToList();

                            if (instanceNames != null)
                            {
                                connectionOptions.ConnectionString = @"Data Source=" + Environment.MachineName + @"\" +
                                    instanceNames[0] + @";Initial Catalog=Lordalia0101b;Provider=SQLOLEDB.1;";
                            }
                            else
                            {
                                connectionOptions.ConnectionString = @"Data Source=(local)\semper;Initial Catalog=Lordalia0101b;Provider=SQLOLEDB.1;";
                            }
                        }
                    }

                    connectionOptions.DefaultReportsPath = @"C:\LordaliaReportsPath\";
                    connectionOptions.IDPrefix = "0";
                    connectionOptions.AutoSave = true;
                }
                else if (File.Exists(tmpCfg))
                {
                    Config srvCfg = new Config();
                    srvCfg.ReadXml(tmpCfg);

                    connectionOptions.ConnectionString = srvCfg.AppSettings[0].ConnectionString;
                    // The web API port is the legacy server port plus 200, so a DBServerString of
                    // host:8000/LordaliaServer gives 8200.
                    connectionOptions.WebAPIPort = getLordaliaPort(srvCfg.AppSettings[0].DBServerString) + 200;
                    connectionOptions.IDPrefix = (srvCfg.AppSettings[0].IsIDPrefixNull()) ? "0" : srvCfg.AppSettings[0].IDPrefix;
                    string reportsPath = (srvCfg.AppSettings[0].IsReportsPathNull()) ? "" : srvCfg.AppSettings[0].ReportsPath.Trim();
                    SdlDB.DefaultReportsPath = reportsPath;
                    connectionOptions.DefaultReportsPath = reportsPath;
                    // AutoSave stays true unless the attribute is present with text that parses as
                    // false; text that is not a boolean throws and is wrapped by the outer catch.
                    bool autoSave = (srvCfg.AppSettings[0].IsAutoSaveNull()) || (string.IsNullOrEmpty(srvCfg.AppSettings[0].AutoSave)) || (Convert.ToBoolean(srvCfg.AppSettings[0].AutoSave));
                    SdlDB.AutoSave = autoSave;
                    connectionOptions.AutoSave = autoSave;

                    File.Delete(tmpCfg);
                }

                // The whole merged object is written on every start, replacing any existing
                // LordaliaConfig.json.
                string jsonContent = JsonConvert.SerializeObject(connectionOptions, Formatting.Indented);
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"" + "..\\LordaliaConfig.json"), jsonContent);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not create or read config file...\n" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads the lordalia configuration file
        /// </summary>
        /// <returns></returns>
        public static LordaliaConfig ReadLordaliaConfig()
        {
            LordaliaConfig connectionOptions;
            connectionOptions = new LordaliaConfig();
            try
            {
                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json"))
                {
                    return connectionOptions;
                }

                connectionOptions = JsonConvert.DeserializeObject<LordaliaConfig>(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json"));
                mGuestAPI.Url = (string.IsNullOrEmpty(connectionOptions.GuestAPI)) ? string.Empty : connectionOptions.GuestAPI.Trim();
                mLordaliaAPIConnection = (string.IsNullOrEmpty(connectionOptions.LordaliaAPI)) ? "" : connectionOptions.LordaliaAPI.Trim();
                mLordaliaStandaloneAPIConnection = (string.IsNullOrEmpty(connectionOptions.LordaliaStandaloneAPI)) ? "" : connectionOptions.LordaliaStandaloneAPI.Trim();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not read lordalia config...\n" + ex.Message, ex);
            }

            return connectionOptions;
        }

        /// <summary>
        /// Writes the XML config to a relative path, so it lands in the current directory, which
        /// initialise sets to the startup folder. It returns true only when a file was written: an
        /// existing file without recreate gives false.
        /// </summary>
        public static bool writeToConfig(string serverName, bool recreate)
        {
            string fileName = "Lordalia.config";

            // For server SRV1, this sets Data Source=SRV1 and the reports path \\SRV1\Reports\.
            string appSetting = "  <AppSettings ConnectionString=\"Data Source=" + serverName + ";Initial Catalog=Lordalia0101b;\" ReportsPath=\"\\\\" + serverName + "\\Reports\\\"/>";

            // The share is attempted before serverName is checked, so an empty name still shares
            // the folder, and the share result is ignored.
            shareFolder(Application.StartupPath + "\\Reports", "Reports");

            if (serverName == string.Empty)
                return false;

            if (!File.Exists(fileName))
            {
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    sw.WriteLine("<?xml version=\"1.0\" standalone=\"yes\"?>");
                    sw.WriteLine("<Config xmlns=\"http://tempuri.org/Config.xsd\">");
                    sw.WriteLine(appSetting);
                    sw.WriteLine("</Config>");
                    sw.Close();
                    return true;
                }

            }
            else if (recreate)
            {

                File.Delete(fileName);
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    sw.WriteLine("<?xml version=\"1.0\" standalone=\"yes\"?>");
                    sw.WriteLine("<Config xmlns=\"http://tempuri.org/Config.xsd\">");
                    sw.WriteLine(appSetting);
                    sw.WriteLine("</Config>");
                    sw.Close();
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Keeps the text after the first colon and removes /LordaliaServer, so
        /// host:8000/LordaliaServer gives 8000; with no colon the whole string is parsed, and any
        /// leftover text throws FormatException.
        /// </summary>
        private static int getLordaliaPort(string pHostAddress)
        {
            pHostAddress = pHostAddress.Substring(pHostAddress.IndexOf(":") + 1);
            pHostAddress = pHostAddress.Replace("/LordaliaServer", "");
            return Convert.ToInt32(pHostAddress);
        }

        public static void WriteLog(string pMessage, LordaliaLogType pLogType)
        {
            WriteLog(pMessage, null, pLogType);
        }

        public static void WriteLog(Exception pException, LordaliaLogType pLogType)
        {
            WriteLog("", pException, pLogType);
        }

        /// <summary>
        /// Every overload ends here, logging against Cache.ActiveVenueID with the Undefined
        /// category.
        /// </summary>
        public static void WriteLog(string pMessage, Exception pException, LordaliaLogType pLogType)
        {
            CustomLogger.CreateLog(Cache.ActiveVenueID, pLogType, pMessage, pException, false, LordaliaLogCategory.Undefined);
        }

        /// <summary>
        /// A missing file or any failure to change the attribute is silently ignored.
        /// </summary>
        public static void SetFileReadonlyFalse(string pFullFilePath)
        {
            try
            {
                if (!File.Exists(pFullFilePath)) return;

                FileInfo fInfo = new FileInfo(pFullFilePath);
                fInfo.IsReadOnly = false;
            }
            catch { }
        }

        /// <summary>
        /// Deletes lo&lt;venueID&gt;-*.zip files in either folder whose creation date is more than
        /// 31 days before today. Dates are compared without time of day, so a file created 32 days
        /// ago goes and one created 31 days ago stays; a missing folder is skipped.
        /// </summary>
        private static void deleteOldBackups(int venueID, string path, string secondryPath)
        {
            DateTime todayDate = System.DateTime.Today;


            if (Directory.Exists(path))
            {
                DirectoryInfo appDir = new DirectoryInfo(path);
                FileInfo[] backupfiles = appDir.GetFiles("lo" + venueID.ToString() + "-*.zip");
                foreach (FileInfo fInfo in backupfiles)
                {
                    if ((todayDate - fInfo.CreationTime.Date).Days > 31)
                    {
                        File.Delete(fInfo.FullName);
                    }
                }
            }

            if (Directory.Exists(secondryPath))
            {
                DirectoryInfo appDir = new DirectoryInfo(secondryPath);
                FileInfo[] backupfiles = appDir.GetFiles("lo" + venueID.ToString() + "-*.zip");
                foreach (FileInfo fInfo in backupfiles)
                {
                    if ((todayDate - fInfo.CreationTime.Date).Days > 31)
                    {
                        File.Delete(fInfo.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Restore sql database
        /// </summary>
        /// <param name="doRestart"></param>
        /// <returns></returns>
        public static string DataBaseRestore(out bool doRestart)
        {
            // Passes -1 as the venue id to the full overload.
            return DataBaseRestore(-1, out doRestart);
        }

        /// <summary>
        /// Restores sql database
        /// </summary>
        /// <param name="venueID"></param>
        /// <param name="doRestart"></param>
        /// <param name="isHybridPOS"></param>
        /// <returns></returns>
        public static string DataBaseRestore(int venueID, out bool doRestart, bool isHybridPOS=false)
        {
            List<FileInfo> backups = Cache.GetBackups(venueID, isHybridPOS);

            // Outside HybridPOS mode, files with hybridpos in their name are hidden from the list.
            if (!isHybridPOS)
                backups = backups.Where(BU => !BU.Name.ToLower().Contains("hybridpos")).ToList();
            
            SulBackupDiag diag = null;

            diag = new SulBackupDiag(venueID, backups);

            diag.ShowDialog();

            string backupName = diag.BackupName.Trim();

            if(string.IsNullOrEmpty(backupName))
            {
                 doRestart = false;

                return "";
            }

            if (isHybridPOS)
            {
                if (!backupName.ToLower().Contains("hybridpos"))
                {
                    doRestart = false;
                    return "";
                }

            }

            MessagesResponseStruct response = new MessagesResponseStruct();

            if (isHybridPOS)
            {
                response = Legacy2API.RestoreHybridPOSDatabase(backupName);
            }
            else
            {
                response = Legacy2API.RestoreDatabase(backupName, diag.FromInternet);
            }

            doRestart = response.Result;

            return response.Messages[0];
        }

        /// <summary>
        /// Creates a Windows share through WMI Win32_Share.Create, where Type 0 is a disk share;
        /// any nonzero ReturnValue, such as for a share that already exists, gives false.
        /// </summary>
        public static bool shareFolder(string path, string shareName)
        {
            ManagementClass managementClass =
                new ManagementClass("root\\cimv2", "Win32_Share", null);

            ManagementBaseObject inputArgs =
                managementClass.GetMethodParameters("Create");

            inputArgs["Name"] = shareName;
            inputArgs["Path"] = path;
            inputArgs["Type"] = 0x0;

            ManagementBaseObject ret =
                managementClass.InvokeMethod("Create", inputArgs, null);

            return ((uint)(ret.Properties["ReturnValue"].Value)) == 0;
        }

        /// <summary>
        /// Looks for an open form with the same Name whose caption holds the reservation number;
        /// Contains means id 12 also matches a caption with Folio #123. Only a Folio match is
        /// restored from minimised, and any exception from Show is swallowed.
        /// </summary>
        public static void OpenResForm(FormTemplate pForm, int pResID)
        {
            bool createOnce = true;

            foreach (Form tmpForm in System.Windows.Forms.Application.OpenForms)
            {
                if (tmpForm.Name == pForm.Name)
                {
                    if (tmpForm.Text.Contains("Folio #" + pResID.ToString()))
                    {
                        tmpForm.WindowState = FormWindowState.Normal;
                        tmpForm.BringToFront();
                        createOnce = false;
                        break;
                    }
                    if (tmpForm.Text.Contains("Refno = " + pResID.ToString()))
                    {
                        tmpForm.BringToFront();
                        createOnce = false;
                        break;
                    }
                }
            }

            try
            {
                if (createOnce)
                    pForm.Show();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reuses any open form whose caption contains pForm.Text, so an empty Text matches the
        /// first open form; pAttachToParent does not change what happens.
        /// </summary>
        public static void OpenForm(FormTemplate pForm, bool pAttachToParent)
        {
            bool createOnce = true;

            int frmCount = System.Windows.Forms.Application.OpenForms.Count;
            for (int i = 0; i < frmCount; i++)
                if (System.Windows.Forms.Application.OpenForms[i].Text.Contains(pForm.Text))
                {
                    System.Windows.Forms.Application.OpenForms[i].WindowState = FormWindowState.Normal;
                    System.Windows.Forms.Application.OpenForms[i].BringToFront();
                    createOnce = false;
                    break;
                }

            try
            {
                if (createOnce)
                {
                    pForm.Show();
                    pForm.BringToFront();
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Works on a snapshot array and acts only on the first form whose Name matches exactly.
        /// </summary>
        public static void BringFormToFront(string pFormName)
        {
            Form[] frmlst = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray();

            foreach (Form frm in frmlst)
            {
                if (pFormName == frm.Name)
                {
                    frm.BringToFront();
                    break;
                }
            }
        }

        public static void SendFormToBack(string pFormName)
        {
            Form[] frmlst = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray();

            foreach (Form frm in frmlst)
            {
                if (pFormName == frm.Name)
                {
                    frm.SendToBack();
                    break;
                }
            }
        }

        /// <summary>
        /// Every open form is sent back, with none kept in front.
        /// </summary>
        public static void SendAllFormsToBack()
        {
            foreach (Form f in System.Windows.Forms.Application.OpenForms)
            {
                f.SendToBack();
            }
        }

        /// <summary>
        /// Registers this machine under its MAC address and app type; an empty MAC is sent when
        /// GetMACAddress finds none.
        /// </summary>
        public static DeviceExecuteInfo InsertNewDevice(Infrastructure.Common.Enums.ShAppTypes pCurrentApp)
        {
            string macAdr = GetMACAddress();
            DeviceInfo devInfo = new DeviceInfo { MacAddress = macAdr, AppType = (int)pCurrentApp };

            return Legacy2API.SaveDeviceInfo(devInfo);
        }

        /// <summary>
        /// Returns the first adapter's address as hex digits with no separators, skipping adapters
        /// whose name or description contains Virtual or Pseudo (case-sensitive) and addresses
        /// whose text contains three zeros in a row, such as 001A2B000C3D; an empty string means
        /// none qualified.
        /// </summary>
        public static string GetMACAddress()
        {
            string macAddresses = string.Empty;

            foreach (NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (!nic.Name.Contains("Virtual") && !nic.Name.Contains("Pseudo") && !nic.Description.Contains("Virtual") && !nic.Description.Contains("Pseudo"))
                {
                    string str = nic.GetPhysicalAddress().ToString();
                    if (str != string.Empty && !str.Contains("000"))
                    {
                        macAddresses = str;
                        break;
                    }
                }
            }

            return macAddresses;
        }

        /// <summary>
        /// Gives Everyone full control on the folder, inherited by its files and subfolders.
        /// NoPropagateInherit limits that inheritance to direct children, and any failure is
        /// silently ignored.
        /// </summary>
        public static void GrantAccess(string pFullPath)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(pFullPath);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();


                dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                                FileSystemRights.FullControl,
                                                                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                                                PropagationFlags.NoPropagateInherit,
                                                                AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);

            }
            catch
            {
            }
        }
    }

}
