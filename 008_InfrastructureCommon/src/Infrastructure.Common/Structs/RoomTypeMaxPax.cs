/*
 * A room type ID with its MaxPax count.
 */
namespace Infrastructure.Common.Structs
{
    public struct RoomTypeMaxPax
    {
        public int RoomTypeID { get; set; }
        public int MaxPax { get; set; }
    }
}
