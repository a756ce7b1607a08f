/*
 * A location with its ID, name and active flag.
 */
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct Location
    {
        public int LocationID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
