namespace Infrastructure.Common.OnlinePortal.Models
{
    /// <summary>
    /// Model responsible for keeping the venue Room Type Facility
    /// </summary>
    public class RoomTypeFacilityModel
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }
    }
}
