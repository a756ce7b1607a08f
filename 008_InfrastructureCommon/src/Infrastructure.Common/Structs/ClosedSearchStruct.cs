using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct ClosedSearchStruct
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool ByClosed { get; set; }
    }
}
