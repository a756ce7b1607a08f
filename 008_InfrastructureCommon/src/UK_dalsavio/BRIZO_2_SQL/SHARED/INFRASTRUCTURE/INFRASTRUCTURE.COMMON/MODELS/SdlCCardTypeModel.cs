/*
 * Holds a card type's ID, name, active flag and Saved flag; IsActive starts false.
 */
namespace Infrastructure.Common.Models
{
    public class SdlCCardTypeModel
    {
        public int CCardTypeID { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool IsActive { get; set; }
        public bool Saved { get; set; }
    }
}
