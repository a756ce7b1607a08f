/*
 * Produces the "Audit Trail for Invoices" report. It passes its title, description lines, period
 * and pByDate to InvoiceAuditTrail, which is built with false; the cancelled-invoices report makes
 * the same call with true.
 */
using Infrastructure.Common.Models;
using System;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace TorteBex.Invoices
{
    public class TrialForInvoices
    {
        public async Task<ReportModel> GetTrailForInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            List<string> tDescription = new List<string>
            {
                "This report lists all invoices for the period selected.",
                "The effective date or creation date can be used as the selection criteria.",
                "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",
                "The report displays the detail of all transactions that appear on the invoice.",
            };

            // Date selection by pByDate, and the rest of the report, happen inside
            // InvoiceAuditTrail.Build.
            var tInvoices = new InvoiceAuditTrail(false);

            return await tInvoices.Build("Audit Trail for Invoices", tDescription,pStartDate, pEndDate, pByDate);
        }
    }
}
