/*
 * Fills bookmark placeholders in HTML templates for purchase orders and account statements.
 * DoPurchaseOrderBookmarks finds one detail-table placeholder and replaces it with HTML from a
 * matching table builder. getPODetails3Table builds that table from the order's lines, then adds
 * subtotal, delivery, discount, tax and grand-total rows. DoStatementBookmarks first calls
 * setCurrencyDisplay with the first payment type it can find. It then fills the statement and
 * message placeholders and, when a debtor is given, replaces the PayAccount and PayDeposit markers
 * with shortened payment links whose account amount comes from getBalance.
 */
using AutoMapper;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// Returns a whole HTML table: a seven-column header row, one row per order line, and five
        /// summary rows. The optional amounts default to zero, so without them the delivery and
        /// discount rows show zero and total tax is just the sum of the line taxes.
        /// </summary>
        private async Task<String> getPODetails3Table(string pOrderNumber, decimal pTaxPercentage, decimal pDeliveryTaxAmount = decimal.Zero, decimal pDiscountTaxAmount = decimal.Zero, decimal pDiscountAmount = decimal.Zero, decimal pDeliveryAmount = decimal.Zero)
        {
            // Every header and summary cell uses this value both as its background and as its span
            // text colour, so changing it changes all of them at once.
            string foreColor = "##000000";

            string str_Table = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed; /*newFontSize*/  width:100%\">";
            str_Table += "<tbody>";
            str_Table += "<tr>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:20%\"><span style=\"color:" + foreColor + "\">Item</span></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:middle; width:7%\"><span style=\"color:" + foreColor + "\">Qty</span></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Measurement</span></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:18%\"><span style=\"color:" + foreColor + "\">Remark</span></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Total (Incl.)</span></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Tax</span></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:14%\"><span style=\"color:" + foreColor + "\">Total (Excl.)</span></th>";
            str_Table += "</tr>";

            // totalIncl is not summed in the loop; it is rebuilt from totalExcl, totalTax,
            // delivery and discount after all lines are processed.
            decimal totalTax = 0;
            decimal totalIncl = 0;
            decimal totalExcl = 0;
            foreach (PurchaseOrderTableInfo P in await PurchaseOrderDetails.GetExistingPurchaseOrderTableInfo(pOrderNumber, false, pTaxPercentage))
            {
                str_Table += "<tr>";
                // An ID above zero selects a specific cached volume or weight record; zero or less
                // falls back to the default unit name in the switch below.
                int productMeasurementID = await SdhProduct.GetProductMeasurmentID(P.ProductID);
                string productMeasurement = "";

                switch (SdhProduct.GetProductMeasurementType(P.ProductID))
                {
                    case MeasurementTypes.Volume:
                        // If no cached volume has this ID, Find returns null and reading Name
                        // throws. DoPurchaseOrderBookmarks catches and logs that, and the
                        // placeholder stays unreplaced.
                        productMeasurement = productMeasurementID > 0 ? SdlCache.ProductVolumes.Find(V => V.VolumeID == productMeasurementID).Name.ToString() : "Litre";
                        // A record named Unspecified is treated like a missing ID, so both cases
                        // print Litre.
                        if (productMeasurement == "Unspecified")
                            productMeasurement = "Litre";
                        break;
                    case MeasurementTypes.Weight:
                        // Same lookup and fallback as the volume case, using the weight cache and
                        // Kilogram.
                        productMeasurement = productMeasurementID > 0 ? SdlCache.ProductWeights.Find(W => W.WeightID == productMeasurementID).Name.ToString() : "Kilogram";
                        if (productMeasurement == "Unspecified")
                            productMeasurement = "Kilogram";
                        break;
                    default:
                        productMeasurement = "Units";
                        break;
                }
                // Lines flagged ExclVat add no tax. Otherwise tax is the difference between the
                // two totals, e.g. TotalIncl 115 and TotalExcl 100 give 15.
                decimal itemTax = P.ExclVat ? decimal.Zero : (P.TotalIncl - P.TotalExcl);

                str_Table += getTableData(SdhProduct.GetProductName(P.ProductID), true, "left", 1);
                str_Table += getTableData(P.UnitsOrdered.ToString(), true, "center", 1);
                str_Table += getTableData(productMeasurement.ToString(), true, "left", 1);
                str_Table += getTableData(P.Remarks, true, "left", 1);
                // The currency symbol is put in front of the custom numeric format string, so it
                // prints as a prefix on each amount cell.
                str_Table += getTableData(P.TotalIncl.ToString(SdlCache.ActiveVenue.CurrencySymbol + "##,###0.00"), true, "right", 1);
                str_Table += getTableData(itemTax.ToString(SdlCache.ActiveVenue.CurrencySymbol + "##,###0.00"), true, "right", 1);
                str_Table += getTableData(P.TotalExcl.ToString(SdlCache.ActiveVenue.CurrencySymbol + "##,###0.00"), true, "right", 1);
                str_Table += "</tr>";

                // Only the excl. amount and the tax are summed; each line's TotalIncl is shown but
                // not added up.
                totalExcl += P.TotalExcl;
                totalTax += itemTax;
            }
            // Delivery tax raises the tax total and discount tax lowers it. For example, line
            // taxes 30, delivery tax 1.5 and discount tax 3 give 28.5.
            totalTax += pDeliveryTaxAmount - pDiscountTaxAmount;

            str_Table += "<tr>";
            // The five-column blank cell pushes the label under the Tax column and the value under
            // Total (Excl.), and the four rows below repeat this layout.
            str_Table = str_Table + "<th colspan=\"5\" style=\"background-color:" + foreColor + "\"></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Subtotal:</span></th>";
            // Summary amounts use the CurrenceyFormat extension with mActiveVenue's symbol, while
            // line cells use a format string with SdlCache.ActiveVenue's symbol.
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + totalExcl.CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</span></th>";
            str_Table += "</tr>";

            str_Table += "<tr>";
            str_Table = str_Table + "<th colspan=\"5\" style=\"background-color:" + foreColor + "\"></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Delivery:</span></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + pDeliveryAmount.CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</span></th>";
            str_Table += "</tr>";

            str_Table += "<tr>";
            str_Table = str_Table + "<th colspan=\"5\" style=\"background-color:" + foreColor + "\"></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Discount:</span></th>";
            // The discount is negated for display, so a discount of 20 is printed as a negative
            // 20.
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + (-pDiscountAmount).CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</span></th>";
            str_Table += "</tr>";

            str_Table += "<tr>";
            str_Table = str_Table + "<th colspan=\"5\" style=\"background-color:" + foreColor + "\"></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Total Tax:</span></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + totalTax.CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</span></th>";
            str_Table += "</tr>";

            // Worked example: totalExcl 200, totalTax 28.5, delivery 10 and discount 20 give 200 +
            // 28.5 + (10 − 20) = 218.5.
            totalIncl = totalExcl + totalTax + (pDeliveryAmount - pDiscountAmount);

            str_Table += "<tr>";
            str_Table = str_Table + "<th colspan=\"5\" style=\"background-color:" + foreColor + "\"></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">Total Order:</span></th>";
            str_Table = str_Table + "<th style=\"background-color:" + foreColor + "; text-align:right; font-family: Arial, Helvetica, sans-serif; vertical-align:middle;><span style=\"color:" + foreColor + "\">" + totalIncl.CurrenceyFormat(mActiveVenue.CurrencySymbol) + "</span></th>";
            str_Table += "</tr>";

            str_Table += "</tbody>";
            str_Table += "</table>";
            return str_Table;
        }

        /// <summary>
        /// Replaces only the first placeholder found, checking [Details], then [Details2], then
        /// [Details3], so a template with two of them gets only one filled. String.Replace swaps
        /// every occurrence of that placeholder. On any exception the error is logged and the text
        /// is returned as it was, because pHtmlText is only reassigned after its table has been
        /// built.
        /// </summary>
        public async Task<string> DoPurchaseOrderBookmarks(string pHtmlText, string pOrderNumber, decimal pTaxPercentage, decimal pDeliveryTaxAmount = decimal.Zero, decimal pDiscountTaxAmount = decimal.Zero, decimal pDiscountAmount = decimal.Zero, decimal pDeliveryAmount = decimal.Zero)
        {
            try
            {
                string SubReplace = "";

                // The closing bracket keeps [Details] from matching inside [Details2] or
                // [Details3], so the order of these checks only matters when a template holds
                // several placeholders.
                if (pHtmlText.Contains("[Details]"))
                {
                    string str_Text = pHtmlText;
                    SubReplace = await getPODetailsTable(pOrderNumber, pTaxPercentage, pDeliveryTaxAmount, pDiscountTaxAmount, pDiscountAmount, pDeliveryAmount);
                    pHtmlText = str_Text.Replace("[Details]", SubReplace);
                }
                else if (pHtmlText.Contains("[Details2]"))
                {
                    string str_Text = pHtmlText;
                    SubReplace = await getPODetails2Table(pOrderNumber, pTaxPercentage, pDeliveryTaxAmount, pDiscountTaxAmount, pDiscountAmount, pDeliveryAmount);
                    pHtmlText = str_Text.Replace("[Details2]", SubReplace);
                }
                else if (pHtmlText.Contains("[Details3]"))
                {
                    string str_Text = pHtmlText;
                    SubReplace = await getPODetails3Table(pOrderNumber, pTaxPercentage, pDeliveryTaxAmount, pDiscountTaxAmount, pDiscountAmount, pDeliveryAmount);
                    pHtmlText = str_Text.Replace("[Details3]", SubReplace);
                }
            }
            catch (Exception e)
            {
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.BookmarkError, "", e);
            }
            return pHtmlText;
        }

        /// <summary>
        /// Only the payment-link section is inside a try block. Exceptions from currency setup, the
        /// statement builders or getMessages pass to the caller.
        /// </summary>
        public async Task<String> DoStatementBookmarks(String pText, HTMLDocType pHTMLDocType, SdhReservationModel pRes, List<sTransDispInfo> pTrans, Decimal pBalance, Decimal pUnAllocated, SdhDebtorModel pDebtor, DateTime pStartDate, DateTime pEndDate, StatementType pStatementType)
        {
            // Currency is chosen in this order: the first listed transaction with a payment type,
            // then the debtor's first payment, then the reservation's transactions. When none of
            // these applies, -1 is passed as the payment type.
            if (mActiveVenue.EnforceCurrencyRestriction && pTrans != null && pTrans.Count > 0)
            {
                var tran = pTrans.FirstOrDefault(t => t.mPaymentTypeID > 0);
                // The account ID always comes from the first transaction, even when the payment
                // type comes from a later one.
                await setCurrencyDisplay(tran.mPaymentTypeID, pHTMLDocType, pRes, pTrans[0].mAccountID);
            }
            else if (mActiveVenue.EnforceCurrencyRestriction && pDebtor != null)
            {
                if (pDebtor.DebtorPayments != null && pDebtor.DebtorPayments.Count > 0)
                {
                    await setCurrencyDisplay(pDebtor.DebtorPayments[0].mPaymentTypeID, pHTMLDocType, null, pDebtor.AccountID);
                }
                else if (pRes != null && pRes.ReservationID > 0)
                {
                    // The second argument is true when the reservation belongs to a group folio.
                    List<SdhTransactionModel> trans = await SdhTransaction.GetResGroupTrans(pRes.ReservationID, pRes.GroupReservationFolio > 0);
                    if (trans != null && trans.Count > 0)
                    {
                        SdhTransactionModel Tr = trans.FirstOrDefault(t => t.PaymentTypeID > 0);
                        // If no transaction has a payment type above zero, -1 is passed, the same
                        // as when there are no transactions.
                        await setCurrencyDisplay(Tr?.PaymentTypeID ?? -1, pHTMLDocType, null, pDebtor.AccountID);
                    }
                    else
                    {
                        await setCurrencyDisplay(-1, pHTMLDocType, null, pDebtor.AccountID);
                    }
                }
                else
                {
                    await setCurrencyDisplay(-1, pHTMLDocType, null, pDebtor.AccountID);
                }
            }
            else
            {
                await setCurrencyDisplay(-1, pHTMLDocType, null, -1);
            }

            // Unlike the purchase-order placeholders, each statement placeholder is checked on its
            // own, so one template can contain several and all are filled.
            if (pText.Contains("[Statement]"))
            {
                pText = pText.Replace(@"[Statement]", getStatementTransactions(pHTMLDocType, pTrans, pBalance, pUnAllocated, pDebtor, pStartDate, pEndDate, pStatementType));
            }

            if (pText.Contains("[Statement2]"))
            {
                pText = pText.Replace(@"[Statement2]", getStatementTransactions2(pHTMLDocType, pTrans, pBalance, pUnAllocated, pDebtor, pStartDate, pEndDate, pStatementType));
            }

            if (pText.Contains("[Messages]"))
            {
                pText = pText.Replace(@"[Messages]", await getMessages(pHTMLDocType, pRes, -1));
            }

            // Payment links are built only when a debtor is given. pRes is used inside without a
            // null check, so a null reservation throws and lands in the catch, which removes both
            // markers.
            if (pDebtor != null)
            {
                try
                {
                    // cntid is -1 when the debtor has an account ID above zero, and the
                    // reservation's contact otherwise. Only spaces are encoded on the next line;
                    // other characters go into the URL as they are.
                    string sourceUrl = SdlCache.GetBankingGETUrl() + "?" + "description=" + getReference("Payment", pRes.ReservationID) + "&resid=" + pRes.ReservationID + "&accid=" + pDebtor.AccountID + "&cntid=" + ((pDebtor.AccountID > 0) ? -1 : pRes.ContactID) + "&download=false&venueid=" + SdlCache.ActiveVenue.VenueID;
                    sourceUrl = sourceUrl.ToString().Replace(" ", "%20");
                    string amountText = string.Empty;

                    // The balance is worked out in confirmed-reservation mode when ConfResID is
                    // above zero.
                    decimal Balance = this.getBalance(pTrans, pRes.ConfResID > 0);

                    // A zero balance leaves out the amount parameter entirely instead of sending
                    // 0.00.
                    if (!SdlCache.IsZero(Balance))
                    {
                        amountText = "&amount=" + Balance.ToString("0.00");
                    }

                    // .Result blocks until the shortening service returns. Any failure reaches the
                    // catch below.
                    String ShortenedLink = GuestOnlineAccount.GetShortUrl(new ShortURLParams { LongURL = sourceUrl + amountText, VenueID = SdlCache.ActiveVenue.VenueID }).Result;

                    // The bare word PayAccount, with no brackets, is replaced everywhere it
                    // appears in the text.
                    pText = pText.Replace("PayAccount", "<span>" + "Click" + " <a href='" + ShortenedLink + "'><u>" + "Here" + "</u></a></span>");

                    if (pRes.DepositAmount > 0)
                    {
                        // The deposit link puts the reservation's AgentID in accid, and it uses
                        // the contact only when there is no agent.
                        sourceUrl = SdlCache.GetBankingGETUrl() + "?" + "description=" + getReference("Deposit", pRes.ReservationID) + "&resid=" + pRes.ReservationID + "&accid=" + pRes.AgentID + "&cntid=" + ((pRes.AgentID > 0) ? -1 : pRes.ContactID) + "&download=false&venueid=" + SdlCache.ActiveVenue.VenueID;
                        sourceUrl = sourceUrl.ToString().Replace(" ", "%20");
                        amountText = "&amount=" + pRes.DepositAmount.ToString("0.00");

                        ShortenedLink = GuestOnlineAccount.GetShortUrl(new ShortURLParams { LongURL = sourceUrl + amountText, VenueID = SdlCache.ActiveVenue.VenueID }).Result;

                        pText = pText.Replace("PayDeposit", "<span>" + "Click" + " <a href='" + ShortenedLink + "'><u>" + "Here" + "</u></a></span>");
                    }
                    else
                    {
                        // Without a deposit the marker is removed so it does not show in the
                        // output.
                        pText = pText.Replace("PayDeposit", "");
                    }
                }
                catch (Exception e)
                {
                    // Both markers are cleared, but if the failure came after PayAccount was
                    // replaced, that link stays in the text.
                    Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.BookmarkError, "", e);
                    pText = pText.Replace("PayAccount", "");
                    pText = pText.Replace("PayDeposit", "");
                }
            }
            return pText;
        }

        /// <summary>
        /// Adds up the amounts of the displayed transactions, including levies in one of two ways.
        /// A null list gives 0.
        /// </summary>
        private decimal getBalance(List<sTransDispInfo> pTrans, bool pIsConf)
        {
            decimal transBalance = 0;
            if (pTrans != null)
            {
                foreach (sTransDispInfo T in pTrans)
                {
                    if (pIsConf)
                    {
                        // For confirmed reservations, each transaction adds its linked levy rows,
                        // skipping any row that is the transaction itself. For example, amount 100
                        // with levy rows of 5 and 3 adds 108.
                        decimal Levies = T.mTransacts?.Where(L => L.LevySource_TransactionID > 0 && L.TransactionID != T.mTransactionID).Sum(L => L.Amount) ?? 0;
                        transBalance += T.mAmount + Levies;
                    }
                    else if (!pTrans.Any(ptran => ptran.mLevyID > 0 && ptran.mTransacts.Any(L => L.LevySource_TransactionID == T.mTransactionID)))
                    {
                        transBalance += (T.mAmount + T.mLevies);
                    }
                    else
                    {
                        // Worked example: T of 100 with mLevies 10, referenced by a listed levy
                        // entry of 10, adds 100 here plus 10 from that entry, for 110 in all.
                        transBalance += T.mAmount;
                    }
                }
            }

            return transBalance;
        }

        /// <summary>
        /// Sums the Amount of every nested mTransacts row, skipping entries whose mTransacts is
        /// null. For credit notes, entries with a payment type are also skipped and the total is
        /// negated, so rows of 50 and 20 give −70. A null list gives 0.
        /// </summary>
        private decimal getTransactionTotal(List<sTransDispInfo> pTrans, bool pIsCreditNote)
        {
            if (pTrans != null)
            {
                decimal TransBalance = pTrans.Where(x => x.mTransacts != null && !(pIsCreditNote && x.mPaymentTypeID > 0)).SelectMany(x => x.mTransacts).ToList().Sum(T => T.Amount);
                return pIsCreditNote ? TransBalance * -1 : TransBalance;
            }
            return 0;
        }
    }
}
