using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Messages;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Helpers
{
    /// <summary>
    /// The terms of a report template: a template writes a term as {Term}; converting the template puts the
    /// term's text in its place.
    /// </summary>
    public class DictionaryTermList : Dictionary<string, string>
    {
        /// <summary>
        /// Lines each cell of the cashup slip's content blocks holds: the slip is filled line by line per
        /// payment type, transaction and attendant
        /// </summary>
        public const int CashupCellLines = 60;

        public DictionaryTermList()
        {
            // the cashup slip's heading captions
            Add("CashupReport", "Cash Up Report Revenue/Expenses");
            Add("Outlet", "Outlet:");
            Add("Currency", "Currency:");
            Add("Unit", "Unit:");
            Add("Cashups", "Cashups:");
            Add("DateAndTime", "Date and Time:");
            Add("CashupDate", "Cashup Date:");
            Add("Printed", "Printed:");

            // the cashup texts
            Add(nameof(CashUpMessages.Dept1), CashUpMessages.Dept1);
            Add(nameof(CashUpMessages.Dept2), CashUpMessages.Dept2);
            Add(nameof(CashUpMessages.Revenue), CashUpMessages.Revenue);
            Add(nameof(CashUpMessages.Communications), CashUpMessages.Communications);
            Add(nameof(CashUpMessages.MakeChange), CashUpMessages.MakeChange);
            Add(nameof(CashUpMessages.OfferCash), CashUpMessages.OfferCash);
            Add(nameof(CashUpMessages.ClosedAccount), CashUpMessages.ClosedAccount);
            Add(nameof(CashUpMessages.ClosedReservation), CashUpMessages.ClosedReservation);
            Add(nameof(CashUpMessages.CashDenominations), CashUpMessages.CashDenominations);
            Add(nameof(CashUpMessages.POSCashupTotal), CashUpMessages.POSCashupTotal);
            Add(nameof(CashUpMessages.TIHCashupTotal), CashUpMessages.TIHCashupTotal);
            Add(nameof(CashUpMessages.UserCashAmount), CashUpMessages.UserCashAmount);
            Add(nameof(CashUpMessages.UserPayoutAmount), CashUpMessages.UserPayoutAmount);
            Add(nameof(CashUpMessages.UserRefundCashAmount), CashUpMessages.UserRefundCashAmount);
            Add(nameof(CashUpMessages.UserTIHTotals), CashUpMessages.UserTIHTotals);
            Add(nameof(ReportMessages.PaymentsText), ReportMessages.PaymentsText);
            Add(nameof(ReportMessages.RefundsText), ReportMessages.RefundsText);
            Add(nameof(ReportMessages.RevenueText), ReportMessages.RevenueText);
            Add(nameof(ReportMessages.CommunicationRevenueText), ReportMessages.CommunicationRevenueText);
        }

        /// <summary>
        /// Puts the terms' texts into a text that holds {Term}s
        /// </summary>
        public string Convert(string pText)
        {
            if (string.IsNullOrEmpty(pText) || pText.IndexOf('{') < 0)
                return pText;

            foreach (var term in this)
                pText = pText.Replace("{" + term.Key + "}", term.Value);

            return pText;
        }

        /// <summary>
        /// Makes the cashup slip template (Resources/ReportTemplates/CashupReportModel.json) ready to fill: puts the
        /// terms' texts into its title and headings and gives each cell of its two content blocks its lines
        /// </summary>
        public ReportModel CashupReportConvert(ReportModel pReportModel)
        {
            if (pReportModel == null)
                return null;

            pReportModel.ReportTitle = Convert(pReportModel.ReportTitle);
            pReportModel.Header = Convert(pReportModel.Header);
            convertHeader(pReportModel.ReportHeadingA);
            convertHeader(pReportModel.ReportHeadingB);
            convertSection(pReportModel.DynamicContentA);
            convertSection(pReportModel.DynamicContentB);

            return pReportModel;
        }

        private void convertHeader(ReportHeader pHeader)
        {
            if (pHeader?.Lines == null)
                return;

            for (int i = 0; i < pHeader.Lines.Count; i++)
                pHeader.Lines[i] = Convert(pHeader.Lines[i]);
        }

        private void convertSection(ReportModel.Section pSection)
        {
            if (pSection?.Rows == null)
                return;

            foreach (var row in pSection.Rows.Where(r => r?.Cells != null))
            {
                foreach (var cell in row.Cells.Where(c => c != null))
                {
                    if (cell.Lines == null)
                        cell.Lines = new List<string>();

                    for (int i = 0; i < cell.Lines.Count; i++)
                        cell.Lines[i] = Convert(cell.Lines[i]) ?? string.Empty;

                    while (cell.Lines.Count < CashupCellLines)
                        cell.Lines.Add(string.Empty);
                }
            }
        }
    }
}

namespace Infrastructure.Common.Resources
{
    /// <summary>
    /// The printers a queued print job names; the print queue matches the name against the printers set up on
    /// the terminal
    /// </summary>
    public static class Printers
    {
        /// <summary>
        /// The printer of the back-office reports (cashup slip)
        /// </summary>
        public const string SdlFR_Reports = "SdlFR_Reports";
    }
}
