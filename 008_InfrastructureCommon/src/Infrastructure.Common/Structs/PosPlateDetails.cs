using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct PosPlateDetails
    {
        public int PosTabID { get; set; }
        public SdhTerminalModel PosTerminal { get; set; }
        public List<SdhTransactionModel> TransToPlate { get; set; }
        public List<SdhTransactionModel> AllTrans { get; set; }
        public int ActiveUserID { get; set; }
    }
}
