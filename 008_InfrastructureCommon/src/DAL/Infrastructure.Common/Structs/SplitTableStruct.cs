/*
 * Inputs for splitting a table: the full transaction list, the from and to transaction splits, the
 * new table's name and covers, acting and supervisor user IDs, and the open terminal ID string.
 */
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct SplitTableStruct
    {
        public List<SdhTransactionModel>        TransList { get; set; }

        public List<SplitTableTransStruct>      FromTrans { get; set; }

        public List<SplitTableTransStruct>      ToTrans { get; set; }

        public string                           NewName { get; set; }

        public int                              NewCovers { get; set; }

        public int                              ActiveUserID { get; set; }

        public int                              SuperVisorUserID { get; set; }

        public string                           OpenTerminalID { get; set; }
    }
}
