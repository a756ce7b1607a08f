/*
 * Builds the Gratuities spreadsheet, listing either paid tips for a date range or outstanding
 * tips, as chosen by pPaidGratuities. Fetched tip transactions are sorted by staff member and then
 * by effective date, and each is written on its own row. When the staff member changes, a bold
 * subtotal row is written for the previous member and that member's detail rows are grouped. A
 * final subtotal and a grand total close the sheet, and an empty fetch produces a single message
 * cell instead.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

// using BelraBex = Infrastructure.Common.Services.BelraBex;
using SdhTransaction = global::BelraBex.SdhTransaction;
using DBUtils = global::BelraBex.DBUtils;

namespace TorteBex.Transactions
{
    public class GratuitiesReport
    {
        /// <summary>
        /// mRow starts on the header row and is incremented before each detail or subtotal row is
        /// written, so it points at the last row written.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        ClosedXML mExcelView;


        public async Task<ReportModel> GetGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
        {
            mExcelView = new ClosedXML("Gratuities");

            decimal staffTot = 0;
            decimal grandTot = 0;
            int startRow = 0;
            string tmpStaffMember = "";
            bool firstLine = true;
            string header = "";

            List<string> description = new List<string> { "This report generates either a list of all outstanding gratuities to be paid, or a list of gratuities that were paid between a user specified date, depending on the user's choice.", "The report lists the names of the staff members the gratuity is assigned to, the amounts, and a total amount for all gratuities between that period or outstanding." };

           var list= await SdhTransaction.GetTipTransactions(pPaidGratuities, pPaidGratuities, pStartDate, pEndDate);
            if (list.Count > 0)
            {
                // The subtotal logic relies on this sort, because it needs each member's rows to
                // be contiguous.
                list = (list.OrderBy(t => t.StaffMember).ThenBy(t => t.DateEffective)).ToList();
                if (pPaidGratuities)
                {
                    header = "Gratuities paid " + pStartDate.ToString("dd/MM/yyyy") + " to " + pEndDate.ToString("dd/MM/yyyy");
                }
                else
                {
                    header = "Gratuities";
                }

                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);

                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 22);
                mExcelView.setCellValue(mRow, mCol++, "Staff Member");

                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellValue(mRow, mCol++, "Folio");

                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setCellValue(mRow, mCol++, "Transaction ID");

                mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setCellValue(mRow, mCol++, "Effective");

                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "Terminal");

                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                mExcelView.setColWidth(mCol, 16);
                mExcelView.setCellValue(mRow, mCol++, "Amount");

                bool recFound = false;

                foreach (var item in list)
                {
                    // Only items whose paid flag matches the requested report are written;
                    // recFound records whether any were.
                    if (item.TipPaid == pPaidGratuities)
                    {
                        recFound = true;

                        // Trace with the header on row 1: the first item sets startRow to 2 and is
                        // written on row 2, and a second item for the same member goes on row 3. A
                        // new member then puts the subtotal on row 4, groups rows 2 to 3, leaves
                        // row 5 blank and starts at row 6.
                        if (tmpStaffMember != item.StaffMember)
                        {
                            
                            if (!firstLine)
                            {
                                mRow++;
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 1, tmpStaffMember);
                                mExcelView.setCellValue(mRow, 6, staffTot);
                                mExcelView.group(startRow, mRow - 1);
                                staffTot = 0;
                                mRow++;
                            }
                            else
                            {
                                firstLine = false;
                            }

                            startRow = mRow + 1;
                            tmpStaffMember = item.StaffMember;
                        }

                        // grandTot covers every written item, while staffTot covers only the
                        // current member and is cleared after each subtotal.
                        grandTot = grandTot + item.Amount;
                        staffTot = staffTot + item.Amount;
                        mRow++;
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol++, item.StaffMember);
                        // Items without a positive reservation ID get a text placeholder in the
                        // Folio column.
                        mExcelView.setCellValue(mRow, mCol++, item.ReservationID <= 0 ? "n\\a" : item.ReservationID.ToString());
                        mExcelView.setCellValue(mRow, mCol++, item.TransactionID);
                        mExcelView.setCellValue(mRow, mCol++, item.DateEffective.ToString());
                        mExcelView.setCellValue(mRow, mCol++, item.POSTerminal);
                        mExcelView.setCellValue(mRow, mCol++, item.Amount);
                    }
                }

                if (recFound)
                {
                    // The Effective column starts with a date-and-time format; once detail rows
                    // exist it is switched to date only.
                    mExcelView.setColFormat(4, "dd/MM/yyyy");
                }

                // Closes the last member's block, because no later change of member inside the
                // loop will trigger its subtotal.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, tmpStaffMember);
                mExcelView.setCellValue(mRow, 6, staffTot);
                mExcelView.group(startRow, mRow - 1);

                // The two increments leave a blank row between the last subtotal and the grand
                // total, whose label in column 5 says whether it is paid or outstanding.
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 5, pPaidGratuities ? "Total Paid" : "Total Outstanding");
                mExcelView.setCellValue(mRow, 6, grandTot);
                mExcelView.setColFormat(6, mExcelView.getCurrencyFormat());
            }
            else
            {
                // mCol is still 1 here, so the first column is widened to fit the message in cell
                // A1; the header passed to the converter stays empty.
                mExcelView.setColWidth(mCol, 50);
                mExcelView.setCellValue(1, 1, "There are no " + (pPaidGratuities ? "gratuities paid for selected period." : "outstanding gratuities to be paid."));
            }

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

 	}
}
