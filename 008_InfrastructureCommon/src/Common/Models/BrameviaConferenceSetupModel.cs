/*
 * Holds one conference setup line, defaulting to a quantity of 1, a start time of "10:00" kept as
 * a string, and active.
 */
namespace Infrastructure.Common.Models
{
    public class SdhConferenceSetupModel
    {
        public int ConferenceSetupID { get; set; } = -1;
        public int ConferenceSetupTypeID { get; set; } = -1;
        public int QTY { get; set; } = 1;
        public string StartTime { get; set; } = "10:00";
        public string Description { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;
        public bool Saved { get; set; }

     }
}
