/*
 * Builds an in-house reservations spreadsheet for one date by running one SQL query per section
 * (products, levies, payments, expenses) and writing each result below the previous one, with a
 * totals row per section. The worksheet object and a shared row/column cursor are held in fields,
 * so InHouseReport must run first to reset them. The helpers then append in a fixed order: a
 * section title, a column header row, data rows, a totals row and a blank spacer row. The finished
 * sheet is handed to the report converter together with the header and description text.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
// using TorteBex.Reports;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace TorteBex.Transactions
{
    public class InHouseReservation
    {
        /// <summary>
        /// Worksheet being filled, plus the write cursor that every helper reads and advances; mRow
        /// only grows during a report, while mCol is reset to 1 at the start of each row.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;

        private DateTime mStartDate;

        /// <summary>
        /// Resets the sheet and cursor on every call, so reusing the same instance starts again at
        /// row 1; the single date is passed to the converter as both ends of the range.
        /// </summary>
        public async Task<ReportModel> InHouseReport(DateTime pStartDate)
        {
            // set up report description
            #region SET UP REPORT DESCRIPTION
            List<string> description = new List<string>();
            string header = "Inhouse Reservations";
            description.Add($"This report generates a list of all transactions where the effective date of the transactions falls on or before the user specified date and the status of the reservation is in-house.");
            description.Add($"Products, levies, payments and expenses are split into separate sections with totals under each section.");
            #endregion

            #region SET UP MEMORY
            mExcelView = new ClosedXML("Inhouse Reservations");
            mCol = 1;
            mRow = 1;

            mStartDate = pStartDate;
            #endregion

            // Must finish before conversion, because the sections are written into mExcelView as a
            // side effect rather than returned.
            await getInhouseDebtorTransactions(mStartDate);

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);
        }


        /// <summary>
        /// Sections are awaited one after another on purpose, since they share mRow; running them
        /// concurrently would interleave their rows. Each call passes a scalar subquery that fills
        /// the Name column and a filter selecting which foreign key must be set, so a transaction
        /// with more than one of these keys set is listed in more than one section.
        /// </summary>
        private async Task getInhouseDebtorTransactions(DateTime pDate)
        {

            #region INHOUSE DEBTORS PRODUCT TRANSACTIONS
            printInhouseDebtorTransactionsHdr(@"Products");
            await printInhouseDebtorTransactions(pDate, @" (SELECT Name FROM GarletorProducts WITH (NOLOCK) WHERE SdTransactions.ProductID = GarletorProducts.ProductID ), "
                , $@" SdTransactions.ProductID     IS NOT NULL ");
            #endregion

            #region INHOUSE DEBTORS LEVY TRANSACTIONS
            printInhouseDebtorTransactionsHdr(@"Levies");
            await printInhouseDebtorTransactions(pDate, @" (SELECT Name FROM GarletorLevies WITH (NOLOCK) WHERE SdTransactions.LevyID = GarletorLevies.LevyID ),"
                , $@" SdTransactions.LevyID        IS NOT NULL ");
            #endregion

            #region INHOUSE DEBTORS PAYMENT TRANSACTIONS
            printInhouseDebtorTransactionsHdr(@"Payments");

            await printInhouseDebtorTransactions(pDate, @" (SELECT Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID ),"
                , $@" SdTransactions.PaymentTypeID IS NOT NULL ");
            #endregion

            #region INHOUSE DEBTORS EXPENSES
            printInhouseDebtorTransactionsHdr(@"Expenses");
            await printInhouseDebtorTransactions(pDate, @" (SELECT Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE SdTransactions.ExpenseTypeID = GarletorExpenseTypes.ExpenseTypeID ),"
                , $@" SdTransactions.ExpenseTypeID IS NOT NULL ");
            #endregion

        }

        /// <summary>
        /// Writes the bold section title in column 1, then a bold header row of 13 columns, and
        /// leaves mRow on the first data row. The column order and count must match the cell writes
        /// in printInhouseDebtorTransactions, where Type is column 10, Tax 11, Amount 12 and User
        /// 13. Formats, widths and alignment apply to whole columns, so later sections reapply the
        /// same settings.
        /// </summary>
        private void printInhouseDebtorTransactionsHdr(string pGLStr)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pGLStr);

            // Registers this row as a column-header row with the sheet object before it is filled.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColFontSize(mCol, 8);
            // "@" is the Excel text format, so these cells are not reinterpreted as numbers or
            // dates.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, @"Folio");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Pay Resp");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setCellValue(mRow, mCol++, "Name");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Description");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Type");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mRow++;
        }

        /// <summary>
        /// Runs one section query and writes one sheet row per result, using a cursor that starts
        /// at the row after the header. Result columns by index are: 0 reservation id, 1 arrival, 2
        /// departure, 3 contact full name, 4 account name, 5 effective date, 6 created date, 7 the
        /// name from pSelectStr, 8 comments, 9 cash-sale flag, 10 Tax1, 11 amount, and 12 user full
        /// name.
        /// </summary>
        private async Task printInhouseDebtorTransactions(DateTime pDate, string pSelectStr, string pWhereStr)
        {
            decimal totalTax = 0;
            decimal totalAmount = 0;

            mCol = 1;
            try
            {
                // pSelectStr is spliced in as-is and must end with a comma, because the next
                // fragment does not start with one. Rows are kept only if they are not cancelled,
                // belong to the active venue, and belong to an active reservation with the InHouse
                // status whose product has an accommodation product type. The IS NOT NULL test
                // removes the unmatched rows that the right outer join would otherwise add.
                string sqlStr = @"SELECT  SdTransactions.ReservationID,"
                                        + $@" (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) ,"
                                        + $@" (SELECT DateDepart  FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) ,"
                                        + $@" (SELECT ({GarletorCache.GetSharedTableName("SdContacts")}.Firstname   + ' ' + {GarletorCache.GetSharedTableName("SdContacts")}.Lastname) FROM {GarletorCache.GetSharedTableName("SdContacts")} WITH (NOLOCK) WHERE {GarletorCache.GetSharedTableName("SdContacts")}.ContactID = (SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID)),"
                                        + $@" (SELECT  {GarletorCache.GetSharedTableName("SdAccounts")}.Name FROM {GarletorCache.GetSharedTableName("SdAccounts")} WITH (NOLOCK) WHERE {GarletorCache.GetSharedTableName("SdAccounts")}.AccountID = SdTransactions.AccountID),"
                                        + $@" SdTransactions.DateEffective,"
                                        + $@" SdTransactions.DateCreated,"
                                        + $@"{pSelectStr}"
                                        + $@" SdTransactions.Comments,"
                                        + $@" SdTransactions.IsCashSale,"
                                        + $@" (SdTransactions.Tax1), "
                                        + $@" SdTransactions.Amount, "
                                        + $@" (SELECT (SdUsers.Firstname   + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID )"
                                + $@" FROM SdTransactions WITH (NOLOCK)"
                                + $@" WHERE {pWhereStr}"
                                + $@" AND SdTransactions.DateEffective <= @DateEffective"
                                + $@" AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID={GarletorCache.ActiveVenue.VenueID}"
                                + $@" AND SdTransactions.ReservationID IN "
                                + $@" (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE "
                                + $@" IsActive = {DatabaseHandler.SQLBoolean(true)}"
                                + $@"     AND ReservationStatusID = {Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatusEnum.InHouse)}"
                                + $@"     AND ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) "
                                + $@"                        RIGHT OUTER JOIN GarletorProductTypes WITH (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID "
                                + $@"                        WHERE GarletorProductTypes.ProductTypeType = {Convert.ToInt32(Infrastructure.Common.Enums.ProductTypeTypes.Accommodation)}"
                                + $@"                       AND GarletorProducts.ProductID IS NOT NULL))";

                List<DBParam> param = new List<DBParam>();
                DBParam a = new DBParam();
                a.Name = "@DateEffective";
                a.DBType = DbType.DateTime;
                // Only the date part is sent, so the bound value is midnight of the chosen day.
                a.Value = (Object)pDate.Date;
                param.Add(a);

                DataSet tmp = await HelperClass.GetDataSet2(sqlStr, param);

                foreach (DataRow rdrGL in HelperClass.GetDataSetTable(tmp).Rows)
                {
                    // Totals are summed from the same decimals written to the Tax and Amount
                    // cells, so the totals row matches the listed rows.
                    totalTax += rdrGL[10].SQLObjectGetDecimal();
                    totalAmount += rdrGL[11].SQLObjectGetDecimal();

                    // When SQLObjectGetId reports -1, 0 is written instead of converting the raw
                    // value.
                    mExcelView.setCellValue(mRow, mCol++, (rdrGL[0].SQLObjectGetId() == -1 ? 0 : Convert.ToInt32(rdrGL[0])));
                    // Dates are written as text from ToString, not as date values.
                    mExcelView.setCellValue(mRow, mCol++, rdrGL[1].SQLObjectGetDateTime().ToString());
                    mExcelView.setCellValue(mRow, mCol++, rdrGL[2].SQLObjectGetDateTime().ToString());
                    mExcelView.setCellValue(mRow, mCol++, rdrGL[3].SQLObjectGetString());
                    // An empty account name is shown as "<Guest>".
                    mExcelView.setCellValue(mRow, mCol++, (rdrGL[4].SQLObjectGetString() == "" ? "<Guest>" : rdrGL[4].SQLObjectGetString()));
                    mExcelView.setCellValue(mRow, mCol++, rdrGL[5].SQLObjectGetDateTime().ToString());
                    mExcelView.setCellValue(mRow, mCol++, rdrGL[6].SQLObjectGetDateTime().ToString());
                    mExcelView.setCellValue(mRow, mCol++, rdrGL[7].SQLObjectGetString());
                    mExcelView.setCellValue(mRow, mCol++, rdrGL[8].SQLObjectGetString());
                    // The Type column is filled only for cash sales; otherwise mCol still
                    // advances, so Tax and Amount stay in columns 11 and 12.
                    if (Convert.ToBoolean(rdrGL[9]))
                        mExcelView.setCellValue(mRow, mCol++, "Casual Sales");
                    else
                        mCol++;

                    mExcelView.setCellValue(mRow, mCol++, rdrGL[10].SQLObjectGetDecimal());
                    mExcelView.setCellValue(mRow, mCol++, rdrGL[11].SQLObjectGetDecimal());
                    mExcelView.setCellValue(mRow, mCol++, rdrGL[12].SQLObjectGetString());

                    mRow++;
                    mCol = 1;
                }
                // The totals row is written even when the query returns no rows, showing zero
                // totals. The Total label sits in the Type column (10), next to the Tax and Amount
                // columns.
                mExcelView.setRowFontBold(mRow);

                mExcelView.setCellAlignment(mRow, 10, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 10, "Total");
                mExcelView.setCellValue(mRow, 11, totalTax);
                mExcelView.setCellValue(mRow++, 12, totalAmount);


                // Leaves one blank row before the next section. Example: a title on row 1, headers
                // on row 2 and three data rows on rows 3 to 5 put the totals on row 6, leave row 7
                // empty and start the next title on row 8.
                mRow++;
            }

            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }

    }
}
