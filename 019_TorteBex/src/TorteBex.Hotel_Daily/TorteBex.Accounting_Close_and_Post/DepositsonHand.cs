/*
 * Builds the Deposits On Hand spreadsheet for one accounting close. DepositsOnHandReport lays out
 * a nine-column header and asks getDeposits for the deposit rows tied to the close number and
 * date. It writes each row into either the company half or the guest half of the sheet, then adds
 * company, guest and grand totals. It hands the finished sheet to ReportConverter.FromExcelReport
 * to get a viewer model. getDeposits sends one SQL batch that stages transactions in temp tables,
 * folds linked refund and cancellation amounts into their deposits, and returns columns in the
 * fixed order the report reads by index.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Accounting_Close_and_Post
{
    public class DepositsonHand
    {
        /// <summary>
        /// Sheet under construction; a new one is created at the start of every
        /// DepositsOnHandReport call.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Write cursor with 1-based column and row; the header sits in row 1, and mRow advances
        /// once per data row and once more before the grand total.
        /// </summary>
        private int mCol, mRow;
        public async Task<ReportModel> DepositsOnHandReport(DateTime pCloseDate, int pExportId)
        {
            var totalCol = 0;
            List<string> description = new();
            var header = "Deposits On Hand";

            // The first description line carries the close number and the close date as
            // day/month/year.
            description.Add("Deposits On Hand on Close no : " + pExportId + " - " + pCloseDate.ToString("dd/MM/yyyy"));

            description.Add("This report details all deposits received on or before the date specified. it uses the bank date to determine the selection and must appear on a 'close'.");

            excelView = new ClosedXML("Deposits On Hand");
            mCol = 1;
            mRow = 1;

            #region Build Report

            //Create Data Header
            mCol = 1;

            excelView.setRowFontBold(mRow);

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            // The first three columns share this date format and get preformatted date strings per
            // row.
            excelView.setColFormat(mCol, "dd/MM/yyyy");

            excelView.setCellValue(mRow, mCol++, "Created Date");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, "dd/MM/yyyy");

            excelView.setCellValue(mRow, mCol++, "Bank Date");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, "dd/MM/yyyy");

            excelView.setCellValue(mRow, mCol++, "Effective Date");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);

            excelView.setCellValue(mRow, mCol++, "Invoice #");

            // Remembers column 5 (Company Allocation) so the totals row lines up under the company
            // and guest blocks.
            totalCol = mCol;

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);

            excelView.setCellValue(mRow, mCol++, "Company Allocation");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());

            excelView.setCellValue(mRow, mCol++, "Amount");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);

            excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

            excelView.setCellValue(mRow, mCol++, "Folio"); ;

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);

            excelView.setCellValue(mRow, mCol++, "Guest Allocation");

            excelView.setColWidth(mCol, 15);
            excelView.setColFontSize(mCol, 8);
            excelView.setColFormat(mCol, excelView.getCurrencyFormat());

            excelView.setCellValue(mRow, mCol++, "Amount");

            decimal accountTotal = decimal.Zero, guestTotal = decimal.Zero;
            mRow++;
            // Start and end are both the close date and pApplied is false. getDeposits therefore
            // uses its last filter branch: export number up to pExportId and effective date after
            // the close date. The exception is a pExportId of zero or less, which takes the first
            // branch instead.
            var fees_per_reservation = await getDeposits(pExportId, pCloseDate.Date, pCloseDate.Date, false);
            foreach (DataRow drFee in fees_per_reservation.Rows)
            {
                mCol = 1;

                // The indexes follow the final SELECT: 0 created, 1 bank, 2 effective date, 3
                // invoice, 4 account name, 5 contact name, 6 net amount, 7 reservation.
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(drFee[0]).ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(drFee[1]).ToString("dd/MM/yyyy"));
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(drFee[2]).ToString("dd/MM/yyyy"));
                // Invoice # stays blank when no positive invoice id came back.
                excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(drFee[3]) > 0 ? DBUtils.SQLObjectGetId(drFee[3]).ToString() : "");


                // A non-empty account name routes the row to columns 5–6 and adds it to the
                // company total. Otherwise columns 5–6 are skipped and columns 7–9 get the
                // reservation id, contact name and amount.
                if (!string.IsNullOrEmpty(DBUtils.SQLObjectGetString(drFee[4])))
                {
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drFee[4]));

                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(drFee[6]));
                    // Steps past Folio; nothing else is written on a company row.
                    mCol++;

                    accountTotal += DBUtils.SQLObjectGetDecimal(drFee[6]);
                }
                else
                {

                    // Two increments skip Company Allocation and its Amount so the guest values
                    // land in columns 7–9.
                    mCol++;
                    mCol++;
                    var resId = DBUtils.SQLObjectGetId(drFee[7]);
                    excelView.setCellValue(mRow, mCol++, resId > 0 ? resId.ToString() : "");
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(drFee[5]));
                    excelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(drFee[6]));
                    guestTotal += DBUtils.SQLObjectGetDecimal(drFee[6]);
                }
                mRow++;
            }

            // Math.Round to two places uses round-half-to-even, so 10.125 becomes 10.12. The grand
            // total adds the two already rounded totals, for example 100.25 + 50.10 = 150.35.
            guestTotal = Math.Round(guestTotal, 2);
            accountTotal = Math.Round(accountTotal, 2);
            var grandTotal = Math.Round(accountTotal + guestTotal, 2);

            excelView.setRowFontBold(mRow);
            excelView.setCellAlignment(mRow, totalCol, XLDrawingHorizontalAlignment.Right);
            // Totals row: label in column 5, company total in 6, column 7 left empty, label in 8,
            // guest total in 9.
            excelView.setCellValue(mRow, totalCol++, "Company Total");

            excelView.setCellValue(mRow, totalCol++, accountTotal);
            totalCol++;
            excelView.setCellAlignment(mRow, totalCol, XLDrawingHorizontalAlignment.Right);
            var totalCol2 = totalCol;
            excelView.setCellValue(mRow, totalCol++, "Guest Total");
            excelView.setCellValue(mRow, totalCol++, guestTotal);

            mRow++;
            excelView.setRowFontBold(mRow);
            excelView.setCellAlignment(mRow, totalCol2, XLDrawingHorizontalAlignment.Right);
            // The grand total goes one row lower in columns 8–9, under the guest total.
            excelView.setCellValue(mRow, totalCol2++, "Grand Total");
            excelView.setCellValue(mRow, totalCol2++, grandTotal);

            #endregion

            // Passes an empty list as the fourth argument and the close date twice, matching the
            // single-day selection.
            ReportConverter.FromExcelReport excelReport = new ReportConverter.FromExcelReport(excelView, header, new List<string>(), description, pCloseDate, pCloseDate, false);
            return excelReport.GetReportViewer();
        }


        #region Data Access
        /// <summary>
        /// pStartDate feeds the first two filter branches. pEndDate feeds the last branch and the
        /// OrigTranIsDeposit flag. pApplied only matters when pExportID is positive.
        /// </summary>
        private async Task<DataTable> getDeposits(int pExportID, DateTime pStartDate, DateTime pEndDate, bool pApplied)
        {
            //get all the deposits and refunds using fee logic that is used in closes, this will ensure we have maximum accuracy
            // Refund_TransactionID is relevant to Transaction ID
            // Only Cancellation_TransactionID gets linked to the TransactionID
            // so in the code the Refund amount will be removed from the TransactionID
            // and the Cancellation amount will be added to the TransactionID

            var param = new List<DBParam>();
            param.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
            param.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date });

            string selection = string.Empty;
            // Three filters: with no close number, bank date on or before the start date and
            // effective date after it; when applied, an earlier close with effective date in
            // (start, end]; otherwise a close up to this one with effective date after the end
            // date.
            if (pExportID <= 0)
                selection += " AND " + DBUtils.SQLSetDateNoTimeStr("BankDate") + "<=" + DBUtils.SQLSetDateNoTimeStr("@StartDate")
                                + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + ">" + DBUtils.SQLSetDateNoTimeStr("@StartDate");
            else if (pApplied)
                selection += " AND Pastel_ExportID<" + pExportID + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + ">" + DBUtils.SQLSetDateNoTimeStr("@StartDate")
                                + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + "<=" + DBUtils.SQLSetDateNoTimeStr("@EndDate");
            else
                selection += " AND Pastel_ExportID<=" + pExportID + " AND " + DBUtils.SQLSetDateNoTimeStr("DateEffective") + ">" + DBUtils.SQLSetDateNoTimeStr("@EndDate");

            // Drops any leftover temp tables so SELECT INTO cannot fail, then stages candidate
            // rows. These are filtered payments, positive payments of a ShowRefund type, or
            // product 3 rows, exported up to this close and with a reservation. Rows get
            // IsRefundCandidate = 1 for type 31 with a negative amount or a payment type outside
            // the ShowRefund list. The flagged rows are copied into #DOH_MatchCandidates with null
            // contact and account ids turned into -1 so they can be compared. The clustered index
            // serves the grouped lookups in query2.
            var query = string.Format(@"IF OBJECT_ID('tempdb..#DOH_Transactions') IS NOT NULL DROP TABLE #DOH_Transactions; IF OBJECT_ID('tempdb..#DOH_MatchCandidates') IS NOT NULL DROP TABLE #DOH_MatchCandidates;
        SELECT 
            CASE 
                WHEN T.PaymentTypeID = {0} AND T.Amount < 0 THEN 1
                WHEN T.PaymentTypeID IS NOT NULL AND R.PaymentTypeID IS NULL THEN 1
                ELSE 0
            END AS IsRefundCandidate
            ,Cancellation_TransactionID
            ,Refund_TransactionID
            ,T.DateCreated
            ,T.DateEffective
            ,T.ProductID
            ,T.PaymentTypeID
            ,T.TransactionID
            ,T.BankDate
            ,T.ReservationID
            ,T.AccountID
            ,T.ContactID
            ,T.Pastel_ExportID
            ,T.Amount
        INTO #DOH_Transactions FROM SdTransactions T WITH (NOLOCK)
        LEFT JOIN (SELECT PaymentTypeID  
                    FROM GarletorPaymentTypes WITH (NOLOCK)
                    WHERE ShowRefund = 1) R ON R.PaymentTypeID = T.PaymentTypeID
        WHERE ((T.PaymentTypeID IS NOT NULL {1}) OR (R.PaymentTypeID IS NOT NULL AND T.Amount > 0) OR (T.ProductID={2})) AND Pastel_ExportID>0 AND Pastel_ExportID<={3} AND ReservationID IS NOT NULL
        ;
        SELECT DISTINCT
        ReservationID,
        ISNULL(ContactID, -1) AS ContactID,
        ISNULL(AccountID, -1) AS AccountID,
        TransactionID,
        Pastel_ExportID,
        DateEffective
        INTO #DOH_MatchCandidates FROM #DOH_Transactions
        WHERE IsRefundCandidate = {4} AND Pastel_ExportID <= {5}
        ; CREATE CLUSTERED INDEX IX_DOH_MC ON #DOH_MatchCandidates (ReservationID, ContactID, AccountID, TransactionID);",
                31, selection, 3, pExportID, DatabaseHandler.SQLBoolean(true), pExportID);

            // BaseResult covers unflagged rows exported after close 1 and finds a flagged
            // transaction with the same reservation, contact and account. It links each row to its
            // explicit refund id, else its cancellation id, else the matched candidate when no
            // lower-numbered candidate exists in that group. With no match, all three stay null.
            // The leading semicolon ends the previous statement before WITH.
            var query2 = string.Format(@";WITH BaseResult AS (
        SELECT 
        (
	        CASE 
                WHEN T.Refund_TransactionID IS NOT NULL THEN T.Refund_TransactionID 
                WHEN T.Cancellation_TransactionID IS NOT NULL THEN T.Cancellation_TransactionID 
		        WHEN (NOT EXISTS (
			        SELECT 1 
			        FROM #DOH_MatchCandidates MC2
			        WHERE MC2.ReservationID = MC.ReservationID
			          AND MC2.ContactID = MC.ContactID
			          AND MC2.AccountID = MC.AccountID
			          AND MC2.TransactionID < MC.TransactionID
			          AND MC2.Pastel_ExportID <= {0}
		        )) THEN MC.TransactionID 
	        END
        ) AS Refund_TransactionID
        ,T.TransactionID
        ,T.Pastel_ExportID
        ,COALESCE(MC.DateEffective, RT.DateEffective, CT.DateEffective) AS DateEffective
        ,T.Amount
    FROM #DOH_Transactions T 
	OUTER APPLY(SELECT TOP 1 MC.TransactionID, MC.DateEffective, MC.ReservationID,MC.AccountID,MC.ContactID FROM #DOH_MatchCandidates MC 
                    WHERE MC.ReservationID = T.ReservationID
                    AND MC.ContactID = ISNULL(T.ContactID, -1)
                    AND MC.AccountID = ISNULL(T.AccountID, -1)
                    AND MC.Pastel_ExportID <= {1}) MC
    LEFT JOIN SdTransactions RT WITH (NOLOCK) ON RT.TransactionID=T.Refund_TransactionID
    LEFT JOIN SdTransactions CT WITH (NOLOCK) ON CT.TransactionID=T.Cancellation_TransactionID
    WHERE T.IsRefundCandidate={2} AND T.Pastel_ExportID <= {3} AND T.Pastel_ExportID > 1
)
, RefundCanFees AS (
	SELECT 
	T.TransactionID
	,(CASE WHEN (T.DateEffective > @EndDate) THEN 1 ELSE 0 END) AS OrigTranIsDeposit
	,T.Amount
	,T.Refund_TransactionID
	FROM BaseResult T WITH (NOLOCK)
)
", pExportID, pExportID, DatabaseHandler.SQLBoolean(false), pExportID);

            // Returns only the flagged rows: the inner join to #DOH_MatchCandidates drops the
            // rest, and its DISTINCT keeps one row per transaction. Each amount is raised by the
            // summed amounts of BaseResult rows linked to it, with no links adding 0. The batch
            // also adds the first non-cancelled invoice, the account name, and the contact's first
            // and last name. Missing name parts become empty strings, so a contact row never
            // yields an empty name. The temp tables are dropped at the end.
            var combinedquery = query + query2 + @" SELECT T.DateCreated,T.BankDate,T.DateEffective,Inv.InvoiceID,A.Name,C.Name,T.Amount + ISNULL(RCF.Amount,0),T.ReservationID
    FROM #DOH_Transactions T
    INNER JOIN #DOH_MatchCandidates MC ON MC.TransactionID=T.TransactionID
    OUTER APPLY (SELECT SUM(RCF.Amount) AS Amount FROM RefundCanFees RCF WITH (NOLOCK) WHERE RCF.Refund_TransactionID=T.TransactionID) RCF
    OUTER APPLY (SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID = T.TransactionID AND SxInvoiceTransaction.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + @") Inv
    OUTER APPLY (SELECT Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + @" A WITH (NOLOCK) WHERE A.AccountID = T.AccountID) A
    OUTER APPLY (SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) AS Name FROM " + GarletorCache.GetSharedTableName("SdContacts") + @" C WITH (NOLOCK) WHERE C.ContactID = T.ContactID) C
    ; DROP TABLE #DOH_MatchCandidates; DROP TABLE #DOH_Transactions;";

            // The whole batch runs as one call with @StartDate and @EndDate. The staging
            // statements return no rows, so the result holds the final SELECT.
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(combinedquery, param));

        }
        #endregion
    }
}
