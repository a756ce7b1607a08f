using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>The notes of a reservation (018 LoadConferenceTransFormData), as SdlNote keeps them.</summary>
    public static partial class SdhReservationNote
    {
        /// <summary>
        /// The notes of the entity <paramref name="pID"/> of the kind <paramref name="pType"/>: the open ones first, then
        /// those already reminded (completed).
        /// </summary>
        public static async Task<List<SdlNoteModel>> GetNotesdeprecated(int pID, ContactType pType)
        {
            List<SdlNoteModel> notes = await SdlNote.LoadAll(-1, false, false, (Enums.NoteEntity)pType, pID);
            notes.AddRange(await SdlNote.LoadAll(-1, true, false, (Enums.NoteEntity)pType, pID));
            return notes;
        }
    }
}
