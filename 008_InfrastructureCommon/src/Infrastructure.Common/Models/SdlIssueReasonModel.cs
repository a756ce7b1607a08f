/*
 * Holds an issue reason's ID, text, active flag and saved flag, with no defaults beyond those of
 * their types.
 */
namespace Infrastructure.Common.Models
{
    public class SdlIssueReasonModel
    {
        public int ReasonID { get; set; }

        public string Reason { get; set; }

        public bool IsActive { get; set; }

        public bool Saved { get; set; } = false;
    }
}
