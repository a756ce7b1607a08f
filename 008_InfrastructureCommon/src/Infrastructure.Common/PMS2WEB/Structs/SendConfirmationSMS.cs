/*
 * A booking and its venue, with the recipient's name and number and a sender name.
 */
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    public struct SendConfirmationSMS
    {
        public OnlineReservationModel Booking { get; set; }
        public APIVenue Venue { get; set; }
        public string RecipientName { get; set; }
        public string RecipientNumber { get; set; }
        public string SenderName { get; set; }
    }
}
