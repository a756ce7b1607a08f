namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents a description of a room type on a channel, in one language.
    /// </summary>
    public class RoomTypeDescription
    {
        /// <summary>
        /// Gets or sets the name of the room type in this language.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the locale of the description (e.g. en, de).
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// Gets or sets the summary of the room type.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Gets or sets what the guest has access to.
        /// </summary>
        public string Access { get; set; }

        /// <summary>
        /// Gets or sets the interaction with the guest.
        /// </summary>
        public string Interaction { get; set; }

        /// <summary>
        /// Gets or sets the neighbourhood overview.
        /// </summary>
        public string NeighborOverview { get; set; }

        /// <summary>
        /// Gets or sets further notes.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Gets or sets the description of the space.
        /// </summary>
        public string Space { get; set; }

        /// <summary>
        /// Gets or sets the transit information.
        /// </summary>
        public string Transit { get; set; }

        /// <summary>
        /// Gets or sets the house rules.
        /// </summary>
        public string HouseRules { get; set; }
    }
}
