namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct POSProccessMessageStruct
    {
        /// <summary>
        /// Table ID of the transaction which this blob belongs to.
        /// </summary>
        public int TransactionID { get; set; }

        /// <summary>
        /// Body of the message
        /// </summary>
        public string Message { get; set; }
    }
}
