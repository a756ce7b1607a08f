/*
 * Builds the Company Payments Received spreadsheet and converts it to a ReportModel. It covers
 * payments on company accounts whose bank date falls in the range, one section per payment type,
 * followed by a grand total. loadCompanyPayments runs one query and groups its rows into lists
 * keyed by PaymentTypeID. The report method then walks the cached payment types in cache order and
 * calls printPaymentTypeDetails for each type that has rows and is not marked ShowAsRefund. Each
 * section prints its header through printPaymentTypeHeader, one row per payment and a total, which
 * it returns for the grand total.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Companies
{
    /// <summary>
    /// Reports Payments Received By Company
    /// </summary>
    public class PaymentsReceivedFromCompanies
    {
        /// <summary>
        /// Workbook being filled; replaced at the start of each report call.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by every method; mCol is reset to 1 before each row and header,
        /// while mRow only moves forward.
        /// </summary>
        int mCol = 1;
        int mRow = 1;

        public async Task<ReportModel> GetCompaniesPaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            mExcelView = new ClosedXML("Company Payments Received");
            List<string> description = new List<string>
            {
                "This reports lists all payments received (including deposits) within a selected date range.",
                "The bank date is used to determine if the payment falls within the period selected.",
                "The report lists all transactions per payment type for companies only.",
            };
            mCol = 1;

            // Sum of the section totals returned by printPaymentTypeDetails.
            decimal grandTotalAmount = 0;

            // iterate through the different payment types for payments received from companies
            // report sections
            if (SdlCache.PaymentTypes != null)
            {
                // Load all company payments for the period
                Dictionary<int, List<DataRow>> paymentsByType = await loadCompanyPayments(pStartDate, pEndDate);

                // Sections follow the order of the cached payment type list, not the query's order
                // by ID. Rows whose type is marked ShowAsRefund or is absent from the cache are
                // loaded but neither printed nor counted. If the cache list is null, nothing is
                // loaded and the report has no sections.
                foreach (SdlPaymentTypeModel paymentType in SdlCache.PaymentTypes)
                {
                    // only print details for payment types where there are payments
                    if (!paymentType.ShowAsRefund && paymentsByType.TryGetValue(paymentType.PaymentTypeID, out List<DataRow> payments))
                    {
                        grandTotalAmount += printPaymentTypeDetails(payments, paymentType.Name);
                    }
                }

                // A zero grand total omits the row, which also happens when sections cancel out,
                // e.g. payments of 100 and -100 sum to 0.
                if (grandTotalAmount != decimal.Zero)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Grand Total");
                    // Column 7 is the Amount column laid out by printPaymentTypeHeader.
                    mExcelView.setCellValue(mRow++, 7, grandTotalAmount);
                    mRow++;
                }
            }

            // return Report Model
            return Converter.ConvertFromExcel(mExcelView, "Company Payments Received", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Loads all payments applied on companies and loads them into a dictionary by PaymentTypeID
        /// </summary>
        /// <param name="pStartDate">The start date.</param>
        /// <param name="pEndDate">The end date.</param>
        /// <returns></returns>
        private async Task<Dictionary<int, List<DataRow>>> loadCompanyPayments(DateTime pStartDate, DateTime pEndDate)
        {
            // Lists are created on first use per PaymentTypeID, so only types with at least one
            // row get a key.
            Dictionary<int, List<DataRow>> paymentsByType = new Dictionary<int, List<DataRow>>();

            string accountTableName = SdlCache.GetSharedTableName("SdAccounts");

            // retrieve the corresponding Payment data
            try
            {
                // Result columns by position: 0 ReservationID, 1 DateEffective, 2 DateCreated, 3
                // BankDate, 4 account name, 5 Comments, 6 Amount, 7 user name, 8 PaymentTypeID.
                // The inner join requires an existing account of a type other than Patron or
                // Staff, and the left join lets UserName be NULL when no user matches. Rows
                // without a payment type or with a Cancel_TransactionID are left out.
                string nqPaymentDetails = $@"SELECT  SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.BankDate, {
                        accountTableName
                        }.Name AS AccountName, SdTransactions.Comments, SdTransactions.Amount, (SdUsers.Firstname + ' ' + SdUsers.Lastname) AS UserName, SdTransactions.PaymentTypeID FROM SdTransactions WITH (NOLOCK) INNER JOIN {
                        accountTableName
                        } WITH (NOLOCK) ON {
                        accountTableName
                        }.AccountID = SdTransactions.AccountID LEFT OUTER JOIN SdUsers WITH (NOLOCK) ON SdUsers.UserID = SdTransactions.UserID WHERE SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID = @VenueID AND SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.AccountID IS NOT NULL AND {
                        accountTableName
                        }.AccountTypeID <> " + ((int)AccountTypeConsts.Patron).ToString() + @" AND " +
                        accountTableName + @".AccountTypeID <> " + ((int)AccountTypeConsts.Staff).ToString() + @" ORDER BY SdTransactions.PaymentTypeID, " +
                        accountTableName + @".Name, SdTransactions.TransactionID";
                // The bounds run from midnight of the start day to 23:59:59 on the end day, so the
                // whole end day counts.
                DataSet ds = await HelperClass.GetDataSet2(nqPaymentDetails,
                    new List<DBParam>
                    {
                        new DBParam { Name = "@StartDate", DBType =  DbType.DateTime, Value = pStartDate.Date },
                        new DBParam { Name = "@EndDate", DBType =  DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) },
                        new DBParam { Name = "@VenueID", DBType =  DbType.Int32, Value = SdlCache.ActiveVenue.VenueID }
                });
                DataTable nqPaymentsDetails = HelperClass.GetDataSetTable(ds);

                // now loop through the payment records and allocate them to their paymet type
                foreach (DataRow row in nqPaymentsDetails.Rows)
                {
                    // The ORDER BY on PaymentTypeID, account name and TransactionID carries into
                    // each list, since rows are appended in query order.
                    int paymentType = DBUtils.SQLObjectGetId(row[8]);
                    List<DataRow> payments;
                    // load or create the list for the given payment type
                    if (!paymentsByType.TryGetValue(paymentType, out payments))
                    {
                        payments = new List<DataRow>();
                        paymentsByType.Add(paymentType, payments);
                    }
                    payments.Add(row);
                }

                return paymentsByType;
            }
            catch (Exception ex)
            {
                // ReSharper disable once CA2200
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Report, "Could not load company payments", ex);
                // Logged against the active venue, then rethrown with the original error as the
                // inner exception.
                throw new Exception("Could not load company payments", ex);
            }
        }

        /// <summary>
        /// Prints all records for the given payments and returns the total amount for those payments
        /// </summary>
        /// <param name="pRows"></param>
        /// <param name="pPaymentName"></param>
        /// <returns></returns>
        private decimal printPaymentTypeDetails(List<DataRow> pRows, string pPaymentName)
        {
            // amount holds the current row's value; totalAmount is this section's running sum,
            // returned to the caller.
            decimal amount = 0;
            decimal totalAmount = 0;

            printPaymentTypeHeader(pPaymentName);

            // iterate through the payment lines
            foreach (DataRow row in pRows)
            {
                // get the amount for the reservation and add it to the total amount
                amount = 0;
                mCol = 1;

                // Folio stays empty for a reservation ID of zero or less, but the column still
                // advances so later values keep their places.
                if (DBUtils.SQLObjectGetId(row[0]) > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(row[0]));
                }
                else
                {
                    mCol++;
                }
                // Effective and bank dates go in as text from DateTime.ToString, while the capture
                // date is passed as a DateTime value.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[1]).ToString());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[2]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[3]).ToString());
                // Empty account names print as Guest; others are trimmed.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[4]) == "" ? "Guest" : DBUtils.SQLObjectGetString(row[4]).Trim());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[5]).Trim());
                amount = DBUtils.SQLObjectGetDecimal(row[6]);
                totalAmount = totalAmount + amount;
                mExcelView.setCellValue(mRow, mCol++, amount);
                // The User cell ends the row by advancing mRow.
                mExcelView.setCellValue(mRow++, mCol++, DBUtils.SQLObjectGetString(row[7]).Trim());
            }

            // print the total amount for the payments
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total");
            // The section total goes under the Amount column, followed by a blank row before the
            // next section.
            mExcelView.setCellValue(mRow++, 7, totalAmount);
            mRow++;

            return totalAmount;
        }

        private void printPaymentTypeHeader(string pPaymentName)
        {
            // Runs for every section, reapplying the same column settings each time.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            // The payment type name sits on a bold row merged over columns 1 and 2, with the
            // column header row directly below it.
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow++, mCol, pPaymentName);

            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Captured");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Bank Date");

            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColFontSize(mCol, 12);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Comment");

            // Amount is column 7, where section and grand totals are also written; it takes the
            // view's currency format and right alignment.
            mExcelView.setColFontSize(mCol, 17);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColFontSize(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow++, mCol++, "User");

            // Leaves the cursor at column 1 for the first payment row.
            mCol = 1;
        }
    }
}
