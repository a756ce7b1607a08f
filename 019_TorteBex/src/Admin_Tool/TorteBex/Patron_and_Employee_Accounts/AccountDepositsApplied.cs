/*
 * Produces the Accounts Deposits Applied report by configuring the shared AccountDepositsReport
 * with the Effective date filter and this report's title and description, then returning what its
 * BuildReport yields.
 */
using Infrastructure.Common.Models;
using System;
using System.Threading.Tasks;


namespace TorteBex.Patron_and_Employee_Accounts
{
    public class AccountDepositsApplied
    {
        public async Task<ReportModel> AccountDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Apart from the texts, the Effective filter is the only setting that differs from the
            // received report.
            AccountDepositsReport lAccountDepositsAppliedReport = new AccountDepositsReport(AccountDepositDateFilter.Effective, "Accounts Deposits Applied", "This report generates a list of all deposits that were applied during the user specified time period that only apply to patron or employee accounts.");

            return await lAccountDepositsAppliedReport.BuildReport(pStartDate, pEndDate);
        }
    }
}
