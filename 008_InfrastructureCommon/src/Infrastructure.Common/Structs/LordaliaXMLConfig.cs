namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The AppSettings row of the old XML configuration file (Semper.config)
    /// </summary>
    public struct LordaliaXMLConfig
    {
        public string ConnectionString { get; set; }
        public string DBServerString { get; set; }
        public string IDPrefix { get; set; }
        public string ReportsPath { get; set; }
        public string AutoSave { get; set; }
    }
}
