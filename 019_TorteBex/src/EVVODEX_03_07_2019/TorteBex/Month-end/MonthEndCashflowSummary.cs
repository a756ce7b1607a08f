/*
 * Produces the one-page Cashflow Summary for a single month-end. It first reads the month-end
 * date, then runs one query that returns three sums: payments received, future-dated deposits and
 * refunds. Payment types are split by their ShowRefund flag. The sums are written on alternating
 * rows, and a final formula adds payments and refunds. mRow is the write cursor, and the formula
 * depends on it starting at 1.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Month_End
{
    public class MonthEndCashflowSummary
    {
        private ClosedXML mExcelView;
        private int mRow = 1;

        public async Task<ReportModel> GetMonthEndCashflowSummaryReport(int pMonthEndID)
        {
            mExcelView = new ClosedXML("Cashflow Summary");

            // The date is used twice: in the sub-header and as the @MonthEndDate query parameter.
            var monthEnd = await getMonthEndDate(pMonthEndID);
            
            var description = new List<string>
            {
                "This report generates a summary of the cashflow for the user selected Month-end.",
                "Total payments received, future dated deposits received, refunds paid and the total as reflected in the bank can be viewed on the report."
            };

            var subHeaders = new List<string>
            {
                string.Format("Cashflow Summary for Month-end ({0} - {1:MMMM yyyy})", pMonthEndID, monthEnd)
            };

            mExcelView.setColWidth(1, 60);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColWidth(3, 55);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);

            // The query has three scalar subqueries. The first is every payment in the month-end
            // whose type is not a refund type. The second is the same set restricted to
            // reservation transactions dated after the month-end date. The third is payments whose
            // type is both active and a refund type. With no outer FROM, the query returns exactly
            // one row, and each sum is NULL when nothing matches.
            var sqlCashFlowTotals = "SELECT (SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) " 
                                    + "WHERE MonthEndID= " + pMonthEndID + " AND PaymentTypeID IS NOT NULL AND PaymentTypeID NOT IN "
                                    + "(SELECT SdlPaymentTypes.PaymentTypeID FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + "))"
                                    + ",(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) "
                                    + "WHERE MonthEndID= " + pMonthEndID + " AND DateEffective>@MonthEndDate "
                                    + "AND ReservationID IS NOT NULL AND PaymentTypeID IS NOT NULL AND PaymentTypeID NOT IN "
                                    + "(SELECT SdlPaymentTypes.PaymentTypeID FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + "))"
                                    + ",(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) "
                                    + "WHERE MonthEndID= " + pMonthEndID + " AND PaymentTypeID IS NOT NULL AND PaymentTypeID IN "
                                    + "(SELECT SdlPaymentTypes.PaymentTypeID FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.IsActive=" + DatabaseHandler.SQLBoolean(true)
                                    + " AND SdlPaymentTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + "))";

            try
            {
                var rdr = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(
                                                    sqlCashFlowTotals,
                                                        new List<DBParam>
                                                        {
                                                            new DBParam
                                                            {
                                                              Name = "@MonthEndDate",
                                                              DBType = DbType.DateTime,
                                                              Value = monthEnd
                                                            }
                                                        })
                                                    );

                // Given the single-row query, this test passes whenever the query succeeds.
                if (rdr.Rows.Count > 0)
                {
                    mExcelView.setCellValue(mRow, 1, "Bank statement position");
                    mExcelView.setRowFontBold(mRow);
                    // Labels go on odd rows: 1 for the heading, 3 for payments, 5 for future
                    // deposits, 7 for refunds and 9 for the total.
                    mRow++; mRow++;
                    mExcelView.setCellValue(mRow, 1, "Total payments received");
                    mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDecimal(rdr.Rows[0].ItemArray[0]));
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mRow++; mRow++;
                    mExcelView.setCellValue(mRow, 1, "Future dated deposits received");
                    mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDecimal(rdr.Rows[0].ItemArray[1]));
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, 3, "(deposits received that must be allocated to suspense account)");
                    mRow++; mRow++;
                    mExcelView.setCellValue(mRow, 1, "Refunds paid");
                    mExcelView.setCellValue(mRow, 2, DBUtils.SQLObjectGetDecimal(rdr.Rows[0].ItemArray[2]));
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    mRow++; mRow++;
                    mExcelView.setCellValue(mRow, 1, "Total as reflected in the bank (Total payments received + Refunds paid)");
                    mExcelView.setRowFontBold(mRow);
                    // The formula refers to fixed cells (3, 2) and (7, 2), which are the payments
                    // and refunds values only when writing starts at row 1. Future-dated deposits
                    // are not part of the sum.
                    mExcelView.setCellFormula1(mRow, 2, "=(" + mExcelView.getCellName(3, 2) + "+" + mExcelView.getCellName(7, 2) + ")");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the data", ex);
            }

            // Both date arguments are the current date, not the month-end date.
            return Converter.ConvertFromExcel(mExcelView, "Cashflow Summary", subHeaders, description, Methods.GetCurrentDate(), Methods.GetCurrentDate(), true);
        }

        /// <summary>
        /// Returns the current date if the month-end ID is not found. If several rows match, the
        /// last one read wins.
        /// </summary>
        private async Task<DateTime> getMonthEndDate(int pMonthEndID)
        {           
            var monthEndDate = Methods.GetCurrentDate();
            
            try
            {
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID="
                                                                       + pMonthEndID, ""));
                foreach (var dr in dt.Rows)
                {
                    monthEndDate = DBUtils.SQLObjectGetDateTime(((DataRow)dr).ItemArray[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Month-end Date", ex);
            }          

            return monthEndDate;
        }
    }
}
