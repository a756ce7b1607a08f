/*
 * Groups value types that carry channel-management data: room type details, stock variance report
 * parameters and room setup rows. ChannelManagement declares no members of its own and only
 * contains the nested structs, which hold auto-properties and no logic.
 */
using Infrastructure.Common.PMS2WEB.Models;
using System;
using System.Collections.Generic;
using OnlineRoomTypeFacility = Infrastructure.Common.PMS2WEB.Models.OnlineRoomTypeModel.OnlineRoomTypeFacility;

namespace Infrastructure.Common.Structs
{
    public struct ChannelManagement
    {
        // ** CHILD POLICY
        public struct RoomTypeDetails
        {
            /// <summary>
            /// As a struct, a default RoomTypeDetails has null strings, zero counts, false flags
            /// and DateTime.MinValue for DisplayDateTime, and assigning it to another variable
            /// copies every field.
            /// </summary>
            public int ProductTypeID { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string ChildPolicy { get; set; }
            public int RoomCount { get; set; }
            public int MaxGuests { get; set; }
            public int MaxAdults { get; set; }
            public int MaxChildren { get; set; }
            public int MaxChild1 { get; set; }
            public int MaxChild2 { get; set; }
            public int MaxChild3 { get; set; }
            public string Image1 { get; set; }
            /// <summary>
            /// Each ImageN string has its own ImageNChanged flag, set separately; nothing in this
            /// struct keeps a flag in step with its image.
            /// </summary>
            public bool Image1Changed { get; set; }
            public string Image2 { get; set; }
            public bool Image2Changed { get; set; }
            public string Image3 { get; set; }
            public bool Image3Changed { get; set; }
            public string Image4 { get; set; }
            public bool Image4Changed { get; set; }
            public string VideoLink { get; set; }
            public DateTime DisplayDateTime { get; set; }
            public int DisplaySequence { get; set; }
            public bool AlwaysVisible { get; set; }
            public bool Smoking { get; set; }
            public double FloorSize { get; set; }
            public string BrochureLink { get; set; }
            /// <summary>
            /// The list is a reference, so copies of the struct share one list and a facility added
            /// through one copy shows in the other. It stays null until assigned.
            /// </summary>
            public List<OnlineRoomTypeFacility> Facilities { get; set; }
        }

        public struct StockVarianceReportParams
        {
            public int StorageAreaID { get; set; }
            public string StorageAreaName { get; set; }
            public DateTime StockTakenDate { get; set; }
            public int ScheduleID { get; set; }
        }

        /// <summary>
        /// Pairs a product with its product type by ID and name, with flags for whether it was
        /// uploaded and whether it is a dorm.
        /// </summary>
        public struct RoomsSetup
        {
            public int ProductID { get; set; }
            public int ProductTypeID { get; set; }
            public string ProductName { get; set; }
            public string ProductTypeName { get; set; }
            public bool Uploaded { get; set; }
            public bool IsDorm { get; set; }
        }

    }
}
