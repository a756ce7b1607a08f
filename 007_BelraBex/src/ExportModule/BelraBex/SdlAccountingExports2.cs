/*
 * Declares nested value types and enums for the partial SdlAccountingExports class: a
 * communication choice, a pair linking an invoice to an export ID, a GL account mapping record,
 * payment methods, and a supplier line item carrying tax and amount fields.
 */
using System;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        enum CommunicationMethod
        {
            None,
            Print,
            Email,
            Both
        }

        struct InvDetail
        {
            public Int32 InvoiceID;
            public Int32 Pastel_ExportID;
        }

        public partial struct PastelMapping
        {
            public long Pastel_InternalID;
            public Guid? InternalGuid;
            public string GLAccount;
            public string GLAccountDescription;
            public Int32 PaymentTypeID;
            public Int32 ExpenseTypeID;
            public Int32 ProductID;
            public Int32 Purchase_ProductID;
            public Int32 LevyID;
            public Int32 CategoryID;
            public Int32 SubCategoryID;
            public Int32 Purchase_CategoryID;
            public Int32 Purchase_SubCategoryID;

            public Int32 PosRevenueID;
            public Int32 RefundBankCtrlID;
        }

        enum PaymentMethods
        {
            /// <summary>
            /// Numbering starts at 1, so Cash is 1, Cheque 2, CreditCard 3 and EFT 4. No member has
            /// the value 0, so a default instance matches none of them.
            /// </summary>
            Cash = 1,
            Cheque,
            CreditCard,
            EFT
        }

        struct SupplierItem
        {
            public string OrderNumber;
            public string GLAccount;
            public string GLDescription;
            public double TaxPerc;
            /// <summary>
            /// Amount and AmountExcl are decimal, while TaxPerc is a double.
            /// </summary>
            public decimal Amount;
            public decimal AmountExcl;
            public Guid? InternalGuid;
            public Int32 Pastel_InternalID;
            public System.Int32 TaxID;
            public System.String TaxInternalCode;
        }
    }
}
