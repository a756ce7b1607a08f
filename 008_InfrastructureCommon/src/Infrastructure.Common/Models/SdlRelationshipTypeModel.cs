/*
 * Stores a relationship type's ID, name, active flag and Saved flag; Name defaults to an empty
 * string.
 */
namespace Infrastructure.Common.Models
{
    public class SdlRelationshipTypeModel
    {
        public int RelationshipTypeID { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool Saved { get; set; }
    }
}
