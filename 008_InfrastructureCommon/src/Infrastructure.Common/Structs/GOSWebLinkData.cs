/*
 * Pairs a venue activation text with a web link string.
 */
namespace Infrastructure.Common.Structs
{
    public struct GOSWebLinkData
    {
        public string VenueActivationText { get; set; }
        public string WebLink { get; set; }
    }
}
