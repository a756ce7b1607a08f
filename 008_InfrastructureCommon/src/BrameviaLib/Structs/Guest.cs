/*
 * One past stay in a contact's history: folio, product name, arrival and departure dates, decimal
 * amount spent and remarks.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct ContactResHistory
    {
        public int Folio { get; set; }
        public string ProductName { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        public decimal AmountSpent { get; set; }
        public string Remarks { get; set; }
    }
}
