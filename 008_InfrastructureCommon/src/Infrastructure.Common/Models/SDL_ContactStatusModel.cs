/*
 * Holds one contact status entry: a numeric ID, a name, an active flag and a Saved flag, with Name
 * starting empty rather than null.
 */
namespace Infrastructure.Common.Models
{
    public class SdlContactStatusModel
    {
        public int StatusID { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool IsActive { get; set; }
        public bool Saved { get; set; }
        public SdlContactStatusModel()
        { 
        }
    }
}
