namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>A bordered, left-aligned cell of a document's transaction table (the short form the invoice lines use for dates, codes and names).</summary>
        private string getTableData(string pValue)
        {
            return getTableData(pValue, true, "left");
        }
    }
}
