namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct RemotePOSPrintDetails
    {
        public int ReservationID { get; set; }
        public string AccName { get; set; }
        public string RoomName { get; set; }
    }
}
