/*
 * Produces the Accounts Deposits Received report by configuring the shared AccountDepositsReport
 * with the Created date filter and this report's title and description, then returning what its
 * BuildReport yields.
 */
using Infrastructure.Common.Models;
using System;
using System.Threading.Tasks;


namespace TorteBex.Patron_and_Employee_Accounts
{
    public class AccountDepositsReceived
    {
        public async Task<ReportModel> AccountDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            // Same construction as the applied report except for the Created filter and the texts.
            AccountDepositsReport lAccountDepositsReceivedReport = new AccountDepositsReport(AccountDepositDateFilter.Created, "Accounts Deposits Received", "This report generates a list of all deposits that were received during the user specified time period that only apply to patron or employee accounts.");

            return await lAccountDepositsReceivedReport.BuildReport(pStartDate, pEndDate);
        }
    }
}
