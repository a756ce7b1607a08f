/*
 * Holds two configuration shapes. LordaliaConfig is a partial struct with a venue ID, service
 * URLs, a connection string, an ID prefix, paths, ports, update settings, a timer speed, a server
 * environment number and on/off flags for optional modules and integrations. ServicesConfig is a
 * smaller set of service API addresses plus CRSDB. Both are value types, so assigning one copies
 * every field.
 */
namespace Infrastructure.Common.Structs
{
    public partial struct LordaliaConfig
    {
        public int VenueID { get; set; }
        public bool DoRegistry { get; set; }
        public string GuestAPI { get; set; }
        public string SHD2WEB { get; set; }
        public string LordaliaAPI { get; set; }
        public string EGuestURL { get; set; }
        public string DocumentViewerURL { get; set; }
        public string PMS2Web { get; set; }
        public string LordaliaStandaloneAPI { get; set; }
        public string ShortURLAPI { get; set; }
        public string ConnectionString { get; set; }
        public string IDPrefix { get; set; }
        public string DefaultReportsPath { get; set; }
        /// <summary>
        /// With default(LordaliaConfig), every bool here is false, every string is null and every
        /// port is 0, so a config that was never filled reports every module as off and has no
        /// URLs.
        /// </summary>
        public bool AutoSave { get; set; }
        public bool POSActive { get; set; }
        public bool TELActive { get; set; }
        public bool PromptUpdate { get; set; }
        public int UpdateInterval { get; set; }
        public string AlternatePath { get; set; }
        /// <summary>
        /// APIPort is a string, while LordaliaWebPort, LordaliaAPIPort, WebAPIPort and PosAPIPort
        /// are ints, so this one has to be parsed before it can be used as a number.
        /// </summary>
        public string APIPort { get; set; }
        public bool APIActive { get; set; }
        public bool CRSActive { get; set; }
        public bool AutoStartup { get; set; }
        public bool StartupBackup { get; set; }
        public bool MajecticActive { get; set; }
        public bool RevinateActive { get; set; }
        public bool EverlyticActive { get; set; }
        public bool TorqueActive { get; set; }
        public bool ActiveCampaign { get; set; }
        public Structs.TimerSpeedStruct TimerSpeed { get; set; }
        public int ServerEnvironment { get; set; }
        public int LordaliaWebPort { get; set; }
        public int LordaliaAPIPort { get; set; }
        public int WebAPIPort { get; set; }
        public int PosAPIPort { get; set; }
        public string KeyCardPath { get; set; }
        public string GOSURL { get; set; }
    }

    /// <summary>
    /// Keeps the service endpoints in a struct of their own; every property is a string.
    /// </summary>
    public struct ServicesConfig
    {
        public string SHDAPI { get; set; } //SHD2WEB API
        public string PMS2WEBAPI { get; set; } //PMS2WEB API
        public string LOGSAPI { get; set; }  //API LOGS
        public string SHORTURLAPI { get; set; } //SHORT URL API
        public string SEMPERAPI { get; set; }   //LORDALIA API
        public string CRSDB { get; set; }
    }
}
