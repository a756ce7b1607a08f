namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// structure for creating payms to go out via Lordalia, does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct CreatePayoutModel
    {
        public int PosTabID { get; set; }
        public decimal Amount { get; set; }
        public string Reason { get; set; }
        public string TerminalNo { get; set; }
        public int ActiveUserID { get; set; }
    }
}
