/*
 * Holds one reservation-status summary row: a status, its booking count, HTML fore and back
 * colours and a decimal grand total.
 */
namespace Infrastructure.Common.Structs
{
    public struct AllReservationsStruct
    {
        public int StatusID { get; set; }
        public string StatusName { get; set; }
        public int Count { get; set; }
        public string HtmlForeColor { get; set; }
        public string HtmlBackColor { get; set; }
        public decimal GrandTotal { get; set; }
    }
}
