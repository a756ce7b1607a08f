/*
 * Builds the plain-text payout slip for a cash payout transaction and hands it to the terminal's
 * printer as a slip-printer job. The header is the active venue's centred details, including the
 * default tax's name as the label for the VAT number. Below it come the operator, the print and
 * payout dates, the terminal, the payout amount with its wrapped reason, a cash line, and blank
 * name and signature lines. Returns null when an argument is missing or when building the text
 * throws, and the exception is then logged.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using System;

namespace BelraBex.Point_Of_Sale.Printing.Unformatted
{
    public class PayoutSlip : Formatted.ProcessSlip
    {
        public static SlipConstructorData GetPayOutSlip(SdhTransactionModel pTran, SdhTerminalModel pPosTerminal, string pUserName)
        {
            // All three inputs are needed to build the slip, so a missing one gives null before
            // any venue or tax lookup is made.
            if (pTran == null || pPosTerminal == null || string.IsNullOrEmpty(pUserName))
                return null;

            string buffer = string.Empty;

            try
            {
                SdlVenueInfoModel venueInfo = SdlCache.ActiveVenue;

                // Get relevant tax information
                var taxInfo = SdhTaxes.GetTaxInfo(SdhTaxes.GetDefaultTaxID());

                buffer = CenterText(venueInfo.Name, false);
                buffer += CenterText("Reg# : " + venueInfo.CompanyRegNo, true);
                buffer += CenterText(taxInfo.mName + "# : " + venueInfo.VATRegNo, true);
                buffer += CenterText("Tel : " + (venueInfo.TelBusiness != null ? venueInfo.TelBusiness : ""), true);
                buffer += CenterText("Fax : " + (venueInfo.TelFax != null ? venueInfo.TelFax : ""), true);
                buffer += CenterText("Email : " + (venueInfo.EmailManager != null ? venueInfo.EmailManager : ""), true);
                buffer += CenterText("Website : " + (venueInfo.WebSite != null ? venueInfo.WebSite : ""), true);

                buffer += "\n\nOperator : " + pUserName.Trim();
                buffer += "\nPrint Date : " + Methods.GetCurrentDate().ToString("ddd dd/MM/yyyy HH:mm");
                buffer += "\nPayout Date : " + pTran.DateCreated.ToString("ddd dd/MM/yyyy HH:mm");
                // The terminal number is shown alone when it equals the name, so "3"/"3" prints
                // "3" but "3"/"Bar" prints "3 - Bar".
                buffer += "\n\nTerminal : " + (pPosTerminal.TermNo.Equals(pPosTerminal.TermName) ? pPosTerminal.TermNo : pPosTerminal.TermNo + " - " + pPosTerminal.TermName);
                // Each body line is laid out to 40 characters to match the 40-column word wrap:
                // "Payout" (6) + 25 spaces + amount padded to 9 makes 40. An amount of 12.5 prints
                // right-aligned as "12.50".
                buffer += "\nPayout" + string.Empty.PadRight(25) + pTran.Amount.ToString("0.00").PadLeft(9);
                buffer += "\n" + WordWrap(pTran.PayoutReason, 40);
                // "Cash" (4) + 27 spaces + 9 also totals 40. The " 0.00" format adds a literal
                // leading space, so 12.5 becomes " 12.50" before padding.
                buffer += "\n\nCash" + string.Empty.PadRight(27) + pTran.Amount.ToString(" 0.00").PadLeft(9);
                // "Name & Surname " (15) + 25 underscores and "Signature " (10) + 30 underscores
                // both fill the 40-character width.
                buffer += "\n\nName & Surname " + string.Empty.PadRight(25, '_');
                buffer += "\n\n\nSignature " + string.Empty.PadRight(30, '_');
            }
            catch (Exception exc)
            {
                // On any failure, the exception is logged against the active venue and null is
                // returned, so no partial slip reaches the printer.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, default(LordaliaLogType), "", exc);
                return null;
            }

            return new SlipConstructorData(pPosTerminal.Printer, buffer, SlipTypes.SlipPrinter);
        }
    }
}
