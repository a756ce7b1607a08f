/*
 * Builds and caches the SQL Server connection string used by the program's database objects, and
 * hands out IDatabase instances built on it. ConnectionString picks its source in a fixed order: a
 * local instance chosen by machine name when Methods.IsLordaliaDevelopmentPC() is true, then the
 * DBServer value, then a JSON config file, then an XML config file. Every path except the DBServer
 * one appends credentials from SQLUsernamePassword for VenueID and turns on multiple active result
 * sets. The result lives in one static field shared by the whole process until DBServer or
 * ConnectionString is set. The remaining helpers format SQL literals and build collated
 * comparisons.
 */
using System;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Lordalia = Infrastructure.Common.Structs;

namespace DatabaseHandlers
{
    public class DatabaseHandler
    {
        /// <summary>
        /// Cached server value; null means it has not been looked up yet.
        /// </summary>
        private static string _dbServer = null;
        #region Public Properties
        /// <summary>
        /// Serves both as the catalog on the DBServer path and as the key for choosing credentials.
        /// Changing it does not rebuild a connection string that is already cached.
        /// </summary>
        public static int VenueID { get; set; } = 0;
        public static string DBServer
        {
            get
            {
                // The lookup runs only on the first read. A missing value is stored as an empty
                // string, so later reads neither repeat the lookup nor return null.
                if (_dbServer == null)
                {
                    _dbServer = AzurePortal.HostedServices.GetEnvironmentVariable(AzurePortal.HostedServices.ConnType.SQL_SERVER_SERVER);
                    if (_dbServer == null) _dbServer = string.Empty;
                }

                return _dbServer; 
            }
            set 
            {
                _dbServer = value; 
                // Clears the cached connection string so the next ConnectionString read rebuilds
                // it from the new server value.
                mConnectionStr = ""; 
            }
        }
        #endregion

