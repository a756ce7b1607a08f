/*
 * Names and describes one ESD category, carrying an integer CategoryType and a ProductTypeID.
 */
namespace Infrastructure.Common.Structs
{
    public struct ESDCategory
    {
        public string CategoryName { get; set; }
        public int CategoryType { get; set; }
        public int ProductTypeID { get; set; }
        public string CategoryDescription { get; set; }
    }
}
