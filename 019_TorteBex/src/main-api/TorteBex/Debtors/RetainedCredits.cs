/*
 * Builds the Retained Credits report. One SQL query loads open negative transactions with a
 * PaymentTypeID of 31 that are not tied to a reservation. Each result row becomes an
 * UnprocessedRetainedCredits, which is marked as either a guest credit or a company credit. The
 * sheet is then written in two blocks, guest credits first and company credits second, each with a
 * bold title row, a header row, one row per credit and, when any credit was loaded, a Total row.
 * Guest rows take their name from getGuest, and company rows take it from the account name in the
 * query. mExcelView, mRow and mCol are reset on every call and carry the write position between
 * steps, so one instance must not build two reports at once.
 */
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using BelraBex;
using XLinq = ClosedXML.Excel.XLDrawingHorizontalAlignment;

namespace TorteBex.Debtors
{
    public class RetainedCredits
    {
        /// <summary>
        /// Sheet being built; it is replaced on each GetRetainedCreditsReport call and passed to
        /// Converter.ConvertFromExcel at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column and row cursors for the next write, both 1-based; mRow only moves down, so the
        /// company block starts directly below wherever the guest block ended.
        /// </summary>
        private int mCol;
        private int mRow;

        /// <summary>
        /// Both blocks are written even when no credits are found, in which case only the two title
        /// rows and two header rows appear, with no Total rows.
        /// </summary>
        public async Task<ReportModel> GetRetainedCreditsReport()
        {
            var description = new List<string>();
            var header = "Retained Credits";
            description.Add("This report displays all unprocessed Retained Credits that can still be allocated from a Debtor (venue or company) to a reservation.");

            this.mExcelView = new ClosedXML("Retained Credits");

            List<UnprocessedRetainedCredits> retainedCredits = new List<UnprocessedRetainedCredits>();

            // Columns are read back by position (0 is TransactionID through 6 AccountID), so the
            // SELECT order must stay in step with the resultRow indexes below. The nested SELECT
            // takes the account name from the shared SdAccounts table, whose name
            // GarletorCache.GetSharedTableName supplies. NOLOCK reads take no shared locks, so the
            // report can include uncommitted changes.
            var SQL = "SELECT TransactionID, "
                   + " RetainedCreditSource_TransactionID, "
                   + " DateEffective, Comments, "
                   + "(SELECT Name "
                   + " FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) "
                   + " WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=SdTransactions.AccountID), "
                   + " Amount, AccountID "
                   + " FROM SdTransactions WITH (NOLOCK)"
                   + " WHERE CreditNotePaid =" + DatabaseHandler.SQLBoolean(false)
                   + " AND Amount < 0"
                   + " AND AccountID IS NOT NULL"
                   + " AND Cancel_TransactionID IS NULL"
                   + " AND ReservationID IS NULL"
                   + " AND PaymentTypeID = 31"
                   + " AND TransactionID not in (select T.TransactionID from SxInvoiceTransaction T where T.IsCancelled = 0 and T.TransactionID = TransactionID)";

            var resultTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(SQL, ""));
            // Each result row becomes one credit; column 4 holds the account name and column 6 the
            // AccountID, which is read only for the guest test below.
            foreach (DataRow resultRow in resultTable.Rows)
            {
                UnprocessedRetainedCredits credit = new UnprocessedRetainedCredits();

                credit.TransactionID = DBUtils.SQLObjectGetId(resultRow[0]);
                credit.RetainedCreditSrcTransID = DBUtils.SQLObjectGetId(resultRow[1]);
                credit.Date = DBUtils.SQLObjectGetDateTime(resultRow[2]);
                credit.Description = DBUtils.SQLObjectGetString(resultRow[3]);
                credit.Guest = DBUtils.SQLObjectGetString(resultRow[4]);
                credit.Amount = DBUtils.SQLObjectGetDecimal(resultRow[5]);

                // A credit is a guest credit only when it has a positive source transaction ID and
                // its AccountID equals the active venue's account. For example, source 500 on the
                // venue account makes a guest credit, source 500 on another account makes a
                // company credit, and a non-positive source ID makes a company credit even on the
                // venue account.
                if (credit.RetainedCreditSrcTransID > 0 && DBUtils.SQLObjectGetId(resultRow[6]) == GarletorCache.ActiveVenue.AccountID)
                {
                    credit.IsGuest = true;
                }
                else
                {
                    credit.IsGuest = false;
                }
                retainedCredits.Add(credit);
            }

            // Running sums of Amount for each block; the query keeps only Amount < 0, so the
            // totals are negative, e.g. -100 and -50 give -150.
            decimal guestTotal = 0, compTotal = 0;

            // The guest block title goes in row 1 and its header labels in row 2.
            this.mRow = 1;
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Guest");
            this.mExcelView.setColAlignment(this.mCol, XLinq.Left);
            this.mRow++;

