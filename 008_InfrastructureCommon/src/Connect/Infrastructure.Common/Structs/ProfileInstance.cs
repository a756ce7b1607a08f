/*
 * A named profile instance with its ID.
 */
namespace Infrastructure.Common.Structs
{
    public struct ProfileInstance
    {
        public string Name { get; set; }
        public int ID { get; set; }
    }
}
