namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct CombineTableListStruct
    {
	    public int PosTabID { get; set; }
        public string Name { get; set; }
        public int UserID { get; set; }
    }
}
