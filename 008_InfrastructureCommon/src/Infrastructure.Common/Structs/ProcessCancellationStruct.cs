using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// structure for cancelling a reservation, does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct ProcessCancellationStruct
    {
        public SdhReservationModel Res { get; set; }
        public int ActiveUserID { get; set; }
        public string CancelReason { get; set; }
        public string TerminalID { get; set; }
        public int RefundTypeID1 { get; set; }
        public decimal RefundAmmount1 { get; set; }
        public bool PayNow1 { get; set; }
        public int RefundTypeID2 { get; set; }
        public decimal RefundAmmount2 { get; set; }
        public bool PayNow2 { get; set; }
        public decimal CancellationFee1 { get; set; }
        public decimal CancellationFee2 { get; set; }
    }
}
