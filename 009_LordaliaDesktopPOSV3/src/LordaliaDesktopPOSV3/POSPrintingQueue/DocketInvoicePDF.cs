/*
 * Builds a narrow tax-invoice PDF for a point-of-sale tab with the sharpPDF library and writes it
 * to a timestamped file under a Custom\Temp folder beside the report path. SaveDocketInvoiceePDF
 * loads the reservation, contact and account, then calls createPDF. createPDF loads the venue,
 * fetches the display transactions into the static lists, opens the document and fonts, and calls
 * addInvoiceTextESDFormat. That method lays out the venue header, the title, the tab details, line
 * items, payments and totals. Drawing runs top-down through the static cursor mRow, and addTable
 * splits tables across pages. All build state lives in static fields that each save resets, so two
 * builds must never overlap.
 */
namespace POSPrintingQueue
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using sharpPDF;
    using sharpPDF.Enumerators;
    using sharpPDF.Fonts;
    using sharpPDF.Tables;
    using System.Linq;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;
    using Logging;
    using Legacy2API = JalvaVel.Legacy2API;

    using Infrastructure.Common.Enums;

    #endregion

    /// <summary>
    /// Stateless from the caller's view: only SaveDocketInvoiceePDF is public, and every other
    /// member reads or writes the shared static fields declared below.
    /// </summary>
    public class DocketInvoicePDF
    {
        #region Declarations

        /// <summary>
        /// Right-hand x used for the full-width rules drawn at page breaks and under the table when
        /// the summary is off. It is also the base of the description width computed at the start
        /// of addInvoiceTextESDFormat.
        /// </summary>
        private const int mMaxRight = 570;

        /// <summary>
        /// Vertical write position on the current page. nextRow subtracts from it as content is
        /// added, removeRow adds back, createNewPage resets it to 800, and checkPage and addTable
        /// start a new page once it would fall below 30.
        /// </summary>
        private static int mRow;
        /// <summary>
        /// Regular and bold faces for every cell and text call. createPDF sets them either from
        /// TrueType files in a Fonts folder or from the library's predefined faces. If that folder
        /// exists but one file is missing, the field keeps whatever an earlier save left in it.
        /// </summary>
        private static pdfAbstractFont mFont;
        private static pdfAbstractFont mFontBold;

        /// <summary>
        /// Venue loaded at the start of createPDF. Its VenueID tags every error log written after
        /// that point.
        /// </summary>
        private static SdlVenueInfoModel mActiveVenue = null;
        /// <summary>
        /// Document and current page being drawn. createNewPage replaces the page, and createPDF
        /// clears both after the file is written.
        /// </summary>
        private static pdfDocument mDoc = null;
        private static pdfPage mPage = null;
        /// <summary>
        /// Recomputed by createPDF from venue and reservation settings. When mShowLocalRates is
        /// false, amount cells stay blank and summary labels move into the amount column.
        /// </summary>
        private static bool mShowLocalRates = true;
        private static bool mShowForeignRates = true;

        /// <summary>
        /// Both lists are reset on every save. createPDF fills mfilteredTran and then points mTrans
        /// at that same list instance.
        /// </summary>
        private static List<sTransDispInfo> mTrans = new List<sTransDispInfo>();
        private static List<sTransDispInfo> mfilteredTran = new List<sTransDispInfo>();


        /// <summary>
        /// Reservation used for price-exclusion flags, the file name and the levy and total labels.
        /// For PROFORMA and INVOICE_CASUAL documents createPDF does not replace it, so it keeps its
        /// previous value. A null value is swapped for a blank model of the venue.
        /// </summary>
        private static SdhReservationModel mRes = new SdhReservationModel();
        /// <summary>
        /// Reservation currency data read by getTranHeader and getAmountString when a foreign code
        /// or alternative symbol is requested. getAmountString checks it for null first.
        /// </summary>
        private static ResExchangeCurrencyInfo mResCurrencyInfo = null;

        /// <summary>
        /// Layout number that getAmountString and getTranHeader branch on. addInvoiceTextESDFormat
        /// sets it to 5 before building the transaction table.
        /// </summary>
        private static int mLayout = 0;
        /// <summary>
        /// Set while the transaction table is built. It becomes true as soon as any display row has
        /// a non-zero levy total.
        /// </summary>
        private static bool mLevyMoreThanZero = true;
        /// <summary>
        /// Output root: the caller's report path with "Custom\\" appended. The Temp subfolder and
        /// the logo file path are built from it.
        /// </summary>
        private static string mPath = "";

        /// <summary>
        /// Horizontal rule to draw inside a table. Row is the index of the row the rule sits above,
        /// and Start is its left x. drawTableLines consumes these entries and shifts them down as a
        /// table is split across pages.
        /// </summary>
        struct DrawLine
        {
            public int Row, Start;
        }

        /// <summary>
        /// Net amount gathered for one levy id, used to build the levy rows of the totals summary.
        /// </summary>
        struct Levy
        {
            public int LevyID;
            public decimal Amount;
            public decimal LevyTax;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Public entry point. It returns without output for an invoice id of zero or less. Any
        /// exception is logged with venue -1, because the venue is not yet loaded, and is not
        /// rethrown, so the caller gets no signal of failure. pReportPath must already end with a
        /// path separator, since "Custom\\" is appended directly: "Reports\\" becomes
        /// "Reports\\Custom\\".
        /// </summary>
        public static void SaveDocketInvoiceePDF(string pReportPath, int pResID, int pInvoiceID, List<SdhTransactionModel> pTrans, int pPosTabID,
            string pTableName, int pActiveUserID, bool pDoSort = true, string pFooterMessage = "", string pRoomName = "")
        {           
            if (pInvoiceID <= 0) { return; }

            SdhReservationModel myRes = null;
            SdlContactModel myContact = null;
            SdlAccountModel myAccount = null;

            // Fresh lists each call so rows from a previous invoice never leak into this one.
            mTrans = new List<sTransDispInfo>();
            mfilteredTran = new List<sTransDispInfo>();

            mPath = pReportPath = pReportPath + "Custom\\";

            try
            {
                // Without a reservation id, myRes, myContact and myAccount stay null, and
                // createPDF then falls back to a blank reservation.
                if (pResID > 0)
                {
                    myRes = Legacy2API.GetReservation(pResID);
                    myContact = Legacy2API.LoadContact(myRes.ContactID);

                    // The agent account wins when set; otherwise the reservation's other account
                    // is used. For example, AgentID 0 and OtherAccID 12 loads account 12.
                    int uID = myRes.AgentID > 0 ? myRes.AgentID : myRes.OtherAccID;
                    myAccount = Legacy2API.GetAccount(uID);
                }

                // This entry always produces an INVOICE document type, so createPDF adopts the
                // reservation passed here.
                createPDF(HTMLDocType.INVOICE, pInvoiceID, myRes, pTrans, myContact, myAccount, pActiveUserID, pDoSort, pPosTabID, pTableName, pFooterMessage, pRoomName);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(-1, LordaliaLogType.PRINTING_ERROR, "Could not Create PDF Invoice", ex);
            }
        }

        #endregion

        #region TaxInvoice

        static int mInvoiceID;
        static HTMLDocType mHTMLDocType;

        #endregion

        #region createPDF

        /// <summary>
        /// Prepares the shared state, then writes the file. It picks the reservation and contact,
        /// turns the API's display rows into mTrans, builds the output path, opens the document
        /// with its first page and fonts, and delegates all layout to addInvoiceTextESDFormat. A
        /// return from inside the layout method still reaches mDoc.createPDF, so a partly built
        /// invoice is still saved. An exception raised here is logged and no file is written.
        /// </summary>
        private static void createPDF(HTMLDocType pHTMLDocType, int pInvoiceID, SdhReservationModel pRes, List<SdhTransactionModel> pTrans, 
            SdlContactModel pContact, SdlAccountModel pAccount, int pActiveUserID, bool pDoSort = true, int pPosTabID = -1, string pTableName = "", string pFooterMessage = "", string pRoomName = "")
        {
            try
            {
                mActiveVenue = Legacy2API.GetActiveVenue();
                // The venue's invoice header doubles as the document title and as the document
                // name printed at the top of the invoice.
                string venueShortName = mActiveVenue.InvoiceHeader;

                if (pHTMLDocType != HTMLDocType.PROFORMA && pHTMLDocType != HTMLDocType.INVOICE_CASUAL)
                {
                    mRes = pRes;
                }

                if (mRes == null)
                {
                    mRes = new SdhReservationModel(mActiveVenue.VenueID);
                }

                // Local prices are shown unless foreign currency is active and the reservation
                // excludes local prices. For example, ActivateForeignCurrency true with
                // ExcludeLocalPricePDF true gives false.
                mShowLocalRates = !mActiveVenue.ActivateForeignCurrency || !mRes.ExcludeLocalPricePDF;
                mShowForeignRates = !mRes.ExcludeForeignPricePDF;

                // Contact resolution for an account, checked in this order. An account that is
                // both the other account and the agent, with a payment contact set, uses the
                // payment contact. Otherwise the other account uses the booked-by contact, the
                // agent uses the payment contact, and any other account uses its default contact.
                if (pAccount != null && pAccount.AccountID > 0)
                {
                    // Load the contact...
                    if (pContact == null)
                    {
                        pContact = new SdlContactModel(mActiveVenue.VenueID);
                    }

                    if (mRes.OtherAccID == pAccount.AccountID && mRes.OtherAccID == mRes.AgentID && mRes.PaymentContactID > 0)
                    {
                        pContact = Legacy2API.LoadContact(mRes.PaymentContactID);
                    }
                    else if (mRes.OtherAccID == pAccount.AccountID)
                    {
                        pContact = Legacy2API.LoadContact(mRes.BookedByContactID);
                    }
                    else if (mRes.AgentID == pAccount.AccountID)
                    {
                        pContact = Legacy2API.LoadContact(mRes.PaymentContactID);
                    }
                    else
                    {
                        pContact = Legacy2API.LoadContact(pAccount.DefaultContactID);
                    }
                }

                // Stored statically because the layout and helper methods read the invoice id and
                // document type without parameters.
                mInvoiceID = pInvoiceID;
                mHTMLDocType = pHTMLDocType;

                // The API returns the rows already grouped and sorted for the ESD tax-invoice
                // view; pDoSort is passed through to it.
                List<sTransDispInfo> myTrans = Legacy2API.GetESDInvoicePDFLayoutTrans(new ESDInvoiceTransPostStruct
                {
                    TransView = TransactionViewConsts.ESD_TAXINVOICE,
                    Res = mRes,
                    Trans = pTrans,
                    DocType = pHTMLDocType,
                    DoSort = pDoSort
                });

                sTransDispInfo myTranInfo = new sTransDispInfo();

                if (myTrans != null)
                {
                    foreach (sTransDispInfo pTranInfo in myTrans)
                    {
                        myTranInfo = new sTransDispInfo();

                        // Rows whose name contains "Table (" show their amount without levies. For
                        // example, amount 115 with levies 5 is shown as 110.
                        if (pTranInfo.mName.Contains("Table ("))
                        {
                            myTranInfo = pTranInfo;

                            if (pTranInfo.mLevies > 0)
                            {
                                myTranInfo.mAmount = pTranInfo.mAmount - pTranInfo.mLevies;
                            }

                            mfilteredTran.Add(myTranInfo);
                        }
                        else
                        {
                            myTranInfo = pTranInfo;

                            mfilteredTran.Add(myTranInfo);
                        }
                    }
                }

                // From here on, mTrans and mfilteredTran are the same list.
                mTrans = mfilteredTran;


                // The PDF is written into Temp beneath the output root; CreateDirectory makes the
                // folder on first use.
                if (!Directory.Exists(mPath + "Temp\\"))
                {
                    Directory.CreateDirectory(mPath + "Temp\\");
                }

                // The name starts with "Tax Invoice-<id>_", adds "<reservation id>_" when one
                // exists, then day, month, year, hour, minute and second, unpadded and joined by
                // underscores. For example, invoice 42 and reservation 7 give "Tax Invoice-42_7_"
                // followed by the six time parts. Two saves of the same invoice within one second
                // therefore produce the same path.
                string myInvoiceNumberString = "";

                if (pInvoiceID > 0)
                {
                    myInvoiceNumberString = "Tax Invoice-" + pInvoiceID.ToString();
                }

                string myPDFPath = mPath + "Temp\\" + myInvoiceNumberString + "_";

                if (mRes.ReservationID > 0)
                {
                    myPDFPath = myPDFPath + mRes.ReservationID + "_";
                }

                myPDFPath = myPDFPath + DateTime.Now.Day + "_";
                myPDFPath = myPDFPath + DateTime.Now.Month + "_";
                myPDFPath = myPDFPath + DateTime.Now.Year + "_";
                myPDFPath = myPDFPath + DateTime.Now.Hour + "_";
                myPDFPath = myPDFPath + DateTime.Now.Minute + "_";
                myPDFPath = myPDFPath + DateTime.Now.Second;
                myPDFPath = myPDFPath + ".pdf";

                // The first argument becomes the PDF title.
                mDoc = new pdfDocument(venueShortName, "Lordalia");

                // The first page must exist before layout starts, because every drawing call
                // writes to mPage at mRow.
                createNewPage();

                string myBaseDir = AppDomain.CurrentDomain.BaseDirectory;
                // On a development machine, the base directory is cut back to the folder ending in
                // "trunk", so fonts resolve from the source tree rather than the build output.
                if (Methods.IsLordaliaDevelopmentPC())
                {
                    myBaseDir = myBaseDir.Substring(0, myBaseDir.IndexOf("trunk") + "trunk".Length);
                }
                string fontsPath = myBaseDir + @"\Fonts";
                // Each TrueType file is registered only if it exists. When the Fonts folder is
                // absent entirely, the library's predefined regular and bold faces are used
                // instead.
                if (Directory.Exists(fontsPath))
                {
                    string regularFontPath = fontsPath + @"\NotoSans-Regular.ttf";
                    string boldFontPath = fontsPath + @"\NotoSans-Bold.ttf";
                    if (File.Exists(regularFontPath))
                    {
                        mDoc.addTrueTypeFont(regularFontPath, "Regular_ttf");
                        mFont = mDoc.getFontReference("Regular_ttf");
                    }
                    if (File.Exists(boldFontPath))
                    {
                        mDoc.addTrueTypeFont(boldFontPath, "Bold_ttf");
                        mFontBold = mDoc.getFontReference("Bold_ttf");
                    }
                }
                else
                {
                    mFont = mDoc.getFontReference(predefinedFont.Arial);

                    mFontBold = mDoc.getFontReference(predefinedFont.Arial_Bold);
                }

                // The reservation id printed as the folio comes only from the caller's pRes, not
                // from the blank fallback in mRes, so it is -1 when none was given.
                addInvoiceTextESDFormat(venueShortName, pPosTabID, pTableName, pFooterMessage, pRoomName, pRes != null ? pRes.ReservationID : -1, pActiveUserID);
                
                // Serialises the document to disk, then drops the page and document so the next
                // save starts clean.
                mDoc.createPDF(myPDFPath);
                mPage = null;
                mDoc = null;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(mActiveVenue.VenueID, LordaliaLogType.APP_ERROR, "Could not createPDF for ESD: ", ex);
            }
        }

        #endregion

        #region removeRow

        /// <summary>
        /// Moves the cursor back up by the given height, 15 by default; this is the inverse of
        /// nextRow.
        /// </summary>
        private static void removeRow()
        {
            removeRow(15);
        }

        private static void removeRow(int pRowHeight)
        {
            mRow = mRow + pRowHeight;
        }

        #endregion

        #region nextRow

        /// <summary>
        /// Moves the cursor down by the given height, 15 by default, and returns the new position.
        /// </summary>
        private static int nextRow()
        {
            return nextRow(15);
        }

        private static int nextRow(int pRowHeight)
        {
            return mRow = mRow - pRowHeight;
        }

        #endregion

        #region addText

        /// <summary>
        /// Draws text in black at the current cursor.
        /// </summary>
        private static void addText(string pText, int pX, pdfAbstractFont pFont, int pFontSize)
        {
            addText(pText, pX, pFont, pFontSize, getPDFColor(System.Drawing.Color.Black));
        }

        /// <summary>
        /// Strips tabs and carriage returns and trims the text. Multi-line text is split on line
        /// feeds, and each line after the first moves the cursor down by the font size. The first
        /// line is drawn at the current mRow without moving it, so callers advance the cursor
        /// themselves afterwards. checkPage runs before every line, so long text can continue on a
        /// new page.
        /// </summary>
        private static void addText(string pText, int pX, pdfAbstractFont pFont, int pFontSize, pdfColor pColor)
        {
            pText = pText.Replace("\t", "");
            pText = pText.Replace("\r", "").Trim();

            if (pText.Contains("\n"))
            {
                string[] myLines = pText.Split('\n');

                for (int myIndex = 0; myIndex < myLines.Length; myIndex++)
                {
                    if (myIndex > 0)
                    {
                        nextRow(pFontSize);
                    }

                    checkPage();

                    mPage.addText(myLines[myIndex], pX, mRow, pFont, pFontSize, pColor);
                }
            }
            else
            {
                checkPage();

                mPage.addText(pText, pX, mRow, pFont, pFontSize, pColor);
            }
        }

        #endregion

        #region addInvoiceTextESDFormat

        /// <summary>
        /// Lays out the whole invoice in order: a blank spacer, the venue header, the title and
        /// invoice number, the tab details, the transaction table with its totals, and the footer.
        /// Amounts are accumulated while rows are added and only printed in the summary. Each major
        /// section catches its own errors, logs them and returns early. Whatever was already placed
        /// on the page is kept, because createPDF saves the document regardless.
        /// </summary>
        private static void addInvoiceTextESDFormat(string pDocName = "Tax Invoice", int pPosTabID = -1, string pTableName = "", string pFooterMessage = "", string pRoomName = "", int pResID = -1, int pActiveUserID = -1)
        {
            // myX is the left edge for every block. myRowHeight is the height of the blank spacer
            // row. myLevyHeight and myLevyWidth receive the logo's height and width from
            // getImageSize.
            int myX = 5;
            int myRowHeight = 80;
            int myFontSize = 10;
            // Width of the page as created by createNewPage; it is used for the column widths of
            // the transaction table.
            int myMaxRight = mPage.width;
            pdfTableRow myRow;
            pdfTable myTable;
            List<DrawLine> myDrawLines = new List<DrawLine>();
            bool myFirst = true, myHasRows = false;

            string myVATTag = string.Empty;
            decimal myTotalTax = 0, myTotalLevy = 0, myTotalLevyTax = 0,
                myGrandTotalAmount = 0, myPaymentsTotalPayments = 0, myGrandTotalPayments = 0, myGrandTotalChange = 0, mySalesExclTotal = 0;
            int myLevyHeight = 0;
            int myLevyWidth = 0;
            int myLeftMargin = 60;

            int myRightMargin = 70;

            try
            {
                // The tab supplies the type, open and close details and closing user shown in the
                // details block.
                SdhPosTabModel myPosTabModel = Legacy2API.LoadPosTab(pPosTabID);

                int myDescColWidth = 195;
                if (!mShowLocalRates) { myDescColWidth = 130; }
                myDescColWidth = mMaxRight - myDescColWidth;

                try
                {
                    // getImageSize is called with both sizes at 0, which gives 130 high and 540
                    // wide.
                    if (mActiveVenue.LogoImageID > 0)
                    {
                        if (System.IO.Directory.Exists(mPath + "Temp\\Logo.bmp"))
                        {
                            getImageSize(ref myLevyHeight, ref myLevyWidth);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(mActiveVenue.VenueID, LordaliaLogType.APP_ERROR, "Error setting logo for ESD Tax Invoice PDF: ", ex);
                    // Nothing further is laid out, but createPDF still saves the page as it
                    // stands.
                    return;
                }

                // A single 80-high empty row pushes the content down. addTable moves the cursor by
                // the row and again by the last row height, so the cursor drops from 800 to 640.
                myTable = newTable();

                myRow = myTable.createRow();

                myRow.rowHeight = myRowHeight;

                myTable.addRow(myRow);

                addTable(myTable, myX);

                List<TaxInfo> myTaxes = Legacy2API.LoadAllTaxes();

                myVATTag = "";

                // The label for the tax number and tax total is the name of the first active tax
                // with a name. It stays empty when there is none.
                foreach (TaxInfo myTax in myTaxes)
                {
                    if (myTax.mIsActive && myTax.mName != null)
                    {
                        myVATTag = myTax.mName;
                        break;
                    }
                }

                #region venue detials

                // With a logo and a custom header, the logo replaces the text header. The cursor
                // drops by the logo height minus 10, the image is drawn there, and a rule runs
                // under it to x 285.
                if (mActiveVenue.LogoImageID > 0 && mActiveVenue.ShowCustomHeader)
                {
                    mRow = mRow - (myLevyHeight - 10);

                    if (System.IO.Directory.Exists(mPath + "Temp\\Logo.bmp"))
                    {
                        mDoc.addImageReference(mPath + "Temp\\Logo.bmp", "ex");

                        // prints image
                        mPage.addImage(mDoc.getImageReference("ex"), myX + 5, mRow, myLevyHeight, myLevyWidth);

                        // prints line
                        mPage.drawLine(myX, mRow, 285, mRow);
                    }
                }
                else
                {
                    try
                    {
                        string myVenue;
                        myVenue = mActiveVenue.AddressWorkAddress.Replace("\n", ", ").Trim();
                        myVenue = myVenue.Replace("\r", "").Trim();

                        checkPage();

                        // The venue name is wrapped to 221 wide with 14-point line spacing, then
                        // two rows, 30 points, are left before the details table.
                        mPage.addParagraph(mActiveVenue.Name, myX, mRow, mFontBold, 14, 14, 221);

                        nextRow();
                        nextRow();

                        // Add Detail table
                        myTable = newTable();
                        // The label and value columns, 45 and 181, together span 226.
                        myTable.tableHeader.addColumn(45, predefinedAlignment.Left, predefinedVerticalAlignment.Middle);
                        myTable.tableHeader.addColumn(181, predefinedAlignment.Left, predefinedVerticalAlignment.Middle);

                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;

                        myRow[0].addText("Reg :", mFontBold, myFontSize);
                        myRow[1].addText(mActiveVenue.CompanyRegNo, mFont, myFontSize);
                        myTable.addRow(myRow);

                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        myRow[0].addText(myVATTag + " :", mFontBold, myFontSize);
                        myRow[1].addText(mActiveVenue.VATRegNo, mFont, myFontSize);
                        myTable.addRow(myRow);

                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        myRow[0].addText("Tel :", mFontBold, myFontSize);
                        myRow[1].addText(mActiveVenue.TelBusiness, mFont, myFontSize);
                        myTable.addRow(myRow);

                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        myRow[0].addText("Email :", mFontBold, myFontSize);
                        myRow[1].addText(mActiveVenue.EmailManager, mFont, myFontSize, getPDFColor(System.Drawing.Color.Blue));
                        myTable.addRow(myRow);

                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        myRow[0].addText("Postal :", mFontBold, myFontSize);
                        myRow[1].addText(mActiveVenue.AddressPostalAddress, mFont, myFontSize);

                        myTable.addRow(myRow);
                        myRow = myTable.createRow();
                        myRow.rowHeight = 13;
                        // The empty label puts the postal city directly under the postal address
                        // line.
                        myRow[0].addText("", mFontBold, myFontSize);
                        myRow[1].addText(mActiveVenue.AddressPostalCity, mFont, myFontSize);

                        myTable.addRow(myRow);

                        addTable(myTable, myX);

                        nextRow();

                        // Rule under the venue block, followed by a further 15-point gap.
                        mPage.drawLine(myX, mRow, 221, mRow);

                        nextRow();
                    }
                    catch (Exception ex)
                    {
                        CustomLogger.CreateLog(mActiveVenue.VenueID, LordaliaLogType.APP_ERROR, "Error setting venue details for ESD Tax Invoice PDF: ", ex);
                        return;
                    }
                }

                #endregion

                myX = 5;

                myTable = newTable();
                // Single-column title table; it is drawn 67 points right of the left edge.
                myTable.tableHeader.addColumn(myMaxRight - 25, predefinedAlignment.Left, predefinedVerticalAlignment.Middle);

                myRow = myTable.createRow();
                myRow.rowHeight = 15;
                myRow[0].addText(pDocName, mFontBold, 12);

                myTable.addRow(myRow);

                SdhInvoiceModel myInvoiceModel = null;

                if (mInvoiceID > 0)
                {
                    myInvoiceModel = Legacy2API.LoadInvoice1(mInvoiceID);
                }

                if (myInvoiceModel != null && mHTMLDocType == HTMLDocType.INVOICE || mHTMLDocType == HTMLDocType.INVOICE_CASUAL)
                {
                    myRow = myTable.createRow();
                    myRow.rowHeight = 15;
                    // A previously printed invoice is marked as a copy. For example, PrintCount 1
                    // and id 42 give "Copy - Invoice No. 42".
                    int myInvoicePrintCount = myInvoiceModel.PrintCount;
                    myRow[0].addText((myInvoicePrintCount > 0 ? "Copy - " : "") + "Invoice No. " + mInvoiceID.ToString(), mFontBold, myFontSize);

                    myTable.addRow(myRow);
                }

                addTable(myTable, myX + 67);

                if (myInvoiceModel != null)
                {
                    // The issue date is printed in full, with weekday, day, month name, year and
                    // time, and followed by one row of space.
                    addText(myInvoiceModel.IssueDate.ToString("dddd dd MMMM yyyy HH:mm:ss"), myX, mFontBold, myFontSize);
                    nextRow();
                }

                // Add Detail table
                myTable = newTable();

                myTable.tableHeader.addColumn(200, predefinedAlignment.Left, predefinedVerticalAlignment.Middle);

                myRow = myTable.createRow();
                myRow.rowHeight = 15;

                // The table name is reworded by tab type. Type 3 turns "Take Out" into "Take Out
                // :", type 2 turns "Sale" into "Sale :", and type 4 turns "Delivery" into
                // "Delivery :". All three drop "Table :", and any other type turns "Table" into
                // "Sit Down". Types 3 and 2 then cut at the last "Covers". For example, "Table :
                // Take Out 5 Covers 2" becomes "Take Out : 5 ", keeping the trailing space because
                // no trim follows the cut.
                if (myPosTabModel.TableTypeID == 3)
                {
                    pTableName = pTableName.Replace("Table :", "").Replace("Take Out", "Take Out :").Trim();
                    if (pTableName.Contains("Covers"))
                    {
                        pTableName = pTableName.Substring(0, pTableName.LastIndexOf("Covers"));
                    }
                }
                else if (myPosTabModel.TableTypeID == 2)
                {
                    pTableName = pTableName.Replace("Table :", "").Replace("Sale", "Sale :").Trim();
                    if (pTableName.Contains("Covers"))
                    {
                        pTableName = pTableName.Substring(0, pTableName.LastIndexOf("Covers"));
                    }
                }
                else if (myPosTabModel.TableTypeID == 4)
                {
                    // Type 4 cuts at the first comma if there is one and only otherwise at the
                    // last "Covers".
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
                    pTableName = pTableName.Replace("Table", "Sit Down").Trim();
                }

                myRow[0].addText(pTableName, mFont, myFontSize);

                myTable.addRow(myRow);

                // Room and folio lines are added only for type-1 tabs, and each one only when its
                // value is present.
                if (myPosTabModel.TableTypeID == 1)
                {
                    if (!string.IsNullOrEmpty(pRoomName))
                    {
                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;
                        myRow[0].addText("Room : " + pRoomName, mFont, myFontSize);

                        myTable.addRow(myRow);
                    }

                    if (pResID > 0)
                    {
                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;
                        myRow[0].addText("Folio : " + pResID, mFont, myFontSize);

                        myTable.addRow(myRow);
                    }
                }

                myRow = myTable.createRow();
                myRow.rowHeight = 15;

                DateTime nDate = DateTime.MinValue;

                // A tab with a closing user that is closed or already invoiced shows that user and
                // records the close date for the "Closed On" line. A still-open tab shows the
                // active user instead. Otherwise the row stays blank but is still added, keeping
                // the block's height fixed.
                if (myPosTabModel.Closed_UserID > -1 && (myPosTabModel.Closed || mInvoiceID > 0))
                {
                    int nUserID = myPosTabModel.Closed_UserID;
                    nDate = myPosTabModel.Closed_Date;

                    SdlUserModel nUserModel = Legacy2API.GetUser(nUserID);
                    if (nUserModel != null)
                    {
                        myRow[0].addText("Operator : " + nUserModel.Firstname + " " + nUserModel.Lastname, mFont, myFontSize);
                    }
                }
                else if (!myPosTabModel.Closed)
                {
                    SdlUserModel nUserModel = Legacy2API.GetUser(pActiveUserID);
                    if (nUserModel != null)
                    {
                        myRow[0].addText("Operator : " + nUserModel.Firstname + " " + nUserModel.Lastname, mFont, myFontSize);
                    }
                }

                myTable.addRow(myRow);

                myRow = myTable.createRow();
                myRow.rowHeight = 15;
                myRow[0].addText("Opened On : " + myPosTabModel.DateCreated.ToString("ddd dd/MM/yyyy HH:mm:ss"), mFont, myFontSize);

                myTable.addRow(myRow);

                // nDate keeps DateTime.MinValue unless a closing user was found, and that value
                // suppresses the close line.
                myRow = myTable.createRow();
                myRow.rowHeight = 15;
                if (!nDate.Equals(DateTime.MinValue))
                {
                    myRow[0].addText("Closed On : " + nDate.ToString("ddd dd/MM/yyyy HH:mm:ss"), mFont, myFontSize);
                }

                myTable.addRow(myRow);

                addTable(myTable, myX);

                #region transactions

                try
                {

                    #region Table

                    myTable = newTable();

                    // Layout 5 makes getAmountString take its currency-symbol branch.
                    mLayout = 5;

                    if (mTrans == null)
                    {
                        // myMaxRight minus 145 for the description column; a page width of 226
                        // gives 81.
                        int myDescWidth = myMaxRight - (15 + myLeftMargin + myRightMargin);

                        myTable.tableHeader.addColumn(50, predefinedAlignment.Left, predefinedVerticalAlignment.Middle);
                        myTable.tableHeader.addColumn(myDescWidth, predefinedAlignment.Left, predefinedVerticalAlignment.Middle);
                        myTable.tableHeader.addColumn(myRightMargin, predefinedAlignment.Right, predefinedVerticalAlignment.Middle);

                        myTable.addRow(getTranHeaderESDFormat(myTable));
                    }
                    else
                    {
                        mLevyMoreThanZero = false;

                        // The scan stops at the first row with a non-zero levy total.
                        foreach (sTransDispInfo pInfoTrans in mTrans)
                        {
                            mLevyMoreThanZero = pInfoTrans.mLevies != 0;

                            if (mLevyMoreThanZero)
                            {
                                break;
                            }
                        }

                        int myDescWidth = myMaxRight - (15 + myLeftMargin + myRightMargin);

                        // Quantity 25, description, and a right-aligned amount column of 70; the
                        // header row is the first row of the table.
                        myTable.tableHeader.addColumn(25, predefinedAlignment.Left, predefinedVerticalAlignment.Middle);
                        myTable.tableHeader.addColumn(myDescWidth, predefinedAlignment.Left, predefinedVerticalAlignment.Middle);
                        myTable.tableHeader.addColumn(myRightMargin, predefinedAlignment.Right, predefinedVerticalAlignment.Middle);

                        myTable.addRow(getTranHeaderESDFormat(myTable));

                        string myDesc;
                        short myShort;
                        foreach (sTransDispInfo myInfo in mTrans)
                        {
                            // Only rows with a product id are line items; payment and expense rows
                            // follow in a second pass, so items always come first.
                            if (myInfo.mProductID > 0)
                            {
                                myRow = myTable.createRow();

                                myRow.rowHeight = 15;

                                myRow[0].addText(myInfo.mQuantity.ToString(), mFont, myFontSize);

                                myDesc = myInfo.mDescription.Replace("\n", "").Replace("\r", "");

                                // When local prices are hidden, a description such as "Coffee @
                                // $3.00" is cut to "Coffee" where "$" is the venue symbol. The cut
                                // works on the raw description, not on the copy with line breaks
                                // removed.
                                if (!mShowLocalRates && myInfo.mDescription.Contains(" @ " + mActiveVenue.CurrencySymbol))
                                {
                                    myDesc = myInfo.mDescription.Substring(0, myInfo.mDescription.IndexOf(" @ " + mActiveVenue.CurrencySymbol));
                                }

                                myRow[1].addText(myDesc, mFont, myFontSize);

                                if (mShowLocalRates)
                                {
                                    myRow[2].addText(getAmountString(myInfo.mAmount), mFont, myFontSize);
                                }

                                myTable.addRow(myRow);

                                // These running totals feed the summary. For example, amount 115
                                // with levies 5, tax 15 and no levy tax adds 95 to the sales
                                // total, 15 to tax and 5 to levies.
                                myGrandTotalAmount += myInfo.mAmount - myInfo.mLevies - (myInfo.mTax - myInfo.mLevyTaxes - myInfo.mLevyTaxes);
                                myTotalTax += myInfo.mTax - myInfo.mLevyTaxes;

                                myTotalLevy += myInfo.mLevies - myInfo.mLevyTaxes;
                                myHasRows = true;
                            }
                        }

                        foreach (sTransDispInfo myInfo in mTrans)
                        {
                            if (myInfo.mPaymentTypeID > 0 || myInfo.mExpenseTypeID > 0)
                            {
                                // A blank separator row is inserted once, before the first payment
                                // or expense, and only if line items were printed.
                                if (myHasRows && myFirst)
                                {
                                    myFirst = false;
                                    myRow = myTable.createRow();
                                    myRow.rowHeight = 15;
                                    myTable.addRow(myRow);
                                }

                                myRow = myTable.createRow();

                                myRow.rowHeight = 15;

                                // Payment amounts feed the Payments total. Expense rows add their
                                // amount less tax to mySalesExclTotal and their tax to
                                // myTotalLevyTax. Both kinds also add to myTotalTax and
                                // myGrandTotalPayments.
                                if (myInfo.mPaymentTypeID > 0)
                                {
                                    myPaymentsTotalPayments += myInfo.mAmount;
                                    myRow[0].addText(myInfo.mQuantity.ToString(), mFont, myFontSize);
                                }
                                else
                                {
                                    mySalesExclTotal += (myInfo.mAmount - myInfo.mTax);
                                    myTotalLevyTax += myInfo.mTax;
                                    myRow[0].addText(myInfo.mQuantity.ToString(), mFont, myFontSize);
                                }

                                myRow[1].addText(myInfo.mDescription, mFont, myFontSize);

                                if (mShowLocalRates)
                                {
                                    myRow[2].addText(getAmountString(myInfo.mAmount), mFont, myFontSize);
                                }

                                myTable.addRow(myRow);

                                myGrandTotalPayments += (myInfo.mAmount - myInfo.mTax);
                                myTotalTax += myInfo.mTax;

                                // Change is summed from the underlying payment transactions that
                                // carry a positive cash-change amount, and shown after the
                                // summary.
                                foreach (SdhTransactionModel myTrans in myInfo.mTransacts)
                                {
                                    if (myTrans.PaymentTypeID > 0 && myTrans.CashChangeAmount > 0)
                                    {
                                        myGrandTotalChange += myTrans.CashChangeAmount;
                                    }
                                }
                            }
                        }
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(mActiveVenue.VenueID, LordaliaLogType.APP_ERROR, "Error setting transactions details for ESD Tax Invoice PDF: ", ex);
                    // The transaction table has not been drawn yet, so the saved PDF then ends
                    // after the details block.
                    return;
                }

                // A rule above the first row after the items and payments; the entry at the start
                // of the totals block marks the same row.
                myDrawLines.Add(new DrawLine { Row = myTable.rowsCount, Start = 30 });

                #endregion

                #region totals
                // Index of the first totals row. addTable repeats the column header only on pages
                // that begin before this row.
                int myDrawLinesInsert = myTable.rowsCount;
                try
                {
                    #region single line after transactions

                    myDrawLines.Add(new DrawLine { Row = myTable.rowsCount, Start = 30 });

                    int myCount = 0;

                    // With ShowSummary off, no totals rows are added apart from Change, and a rule
                    // is drawn under the table instead.
                    if (mActiveVenue.ShowSummary)
                    {
                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;
                        if (mShowLocalRates)
                        {
                            // "Sales Excl" shows the line-item total kept in myGrandTotalAmount,
                            // and "Expenses" shows mySalesExclTotal, which only expense rows feed.
                            // With local prices hidden, only the label is printed, in the amount
                            // column.
                            myRow[1].addText("Sales Excl", mFontBold, myFontSize);
                            myRow[2].addText(getAmountString(myGrandTotalAmount), mFontBold, myFontSize);
                        }
                        else
                        {
                            myRow[2].addText("Sales Excl", mFontBold, myFontSize);
                        }

                        myTable.addRow(myRow);

                        myRow = myTable.createRow();

                        myRow.rowHeight = 15;
                        if (mShowLocalRates)
                        {
                            myRow[1].addText("Expenses", mFontBold, myFontSize);
                            myRow[2].addText(getAmountString(mySalesExclTotal), mFontBold, myFontSize);
                        }
                        else
                        {
                            myRow[2].addText("Expenses", mFontBold, myFontSize);
                        }

                        myTable.addRow(myRow);

                        #region Levies?

                        try
                        {

                            if (mTrans != null)
                            {
                                List<Levy> levies = new List<Levy>();
                                Levy levy;
                                List<int> iListLevyIDs = new List<int>();

                                List<Levy> invoiceSummaryLevies = new List<Levy>();
                                Levy invoiceSummaryLevy;
                                List<int> iListInvoiceSummaryLevyIDs = new List<int>();

                                List<Levy> prioritisedLevies = new List<Levy>();

                                List<LevyInfo> mLevyDetails = Legacy2API.LoadAllLevies();

                                // Standard summary: for each non-table row with levy ids, every id
                                // not yet seen takes that row's levies minus levy taxes. Later
                                // rows with the same id add nothing. A row with two ids gives each
                                // id the full row amount. For example, levies 10 and levy tax 1.3
                                // give 8.7, kept only when positive.
                                if (mActiveVenue.InvoiceStandardSummary)
                                {
                                    foreach (sTransDispInfo mInfo in mTrans)
                                    {
                                        if (!string.IsNullOrEmpty(mInfo.mLevyIDs == null ? "" : mInfo.mLevyIDs.ToString()))
                                        {
                                            if (!mInfo.mName.Contains("Table ("))
                                            {
                                                foreach (int i in mInfo.mLevyIDs)
                                                {
                                                    if (!iListInvoiceSummaryLevyIDs.Contains(i))
                                                    {
                                                        invoiceSummaryLevy = new Levy();
                                                        invoiceSummaryLevy.LevyID = i;
                                                        iListInvoiceSummaryLevyIDs.Add(i);
                                                        invoiceSummaryLevy.Amount += mInfo.mLevies;
                                                        invoiceSummaryLevy.Amount -= mInfo.mLevyTaxes;
                                                        if (invoiceSummaryLevy.Amount > 0)
                                                        {
                                                            invoiceSummaryLevies.Add(invoiceSummaryLevy);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Levies are also totalled from the underlying transactions. For
                                // each distinct LevyID above 0, Amount minus Tax1 is summed over
                                // every transaction with that id, and the total is kept when
                                // positive. For example, two transactions of 5.75 with 0.75 tax
                                // give 10.
                                foreach (sTransDispInfo mInfo in mTrans)
                                {
                                    foreach (SdhTransactionModel myTran in mInfo.mTransacts)
                                    {
                                        if (myTran.LevyID > 0 && !iListLevyIDs.Contains(myTran.LevyID))
                                        {
                                            levy = new Levy();

                                            levy.LevyID = myTran.LevyID;
                                            iListLevyIDs.Add(myTran.LevyID);

                                            foreach (sTransDispInfo mInfo2 in mTrans)
                                            {
                                                foreach (SdhTransactionModel myTran2 in mInfo2.mTransacts)
                                                {
                                                    if (myTran2.LevyID == myTran.LevyID)
                                                    {
                                                        levy.Amount += myTran2.Amount;
                                                        levy.Amount -= myTran2.Tax1;
                                                    }
                                                }
                                            }

                                            if (levy.Amount > 0)
                                            {
                                                levies.Add(levy);
                                            }
                                        }
                                    }
                                }

                                // With both lists filled, levies found only in the summary list
                                // come first, then those found only in the transaction list. Then
                                // each transaction levy is matched against intersect, which keeps
                                // summary levies whose id equals that of every transaction levy.
                                // Any match becomes one row holding both amounts added together.
                                if (levies.Count > 0 && invoiceSummaryLevies.Count > 0)
                                {
                                    var intersect = invoiceSummaryLevies.Where(p => levies.All(p2 => p2.LevyID == p.LevyID));
                                    var sourceOnlyLevies = invoiceSummaryLevies.Where(p => levies.All(p2 => p2.LevyID != p.LevyID));
                                    var targetOnlyLevies = levies.Where(p => invoiceSummaryLevies.All(p2 => p2.LevyID != p.LevyID));

                                    if (sourceOnlyLevies != null)
                                        prioritisedLevies.AddRange(sourceOnlyLevies);
                                    if (targetOnlyLevies != null)
                                        prioritisedLevies.AddRange(targetOnlyLevies);

                                    foreach (var p in levies)
                                    {
                                        var myLevy = new Levy();
                                        foreach (var o in intersect)
                                        {
                                            if (p.LevyID == o.LevyID)
                                            {
                                                myLevy.LevyID = p.LevyID;
                                                myLevy.Amount = o.Amount + p.Amount;
                                            }
                                        }
                                        if (myLevy.Amount > 0)
                                        {
                                            prioritisedLevies.Add(myLevy);
                                        }                                        
                                    }

                                    foreach (Levy L in prioritisedLevies)
                                    {
                                        if (L.Amount > 0)
                                        {
                                            myCount++;
                                            myRow = myTable.createRow();

                                            myRow.rowHeight = 15;

                                            // A levy is printed only if its id exists in the full
                                            // levy list, which supplies the row label. A row
                                            // created for an unknown id is never added.
                                            if (mLevyDetails.FindIndex(x => x.mLevyID == L.LevyID) > -1)
                                            {
                                                if (mShowLocalRates)
                                                {
                                                    myRow[1].addText(mLevyDetails.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, myFontSize);
                                                    myRow[2].addText(getAmountString(L.Amount), mFontBold, myFontSize);
                                                }
                                                else
                                                {
                                                    myRow[2].addText(mLevyDetails.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, myFontSize);
                                                }
                                                myTable.addRow(myRow);
                                            }
                                        }
                                    }
                                }
                                else if (levies.Count > 0)
                                {
                                    foreach (Levy L in levies)
                                    {
                                        if (L.Amount > 0)
                                        {
                                            myCount++;
                                            myRow = myTable.createRow();

                                            myRow.rowHeight = 15;

                                            if (mLevyDetails.FindIndex(x => x.mLevyID == L.LevyID) > -1)
                                            {
                                                if (mShowLocalRates)
                                                {
                                                    myRow[1].addText(mLevyDetails.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, myFontSize);
                                                    myRow[2].addText(getAmountString(L.Amount), mFontBold, myFontSize);
                                                }
                                                else
                                                {
                                                    myRow[2].addText(mLevyDetails.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, myFontSize);
                                                }
                                                myTable.addRow(myRow);
                                            }
                                        }
                                    }
                                }
                                else if (invoiceSummaryLevies.Count > 0)
                                {
                                    foreach (Levy L in invoiceSummaryLevies)
                                    {
                                        if (L.Amount > 0)
                                        {
                                            myCount++;
                                            myRow = myTable.createRow();

                                            myRow.rowHeight = 15;

                                            if (mLevyDetails.FindIndex(x => x.mLevyID == L.LevyID) > -1)
                                            {
                                                if (mShowLocalRates)
                                                {
                                                    myRow[1].addText(mLevyDetails.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, myFontSize);
                                                    myRow[2].addText(getAmountString(L.Amount), mFontBold, myFontSize);
                                                }
                                                else
                                                {
                                                    myRow[2].addText(mLevyDetails.Find(x => x.mLevyID == L.LevyID).mName, mFontBold, myFontSize);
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
                            CustomLogger.CreateLog(mActiveVenue.VenueID, LordaliaLogType.APP_ERROR, "Error setting LEVIES details for ESD Tax Invoice PDF: ", ex);
                            // Returning here leaves the table undrawn, so none of the transaction
                            // rows appear in the file.
                            return;
                        }

                        #endregion

                        #region Vat?

                        // The tax row is skipped when the accumulated tax nets to exactly zero.
                        if (myTotalTax != 0)
                        {
                            myRow = myTable.createRow();

                            myRow.rowHeight = 15;
                            if (mShowLocalRates)
                            {
                                myRow[1].addText(myVATTag, mFontBold, myFontSize);
                                myRow[2].addText(getAmountString(myTotalTax, true), mFontBold, myFontSize);
                            }
                            else
                            {
                                myRow[2].addText(myVATTag, mFontBold, myFontSize);
                            }

                            myTable.addRow(myRow);
                        }

                        #endregion
                        
                        // Rule above the subtotal row.
                        myDrawLines.Add(new DrawLine { Row = myTable.rowsCount, Start = 30 });

                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;
                        if (mShowLocalRates)
                        {
                            // The label reads "Total" when the reservation excludes either price
                            // set and "Sub - Total" otherwise. The amount is sales plus levies
                            // plus tax plus expenses; for example, 95 + 5 + 15 + 0 gives 115.
                            myRow[1].addText(mRes.ExcludeLocalPricePDF || mRes.ExcludeForeignPricePDF ? "Total" : "Sub - Total", mFontBold, myFontSize);
                            myRow[2].addText(getAmountString(myGrandTotalAmount + myTotalLevy + myTotalTax + mySalesExclTotal, true), mFontBold, myFontSize);
                        }
                        else
                        {
                            myRow[2].addText(mRes.ExcludeLocalPricePDF || mRes.ExcludeForeignPricePDF ? "Total" : "Sub - Total", mFontBold, myFontSize);
                        }
                        myTable.addRow(myRow);

                        myRow = myTable.createRow();
                        myRow.rowHeight = 15;
                        if (mShowLocalRates)
                        {
                            myRow[1].addText("Payments", mFontBold, myFontSize);
                            myRow[2].addText(getAmountString(myPaymentsTotalPayments), mFontBold, myFontSize);
                        }
                        else
                        {
                            myRow[2].addText("Payments", mFontBold, myFontSize);
                        }
                        myTable.addRow(myRow);

                        // Rule above the balance row.
                        myDrawLines.Add(new DrawLine { Row = myTable.rowsCount, Start = 30 });

                        #region Total

                        myRow = myTable.createRow();

                        myRow.rowHeight = 15;
                        if (mShowLocalRates)
                        {
                            myRow[1].addText("Balance", mFontBold, myFontSize);
                            // The balance adds the payments total to the same four sums. It nets
                            // to zero only when payment amounts carry the opposite sign to the
                            // sales.
                            myRow[2].addText(getAmountString(myGrandTotalAmount + myTotalTax + myTotalLevy + myPaymentsTotalPayments + mySalesExclTotal), mFontBold, myFontSize);
                        }
                        else
                        {
                            myRow[2].addText("Balance", mFontBold, myFontSize);
                        }

                        myTable.addRow(myRow);

                        #endregion
                    }

                    #endregion

                    #region Change?

                    // Change is printed even when the summary is turned off.
                    if (myGrandTotalChange > 0)
                    {
                        myRow = myTable.createRow();

                        myRow.rowHeight = 15;

                        myRow[0].addText("", mFontBold, myFontSize);
                        myRow[1].addText("Change", mFontBold, myFontSize);

                        myRow[2].addText(getAmountString(myGrandTotalChange), mFontBold, myFontSize);

                        myTable.addRow(myRow);
                    }
                    #endregion

                    // The table is drawn with its rule entries, the header repeated on new pages,
                    // and the totals-start index. The cursor ends one row below the last row.
                    addTable(myTable, myX, true, true, myDrawLines, myDrawLinesInsert);

                    #region lineatfooter

                    if (!mActiveVenue.ShowSummary)
                    {
                        // The rule sits 28 points above the cursor, close under the last row, and
                        // spans to x 570.
                        mPage.drawLine(myX, mRow + 28, mMaxRight, mRow + 28);
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(mActiveVenue.VenueID, LordaliaLogType.APP_ERROR, "Error setting transactions totals details for ESD Tax Invoice PDF: ", ex);
                    return;
                }

                #endregion

                #region footer

                // The footer is wrapped to 221 wide with a font-size gap, 10 points, above and
                // below.
                if (!string.IsNullOrEmpty(pFooterMessage))
                {
                    nextRow(myFontSize);
                    mPage.addParagraph(pFooterMessage, myX, mRow, mFont, myFontSize, 14, 221);
                    nextRow(myFontSize);
                }

                #endregion

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(mActiveVenue.VenueID, LordaliaLogType.APP_ERROR, "Error building Tax Invoice for ESD PDF: ", ex);
            }
        }

        #endregion

        #region getLeviesForSummarySection

        /// <summary>
        /// Gathers levy totals the same two ways as the summary block in addInvoiceTextESDFormat.
        /// It returns the transaction-based list if it has entries, otherwise the standard-summary
        /// list, otherwise an empty list. It never merges the two.
        /// </summary>
        private static List<Levy> getLeviesForSummarySection()
        {
            List<Levy> prioritisedLevies = new List<Levy>();
            List<Levy> invoiceSummaryLevies = new List<Levy>();
            Levy myLevy;
            List<int> myIDs;

            if (mActiveVenue.InvoiceStandardSummary)
            {
                Levy invoiceSummaryLevy;
                List<int> iListInvoiceSummaryLevyIDs = new List<int>();

                foreach (sTransDispInfo myInfo in mTrans)
                {
                    if (!string.IsNullOrEmpty(myInfo.mLevyIDs == null ? "" : myInfo.mLevyIDs.ToString()))
                    {
                        if (!myInfo.mName.Contains("Table ("))
                        {
                            foreach (int i in myInfo.mLevyIDs)
                            {
                                if (!iListInvoiceSummaryLevyIDs.Contains(i))
                                {
                                    invoiceSummaryLevy = new Levy();
                                    invoiceSummaryLevy.LevyID = i;
                                    iListInvoiceSummaryLevyIDs.Add(i);
                                    invoiceSummaryLevy.Amount += myInfo.mLevies;
                                    invoiceSummaryLevy.Amount -= myInfo.mLevyTaxes;
                                    if (invoiceSummaryLevy.Amount > 0)
                                    {
                                        invoiceSummaryLevies.Add(invoiceSummaryLevy);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            myIDs = new List<int>();

            foreach (sTransDispInfo myInfo in mTrans)
            {
                // Each distinct positive LevyID is summed once across all rows, with Amount minus
                // Tax1 per transaction.
                foreach (int pLevyID in myInfo.mTransacts.Select(T => T.LevyID).ToList())
                {
                    if (pLevyID > 0 && !myIDs.Contains(pLevyID))
                    {
                        myLevy = new Levy();

                        myLevy.LevyID = pLevyID;
                        myIDs.Add(pLevyID);

                        foreach (sTransDispInfo mInfo2 in mTrans)
                        {
                            foreach (SdhTransactionModel myTran2 in mInfo2.mTransacts)
                            {
                                if (myTran2.LevyID == pLevyID)
                                {
                                    myLevy.Amount += myTran2.Amount;
                                    myLevy.Amount -= myTran2.Tax1;
                                }
                            }
                        }

                        if (myLevy.Amount > 0)
                        {
                            prioritisedLevies.Add(myLevy);
                        }
                    }
                }
            }

            if (prioritisedLevies.Count > 0)
                return prioritisedLevies;

            if (invoiceSummaryLevies.Count > 0)
                return invoiceSummaryLevies;

            return new List<Levy>();
        }

        #endregion
        
        #region getLayout

        /// <summary>
        /// Picks the venue's template number for the current document type and falls back to the
        /// venue's invoice format for any other type.
        /// </summary>
        private static int getLayout()
        {
            int myLayout = mActiveVenue.InvoiceFormat;

            if (mHTMLDocType == HTMLDocType.WORD_PROFORMA || mHTMLDocType == HTMLDocType.PROFORMA)
            {
                myLayout = mActiveVenue.WordProformaTemplate;
            }
            else if (mHTMLDocType == HTMLDocType.INVOICE_CASUAL || mHTMLDocType == HTMLDocType.INVOICE)
            {
                myLayout = mActiveVenue.WordInvoiceTemplate;
            }
            else if (mHTMLDocType == HTMLDocType.DEPOSIT)
            {
                myLayout = mActiveVenue.WordDepositTemplate;
            }
            else if (mHTMLDocType == HTMLDocType.PROFORMA_CASUAL || mHTMLDocType == HTMLDocType.QUOTATION)
            {
                myLayout = mActiveVenue.WordQuotationTemplate;
            }
            else if (mHTMLDocType == HTMLDocType.WAITLIST)
            {
                myLayout = mActiveVenue.WordWaitlistTemplate;
            }

            return myLayout;
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Scales the logo to a height of 130 and keeps the ratio, then caps the width at 540. For
        /// example, 260 by 400 gives ratio 2 and becomes 130 by 200. A height of 0 or exactly 130
        /// takes the other branch and becomes 130 by 540 whatever the width was.
        /// </summary>
        private static void getImageSize(ref int height, ref int width)
        {
            int maxWidth = 540;
            int maxHeight = 130;

            if (height > 0 && height != maxHeight)
            {
                double iRatio = Convert.ToDouble(height) / Convert.ToDouble(maxHeight);

                if (height > 0 && iRatio > 0)
                {
                    height = Convert.ToInt32(height / iRatio);
                    width = Convert.ToInt32(width / iRatio);
                }
            }
            else
            {
                height = maxHeight;
                width = maxWidth;
            }

            if (width > maxWidth)
            {
                width = maxWidth;
            }
        }

        /// <summary>
        /// True when the venue enables banking details for the current document type. PROFORMA
        /// passes if either the pro-forma or the casual pro-forma flag is set.
        /// </summary>
        private static bool mayShowBankingDetails()
        {
            if (mHTMLDocType == HTMLDocType.DEPOSIT && mActiveVenue.DepositBanking || mHTMLDocType == HTMLDocType.WORD_PROFORMA && mActiveVenue.ProFormaBanking ||
                mHTMLDocType == HTMLDocType.PROFORMA && mActiveVenue.ProFormaBanking || mHTMLDocType == HTMLDocType.QUOTATION && mActiveVenue.QuotationBanking ||
                mHTMLDocType == HTMLDocType.INVOICE && mActiveVenue.InvoiceBanking || mHTMLDocType == HTMLDocType.INVOICE_CASUAL && mActiveVenue.CasualInvoiceBanking ||
                mHTMLDocType == HTMLDocType.PROFORMA && mActiveVenue.CasualProformaBanking || mHTMLDocType == HTMLDocType.DEBTOR_PROFORMA && 
                mActiveVenue.DebtorProformaBanking || mHTMLDocType == HTMLDocType.DEBTOR_INVOICE && mActiveVenue.DebtorInvoiceBanking || mHTMLDocType == HTMLDocType.WAITLIST && mActiveVenue.WaitlistBanking)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as mayShowBankingDetails, using the venue's cancellation-policy flags;
        /// PROFORMA again passes on either of its two flags.
        /// </summary>
        private static bool mayShowCancellationPolicy()
        {
            if (mHTMLDocType == HTMLDocType.DEPOSIT && mActiveVenue.DepositCancel || mHTMLDocType == HTMLDocType.WORD_PROFORMA && mActiveVenue.ProFormaCancel ||
                mHTMLDocType == HTMLDocType.PROFORMA && mActiveVenue.ProFormaCancel || mHTMLDocType == HTMLDocType.QUOTATION && mActiveVenue.QuotationCancel ||
                mHTMLDocType == HTMLDocType.INVOICE && mActiveVenue.InvoiceCancel || mHTMLDocType == HTMLDocType.INVOICE_CASUAL && mActiveVenue.CasualInvoiceCancel ||
                mHTMLDocType == HTMLDocType.PROFORMA && mActiveVenue.CasualProformaCancel || mHTMLDocType == HTMLDocType.DEBTOR_PROFORMA &&
                mActiveVenue.DebtorProformaCancel || mHTMLDocType == HTMLDocType.DEBTOR_INVOICE && mActiveVenue.DebtorInvoiceCancel || mHTMLDocType == HTMLDocType.WAITLIST && mActiveVenue.WaitlistCancel)
            {
                return true;
            }
            return false;
        }

        private static pdfColor getPDFColor(System.Drawing.Color pColor)
        {
            // Only the red, green and blue channels are kept; alpha is dropped.
            return new pdfColor(pColor.R, pColor.G, pColor.B);
        }

        private static void createNewPage()
        {
            // The cursor starts near the top of the new page, and all later drawing goes to it.
            mRow = 800;
            mPage = mDoc.addPage(825, 226);
        }

        private static pdfTable newTable()
        {
            // Borderless table with zero padding. The first style, using the regular face, is the
            // header style and the second, using the predefined italic, is the row style. Cells in
            // this file set their own font and size through addText.
            return new pdfTable(mDoc, 0, getPDFColor(System.Drawing.Color.White), 0,
                        new pdfTableStyle(mFont, 8, getPDFColor(System.Drawing.Color.Black), getPDFColor(System.Drawing.Color.White)),
                        new pdfTableStyle(mDoc.getFontReference(predefinedFont.Arial_Italic), 8, getPDFColor(System.Drawing.Color.Black), getPDFColor(System.Drawing.Color.White)));
        }

        /// <summary>
        /// Column header for the transaction table. addTable calls it again to repeat the header on
        /// each new page. The price label appears only when local prices are shown. On error the
        /// partly filled row is still returned.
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
                CustomLogger.CreateLog(mActiveVenue.VenueID, LordaliaLogType.APP_ERROR, "Error getTranHeaderESDFormat details for ESD Tax Invoice PDF: ", ex);
            }

            return myRow;
        }

        /// <summary>
        /// Column labels depend on mLayout. Cells up to index 6 are written, so the table needs at
        /// least seven columns for these layouts.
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
                if (mShowLocalRates) { myRow[5].addText("Line Total", mFontBold, 9); }

                if (mShowForeignRates && mActiveVenue.ActivateForeignCurrency)
                {
                    if (!mShowLocalRates)
                    {
                        myRow[6].addText("Line Total", mFontBold, 9);
                    }
                    else
                    {
                        // Empty string when the currency number has no known code.
                        string tag = new CurrencyCodes.CurrencyCodes().GetCurrencyCode(mResCurrencyInfo.CurrencyNumber)?.Code ?? "";
                        myRow[6].addText(tag, mFontBold, 9);
                    }
                }
            }
            else
            {
                if (mShowLocalRates)
                {
                    if (mLayout == 1)
                    {
                        myRow[2].addText("Price (Excl.)", mFontBold, 9);
                        myRow[3].addText(mActiveVenue.LevyHeading + " (Excl.)", mFontBold, 9);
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

                if (mShowForeignRates && mActiveVenue.ActivateForeignCurrency)
                {
                    string ForeignTag = new CurrencyCodes.CurrencyCodes().GetCurrencyCode(mResCurrencyInfo.CurrencyNumber)?.Code ?? "";

                    myRow[6].addText(ForeignTag, mFontBold, 9);
                }
            }

            return myRow;
        }

        private static pdfTable createTempTable(pdfTable pTable)
        {
            // Copies border, padding, styles and column definitions but no rows; addTable fills it
            // one page chunk at a time.
            pdfTable myTable = new pdfTable(mDoc, pTable.borderSize, pTable.borderColor, pTable.cellpadding, pTable.tableHeader.rowStyle, pTable.rowStyle);

            for (int myIndex = 0; myIndex < pTable.tableHeader.columnsCount; myIndex++)
            {
                myTable.tableHeader.addColumn(pTable.tableHeader[myIndex].columnWidth, pTable.tableHeader[myIndex].columnAlign, pTable.tableHeader[myIndex].columnVerticalAlign);
            }
            return myTable;
        }

        /// <summary>
        /// Draws a table without rules or header repetition.
        /// </summary>
        private static void addTable(pdfTable pTable, int pX)
        {
            addTable(pTable, pX, false, false, null, -1);
        }

        /// <summary>
        /// Draws a table in page-sized chunks. opY tracks where each row would end, and once it
        /// falls below 30 the rows gathered so far are placed at the cursor and a new page starts.
        /// For example, from mRow 200 with 15-point rows, row 11 reaches 20, so rows 0 to 10 stay
        /// on this page. Row 11 starts the next page, after a repeated header when the row comes
        /// before pStartTotals.
        /// </summary>
        private static void addTable(pdfTable pTable, int pX
            , bool addTableLines, bool pHasHeader, List<DrawLine> pDrawLines, int pStartTotals = -1)
        {
            pdfTable myTable = createTempTable(pTable);

            int opY = mRow;

            bool firstPage = false;

            try
            {
                for (int i = 0; i < pTable.rowsCount; i++)
                {
                    opY = opY - pTable[i].rowHeight;

                    if (opY < 30)
                    {
                        myTable.coordX = pX;
                        myTable.coordY = mRow;

                        mPage.addTable(myTable);

                        if (addTableLines)
                        {
                            // Rules are drawn against the finished chunk before the page changes,
                            // because their y positions are measured from this page's mRow.
                            pDrawLines = drawTableLines(pDrawLines, myTable, pHasHeader && (pStartTotals <= 0 || pStartTotals > i));

                            // A full-width rule marks the foot of the chunk that continues on the
                            // next page.
                            mPage.drawLine(pX, mRow - 17, mMaxRight, mRow - 17);
                        }

                        createNewPage();

                        opY = mRow;

                        myTable = createTempTable(pTable);

                        if (pHasHeader)
                        {
                            if (pStartTotals <= 0 || pStartTotals > i)
                            {
                                // Records that a header was repeated, so a short rule under it is
                                // drawn once the last chunk is placed.
                                firstPage = true;
                                myTable.addRow(getTranHeaderESDFormat(myTable));
                            }
                        }
                    }

                    myTable.addRow(pTable[i]);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(mActiveVenue.VenueID, LordaliaLogType.APP_ERROR, "Error addTable details for ESD Tax Invoice PDF: ", ex);
            }

            // The last or only chunk is placed at the cursor; an exception above still draws
            // whatever was gathered.
            myTable.coordX = pX;
            myTable.coordY = mRow;

            mPage.addTable(myTable);

            if (addTableLines)
            {
                pDrawLines = drawTableLines(pDrawLines, myTable, false);

                if (firstPage)
                {
                    mPage.drawLine(pX, mRow - 17, 280, mRow - 17);
                }
            }

            int rowHeight = 0;

            // The cursor moves down by each row's height and then by the last row's height again
            // as a gap. For example, three 15-point rows move it 60. An empty table leaves it
            // unchanged.
            for (int i = 0; i < myTable.rowsCount; i++)
            {
                rowHeight = myTable[i].rowHeight;
                nextRow(rowHeight);
            }

            nextRow(rowHeight);
        }

        /// <summary>
        /// Draws each rule whose row index falls inside this chunk, from its Start x to x 280. Its
        /// y is mRow minus the heights of the rows above it. A Row equal to the row count draws
        /// under the last row. Drawn entries are removed, with the index stepped back. The rest are
        /// rebased for the next chunk: Row 20 after an 11-row chunk with a repeated header becomes
        /// 20 - 11 + 1 = 10.
        /// </summary>
        private static List<DrawLine> drawTableLines(List<DrawLine> pDrawLines, pdfTable pMyTable, bool pAddHeaderLine)
        {
            if (pDrawLines != null && pDrawLines.Count > 0)
            {
                try
                {
                    for (int i = 0; i < pDrawLines.Count; i++)
                    {
                        if (pDrawLines[i].Row <= pMyTable.rowsCount)
                        {
                            int oldRow = 0;
                            for (int ii = 0; ii < pDrawLines[i].Row; ii++)
                            {
                                oldRow += pMyTable[ii].rowHeight;
                            }

                            mPage.drawLine(pDrawLines[i].Start, mRow - oldRow, 280, mRow - oldRow);

                            pDrawLines.Remove(pDrawLines[i]);

                            i--;
                        }
                        else
                        {
                            DrawLine myDrawLine = pDrawLines[i];
                            myDrawLine.Row -= pMyTable.rowsCount;

                            if (pAddHeaderLine)
                            {
                                myDrawLine.Row++;
                            }

                            pDrawLines[i] = myDrawLine;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(mActiveVenue.VenueID, LordaliaLogType.APP_ERROR, "Error drawTableLines details for ESD Tax Invoice PDF: ", ex);
                }
            }
            return pDrawLines;
        }

        /// <summary>
        /// Starts a new page when the cursor has passed the 30-point bottom margin.
        /// </summary>
        private static void checkPage()
        {
            if (mRow < 30)
            {
                createNewPage();
            }
        }

        /// <summary>
        /// The symbol argument is not part of the result: the amount is formatted with en-US group
        /// separators and two decimals, so 1234.5 becomes "1,234.50".
        /// </summary>
        private static string FormatToCurrencyString(decimal pInput, string pSymbol)
        {
            string myString = pInput.ToString("N", new CultureInfo("en-US"));

            return myString;
        }

        /// <summary>
        /// Chooses a currency marker, the ISO code for layout 3 when a symbol is requested and the
        /// venue or reservation symbol otherwise. The returned text is the plain number from
        /// FormatToCurrencyString either way. Any exception is thrown on to the caller.
        /// </summary>
        private static string getAmountString(decimal pAmount, bool pIncludeSymbol = false, bool pIsAltCurr = false)
        {
            string myCurr = "";

            try
            {
                if (mLayout == 3)
                {
                    if (pIncludeSymbol)
                    {
                        int myCurrNum = mActiveVenue.CurrencyNumber;

                        if (pIsAltCurr && mResCurrencyInfo != null && mResCurrencyInfo.CurrencyNumber >= 0)
                        {
                            myCurrNum = mResCurrencyInfo.CurrencyNumber;
                        }

                        myCurr = new CurrencyCodes.CurrencyCodes().GetCurrencyCode(myCurrNum).Code;
                    }
                }
                else
                {
                    myCurr = mActiveVenue.CurrencySymbol;

                    if (pIsAltCurr && mResCurrencyInfo != null && !string.IsNullOrEmpty(mResCurrencyInfo.CurrencySymbol))
                    {
                        myCurr = mResCurrencyInfo.CurrencySymbol;
                    }
                }

                return FormatToCurrencyString(pAmount, myCurr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
