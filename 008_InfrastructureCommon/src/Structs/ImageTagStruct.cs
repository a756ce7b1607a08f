/*
 * A tag id for an image and whether that image is the main one.
 */
namespace Infrastructure.Common.Structs
{
    public struct ImageTagStruct
    {
        public int BDCTagID { get; set; }
        public bool IsMain { get; set; }
    }
}
