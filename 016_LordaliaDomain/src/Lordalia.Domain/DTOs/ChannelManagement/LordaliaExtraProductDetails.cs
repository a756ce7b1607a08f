namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// An extra product the Lordalia booking site offers with a stay.
    /// </summary>
    public class LordaliaExtraProductDetails
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public bool PerPerson { get; set; }
        public bool PerNight { get; set; }
        public bool IsActive { get; set; }
        public int ImageID { get; set; }
    }
}
