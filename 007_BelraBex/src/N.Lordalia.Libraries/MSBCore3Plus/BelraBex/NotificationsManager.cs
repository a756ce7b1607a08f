using Infrastructure.Common.Enums;
using System.Threading;
using SdhEnum = Infrastructure.Common.Enums.SdlEnum;
using static DatabaseHandlers.DatabaseHandler;
using static Logging.CustomLogger;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public static partial class SdlNotifications
    {
        // Methods Region
        #region Methods

        public static void BroadcastRefreshProductPrices(int pVenueID, int pProductID)
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshProductPrices, pVenueID, pProductID.ToString());
        }

        public static void BroadcastRefreshUserObjectRight(int pVenueID, string pUserObjectGroupRight, string pUserObjectRight, bool pPushToAll)
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshUserObjectRight, pVenueID, pUserObjectGroupRight + "," + pUserObjectRight, pPushToAll);
        }

        public static void BroadcastRefreshUserObjectGroupRight(int pVenueID, string pUserObjectGroupRight, bool pPushToAll)
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshUserObjectGroupRight, pVenueID, pUserObjectGroupRight, pPushToAll, true);
        }

        public static void BroadcastRefreshUserObjectGroupForAll()
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshUserObjectGroupRight, SdlCache.ActiveVenue.VenueID, "", true);
        }

        public static void BroadcastRefreshWriteOff(int pVenueID, int pProductID)
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshWriteOff, pVenueID, pProductID.ToString());
        }

        public static void BroadcastRefreshAddresses(int pVenueID, int pContactID)
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshAddresses, pVenueID, pContactID.ToString());
        }

        public static void BroadcastRefreshRoomTax(int pVenueID)
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshRoomTax, pVenueID, "");
        }

        public static void BroadcastRefreshZapperTipRules(int pVenueID)
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshZapper, pVenueID, "");
        }

        public static void BroadcastRefreshLinkedProducts(int pVenueID, int pProductID)
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshLinkedProducts, pVenueID, pProductID.ToString());
        }

        public static void BroadcastRefreshManualSignIn(bool pPushToAll)
        {
#if !POS
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshManualSignIn, SdlCache.ActiveVenue.VenueID, true.ToString(), pPushToAll, (SdlCache.ActiveRoom != null) ? SdlCache.ActiveRoom.ProductID : 0, SdlCache.ActiveGPRoom, 0, 0, "");
#else
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshManualSignIn, SdlCache.ActiveVenue.VenueID, true.ToString(), pPushToAll, 0, null, 0, 0, "");
#endif
        }

        public static void BroadcastRefreshPOSStockGrid(int pVenueID)
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshPOSStockGrid, pVenueID, Thread.CurrentPrincipal.Identity.Name);
        }

        public static void BroadcastRefreshAutomaticSignOut(int pVenueID, bool pEnabled)
        {
            BroadcastPUSHData(SdhEnum.SdhNotificationType.RefreshAutomaticSignOut, pVenueID, true.ToString(), pEnabled, SdlCache.ActiveRoom.ProductID, null, 0, 0, "");
        }

        #region Methods - Private

        private static void BroadcastPUSHData(SdhEnum.SdhNotificationType pNotificationType, int pVenueId, string pDataString, bool pPushToAll = false, bool pAddActiveRoomPropToDataString = false)
        {
            SdhPUSHMessage lPushMsg = new SdhPUSHMessage();
            lPushMsg.AppVersion = SdlCache.ActiveAppVersion != null ? SdlCache.ActiveAppVersion.Replace(".", "") : "";
            lPushMsg.NotificationType = pNotificationType;
            lPushMsg.VenueID = pVenueId;
            lPushMsg.MachineName = Thread.CurrentPrincipal.Identity.Name;

            if (pPushToAll)
                lPushMsg.To = "";
            else if (SdlCache.ActiveVenue.UsesTouchNotifications && !SdlCache.ActiveVenue.IsUsingPusher)
                lPushMsg.To = "/topics/" + ((pAddActiveRoomPropToDataString && SdlCache.ActiveRoom != null && SdlCache.ActiveRoom.ProductID != 0) ? SdlCache.ActiveRoom.ProductID.ToString() + "." : "") + SdlCache.ActiveVenue.VenueID.ToString();
            else
                lPushMsg.To = "";

            lPushMsg.Data = (pAddActiveRoomPropToDataString && SdlCache.ActiveRoom != null && SdlCache.ActiveRoom.ProductID != 0 ? pDataString + "," + SdlCache.ActiveRoom.ProductID : pDataString).WithoutSpecialCharacters();

            if (SdlCache.ActiveVenue.IsGreenPayVenue && (pNotificationType == SdhEnum.SdhNotificationType.RefreshManualSignIn || pNotificationType == SdhEnum.SdhNotificationType.RefreshAutomaticSignOut))
            {
                lPushMsg.Data += "," + SdlCache.VenueCustomerTagCacheItem.UniqueVenueCode;
            }

            lPushMsg.SessionID = SdlCache.SessionID;
            lPushMsg.ConnectingUserName = SdlCache.ConnectingUserModel.Username;
            lPushMsg.PostPushToPusher(pPushToAll);
        }

        #endregion
        #endregion
    }
}
