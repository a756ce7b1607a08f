/*
 * Produces the "Audit Trail for Cancelled Invoices" report. It hands its title, description lines,
 * period and pByDate to InvoiceAuditTrail, which is built with true; the all-invoices report
 * passes false.
 */
using Infrastructure.Common.Models;
using System;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace TorteBex.Invoices
{
    public class TrialForCancelledInvoices
    {
        public async Task<ReportModel> GetTrailForCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            List<string> tDescription = new List<string>
            {
                "This report lists all the cancelled invoices for the period selected.",
                "The effective date, cancellation or created date can be used as the selection criteria.",
                "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",
                "The report displays the detail of all transactions that appear on the invoice.",
            };

            // Apart from the title and the description, this flag is the only difference from the
            // all-invoices report.
            var tInvoices = new InvoiceAuditTrail(true);

            return await tInvoices.Build("Audit Trail for Cancelled Invoices", tDescription, pStartDate, pEndDate, pByDate);
        }
    }
}
