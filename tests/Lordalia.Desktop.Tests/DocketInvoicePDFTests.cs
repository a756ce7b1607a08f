using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Infrastructure.Common.Models;
using POSPrintingQueue;
using Xunit;

namespace Lordalia.Desktop.Tests
{
    /// <summary>
    /// 009 POSPrintingQueue's DocketInvoicePDF, which the print queue calls for a docket with an invoice: lays out the tax
    /// invoice of a POS tab from the Lordalia API's data and writes it as a PDF under the reports folder.
    /// </summary>
    public class DocketInvoicePDFTests
    {
        [Fact]
        public void SaveDocketInvoiceePDF_writes_the_tax_invoice_of_the_tab()
        {
            string lReports = Path.Combine(Path.GetTempPath(), "hdesk-reports-" + Guid.NewGuid().ToString("N")) + "/";
            using (new LordaliaApiStandIn(7)
                .Answer("venue/GetActiveVenue", new { VenueID = 7, Name = "Lordalia Lodge", InvoiceHeader = "Tax Invoice", AddressWorkAddress = "1 Main Road" })
                .Answer("transactions/GetESDInvoicePDFLayoutTrans", new[] { new { mProductID = 50, mQuantity = 2, mName = "Espresso", mDescription = "Espresso", mAmount = 46m, mTax = 6m } })
                .Answer("PosTab/LoadPosTab", new { PosTabID = 31, TableTypeID = 1, Closed = true, Closed_UserID = 3 })
                .Answer("taxes/LoadAllTaxes", new[] { new { mTaxID = 1, mName = "VAT", mIsActive = true } })
                .Answer("invoices/LoadInvoice1", new { InvoiceID = 55, IssueDate = new DateTime(2026, 12, 10, 12, 0, 0) })
                .Answer("utils/GetUser", new { UserID = 3, Firstname = "Ann", Lastname = "Waiter" })
                .Answer("transactions/LoadAllLevies", new object[0]))
            {
                DocketInvoicePDF.SaveDocketInvoiceePDF(lReports, -1, 55, new List<SdhTransactionModel>(), 31, "Table 4", 3);
            }

            //the Windows path Custom\Temp\ is one name under Mono
            string lPDF = Directory.GetFiles(lReports, "*Tax Invoice-55_*.pdf", SearchOption.AllDirectories).Single();
            string lText = pageText(File.ReadAllBytes(lPDF));
            Directory.Delete(lReports, true);

            Assert.Contains("Invoice No. 55", lText);
            Assert.Contains("Operator : Ann Waiter", lText);
            Assert.Contains("Espresso", lText);
        }

        /// <summary>
        /// The PDF's compressed streams (zlib), inflated.
        /// </summary>
        private static string pageText(byte[] pPDF)
        {
            string lFile = Encoding.GetEncoding("ISO-8859-1").GetString(pPDF);
            StringBuilder lText = new StringBuilder();
            for (int lStart = lFile.IndexOf(">>\nstream\n"); lStart >= 0; lStart = lFile.IndexOf(">>\nstream\n", lStart + 1))
            {
                //after the 2 bytes of the zlib header
                int lData = lStart + ">>\nstream\n".Length + 2;
                using (DeflateStream lInflate = new DeflateStream(new MemoryStream(pPDF, lData, lFile.IndexOf("endstream", lData) - lData), CompressionMode.Decompress))
                {
                    try { lText.Append(new StreamReader(lInflate, Encoding.GetEncoding("ISO-8859-1")).ReadToEnd()); }
                    catch (InvalidDataException) { }
                }
            }
            return lText.ToString();
        }
    }
}
