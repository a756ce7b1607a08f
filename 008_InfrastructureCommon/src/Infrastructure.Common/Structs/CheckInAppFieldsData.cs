namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct CheckInAppFieldsData
    {
        public int CheckInFieldID { get; set; }
        public bool Visible { get; set; }
        public bool Enforced { get; set; }
        public string Description { get; set; }
        public int DisplayOrder { get; set; }
        public string DisplayText { get; set; }

    }
}
