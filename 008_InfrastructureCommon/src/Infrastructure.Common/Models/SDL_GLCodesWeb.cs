/*
 * Shapes GL code data for a web table: TableData holds one row struct per entry, and ComboItems
 * carries lists of codes and descriptions. Because each row is a struct stored in a List, the
 * indexer returns a copy. To change a row, read it out, change it and assign it back, since
 * TableData[i].Name = x does not compile.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdlGLCodesWebModel
    {
        public List<GLCodesTableRow> TableData { get; set; }

        public GLAccountCombos ComboItems { get; set; }

        public struct GLCodesTableRow
        {
            public string Name { get; set; }

            public string GLAccount { get; set; }

            public string GLAccountDescription { get; set; }

            public string GLAccountType { get; set; }

            public int GLAccountTypeID { get; set; }

            public string InternalGUID { get; set; }

            public string GLPastelID { get; set; }

            public string DefaultAccount { get; set; }

            public bool GenerateReversal { get; set; }

            public string ReverseAccount { get; set; }

            public int GLType { get; set; }

            public int ID { get; set; }

            public int RowFilter { get; set; }

            public string RevCentreName { get; set; }

            public int PosRevenueID { get; set; }

            public int CategoryID { get; set; }

            public int SubCategoryID { get; set; }
            
            public string ProductTypeName { get; set; }

            public int RefundBankCtrlID { get; set; }

            public string RefundBankCtrl { get; set; }
        }

        public struct XeroAccount
        {
            public string Name { get; set; }

            public string Code { get; set; }

            public string Type { get; set; }

            public string AccountID { get; set; }
        }

        public struct GLAccountCombos
        {
            /// <summary>
            /// Codes and Descriptions are separate lists. Nothing here keeps them the same length
            /// or in the same order, and a default GLAccountCombos has both set to null.
            /// </summary>
            public List<string> Codes { get; set; }

            public List<string> Descriptions { get; set; }
        }
    }
}
