/*
 * One cash-up history entry: an integer tag, the user ID, the cash-up text and the user name.
 */
namespace Infrastructure.Common.Structs
{
    public struct HistoryCashupModel
    {
        public int Tag { get; set; }
        public int UserID { get; set; }
        public string CashupText { get; set; }
        public string UserName { get; set; }
    }
}
