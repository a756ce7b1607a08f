/*
 * Lists one folio's guest, company, stay dates, sales and deposit paid for a deposits report.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class DepositsPaidModel
    {
        public int Folio { get; set; }
        public string GuestName { get; set; }
        public string CompanyName { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public decimal Sales { get; set; }
        public decimal DespositPaid { get; set; }
    }
}
