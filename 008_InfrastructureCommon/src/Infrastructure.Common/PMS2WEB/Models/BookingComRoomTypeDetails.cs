/*
 * Gathers the data for one room type sent to a channel: names and descriptions, capacity per guest
 * kind, images, facilities, bed setups, stay limits, lead times and prices. Strings and lists
 * start empty and ProductTypeID starts at -1, so a new instance has no nulls in those members.
 * Plain numbers and flags start at 0 or false.
 */
using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Structs;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class BookingComRoomTypeDetails
    {
        #region Properties

        /// <summary>
        /// -1 marks a room type that has no product type ID yet.
        /// </summary>
        public int ProductTypeID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int RoomType { get; set; }
        public string ChannelTypeName { get; set; } = string.Empty;
        public string ChannelTypeDescription { get; set; } = string.Empty;
        public string PropertyTypeDescription { get; set; } = string.Empty;
        public string PropertyTypeCategory { get; set; } = string.Empty;
        public string OnlineRoomType { get; set; } = string.Empty;
        public int RoomCount { get; set; }
        public int MaxGuests { get; set; }
        /// <summary>
        /// Three child limits sit beside MaxGuests; nothing here ties their sum to it.
        /// </summary>
        public int MaxPaxChild1 { get; set; }
        public int MaxPaxChild2 { get; set; }
        public int MaxPaxChild3 { get; set; }
        public bool ChannelFullSync { get; set; }

        public List<ChannelImageStruct> Images { get; set; } = new List<ChannelImageStruct>();

        public string ChildPolicy { get; set; } = string.Empty;

        /// <summary>
        /// FloorSize is a double, while the three prices below are decimal, which keeps money
        /// arithmetic exact.
        /// </summary>
        public double FloorSize { get; set; }
        public bool Smoking { get; set; }
        public bool AllowEvents { get; set; }
        public int MinNights { get; set; }
        public int MaxNights { get; set; }
        public int BookingLeadTime { get; set; }
        public int MaxDaysNotice { get; set; }
        public int TurnoverDays { get; set; }
        public decimal DefaultPrice { get; set; }
        public decimal WeekendPrice { get; set; }
        public decimal PricePerExtraPerson { get; set; }
        public bool AllowRTBMaxNights { get; set; }
        public bool AllowRTBLeadTime { get; set; }

        /// <summary>
        /// Facilities and bed setups reuse types nested in OnlineRoomTypeModel, so changing those
        /// nested types changes this model too.
        /// </summary>
        public List<OnlineRoomTypeModel.OnlineRoomTypeFacility> Facilities { get; set; } = new List<OnlineRoomTypeModel.OnlineRoomTypeFacility>();
        public List<OnlineRoomTypeModel.RoomTypeBedSetup> BedSetups { get; set; } = new List<OnlineRoomTypeModel.RoomTypeBedSetup>();
        public List<RoomTypeDescription> Descriptions { get; set; } = new List<RoomTypeDescription>();
        public List<RoomTypeExpectation> Expectations { get; set; } = new List<RoomTypeExpectation>();

        public string CheckInOption { get; set; } = string.Empty;
        public string CheckInInstruction { get; set; } = string.Empty;
        /// <summary>
        /// Per-weekday minimum nights and allowed check-in days are each packed into a single
        /// string; this model sets no format for them.
        /// </summary>
        public string DayOfWeekMinNights { get; set; } = string.Empty;
        public string CheckInDays { get; set; } = string.Empty;

        #endregion
    }
}
