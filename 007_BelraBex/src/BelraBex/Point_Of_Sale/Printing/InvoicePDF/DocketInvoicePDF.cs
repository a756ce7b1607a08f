/*
 * Builds a narrow tax-invoice PDF for a point-of-sale tab and saves it under a Custom\Temp folder,
 * in a file named from the invoice number, reservation number and current time.
 * SaveDocketInvoiceePDF loads the reservation, contact and account and hands them to createPDF.
 * createPDF copies the grouped transaction rows into mTrans, opens a sharpPDF document, picks
 * fonts and calls addInvoiceTextESDFormat to lay out the venue header, invoice heading, tab
 * details, line items, totals and footer. All drawing shares static state: the document, the
 * current page and the mRow cursor, which counts down from 800 and forces a new page below 30.
 * Tables are drawn through addTable, which splits rows across pages and places separator lines
 * with drawTableLines. Because the state is static, one run must finish before the next one
 * starts.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;
using sharpPDF;
using sharpPDF.Enumerators;
using sharpPDF.Fonts;
using sharpPDF.Tables;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TCPClient;
using CurrencyCodes;

namespace BelraBex.Point_Of_Sale.Printing.InvoicePDF
{
    /// <summary>
    /// Static PDF builder for point-of-sale tax invoices. Every member is static, so the fields
    /// carry values from one invoice to the next until a run resets them.
    /// </summary>
    public class DocketInvoicePDF
    {
        #region Attributes

        /// <summary>
        /// Right-hand x limit in PDF points, used as the end of full-width separator lines.
        /// </summary>
        private static int mMaxRight = 570;
        /// <summary>
        /// Document being built, created in createPDF and set back to null after the file is
        /// written.
        /// </summary>
        private static pdfDocument mDoc = null;
        /// <summary>
        /// Page currently drawn on. createNewPage replaces it whenever the cursor runs out of room.
        /// </summary>
        private static pdfPage mPage = null;
        /// <summary>
        /// Vertical cursor in PDF points, measured from the bottom of the page. It starts at 800 on
        /// a new page, nextRow lowers it, removeRow raises it, and any value below 30 triggers a
        /// new page.
        /// </summary>
        private static int mRow;
        /// <summary>
        /// Regular font for body text: the Noto Sans TrueType file when the Fonts folder exists,
        /// otherwise built-in Times.
        /// </summary>
        private static pdfAbstractFont mFont;
        /// <summary>
        /// Bold font for labels and headings, chosen the same way as mFont.
        /// </summary>
        private static pdfAbstractFont mFontBold;
        /// <summary>
        /// When false, the price column stays empty and only labels are printed. createPDF sets it
        /// from the venue and reservation settings.
        /// </summary>
        private static bool mShowLocalRates = true;
        /// <summary>
        /// Foreign-price flag from the reservation. Only getTranHeader reads it.
        /// </summary>
        private static bool mShowForeignRates = true;
        /// <summary>
        /// Display rows printed on the invoice. createPDF points it at the same list object as
        /// mfilteredTran.
        /// </summary>
        private static List<sTransDispInfo> mTrans = new List<sTransDispInfo>();
        /// <summary>
        /// Display rows after the table-row levy adjustment in createPDF.
        /// </summary>
        private static List<sTransDispInfo> mfilteredTran = new List<sTransDispInfo>();
        /// <summary>
        /// Invoice number. It drives the invoice heading and the lookup of the stored invoice
        /// record.
        /// </summary>
        private static int mInvoiceID;
        /// <summary>
        /// Reservation used for price-visibility flags and the Total label. createPDF replaces it
        /// with a venue-only model when none is supplied.
        /// </summary>
        private static SdhReservationModel mRes = new SdhReservationModel();
        /// <summary>
        /// Document type of the current run. It selects the heading row, the template in getLayout
        /// and the banking and cancellation checks.
        /// </summary>
        private static Infrastructure.Common.Enums.HTMLDocType mHTMLDocType;
        /// <summary>
        /// Currency details of the reservation, read by the header and amount helpers when a second
        /// currency applies.
        /// </summary>
        private static ResExchangeCurrencyInfo mResCurrencyInfo = null;
        /// <summary>
        /// Column layout number. addInvoiceTextESDFormat sets it to 5; getAmountString and
        /// getTranHeader treat layout 3 specially.
        /// </summary>
        private static int mLayout = 0;
        /// <summary>
        /// Set to true when at least one display row carries non-zero levies.
        /// </summary>
        private static bool mLevyMoreThanZero = true;
        #endregion

        /// <summary>
        /// Pending horizontal separator for a table. It is drawn above the row with index Row,
        /// starting at x Start.
        /// </summary>
        private struct DrawLine
        {
            /// <summary>
            /// Zero-based index of the table row that the line sits above. drawTableLines shifts
            /// this index when the table is split across pages.
            /// </summary>
            public int Row;
            /// <summary>
            /// Left x of the line. The right end is fixed at 280 in drawTableLines.
            /// </summary>
            public int Start;
        }

        /// <summary>
        /// Total for one levy, collected for the levy rows in the summary block.
        /// </summary>
        private struct Levy
        {
            /// <summary>
            /// Levy identifier, matched against GarletorCache.Levies to find the printed name.
            /// </summary>
            public int LevyID;
            /// <summary>
            /// Net levy amount: levy amounts minus the tax on them, summed over the matching rows.
            /// </summary>
            public decimal Amount;
            /// <summary>
            /// Tax field of the levy; the shown code never fills it.
            /// </summary>
            public decimal LevyTax;
        }

        #region public

        /// <summary>
        /// Report folder with Custom\ appended. It is the base for the Temp output folder and for
        /// the logo file.
        /// </summary>
        private static string mPath = "";
        /// <summary>
        /// Entry point: builds and saves the invoice PDF for one point-of-sale tab. Reservation,
        /// contact and account are loaded only when pResID is positive; otherwise createPDF falls
        /// back to a venue-only reservation. Any exception is logged and swallowed, so callers get
        /// no signal that the file was not produced.
        /// </summary>
        public static async Task SaveDocketInvoiceePDF(string pReportPath,
                                               int pResID,
                                               int pInvoiceID,
                                               List<SdhTransactionModel> pTrans,
                                               int pPosTabID, string pTableName, int pActiveUserID, bool pDoSort = true, string pFooterMessage = "", string pRoomName = "")
        {
            // Without an invoice number nothing is created and no file is written.
            if (pInvoiceID <= 0)
            {
                return;
            }

            SdhReservationModel res = null;
            SdlContactModel contact = null;
            SdlAccountModel a = null;
            // Resets the shared row lists so that rows from an earlier invoice cannot appear in
            // this one.
            mTrans = new List<sTransDispInfo>();
            mfilteredTran = new List<sTransDispInfo>();
            // Expects pReportPath to end with a separator: "C:\Reports\" becomes
            // "C:\Reports\Custom\", and the PDF then goes under "C:\Reports\Custom\Temp\".
            pReportPath = mPath = pReportPath + @"Custom\";
            try
            {
                // With no reservation, res, contact and account stay null and createPDF decides
                // what to print from the venue alone.
                if (pResID > 0)
                {
                    res = await SdhReservation.Load(pResID);
                    contact = await SdlContact.Load(res.ContactID);
                    a = await GarletorAccount.Load(res.AgentID <= 0 ? res.AgentID : res.OtherAccID);
                }

                // This entry always requests the Invoice document type, which makes createPDF
                // adopt the loaded reservation.
                await createPDF(Infrastructure.Common.Enums.HTMLDocType.Invoice, pInvoiceID, res, pTrans, contact, a, pActiveUserID, pDoSort, pPosTabID, pTableName, pFooterMessage, pRoomName);

            }
            catch (Exception ex)
            {
                // Logged against venue -1, because no venue context is used at this level.
                CustomLogger.CreateLog(-1, LordaliaLogType.PrintError,
                    "Could not Create PDF Invoice", ex, false);
            }
        }

        /// <summary>
        /// Prepares the shared state and writes the PDF. It sets the reservation and the
        /// price-visibility flags, picks the contact, copies the layout rows into mTrans, builds
        /// the output path, creates the document and fonts, and delegates all drawing to
        /// addInvoiceTextESDFormat. Drawing errors are logged inside that call, so the file is
        /// still written with whatever was drawn before the failure. An exception here skips the
        /// write and leaves mDoc and mPage set.
        /// </summary>
        private static async Task createPDF(Infrastructure.Common.Enums.HTMLDocType pHTMLDocType,
                                        int pInvoiceID,
                                        SdhReservationModel pRes,
                                        List<SdhTransactionModel> pTrans,
                                        SdlContactModel pContact,
                                        SdlAccountModel pAccount,
                                        int pActiveUserID,
                                        bool pDoSort = true,
                                        int pPosTabID = -1,
                                        string pTableName = "",
                                        string pFooterMessage = "",
                                        string pRoomName = "")
        {

            try
            {
                // The venue's invoice header text is both the document title and the bold heading
                // printed on the page.
                string docName = GarletorCache.ActiveVenue.InvoiceHeader;
                // For casual document types, the static mRes from the previous run is kept instead
                // of being replaced with pRes.
                if (pHTMLDocType != Infrastructure.Common.Enums.HTMLDocType.CasualInvoice
                    && pHTMLDocType != Infrastructure.Common.Enums.HTMLDocType.CasualProforma)
                {
                    mRes = pRes;
                }

                // A reservation model holding only the venue id keeps the later property reads
                // working when there is no reservation.
                if (mRes == null)
                    mRes = new SdhReservationModel(GarletorCache.ActiveVenue.VenueID);

                // Local prices are hidden only when the venue uses foreign currency and the
                // reservation excludes local prices. If either condition is false, prices are
                // shown.
                mShowLocalRates = !GarletorCache.ActiveVenue.ActivateForeignCurrency || !mRes.ExcludeLocalPricePDF;
                mShowForeignRates = !mRes.ExcludeForeignPricePDF;

                // When an account is present, the printed contact is chosen by which reservation
                // account it matches: the payment contact when it is both the other account and
                // the agent, the booking contact when it is the other account, the payment contact
                // when it is the agent, and the account's default contact otherwise.
                if (pAccount != null && pAccount.AccountID > 0)
                {
                    // Placeholder contact; each branch that follows replaces it with a loaded
                    // contact.
                    if (pContact == null)
                        pContact = new SdlContactModel(GarletorCache.ActiveVenue.VenueID);
                    if (mRes.OtherAccID == pAccount.AccountID && mRes.OtherAccID == mRes.AgentID && mRes.PaymentContactID > 0)
                        pContact = await SdlContact.Load(mRes.PaymentContactID);
                    else if (mRes.OtherAccID == pAccount.AccountID)
                        pContact = await SdlContact.Load(mRes.BookedByContactID);
                    else if (mRes.AgentID == pAccount.AccountID)
                        pContact = await SdlContact.Load(mRes.PaymentContactID);
                    else
                        pContact = await SdlContact.Load(pAccount.DefaultContactID);
                }

                mInvoiceID = pInvoiceID;
                mHTMLDocType = pHTMLDocType;
                // Bundles the inputs for SdhTransactionLayout, which groups the raw transactions
                // into display rows. All transaction views are allowed.
                ESDInvoiceTransPostStruct structData = new ESDInvoiceTransPostStruct
                {
                    TransView = TransactionViewConsts.AllowAllViews,
                    Res = mRes,
                    Trans = pTrans,
                    DocType = pHTMLDocType,
                    DoSort = pDoSort
                };

                var layout = new SdhTransactionLayout(structData.TransView, structData.Res, structData.Trans, structData.DocType, structData.DoSort, false, false);
                // Display rows produced by the layout. These are the rows printed as line items
                // and payments.
                var data = layout.Transactions;
                sTransDispInfo item = new sTransDispInfo();
                if (data != null)
                {
                    foreach (sTransDispInfo d in data)
                    {
                        item = new sTransDispInfo();
                        // Rows whose name contains "Table (" have their positive levies removed
                        // from the amount. For example, amount 115 with levies 5 is listed as 110.
                        // Other rows are copied as they are.
                        if (d.mName.Contains("Table ("))
                        {
                            item = d;
                            if (d.mLevies > 0)
                            {
                                item.mAmount = d.mAmount - d.mLevies;
                            }
                            mfilteredTran.Add(item);
                        }
                        else
                        {
                            item = d;
                            mfilteredTran.Add(item);
                        }
                    }
                }
                // mTrans and mfilteredTran now refer to the same list object.
                mTrans = mfilteredTran;
                // The Temp folder is created on first use so that createPDF on the document does
                // not fail on a missing directory.
                string path = mPath + "Temp\\";
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);

                string invoiceNum = "";

                if (pInvoiceID > 0)
                {
                    // Example: invoice 42 gives the file name prefix "Tax Invoice-42".
                    invoiceNum = "Tax Invoice-" + pInvoiceID.ToString();
                }
                // File name pattern: prefix, optional reservation id, then day, month, year, hour,
                // minute and second without zero padding. A time of 9:05:07 contributes "9_5_7",
                // so two saves in the same second get the same name.
                path = path + invoiceNum + "_";
                if (mRes.ReservationID > 0)
                    path = path + mRes.ReservationID.ToString() + "_";
                path = path + DateTime.Now.Day.ToString() + "_";
                path = path + DateTime.Now.Month.ToString() + "_";
                path = path + DateTime.Now.Year.ToString() + "_";
                path = path + DateTime.Now.Hour.ToString() + "_";
                path = path + DateTime.Now.Minute.ToString() + "_";
                path = path + DateTime.Now.Second.ToString();
                path = path + ".pdf";
                // Creates the document titled with the venue header text.
                mDoc = new pdfDocument(docName, "Lordalia");

                // The first page must exist before any text is drawn. It also resets the cursor to
                // 800.
                createNewPage();

                // Fonts are looked up relative to the application base folder.
                string basePath = AppDomain.CurrentDomain.BaseDirectory;

                // In a local development the path to the bin folder is not equal to the path to the executing assembly
                if (Methods.IsLordaliaDevelopmentPC())
                {
                    // On a development machine the base path is cut back to the end of the "trunk"
                    // folder, where the Fonts folder is found.
                    basePath = basePath.Substring(0, basePath.IndexOf("trunk") + "trunk".Length);
                }

                var fontPath = basePath + @"\Fonts";

                // The TrueType Noto fonts are registered only if their files exist. Without the
                // folder, the built-in Times fonts are used.
                if (System.IO.Directory.Exists(fontPath))
                {
                    var regularFontPath = fontPath + @"\NotoSans-Regular.ttf";
                    var boldFontPath = fontPath + @"\NotoSans-Bold.ttf";
                    if (System.IO.File.Exists(regularFontPath))
                    {
                        // Registers the font under an internal name and then fetches the reference
                        // used for drawing.
                        mDoc.addTrueTypeFont(regularFontPath, "Regular_ttf");
                        mFont = mDoc.getFontReference("Regular_ttf");
                    }
                    if (System.IO.File.Exists(boldFontPath))
                    {
                        mDoc.addTrueTypeFont(boldFontPath, "Bold_ttf");
                        mFontBold = mDoc.getFontReference("Bold_ttf");
                    }
                }
                else
                {
                    mFont = mDoc.getFontReference(predefinedFont.times_regular);
                    mFontBold = mDoc.getFontReference(predefinedFont.times_bold);
                }
                // Draws the whole invoice. -1 is passed as the reservation id when there is no
                // reservation, which suppresses the Folio line.
                await addInvoiceTextESDFormat(docName, pPosTabID, pTableName, pFooterMessage, pRoomName, pRes?.ReservationID ?? -1, pActiveUserID);

                // Writes the file to the built path. The static document and page are then
                // released so the next run starts fresh.
                mDoc.createPDF(path);
                mPage = null;
                mDoc = null;


            }
            catch (Exception ex)
            {
                // Logged against the active venue. The caller's own catch does not see this
                // exception.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not createPDF for ESD: ", ex, false);
            }
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Moves the cursor up one standard row of 15 points, the reverse of nextRow().
        /// </summary>
        private static void removeRow()
        {
            removeRow(15);
        }
        /// <summary>
        /// Raises the cursor by pRowHeight. Because y grows upward, adding moves the text position
        /// back up the page.
        /// </summary>
        private static void removeRow(int pRowHeight)
        {
            mRow = mRow + pRowHeight;
        }
        /// <summary>
        /// Moves the cursor down one standard row of 15 points.
        /// </summary>
        private static int nextRow()
        {
            return nextRow(15);
        }
        /// <summary>
        /// Lowers the cursor and returns the new y. Example: from 500, nextRow(10) returns 490.
        /// </summary>
        private static int nextRow(int pRowHeight)
        {
            return mRow = mRow - pRowHeight;
        }
        /// <summary>
        /// Draws text in black at the current cursor.
        /// </summary>
        private static void addText(string pText, int pX, pdfAbstractFont pFont, int pFontSize)
        {
            addText(pText, pX, pFont, pFontSize, getPDFColor(Color.Black));
        }
        /// <summary>
        /// Draws text at x pX on the current row after stripping tabs and carriage returns.
        /// Multi-line text drops one font size per extra line, and each line first gets a page
        /// check. Example: "A\nB" at size 10 with mRow 500 puts A at 500 and B at 490, leaving mRow
        /// at 490. The cursor is not moved after the last line, so the caller must call nextRow.
        /// </summary>
        private static void addText(string pText, int pX, pdfAbstractFont pFont, int pFontSize, pdfColor pColor)
        {
            pText = pText.Replace("\t", "");
            pText = pText.Replace("\r", "").Trim();
            if (pText.Contains("\n"))
            {
                string[] splits = pText.Split('\n');
                for (int i = 0; i < splits.Length; i++)
                {
                    if (i > 0)
                        nextRow(pFontSize);
                    checkPage();
                    mPage.addText(splits[i], pX, mRow, pFont, pFontSize, pColor);
                }
            }
            else
            {
                checkPage();
                mPage.addText(pText, pX, mRow, pFont, pFontSize, pColor);
            }
        }

        /// <summary>
        /// Lays out the whole invoice on the current document, top to bottom, by moving the shared
        /// cursor. The order is a spacer, a logo or the venue details, the document name with
        /// invoice number and date, the tab details, then one table holding the line items,
        /// payments and expenses, and the totals. Totals come from running sums gathered while rows
        /// are added. Each section has its own catch that logs and returns, so a failure ends the
        /// layout at that point.
        /// </summary>
        private static async Task addInvoiceTextESDFormat(string pDocName,
                                                      int pPosTabID,
                                                      string pTableName,
                                                      string pFooterMessage,
                                                      string pRoomName,
                                                      int pResID,
                                                      int pActiveUserID)
        {
            // Left margin in points for every section.
            int left = 5;
            // Height of the empty spacer row at the top of the page.
            int rowHeight = 80;
            int textSize = 10;
            // Usable width taken from the page, so columns scale with the page size set in
            // createNewPage.
            int tableWidth = mPage.width;

            List<DrawLine> drawlines = new List<DrawLine>();

            bool first = true;
            bool chgAdded = false;
            // Running totals collected while item rows are added and later printed in the summary
            // block.
            decimal totlevy = 0;
            decimal totVat = 0;
            decimal totAmnt = 0;
            decimal totChange = 0;
            decimal salesExcl = 0;
            decimal expensesExcl = 0;
            decimal salesExpensesVat = 0;
            decimal payments = 0;
            int imageWidth = 0;
            int imageHeight = 0;
            // Width reserved for a price when sizing the description column.
            int priceWidth = 60;
            // Width of the right-aligned amount column.
            int totWidth = 70;

            try
            {
                // The tab's TableTypeID decides how the table name is reworded and whether room
                // and folio lines appear. Its close data decides the operator and the closed time.
                var posTable = await SdhPosTab.Load(pPosTabID);

                int tableColW = 195;

                if (!mShowLocalRates)
                {
                    tableColW = 130;
                }
                tableColW = mMaxRight - tableColW;

                try
                {
                    // Logo dimensions are set only when the venue has a logo and the logo file
                    // exists. getImageSize with zero inputs yields the default 130 by 540 box.
                    if (GarletorCache.ActiveVenue.LogoImageID > 0)
                    {
                        if (System.IO.File.Exists(mPath + "Temp\\Logo.bmp"))
                        {
                            getImageSize(ref imageHeight, ref imageWidth);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "Error setting logo for ESD Tax Invoice PDF: ", ex, false);
                    return;
                }

                // A single empty row 80 high is drawn as top padding. addTable lowers the cursor
                // once per row and once more, so on a fresh page mRow falls from 800 to 640.
                pdfTable myTable = newTable();
                pdfTableRow myRow;

                myRow = myTable.createRow();
                myRow.rowHeight = rowHeight;
                myTable.addRow(myRow);
                addTable(myTable, left);

                //creating venue details and logo top left
                //*****************
                var all = GarletorCache.Taxes;
                string defaultTaxName = "";
                foreach (var t in all)
                {
                    if (t.mIsActive && t.mName != null)
                    {
                        defaultTaxName = t.mName;
                        break;
                    }
                }

                // Logo branch: the cursor moves down so the image fits above it. With the default
                // height of 130 it drops by 120, and a line is drawn under the image up to x 285.
                if (GarletorCache.ActiveVenue.LogoImageID > 0 && GarletorCache.ActiveVenue.ShowCustomHeader)
                {
                    mRow = mRow - (imageHeight - 10);
                    if (System.IO.File.Exists(mPath + "Temp\\Logo.bmp"))
                    {
                        // The logo is registered under the key "ex" and drawn from that reference.
                        mDoc.addImageReference(mPath + "Temp\\Logo.bmp", "ex");
                        mPage.addImage(mDoc.getImageReference("ex"), left + 5, mRow, imageHeight, imageWidth);
                        mPage.drawLine(left, mRow, 285, mRow);
                    }
                }
                else
                {
                    try
                    {
                        string adr = GarletorCache.ActiveVenue.AddressWorkAddress.Replace("\n", ", ").Trim().Replace("\r", "").Trim();
                        checkPage();
                        // The venue name is drawn as a wrapped paragraph 221 points wide at size
                        // 14. The two nextRow calls then leave 30 points below it.
                        mPage.addParagraph(GarletorCache.ActiveVenue.Name, left, mRow, mFontBold, 14, 14, 221);
                        nextRow();
                        nextRow();
                        // Two-column label and value table. Its 45 and 181 point columns together
                        // span the 226-point page width.
                        myTable = newTable();
                        myTable.tableHeader.addColumn(45, predefinedAlignment.left, predefinedVerticalAlignment.top);
                        myTable.tableHeader.addColumn(181, predefinedAlignment.left, predefinedVerticalAlignment.top);
                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        myRow[0].addText("Reg :", mFontBold, textSize);
                        myRow[1].addText(GarletorCache.ActiveVenue.CompanyRegNo, mFont, textSize);
                        myTable.addRow(myRow);
                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        myRow[0].addText(defaultTaxName + " :", mFontBold, textSize);
                        myRow[1].addText(GarletorCache.ActiveVenue.VATRegNo, mFont, textSize);
                        myTable.addRow(myRow);
                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        myRow[0].addText("Tel :", mFontBold, textSize);
                        myRow[1].addText(GarletorCache.ActiveVenue.TelBusiness, mFont, textSize);
                        myTable.addRow(myRow);
                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        myRow[0].addText("Email :", mFontBold, textSize);
                        // The email address is printed in blue.
                        myRow[1].addText(GarletorCache.ActiveVenue.EmailManager, mFont, textSize, getPDFColor(Color.Blue));
                        myTable.addRow(myRow);
                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        myRow[0].addText("Postal :", mFontBold, textSize);
                        myRow[1].addText(GarletorCache.ActiveVenue.AddressPostalAddress, mFont, textSize);
                        myTable.addRow(myRow);
                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        myRow[0].addText("", mFontBold, textSize);
                        myRow[1].addText(GarletorCache.ActiveVenue.AddressPostalCity, mFont, textSize);
                        myTable.addRow(myRow);
                        addTable(myTable, left);
                        // A separator up to x 221 closes the venue block, with one standard row of
                        // space on each side.
                        nextRow();
                        mPage.drawLine(left, mRow, 221, mRow);
                        nextRow();
                    }
                    catch (Exception ex)
                    {
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "Error setting venue details for ESD Tax Invoice PDF: ", ex, false);
                        return;
                    }
                }

                //*****************
                //end addressdetails

                left = 5;
                // Single-column table for the document name and invoice number. It is placed 67
                // points further right than the margin, at x 72.
                myTable = newTable();
                //createing invoice number and document name
                //***************
                myTable.tableHeader.addColumn(tableWidth - 25, predefinedAlignment.left, predefinedVerticalAlignment.top);
                myRow = myTable.createRow();
                myRow.rowHeight = 15;
                myRow[0].addText(pDocName, mFontBold, 12);
                myTable.addRow(myRow);

                SdhInvoiceModel invoice = null;

                if (mInvoiceID > 0)
                    invoice = await SdhInvoice.LoadInvoice1(mInvoiceID);

                // The invoice number line appears only for invoice document types and only when
                // the invoice record loads. A positive print count adds "Copy - ", as in "Copy -
                // Invoice No. 42".
                if (invoice != null && (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Invoice
                    || mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.CasualInvoice))
                {
                    myRow = myTable.createRow();
                    myRow.rowHeight = 15;
                    int tmpPrintCount = invoice.PrintCount;
                    myRow[0].addText((tmpPrintCount > 0 ? "Copy - " : "") + "Invoice No. " + mInvoiceID.ToString(), mFontBold, textSize);
                    myTable.addRow(myRow);
                }

                addTable(myTable, left + 67);

                if (invoice != null)
                {
                    var time = invoice.IssueDate;

                    // Issue date in long form, such as "Friday 07 June 2024 14:05:09" in this
                    // pattern, printed bold at the left margin.
                    addText(time.ToString("dddd dd MMMM yyyy HH:mm:ss"), left, mFontBold, textSize);
                    nextRow();
                }
                //***************
                //end invoice number and document name


                //creating table details
                //***************
                myTable = newTable();

                // Tab details table, one column 200 points wide.
                myTable.tableHeader.addColumn(200, predefinedAlignment.left, predefinedVerticalAlignment.top);
                myRow = myTable.createRow();
                myRow.rowHeight = 15;

                // Take-out tabs: the "Table :" prefix is removed, a colon is added after "Take
                // Out", and everything from the last "Covers" is cut. "Table : Take Out 12 Covers
                // 2" becomes "Take Out : 12 ".
                if (posTable.TableTypeID == 3)
                {
                    pTableName = pTableName.Replace("Table :", "").Replace("Take Out", "Take Out :").Trim();
                    if (pTableName.Contains("Covers"))
                    {
                        pTableName = pTableName.Substring(0, pTableName.LastIndexOf("Covers"));
                    }
                }
                else if (posTable.TableTypeID == 2)
                {
                    pTableName = pTableName.Replace("Table :", "").Replace("Sale", "Sale :").Trim();
                    if (pTableName.Contains("Covers"))
                    {
                        pTableName = pTableName.Substring(0, pTableName.LastIndexOf("Covers"));
                    }
                }
                else if (posTable.TableTypeID == 4)
                {
                    pTableName = pTableName.Replace("Table :", "").Replace("Delivery", "Delivery :").Trim();
                    if (pTableName.Contains(","))
                    {
                        pTableName = pTableName.Substring(0, pTableName.IndexOf(","));
                    }
                    else if (pTableName.Contains("Covers"))
                    {
                        pTableName = pTableName.Substring(0, pTableName.LastIndexOf("Covers"));
                    }
                }
                else
                {
                    // All other table types replace "Table" with "Sit Down" and keep the covers
                    // text.
                    pTableName = pTableName.Replace("Table", "Sit Down").Trim();
                }

                myRow[0].addText(pTableName, mFont, textSize);

                myTable.addRow(myRow);

                // Room and folio lines are printed only for table type 1, and each only when its
                // value is present.
                if (posTable.TableTypeID == 1)
                {
                    if (!string.IsNullOrEmpty(pRoomName))
                    {
                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;
                        myRow[0].addText("Room : " + pRoomName, mFont, textSize);
                        myTable.addRow(myRow);
                    }

                    if (pResID > 0)
                    {
                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;
                        myRow[0].addText("Folio : " + pResID.ToString(), mFont, textSize);
                        myTable.addRow(myRow);
                    }
                }


                myRow = myTable.createRow();
                myRow.rowHeight = 15;
                DateTime closedDate = DateTime.MinValue;
                int userID = -1;

                // The closing user is named when the tab records one and is closed or already
                // invoiced, and only then is closedDate filled. An open tab without a closing user
                // names the active user. If no user is found, the row is still added, blank.
                if (posTable.Closed_UserID > -1 && (posTable.Closed || mInvoiceID > 0))
                {
                    userID = posTable.Closed_UserID;
                    closedDate = posTable.Closed_Date;
                    SdlUserModel user = GarletorCache.Users.FirstOrDefault(U => U.UserID == userID);

                    if (user != null)
                    {
                        myRow[0].addText("Operator : " + user.Firstname + " " + user.Lastname, mFont, textSize);
                    }
                }
                else if (!posTable.Closed)
                {
                    SdlUserModel user = GarletorCache.Users.FirstOrDefault(U => U.UserID == pActiveUserID);
                    if (user != null)
                    {
                        myRow[0].addText("Operator : " + user.Firstname + " " + user.Lastname, mFont, textSize);
                    }
                }

                myTable.addRow(myRow);

                myRow = myTable.createRow();
                myRow.rowHeight = 15;
                myRow[0].addText("Opened On : " + posTable.DateCreated.ToString("ddd dd/MM/yyyy HH:mm:ss"), mFont, textSize);
                myTable.addRow(myRow);


                myRow = myTable.createRow();
                myRow.rowHeight = 15;
                // The Closed On row is added even when empty, so the block keeps the same height
                // for open tabs.
                if (!closedDate.Equals(DateTime.MinValue))
                {
                    myRow[0].addText("Closed On : " + closedDate.ToString("ddd dd/MM/yyyy HH:mm:ss"), mFont, textSize);
                }
                myTable.addRow(myRow);
                addTable(myTable, left);
                //***************
                //end table details

                //set transaction table details
                //***************
                try
                {
                    myTable = newTable();
                    // Layout 5 makes getAmountString take the venue-symbol path rather than the
                    // currency-code path used by layout 3.
                    mLayout = 5;

                    // Without rows, only the column header is printed, with a wider 50-point
                    // quantity column.
                    if (mTrans == null)
                    {
                        int dualCurrWidth = tableWidth - (15 + priceWidth + totWidth);
                        myTable.tableHeader.addColumn(50, predefinedAlignment.left, predefinedVerticalAlignment.top);
                        myTable.tableHeader.addColumn(dualCurrWidth, predefinedAlignment.left, predefinedVerticalAlignment.top);
                        myTable.tableHeader.addColumn(totWidth, predefinedAlignment.right, predefinedVerticalAlignment.top);

                        myTable.addRow(getTranHeaderESDFormat(myTable));
                    }
                    else
                    {
                        // The scan stops at the first row with non-zero levies, leaving the flag
                        // true. If no row has any, the flag stays false.
                        mLevyMoreThanZero = false;
                        foreach (var tis in mTrans)
                        {
                            mLevyMoreThanZero = tis.mLevies != 0;
                            if (mLevyMoreThanZero)
                                break;
                        }

                        // For a 226-point page, the description column is 226 - (15 + 60 + 70) =
                        // 81 points. The three columns are then 25, 81 and 70 points wide.
                        int dualCurrWidth1 = tableWidth - (15 + priceWidth + totWidth);
                        myTable.tableHeader.addColumn(25, predefinedAlignment.left, predefinedVerticalAlignment.top);
                        myTable.tableHeader.addColumn(dualCurrWidth1, predefinedAlignment.left, predefinedVerticalAlignment.top);
                        myTable.tableHeader.addColumn(totWidth, predefinedAlignment.right, predefinedVerticalAlignment.top);

                        myTable.addRow(getTranHeaderESDFormat(myTable));

                        // The first pass prints product rows only, so all products come before
                        // payments and expenses.
                        foreach (var t in mTrans)
                        {
                            if (t.mProductID > 0)
                            {
                                myRow = myTable.createRow();
                                myRow.rowHeight = 15;
                                myRow[0].addText(t.mQuantity.ToString(), mFont, textSize);
                                string text = t.mDescription.Replace("\n", "").Replace("\r", "");
                                // With local prices hidden, any " @ <currency symbol>" price
                                // suffix is cut from the description. "Burger @ $5.00" is printed
                                // as "Burger".
                                if (!mShowLocalRates && t.mDescription.Contains(" @ " + GarletorCache.ActiveVenue.CurrencySymbol))
                                {
                                    text = t.mDescription.Substring(0, t.mDescription.IndexOf(" @ " + GarletorCache.ActiveVenue.CurrencySymbol));
                                }
                                myRow[1].addText(text, mFont, textSize);
                                if (mShowLocalRates)
                                {
                                    myRow[2].addText(getAmountString(t.mAmount), mFont, textSize);
                                }
                                myTable.addRow(myRow);

                                // Sales, tax and levy sums for the summary are accumulated per
                                // product row.
                                salesExcl = salesExcl + t.mAmount - t.mLevies - (t.mTax - t.mLevyTaxes - t.mLevyTaxes);
                                totVat = totVat + t.mTax - t.mLevyTaxes;
                                totlevy = totlevy + t.mLevies - t.mLevyTaxes;

                                // Records that at least one product row was printed, so a blank
                                // spacer row goes in before the first payment or expense.
                                chgAdded = true;
                            }
                        }

                        // The second pass prints payment and expense rows beneath the products.
                        foreach (var t in mTrans)
                        {
                            if (t.mPaymentTypeID > 0 || t.mExpenseTypeID > 0)
                            {
                                if (chgAdded)
                                {
                                    // The spacer is added only once, before the first payment or
                                    // expense.
                                    if (first)
                                    {
                                        first = false;
                                        myRow = myTable.createRow();
                                        myRow.rowHeight = 15;
                                        myTable.addRow(myRow);
                                    }
                                }

                                myRow = myTable.createRow();
                                myRow.rowHeight = 15;

                                // Payments add their full amount to the payments total. Expenses
                                // split into an ex-tax part and a tax part for the summary.
                                if (t.mPaymentTypeID > 0)
                                {
                                    payments = payments + t.mAmount;
                                    myRow[0].addText(t.mQuantity.ToString(), mFont, textSize);
                                }
                                else
                                {
                                    expensesExcl = expensesExcl + t.mAmount - t.mTax;
                                    salesExpensesVat = salesExpensesVat + t.mTax;
                                    myRow[0].addText(t.mQuantity.ToString(), mFont, textSize);
                                }

                                myRow[1].addText(t.mDescription, mFont, textSize);
                                if (mShowLocalRates)
                                {
                                    myRow[2].addText(getAmountString(t.mAmount), mFont, textSize);
                                }
                                myTable.addRow(myRow);

                                totAmnt = totAmnt + t.mAmount - t.mTax;
                                // Tax on payment and expense rows also goes into the printed tax
                                // total.
                                totVat = totVat + t.mTax;

                                // Cash change recorded on the underlying payment transactions is
                                // summed for the separate Change row.
                                foreach (SdhTransactionModel tr in t.mTransacts)
                                {
                                    if (tr.PaymentTypeID > 0 && tr.CashChangeAmount > 0)
                                    {
                                        totChange = totChange + tr.CashChangeAmount;
                                    }
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "Error setting transactions details for ESD Tax Invoice PDF: ", ex, false);
                    return;
                }

                //TABLE TOTALS LINES
                drawlines.Add(new DrawLine { Row = myTable.rowsCount, Start = 30 });
                // Row index where the totals start. addTable repeats the column header only when a
                // page break happens before this index.
                int startTotals = myTable.rowsCount;
                try
                {
                    drawlines.Add(new DrawLine { Row = myTable.rowsCount, Start = 30 });

                    int levyCount = 0;

                    // The summary block of sales, expenses, levies, tax, subtotal, payments and
                    // balance is printed only when the venue enables summaries.
                    if (GarletorCache.ActiveVenue.ShowSummary)
                    {
                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;

                        // With local prices hidden, each label moves into the amount column and no
                        // figure is printed.
                        if (mShowLocalRates)
                        {
                            myRow[1].addText("Sales Excl", mFontBold, textSize);
                            myRow[2].addText(getAmountString(salesExcl), mFontBold, textSize);
                        }
                        else
                        {
                            myRow[2].addText("Sales Excl", mFontBold, textSize);
                        }
                        myTable.addRow(myRow);

                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;

                        if (mShowLocalRates)
                        {
                            myRow[1].addText("Expenses", mFontBold, textSize);
                            myRow[2].addText(getAmountString(expensesExcl), mFontBold, textSize);
                        }
                        else
                        {
                            myRow[2].addText("Expenses", mFontBold, textSize);
                        }
                        myTable.addRow(myRow);

                        try
                        {
                            if (mTrans != null)
                            {
                                List<Levy> new_Levies = new List<Levy>();
                                List<int> levyIds = new List<int>();

                                List<Levy> invoiceSummaryLevies = new List<Levy>();
                                List<int> levyIdsInvoiceSummary = new List<int>();

                                var levs = GarletorCache.Levies;

                                // Standard-summary source: for each levy id, the first display row
                                // carrying it (ignoring "Table (" rows) sets its amount to the
                                // row's levies minus levy tax. Later rows with the same id are
                                // skipped, and only positive amounts are kept.
                                if (GarletorCache.ActiveVenue.InvoiceStandardSummary)
                                {
                                    foreach (var t in mTrans)
                                    {
                                        if (!string.IsNullOrEmpty(t.mLevyIDs == null ? "" : t.mLevyIDs.ToString()) && !t.mName.Contains("Table ("))
                                        {
                                            foreach (int lId in t.mLevyIDs)
                                            {
                                                if (!levyIdsInvoiceSummary.Contains(lId))
                                                {
                                                    Levy _Levy = new Levy();
                                                    _Levy.LevyID = lId;
                                                    levyIdsInvoiceSummary.Add(lId);
                                                    _Levy.Amount = _Levy.Amount + t.mLevies;
                                                    _Levy.Amount = _Levy.Amount - t.mLevyTaxes;
                                                    if (_Levy.Amount > 0)
                                                        invoiceSummaryLevies.Add(_Levy);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Transaction source: for each distinct LevyID among the
                                // underlying transactions, Amount minus Tax1 is summed over every
                                // matching transaction in every row. For example, 10.00 with tax
                                // 1.30 plus 5.00 with tax 0.65 gives 13.05. Only positive totals
                                // are kept.
                                foreach (var t in mTrans)
                                {
                                    foreach (SdhTransactionModel tr in t.mTransacts)
                                    {
                                        if (tr.LevyID > 0 && !levyIds.Contains(tr.LevyID))
                                        {
                                            Levy _Levy = new Levy();
                                            _Levy.LevyID = tr.LevyID;
                                            levyIds.Add(tr.LevyID);
                                            foreach (var t1 in mTrans)
                                            {
                                                foreach (SdhTransactionModel tr1 in t1.mTransacts)
                                                {
                                                    if (tr1.LevyID == tr.LevyID)
                                                    {
                                                        _Levy.Amount = _Levy.Amount + tr1.Amount;
                                                        _Levy.Amount = _Levy.Amount - tr1.Tax1;
                                                    }
                                                }
                                            }
                                            if (_Levy.Amount > 0)
                                                new_Levies.Add(_Levy);
                                        }
                                    }
                                }


                                // When both sources found levies, they are combined into one list
                                // before printing. Otherwise whichever list is non-empty is
                                // printed as it is.
                                if (new_Levies.Count > 0 && invoiceSummaryLevies.Count > 0)
                                {
                                    var validList1 = invoiceSummaryLevies.Where(p => new_Levies.All(p2 => p2.LevyID == p.LevyID));
                                    var invalidList2 = invoiceSummaryLevies.Where(p => new_Levies.All(p2 => p2.LevyID != p.LevyID));
                                    var remainingList3 = new_Levies.Where(p => invoiceSummaryLevies.All(p2 => p2.LevyID != p.LevyID));
                                    List<Levy> final = new List<Levy>();
                                    if (invalidList2 != null)
                                        final.AddRange(invalidList2);
                                    if (remainingList3 != null)
                                        final.AddRange(remainingList3);
                                    foreach (var ln in new_Levies)
                                    {
                                        Levy _Levy = new Levy();
                                        foreach (var ln1 in validList1)
                                        {
                                            if (ln.LevyID == ln1.LevyID)
                                            {
                                                _Levy.LevyID = ln.LevyID;
                                                _Levy.Amount = ln1.Amount + ln.Amount;
                                            }
                                        }
                                        if (_Levy.Amount > 0)
                                        {
                                            final.Add(_Levy);
                                        }
                                    }
                                    foreach (var L in final)
                                    {
                                        if (L.Amount > 0)
                                        {
                                            levyCount = levyCount + 1;

                                            myRow = myTable.createRow();
                                            myRow.rowHeight = 15;
                                            // A levy id missing from the cached levy list gets no
                                            // row, although it is still counted in levyCount.
                                            if (levs.FindIndex(x => x.mLevyID == L.LevyID) > -1)
                                            {
                                                if (mShowLocalRates)
                                                {
                                                    myRow[1].addText(levs.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, textSize);
                                                    myRow[2].addText(getAmountString(L.Amount), mFontBold, textSize);
                                                }
                                                else
                                                {
                                                    myRow[2].addText(levs.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, textSize);
                                                }
                                                myTable.addRow(myRow);
                                            }
                                        }
                                    }


                                }
                                else if (new_Levies.Count > 0)
                                {
                                    foreach (var L in new_Levies)
                                    {
                                        if (L.Amount > 0)
                                        {
                                            levyCount = levyCount + 1;

                                            myRow = myTable.createRow();
                                            myRow.rowHeight = 15;
                                            if (levs.FindIndex(x => x.mLevyID == L.LevyID) > -1)
                                            {
                                                if (mShowLocalRates)
                                                {
                                                    myRow[1].addText(levs.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, textSize);
                                                    myRow[2].addText(getAmountString(L.Amount), mFontBold, textSize);
                                                }
                                                else
                                                {
                                                    myRow[2].addText(levs.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, textSize);
                                                }
                                                myTable.addRow(myRow);
                                            }
                                        }
                                    }
                                }
                                else if (invoiceSummaryLevies.Count > 0)
                                {
                                    foreach (var L in invoiceSummaryLevies)
                                    {
                                        if (L.Amount > 0)
                                        {
                                            levyCount = levyCount + 1;

                                            myRow = myTable.createRow();
                                            myRow.rowHeight = 15;
                                            if (levs.FindIndex(x => x.mLevyID == L.LevyID) > -1)
                                            {
                                                if (mShowLocalRates)
                                                {
                                                    myRow[1].addText(levs.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, textSize);
                                                    myRow[2].addText(getAmountString(L.Amount), mFontBold, textSize);
                                                }
                                                else
                                                {
                                                    myRow[2].addText(levs.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, textSize);
                                                }
                                                myTable.addRow(myRow);
                                            }
                                        }
                                    }
                                }

                            }


                        }
                        catch (Exception ex)
                        {
                            CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "Error setting LEVIES details for ESD Tax Invoice PDF: ", ex, false);
                            return;
                        }

                        // The tax row, labelled with the default tax name, appears only when the
                        // tax total is non-zero.
                        if (totVat != 0)
                        {

                            myRow = myTable.createRow();
                            myRow.rowHeight = 15;

                            if (mShowLocalRates)
                            {
                                myRow[1].addText(defaultTaxName, mFontBold, textSize);
                                myRow[2].addText(getAmountString(totVat, true), mFontBold, textSize);
                            }
                            else
                            {
                                myRow[2].addText(defaultTaxName, mFontBold, textSize);
                            }

                            myTable.addRow(myRow);
                        }
                        // Separator above the subtotal row.
                        drawlines.Add(new DrawLine { Row = myTable.rowsCount, Start = 30 });

                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;

                        if (mShowLocalRates)
                        {
                            // The label is "Total" when the reservation excludes either local or
                            // foreign prices, and "Sub - Total" otherwise. The figure is sales
                            // plus levies plus tax plus expenses.
                            myRow[1].addText((mRes.ExcludeLocalPricePDF || mRes.ExcludeForeignPricePDF ? "Total" : "Sub - Total"), mFontBold, textSize);
                            myRow[2].addText(getAmountString(salesExcl + totlevy + totVat + expensesExcl, true), mFontBold, textSize);
                        }
                        else
                        {
                            myRow[2].addText((mRes.ExcludeLocalPricePDF || mRes.ExcludeForeignPricePDF ? "Total" : "Sub - Total"), mFontBold, textSize);
                        }

                        myTable.addRow(myRow);

                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;

                        if (mShowLocalRates)
                        {
                            myRow[1].addText("Payments", mFontBold, textSize);
                            myRow[2].addText(getAmountString(payments), mFontBold, textSize);
                        }
                        else
                        {
                            myRow[2].addText("Payments", mFontBold, textSize);
                        }

                        myTable.addRow(myRow);

                        // Separator above the balance row.
                        drawlines.Add(new DrawLine { Row = myTable.rowsCount, Start = 30 });

                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;

                        if (mShowLocalRates)
                        {
                            myRow[1].addText("Balance", mFontBold, textSize);
                            // The balance is the subtotal sum with the payments total added to it.
                            myRow[2].addText(getAmountString(salesExcl + totVat + totlevy + payments + expensesExcl), mFontBold, textSize);
                        }
                        else
                        {
                            myRow[2].addText("Balance", mFontBold, textSize);
                        }

                        myTable.addRow(myRow);
                    }

                    // The Change row is printed whenever cash change was recorded, even when the
                    // summary is switched off.
                    if (totChange > 0)
                    {
                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;
                        myRow[0].addText("", mFontBold, textSize);
                        myRow[1].addText("Change", mFontBold, textSize);
                        myRow[2].addText(getAmountString(totChange), mFontBold, textSize);
                        myTable.addRow(myRow);
                    }

                    // Draws the item and totals table with its queued separators. The column
                    // header is repeated on later pages only while the break falls before the
                    // totals.
                    addTable(myTable, left, true, true, drawlines, startTotals);
                    if (!GarletorCache.ActiveVenue.ShowSummary)
                    {
                        // Create a line only if we are not showing a summary because if we are showing a summary it would have created the lines
                        mPage.drawLine(left, mRow + 28, mMaxRight, mRow + 28);
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "Error setting transactions totals details for ESD Tax Invoice PDF: ", ex, false);
                    return;
                }

                // Footer text is drawn as a 221-point-wide paragraph, with one text-size gap above
                // and below.
                if (!string.IsNullOrEmpty(pFooterMessage))
                {
                    nextRow(textSize);
                    mPage.addParagraph(pFooterMessage, left, mRow, mFont, textSize, 14, 221);
                    nextRow(textSize);

                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "Error building Tax Invoice for ESD PDF: ", ex, false);
            }
        }

        /// <summary>
        /// Builds the levy list from the same two sources as the summary block. It returns the
        /// transaction-level list when it has entries, otherwise the standard-summary list,
        /// otherwise an empty list. Unlike the summary block, it never merges the two.
        /// </summary>
        private static List<Levy> getLeviesForSummarySection()
        {
            List<Levy> new_Levies = new List<Levy>();
            List<Levy> invoiceSummaryLevies = new List<Levy>();
            Levy levy;
            if (GarletorCache.ActiveVenue.InvoiceStandardSummary)
            {
                Levy _Levy;
                List<int> levyIdsInvoiceSummary = new List<int>();
                foreach (var t in mTrans)
                {
                    if (!string.IsNullOrEmpty(t.mLevyIDs == null ? "" : t.mLevyIDs.ToString()) && !t.mName.Contains("Table ("))
                    {
                        foreach (int lId in t.mLevyIDs)
                        {
                            if (!levyIdsInvoiceSummary.Contains(lId))
                            {
                                _Levy = new Levy();
                                _Levy.LevyID = lId;
                                levyIdsInvoiceSummary.Add(lId);
                                _Levy.Amount += t.mLevies;
                                _Levy.Amount -= t.mLevyTaxes;
                                if (_Levy.Amount > 0)
                                {
                                    invoiceSummaryLevies.Add(_Levy);
                                }
                            }
                        }
                    }
                }
            }

            List<int> levyIds = new List<int>();
            foreach (var t in mTrans)
            {
                // Each distinct positive LevyID is totalled once across all rows. Later
                // occurrences are skipped through levyIds.
                foreach (int tr in t.mTransacts.Select(T => T.LevyID).ToList())
                {
                    if (tr > 0 && !levyIds.Contains(tr))
                    {
                        levy = new Levy();
                        levy.LevyID = tr;
                        levyIds.Add(tr);
                        foreach (var t1 in mTrans)
                        {
                            foreach (SdhTransactionModel tr1 in t1.mTransacts)
                            {
                                if (tr1.LevyID == tr)
                                {
                                    levy.Amount = levy.Amount + tr1.Amount;
                                    levy.Amount = levy.Amount - tr1.Tax1;
                                }
                            }
                        }
                        if (levy.Amount > 0)
                        {
                            new_Levies.Add(levy);
                        }
                    }
                }
            }

            if (new_Levies.Count > 0)
            {
                return new_Levies;
            }
            else if (invoiceSummaryLevies.Count > 0)
            {
                return invoiceSummaryLevies;
            }
            else
            {
                return new List<Levy>();
            }
        }

        /// <summary>
        /// Returns the template number for the current document type. Types without their own
        /// template fall back to the venue's InvoiceFormat.
        /// </summary>
        private static int getLayout()
        {
            int layout = GarletorCache.ActiveVenue.InvoiceFormat;
            if (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Proforma || mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.CasualProforma)
            {
                layout = GarletorCache.ActiveVenue.WordProformaTemplate;
            }
            else if (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.CasualInvoice || mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Invoice)
            {
                layout = GarletorCache.ActiveVenue.WordInvoiceTemplate;
            }
            else if (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Deposit)
            {
                layout = GarletorCache.ActiveVenue.WordDepositTemplate;
            }
            else if (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Quotation || mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.CasualQuotation)
            {
                layout = GarletorCache.ActiveVenue.WordQuotationTemplate;

            }
            else if (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.WaitList)
            {
                layout = GarletorCache.ActiveVenue.WordWaitlistTemplate;
            }
            return layout;
        }

        /// <summary>
        /// Fits the logo into a 540 by 130 box. A height other than 0 or 130 scales both sides by
        /// height/130, so 1000 by 260 becomes 500 by 130. A height of 0 or exactly 130 sets 540 by
        /// 130 whatever the width was, and any width over 540 is capped.
        /// </summary>
        private static void getImageSize(ref int height, ref int width)
        {
            int mWidth = 540;
            int mHeight = 130;
            if (height > 0 && height != mHeight)
            {
                double ratio = Convert.ToDouble(height) / Convert.ToDouble(mHeight);
                if (height > 0 && ratio > 0.0)
                {
                    height = (int)Convert.ToInt32(height / ratio);
                    width = (int)Convert.ToInt32(width / ratio);
                }
            }
            else
            {
                height = mHeight;
                width = mWidth;
            }

            if (width > mWidth)
                width = mWidth;
        }

        /// <summary>
        /// True when the venue enables banking details for the current document type.
        /// CasualProforma qualifies through either the ProForma or the CasualProforma flag.
        /// </summary>
        private static bool mayShowBankingDetails()
        {
            if ((mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Deposit && GarletorCache.ActiveVenue.DepositBanking) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Proforma && GarletorCache.ActiveVenue.ProFormaBanking) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.CasualProforma && GarletorCache.ActiveVenue.ProFormaBanking) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Quotation && GarletorCache.ActiveVenue.QuotationBanking) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Invoice && GarletorCache.ActiveVenue.InvoiceBanking) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.CasualInvoice && GarletorCache.ActiveVenue.CasualInvoiceBanking) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.CasualProforma && GarletorCache.ActiveVenue.CasualProformaBanking) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.DebtorProFormat && GarletorCache.ActiveVenue.DebtorProformaBanking) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.DebtorInvoice && GarletorCache.ActiveVenue.DebtorInvoiceBanking) ||
                mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.WaitList && GarletorCache.ActiveVenue.WaitlistBanking)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True when the venue enables the cancellation policy for the current document type.
        /// CasualProforma again qualifies through either of two flags.
        /// </summary>
        private static bool mayShowCancellationPolicy()
        {
            if ((mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Deposit && GarletorCache.ActiveVenue.DepositCancel) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Proforma && GarletorCache.ActiveVenue.ProFormaCancel) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.CasualProforma && GarletorCache.ActiveVenue.ProFormaCancel) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Quotation && GarletorCache.ActiveVenue.QuotationCancel) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.Invoice && GarletorCache.ActiveVenue.InvoiceCancel) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.CasualInvoice && GarletorCache.ActiveVenue.CasualInvoiceCancel) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.CasualProforma && GarletorCache.ActiveVenue.CasualProformaCancel) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.DebtorProFormat && GarletorCache.ActiveVenue.DebtorProformaCancel) ||
                (mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.DebtorInvoice && GarletorCache.ActiveVenue.DebtorInvoiceCancel) ||
                mHTMLDocType == Infrastructure.Common.Enums.HTMLDocType.WaitList && GarletorCache.ActiveVenue.WaitlistCancel)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Converts a System.Drawing colour to the sharpPDF colour with the same red, green and
        /// blue values.
        /// </summary>
        private static pdfColor getPDFColor(Color pColor)
        {
            return new pdfColor(pColor.R, pColor.G, pColor.B);
        }
        /// <summary>
        /// Starts a page and resets the cursor to 800 points. This is the only place where the
        /// cursor returns to the top.
        /// </summary>
        private static void createNewPage()
        {
            mRow = 800;
            mPage = mDoc.addPage(825, 226);
        }
        /// <summary>
        /// Creates a borderless table with no padding. Its header style uses the current mFont at
        /// size 8 and its row style uses Courier at size 8, so the fonts must be set before the
        /// call.
        /// </summary>
        private static pdfTable newTable()
        {
            return new pdfTable(mDoc, 0, getPDFColor(Color.White), 0, new pdfTableStyle(mFont, 8, getPDFColor(Color.Black), getPDFColor(Color.White)), new pdfTableStyle(mDoc.getFontReference(predefinedFont.courier), 8, getPDFColor(Color.Black), getPDFColor(Color.White)));
        }
        /// <summary>
        /// Builds the Qty, Description and Price (Incl.) column header for the three-column item
        /// table. The price heading appears only when local prices are shown. addTable reuses this
        /// row when the table continues on a new page.
        /// </summary>
        private static pdfTableRow getTranHeaderESDFormat(pdfTable pTable)
        {
            pdfTableRow myRow = pTable.createRow();
            try
            {
                myRow.rowHeight = 15;
                myRow[0].addText("Qty", mFontBold, 9);
                myRow[1].addText("Description", mFontBold, 9);
                if (mShowLocalRates)
                {
                    myRow[2].addText("Price (Incl.)", mFontBold, 9);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "Error getTranHeaderESDFormat details for ESD Tax Invoice PDF: ", ex, false);
            }

            return myRow;
        }

        /// <summary>
        /// Builds a dated column header whose cells depend on mLayout and the currency flags. It
        /// writes cells up to index 6, so the table needs at least seven columns. Layout 3 returns
        /// early with its own unit, price and line-total cells.
        /// </summary>
        private static pdfTableRow getTranHeader(pdfTable pTable)
        {
            pdfTableRow myRow = pTable.createRow();
            myRow.rowHeight = 15;
            myRow[0].addText("Date", mFontBold, 9);
            myRow[1].addText("Description", mFontBold, 9);
            if (mLayout == 3)
            {
                if (mRes.ExcludeLocalPricePDF || mRes.ExcludeForeignPricePDF)
                {
                    myRow[2].addText("Unit", mFontBold, 9);
                    myRow[3].addText("Price", mFontBold, 9);
                }
                else
                {
                    myRow[2].addText("Price", mFontBold, 9);
                }

                if (mShowLocalRates)
                {
                    myRow[5].addText("Line Total", mFontBold, 9);
                }

                if (mShowForeignRates && GarletorCache.ActiveVenue.ActivateForeignCurrency)
                {
                    if (!mShowLocalRates)
                    {
                        myRow[6].addText("Line Total", mFontBold, 9);
                    }
                    else
                    {
                        string cod = new CurrencyCodes.CurrencyCodes().GetCurrencyCode(mResCurrencyInfo.CurrencyNumber)?.Code ?? "";

                        myRow[6].addText(cod, mFontBold, 9);
                    }
                }

                return myRow;
            }
            if (mShowLocalRates)
            {
                if (mLayout == 1)
                {
                    myRow[2].addText("Price (Excl.)", mFontBold, 9);
                    myRow[3].addText(GarletorCache.ActiveVenue.LevyHeading + " (Excl.)", mFontBold, 9);
                    myRow[4].addText("VAT", mFontBold, 9);
                    myRow[5].addText("Total Price", mFontBold, 9);
                }
                else if (mLayout == 2)
                {
                    myRow[4].addText("Price (Excl.)", mFontBold, 9);
                    myRow[5].addText("Price (Incl.)", mFontBold, 9);
                }
                else if (mLayout == 5)
                {
                    myRow[5].addText("Price (Incl.)", mFontBold, 9);
                }
            }

            if (mShowForeignRates && GarletorCache.ActiveVenue.ActivateForeignCurrency)
            {
                string cod = new CurrencyCodes.CurrencyCodes().GetCurrencyCode(mResCurrencyInfo.CurrencyNumber)?.Code ?? "";

                myRow[6].addText(cod, mFontBold, 9);
            }

            return myRow;
        }
        /// <summary>
        /// Makes an empty table with the same border, padding, styles and column definitions as
        /// pTable. addTable uses it for each page's portion of the rows.
        /// </summary>
        private static pdfTable createTempTable(pdfTable pTable)
        {
            pdfTable temp = new pdfTable(mDoc, pTable.borderSize, pTable.borderColor, pTable.cellpadding, pTable.tableHeader.rowStyle, pTable.rowStyle);
            for (int c = 0; c < pTable.tableHeader.columnsCount; c++)
            {
                temp.tableHeader.addColumn(pTable.tableHeader[c].columnWidth, pTable.tableHeader[c].columnAlign, pTable.tableHeader[c].columnVerticalAlign);
            }
            return temp;
        }

        /// <summary>
        /// Draws a table at x pX with no separator lines and no repeated header.
        /// </summary>
        private static void addTable(pdfTable pTable, int pX)
        {
            addTable(pTable, pX, false, false, null);
        }
        /// <summary>
        /// Copies rows into page-sized pieces and draws each piece at the current cursor. When the
        /// next row would end below y 30, the current piece is drawn, its queued lines are placed,
        /// a new page starts, and the header row may be re-added. At the end the cursor drops by
        /// each row in the final piece plus one more row height. Example: three 15-point rows
        /// starting at 640 leave mRow at 580.
        /// </summary>
        private static void addTable(pdfTable pTable, int pX, bool addTableLines, bool pHasHeader, List<DrawLine> pDrawLines, int pStartTotals = -1)
        {
            pdfTable temp = createTempTable(pTable);
            int tempRow = mRow;
            bool addedLine = false;
            try
            {
                for (int i = 0; i < pTable.rowsCount; i++)
                {
                    // Check that we have the space to write the row
                    tempRow = tempRow - pTable[i].rowHeight;
                    // The limit of 30 matches the one in checkPage.
                    if (tempRow < 30)
                    {
                        temp.coordX = pX;
                        temp.coordY = mRow;
                        mPage.addTable(temp);
                        if (addTableLines)
                        {
                            // Lines that fall within this piece are drawn, and the rest are
                            // renumbered for the next piece. The header flag adds one to the
                            // renumbered rows when the next page starts with a repeated header.
                            pDrawLines = drawTableLines(pDrawLines, temp, pHasHeader && (pStartTotals <= 0 || pStartTotals > i));
                            mPage.drawLine(pX, mRow - 17, mMaxRight, mRow - 17);
                        }

                        //Start a new page
                        createNewPage();

                        // Reset the values
                        tempRow = mRow;
                        temp = createTempTable(pTable);
                        if (pHasHeader)
                        {
                            if (pStartTotals <= 0 || pStartTotals > i)
                            {
                                addedLine = true;
                                // The repeated header comes before the continuing rows on the new
                                // page.
                                temp.addRow(getTranHeaderESDFormat(temp));
                            }
                        }
                    }

                    // Add the row we are trying to draw to the table
                    temp.addRow(pTable[i]);
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "Error addTable details for ESD Tax Invoice PDF: ", ex, false);
            }

            temp.coordX = pX;
            temp.coordY = mRow;
            mPage.addTable(temp);
            if (addTableLines)
            {
                pDrawLines = drawTableLines(pDrawLines, temp, false);
                if (addedLine)
                {
                    // Underlines the repeated header on the final page, stopping at x 280.
                    mPage.drawLine(pX, mRow - 17, 280, mRow - 17);
                }
            }
            int rHeight = 0;
            for (int i = 0; i < temp.rowsCount; i++)
            {
                rHeight = temp[i].rowHeight;
                nextRow(rHeight);
            }
            // An extra gap the height of the last row separates this table from the next content.
            nextRow(rHeight);
        }

        /// <summary>
        /// Places queued separators on one drawn table piece and returns the same list. A line
        /// whose row index fits within the piece is drawn at the summed height of the rows above
        /// it, from Start to x 280, and is removed. Any other line has its index reduced by the
        /// piece's row count, plus one when a header will be repeated. Example: index 12 with an
        /// 8-row piece becomes 4, or 5 with a header.
        /// </summary>
        private static List<DrawLine> drawTableLines(List<DrawLine> pDrawLines, pdfTable pMyTable, bool pAddHeaderLine)
        {
            if (pDrawLines != null && pDrawLines.Count > 0)
            {
                try
                {
                    for (int p = 0; p < pDrawLines.Count; p++)
                    {
                        if (pDrawLines[p].Row <= pMyTable.rowsCount)
                        {
                            int hgt = 0;
                            for (int i = 0; i < pDrawLines[p].Row; i++)
                            {
                                // Summing the heights of the rows above the target index gives the
                                // distance down from the table top.
                                hgt += pMyTable[i].rowHeight;
                            }
                            mPage.drawLine(pDrawLines[p].Start, mRow - hgt, 280, mRow - hgt);

                            pDrawLines.Remove(pDrawLines[p]);
                            p--; // Step back because the current item was removed from the list
                        }
                        else
                        {
                            DrawLine pd = pDrawLines[p];
                            pd.Row = pd.Row - pMyTable.rowsCount;
                            if (pAddHeaderLine)
                            {
                                pd.Row += 1;
                            }
                            pDrawLines[p] = pd;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.General, "Error drawTableLines details for ESD Tax Invoice PDF: ", ex, false);
                }

            }

            return pDrawLines;
        }

        /// <summary>
        /// Starts a new page when the cursor is below y 30. addText calls it before each line.
        /// </summary>
        private static void checkPage()
        {
            if (mRow < 30)
            {
                createNewPage();
            }
        }

        /// <summary>
        /// Formats the amount with the "N" pattern under en-US rules: comma grouping and two
        /// decimals, so 1234.5 becomes "1,234.50" and -20 becomes "-20.00". The result contains
        /// only the number.
        /// </summary>
        private static string FormatToCurrencyString(decimal pInput, string pSymbol)
        {
            CultureInfo en_ZA = new CultureInfo("en-US");
            string result = pInput.ToString("N", en_ZA);
            return result;
        }

        /// <summary>
        /// Chooses a currency marker and formats the amount through FormatToCurrencyString. In
        /// layout 3, the ISO code of the venue currency is looked up when pIncludeSymbol is set,
        /// and the reservation's currency when pIsAltCurr is set. In other layouts, the venue
        /// symbol is used, replaced by the reservation's symbol for alternate-currency amounts.
        /// </summary>
        private static string getAmountString(decimal pAmount, bool pIncludeSymbol = false, bool pIsAltCurr = false)
        {
            string currSymb = "";
            try
            {
                if (mLayout == 3)
                {
                    if (pIncludeSymbol)
                    {
                        int currCode = GarletorCache.ActiveVenue.CurrencyNumber;
                        if (pIsAltCurr && mResCurrencyInfo != null && mResCurrencyInfo.CurrencyNumber >= 0)
                        {
                            currCode = mResCurrencyInfo.CurrencyNumber;
                        }
                        currSymb = new CurrencyCodes.CurrencyCodes().GetCurrencyCode(currCode).Code;
                    }
                }
                else
                {
                    currSymb = GarletorCache.ActiveVenue.CurrencySymbol;
                    if (pIsAltCurr && mResCurrencyInfo != null && !string.IsNullOrEmpty(mResCurrencyInfo.CurrencySymbol))
                    {
                        currSymb = mResCurrencyInfo.CurrencySymbol;
                    }
                }

                return FormatToCurrencyString(pAmount, currSymb);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
