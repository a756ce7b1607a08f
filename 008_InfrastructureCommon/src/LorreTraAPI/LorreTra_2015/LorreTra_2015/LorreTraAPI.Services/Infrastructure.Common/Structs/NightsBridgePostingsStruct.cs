using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// struct for NightsBridge (a third party POS) charging, does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>    
	public struct NightsBridgePostingsStruct
    {
        public int PosTabID { get; set; }
        public int ExternalReservationID { get; set; }
        public string Name { get; set; }
        public POSNightsBridgeInHouseRoom NightsBridgeRes  { get; set; }
    }
}
