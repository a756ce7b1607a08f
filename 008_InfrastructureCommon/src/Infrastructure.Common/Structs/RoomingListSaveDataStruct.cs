using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Structure used for serialazing and de serializing on the rest server for saving rooming list data. does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct RoomingListSaveDataStruct
    {
        public List<RoomingListDataStruct> RoomingListData { get; set; }
        public int MasterResID { get; set; }
        public bool ReverseDayRates { get; set; } // ticket 18034 - add to control day rates for hiring rates (reverse / do norm day rates)
        public string TerminalNo { get; set; }
        public int ActiveUserID { get; set; }

    }
}
