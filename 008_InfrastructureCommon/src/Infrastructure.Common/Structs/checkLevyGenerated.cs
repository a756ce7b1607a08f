using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct checkLevyGenerated
    {
        public int ResID { get; set; }
        public DateTime DateTime { get; set; }
        public int ProdID { get; set; }

    }
}
