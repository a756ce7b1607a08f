/*
 * Builds the XML sent to the ESD service to save a sale. GenerateInvoiceXElement turns an
 * EsdInvoice into a data element that holds numbered items, configuration and customer fields,
 * totals and payment splits. generateAuthorisationXElement builds the Auth element.
 * GenerateRequestXml puts the save-sale command code and description, then both elements, under
 * TransData and serialises the result without indentation. GenerateInvoiceXElement calls two
 * methods on the invoice before it reads any value, and it is public so callers can serialise the
 * data element on its own, as the signing code does.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using BelraBex.ESD.Tanzania.Models;

namespace BelraBex.ESD.Tanzania
{
    /// <summary>
    /// Class that handles all the Tanzania ESD specific XML generation for the ESD request body and send
    /// XML and the signature.
    /// </summary>
    internal static class EsdXmlMapping
    {
        /// <summary>
        /// Create an Invoice item xml representation from an EsdInvoice item model.
        /// </summary>
        public static XElement GenerateInvoiceXElement(EsdInvoice pInvoice)
        {
            // Both calls run before any amount is read, with reconciliation ahead of discount
            // allocation, so every item and total below is read after them; each call of this
            // method repeats them on the same invoice.
            pInvoice.ReconcileItemAmounts();
            pInvoice.AllocateDiscounts();

            // Money values are rounded to two places with midpoints away from zero and formatted
            // with F2 in the invariant culture, so 2.345 becomes "2.35", -2.345 becomes "-2.35"
            // and 7 becomes "7.00", with a dot whatever the machine culture. ID is the item's
            // one-based position, TAXCODE is the enum's integer value, and null strings become
            // empty elements.
            return new XElement(
                "data",
                new XElement(
                    "ITEMS",
                    pInvoice.Items.Select((item, index) =>
                        new XElement(
                            "ITEM",
                            new XElement("ID", index + 1),
                            new XElement("DESC", item.Description ?? ""),
                            new XElement("QTY", item.Quantity),
                            new XElement("TAXCODE", ((int)item.TaxCode).ToString()),
                            new XElement("PRICE", Math.Round(item.Price, 2, MidpointRounding.AwayFromZero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                            new XElement("AMT", Math.Round(item.Amount, 2, MidpointRounding.AwayFromZero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                            new XElement("itmdisc", Math.Round(item.AllocatedDiscount, 2, MidpointRounding.AwayFromZero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture))
                        )
                    )
                ),
                new XElement("Serial_num", pInvoice.Configuration.SerialNumber ?? ""),
                new XElement("TIN_num", pInvoice.Configuration.TIN ?? ""),
                new XElement("DocTin", pInvoice.Configuration.DocumentTIN ?? ""),
                new XElement("cusname", pInvoice.Configuration.CustomerName ?? ""),
                new XElement("custTIN", pInvoice.Configuration.CustomerTIN ?? ""),
                new XElement("custVRN", pInvoice.Configuration.CustomerVRN ?? ""),
                new XElement("permitNum", pInvoice.Configuration.PermitNumber ?? ""),
                new XElement("vatAmt", Math.Round(pInvoice.VATAmount, 2, MidpointRounding.AwayFromZero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("grossAmt", Math.Round(pInvoice.GrossAmount, 2, MidpointRounding.AwayFromZero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("CASH", Math.Round(pInvoice.CashAmount, 2, MidpointRounding.AwayFromZero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("CHEQUE", Math.Round(pInvoice.ChequeAmount, 2, MidpointRounding.AwayFromZero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("CCARD", Math.Round(pInvoice.CreditAmount, 2, MidpointRounding.AwayFromZero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("EMONEY", Math.Round(pInvoice.EMoneyAmount, 2, MidpointRounding.AwayFromZero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("INVOICE", Math.Round(pInvoice.Balance, 2, MidpointRounding.AwayFromZero).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)),
                new XElement("DateTime", pInvoice.Configuration.DateTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture))
            );
        }

        /// <summary>
        /// Create an Authorisation item xml representation from an EsdAuthorisation item model.
        /// </summary>
        private static XElement generateAuthorisationXElement(EsdAuthorisation pAuthorisation)
        {
            // Values are written as given, with no substitution for null, in the order username,
            // password, licence, signature.
            return new XElement("Auth",
                new XElement("username", pAuthorisation.Username),
                new XElement("password", pAuthorisation.Password),
                new XElement("licence", pAuthorisation.License),
                new XElement("signature", pAuthorisation.Signature)
            );
        }

        /// <summary>
        /// Creates the final ESD String request that is to be sent to the ESD API endpoint.
        /// </summary>
        public static string GenerateRequestXml(EsdInvoice pInvoice, EsdAuthorisation pAuthorisation)
        {
            // The data element comes before Auth, after command code 50 and its description, both
            // taken from SAVING_SALE_TRANSACTION.
            var xElement = new XElement("TransData",
                new XElement("Command_Code", EsdCommand.SAVING_SALE_TRANSACTION.Code.ToString()),
                new XElement("Command_Descr", EsdCommand.SAVING_SALE_TRANSACTION.Description),
                GenerateInvoiceXElement(pInvoice),
                generateAuthorisationXElement(pAuthorisation)
            );

            // DisableFormatting yields one line with no added whitespace, which is the same layout
            // used when the data element is serialised alone for the signature.
            return xElement.ToString(SaveOptions.DisableFormatting);
        }
    }
}
