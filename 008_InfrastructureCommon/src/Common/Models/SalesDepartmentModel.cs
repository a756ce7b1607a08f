/*
 * Describes a sales department with its location, printer and storage area; text starts empty, IDs
 * at -1, and IsActive starts true.
 */
namespace Infrastructure.Common.Models
{
    public class SalesDepartmentModel
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Location { get; set; } = string.Empty;
        public string Printer { get; set; } = string.Empty;
        public int SalesDepartmentID { get; set; } = -1;
        public int StorageAreaID { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public bool Saved { get; set; }
    }
}
