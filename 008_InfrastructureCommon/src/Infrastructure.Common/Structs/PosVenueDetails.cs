namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
	public struct PosVenueDetails
    {
        public int VenueId { get; set; }
        public bool PromptReason { get; set; }
        public string Child1Text { get; set; }
        public string Child2Text { get; set; }
        public string Child3Text { get; set; }
    }
}
