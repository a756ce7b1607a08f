namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// An ID/text pair as listed in a selection (combo box, drop down)
    /// </summary>
    public struct ComboStruct
    {
        public int ID { get; set; }
        public string Text { get; set; }
        public bool IsActive { get; set; }
    }
}
