using Infrastructure.Common.PMS2WEB.Models;

namespace ChannelManagement.OnlinePortal
{
    public static partial class OnlinePortal
    {
        /// <summary>The channel's own details (name, addresses, contacts) as the channel manager holds them.</summary>
        public static OnlineChannelModel GetChannelInfo(int pChannelID)
            => ChannelManagerServer.Wait(ChannelManagerServer.Get<OnlineChannelModel>("OnlinePortal/GetChannelInfo", new { pChannelID }));
    }
}
