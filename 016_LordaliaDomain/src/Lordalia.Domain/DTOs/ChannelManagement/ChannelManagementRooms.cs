namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents a room type of the venue selected to be set up (uploaded) on a channel.
    /// </summary>
    public class ChannelManagementRooms
    {
        /// <summary>
        /// Gets or sets the venue's room type (product type) ID.
        /// </summary>
        public int ProductTypeID { get; set; }

        /// <summary>
        /// Gets or sets the name of the room type.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the room type's code on the channel, once it has one.
        /// </summary>
        public string ChannelRoomCode { get; set; }

        /// <summary>
        /// Gets or sets the number of rooms of this type offered on the channel.
        /// </summary>
        public int NoOfRooms { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the room type is selected for upload.
        /// </summary>
        public bool Selected { get; set; }
    }
}
