/*
 * Holds a room type's settings for online channels as plain properties, with nested structs for
 * image tags, bed setups, facilities, per-channel room data, policies and room lookup info.
 * Facilities, BedSetups and ImagesLoaded start as empty lists. Several strings, such as
 * CheckInOption and the AirBNB names, have no initializer and start as null, unlike the rate-code
 * strings, which start empty. Clone copies members shallowly, so the clone and the original share
 * the same list instances; copy the lists too if either side must change them independently.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// Represents a room type in a simple format, easy to use across modules
    /// There is a struct defined so that room types can be strongly typed without binding to the db entity object
    /// </summary>
    public class OnlineRoomTypeModel
    {
        /// <summary>
        /// Pairs each of four image tag IDs with the IsMain flag of the same number; nothing here
        /// stops more than one flag from being true.
        /// </summary>
        public struct BDCImageTags
        {
            public int Image1TagID { get; set; }
            public int Image2TagID { get; set; }
            public int Image3TagID { get; set; }
            public int Image4TagID { get; set; }
            public bool IsMain1 { get; set; }
            public bool IsMain2 { get; set; }
            public bool IsMain3 { get; set; }
            public bool IsMain4 { get; set; }
        }

        /// <summary>
        /// The definition of a "Bed" that should be stored.
        /// </summary>
        public struct RoomTypeBedSetup
        {
            /// <summary>
            /// Because this is a struct, an element read from BedSetups is a copy, and assigning a
            /// property through the list indexer does not compile; copy the element out, change it
            /// and write it back by index.
            /// </summary>
            public int BedSetupID { get; set; }
            public int VenueID { get; set; }
            public int ProductTypeID { get; set; }
            public string Description { get; set; }
            public int Quantity { get; set; }
            public int Pax { get; set; }
            public string SubRoomNo { get; set; }
            public string SubRoomType { get; set; }
            public bool PrivateBathroom { get; set; }
            public int ChannelPropertyID { get; set; }
        }

        /// <summary>
        /// The definition of a "Facility" that should be stored.
        /// </summary>
        public struct OnlineRoomTypeFacility
        {
            /// <summary>
            /// One entry holds IDs for more than one channel; an unset int field here is 0, not -1,
            /// because struct fields default to zero.
            /// </summary>
            public int BookingComFacilityID { get; set; }
            public int TripAdvisorFacilityID { get; set; }
            public int RoomTypeFacilityID { get; set; }
            public string Description { get; set; }
            public string AirbnbDescription { get; set; }
            public int ChannelID { get; set; }
            public int ChannelPropertyID { get; set; }
        }

        /// <summary>
        /// Channel room type data.
        /// </summary>
        public struct ChannelRoomType
        {
            /// <summary>
            /// These are channel-specific limits that mirror the MaxPax fields on the outer class;
            /// a default value has ImagesLoaded null, and copying the struct copies only the list
            /// reference, so the copies share one list.
            /// </summary>
            public int MaxPax { get; set; }
            public int MaxPaxAdult { get; set; }
            public int MaxPaxChildren { get; set; }
            public int MaxPaxChild1 { get; set; }
            public int MaxPaxChild2 { get; set; }
            public int MaxPaxChild3 { get; set; }
            public int ChannelPropertyID { get; set; }
            public int ProductTypeID { get; set; }
            /// <summary>
            /// Image tags here are flat ints, without the IsMain flags that BDCImageTags carries.
            /// </summary>
            public int BDCImage1TagID { get; set; }
            public int BDCImage2TagID { get; set; }
            public int BDCImage3TagID { get; set; }
            public int BDCImage4TagID { get; set; }
            public List<int> ImagesLoaded { get; set; }
            public string OnlineRoomType { get; set; }
            public string ChannelName { get; set; }
            public int DisplaySequence { get; set; }
            public string BrochureLink { get; set; }
            public string CheckInDays { get; set; }
        }

        /// <summary>
        /// Data definition of a policy.
        /// </summary>
        public struct PolicySetup
        {
            public int PolicySetupID { get; set; }
            public int VenueID { get; set; }
            public int ProductTypeID { get; set; }
            public int RateNameID { get; set; }
            /// <summary>
            /// Cancellation terms are kept as free-text strings, not parsed values.
            /// </summary>
            public string CancelChargeBefore { get; set; }
            public string CancelUntil { get; set; }
            public string CancelChargeAfter { get; set; }
            public string MealPlan { get; set; }
            public string ProductTypeName { get; set; }
            public string RateName { get; set; }
        }

        /// <summary>
        /// Data definition of room information.
        /// </summary>
        public struct RoomInfo
        {
            public int VenueID { get; set; }
            public string HotelCode { get; set; }
            public string RoomCode { get; set; }
            /// <summary>
            /// Three rate-code slots, matching the three rate codes per channel on the outer class.
            /// </summary>
            public string Rate1Code { get; set; }
            public string Rate2Code { get; set; }
            public string Rate3Code { get; set; }
            public int MaxPax { get; set; }
            public int MaxChildren { get; set; }
            public int ProductTypeID { get; set; }
            public string ProductTypeName { get; set; }
            public bool IsDorm { get; set; }
            public int ChannelPropertyID { get; set; }
        }

        /// <summary>
        /// Instantiates a new OnlineRoomType
        /// </summary>
        public OnlineRoomTypeModel() { }

        /// <summary>
        /// These strings, along with AirBNBHotelCode and AirBNBRoomCode, have no initializer and
        /// are null on a new instance, so callers must handle null as well as empty.
        /// </summary>
        public string CheckInOption { get; set; }
        public string CheckInInstruction { get; set; }
        public string CheckInDays { get; set; }
        public string AirBNBPropertyGroup { get; set; }
        public string AirBNBPropertyCategory { get; set; }
        public string AirBNBCategory { get; set; }
        public string AirBNBName { get; set; }
        public string OnlineRoomType { get; set; }
        public string ChannelName { get; set; }
        public bool IsDorm { get; set; }
        public int MaxNights { get; set; }
        public int BookingLeadTime { get; set; }
        public int MaxDaysNotice { get; set; }
        public int TurnoverDays { get; set; }
        public decimal DefaultPrice { get; set; }
        public decimal WeekendPrice { get; set; }
        public decimal PricePerExtraPerson { get; set; }
        /// <summary>
        /// -1 marks an unset ID here and in BookingComRoomTypeID, RoomTypeID, ProductTypeID and
        /// VenueID, while integer fields with no initializer start at 0.
        /// </summary>
        public int ChannelPropertyID { get; set; } = -1;
        /// <summary>
        /// A new room type requires at least one night by default.
        /// </summary>
        public int MinNights { get; set; } = 1;
        public bool AllowRTBMaxNights { get; set; }
        public bool AllowRTBLeadTime { get; set; }
        public int RoomCount { get; set; }
        public int DisplaySequence { get; set; }
        /// <summary>
        /// Stored as a single string; this class does not enforce its format.
        /// </summary>
        public string DayOfWeekMinNights { get; set; } = string.Empty;
        public string BookingComRoomCode { get; set; } = string.Empty;
        public int BookingComRoomTypeID { get; set; } = -1;
        public string BookingComName { get; set; } = string.Empty;
        /// <summary>
        /// Each channel below has three rate codes numbered 1 to 3, all defaulting to empty
        /// strings.
        /// </summary>
        public string BookingComRate1Code { get; set; } = string.Empty;
        public string BookingComRate2Code { get; set; } = string.Empty;
        public string BookingComRate3Code { get; set; } = string.Empty;
        public int RoomTypeID { get; set; } = -1;
        /// <summary>
        /// All three visibility flags start true, so a new room type is shown until a flag is
        /// turned off.
        /// </summary>
        public bool ShowCRS { get; set; } = true;
        public bool ShowWebsite { get; set; } = true;
        public bool ShowIntegrator { get; set; } = true;
        public int MaxPax { get; set; }
        public int MaxPaxAdults { get; set; }
        public int MaxPaxChildren { get; set; }
        public int MaxPaxChild1 { get; set; }
        public int MaxPaxChild2 { get; set; }
        public int MaxPaxChild3 { get; set; }
        public bool Smoking { get; set; }
        public double FloorSize { get; set; }
        public string AirBNBHotelCode { get; set; }
        public string AirBNBRoomCode { get; set; }
        /// <summary>
        /// Shared with any Clone of this object, since Clone copies only the reference.
        /// </summary>
        public List<int> ImagesLoaded { get; set; } = new List<int>();
        public bool AlwaysVisible { get; set; } = true;
        public bool AllowEvents { get; set; }
        /// <summary>
        /// Held as text in hh:mm form; nothing here checks the value.
        /// </summary>
        public string DisplayTime { get; set; } = "06:00";
        public bool Saved { get; set; }
        public string ProductTypeDescription { get; set; } = string.Empty;
        public string eResRate1Code { get; set; } = string.Empty;
        public string eResRate2Code { get; set; } = string.Empty;
        public string eResRate3Code { get; set; } = string.Empty;
        public string AgodaRate1Code { get; set; } = string.Empty;
        public string AgodaRate2Code { get; set; } = string.Empty;
        public string AgodaRate3Code { get; set; } = string.Empty;
        public string SiteMinderRate1Code { get; set; } = string.Empty;
        public string SiteMinderRate2Code { get; set; } = string.Empty;
        public string SiteMinderRate3Code { get; set; } = string.Empty;
        public string ExpediaRate1Code { get; set; } = string.Empty;
        public string ExpediaRate2Code { get; set; } = string.Empty;
        public string ExpediaRate3Code { get; set; } = string.Empty;
        public string TripAdvisorRate1Code { get; set; } = string.Empty;
        public string TripAdvisorRate2Code { get; set; } = string.Empty;
        public string TripAdvisorRate3Code { get; set; } = string.Empty;
        public string BookingComHotelCode { get; set; } = string.Empty;
        public int ProductTypeID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public string ProductTypeName { get; set; } = string.Empty;
        public string ChildPolicy { get; set; } = string.Empty;
        /// <summary>
        /// These are lists of struct values, so reading an element returns a copy, and edits must
        /// be written back by index.
        /// </summary>
        public List<OnlineRoomTypeFacility> Facilities { get; set; } = new List<OnlineRoomTypeFacility>();
        public List<RoomTypeBedSetup> BedSetups { get; set; } = new List<RoomTypeBedSetup>();
        public string VideoLink { get; set; } = string.Empty;
        public string BrochureLink { get; set; } = string.Empty;

        public OnlineRoomTypeModel Clone()
        {
            // MemberwiseClone copies value fields and references, so Facilities, BedSetups and
            // ImagesLoaded are the same list objects in both instances; any Add, Remove or
            // write-back through one is seen by the other.
            return (OnlineRoomTypeModel)this.MemberwiseClone();
        }
    }
}
