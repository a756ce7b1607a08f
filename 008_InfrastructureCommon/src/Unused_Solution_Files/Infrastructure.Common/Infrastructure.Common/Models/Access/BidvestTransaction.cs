/*
 * Record of one card payment transaction. It holds account, reservation, contact and venue IDs, a
 * card reference, an amount, a currency code, an exchange rate, a percentage and a Downloaded
 * flag.
 */
using System;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public class BidvestTransaction
    {
        public int TransactionID { get; set; } = -1;
        public int AccountID { get; set; } = -1;
        public int ReservationID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public string CreditCardReference { get; set; } = "";
        /// <summary>
        /// DateCreated is taken from Methods.GetCurrentDate() when the object is built. All IDs
        /// start at -1 and strings start empty.
        /// </summary>
        public DateTime DateCreated { get; set; } = Methods.GetCurrentDate();
        public string Comments { get; set; } = "";
        public decimal Amount { get; set; }
        public string CurrencyCode { get; set; } = "";
        /// <summary>
        /// The percentage is a float, while the amount and the exchange rate are decimal, so it has
        /// binary floating-point precision.
        /// </summary>
        public float LordaliaPerc { get; set; }
        public decimal ExchangeRate { get; set; }
        public bool Downloaded { get; set; }
    }
}
