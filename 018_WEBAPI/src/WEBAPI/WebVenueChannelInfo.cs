namespace WEBAPI
{
    /// <summary>
    /// The venue's channels as the channel manager lists them (PMS2WEB form), put in the form the web callers read.
    /// </summary>
    public static class WebVenueChannelInfo
    {
        public static List<Infrastructure.Common.Structs.VenueChannelInfo> Map(List<Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo> pChannels)
        {
            var lResult = new List<Infrastructure.Common.Structs.VenueChannelInfo>();
            if (pChannels == null) return lResult;

            foreach (var lChannel in pChannels)
            {
                lResult.Add(new Infrastructure.Common.Structs.VenueChannelInfo
                {
                    Channel = lChannel.mChannel,
                    VenueChannel = lChannel.mVenueChannel,
                    ProductIDs = lChannel.ProductIDs ?? new List<int>()
                });
            }
            return lResult;
        }
    }
}
