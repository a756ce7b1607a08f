/*
 * Holds one language entry; a new instance has ID 0, an empty Name, and IsActive and Saved false.
 */
namespace Infrastructure.Common.Models
{
    public class SdlLanguageModel
    {
        public int LanguageID { get; set; }

        public string Name { get; set; } = string.Empty;

        public bool IsActive { get; set; }

        public bool Saved { get; set; }
        public SdlLanguageModel() { }
    }
}
