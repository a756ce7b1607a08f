/*
 * Holds an image record with its raw bytes, gallery and main flags, amenity, caption and tag ID,
 * plus a helper that scales a bitmap's size so that its longer side is 80 pixels.
 */
using System;
using System.Drawing;

namespace Infrastructure.Common.Models
{
    public class SdlImageModel
    {
        public Guid WebGUID { get; set; } = Guid.Empty;
        public bool IsGalleryImage { get; set; }
        public int ImageID { get; set; } = -1;
        public byte[] Image { get; set; }
        public bool IsMain { get; set; }
        public string Amenity { get; set; }
        public string Caption { get; set; }
        public int BDCTagID { get; set; } = -1;
        public bool Saved { get; set; }

        private Size getThumbnailSize(Bitmap original)
        {
            var originalWidth = original.Width;
            var originalHeight = original.Height;

            // The longer side sets the factor. For example, 400x200 gives 80/400 = 0.2 and so
            // 80x40, while a square 100x100 takes the else branch and gives 80x80.
            double factor;
            if (originalWidth > originalHeight)
            {
                factor = 80.0 / originalWidth;
            }
            else
            {
                factor = 80.0 / originalHeight;
            }
            // The int casts truncate: for 300x200 the factor is 0.2667, so the height 53.33
            // becomes 53.
            return new Size((int)(originalWidth * factor), (int)(originalHeight * factor));
        }
    }
}
