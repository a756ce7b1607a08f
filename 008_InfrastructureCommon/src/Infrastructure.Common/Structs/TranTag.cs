namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct TranTag
    {
        public int TranID { get; set; }
        public int ResID { get; set; }
        public int AlreadyLinkResID { get; set; }
    }
}
