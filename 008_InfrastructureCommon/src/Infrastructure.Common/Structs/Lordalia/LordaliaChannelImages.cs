/*
 * Groups one logo image with a list of gallery images, both of the ChannelImageStruct type.
 */
using Infrastructure.Common.PMS2WEB.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct LordaliaChannelImages
    {
        public ChannelImageStruct LogoImage { get; set; }
        public List<ChannelImageStruct> GalleryImages { get; set; }

    }
}
