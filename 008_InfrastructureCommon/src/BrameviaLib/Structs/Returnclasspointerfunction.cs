/*
 * Minimal account and reservation rows with IDs, names and reservation stay dates. The
 * reservation's Name is stored apart from Firstname and Lastname, not built from them.
 */
namespace Infrastructure.Common.Structs
{
    public struct InterfaceAccountsPostStruct
    {
        public string AccountNumber { get; set; }
        public string Name { get; set; }
        public int AccountID { get; set; }
    }

    public struct InterfaceResersPostStruct
    {
        public int ReservationID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Name { get; set; }
        public System.DateTime DateArrival { get; set; }
        public System.DateTime DateDepart { get; set; }
    }
}
