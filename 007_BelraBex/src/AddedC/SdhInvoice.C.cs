using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhInvoice
    {
        /// <summary>
        /// Marks the invoice as ESD printed with the device's verification code, invoice code and number (no fiscal code).
        /// </summary>
        public static Task<bool> UpdateESDConfirmation(int pInvoiceID, string pESDVerificationCode, string pESDInvoiceCode, string pESDInvoiceNumber)
        {
            return UpdateESDConfirmation(pInvoiceID, pESDVerificationCode, pESDInvoiceCode, pESDInvoiceNumber, string.Empty, false, 0);
        }

        /// <summary>
        /// ESD confirmation of an invoice, or of a credit note's transactions when pIsCreditNote.
        /// </summary>
        public static Task<bool> UpdateESDConfirmation(int pInvoiceID, string pESDVerificationCode, string pESDInvoiceCode, string pESDInvoiceNumber,
            string pFiscalCode, bool pIsCreditNote)
        {
            return UpdateESDConfirmation(pInvoiceID, pESDVerificationCode, pESDInvoiceCode, pESDInvoiceNumber, pFiscalCode, pIsCreditNote, 0);
        }

        /// <summary>
        /// ESD confirmation of an invoice with the fiscal code and the date the device signed it.
        /// </summary>
        public static Task<bool> UpdateESDConfirmation(int pInvoiceID, string pESDVerificationCode, string pESDInvoiceCode, string pESDInvoiceNumber,
            string pFiscalCode, string pESDInvoiceDate)
        {
            return UpdateESDConfirmation(pInvoiceID, pESDVerificationCode, pESDInvoiceCode, pESDInvoiceNumber, pFiscalCode, pESDInvoiceDate, false, 0);
        }
    }
}
