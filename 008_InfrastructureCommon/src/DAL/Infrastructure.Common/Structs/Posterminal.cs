/*
 * Value type carrying one POS terminal's configuration: rate name, terminal number, display
 * switches, printing options and invoice footers, cash drawer and payment device settings, theme,
 * scale port and the allowed table types.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct Posterminal
    {
        /// <summary>
        /// A default instance has every flag false, every number zero and every string and list
        /// null.
        /// </summary>
        public int RateNameID { get; set; }

        public int PosterminalID { get; set; }

        public string TerminalNo { get; set; }

        public bool ShowCategoryProductsOnly { get; set; }

        public bool ShowProductsPrice { get; set; }

        public bool ShowProductsCode { get; set; }

        public bool UseWordInvoice { get; set; }

        public bool AddTextMessageOnProcess { get; set; }

        public bool ForceCoversOnNewTable { get; set; }

        public bool CashDrawerExist { get; set; }

        public bool PermitDuplicateTables { get; set; }

        public bool ShowSeparator { get; set; }

        public bool DisableSales { get; set; }

        public bool ShowStock { get; set; }

        public string CombinedPrinter { get; set; }

        /// <summary>
        /// Layout and PosTheme are plain ints; the code that reads them decides what each number
        /// selects.
        /// </summary>
        public int Layout { get; set; }

        public bool DescendingOrder { get; set; }

        public bool UsePredefinedTables { get; set; }

        public int ChequeReplacementID { get; set; }

        public bool ExcludeResSystem { get; set; }

        public bool IgnorePrintWarnings { get; set; }

        public bool TableQuickClose { get; set; }

        public bool ShowGratuityInvoice { get; set; }

        public bool ShowSignatureInvoice { get; set; }

        public bool ShowGratuityProForma { get; set; }

        public bool ShowSignatureProForma { get; set; }

        public string FooterProForma { get; set; }

        public string FooterInvoice { get; set; }

        public bool EnablePlateControl { get; set; }

        public bool PrintRaw { get; set; }

        public bool PrintLocal { get; set; }

        public bool OpenCashDrawerAllPayments { get; set; }

        public int DefaultPaymentDeviceID { get; set; }

        public int PosTheme { get; set; }

        public bool TakeoutsRequireContactDetails { get; set; }

        public string ScalePort { get; set; }

        /// <summary>
        /// This is the only collection here, so copies of a terminal share one list.
        /// </summary>
        public List<int> TableTypeSelectionIDs { get; set; }
    }
}
