namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One room (accommodation product) of a room type in the reservation wizard
    /// </summary>
    public struct WizardRoom
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int MaxPax { get; set; }
        public bool Selected { get; set; }
    }
}
