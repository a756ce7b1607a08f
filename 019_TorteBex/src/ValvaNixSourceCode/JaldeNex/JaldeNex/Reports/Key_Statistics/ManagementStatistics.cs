/*
 * Builds a management statistics spreadsheet for a date range and converts it into a report model.
 * ManagementStatisticsReport resets the shared row and column cursor, stores the dates and awaits
 * printManagementStats. That method lays out four sections (invoices, cash payments, credit card
 * payments and stats), each with header rows, one SQL query and a call to packManagementStatsData,
 * which writes the returned rows at the cursor. Total rows use SUM formulas over the row span that
 * each section has just filled, so the cursor positions recorded before and after each fill must
 * stay in step. Overlapping calls on one instance would share the same sheet and cursor fields.
 */
using ClosedXML;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using DatabaseHandlers;
using static BelraBex.DBUtils;
using static BelraBex.SdlCache;

namespace TorteBex.Key_Statistics
{
    /// <summary>
    /// Produces the management statistics sheet. All per-run state lives in instance fields that
    /// ManagementStatisticsReport sets up before the sheet is drawn.
    /// </summary>
    public class ManagementStatistics
    {
        /// <summary>
        /// Selects how packManagementStatsData treats a result table: as row-per-record output,
        /// filtered by payment type for the two payment sections, or as the single-row stats block.
        /// </summary>
        private enum ManagementStatsReportSections
        {
            Invoices,
            CashPayments,
            CreditCardPayments,
            Stats
        }

        /// <summary>
        /// Sheet being built, created fresh on each ManagementStatisticsReport call and handed to
        /// the converter at the end.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Shared 1-based write cursor, advanced both by printManagementStats and by
        /// packManagementStatsData. Each method relies on where the other left it.
        /// </summary>
        private int mCol;
        private int mRow;

        /// <summary>
        /// Report period. Only the date part reaches the SQL parameters.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// From an invoice date to invoice date standard report.
        /// </summary>
        public async Task<ReportModel> ManagementStatisticsReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> description = new List<string>();
            string header = "Management Statistics";
            
            description.Add("Management Statistics");
            description.Add("This report displays all invoiced reservations, as well as any payments where the arrival or departure of the reservation date falls on or between the user specified time period.");

            // The sheet must exist before printManagementStats runs, because every layout call
            // writes through this field.
            mExcelView = new ClosedXML("Management Statistics");

            mCol = 1;
            mRow = 1;

            mStartDate = pStartDate;
            mEndDate = pEndDate;

            // The sheet is fully written once this returns, so the conversion below sees all four
            // sections.
            await printManagementStats();

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Management statistics payments report
        /// </summary>
        private async Task printManagementStats()
        {
            // Columns 6 and 7 (VAT and amount) are the only ones totalled, because the total loops
            // run from 6 to colCount - 1.
            int colCount = 8;
            int sectionStartRow = 0;
            StringBuilder sql = new StringBuilder();

            List<DBParam> parms = new List<DBParam>();

            // Both parameters take .Date, so any time of day is dropped. The same list is reused
            // by all three queries.
            parms.Add(new DBParam()
            {
                Name = "@StartDate",
                DBType = DbType.DateTime,
                Value = mStartDate.Date
            });
            parms.Add(new DBParam()
            {
                Name = "@EndDate",
                DBType = DbType.DateTime,
                Value = mEndDate.Date
            });

            //landscape
            mExcelView.setPageOrientation(true);

            mCol = 1;
            // Data starts at row 8, leaving rows 1 to 7 free on the sheet.
            mRow = 8;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "INVOICES");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mRow++; mRow++;

            mCol = 1;
            // Row 10 is the invoice column header. Rows from 11 onward hold invoice data.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Folio"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Product"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Description"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol, "Guest"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            // Column-wide date and currency formats are set only in this invoice header. The
            // payment headers below reuse columns 5 to 7 without setting formats of their own.
            mExcelView.setCellValue(mRow, mCol, "Created Date"); mExcelView.setColFormat(mCol, "dd/MM/yyyy"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol, "VAT Amount");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol, "Invoice Amount");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The assignment inside the call leaves mCol at 7 after the bottom border is drawn
            // from column 1 to column 7.
            mExcelView.setBordersThin(mRow, 1, mRow, mCol = 7, Color.Black, ClosedXML.BorderSide.Bottom);
            mRow++;

