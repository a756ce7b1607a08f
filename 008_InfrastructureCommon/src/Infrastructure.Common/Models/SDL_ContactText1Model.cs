/*
 * Holds one ContactText1 entry; a new instance starts with ID -1, an empty Name, IsActive true and
 * Saved false.
 */
namespace Infrastructure.Common.Models
{
    public class SdlContactText1Model
    {
        public int ContactText1ID { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public bool IsActive { get; set; } = true;
        public bool Saved { get; set; }
        public SdlContactText1Model()
        { 
        }
    }
}
