/*
 * Helpers shared by spreadsheet imports. One loads an uploaded file's bytes into a ClosedXML
 * workbook, one copies a cell range into a string DataTable, and one turns a possibly null object
 * into text. Derived importers call ConvertFileToWorkbook first, then pass a range of its sheet to
 * ReadFileToDataTable.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Structs;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace TorteBex.Imports
{
    public class ImportHelper
    {
        public static async Task<XLWorkbook> ConvertFileToWorkbook(PostedFile pFileData)
        {
            using (var memStream = new MemoryStream())
            {
                await memStream.WriteAsync(pFileData.Data, 0, pFileData.Data.Length);
                // Rewinds after the write so the workbook reads from the first byte.
                memStream.Seek(0, SeekOrigin.Begin);

                var tWbk = new XLWorkbook(memStream);

                return tWbk;
            }
        }

        public static DataTable ReadFileToDataTable(IXLRange pRange)
        {
            DataTable tDT = new DataTable();

            int tCell = 1;

            // One DataTable column per range column, named "1", "2" and so on, so callers read
            // cells by position rather than by header.
            foreach (IXLRangeColumn C in pRange.Columns())
            {
                tDT.Columns.Add(tCell.ToString());

                tCell++;
            }

            foreach (IXLRangeRow R in pRange.Rows())
            {
                //initilize row
                tDT.Rows.Add();
                // The cells of each range row go, in enumeration order from index 0, into the
                // DataTable row just added.
                tCell = 0;

                foreach (IXLCell cell in R.Cells())
                {
                    tDT.Rows[tDT.Rows.Count - 1][tCell] = cell.Value.ToString();

                    tCell++;
                }
            }

            return tDT;
        }

        public static string GetValue(object pObject)
        {
            // null gives ""; anything else gives its ToString text.
            return pObject != null ? pObject.ToString() : "";
        }
    }
}
