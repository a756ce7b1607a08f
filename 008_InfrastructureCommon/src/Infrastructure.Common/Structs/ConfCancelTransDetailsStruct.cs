/*
 * A reservation ID with a cancellation reason and a date kept as text.
 */
namespace Infrastructure.Common.Structs
{
    public struct ConfCancelTransDetailsStruct
    {
        public int ReservationID { get; set; }
        public string Reason { get; set; }
        public string Date { get; set; }
    }
}
