/*
 * One contact's anniversary row for dashboard stats; Age is stored, not derived from
 * AnniversaryDate, and BlackListed is a string rather than a bool.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct AnniversariesStruct
    {
        public int ContactID { get; set; }
        public string GuestName { get; set; }
        public DateTime AnniversaryDate { get; set; }
        public int Age { get; set; }
        public string EmailAddress { get; set; }
        public string BlackListed { get; set; }
        public DateTime LastVisitDate { get; set; }
        public int Visits { get; set; }
    }
}
