/*
 * Places one category at a display position on a terminal. Every ID and DisplayIndex start at -1.
 */
namespace Infrastructure.Common.Models
{
    public class CategorySequenceModel
    {
        public int DisplaySequenceCategoryID { get; set; } = -1;
        public int TerminalID { get; set; } = -1;
        public int CategoryID { get; set; } = -1;
        public int DisplayIndex { get; set; } = -1;
        public bool Saved { get; set; }
    }
}
