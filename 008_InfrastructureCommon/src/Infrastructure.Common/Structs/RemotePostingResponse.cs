namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct RemotePostingResponse
    {
        public bool Posted { get; set; }
        public int InvoiceID { get; set; }
        public string ErrorMessage { get; set; }
    }
}
