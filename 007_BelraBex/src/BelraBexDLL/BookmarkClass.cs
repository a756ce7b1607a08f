/*
 * Declares a nested private struct pairing an integer ID with two decimal amounts.
 */
namespace BelraBex
{
    public partial class BookmarkClass
    {
        struct Levy
        {
            public int LevyID;
            public decimal Amount;
            public decimal LevyTax;
        }
    }

}
