using Infrastructure.Common.Enums;
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// structure for saving buyer details, does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct POSSaveBuyerDetails
    {
        public int PosTabID { get; set; }
        public string Address { get; set; }
        public string LPO { get; set; }
        public int BuyerType { get; set; }
        public string RegName { get; set; }
        public string TaxAccName { get; set; }
        public string TPIN { get; set; }
        public int TPINSource { get; set; }
        public int InvoiceType { get; set; }
        public string ProjectName { get; set; }
        public string CertificateNumber { get; set; }
    }
}
