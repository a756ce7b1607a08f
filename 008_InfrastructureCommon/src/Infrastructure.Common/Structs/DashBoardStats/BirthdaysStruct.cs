/*
 * Same shape as the anniversary row but keyed on BirthDate; Age and Visits are stored values, and
 * nothing here computes them from the dates.
 */
using System;

namespace Infrastructure.Common.Structs
{
   public struct BirthdaysStruct
    {
        public int ContactID { get; set; }
        public string GuestName { get; set; }
        public DateTime BirthDate { get; set; }
        public int Age { get; set; }
        public string EmailAddress { get; set; }
        public string BlackListed { get; set; }
        public DateTime LastVisitDate { get; set; }
        public int Visits { get; set; }
    }
}
