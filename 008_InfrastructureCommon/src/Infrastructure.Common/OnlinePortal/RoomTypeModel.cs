using System.Collections.Generic;

namespace Infrastructure.Common.OnlinePortal.Models
{
    /// <summary>
    /// Model responsible for keeping venue room type
    /// </summary>
    public class RoomTypeModel
    {
        /// <summary>
        /// Gets or sets the room type identifier.
        /// </summary>
        /// <value>
        /// The room type identifier.
        /// </value>
        public int RoomTypeID { get; set; }

        /// <summary>
        /// Gets or sets the channel identifier.
        /// </summary>
        /// <value>
        /// The channel identifier.
        /// </value>
        public int ChannelID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the child policy.
        /// </summary>
        /// <value>
        /// The child policy.
        /// </value>
        public string ChildPolicy { get; set; }

        /// <summary>
        /// Gets or sets the maximum pax.
        /// </summary>
        /// <value>
        /// The maximum pax.
        /// </value>
        public int MaxPax { get; set; }

        /// <summary>
        /// Gets or sets the maximum adults.
        /// </summary>
        /// <value>
        /// The maximum adults.
        /// </value>
        public int MaxAdults { get; set; }

        /// <summary>
        /// Gets or sets the maximum children.
        /// </summary>
        /// <value>
        /// The maximum children.
        /// </value>
        public int MaxChildren { get; set; }

        /// <summary>
        /// Gets or sets the maximum child1.
        /// </summary>
        /// <value>
        /// The maximum child1.
        /// </value>
        public int MaxChild1 { get; set; }

        /// <summary>
        /// Gets or sets the maximum child2.
        /// </summary>
        /// <value>
        /// The maximum child2.
        /// </value>
        public int MaxChild2 { get; set; }

        /// <summary>
        /// Gets or sets the maximum child3.
        /// </summary>
        /// <value>
        /// The maximum child3.
        /// </value>
        public int MaxChild3 { get; set; }

        /// <summary>
        /// Gets or sets the size of the floor.
        /// </summary>
        /// <value>
        /// The size of the floor.
        /// </value>
        public double FloorSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RoomTypeModel"/> is smoking.
        /// </summary>
        /// <value>
        ///   <c>true</c> if smoking; otherwise, <c>false</c>.
        /// </value>
        public bool Smoking { get; set; }

        /// <summary>
        /// Gets or sets the available rooms.
        /// </summary>
        /// <value>
        /// The available rooms.
        /// </value>
        public int AvailableRooms { get; set; }

        /// <summary>
        /// Gets or sets the popularity.
        /// </summary>
        /// <value>
        /// The popularity.
        /// </value>
        public int Popularity { get; set; }

        /// <summary>
        /// Gets or sets the display sequence.
        /// </summary>
        /// <value>
        /// The display sequence.
        /// </value>
        public int DisplaySequence { get; set; }

        /// <summary>
        /// Gets or sets the image ur ls.
        /// </summary>
        /// <value>
        /// The image ur ls.
        /// </value>
        public IEnumerable<string> ImageURLs { get; set; }

        /// <summary>
        /// Gets or sets the rates.
        /// </summary>
        /// <value>
        /// The rates.
        /// </value>
        public IEnumerable<RoomTypeRateModel> Rates { get; set; }

        /// <summary>
        /// Gets or sets the facilities.
        /// </summary>
        /// <value>
        /// The facilities.
        /// </value>
        public IEnumerable<RoomTypeFacilityModel> Facilities { get; set; }
    }
}
