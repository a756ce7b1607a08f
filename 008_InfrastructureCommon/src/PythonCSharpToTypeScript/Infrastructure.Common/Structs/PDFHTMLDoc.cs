/*
 * Pairs a document ID with its name.
 */
namespace Infrastructure.Common.Structs
{
    public struct PDFHTMLDoc
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
