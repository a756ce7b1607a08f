/*
 * Pairs a numeric ID with a display name; defaults are 0 and null.
 */
namespace Infrastructure.Common.Structs
{
    public struct DropDownStruct
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
