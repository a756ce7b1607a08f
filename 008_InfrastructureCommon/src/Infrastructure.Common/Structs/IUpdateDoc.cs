using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct IUpdateDoc
    {
        public Guid CustomDocGUIDno { get; set; }
        public string DocumentText { get; set; }
    }
}
