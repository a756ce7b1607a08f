/*
 * Fills bookmark placeholders in HTML template text with generated HTML tables and formatted
 * currency amounts. The tables cover credit-note returns and purchase orders, and group-list text
 * is produced by getGRList. Each table builder appends markup to one string: a header row, one row
 * per record with cells from getTableData, then footer rows that hold running totals. Per-row
 * amounts read the currency symbol from SdlCache.ActiveVenue when the row is built. Footer totals
 * use mActiveVenue, the venue captured when the object is constructed. The amount helpers also
 * read mResCurrencyInfo and mPDFLayout, which decide which currency text and rate apply.
 */
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zapper.QRCode;
namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// Venue snapshot taken in the constructor. Footer totals are formatted with its
        /// CurrencySymbol, even if SdlCache.ActiveVenue changes later.
        /// </summary>
        private SdlVenueInfoModel mActiveVenue;
        /// <summary>
        /// Alternate currency used by getExchangeValue and getAmountString for converted amounts. A
        /// null value means amounts stay in the venue currency.
        /// </summary>
        private ResExchangeCurrencyInfo mResCurrencyInfo;
        /// <summary>
        /// Layout selector for amount formatting. The value 3 switches from currency symbols to
        /// currency codes looked up by number.
        /// </summary>
        private int mPDFLayout;

        private bool mShowLocalRates = true;
        private bool mShowForeignRates = true;
        /// <summary>
        /// Captures the cached active venue once, so every footer built by this instance uses the
        /// same currency symbol.
        /// </summary>
        public BookmarkClass()
        {
            mActiveVenue = SdlCache.ActiveVenue;
        }
        /// <summary>
        /// Builds the currency prefix, then formats the amount with it. Exceptions from the cache
        /// lookups or from formatting propagate to the caller.
        /// </summary>
        private string getAmountString(decimal pAmount, bool pPDF3IncludeSymbol = false, bool pIsAltCurr = false)
        {
            string retVal = "";
            try
            {
                // In layout 3 the prefix stays empty unless pPDF3IncludeSymbol is set. When it is
                // set, the prefix is the currency Code, not the symbol.
                if (mPDFLayout == 3)
                {
                    if (pPDF3IncludeSymbol)
                    {
                        int CurrencyCodeNumber = SdlCache.ActiveVenue.CurrencyNumber;
                        // The reservation currency number replaces the venue's only when an
                        // alternate amount is requested, info exists, and the number is zero or
                        // more. A negative number falls back to the venue currency.
                        if (pIsAltCurr && mResCurrencyInfo != null && mResCurrencyInfo.CurrencyNumber >= 0)
                        {
                            CurrencyCodeNumber = mResCurrencyInfo.CurrencyNumber;
                        }
                        // The currency number must exist in SdlCache.CurrencyCodes, because Code
                        // is read straight from the result of Get.
                        retVal = SdlCache.CurrencyCodes.Get(CurrencyCodeNumber).Code;
                    }
                }
                else
                   
                {
                    // Other layouts always start from the venue symbol, whatever
                    // pPDF3IncludeSymbol says.
                    retVal = SdlCache.ActiveVenue.CurrencySymbol;
                    // An empty or null reservation symbol keeps the venue symbol. Only a non-empty
                    // symbol overrides it for alternate amounts.
                    if (pIsAltCurr && mResCurrencyInfo != null && (!String.IsNullOrEmpty(mResCurrencyInfo.CurrencySymbol))) 
                    {
                        retVal = mResCurrencyInfo.CurrencySymbol;
                    }
                }
                // retVal may be an empty string here, for example in layout 3 without
                // pPDF3IncludeSymbol, so the amount is formatted with no prefix.
                return pAmount.CurrenceyFormat(retVal);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Converts an amount into the reservation currency and formats it with that currency's
        /// prefix. It does this by multiplying by CurrencyRate, then calling getAmountString with
        /// pIsAltCurr set to true.
        /// </summary>
        private string getExchangeValue(decimal pAmmDecimal, bool pPDF3IncludeSymbol = false)
        {
            // A rate of 0 stands in for missing currency info, so the amount passes through
            // unconverted.
            decimal CurrencyRate = 0;
            if (mResCurrencyInfo != null)
            {
                CurrencyRate = mResCurrencyInfo.CurrencyRate;
            }
            // Conversion happens only for a non-zero amount and a positive rate. For example, 200
            // at rate 0.5 becomes 100. With a rate of 0 or less, or no info, 200 stays 200.
            if (pAmmDecimal != 0 && CurrencyRate>0)
            {
                pAmmDecimal = pAmmDecimal * CurrencyRate;
            }
            // The prefix is always resolved as the alternate currency, even when no conversion
            // took place above.
            return getAmountString(pAmmDecimal, pPDF3IncludeSymbol, true);
        }

        /// <summary>
        /// Get the credit note grv quantity and values and replace the placeholders in the html text string with the actual values
        /// </summary>
        /// <param name="pHtmlText"></param>
        /// <param name="pOrderNumber"></param>
        /// <param name="pCreditNoteID"></param>
        /// <param name="pCreditNoteDetailsList"></param>
        /// <returns></returns>
        public string DoGrvStockControlBookmarks(string pHtmlText, string pOrderNumber, int pCreditNoteID, List<GoodsTableDisplayDetails> pCreditNoteDetailsList)
        {

            // Replacement failures are logged rather than thrown, so the caller always gets text
            // back.
            try
            {
                // The checks form an if/else chain, so each call replaces at most one of the two
                // placeholders. "[CreditNoteGRV]" is not a substring of "[CreditNoteGRV2]" because
                // of the closing bracket, so the first test does not match the second placeholder.
                // If a template holds both, only [CreditNoteGRV] is filled.
                if (pHtmlText.Contains("[CreditNoteGRV]"))
                {
                    pHtmlText = pHtmlText.Replace("[CreditNoteGRV]",getCreditNoteGRVVariable(pOrderNumber, pCreditNoteID, pCreditNoteDetailsList));
                }
                else if (pHtmlText.Contains("[CreditNoteGRV2]"))
                {
                    // Replace substitutes every occurrence of the placeholder with the same
                    // generated table.
                    pHtmlText = pHtmlText.Replace("[CreditNoteGRV2]", getCreditNoteGRV2Variable(pOrderNumber, pCreditNoteID, pCreditNoteDetailsList));
                }

            }
            catch (Exception ex)
            {
                // The exception is logged against the active venue. pHtmlText keeps the value it
                // had before the failing Replace, because the assignment never ran.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionOccurred, "", ex);
            }

            // Returns the input unchanged when neither placeholder is present.
            return pHtmlText;
        }
        //.............................CreditNoteGRV Start...................................
        private string getCreditNoteGRVVariable(string pOrderNumber, int pCreditNoteID, List<GoodsTableDisplayDetails> pCreditNoteDetailsList)
        {
            // This one string serves as both the header background colour and the header text
            // colour.
            string foreColor = "##000000";

            string html = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/  width:100%\">";
            html += "<tbody>";
            html += "<tr>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:20%\"><span style=\"color:" + foreColor + "\">Item</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:7%\"><span style=\"color:" + foreColor + "\">Qty</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Measurement</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:18%\"><span style=\"color:" + foreColor + "\">Reason</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Total (Excl.)</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Tax</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Total (Incl.)</span></th>";
            html += "</tr>";

            // The footer total accumulates TotalIncl only. For two lines of 115 and 57.50 it shows
            // 172.50. An empty list yields just the header and a total of 0.
            decimal CreditNoteTotal = 0;
            foreach (GoodsTableDisplayDetails CreditNoteInfo in pCreditNoteDetailsList)
            {
                html += "<tr>";
                // The product name comes from SdhProduct by ID for each line, not from the details
                // record.
                html += getTableData(SdhProduct.GetProductName(CreditNoteInfo.ProductID), true, "left");
                html += getTableData(CreditNoteInfo.UnitsReturned.ToString(), true, "center");
                html += getTableData(CreditNoteInfo.Measurement.ToString(), true, "left");
                html += getTableData(CreditNoteInfo.ReturnReason, true, "left");
                // Row amounts use SdlCache.ActiveVenue's symbol at build time, while the footer
                // uses mActiveVenue.
                html += getTableData(CreditNoteInfo.TotalExcl.CurrenceyFormat(SdlCache.ActiveVenue.CurrencySymbol).ToString(), true, "right");
                html += getTableData(CreditNoteInfo.TaxAmount.CurrenceyFormat(SdlCache.ActiveVenue.CurrencySymbol).ToString(), true, "right");
                html += getTableData(CreditNoteInfo.TotalIncl.CurrenceyFormat(SdlCache.ActiveVenue.CurrencySymbol).ToString(), true, "right");
                html += "</tr>";
                // The cast converts TotalIncl to decimal so it can be added to the running total.
                CreditNoteTotal += (decimal)CreditNoteInfo.TotalIncl;
            }

            html += "<tr>";
            // The empty cell spans five columns, and with the label and value cells that makes
            // seven, matching the header width.
            html += "<th colspan=\"5\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Total:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + CreditNoteTotal.CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</span></th>";
            html += "</tr>";
            html += "</tbody>";
            html += "</table>";

            return html;
        }
        //.............................CreditNoteGRV Close...................................
        //.............................CreditNoteGRV2 Start...................................
        private string getCreditNoteGRV2Variable(string pOrderNumber, int pCreditNoteID, List<GoodsTableDisplayDetails> pCreditNoteDetailsList)
        {
            string foreColor = "##000000";

            string html = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/  width:100%\">";
            html += "<tbody>";
            html += "<tr>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:20%\"><span style=\"color:" + foreColor + "\">Item</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:7%\"><span style=\"color:" + foreColor + "\">Qty</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Measurement</span></th>";
            // This header order must match the cell order in the loop below: Tax, then Total
            // (Excl.), then Total (Incl.).
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Tax</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Total (Excl.)</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Total (Incl.)</span></th>";
            html += "</tr>";

            decimal CreditNoteTotal = 0;
            foreach (GoodsTableDisplayDetails CreditNoteInfo in pCreditNoteDetailsList)
            {
                html += "<tr>";
                html += getTableData(SdhProduct.GetProductName(CreditNoteInfo.ProductID), true, "left");
                html += getTableData(CreditNoteInfo.UnitsReturned.ToString(), true, "center");
                html += getTableData(CreditNoteInfo.Measurement.ToString(), true, "left");
                html += getTableData(CreditNoteInfo.TaxAmount.CurrenceyFormat(SdlCache.ActiveVenue.CurrencySymbol).ToString(), true, "right");
                html += getTableData(CreditNoteInfo.TotalExcl.CurrenceyFormat(SdlCache.ActiveVenue.CurrencySymbol).ToString(), true, "right");
                html += getTableData(CreditNoteInfo.TotalIncl.CurrenceyFormat(SdlCache.ActiveVenue.CurrencySymbol).ToString(), true, "right");
                html += "</tr>";
                // The footer total sums TotalIncl per line, the same way as in the seven-column
                // version.
                CreditNoteTotal += (decimal)CreditNoteInfo.TotalIncl;
            }

            html += "<tr>";
            // The spacer spans four columns, so the footer covers the same six columns as the
            // header.
            html += "<th colspan=\"4\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Total:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + CreditNoteTotal.CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</span></th>";
            html += "</tr>";
            html += "</tbody>";
            html += "</table>";

            return html;
        }
        //.............................CreditNoteGRV2 Close...................................
        public async Task<string> DoGrListBookmarks(string pText, HTMLDocType pHTMLDocType, SdhReservationModel pRes, List<SdhReservationModel> groupList)
        {
            // This test has no brackets, so it is also true when the text holds only [GR_List2] or
            // [GR_List3]. In that case getGRList type 1 is still awaited, and Replace finds no
            // "[GR_List]" to change.
            if (pText.Contains("GR_List"))
            {
                int type = 1;
                string valueToReplace = pText.Replace("[GR_List]", await getGRList(pHTMLDocType, groupList, type));
                pText = valueToReplace;
            }
            // Likewise, "GR_List2" is tested without brackets. Only the exact "[GR_List2]" token
            // is replaced.
            if (pText.Contains("GR_List2"))
            {
                int type = 2;
                string valueToReplace = pText.Replace("[GR_List2]", await getGRList(pHTMLDocType, groupList, type));
                pText = valueToReplace;
            }
            // Type 3 is the only call that also passes the single reservation pRes, along with the
            // group list.
            if (pText.Contains("GR_List3"))
            {
                int type = 3;
                string valueToReplace = pText.Replace("[GR_List3]", await getGRList(pHTMLDocType, groupList, type, pRes)); //Since 3 receipts are printed on 1 a4, the header needs the 1st member's
                pText = valueToReplace;
            }
            return pText;
        }


              //Have to go via purchase order table for lettering (the actual data)
        //......................PO Details table start.......................................
        private async Task<string> getPODetailsTable(string pOrderNumber, decimal pTaxPercentage, decimal pDeliveryTaxAmount, decimal pDiscountTaxAmount, decimal pDiscountAmount, decimal pDeliveryAmount)
        {
            string foreColor = "##000000";
            // Same CSS-comment marker as the other tables. The header and footer cells share
            // foreColor.
            string html = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/  width:100%\">";

            html += "<tbody>";
            html += "<tr>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Item</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:36%\"><span style=\"color:" + foreColor + "\">Description</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:5%\"><span style=\"color:" + foreColor + "\">Units</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\"><span style=\"color:" + foreColor + "\">Tax</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\"><span style=\"color:" + foreColor + "\">Amount</span></th>";
            html += "</tr>";

            decimal totalTax = 0;
            decimal totalExcl = 0;
            decimal totalIncl = 0;
            decimal addRow;
            // The tax percentage is passed to the lookup and reused below to back tax out of each
            // line total.
            foreach (PurchaseOrderTableInfo purchaseOrderItem in await PurchaseOrderDetails.GetExistingPurchaseOrderTableInfo(pOrderNumber, false, pTaxPercentage))
            {
                // Line tax is extracted from the inclusive total. For example, TotalIncl 115 at
                // 15% gives 115 − 115/1.15 = 15. Lines flagged ExclVat contribute 0, and a 0% rate
                // also yields 0.
                addRow = purchaseOrderItem.ExclVat ? 0 : purchaseOrderItem.TotalIncl - (purchaseOrderItem.TotalIncl / (1 + (pTaxPercentage / 100)));
                html += "<tr>";
                html += getTableData((SdhProduct.GetProductName(purchaseOrderItem.ProductID)), true, "left");
                html += getTableData(SdhProduct.GetProductDescription(purchaseOrderItem.ProductID), true, "left");
                html += getTableData(purchaseOrderItem.UnitsOrdered.ToString(), true, "center");
                // Line amounts are formatted with a custom numeric format string that starts with
                // the venue symbol, not with CurrenceyFormat as the footer uses.
                html += getTableData(addRow.ToString(SdlCache.ActiveVenue.CurrencySymbol + "##,###0.00"), true, "right");
                html += getTableData(purchaseOrderItem.TotalIncl.ToString(SdlCache.ActiveVenue.CurrencySymbol + "##,###0.00"), true, "right");
                html += "</tr>";
                
                // A line with remarks gets an extra row. The remark goes under Description,
                // prefixed with " ** ", and the other cells stay empty, so the column count stays
                // five.
                if(!string.IsNullOrEmpty(purchaseOrderItem.Remarks))
                {
                    html += "<tr>";
                    html += getTableData("", true, "left");
                    html += getTableData(" ** " + purchaseOrderItem.Remarks, true, "left");
                    html += getTableData("", true, "center");
                    html += getTableData("", true, "right");
                    html += getTableData("", true, "right");
                    html += "</tr>";
                }
             
                
                // Subtotal sums each line's stored TotalExcl. Total tax sums the backed-out addRow
                // values, so the two come from different fields.
                totalExcl += purchaseOrderItem.TotalExcl;
                totalIncl += purchaseOrderItem.TotalIncl;
                totalTax += addRow;

            }

            //Need to add the discount and delivery taxes to totalTax to match what the DB has:
            totalTax += pDeliveryTaxAmount - pDiscountTaxAmount;
            // Delivery is added and discount subtracted from the inclusive total. For example,
            // lines of 115 with delivery 10 and discount 5 give a Total Order of 120.
            totalIncl += pDeliveryAmount - pDiscountAmount;

            html += "<tr>";
            // The spacer spans three columns, and with the label and value cells each footer row
            // fills the five header columns.
            html += "<th colspan=\"3\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Subtotal:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + ((totalExcl).CurrenceyFormat(mActiveVenue.CurrencySymbol)) + "</span></th>";
            html += "</tr>";
            html += "<tr>";
            html += "<th colspan=\"3\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Delivery:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + ((pDeliveryAmount).CurrenceyFormat(mActiveVenue.CurrencySymbol)) + "</span></th>";
            html += "</tr>";
            html += "<tr>";
            html += "<th colspan=\"3\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Discount:</span></th>";
            // Discount is negated for display, so a discount of 5 appears as −5 while
            // pDiscountAmount itself stays positive.
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + ((-pDiscountAmount).CurrenceyFormat(mActiveVenue.CurrencySymbol)) + "</span></th>";
            html += "</tr>";
            html += "<tr>";
            html += "<th colspan=\"3\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Total Tax:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + (totalTax).CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</span></th>";
            html += "</tr>";
            html += "<tr>";
            html += "<th colspan=\"3\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Total Order:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + ((totalIncl).CurrenceyFormat(mActiveVenue.CurrencySymbol)) + "</span></th>";
            html += "</tr>";

            html += "</tbody>";
            html += "</table>";

            return html;
        }
        //.......................PO Details table close...............................................
        private async Task<string> getPODetails2Table(string pOrderNumber, decimal pTaxPercentage, decimal pDeliveryTaxAmount, decimal pDiscountTaxAmount, decimal pDiscountAmount, decimal pDeliveryAmount)
        {
            string foreColor = "##000000";
            string html = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/  width:100%\">";
            html += "<tbody>";
            html += "<tr>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:25%\"><span style=\"color:" + foreColor + "\">Item</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:9%\"><span style=\"color:" + foreColor + "\">Qty</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:18%\"><span style=\"color:" + foreColor + "\">Measurement</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\"><span style=\"color:" + foreColor + "\">Total (Incl.)</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\"><span style=\"color:" + foreColor + "\">Tax</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\"><span style=\"color:" + foreColor + "\">Total (Excl.)</span></th>";
            html += "</tr>";
            decimal totalTax = 0;
            // Despite its name, this ends up holding the grand total shown as Total Order.
            decimal taxOnOrder;
            decimal totalExcl = 0;

            string product;
            decimal removeTax;
            int ProdMeasurementID;
            foreach (PurchaseOrderTableInfo purchaseOrderItem in await PurchaseOrderDetails.GetExistingPurchaseOrderTableInfo(pOrderNumber, false, pTaxPercentage))
            {
                // The measurement ID is awaited for every line, so each row costs an extra lookup
                // before the switch.
                ProdMeasurementID = await SdhProduct.GetProductMeasurmentID(purchaseOrderItem.ProductID);
                int measurementID = ProdMeasurementID;
                product = "";
                // The measurement type picks which cached list names the unit. Any type other than
                // Volume or Weight is shown as "Units".
                switch (SdhProduct.GetProductMeasurementType(purchaseOrderItem.ProductID))
                {
                    case MeasurementTypes.Volume:
                        // A positive ID must match an entry in SdlCache.ProductVolumes, because
                        // Name is read straight from the Find result. An ID of 0 or less shows
                        // "Litre", and so does a match named "Unspecified".
                        product = measurementID > 0 ? SdlCache.ProductVolumes.Find(V => V.VolumeID == measurementID).Name.ToString() : "Litre";
                        if (product == "Unspecified")
                            product = "Litre";
                        break;
                    case MeasurementTypes.Weight:
                        // Same rule for weights: a positive ID must be present in
                        // SdlCache.ProductWeights. Otherwise it falls back to "Kilogram", as does
                        // the "Unspecified" name.
                        product = measurementID > 0 ? SdlCache.ProductWeights.Find(W => W.WeightID == measurementID).Name.ToString() : "Kilogram";
                        if (product == "Unspecified")
                            product = "Kilogram";
                        break;
                    default:
                        product = "Units";
                        break;
                }
                // Line tax is the gap between the stored totals. For example, 115 − 100 = 15.
                // ExclVat lines contribute 0 tax.
                removeTax = purchaseOrderItem.ExclVat ? 0 : purchaseOrderItem.TotalIncl - purchaseOrderItem.TotalExcl;

                html += "<tr>";
                html += getTableData((SdhProduct.GetProductName(purchaseOrderItem.ProductID)), true, "left");
                html += getTableData(purchaseOrderItem.UnitsOrdered.ToString(), true, "center");
                html += getTableData(product.ToString(), true, "left");
                html += getTableData(purchaseOrderItem.TotalIncl.ToString(SdlCache.ActiveVenue.CurrencySymbol + "##,###0.00"), true, "right");
                html += getTableData(removeTax.ToString(SdlCache.ActiveVenue.CurrencySymbol + "##,###0.00"), true, "right");
                html += getTableData(purchaseOrderItem.TotalExcl.ToString(SdlCache.ActiveVenue.CurrencySymbol + "##,###0.00"), true, "right");

                html += "</tr>";
                totalExcl += purchaseOrderItem.TotalExcl;
                totalTax += removeTax;
            }
            // The delivery tax is added and the discount tax subtracted, so Total Tax covers the
            // whole order and not just its lines.
            totalTax += pDeliveryTaxAmount - pDiscountTaxAmount;          
            html += "<tr>";
            // Four spacer columns plus the label and value cells match the six header columns.
            html += "<th colspan=\"4\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Subtotal:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + ((totalExcl).CurrenceyFormat(mActiveVenue.CurrencySymbol)) + "</span></th>";
            html += "</tr>";
            html += "<tr>";
            html += "<th colspan=\"4\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Delivery:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + ((pDeliveryAmount).CurrenceyFormat(mActiveVenue.CurrencySymbol)) + "</span></th>";
            html += "</tr>";
            html += "<tr>";
            html += "<th colspan=\"4\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Discount:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + ((-pDiscountAmount).CurrenceyFormat(mActiveVenue.CurrencySymbol)) + "</span></th>";
            html += "</tr>";
            html += "<tr>";
            html += "<th colspan=\"4\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Total Tax:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + (totalTax).CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</span></th>";
            html += "</tr>";
            // Total Order is the subtotal plus tax plus delivery minus discount. For example, a
            // subtotal of 100, line tax of 15, delivery of 10 taxed 1.5 and a discount of 5 taxed
            // 0.75 give tax 15.75 and a total of 100 + 15.75 + 10 − 5 = 120.75.
            taxOnOrder = totalExcl + totalTax + (pDeliveryAmount - pDiscountAmount);
            html += "<tr>";
            html += "<th colspan=\"4\" style=\"background-color:" + foreColor + "\"></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Total Order:</span></th>";
            html += "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + (taxOnOrder).CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</span></th>";
            html += "</tr>";
            html += "</tbody>";
            html += "</table>";
            return html;
        }

    }
}
