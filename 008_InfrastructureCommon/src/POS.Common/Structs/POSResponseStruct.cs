namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// used as a return when calling a pos stored procedure, does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct POSResponseStruct
    {
        public bool Result { get; set; }
        public string ResponseMessage { get; set; }
    }
}