            // Returns one row per invoice of each active reservation whose stay overlaps the
            // period, that is, it arrives on or before the end date and departs after the start
            // date. The VAT column sums Tax1 of the reservation's transactions that are linked to
            // that invoice. The amount column sums the invoice's non-payment lines. The trailing
            // constant 0 fills position 7, which the invoice section never reads.
            sql.Append("SELECT " +
                        "R.ReservationID," +
                        "P.Name," +
                        "P.Description," +
                        "(SELECT FirstName + ' ' + LastName FROM " + GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = R.ContactID) AS GuestName," +
                        "Inv.DateCreated, " +
                        "(SELECT SUM(T.Tax1) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.InvoiceID = Inv.InvoiceID))," +
                        "(SELECT SUM(SxInvoiceTransaction.Amount) FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.InvoiceID = Inv.InvoiceID AND isPayment = " + DatabaseHandler.SQLBoolean(false) + ") AS Ammount," +
                        "0 " +
                    "FROM SdReservations R WITH (NOLOCK) " +
                    "INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID " +
                    "LEFT JOIN SdInvoices Inv WITH (NOLOCK) ON Inv.ReservationID = R.ReservationID " +
                    "WHERE R.DateArrival <= @EndDate AND R.DateDepart > @StartDate AND Inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND(R.ReservationID IN(SELECT ReservationID FROM SdInvoices WITH (NOLOCK))) " +
                    "GROUP BY R.ReservationID,P.Name,P.Description,R.ContactID,R.DateCreated,Inv.DateCreated,Inv.InvoiceID,Inv.ReservationID " +
                    "ORDER BY R.ReservationID");

            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql.ToString(), parms));
 
            // Remembered so the total formula can start at the first data row.
            sectionStartRow = mRow;
            packManagementStatsData(dt, ManagementStatsReportSections.Invoices);

            // Leaves one blank row, which falls inside the SUM range. For example, with data in
            // rows 11 to 13, the total sits in row 15 and sums rows 11 to 14.
            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Invoice Total:");
            mCol = 6;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setRowFontBold(mRow);

            // With no invoice rows, the range is the single empty row 11, so both totals show 0.
            for (int i = 6; i < colCount; i++)
            {
                mExcelView.setCellSumFormula1(mRow, i, "=SUM(" + mExcelView.getCellName(sectionStartRow, i) + ":" + mExcelView.getCellName(mRow - 1, i) + ")");
            }

            // Two blank rows separate the invoice total from the payments block. The next query
            // reuses the StringBuilder variable with a new instance.
            mRow++; mRow++;
            sql = new StringBuilder();
            // Lists uninvoiced, uncancelled transactions of payment type 1 or 2 for overlapping
            // active reservations, grouped per reservation, transaction date and payment type.
            // Column 7 carries the payment type so one result set can feed both the cash and
            // credit card sections.
            sql.Append("SELECT " +
                        "R.ReservationID," +
                        "P.Name," +
                        "P.Description," +
                        "(SELECT FirstName + ' ' + LastName FROM " + GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = R.ContactID) AS GuestName," +
                        "T.DateCreated, " +
                        "SUM(T.Tax1)," +
                        "SUM(T.Amount)," +
                        "T.PaymentTypeID " +
                    "FROM SdReservations R WITH (NOLOCK) " +
                    "INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID " +
                    "LEFT JOIN SdTransactions T WITH (NOLOCK) ON T.ReservationID = R.ReservationID " +
                    "AND T.InvoiceID IS NULL AND Cancel_TransactionID IS NULL AND (T.PaymentTypeID = 1" +
                    " OR T.PaymentTypeID = 2" +
                    ") " +
                    "WHERE R.DateArrival <= @EndDate AND R.DateDepart > @StartDate AND R.IsActive = 1 " +
                    "AND (R.ReservationID IN (SELECT ReservationID FROM SdTransactions WITH (NOLOCK) WHERE T.PaymentTypeID IS NOT NULL AND Cancel_TransactionID IS NULL AND (T.PaymentTypeID = 1" +
                    " OR T.PaymentTypeID = 2" +
                        "))) " +
                    "GROUP BY R.ReservationID,P.Name,P.Description,R.ContactID,T.DateCreated,T.PaymentTypeID " +
                    "ORDER BY T.PaymentTypeID,R.ReservationID");

            // Fetched once and passed unchanged to both payment sections below. Each section
            // filters out the rows it does not own.
            dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql.ToString(), parms));

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "PAYMENTS");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mRow++;            
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Cash");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mRow++;
            mCol = 1;
            // Cash column header row. It has the same seven columns as the invoice header, with
            // the last one labelled as a payment amount.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Folio"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Product"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Description"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol, "Guest"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Created Date"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "VAT Amount"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Payment Amount"); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setBordersThin(mRow, 1, mRow, mCol = 7, Color.Black, ClosedXML.BorderSide.Bottom);
            mRow++;

            // Cash rows start on the row right after the header.
            sectionStartRow = mRow;
            // Only rows whose column 7 equals 1 are written here.
            packManagementStatsData(dt, ManagementStatsReportSections.CashPayments);

            // Two blank rows, both included in the cash SUM range that follows.
            mRow++; mRow++;
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol, "Cash Total:");
            mCol = 6;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setRowFontBold(mRow);
            // Kept so the grand payment total can point at this row after the cursor has moved on.
            int cashTotalRow = mRow;

            for (int i = 6; i < colCount; i++)
            {
                mExcelView.setCellSumFormula1(mRow, i, "=SUM(" + mExcelView.getCellName(sectionStartRow, i) + ":" + mExcelView.getCellName(mRow - 1, i) + ")");
            }

            // Starts the credit card block two rows below the cash total. Its layout mirrors the
            // cash block, with slightly different column widths.
            mRow++; mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Credit Card");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mRow++;
            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Folio"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setCellValue(mRow, mCol, "Product"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Description"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormatText(mCol);
            mExcelView.setCellValue(mRow, mCol, "Guest"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Created Date"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol, "VAT Amount"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol, "Payment Amount"); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setBordersThin(mRow, 1, mRow, mCol = 7, Color.Black, ClosedXML.BorderSide.Bottom);
            mRow++;

            sectionStartRow = mRow;
            // Only rows whose column 7 equals 2 are written here.
            packManagementStatsData(dt, ManagementStatsReportSections.CreditCardPayments);

            // The range runs from the first credit card row down to the row just above this total,
            // including the two blank rows.
            mRow++; mRow++;
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol, "Credit Card Total:");
            mCol = 6;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setRowFontBold(mRow);

            for (int i = 6; i < colCount; i++)
            {
                mExcelView.setCellSumFormula1(mRow, i, "=SUM(" + mExcelView.getCellName(sectionStartRow, i) + ":" + mExcelView.getCellName(mRow - 1, i) + ")");
            }

            // After two more increments, mRow - 2 is the credit card total row, which the formula
            // below relies on.
            mRow++; mRow++;
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol, "Payment Total:");
            mCol = 6;
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setRowFontBold(mRow);

            // Uses a comma, not a colon, so each formula adds exactly two cells (the cash total
            // and the credit card total in the same column) rather than a range.
            for (int i = 6; i < colCount; i++)
            {
                mExcelView.setCellSumFormula1(mRow, i, "=SUM(" + mExcelView.getCellName(cashTotalRow, i) + "," + mExcelView.getCellName(mRow - 2, i) + ")");
            }

            mRow++;
            mRow++;
            // Two rows below the payment total. Stats labels go in column 3, because mCol is
            // advanced twice from column 1.
            sectionStartRow = mRow;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Stats"); mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);
            mCol++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            // The mRow++ inside the argument moves the cursor to the next label row. After the
            // three labels, mRow sits three rows below the first label, and
            // packManagementStatsData steps back by exactly that amount.
            mExcelView.setCellValue(mRow, mCol, "Number of Rooms Occupied"); mExcelView.setRowFormat(mRow, "0"); mExcelView.setColAlignment(mRow++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Number of Beds Occupied"); mExcelView.setRowFormat(mRow, "0"); mExcelView.setColAlignment(mRow++, XLDrawingHorizontalAlignment.Left);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Number of Bed Levies"); mExcelView.setColAlignment(mRow++, XLDrawingHorizontalAlignment.Left);

            sql = new StringBuilder();
            // Shared filter for every part of the stats query: active reservations overlapping the
            // period, excluding those flagged as conference or conference room.
            string sqlStatsWhere =
                    " WHERE SdReservations.DateArrival <= @EndDate AND SdReservations.DateDepart > @StartDate " +
                    "AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false);

            // Returns a single aggregate row: the count of distinct products booked, the total
            // head count (adults plus the three child fields), and the summed amount of
            // uncancelled levy transactions on those reservations. With no matching reservations,
            // the count is 0 and both sums come back null.
            sql.Append("SELECT " +
                    "(SELECT COUNT(DISTINCT SdReservations.ProductID) FROM SdReservations WITH (NOLOCK)" + sqlStatsWhere + "), " +
                    "SUM(SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3), " +
                    "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) " +
                    "WHERE T.LevyID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND " +
                    "T.ReservationID IN (SELECT SdReservations.ReservationID FROM SdReservations WITH (NOLOCK) " + sqlStatsWhere + ")) " +
                    "FROM SdReservations WITH (NOLOCK) " + sqlStatsWhere);

            dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql.ToString(), parms));

            // Must run straight after the three label rows, because the stats branch rewinds mRow
            // by 3 to place values beside those labels.
            packManagementStatsData(dt, ManagementStatsReportSections.Stats);
        }

        /// <summary>
        /// Parses and writes management stats data to the cells.
        /// </summary>
        private void packManagementStatsData(DataTable pDataTable, ManagementStatsReportSections pSection)
        {
            // A null table writes nothing and leaves the cursor untouched, so the total formulas
            // that follow still cover a valid, empty span.
            if (pDataTable != null)
            {
                foreach (DataRow dr in pDataTable.Rows)
                {
                    //began initialising row and col from 1 not 0.
                    mCol = 1;

                    if (pSection == ManagementStatsReportSections.Stats)
                    {
                        // Values go in column 4, next to the labels in column 3. Rewinding by 3
                        // assumes exactly three label rows were just written and that the
                        // aggregate query yields one row. A second row would overwrite the same
                        // cells.
                        mCol = 4;
                        mRow -= 3;
                        mExcelView.setCellValue(mRow++, mCol, SQLObjectGetId(dr[0]).ToString());
                        mExcelView.setCellValue(mRow++, mCol, SQLObjectGetString(dr[1]));
                        mExcelView.setCellValue(mRow++, mCol, SQLObjectGetDecimal(dr[2]));
                    }
                    else
                    {
                        // Payment rows are filtered by type in column 7 (1 for cash, 2 for credit
                        // card). Skipped rows do not advance mRow, so each section stays
                        // contiguous.
                        if (pSection == ManagementStatsReportSections.CashPayments && SQLObjectGetId(dr[7]) != 1)
                            continue;
                        else if (pSection == ManagementStatsReportSections.CreditCardPayments && SQLObjectGetId(dr[7]) != 2)
                            continue;

                        // Reads positions 0 to 6 in order: ID, product name, description, guest,
                        // date, VAT and amount. Both the invoice query and the payment query must
                        // keep this column order.
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetId(dr[0]));
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(dr[1]));
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(dr[2]));
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(dr[3]));
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDateTime(dr[4]));
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(dr[5]));
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(dr[6]));
                        // One sheet row per written record. The caller uses the final mRow to end
                        // its SUM range.
                        mRow++;
                    }                    
                }
            }
        }
    }
}
