namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents a mapping between a web room type and a channel room type.
    /// </summary>
    public class BookingComRoomTypeMapping
    {
        /// <summary>
        /// Gets or sets the list of room types available for the channel.
        /// </summary>
        public List<WebRoomType> ChannelRoomTypes { get; set; }

        /// <summary>
        /// Gets or sets the list of room types available for the web.
        /// </summary>
        public List<WebRoomType> LordaliaWebRoomTypes { get; set; }
    }
}
