/*
 * Links a category, by name and ID, to a terminal.
 */
namespace Infrastructure.Common.Models
{
    public class OnlineOrderingCategorySelectedModel
    {

        public string Category { get; set; }
        public int CategoryID { get; set; }
        public int TerminalID { get; set; }
    }
}
