/*
 * Integration provider kinds without explicit values, so each takes its declared position, from
 * In1 (0) to VerticalBooking (21). Adding a member anywhere but the end renumbers all members
 * after it.
 */
namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Lordalia Synchronization Types - Lordalia Integration Providers
    /// </summary>
    public enum SyncType
    {
        In1,
        eRes,
        Staah,
        SiteMinder,
        BookingCom,
        NBridge,
        Expedia,
        TripAdvisor,
        Agoda,
        BookingSuite,
        Sabre,
        MyAllocator,
        TravelBook,
        HostelWorld,
        AirBNB,
        Su,
        Tourvest,
        WebHotelier,
        UpsellGuru,
        ProfitRoom,
        LekkeSlaap,
        VerticalBooking
    }
}
