/*
 * Holds one GL code mapping: the account, its description and type, the default and reverse
 * accounts, and the accounting system, plus int keys for venue, product, levy, payment type,
 * expense type, category, subcategory and purchase items. With no constructor or initializers, a
 * new instance has null strings, zero keys, Created at DateTime.MinValue and InternalGUID at
 * Guid.Empty.
 */
using System;

namespace Infrastructure.Common.Models
{
    public class SdlGLCodeModel
    {
        public int GLCodeID { get; set; }

        public string GLAccount { get; set; }

        public string GLAccountDescription { get; set; }

        public string DefaultAccount { get; set; }

        public string ReverseAccount { get; set; }

        public bool GenerateReversal { get; set; }

        public string AccountingSystem { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// GLPastelID is a long and InternalGUID a Guid here, but both are strings in the web table
        /// row, so moving values between the two models needs a conversion.
        /// </summary>
        public long GLPastelID { get; set; }

        public Guid InternalGUID { get; set; }

        public int Purchase_ProductID { get; set; }

        public int VenueID { get; set; }

        public int ProductID { get; set; }

        public int LevyID { get; set; }

        public int PaymentTypeID { get; set; }

        public int ExpenseTypeID { get; set; }

        public string RCProdName { get; set; }

        public string RevCentreName { get; set; }

        public int PosRevenueID { get; set; }

        public bool IsNonAccom { get; set; }

        public int CategoryID { get; set; }

        public int Purchase_CategoryID { get; set; }

        public int Purchase_SubCategoryID { get; set; }

        public int SubCategoryID { get; set; }

        public string GLAccountType { get; set; }

        public int GLAccountTypeID { get; set; }

        public int RefundBankCtrlID { get; set; }
        
        public string RefundBankCtrl { get; set; }

        public bool Saved { get; set; }
    }
}
