/*
 * Carries the parameters of one POS transaction edit as a plain value type with no logic.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct POSEditTransStruct
    {
        public POSTenderedStruct Tendered  { get; set; }
        public bool IsQty { get; set; }
        public bool IsQtyAndPrice { get; set; }
        /// <summary>
        /// Null by default, and shared between copies of the struct.
        /// </summary>
        public List<int> TranIDs { get; set; }
        public decimal NewVal { get; set; }
        public int PosTabID { get; set; }
        public int SupervisorUserID { get; set; }
        public int PosTabTypeID { get; set; }
        public bool IsRepeat { get; set; }
    }
}
