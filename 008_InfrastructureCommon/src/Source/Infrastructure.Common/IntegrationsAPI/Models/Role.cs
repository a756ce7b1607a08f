/*
 * Role names held as const strings, so they are compile-time constants that work in attribute
 * arguments and switch labels. Each value is spelled the same as its field name.
 */
namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// Static and holding only constants, so it is never instantiated; callers refer to members
    /// such as Role.Lordalia.
    /// </summary>
    public static class Role
    {
        public const string Lordalia = "Lordalia";
        public const string BookingTrust = "BookingTrust";
        public const string TalvaNor = "TalvaNor";
        public const string LordaliaCRS = "LordaliaCRS";
        public const string RoomPriceGenie = "RoomPriceGenie";
        public const string Experience = "Experience";
        //Client Role
        public const string GalsaVoReservations = "GalsaVoReservations";
        public const string LordaliaCRSDemo = "LordaliaCRSDemo";
        public const string Tourvest = "Tourvest";
        public const string UpsellGuru = "UpsellGuru";
        public const string OpenAPI = "OpenAPI";
        public const string LIRS = "LIRS";
    }
}
