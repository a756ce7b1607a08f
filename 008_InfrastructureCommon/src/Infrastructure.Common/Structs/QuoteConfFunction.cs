namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct QuoteConfFunction
    {
        public int ProductID { get; set; }
        public int Functions { get; set; }
    }
}
