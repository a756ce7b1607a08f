/*
 * Holds a conference menu item with ID -1, an empty name and an active flag by default.
 */
namespace Infrastructure.Common.Models
{
    public class SdhConferenceMenuItemModel
    {
        public int ConferenceMenuItemID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;
        public bool Saved { get; set; }
    }
}
