/*
 * Carries one conference setup line for a reservation as plain properties. Every identifier starts
 * at -1, so an unfilled link can be told from a real one. The quantity starts at 1, and the start
 * time is kept as the text "10:00" rather than as a time value.
 */
namespace Infrastructure.Common.Models
{
    public class SdhSxConferenceSetupModel
    {
        public int ConferenceSetupID { get; set; } = -1;
        public int ConfResID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public int ConferenceSetupTypeID { get; set; } = -1;
        public int QTY { get; set; } = 1;
        public string StartTime { get; set; } = "10:00";
        public string Description { get; set; } = string.Empty;
        public int CateringMenuItemID { get; set; } = -1;
        public int RunningOrderMenuItemID { get; set; } = -1;
        public int RunningOrderConferenceSetupID { get; set; } = -1;
        public int ReservationID { get; set; } = -1;
        public int LinkID { get; set; } = -1;
        public bool Saved { get; set; }
    }
}
