using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct QuotePaxModel
    {
        public Int16 Adults { get; set; }
        public Int16 Child1 { get; set; }
        public Int16 Child2 { get; set; }
        public Int16 Child3 { get; set; }
    }
}
