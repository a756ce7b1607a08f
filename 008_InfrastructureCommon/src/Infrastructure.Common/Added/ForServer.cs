using System;
using System.Security.Cryptography;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The Server's settings of the services it starts (SemperConfig.json)
    /// </summary>
    public partial struct LordaliaConfig
    {
        /// <summary>
        /// The command that starts a service's assembly (e.g. "dotnet" where the services are .NET assemblies, on Linux);
        /// empty: the service's program (folder + name + ".exe") is started
        /// </summary>
        public string ServiceStartCommand { get; set; }

        /// <summary>
        /// The folders of the services' programs; empty: the install's WEB\bin, SEMPERAPI, WEBAPI and POSAPI folders beside the Server's folder
        /// </summary>
        public string LordaliaWebDir { get; set; }
        public string LordaliaAPIDir { get; set; }
        public string WebAPIDir { get; set; }
        public string POSAPIDir { get; set; }

        /// <summary>
        /// The address the Server's PMSAPI (WCF) host listens on; empty: this machine's name
        /// </summary>
        public string PMSAPIHost { get; set; }

        /// <summary>
        /// The host the services that the Server starts listen on and are reached at (Lordalia API, WEBAPI, POS API; e.g. 127.0.0.1);
        /// empty: this machine (its IP address, its name for the WEBAPI)
        /// </summary>
        public string ServicesHost { get; set; }
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The venue backup settings as the Server's backup list shows them (values of BackupSetting)
    /// </summary>
    public enum LordaliaBackupSetting
    {
        NightlyBackup = BackupSetting.Off,
        OnlyRunSPs = BackupSetting.Daily,
        NightlyAuditReset = BackupSetting.Auto_After_EOD,
        SkipBackupAndStoredProcedures = BackupSetting.Auto_After_EOD_Override,
    }

    /// <summary>
    /// The kinds of download request made to a venue's Server (DownloadStruct.RequestTypeID)
    /// </summary>
    public enum LordaliaRequestType
    {
        LordaliaBackup = 1,
    }
}

namespace Infrastructure.Common.Modules.Shared.LordaliaDb
{
    /// <summary>
    /// Where a venue's Lordalia database and services run (values of LordaliaConfig.ServerEnvironment)
    /// </summary>
    public enum ServerEnvironmentEnum
    {
        CloudHosted = Infrastructure.Common.Enums.ServerEnvironment.FullHosted,
        SelfHosted = Infrastructure.Common.Enums.ServerEnvironment.SelfHosted,
        Standalone = Infrastructure.Common.Enums.ServerEnvironment.StandalonePOS,
    }
}

namespace Infrastructure.Common.Modules.Shared.LordaliaAPI
{
    /// <summary>
    /// The licensed applications that the Lordalia API's utils/MayExecuteApp checks (values of ShAppTypes)
    /// </summary>
    public enum AppType
    {
        semServerPOSSync = Infrastructure.Common.Enums.ShAppTypes.POS,
        semCommSmsToWebservice = Infrastructure.Common.Enums.ShAppTypes.SMS,
    }

    public enum semAppType
    {
        semGoImpGoApp = Infrastructure.Common.Enums.ShAppTypes.GOA,
        semEGuestApp = Infrastructure.Common.Enums.ShAppTypes.eGuest,
    }
}

namespace Infrastructure.Common.Modules.Shared.Clients
{
    /// <summary>
    /// What the Server tells about itself to its clients: machine, start time, poll interval, version
    /// </summary>
    public struct kServerInfo
    {
        public string mComputerName;
        public DateTime mStartedDate;
        public int mPollInterval;
        public Version mVersion;
    }
}

namespace Infrastructure.Common.Utilities
{
    public static partial class Keys
    {
        /// <summary>
        /// A new random signing key for a venue's request signing (256 bits, base64)
        /// </summary>
        public static string GenerateVenueSigningKey()
        {
            byte[] lKey = new byte[32];
            using (RandomNumberGenerator lRng = RandomNumberGenerator.Create())
            {
                lRng.GetBytes(lKey);
            }
            return Convert.ToBase64String(lKey);
        }
    }

    /// <summary>
    /// The Server key of the venue that this machine serves, as the Lordalia API handed it out (auth/GetServerKey).
    /// It signs the x-server-token that the Lordalia API checks (issuer "Server:{venue}", the venue token scheme).
    /// </summary>
    public static class ServerKey
    {
        private static readonly object mLock = new object();
        private static int mVenueID = -1;
        private static string mKey = string.Empty;

        public static bool HasKey(int pVenueID)
        {
            lock (mLock)
            {
                return pVenueID > 0 && mVenueID == pVenueID && !string.IsNullOrEmpty(mKey);
            }
        }

        public static void SetKey(int pVenueID, string pKey)
        {
            lock (mLock)
            {
                mVenueID = pVenueID;
                mKey = string.IsNullOrWhiteSpace(pKey) ? string.Empty : pKey.Trim();
            }
        }

        public static void ClearKey()
        {
            lock (mLock)
            {
                mVenueID = -1;
                mKey = string.Empty;
            }
        }

        /// <summary>
        /// A short lived token of this Server for the venue, signed with its key; empty while it holds no key for the venue
        /// </summary>
        public static string CreateToken(int pVenueID)
        {
            string lKey;
            lock (mLock)
            {
                if (pVenueID <= 0 || mVenueID != pVenueID || string.IsNullOrEmpty(mKey))
                    return string.Empty;
                lKey = mKey;
            }
            return VenueToken.BuildToken(pVenueID, lKey, "Server:" + pVenueID);
        }
    }
}
