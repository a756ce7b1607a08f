/*
 * Describes one activity-log entry; Description starts as an empty string rather than null.
 */
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Models
{
    public class ActivityLogEntryModel
    {
        public string Description { get; set; } = string.Empty;

        public ActivityCategory Category { get; set; }

        public int Tag { get; set; }
    }
}
