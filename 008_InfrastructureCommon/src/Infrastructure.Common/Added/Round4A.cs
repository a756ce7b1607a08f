using System;

// Names that 007 (sync controllers) uses beside the ones 008 has.
namespace Infrastructure.Common.Utilities
{
    public static partial class Keys
    {
        /// <summary>
        /// The x-api-key with which the POS sync (SyncUp/SyncDown) calls the Lordalia API as a service (environment
        /// variable LORDALIAAPISERVICEKEY; the API holds the same key under Security:ServiceKeys). Empty when the
        /// setting is not there.
        /// </summary>
        public static string LordaliaApiServiceKey
        {
            get { return Environment.GetEnvironmentVariable("LORDALIAAPISERVICEKEY") ?? string.Empty; }
        }
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The channels a reservation comes from, by the names SrsInterface.GetChannelName gives them; the values are
    /// those of ChannelID (SdReservations.ChannelID); no channel is -1, as the callers pass it
    /// </summary>
    public enum ResChannel
    {
        None = -1,
        eRes_click = ChannelID.eRes,
        Staah = ChannelID.Staah,
        Siteminder = ChannelID.SiteMinder,
        Booking_com = ChannelID.BookingCom,
        NightsBridge = ChannelID.NBridge,
        Expedia = ChannelID.Expedia,
        Agoda = ChannelID.Agoda,
        TripAdvisor = ChannelID.TripAdvisor,
        Sabre = ChannelID.Sabre,
        MyAllocator = ChannelID.MyAllocator,
        TravelBook = ChannelID.TravelBook,
        HostelWorld = ChannelID.HostelWorld,
        Tourvest = ChannelID.Tourvest,
        UpsellGuru = ChannelID.UpsellGuru,
        ProfitRoom = ChannelID.ProfitRoom,
        LekkeSlaap = ChannelID.LekkeSlaap,
    }
}
