using Infrastructure.Common.Enums;

namespace BelraBex
{
    /// <summary>
    /// The system numbers that the room lists (POS guest lists, telephone room look-up, channel updates) name.
    /// </summary>
    public static class LordaliaSettings
    {
        public enum ReservationStatuses
        {
            InHouse = ReservationStatusConsts.InHouse,
            // Checked out with the room still active: listed with the in-house guests when ActiveOutsInPOS is set
            Booking = ReservationStatusConsts.ActiveOut
        }

        public enum IntegratedChannels
        {
            // The channel whose in-house / check-out updates are flagged in SdReservations.TalvaNorInHouseUpdated / TalvaNorCheckOutUpdated
            IPM = ChannelID.TalvaNor
        }
    }
}
