/*
 * Pairs a main product type ID with a sales product type ID.
 */
namespace Infrastructure.Common.Structs
{
    public struct RemotePOSProductTypeStruct
    {
        public int MainProductTypeID { get; set; }
        public int SalesProductTypeID { get; set; }
    }
}
