/*
 * Holds a start date, an end date and a ByClosed flag for searching closed tables.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct POSClosedTableSearchStruct
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool ByClosed { get; set; }
    }
}
