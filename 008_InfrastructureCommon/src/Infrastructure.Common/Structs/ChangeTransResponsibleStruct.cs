using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// structure for changing the responsible paying account and contact, does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct ChangeTransResponsibleStruct
    {
        public SdhReservationModel Reservation { get; set; }
        public int OldAccountID { get; set; }
        public int NewAccountID { get; set; }
        public int ActiveUserID { get; set; }
    }
}
