/*
 * A POS client's ID, first and last names, and a separately stored full name.
 */
namespace Infrastructure.Common.Structs
{
    public struct POSNightsBridgeClient
    {
        public int ClientID { get; set; }
        public string FirstName { get; set; }
        public string Lastname { get; set; }
        public string FullName { get; set; }
    }
}
