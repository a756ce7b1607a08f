/*
 * One reservation search result row: product, invoice, dates, guest and group names, deposit due,
 * vehicle registrations, user, booking and status text, external references and conference links.
 * Dates stay DateTime and the deposit stays decimal, so formatting is left to whatever displays
 * the row. IsConference, IsConfRoom and ConfReservationID are separate members, and nothing here
 * keeps them consistent.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct SearchResultsModel
    {
        public string ProductDescription { get; set; }
        public int ReservationID { get; set; }
        public string Invoice { get; set; }
        public DateTime ArrivalDate { get; set; }
        public DateTime DepartureDate { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string GroupName { get; set; }
        public int GroupFolio { get; set; }
        public DateTime DateCreated { get; set; }
        public decimal DepositDueAmount { get; set; }
        public string Vehicle1RegNo { get; set; }
        public string Vehicle2RegNo { get; set; }
        public string UserName { get; set; }
        public string PayResponsibility { get; set; }
        public string Bookby { get; set; }
        public string ReservationStatus { get; set; }
        public string WebReference { get; set; }
        public string CRSFolio { get; set; }
        public bool IsActive { get; set; }
        public int ConfReservationID { get; set; }
        public bool IsConfRoom { get; set; }
        public bool IsConference { get; set; }
    }
}
