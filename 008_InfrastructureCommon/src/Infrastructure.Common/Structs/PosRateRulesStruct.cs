/*
 * Groups the context of a POS rate rule lookup, such as tab, terminal, categories, account,
 * reservation and effective date, into a value type with no logic of its own.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// Does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct PosRateRulesStruct
    {
        public int PosTabID { get; set; }
        public DateTime DateEffective { get; set; }
        public string POSTerminalID { get; set; }
        public int CategoryID { get; set; }
        public List<int> CategoryIDs { get; set; }
        public List<int> SubCategoryIDs { get; set; }
        public int AccountID { get; set; }
        public int ReservationID { get; set; }
        public bool IsCashSale { get; set; }
        public int ActiveUserID { get; set; }
        /// <summary>
        /// Like the ID lists above, this list is null in a default instance and shared between
        /// copies of the struct.
        /// </summary>
        public List<SdlPOSRateRulesModel> PosRateRules { get; set; }
        public int ChargedProductID { get; set; }
    }
}
