/*
 * Describes one point of sale terminal's settings as plain properties. The defaults let a new
 * instance be used without checks: identifiers start at -1, every list starts empty rather than
 * null, and the revenue group starts at 1. A new terminal is also active and shows gratuity and
 * signature lines on both invoices and pro formas until a caller changes that.
 */
using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhTerminalModel
    {
        public int ChequeReplacementID { get; set; } = -1;
        public int PosTerminalID { get; set; } = -1;
        /// <summary>
        /// Created with the object like the other lists here, so code reading a fresh terminal can
        /// enumerate it without a null check; only an explicit null assignment takes that away.
        /// </summary>
        public List<CategoryStoragePrinter> CategoryStoragePrinterList { get; set; } = new List<CategoryStoragePrinter>();
        public int VenueID { get; set; } = -1;
        public string TermName { get; set; } = string.Empty;
        public string TermNo { get; set; } = string.Empty;
        public int RevGroup { get; set; } = 1;
        public List<int> ProductTypes { get; set; } = new List<int>();
        public List<int> SalesDepartments { get; set; } = new List<int>();
        public bool IsActive { get; set; } = true;
        public string Printer { get; set; } = string.Empty;
        public bool PrintRaw { get; set; }
        public bool TableQuickClose { get; set; }
        public bool IgnorePrintWarnings { get; set; }
        public bool ShowGratuityInvoice { get; set; } = true;
        public bool ShowGratuityProForma { get; set; } = true;
        public bool ShowSignatureProForma { get; set; } = true;
        public bool ShowSignatureInvoice { get; set; } = true;
        public string FooterInvoice { get; set; } = string.Empty;
        public string FooterProForma { get; set; } = string.Empty;
        public int RateNameID { get; set; } = -1;
        public bool ExcludeResSystem { get; set; } = false;
        public List<int> TableTypeSelectionIDs { get; set; } = new List<int>();
        public int PosZapperSiteID { get; set; } = -1;
        public bool Saved { get; set; }
    }
}
