using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct SaveIntTransactionData
    {
        public bool IsTel { get; set; }
        public bool IsPosted { get; set; }
        public string Desc { get; set; }
        public string Reference { get; set; }
        public decimal Amnt { get; set; }
        public decimal Tax { get; set; }
        public DateTime Date { get; set; }
        public int ResID { get; set; }
        public int AccID { get; set; }
        public string PosName { get; set; }
    }
}
