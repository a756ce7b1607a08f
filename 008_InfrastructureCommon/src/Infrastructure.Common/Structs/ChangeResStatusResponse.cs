using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// structure returned byTransactionEngine.UndoCancelAndFinalize dll function. does not match the stored procedure. See the DBNotes for DLL related procedures
    /// </summary>
    public struct ChangeResStatusResponse
    {
        public SdhReservationModel Reservation { get; set; }
        public bool Result { get; set; }
        public string ErrMessage { get; set; }
    }
}
