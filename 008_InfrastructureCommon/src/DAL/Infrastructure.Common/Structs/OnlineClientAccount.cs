/*
 * Value type gathering an online client account: venue ID, name and currency symbol, client and
 * reservation info, a transaction list and the balance.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct OnlineClientAccount
    {
        public int VenueID { get; set; }

        public string VenueName { get; set; }

        public string CurrencySymbol { get; set; }

        public OnlineClientInfo Client { get; set; }

        public OnlineReservationInfo Reservation { get; set; }

        public List<OnlineAccountTransaction> Transactions { get; set; }

        public decimal AccountBalance { get; set; }
    }
}
