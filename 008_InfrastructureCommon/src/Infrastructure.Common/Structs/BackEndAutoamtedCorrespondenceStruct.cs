using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct BackEndAutoamtedCorrespondenceStruct
    {
        public AutomatedCorrespondenceType AutomatedType { get; set; }
        public SdhReservationModel OldRes { get; set; }
        public SdhReservationModel NewRes { get; set; }
        public SdhTransactionModel Trans { get; set; }
    }
}
