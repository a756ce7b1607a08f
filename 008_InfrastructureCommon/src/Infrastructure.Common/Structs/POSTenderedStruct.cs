namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct POSTenderedStruct
    {
        public decimal Amount { get; set; }
        public decimal Percentage  { get; set; }
        public string Name { get; set; }
        public int TipUserID { get; set; }
        public int TipAccountID { get; set; }
    }
}
