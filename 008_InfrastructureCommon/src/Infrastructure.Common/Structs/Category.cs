/*
 * ResponseTypeModel pairs a success flag with an error message, and Categories pairs a category ID
 * with its name.
 */
namespace Infrastructure.Common.Structs
{
    public struct ResponseTypeModel
    {
        public string ErrorMsg { get; set; }
        public bool Success { get; set; }
    }

    public class Categories
    {
        #region properties

        public int CategoryID { get; set; }
        public string CategoryName { get; set; }

        #endregion properties
    }
}
