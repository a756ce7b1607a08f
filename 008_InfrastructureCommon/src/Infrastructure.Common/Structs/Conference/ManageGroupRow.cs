/*
 * One row of a group list: a group reservation id, arrival date, group name and two person names.
 */
namespace Infrastructure.Common.Structs
{
    using System;

    public struct ManageGroupRow
    {
        public int GroupReservationID { get; set; }
        public DateTime DateArrival { get; set; }
        public string GroupName { get; set; }
        public string BookedByName { get; set; }
        public string PaymentResponsibleName { get; set; }
    }
}
