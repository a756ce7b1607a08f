/*
 * Holds one ContactText2 entry; a new instance starts with ID -1, an empty Name, IsActive true and
 * Saved false.
 */
namespace Infrastructure.Common.Models
{
    public class SdlContactText2Model
    {
        public int ContactText2ID { get; set; } = -1;

        public string Name { get; set; } = string.Empty;

        public bool IsActive { get; set; } = true;

        public bool Saved { get; set; }
        public SdlContactText2Model()
        {
        }
    }
}
