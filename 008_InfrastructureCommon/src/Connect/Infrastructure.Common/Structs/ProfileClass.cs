/*
 * A named profile class with an ID and an EnableMulti flag.
 */
namespace Infrastructure.Common.Structs
{
    public struct ProfileClass
    {
        public string Name { get; set; }
        public int ID { get; set; }
        public bool EnableMulti { get; set; }
    }
}
