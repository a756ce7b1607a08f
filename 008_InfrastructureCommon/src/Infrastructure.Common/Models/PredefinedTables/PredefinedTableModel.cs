/*
 * Holds a predefined table's ID (-1 until assigned), its name, an active flag that is on by
 * default, and a saved flag.
 */
namespace Infrastructure.Common.Models
{
    public class PredefinedTableModel
    {
        public int TableID { get; set; } = -1;

        public string Name { get; set; } = string.Empty;

        public bool IsActive { get; set; } = true;

        public bool Saved { get; set; }
    }
}
