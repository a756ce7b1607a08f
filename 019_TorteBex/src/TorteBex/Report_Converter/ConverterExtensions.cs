using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;

namespace TorteBex.ReportConverter
{
    public static class ConverterExtensions
    {
        // a report whose period is given in its sub headers, not as a date range (no "generated for" line)
        public static ReportModel ConvertFromExcel(this ClosedXML pExcelView, string pHeader, List<string> pSubHeaders, List<string> pDescriptions)
        {
            return Converter.ConvertFromExcel(pExcelView, pHeader, pSubHeaders, pDescriptions, DateTime.MinValue, DateTime.MinValue, true);
        }
    }
}
