namespace ChannelManagement
{
    /// <summary>The venue's Google Hotels (free booking links) settings on the Lordalia booking channel.</summary>
    public static class GoogleHotels
    {
        /// <summary>The Google Hotels settings the Lordalia booking channel keeps for a venue.</summary>
        public struct LordaliaGoogleHotelSettings
        {
            public bool GoogleHotelActivated { get; set; }
            public bool GoogleHotelLinked { get; set; }
            public string GoogleHotelPropertyName { get; set; }
        }

        public static async Task<Infrastructure.Common.Structs.ResponseStruct> UploadLordaliaGoogleHotelSettings<T>(T pData, int pActiveUserID)
            => await ChannelManagerServer.UploadResponse("GoogleHotels/UploadLordaliaGoogleHotelSettings", pData,
                   new { pVenueID = BelraBex.SdlCache.ActiveVenue.VenueID, pActiveUserID });
    }
}
