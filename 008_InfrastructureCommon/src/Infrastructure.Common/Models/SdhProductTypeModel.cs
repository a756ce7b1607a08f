/*
 * Holds one product type's settings: venue, naming, capacity, web and report options, linked sales
 * departments and storage areas, images and facilities. The constructor stamps DisplayDateTime
 * with today's date at 06:00. The ProductTypeType setter clears Is24Hours whenever the type is
 * anything but NonAccommodation, and IsAccommodation and IsConference are read-only views of that
 * same value.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public class SdhProductTypeModel
    {
        public SdhProductTypeModel()
        {
            // Keeps only the date part of Methods.GetCurrentDate; e.g. an object built at 23:50
            // gets 06:00 of that same day, which already lies in the past.
            var now = Methods.GetCurrentDate();
            DisplayDateTime = new DateTime(now.Year, now.Month, now.Day, 6, 0, 0);
        }

        public int ProductTypeID { get; set; } = -1;

        public int VenueID { get; set; } = -1;

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool IsActive { get; set; } = true;

        public string Printer { get; set; } = string.Empty;

        public int MaxPax { get; set; } = 2;

        public int ImageIndex { get; set; }

        public int Grading { get; set; }

        public bool IsInternetBlocked { get; set; }

        public DateTime DateCreated { get; set; }

        public Guid WebGUID { get; set; } = Guid.Empty;

        public bool BlockPOS { get; set; }

        public string InternetDescription { get; set; } = string.Empty;

        public string RoomInfo { get; set; } = string.Empty;

        public bool UseCustomReport { get; set; }

        public string CustomReportPath { get; set; } = string.Empty;

        /// <summary>
        /// True by default, but setting ProductTypeType afterwards can turn it off. In an object
        /// initializer, a later Is24Hours = true still wins, because the assignments run in written
        /// order.
        /// </summary>
        public bool Is24Hours { get; set; } = true;

        public bool AlwaysVisible { get; set; }

        public DateTime DisplayDateTime { get; set; }

        public bool IsMiniBar { get; set; }

        public bool PlateControl { get; set; }

        public string eResRoomCode { get; set; } = string.Empty;

        public string In1RoomCode { get; set; } = string.Empty;

        public List<int> SalesDepartments { get; set; } = new List<int>();

        public List<int> StorageAreas { get; set; } = new List<int>();

        // Enables combined daily record sheets
        public bool IsGhostRoom { get; set; }

        // Enables combined daily record sheets with single line segregation and daily record sheets in conference mode
        public bool IsConferenceRoom { get; set; }

        public bool IsReturnedCategory { get; set; }

        // -----------------------------------

        public int Image1ID { get; set; } = -1;

        public int Image2ID { get; set; } = -1;

        public int Image3ID { get; set; } = -1;

        public int Image4ID { get; set; } = -1;

        public string ChildPolicy { get; set; } = string.Empty;

        public string VideoLink { get; set; } = string.Empty;

        public List<RoomTypeFacility> Facilities { get; set; } = new List<RoomTypeFacility>();

        // -----------------------------------
        public int OnlineOrderingDisplayIndex { get; set; }

        public bool MainCategory { get; set; }

        // -----------------------------------

        private ProductTypeTypes mProductTypeType = ProductTypeTypes.NonAccommodation;

        public ProductTypeTypes ProductTypeType
        {
            get { return mProductTypeType; }
            set
            {
                mProductTypeType = value;

                // Only ever clears the flag: setting the type back to NonAccommodation leaves
                // Is24Hours false.
                if (ProductTypeType != ProductTypeTypes.NonAccommodation)
                    Is24Hours = false;
            }
        }

        /// <summary>
        /// Both are false for NonAccommodation, and at most one of them is true at a time.
        /// </summary>
        public bool IsAccommodation => ProductTypeType == ProductTypeTypes.IsAccommodation;

        public bool IsConference => ProductTypeType == ProductTypeTypes.IsConference;

        public bool Saved { get; set; } = false;
    }
}
