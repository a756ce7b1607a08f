/*
 * BDCOppCategory holds one category name in a public field, and its constructor does nothing.
 */
namespace Infrastructure.Common.Structs
{
    public class BDCOppCategory
    {
        public string CategoryName;

        public BDCOppCategory()
        {
            // Default constructor implementation
        }
    }
}
