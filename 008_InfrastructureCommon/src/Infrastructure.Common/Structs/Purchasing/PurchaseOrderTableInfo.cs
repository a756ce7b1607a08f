/*
 * A minimal id and name pair for one item.
 */
namespace Infrastructure.Common.Structs
{
    public struct POSItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
