/*
 * Request data naming a reservation, its old and new account IDs, and the acting user.
 */
namespace Infrastructure.Common.Structs
{
    public struct TransferAccTransStruct
    {
        public int ResID { get; set; }
        public int OldAccountID { get; set; }
        public int NewAccountID { get; set; }
        public int ActiveUserID { get; set; }
    }
}
