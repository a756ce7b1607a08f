/*
 * One selectable casual-sale option, tying a reservation, contact, product, account and rate name
 * together by ID, with their display names.
 */
namespace Infrastructure.Common.Structs
{
    public struct CasualSaleOption
    {
        public int ReservationID { get; set; }
        public int ContactID { get; set; }
        public string ContactName { get; set; }
        public int ProductID { get; set; }
        public string ProductName { get; set; }
        public int AccountID { get; set; }
        public string AccountNumber { get; set; }
        public string AccountName { get; set; }
        public int ReservationRateNameID { get; set; }
    }
}