            // Formats set here apply to whole columns, so the date format on column 1 and the
            // currency format on column 4 also cover the company rows further down.
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Date");
            this.mExcelView.setColAlignment(this.mCol, XLinq.Left);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mCol++;

            this.mExcelView.setColWidth(this.mCol, 30);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Description");
            this.mExcelView.setColAlignment(this.mCol, XLinq.Left);
            this.mCol++;

            this.mExcelView.setColWidth(this.mCol, 25);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Guest");
            this.mExcelView.setColAlignment(this.mCol, XLinq.Left);
            this.mCol++;

            this.mExcelView.setColWidth(this.mCol, 20);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Amount");
            this.mExcelView.setColAlignment(this.mCol, XLinq.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mCol++;
            this.mRow++;

            // With two guest credits, their rows are 3 and 4, the Total row is 5, and the company
            // block begins at row 6.
            if (retainedCredits.Count > 0)
            {
                foreach (var R in retainedCredits)
                {
                    if (R.IsGuest)
                    {
                        // One extra database lookup per guest credit resolves the contact of the
                        // credit's source transaction.
                        string SrcGuest = await this.getGuest(R.RetainedCreditSrcTransID);

                        this.mCol = 1;

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, R.Date);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, R.Description);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SrcGuest);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, R.Amount);

                        this.mRow++;
                        guestTotal += R.Amount;
                    }
                }
                // Written after the loop even when no credit was a guest one, which gives a total
                // of 0; the total goes into the Amount column as the string form of the decimal.
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 3, "Total");
                this.mExcelView.setCellValue(this.mRow, 4, guestTotal.ToString());
                this.mRow++;
            }

            // The company block repeats the guest layout from the current row; mCol must be reset
            // because the guest header writes left it at 5.
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Company");
            this.mExcelView.setColAlignment(this.mCol, XLinq.Left);
            this.mRow++;

            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Date");
            this.mExcelView.setColAlignment(this.mCol, XLinq.Left);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mCol++;

            this.mExcelView.setColWidth(this.mCol, 30);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Description");
            this.mExcelView.setColAlignment(this.mCol, XLinq.Left);
            this.mCol++;

            this.mExcelView.setColWidth(this.mCol, 25);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Company");
            this.mExcelView.setColAlignment(this.mCol, XLinq.Left);
            this.mCol++;

            this.mExcelView.setColWidth(this.mCol, 20);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Amount");
            this.mExcelView.setColAlignment(this.mCol, XLinq.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mCol++;
            this.mRow++;

            if (retainedCredits.Count > 0)
            {
                foreach (var R in retainedCredits)
                {
                    if (!R.IsGuest)
                    {
                        this.mCol = 1;

                        this.mExcelView.setCellValue(this.mRow, this.mCol++, R.Date);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, R.Description);
                        // Company rows show the account name from the query's nested SELECT, not a
                        // contact name.
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, R.Guest);
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, R.Amount);

                        this.mRow++;
                        compTotal += R.Amount;
                    }
                }
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 3, "Total");
                this.mExcelView.setCellValue(this.mRow, 4, compTotal.ToString());
                this.mRow++;
            }

            // Passes no sub-headers and today's date for both date arguments.
            return Converter.ConvertFromExcel(this.mExcelView, header, null, description, Infrastructure.Common.Utilities.Methods.GetCurrentDate(), Infrastructure.Common.Utilities.Methods.GetCurrentDate(), true);
        }

        /// <summary>
        /// One query row; IsGuest decides which of the two blocks the row is written to.
        /// </summary>
        struct UnprocessedRetainedCredits
        {
            public int TransactionID;
            public int RetainedCreditSrcTransID;
            public DateTime Date;
            public string Description;
            public string Guest;
            public decimal Amount;
            public bool IsGuest;
        }

        /// <summary>
        /// Reads the ContactID of the given source transaction and returns that contact's name from
        /// SdlContact.GetNameSurname. Returns an empty string when no row is found or when the
        /// ContactID is NULL or not positive.
        /// </summary>
        private async Task<string> getGuest(int retainedCreditSrcID)
        {
            int ContactID = 0;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand("SELECT ContactID FROM SdTransactions WITH (NOLOCK) WHERE TransactionID = " + retainedCreditSrcID.ToString());
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    // Only the first row, if any, is read; a NULL ContactID is mapped to 0 so that
                    // it falls through to the empty result.
                    if (await SQLdta.ReadAsync())
                        ContactID = SQLdta.IsDBNull(0) ? 0 : SQLdta.GetInt32(0);
                }
            }
            if (ContactID > 0) return await SdlContact.GetNameSurname(ContactID);
            return string.Empty;
        }
    }
}
