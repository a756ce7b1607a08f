/*
 * Holds one ID and name pair.
 */
namespace Infrastructure.Common.Structs
{
    public struct DeletedProductsList
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
