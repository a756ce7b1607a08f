namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct DeviceInfo
    {
        public int PrimaryID { get; set; }
        public int AppType { get; set; }
        public string MacAddress { get; set; }
    }
}
