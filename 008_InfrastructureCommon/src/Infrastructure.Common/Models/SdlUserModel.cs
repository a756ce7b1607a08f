/*
 * Holds a user's identity, login, commission, display and session settings in one mutable model.
 * Most members are plain auto-properties with defaults. Only FullName, RefreshSpeed and LastLogin
 * compute anything, and each shapes just its own value on read or write without touching other
 * members.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace Infrastructure.Common.Models
{
    public class SdlUserModel
    {
        public int WebHomePageID { get; set; } = 1;
        public decimal PerHourRate { get; set; }
        public bool RateNotified { get; set; }
        public bool FloatControl { get; set; }
        public Boolean TimeAndAttendance { get; set; }
        public decimal FloatAmount { get; set; }
        public bool CommCalculateExclTaxes { get; set; }
        public double CommDeductCCPerc { get; set; }
        public double CommPercOnPosSales { get; set; }
        public double CommPercOnAccomSales { get; set; }
        public double CommPercOnConfSales { get; set; }
        public bool CommInclResExtras { get; set; }
        public bool CommInclConfExtras { get; set; }
        
        /// <summary>
        /// These collections start empty rather than null, so callers can add to DashboardItems,
        /// RecentFolios and RecentCMSFolios without a null check.
        /// </summary>
        public List<DashboardItem> DashboardItems { get; set; } = new List<DashboardItem>();
        public bool IsActive { get; set; } = true;
        public string Firstname { get; set; } = string.Empty;
        public string Lastname { get; set; } = string.Empty;
        public int UserID { get; set; } = -1;
        public string LoginName { get; set; } = string.Empty;
        /// <summary>
        /// Adds the separating space only when Firstname is non-empty. Firstname "A" with Lastname
        /// "B" gives "A B"; "A" with an empty Lastname gives "A " with a trailing space; both empty
        /// give "".
        /// </summary>
        public string FullName => (string.IsNullOrEmpty(this.Firstname) ? "" : this.Firstname + " ") + (string.IsNullOrEmpty(this.Lastname) ? "" : this.Lastname);
        public List<string> RecentFolios { get; set; } = new List<string>();
        public List<string> RecentCMSFolios { get; set; } = new List<string>();
        public string LoginPassword { get; set; } = string.Empty;
        public bool DoSave {get; set; } = true;
        /// <summary>
        /// The fingerprint arrays have no initializer and stay null until assigned.
        /// </summary>
        public byte[] Fingerprint1 { get; set; }
        public byte[] Fingerprint2 { get; set; }
        public byte[] Fingerprint3 { get; set; }
        public ShAppTypes AuthApps { get; set; }
        public bool TCsAccepted { get; set; }
        public string RibbonSettings { get; set; } = string.Empty;
        public string RibbonSettingsCMS { get; set; } = string.Empty;
        public string RibbonSettingsCSS { get; set; } = string.Empty;
        public string TreeLayout { get; set; } = string.Empty;
        public bool MaySwitchVenues { get; set; } = true;
        public int ThemeSelection { get; set; }
        public bool Draw3D { get; set; } = true;
        public bool ShowGroupNames { get; set; } = true;
        public int CellSize { get; set; } = 18;
        public int RoomDescSize { get; set; } = 160;
        public bool IsSuperUser { get; set; }
        public int RoomsVisibleSimultaneously { get; set; } = -1;
        public bool ShowSurname { get; set; }
        public bool ShowName { get; set; }
        public CalendarThemes CalendarTheme { get; set; } = CalendarThemes.Modern;
        public int AutoLogOffTime { get; set; }
        public bool AutoLogout { get; set; } = true;
        public string CellNumber { get; set; } = string.Empty;
        public string CellCountryCode { get; set; } = string.Empty;

        /// <summary>
        /// Backing field starting at 60, the lowest value RefreshSpeed ever returns.
        /// </summary>
        private int mRefreshSpeed = 60;
        /// <summary>
        /// Clamps on both write and read: setting 30 or a negative number stores 60, while setting
        /// 90 stores 90. The getter applies the same floor, so readers never see less than 60.
        /// </summary>
        public int RefreshSpeed
        {
            get { return this.mRefreshSpeed >= 60 ? this.mRefreshSpeed : 60; }
            set { this.mRefreshSpeed = value < 60 ? 60 : value; }
        }
        public string MFA_GUID { get; set; }

        /// <summary>
        /// Backing field; when never assigned it holds default(DateTime), which is earlier than
        /// SqlDateTime.MinValue.
        /// </summary>
        private DateTime mLastLogin;
        public DateTime LastLogin
        {
            get
            {
                // Any stored value at or before SqlDateTime.MinValue comes back as
                // SqlDateTime.MinValue.Value, which keeps an unset login inside the SQL Server
                // datetime range. The field itself is not changed; the setter stores values as
                // given.
                return this.mLastLogin <= (DateTime)SqlDateTime.MinValue ? SqlDateTime.MinValue.Value : this.mLastLogin;
            }
            set
            {
                this.mLastLogin = value;
            }
        }        
                
        public bool Saved { get; set; }
        public bool ESDExported { get; set; }
    }
}
