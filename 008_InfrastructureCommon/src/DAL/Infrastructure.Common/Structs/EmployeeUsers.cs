/*
 * Reference type pairing a user ID and names with the ShAppTypes value stored in AuthApps.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public class EmployeeUsers
    {
        public int UserID { get; set; }

        public string Firstname { get; set; }

        public string Lastname { get; set; }

        public ShAppTypes AuthApps { get; set; }
    }
}
