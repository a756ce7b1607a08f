/*
 * Static entry points that move a report between forms. A ReportModel becomes Excel or PDF bytes
 * through ToExcelReport and PdfReport, and a filled ClosedXML sheet becomes a ReportModel through
 * FromExcelReport. The three ConvertFromExcel overloads differ only in whether sub-headers are
 * given and where they sit in the argument list.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Text;

namespace TorteBex.ReportConverter
{
    public class Converter
    {
        public static byte[] ConvertToExcel(ReportModel pReport)
        {
            var tExcelReport = new ToExcelReport(pReport);
            return tExcelReport.GetBytes();
        }
        public static byte[] ConvertToPDF(ReportModel pReport)
        {
            var tPdfReport = new PdfReport(pReport);
            return tPdfReport.GetBytes();
        }
        public static ReportModel ConvertFromExcel(ClosedXML pExcelView, string pHeader, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate)
        {
            // Supplies an empty sub-header list and keeps the generated-for text.
            return ConvertFromExcel(pExcelView, pHeader, pDescriptions, pStartDate, pEndDate, new List<string>(), false);
        }
        public static ReportModel ConvertFromExcel(ClosedXML pExcelView, string pHeader, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate, List<string> pSubHeaders, bool pExcludeGeneratedForText = false)
        {
            var tReportViewer = new FromExcelReport(pExcelView, pHeader, pSubHeaders, pDescriptions, pStartDate, pEndDate, pExcludeGeneratedForText);
            return tReportViewer.GetReportViewer();
        }
        /// <summary>
        /// Takes the sub-headers before the descriptions instead of after the dates. Both overloads
        /// pass the arguments to FromExcelReport in the same order.
        /// </summary>
        public static ReportModel ConvertFromExcel(ClosedXML pExcelView, string pHeader, List<string> pSubHeaders, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate, bool pExcludeGeneratedForText = false)
        {
            var tReportViewer = new FromExcelReport(pExcelView, pHeader, pSubHeaders, pDescriptions, pStartDate, pEndDate, pExcludeGeneratedForText);
            return tReportViewer.GetReportViewer();
        }
    }
}
