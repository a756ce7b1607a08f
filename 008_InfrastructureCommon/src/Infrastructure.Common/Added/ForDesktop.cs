using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation that the NightsBridge interface (ShNBint) sends as availability: the venue WEBAPI's
    /// GetNBIntAvailability reads it (BelraBex SdhReservation.GetNBIntAvailability).
    /// </summary>
    public class NBIntAvailability
    {
        public int ReservationID { get; set; } = -1;
        public int ProductID { get; set; } = -1;
        public int ContactID { get; set; } = -1;
        public int TitleID { get; set; } = -1;
        public int ReservationStatusID { get; set; } = -1;
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Firstname { get; set; } = string.Empty;
        public string Lastname { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string TelNumber { get; set; } = string.Empty;
    }
}

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The IDs of the products every database has (SdProducts); the cancellation fee product carries a cancellation's
    /// charge (BelraBex books it with ProductID 3 and the cancelled transaction in Cancellation_TransactionID)
    /// </summary>
    public enum BaseProductIDValues
    {
        CancelReservation = 3,
    }

    /// <summary>
    /// The rights a user is given per application (SxUserAppSecurity.AppSecuretyID, checked by utils/UserAppSecurityExist).
    /// No number is written in the code: the interface window's right is taken as the interfaces application's (ShAppTypes.ShINT).
    /// </summary>
    public enum FuncRightsEnum
    {
        POSInterface = ShAppTypes.ShINT,
    }
}
