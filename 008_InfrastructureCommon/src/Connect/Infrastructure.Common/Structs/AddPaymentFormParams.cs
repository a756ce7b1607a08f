/*
 * Carries the reservation ID used to request add-payment form data.
 */
namespace Infrastructure.Common.Structs
{
    public struct AddPaymentFormParams
    {
        public int ReservationID { get; set; }
    }
}
