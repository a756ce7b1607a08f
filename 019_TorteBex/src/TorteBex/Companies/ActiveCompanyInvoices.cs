using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using XLDrawingHorizontalAlignment = ClosedXML.Excel.XLDrawingHorizontalAlignment;

namespace TorteBex.Companies
{
    public class ActiveCompanyInvoices
    {
        private ClosedXML mExcelView;
        private int mCol = 1;
        private int mRow = 1;
        private DateTime mStartDate;
        private DateTime mEndDate;
        private bool mByEffective;

        /// <summary>
        /// This function returns a report containing all the active company invoices within the date range the user specifies.
        /// </summary>
        /// <param name="pStartDate">Start date of report (Time included).</param>
        /// <param name="pEndDate">End date of report (Time Included).</param>
        /// <param name="pByEffective">If TRUE, data will be listed in the report by EFFECTIVE date, If FALSE then data will be listed by CAPTURE date.</param>
        /// <returns></returns>
        public async Task<ReportModel> ActiveCompanyInvoicesReport(DateTime pStartDate , DateTime pEndDate , bool pByEffective)
        {
            mStartDate = pStartDate;
            mEndDate = mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            mByEffective = pByEffective;

            List<string> description = new List<string>();
            //Setup a excel view to add the data

            string header = "Active Company Invoices";
            description.Add("This report lists all details contained on all invoices issued to all companies between a user defined time period. Invoices are listed in ascending order of Invoice number.");
            description.Add("The report may be produced by Effective or Creation date.");
            description.Add("Effective date is the date the invoice becomes effective and is normally the same as the capture date (i.e. the date the invoice was created), but may be changed to reflect a more accurate date.");
            description.Add("The capture date may not be changed and is the date the invoice was created.");
            description.Add("The report indicates each item that was on each of these invoices as well as their amounts and the total for each individual invoice.");

            mExcelView = new ClosedXML("Active Company Invoices");

            mCol = 1;
            mRow = 1;
            await getInvTransactions(mStartDate, mEndDate);

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header ,description, pStartDate, pEndDate);
        }

        /// <summary>
        /// This function adds the invoice transactions for all active invoices within the supplied date range to the mExcelView object.
        /// Only invoices that were for companies are considered here.
        /// </summary>
        /// <param name="pStartDate">Start date of report.</param>
        /// <param name="pEndDate">End date of report</param>
        /// <returns></returns>
        private async Task getInvTransactions(DateTime pStartDate, DateTime pEndDate)
        {
            //Variables
            decimal amount = 0, totalAmount = 0;
            int prevInvID = 0, invID = 0;
            string datefiltercondition = "";
            string accounttable = SdlCache.GetSharedTableName("SdAccounts");

            //The sql statement below also filters out accounts that are guests or suppliers
            if (mByEffective)
            {
                datefiltercondition = " SdInvoices.IssueDate >= @StartDate AND SdInvoices.IssueDate <= @EndDate ";
            }
            else
            {
                datefiltercondition = " SdInvoices.DateCreated >= @StartDate AND SdInvoices.DateCreated <= @EndDate ";
            }

            //Database query to fetch results
            string sql = "SELECT " +
                                "SdInvoices.InvoiceID, " +
                                "SdInvoices.Comments, " +
                                "SdInvoices.DateCreated, " +
                                "(SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdInvoices.UserID) AS UserName, " +
                                "SdTransactions.Comments, " +
                                "SxInvoiceTransaction.Amount " +
                            "FROM SdTransactions WITH (NOLOCK) " +
                            "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                            "INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID " +
                            "LEFT OUTER JOIN " + accounttable + " WITH (NOLOCK) ON " + accounttable + ".AccountID = SdInvoices.AccountID " +
                            "WHERE SdInvoices.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND " +
                            datefiltercondition + " AND SdInvoices.AccountID IS NOT NULL AND " + accounttable + ".AccountTypeID <> " + (int)Infrastructure.Common.Enums.AccountTypeConsts.Patron + " AND " + accounttable + ".AccountTypeID <> " + (int)Infrastructure.Common.Enums.AccountTypeConsts.Supplier +
                            " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                            " ORDER BY SdInvoices.InvoiceID, SdTransactions.ProductID, SdTransactions.LevyID, SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID";

            List<DBParam> dbParams = new List<DBParam>
            {
                new DBParam
                {
                    Name = "@StartDate" , DBType = DbType.DateTime , Value = pStartDate.Date
                },
                 new DBParam
                {
                    Name = "@EndDate", DBType = DbType.DateTime, Value =  pEndDate.Date.AddDays(1).AddSeconds(-1)
                }
            };

            foreach (DataRow InvoiceRow in HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql , dbParams)).Rows)
            {
                invID = DBUtils.SQLObjectGetId(InvoiceRow[0]);
                if(invID!=prevInvID)
                {
                    //New Invoice print total and Invoice Header row
                    if (prevInvID != 0)
                    {
                        //Row details
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, mCol, "Total");
                        mCol++;
                        mExcelView.setCellValue(mRow, mCol, totalAmount);
                        mCol++;
                        totalAmount = 0;
                        mRow++;
                        mRow++;
                        //THE NEW INVOICE HEADER WILL BE ADDED FURTHER DOWN
                    }
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setRowFontSize(mRow, 9);
                    mExcelView.setColWidth(mCol, 55);
                    mExcelView.setColWidth(2, 14);
                    mExcelView.setCellValue(mRow, mCol, "Invoice No. " + invID);
                    mRow++;
                    mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(InvoiceRow[1]).Trim() + " - Generated on : " + DBUtils.SQLObjectGetDateTime(InvoiceRow[2]).ToString("dd/MM/yyyy") + " - By: " + DBUtils.SQLObjectGetString(InvoiceRow[3]).Trim());
                    mCol = 1;
                    mRow++;

                }
                //Row details
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, DBUtils.SQLObjectGetString(InvoiceRow[4]).Trim());
                mCol++;
                amount = DBUtils.SQLObjectGetDecimal(InvoiceRow[5]);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, amount);
                mCol++;
                totalAmount = totalAmount + DBUtils.SQLObjectGetDecimal(InvoiceRow[5]);
                mRow++;
                prevInvID = invID;
            }
            //Add total for last invoice only - since the if(pinvid!= preinvid)
            //statement won't work for the last entry
            if (prevInvID != 0)
            {
                //Row details
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Total");
                mCol++;
                mExcelView.setCellValue(mRow, mCol, totalAmount);
                mCol++;
                mRow++;
                mRow++;
            }
        }
    }
}
