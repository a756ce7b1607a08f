/*
 * Carries a check-out request for one reservation and contact, with remarks and an email address
 * that start empty rather than null.
 */
namespace Infrastructure.Common.Models
{
    public class SdhReservationCheckOutModel
    {
        public int ReservationID { get; set; }

        public int ContactID { get; set; }

        public string Remarks { get; set; } = string.Empty;

        public string EmailAddress { get; set; } = string.Empty;

        public bool Saved { get; set; }
    }
}
