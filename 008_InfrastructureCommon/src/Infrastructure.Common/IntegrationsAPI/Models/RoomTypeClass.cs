/*
 * A room type's name, description, MaxPax and ProductTypeID. Nothing here checks MaxPax against
 * guest counts.
 */
namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class RoomTypeClass
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int MaxPax { get; set; }
        public int ProductTypeID { get; set; }
    }
}
