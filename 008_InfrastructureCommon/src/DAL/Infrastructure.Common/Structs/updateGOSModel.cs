/*
 * Holds GOS HTML text, a document ID and an email-document flag.
 */
namespace Infrastructure.Common.Structs
{
    public struct updateGOSModel
    {
        public string GOSHTMLText { get; set; }

        public int GOSDocID { get; set; }

        public bool GOSEmailDocument { get; set; }
    }
}
