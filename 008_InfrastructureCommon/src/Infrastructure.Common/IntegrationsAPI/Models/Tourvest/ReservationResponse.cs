/*
 * Result of a reservation call: a success flag, booking and confirmation identifiers, and error
 * text.
 */
namespace Infrastructure.Common.IntegrationsAPI.Models.Tourvest
{
    public class ReservationResponse
    {
        public bool Success;

        public string BookingID;

        public int ConfirmationID;

        public string Error;
    }
}
