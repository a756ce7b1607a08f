/*
 * Part of PdfReport: it keeps a report model in a field and returns the output bytes through
 * GetBytes, which Converter.ConvertToPDF calls.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Drawing.Printing;

namespace TorteBex.ReportConverter
{
    public partial class PdfReport
    {
        private ReportModel mReport;

        public byte[] GetBytes()
        {
            return new byte[] { };
        }
    }
}
