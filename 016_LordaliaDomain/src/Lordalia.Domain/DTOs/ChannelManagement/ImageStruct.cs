namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents an image with associated metadata, including captions, amenities, and image data.
    /// </summary>
    public class ImageStruct
    {
        /// <summary>
        /// Gets or sets the amenity description for the image objects.
        /// </summary>
        public string Amenity { get; set; }

        /// <summary>
        /// Gets or sets the base64 encoded image data.
        /// </summary>
        public string Base64Image { get; set; }

        /// <summary>
        /// Gets or sets the BDC tag ID associated with the image.
        /// </summary>
        public int BDCTagID { get; set; }

        /// <summary>
        /// Gets or sets the caption for the image.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier for the image.
        /// </summary>
        public int ImageID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this image is marked as the main image.
        /// </summary>
        public bool IsMain { get; set; }
    }
}
