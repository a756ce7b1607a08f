/*
 * Pairs an ID with a description for a selection list.
 */
namespace Infrastructure.Common.Structs
{
    public struct SearchUserComboModel
    {
        public int ID { get; set; }
        public string Description { get; set; }
    }
}
