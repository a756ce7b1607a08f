// The dashboard names the SHD relay unqualified (namespace BelraBex); 018 and SyncSHD name it BelraBex.SHD.PMS2SHD.
global using PMS2SHD = BelraBex.SHD.PMS2SHD;

using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Wrapper;
using static Infrastructure.Common.SHD.Models;

namespace BelraBex.SHD
{
    /// <summary>
    /// The venue's calls to SHD (the vendor's support and hosting service; its URL is a setting: LORDALIA_API_SHD,
    /// else the SHD endpoint of LordaliaEndpointConfig).
    /// </summary>
    public static partial class PMS2SHD
    {
        /// <summary>The last database backup of the venue that reached SHD (file name and times).</summary>
        public static async Task<ClientBackupDetails> GetLatestBackupDataFromLordalia(int pVenueID)
        {
            return await new CommunicationWrapper(APIs.SHD).GetAsync<ClientBackupDetails>("/Backup/GetLatestBackupData?pVenueID=" + pVenueID);
        }
    }
}
