namespace Infrastructure.Common.Constants
{
    /// <summary>
    /// Values passed as SQL parameters (@SqlFalse, @SqlTrue) for the bit columns
    /// </summary>
    public static class SdhConstVal
    {
        public const bool SqlFalse = false;
        public const bool SqlTrue = true;
    }

    public static class ConstClass
    {
        /// <summary>
        /// The layout of the transactions table of a printed document (BookmarkClass.mPDFLayout): the statement
        /// table is layout 0, the invoice (summary) table layout 3, as the other copies of BookmarkClass set them
        /// </summary>
        public enum PrintDocumentType
        {
            StatementTable = 0,
            InvoiceTable = 3,
        }
    }
}
