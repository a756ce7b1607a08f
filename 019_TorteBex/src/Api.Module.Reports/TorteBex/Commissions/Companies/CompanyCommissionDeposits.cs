/*
 * Provides two company deposit reports that differ only in the date filter and text they hand to a
 * shared CompanyDepositsReport builder: one selects by effective date, the other by created date.
 * Each method fills a description list, constructs the builder and returns the awaited result of
 * BuildReport for the given range.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
// using TorteBex.Reports;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteBex.Companies
{
    /// <summary>
    /// This method returns all of the commission deposit transactions applied within a specified period
    /// </summary>
    public class CompanyDepositsApplied
    {
        public async Task<ReportModel> CompanyDepositsAppliedReport( DateTime pStartDate, DateTime pEndDate)
        {
            var description = new List<string>
            {
                "This reports lists all deposits that must be applied during a selected period.", "The effective date of each deposit must fall within the date range selected.", "The company that pays the account is the entity displayed on the report."              
            };
            // The Effective filter matches the description that each deposit's effective date must
            // fall within the range; the dates are passed on unchanged.
            CompanyDepositsReport depReport = new CompanyDepositsReport( CompanyDepositDateFilter.Effective, "Company  Deposits Applied", description, "Account Deposits Applied");
            return await depReport.BuildReport(pStartDate, pEndDate);
        }
    }

    /// <summary>
    /// This method returns all deposits received within a specified period
    /// </summary>
    public class CompanyDepositsReceived
    {
        public async Task<ReportModel> CompanyDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            var description = new List<string>
            {
                "This report lists all deposit received within a selected date range.", "The Bank date is used to determine if a transaction falls within the date range.", "The company that pays the account is the entity displayed on the report."
            };
            // This report passes the Created filter to the same builder; only the filter and the
            // text differ from the applied report.
            CompanyDepositsReport depReport = new CompanyDepositsReport(CompanyDepositDateFilter.Created, "Company Deposits Received", description, "Account Deposits Received");
            return await depReport.BuildReport(pStartDate, pEndDate);
        }
    }
}
