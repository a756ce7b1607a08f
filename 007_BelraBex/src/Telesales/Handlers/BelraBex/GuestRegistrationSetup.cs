/*
 * Fetches and saves a venue's guest registration setup through the LordaliaAdmin API. Creating an
 * instance blocks until the download finishes, and RegistrationSetupInfo is left null when there
 * is no connection or the request fails. The static save posts a setup back and reports the
 * outcome through its Saved flag.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Wrapper;
using Infrastructure.Common.Enums;
//using Infrastructure.Common.Resources.Language;

namespace BelraBex
{
    public class GuestRegistrationSetup
    {
        /// <summary>
        /// Stays null until a download succeeds, and remains null after a failed or offline
        /// attempt.
        /// </summary>
        public OnlineGuestRegistrationSetupModel RegistrationSetupInfo;
        SdlVenueInfoModel mActiveVenue;

        public GuestRegistrationSetup()
        {
            RegistrationSetupInfo = null;
            // The venue is read once here, and its VenueID is the only query value loadSetupInfo
            // sends.
            mActiveVenue = SdlCache.ActiveVenueFromDB;
            // Wait() blocks the constructor until the download completes, so RegistrationSetupInfo
            // is settled by the time construction returns.
            loadSetupInfo().Wait();
        }

        private async Task loadSetupInfo()
        {
            try
            {
                if (!Methods.IsConnectedToInternet())
                    return;
                CommunicationWrapper conn = new CommunicationWrapper(APIs.LordaliaAdmin);
                OnlineGuestRegistrationSetupModel result = await conn.GetAsync<OnlineGuestRegistrationSetupModel>($"/Guest/DownloadGuestRegistrationSetupInfo?pVenueID={mActiveVenue.VenueID}");
                RegistrationSetupInfo = result;
            }
            catch (Exception ex)
            {
                RegistrationSetupInfo = null;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Setup, "Could not Download Guest Registration Setup Info !", ex);
            }
        }

        /// <summary>
        /// Returns the same object with Saved false for empty Fields, no connection or a false
        /// reply from the post, and true on success; a null input comes back as null, and an
        /// exception returns null after logging.
        /// </summary>
        public static async Task<OnlineGuestRegistrationSetupModel> SaveSetupInfo(OnlineGuestRegistrationSetupModel pRegistrationSetupInfo)
        {
            if (pRegistrationSetupInfo == null)
            {
                return pRegistrationSetupInfo;
            }
            pRegistrationSetupInfo.Saved = false;
            if(pRegistrationSetupInfo.Fields == null || pRegistrationSetupInfo.Fields.Count <= 0)
            {
                pRegistrationSetupInfo.Saved = false;
                return pRegistrationSetupInfo;
            }
            try
            {
                if (!Methods.IsConnectedToInternet())
                {
                    pRegistrationSetupInfo.Saved = false;
                    return pRegistrationSetupInfo;
                }
                CommunicationWrapper conn = new CommunicationWrapper(APIs.LordaliaAdmin);
                var result = await conn.PostAsync<bool>($"/Guest/GetChannelContractURL", pRegistrationSetupInfo);
                if (!result)
                {
                    pRegistrationSetupInfo.Saved = false;
                    return pRegistrationSetupInfo;
                }
            }
            catch (Exception ex)
            {
                pRegistrationSetupInfo = null;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Setup, "Could not Save Guest Registration Setup Info !", ex);
            }
            if (pRegistrationSetupInfo != null)
                pRegistrationSetupInfo.Saved = true;
            return pRegistrationSetupInfo;
        }
    }
}
