using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public static partial class SdhAccount
    {
        /// <summary>The account <paramref name="pAccountID"/> (018 LoadConferenceTransFormData); an empty account when there is none.</summary>
        public static async Task<SdlAccountModel> Load(int pAccountID)
        {
            return await GarletorAccount.Load(pAccountID);
        }
    }
}
