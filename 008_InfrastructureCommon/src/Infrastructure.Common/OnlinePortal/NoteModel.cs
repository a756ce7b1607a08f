/*
 * A note attached to a venue and a reservation, with reminder and save flags.
 */
namespace Infrastructure.Common.OnlinePortal.Models
{
    public class NoteModel
    {
        /// <summary>
        /// All IDs default to -1 rather than 0, so an unset ID reads as -1.
        /// </summary>
        public int NoteID { get; set; } = -1;

        public string Description { get; set; } = string.Empty;

        public int VenueID { get; set; } = -1;

        public int Row_ReservationID { get; set; } = -1;

        //this is the AgentID
        public int CreatedByAgentID { get; set; } = -1;

        public bool Reminded { get; set; }

        public bool Saved { get; set; }
    }
}
