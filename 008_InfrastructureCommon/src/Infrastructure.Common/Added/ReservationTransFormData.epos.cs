using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// What the conference's transactions form shows besides the transactions (018 LoadConferenceTransFormData): the
    /// reservation's notes, its contact, the account that pays, the conference's setup requirements and the bookings
    /// (venues and accommodation) made under the conference.
    /// </summary>
    public partial struct ReservationTransFormData
    {
        public List<SdlNoteModel> Notes { get; set; }
        public SdlContactModel Contact { get; set; }
        public SdlAccountModel Account { get; set; }
        public List<ConferenceSetupData> Requirements { get; set; }
        public List<ConferenceVenuesStruct> RequestConferenceReservations { get; set; }
    }
}

namespace Infrastructure.Common.Models
{
    public partial class SdhReservationModel
    {
        /// <summary>The account that pays for the reservation (SdReservations.Agent_AccountID, the payment responsibility).</summary>
        public int AccountID => AgentID;
    }
}

namespace Infrastructure.Common
{
    /// <summary>
    /// The entity whose notes the deprecated note loader (SdhReservationNote.GetNotesdeprecated) reads; the values are
    /// those of NoteEntity, which SdlNote loads the notes by.
    /// </summary>
    public enum ContactType
    {
        Reservation = NoteEntity.Reservation,
    }
}
