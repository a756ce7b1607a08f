/*
 * Pairs a product type ID and name with a rate name ID and name.
 */
namespace Infrastructure.Common.Structs
{
    public struct RoomRateInfo
    {
        public int ProductTypeID { get; set; }
        public string ProductTypeName { get; set; }
        public int RateNameID { get; set; }
        public string RateName { get; set; }
    }
}
