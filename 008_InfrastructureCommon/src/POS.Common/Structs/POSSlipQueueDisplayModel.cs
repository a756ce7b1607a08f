using Infrastructure.Common.Enums;
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct POSSlipQueueDisplayModel
    {
        public int QueueID { get; set; }
        public SlipTypes SlipType { get; set; }
        public int PosTabID { get; set; }
        public string TableName { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public int POSTerminalID { get; set; }
        public DateTime DateQueued { get; set; }
        public bool PrintRaw { get; set; }
        public string FailureReason { get; set; }
    }
}