        /// <summary>
        /// Creates a SQLDatabase whose connection is built but not opened. A non-empty
        /// pSharedDBName targets that catalog on the same server instead. Any construction failure
        /// is rethrown with the original as the inner exception.
        /// </summary>
        public static DatabaseInterface.IDatabase GetDatabaseHandler(string pSharedDBName = "")
        {
            DatabaseInterface.IDatabase returnValue = null;
            try
            {
                returnValue = new SQLServer.SQLDatabase(pSharedDBName);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not create connection", ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Process-wide cache of the built connection string; an empty value means not built yet.
        /// </summary>
        private static string mConnectionStr = "";

        /// <summary>
        /// Maps the trimmed, upper-cased machine name to a local SQL Server instance name. Unknown
        /// names get the default instance.
        /// </summary>
        private static string devSQLDatabase()
        {
            var pcName = Environment.MachineName.Trim().ToUpper();

            if (!string.IsNullOrEmpty(pcName))
            {
                switch (pcName)
                {
                    case "ALPHA-LAPTOP":
                        return "LordaliaDB";
                    case "BRAVO-LAPTOP":
                    case "CHARLIE-LP":
                    case "DELTA-LAPTOP":
                    case "ECHO-LAPTOP":
                    case "FOXTROT-LAPTOP":
                        return "LORDALIA";
                    case "GOLF-LAPTOP":
                        return "LORDALIA2025";
                    default:
                        return "LORDALIA2022";
                }
            }

            return "LORDALIA2022";
        }
        /// <summary>
        /// Maps the machine name to the catalog used on that development PC, with a shared default
        /// for every other name.
        /// </summary>
        private static string devSQLCatelog()
        {
            var pcName = Environment.MachineName.Trim().ToUpper();

            if (!string.IsNullOrEmpty(pcName))
            {
                switch (pcName)
                {
                    case "ALPHA-LAPTOP":
                        return "Lordalia0101b";
                    case "BRAVO-LAPTOP":
                        return "18794";
                    case "GOLF-LAPTOP":
                        return "10250-Golf";
                    default:
                        return "Lordalia0101b";
                }
            }

            return "Lordalia0101b";
        }
        public static string ConnectionString
        {
            get
            {
                // Any non-empty cached value wins, including one assigned through the setter.
                if (!string.IsNullOrEmpty(mConnectionStr)) return mConnectionStr;

                if (Infrastructure.Common.Utilities.Methods.IsLordaliaDevelopmentPC())
                {
                    // Processes whose base directory path contains POS use the HybridOnline
                    // catalog instead of the machine's own catalog.
                    if (!AppDomain.CurrentDomain.BaseDirectory.Contains("POS"))
                        mConnectionStr = "Data Source=(local)\\" + devSQLDatabase() + "; Initial Catalog=" + devSQLCatelog() + ";Provider=SQLOLEDB.1;";
                    else
                        mConnectionStr = "Data Source=(local)\\" + devSQLDatabase() + "; Initial Catalog=HybridOnline;Provider=SQLOLEDB.1;";

                    mConnectionStr += SQLUsernamePassword(VenueID);
                    mConnectionStr += ";MultipleActiveResultSets=true;";

                    // The OLE DB Provider keyword is removed because SqlConnection rejects it.
                    // Traced: 'Catalog=Y;Provider=SQLOLEDB.1;' plus ';User ID=u;Password=p;' plus
                    // ';MultipleActiveResultSets=true;' leaves 'Y;;User' and 'p;;Multiple' once
                    // the provider is gone, and the next Replace turns each ';;' into ';'.
                    if (mConnectionStr.Contains(";Provider=SQLOLEDB.1"))
                        mConnectionStr = mConnectionStr.Replace(";Provider=SQLOLEDB.1", "");
                    mConnectionStr = mConnectionStr.Replace(";;", ";");

                    return mConnectionStr;
                }

                // Here the server value is used as is, and no credentials or MARS setting are
                // added. With VenueID 42 the result is the server value plus ';Initial
                // Catalog=42'; with VenueID 0 no catalog is added.
                if (!string.IsNullOrEmpty(DBServer))
                {
                    mConnectionStr = DBServer + (VenueID > 0 ? ";Initial Catalog=" + VenueID : "");
                    return mConnectionStr;
                }

                // The JSON file is looked for in the parent of the base directory, and its
                // ConnectionString becomes the base string.
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json"))
                {
                    mConnectionStr = JsonConvert.DeserializeObject<Lordalia.LordaliaConfig>(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"..\SemperConfig.json")).ConnectionString;
                }

                // The XML config is read only when the JSON file is absent or gave an empty
                // string. Its first AppSettings entry supplies the string.
                if (string.IsNullOrEmpty(mConnectionStr) && File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\Semper.config"))
                {
                    Config sempConfig = new Config();
                    sempConfig.ReadXml(AppDomain.CurrentDomain.BaseDirectory + @"\Semper.config");
                    mConnectionStr = sempConfig.AppSettings[0].ConnectionString; 
                }
                
                // If neither file exists the base is empty, so the cached result holds only
                // credentials and the MARS setting.
                mConnectionStr += SQLUsernamePassword(VenueID);
                mConnectionStr += ";MultipleActiveResultSets=true;";

                if (mConnectionStr.Contains(";Provider=SQLOLEDB.1"))
                    mConnectionStr = mConnectionStr.Replace(";Provider=SQLOLEDB.1", "");
                mConnectionStr = mConnectionStr.Replace(";;", ";");

                return mConnectionStr;
            }
            set
            {
                mConnectionStr = value;
            }
        }
        /// <summary>
        /// Returns a fragment that starts and ends with ';', so it can follow a catalog name
        /// directly. It uses the migrated account when the venue's database is migrated and the
        /// default account otherwise.
        /// </summary>
        public static string SQLUsernamePassword(int pVenueID)
        {
            if (Infrastructure.Common.Utilities.Methods.IsDBMigrated(pVenueID))
                return ";User ID=" + GetMigratedDBUsername() + ";Password=" + GetMigratedDBPassword() + ";";
            else
                return ";User ID=" + GetUsername() + SQLPassword();
        }
        public static string GetUsername()
        {
            return "sa";
        }
        public static string GetPassword()
        {
            return "YOUR_SQL_PASSWORD";
        }
        public static string GetMigratedDBUsername()
        {
            return "LordaliaSQL";
        }
        public static string GetMigratedDBPassword()
        {
            return @"YOUR_MIGRATED_DB_PASSWORD";
        }
        /// <summary>
        /// Includes both delimiters so SQLUsernamePassword can place it straight after the user
        /// name.
        /// </summary>
        public static string SQLPassword()
        {
            return ";Password=" + GetPassword() + ";";
        }
        // the reservation statuses the POS lists guests by (SdReservations.ReservationStatusID)
        public enum ReservationStatus
        {
            Inhouse = Infrastructure.Common.Enums.ReservationStatusConsts.InHouse,
            DayVisitor = Infrastructure.Common.Enums.ReservationStatusConsts.ActiveOut
        }
        /// <summary>
        /// Produces a quoted ISO 8601 literal for SQL text. The invariant culture keeps the
        /// separators fixed, and fractional seconds are dropped.
        /// </summary>
        public static string SQLDateTime(DateTime pDateTime)
        {
            return "'" + pDateTime.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
        }
        /// <summary>
        /// Yields the bit literal 1 or 0 for embedding in SQL text.
        /// </summary>
        public static string SQLBoolean(bool doTRUE)
        {
            if (doTRUE)
                return "1";
            return "0";
        }
        /// <summary>
        /// When neither side is flagged as a string, this is a plain '='. Otherwise each non-string
        /// side is cast to NVARCHAR(100) and both sides get the same case-insensitive collation.
        /// For example, ('a.Id', 'b.Code', false, true) gives 'CAST(a.Id AS NVARCHAR(100)) COLLATE
        /// SQL_Latin1_General_CP1_CI_AS = b.Code COLLATE SQL_Latin1_General_CP1_CI_AS'.
        /// </summary>
        public static string DoCollateString(string pField1, string pField2, bool pField1IsString = false, bool pField2IsString = false)
        {
            if (!pField1IsString && !pField2IsString)
                return pField1 + " = " + pField2;

            if (!pField1IsString)
                pField1 = "CAST(" + pField1 + " AS NVARCHAR(100))";
            if (!pField2IsString)
                pField2 = "CAST(" + pField2 + " AS NVARCHAR(100))";

            return pField1 + " COLLATE SQL_Latin1_General_CP1_CI_AS = " + pField2 + " COLLATE SQL_Latin1_General_CP1_CI_AS";
        }
    }
}
