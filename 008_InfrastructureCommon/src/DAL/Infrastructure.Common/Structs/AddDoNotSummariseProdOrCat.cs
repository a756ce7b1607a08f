/*
 * Value type carrying a name, a description and an integer ID together.
 */
namespace Infrastructure.Common.Structs
{
    public struct AddDoNotSummariseProdOrCat
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int ID { get; set; }
    }
}
