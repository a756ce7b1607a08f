/*
 * Names a user, by ID and name, together with a revenue centre name.
 */
namespace Infrastructure.Common.Structs
{
    public struct CashupMessageStruct
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string RevenueCentreName { get; set; }
    }
}
