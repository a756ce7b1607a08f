using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class GarletorAccount
    {
        /// <summary>
        /// The venue's interface settings the online portal's agents are set up against (018 LoadLordaliaChannelData's ApiInterfaceDetails).
        /// </summary>
        public static SdlInterfacesModel GetOnlinePortalInterface()
        {
            return SdlCache.Interfaces;
        }
    }
}
