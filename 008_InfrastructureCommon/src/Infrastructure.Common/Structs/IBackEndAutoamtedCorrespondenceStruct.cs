using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct IBackEndAutoamtedCorrespondenceStruct
    {
        public AutomatedCorrespondenceType AutomatedType { get; set; }
        public StructuredReservationModel OldRes { get; set; }
        public StructuredReservationModel NewRes { get; set; }
        public SdhTransactionModel Trans { get; set; }
    }
}
