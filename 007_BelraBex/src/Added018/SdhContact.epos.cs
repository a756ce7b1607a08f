using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>The reservation forms' contact (018 LoadConferenceTransFormData), as SdlContact loads it.</summary>
    public static partial class SdhContact
    {
        /// <summary>The contact <paramref name="pContactID"/> (an empty contact when there is none).</summary>
        public static SdlContactModel Load(int pContactID)
        {
            return SdlContact.Load(pContactID).GetAwaiter().GetResult();
        }
    }
}
