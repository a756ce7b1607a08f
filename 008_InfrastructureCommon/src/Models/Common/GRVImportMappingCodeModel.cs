/*
 * Holds one editable row that ties an invoice item, given by ESDDeviceID, InvoiceNo and
 * ItemSequence, to a vendor product, a product, a pack quantity and a Saved flag.
 */
namespace Infrastructure.Common.Models
{
    public class GRVImportMappingCodeModel
    {
        #region Properties
        public int ESDDeviceID { get; set; }
        public string InvoiceNo { get; set; }
        public long ItemSequence { get; set; }
        public int VendorID { get; set; }
        public string VendorProduct { get; set; }
        public int ProductID { get; set; }
        public int QTYPack { get; set; }
        public bool Saved { get; set; }

        #endregion
    }
}
