/*
 * Pairs a product ID with its position index in a selection.
 */
namespace Infrastructure.Common.Structs
{
    public struct MultiSelectSequenceModel
    {
        public int ProductID { get; set; }
        public int Index { get; set; }
    }

}
