/*
 * A venue ID and the long URL to shorten.
 */
namespace Infrastructure.Common.Structs
{
    public struct ShortURLParams
    {
        public int VenueID { get; set; }
        public string LongURL { get; set; }
    }
}
