/*
 * Builds an Excel sheet of the SMS messages sent for the active venue within a date range and
 * converts it into a report model. It writes a bold header row, sets the format and width of each
 * column, then posts a search with the venue id and both dates to the SHD service's /Sms/Search
 * endpoint. Each returned message becomes one row. mCol and mRow act as the write cursor.
 */
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.SHD.Models;
using static Infrastructure.Common.SHD.Structs;
using Newtonsoft.Json;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Threading.Tasks;
using Wrapper;

namespace TorteBex.FrontDesk
{
    public class SMS
    {
        // ============================ PRIVATE DATA

        private ClosedXML mExcelView;
        private int mCol, mRow;

        // ============================ SMS REPORT

        public async Task<ReportModel> SMSReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();
            string header = "SMS";
            description.Add("SMS");
            description.Add("This report generates a list of all SMSs sent, where the effective date falls between the user specified period.");

            // A new sheet is created on each call, and the cursor fields restart at row 1, column
            // 1.
            mExcelView = new ClosedXML("SMS");
            mCol = 1;
            mRow = 1;
            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Date");
            mExcelView.setCellValue(mRow, mCol++, "Guest Name");
            mExcelView.setCellValue(mRow, mCol++, "Tel Number");
            mExcelView.setCellValue(mRow, mCol++, "Message");
            mRow++;
            mCol = 1;

            mExcelView.setPageOrientation(true);

            // Formats are applied after the header row is written and set up columns 1 to 4 in the
            // same order as the header titles.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontBold(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 16);      // DATE

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontBold(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);   // GUEST NAME

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 30);   // TEL NUMBER

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 110);    // MESSAGE
                                                    
            // The search filters on the active venue's id and the two dates passed in.
            SHDSmsSearchParam pTransDateRange = new SHDSmsSearchParam
            {
                pClientID = GarletorCache.ActiveVenue.VenueID,
                pStartDate = pStartDate,
                pEndDate = pEndDate
            };

            // A null result leaves only the header row in the report.
            Smss[] arrList = await new CommunicationWrapper(APIs.SHD).PostAsync<Smss[]>("/Sms/Search", (pTransDateRange));
            if (arrList != null)
            {
                for (int i = 0; i < arrList.Length; i++)
                {
                    mCol = 1;
                    // DateSend is written as text using its default ToString form.
                    mExcelView.setCellValue(mRow, mCol++, arrList[i].DateSend.ToString());              // DATE 
                    mExcelView.setCellValue(mRow, mCol++, arrList[i].Name);              // GUEST NAME
                    mExcelView.setCellValue(mRow, mCol++, arrList[i].TelNumber);              // TEL NUMBER
                    // Newlines become spaces, so each message stays on one line of its cell.
                    mExcelView.setCellValue(mRow, mCol++, (arrList[i].Smsdata).Replace("\n", " "));              // MESSAGE


                    // mCol is reset at the top of each iteration rather than here.
                    mRow++;
                }
            }

            // =========================== RETURN REPORT

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

    }
}
