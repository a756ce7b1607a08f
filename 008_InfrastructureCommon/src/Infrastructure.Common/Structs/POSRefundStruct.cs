namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// structure sued by POS, does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct POSRefundStruct
    {
        public int PaymentTypeID { get; set; }
        public int ActiveUserID { get; set; }
        public decimal Amount { get; set; }
        public int PosTabID { get; set; }
        public string PosTerminalID { get; set; }
        public string TerminalID { get; set; }
    }
}
