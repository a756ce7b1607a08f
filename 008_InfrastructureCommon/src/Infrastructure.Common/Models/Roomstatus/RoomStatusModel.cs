/*
 * Carries one product's name, description and type, with its current status and the status's
 * foreground and background colours as strings. Nothing has a default: unset IDs read as 0 and
 * strings as null.
 */
namespace Infrastructure.Common.Models
{
    public class RoomStatusModel
    {
        public int ProductID { get; set; }

        public string ProductName { get; set; }

        public string ProductDescription { get; set; }

        public string ProductTypeName { get; set; }

        public string ProductTypeDescription { get; set; }

        public int ProductStatusID { get; set; }

        public string ProductStatusName { get; set; }

        public string ProductStatusForeColor { get; set; }

        public string ProductStatusBackColor { get; set; }
    }
}
