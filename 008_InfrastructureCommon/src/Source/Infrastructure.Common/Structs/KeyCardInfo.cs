/*
 * Groups reservation, contact, venue, user and key card device settings into one value. Dates and
 * times are strings, so their format depends on whoever fills them. Being a struct, it is copied
 * on assignment, so changes made to a copy do not reach the original.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    public struct KeyCardInfo
    {
        public int ReservationID;
        public bool KeyCardCreated;
        public string ETA;
        public string ETD;
        public string ArrivalDate;
        public string DepartureDate;
        public string ContactFirstName;
        public string ContactLastName;
        public int ContactID;
        public string ProductName;
        public string VenueID;
        public string VenueTimeArrive;
        public string VenueTimeDepart;
        public int UserID;
        public string UserFirstName;
        public string UserLastName;
        public bool AllowDuplicateKeyCards;
        public string KeyCardDeviceID;
        public string KeyCardHostName;
        public int KeyCardPortNumber;
        /// <summary>
        /// Held as a plain int, so nothing in this struct limits its range.
        /// </summary>
        public int KeyCardProvider;
        public string KeyCardLicenseCode;
        public string KeyCardApplicationName;
        public string KeyCardUserGroup;
        public string KeyCardUserType;
        public bool KeyCardTrackOnly;
    }
}
