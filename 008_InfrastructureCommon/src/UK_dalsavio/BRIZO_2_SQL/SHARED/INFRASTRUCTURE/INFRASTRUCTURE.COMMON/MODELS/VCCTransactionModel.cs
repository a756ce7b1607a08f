/*
 * Carries a virtual card charge for a reservation: the card's number, expiry and series code as
 * text, the guest, contact and agent account it belongs to, and Amount beside the card's maximum
 * and already charged amounts. No defaults are set, so strings start null and numbers at zero.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Models
{
    public class VCCTransactionModel
    {
        public int ReservationID { get; set; }
        public int Agent_AccountID { get; set; }
        public int ContactID { get; set; }
        public string Email { get; set; }
        public string VCCCardNumber { get; set; }
        public string VCCExpireDate { get; set; }
        public string VCCSeriesCode { get; set; }
        public string CardType { get; set; }
        public decimal Amount { get; set; }
        public int ChannelID { get; set; }
        public string GuestFirstname { get; set; }
        public string GuestLastname { get; set; }
        public decimal VCCMaxAmount { get; set; }
        public decimal VCCChargedAmount { get; set; } 
        public string WebResNumber { get; set; }
    }
}
