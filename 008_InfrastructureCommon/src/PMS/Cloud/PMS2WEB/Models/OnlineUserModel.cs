using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// Represents a User in a simple format, easy to use across modules
    /// There is a struct defined so that Users can be strongly typed without binding to the db entity object
    /// </summary>
    public class OnlineUserModel
    {
        /// <summary>
        /// Instantiates a new OnlineUser
        /// </summary>
        public OnlineUserModel() { }
        public int UserID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public string Lastname { get; set; } = string.Empty;
        public string Firstname { get; set; } = string.Empty;
        public string DisplayName { get { return Firstname + " " + Lastname; } }
        public string Password { get; set; } = string.Empty;
        public string Cell { get; set; } = string.Empty;
        public string Tell { get; set; } = string.Empty;
        public string Fax { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public int UserType { get; set; } = 4;
        public int Held_UserID { get { return SyncStatus ? -1 : UserID; } }
        public int IntegratorID { get; set; } = -1;
        public bool AllowDisplayChange { get; set; } = true;
        public List<int> RoomIDs { get; set; } = new List<int>();
        public int ThemeSelected { get; set; } = -1;
        public bool HasAdminRights { get; set; } = true;
        public bool SyncStatus { get; set; } = true;
        public bool Saved { get; set; }
    }
}
