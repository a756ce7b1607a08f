namespace Lordalia.Domain.DTOs.ChannelManagement
{
    /// <summary>
    /// Represents the images associated with a channel, including gallery images and a logo image.
    /// </summary>
    public class LordaliaChannelImages
    {
        /// <summary>
        /// Gets or sets the list of gallery images associated with the channel.
        /// </summary>
        public List<ImageStruct> GalleryImages { get; set; }

        /// <summary>
        /// Gets or sets the logo image associated with the channel.
        /// </summary>
        public ImageStruct LogoImage { get; set; }
    }
}
