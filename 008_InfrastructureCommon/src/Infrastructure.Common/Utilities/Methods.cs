using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AzurePortal;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;

namespace Infrastructure.Common.Utilities
{
    public static partial class Methods
    {
        /// <summary>
        /// Windows time zone ID of the active venue (set when the venue info is loaded); empty = the machine's local time
        /// </summary>
        public static string mTimeZoneID = string.Empty;

        private static readonly string[] mDevelopmentPCs = { "ALPHA-LAPTOP", "BRAVO-LAPTOP", "CHARLIE-LP", "DELTA-LAPTOP", "ECHO-LAPTOP", "FOXTROT-LAPTOP", "GOLF-LAPTOP" };
        private const string mTestingPCPrefix = "LORDALIA-TEST";

        /// <summary>
        /// The current date and time at the venue (its time zone when known, else local time)
        /// </summary>
        public static DateTime GetCurrentDate()
        {
            if (!string.IsNullOrEmpty(mTimeZoneID))
            {
                try
                {
                    TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(mTimeZoneID);
                    return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zone);
                }
                catch
                {
                    // unknown zone on this machine: fall back to local time
                }
            }

            return DateTime.Now;
        }

        private static string machineName()
        {
            return (Environment.MachineName ?? string.Empty).Trim().ToUpper();
        }

        public static bool IsLordaliaDevelopmentPC()
        {
            return mDevelopmentPCs.Contains(machineName());
        }

        public static bool IsLordaliaTestingPC()
        {
            return machineName().StartsWith(mTestingPCPrefix);
        }

        public static bool IsLordaliaPC()
        {
            return IsLordaliaDevelopmentPC() || IsLordaliaTestingPC();
        }

        private static bool settingIsOn(HostedServices.ConnType pConnType)
        {
            string value = HostedServices.GetEnvironmentVariable(pConnType);
            if (string.IsNullOrEmpty(value))
                return false;

            value = value.Trim();
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when this instance runs in the Lordalia cloud (the HOSTED setting)
        /// </summary>
        public static bool IsHosted()
        {
            return settingIsOn(HostedServices.ConnType.HOSTED);
        }

        /// <summary>
        /// True when the client hosts the server on his own cloud (the HOSTEDBYCLIENT setting)
        /// </summary>
        public static bool IsHostedByClient()
        {
            return settingIsOn(HostedServices.ConnType.HOSTEDBYCLIENT);
        }

        /// <summary>
        /// A hosted venue whose database was moved to its own catalog (the MIGRATEDDB setting: a comma separated list of venue IDs, or *)
        /// </summary>
        public static bool IsDBMigrated(int pVenueID)
        {
            if (!IsHosted())
                return false;

            string migrated = Environment.GetEnvironmentVariable("MIGRATEDDB");
            if (string.IsNullOrEmpty(migrated))
                return false;

            return migrated.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(v => v.Trim() == "*" || v.Trim() == pVenueID.ToString());
        }

        public static bool IsConnectedToInternet()
        {
            string host = Environment.GetEnvironmentVariable("INTERNETCHECKHOST");
            if (string.IsNullOrEmpty(host))
                host = "services.vendor.example";

            try
            {
                //lets search for an ip address if dnf it means we have no internet
                Dns.GetHostEntry(host.Trim());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string GetCurrentIP()
        {
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress ipStr = host.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? host.AddressList.FirstOrDefault();

            return ipStr == null ? "127.0.0.1" : ipStr.ToString();
        }

        /// <summary>
        /// Reads the old XML config file (Semper.config beside the binaries)
        /// </summary>
        public static LordaliaXMLConfig LoadXMLConfig()
        {
            LordaliaXMLConfig config = new LordaliaXMLConfig();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Semper.config");
            if (!File.Exists(path))
                return config;

            using (DataSet ds = new DataSet())
            {
                ds.ReadXml(path);
                DataTable table = ds.Tables.Contains("AppSettings") ? ds.Tables["AppSettings"] : (ds.Tables.Count > 0 ? ds.Tables[0] : null);
                if (table == null || table.Rows.Count == 0)
                    return config;

                DataRow row = table.Rows[0];
                string value(string pColumn) => table.Columns.Contains(pColumn) && row[pColumn] != DBNull.Value ? row[pColumn].ToString() : null;

                config.ConnectionString = value("ConnectionString");
                config.DBServerString = value("DBServerString");
                config.IDPrefix = value("IDPrefix") ?? "0";
                config.ReportsPath = value("ReportsPath");
                config.AutoSave = value("AutoSave");
            }

            return config;
        }

        /// <summary>
        /// Reads the Lordalia config file (SemperConfig.json one folder above the binaries)
        /// </summary>
        private static LordaliaConfig loadConfig()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "SemperConfig.json");
            if (!File.Exists(path))
                return new LordaliaConfig();

            return JsonConvert.DeserializeObject<LordaliaConfig>(File.ReadAllText(path));
        }

        /// <summary>
        /// The value of one setting of the Lordalia config file, by name (null when there is no such setting)
        /// </summary>
        public static object GetConfigValue(string pName)
        {
            var property = typeof(LordaliaConfig).GetProperty(pName);
            if (property == null)
                return null;

            return property.GetValue(loadConfig());
        }

        /// <summary>
        /// A money amount rounded to cents (half away from zero)
        /// </summary>
        public static decimal RoundMoney(decimal pAmount)
        {
            return Math.Round(pAmount, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// All bytes of a stream (e.g. an embedded resource)
        /// </summary>
        public static byte[] ReadAllBytes(Stream pStream)
        {
            if (pStream == null)
                return new byte[0];

            using (MemoryStream ms = new MemoryStream())
            {
                pStream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
