/*
 * One report row per reservation: product name, stay dates, guest and company names, separate
 * guest and company balances, and conference and group flags. No total is stored, so any combined
 * balance must be summed by the reader.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct OutstandingBalanceReportData
    {
        public int ReservationID { get; set; }

        public string ProductName { get; set; }

        public DateTime DateArrival { get; set; }

        public DateTime DateDepart { get; set; }

        public string GuestName { get; set; }

        public string Company { get; set; }

        public decimal BalanceGuest { get; set; }

        public decimal BalanceCompany { get; set; }

        public bool IsConference { get; set; }

        public bool IsGroup { get; set; }
    }
}
