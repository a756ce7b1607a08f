/*
 * Describes one image for a channel: its ID, a tag ID, a main-image flag, the picture as a string,
 * and amenity and caption text.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// Declared as a class despite its name, so an instance placed in several lists is shared, and
    /// an edit made through one reference shows in all of them.
    /// </summary>
    public class ChannelImageStruct
    {
        public int ImageID { get; set; } = -1;
        public int BDCTagID { get; set; } = -1;
        public bool IsMain { get; set; }
        public string Base64Image { get; set; } = string.Empty;
        public string Amenity { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
    }
}
