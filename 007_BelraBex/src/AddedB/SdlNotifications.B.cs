using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Logging;
using Newtonsoft.Json;
using Infrastructure.Common.Enums;
using SdhEnum = Infrastructure.Common.Enums.SdlEnum;

namespace BelraBex
{
    public static partial class SdlNotifications
    {
        /// <summary>
        /// A notice for one room's clients: the data carries the room (product) and the guest-portal room it is for, and
        /// the user and terminal it came from where they are given (each after a comma, as the room is added to the
        /// other notices). Sent to the whole venue when pPushToAll, else to the room's topic.
        /// </summary>
        private static void BroadcastPUSHData(SdhEnum.SdhNotificationType pNotificationType, int pVenueId, string pDataString, bool pPushToAll,
            int pRoomProductID, SdhProductModel pGPRoom, int pUserID, int pTerminalNo, string pUserName)
        {
            SdhPUSHMessage lPushMsg = new SdhPUSHMessage();
            lPushMsg.AppVersion = SdlCache.ActiveAppVersion != null ? SdlCache.ActiveAppVersion.Replace(".", "") : "";
            lPushMsg.NotificationType = pNotificationType;
            lPushMsg.VenueID = pVenueId;
            lPushMsg.MachineName = Thread.CurrentPrincipal?.Identity?.Name ?? System.Environment.MachineName;

            if (pPushToAll || !SdlCache.ActiveVenue.UsesTouchNotifications || SdlCache.ActiveVenue.IsUsingPusher)
                lPushMsg.To = "";
            else
                lPushMsg.To = "/topics/" + (pRoomProductID != 0 ? pRoomProductID.ToString() + "." : "") + pVenueId.ToString();

            StringBuilder data = new StringBuilder(pDataString ?? "");
            if (pRoomProductID != 0)
                data.Append(",").Append(pRoomProductID);
            if (pGPRoom != null && pGPRoom.ProductID != 0)
                data.Append(",").Append(pGPRoom.ProductID);
            if (pUserID > 0)
                data.Append(",").Append(pUserID);
            if (pTerminalNo > 0)
                data.Append(",").Append(pTerminalNo);
            if (!string.IsNullOrEmpty(pUserName))
                data.Append(",").Append(pUserName);
            lPushMsg.Data = data.ToString().WithoutSpecialCharacters();

            if (SdlCache.ActiveVenue.IsGreenPayVenue && (pNotificationType == SdhEnum.SdhNotificationType.RefreshManualSignIn || pNotificationType == SdhEnum.SdhNotificationType.RefreshAutomaticSignOut))
            {
                lPushMsg.Data += "," + SdlCache.VenueCustomerTagCacheItem.UniqueVenueCode;
            }

            lPushMsg.SessionID = SdlCache.SessionID;
            lPushMsg.ConnectingUserName = SdlCache.ConnectingUserModel.Username;
            lPushMsg.PostPushToPusher(pPushToAll);
        }
    }

    /// <summary>
    /// A notice to the venue's other clients (POS, touch devices) to reload something. The push relay (Pusher, Firebase
    /// topics) is an outside service: its URL is the setting LORDALIA_PUSH_RELAY_URL; with none set nothing is sent.
    /// </summary>
    public class SdhPUSHMessage
    {
        public string AppVersion { get; set; } = "";
        public SdhEnum.SdhNotificationType NotificationType { get; set; }
        public int VenueID { get; set; }
        public string MachineName { get; set; } = "";
        /// <summary>The topic ("/topics/[room.]venue"); empty: every client of the venue.</summary>
        public string To { get; set; } = "";
        public string Data { get; set; } = "";
        public string SessionID { get; set; } = "";
        public string ConnectingUserName { get; set; } = "";

        private static readonly HttpClient mClient = new HttpClient();

        public static string RelayUrl
        {
            get { return System.Environment.GetEnvironmentVariable("LORDALIA_PUSH_RELAY_URL") ?? string.Empty; }
        }

        /// <summary>Posts the notice to the relay in the background (the sender does not wait for the clients).</summary>
        public void PostPushToPusher(bool pPushToAll)
        {
            string url = RelayUrl;
            if (string.IsNullOrEmpty(url))
                return;
            if (pPushToAll)
                To = "";
            string body = JsonConvert.SerializeObject(this);
            int venueID = VenueID;
            Task.Run(async () =>
            {
                try
                {
                    using (StringContent content = new StringContent(body, Encoding.UTF8, "application/json"))
                    using (HttpResponseMessage response = await mClient.PostAsync(url, content))
                    {
                        if (!response.IsSuccessStatusCode)
                            CustomLogger.CreateLog(venueID, LordaliaLogType.Info, "Push notice not taken by the relay: " + (int)response.StatusCode);
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(venueID, LordaliaLogType.Info, "Could not post the push notice", ex);
                }
            });
        }
    }

    /// <summary>The venue's customer tag (GreenPay): the code that names the venue to the GreenPay clients.</summary>
    public class VenueCustomerTagModel
    {
        public string UniqueVenueCode { get; set; } = "";
    }

    /// <summary>The user a notice is sent for.</summary>
    public class ConnectingUserInfo
    {
        public string Username { get; set; } = "";
    }

    public partial class SdlCache
    {
        /// <summary>The venue's GreenPay tag: its web venue GUID where it has one, else its VenueID.</summary>
        public static VenueCustomerTagModel VenueCustomerTagCacheItem
        {
            get
            {
                Guid? webVenueGUID = ActiveVenue.WebVenueGUID;
                return new VenueCustomerTagModel
                {
                    UniqueVenueCode = webVenueGUID.HasValue && webVenueGUID.Value != Guid.Empty ? webVenueGUID.Value.ToString("N") : ActiveVenue.VenueID.ToString()
                };
            }
        }

        /// <summary>The user this process works as (ActiveUser), by login name.</summary>
        public static ConnectingUserInfo ConnectingUserModel
        {
            get { return new ConnectingUserInfo { Username = ActiveUser?.LoginName ?? "" }; }
        }
    }
}
