using Lordalia.Domain.DTOs.SPMS2CRS;

namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the details of a Lordalia room type, including availability, policies, images, and facilities.
    /// </summary>
    public class LordaliaRoomTypeDetails
    {
        /// <summary>
        /// Gets or sets a value indicating whether the room type is always visible.
        /// </summary>
        public bool AlwaysVisible { get; set; }

        /// <summary>
        /// Gets or sets ages of children accepted for guests in the room type.
        /// </summary>
        public string ChildPolicy { get; set; }

        /// <summary>
        /// Gets or sets the description of the room type.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the display date and time for the room type.
        /// </summary>
        public DateTime DisplayDateTime { get; set; }

        /// <summary>
        /// Gets or sets the display sequence number for the room type.
        /// </summary>
        public int DisplaySequence { get; set; }

        /// <summary>
        /// Gets or sets the list of facilities available in the room type.
        /// </summary>
        public List<ChannelRoomTypeFacility> Facilities { get; set; }

        /// <summary>
        /// Gets or sets the floor size of the room type.
        /// </summary>
        public double FloorSize { get; set; }

        /// <summary>
        /// Gets or sets the Base64-encoded image 1 associated with the room type.
        /// </summary>
        public string Image1 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether image 1 has been changed.
        /// </summary>
        public bool Image1Changed { get; set; }

        /// <summary>
        /// Gets or sets the Base64-encoded image 2 associated with the room type.
        /// </summary>
        public string Image2 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether image 2 has been changed.
        /// </summary>
        public bool Image2Changed { get; set; }

        /// <summary>
        /// Gets or sets the Base64-encoded image 3 associated with the room type.
        /// </summary>
        public string Image3 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether image 3 has been changed.
        /// </summary>
        public bool Image3Changed { get; set; }

        /// <summary>
        /// Gets or sets the Base64-encoded image 4 associated with the room type.
        /// </summary>
        public string Image4 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether image 4 has been changed.
        /// </summary>
        public bool Image4Changed { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of adults allowed in the room type.
        /// </summary>
        public int MaxAdults { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of pax allowed for children with an age of less than 6.
        /// </summary>
        public int MaxChild1 { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of pax allowed for children with an age of 6 to 11.
        /// </summary>
        public int MaxChild2 { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of pax allowed for children with an age of more than 11.
        /// </summary>
        public int MaxChild3 { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of children allowed in the room type.
        /// </summary>
        public int MaxChildren { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of guests allowed in the room type.
        /// </summary>
        public int MaxGuests { get; set; }

        /// <summary>
        /// Gets or sets the name of the room type.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the product type ID associated with the room type.
        /// </summary>
        public int ProductTypeID { get; set; }

        /// <summary>
        /// Gets or sets the room count for the room type.
        /// </summary>
        public int RoomCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether smoking is allowed in the room type.
        /// </summary>
        public bool Smoking { get; set; }

        /// <summary>
        /// Gets or sets the video link associated with the room type.
        /// </summary>
        public string VideoLink { get; set; }

        /// <summary>
        /// Gets or sets the brochure link associated with the room type.
        /// </summary>
        public string BrochureLink { get; set; }
    }
}
