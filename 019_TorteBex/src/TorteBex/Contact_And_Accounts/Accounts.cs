/*
 * Builds an accounts report as an Excel sheet and converts it into a ReportModel.
 * GetAccountsReport creates the sheet and formats the columns, then getAccounts turns the filter
 * model into SQL JOIN and WHERE fragments and passes them to printAccounts. printAccounts queries
 * the accounts table and its lookup tables, writes a header row, writes one row per result and
 * fills the credit columns from debtor ageing data. The fields mRow and mCol are a write cursor
 * shared by every helper: row 1 is the header and each data record advances one row. mStartDate
 * and mEndDate carry the reservation date window from GetAccountsReport to getAccounts, which uses
 * them only when arrival or departure filtering is chosen.
 */
using BelraBex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using System.Data.SqlTypes;

namespace TorteBex.Contact_And_Accounts
{
    public class Accounts
    {
        /// <summary>
        /// Reservation date window, set only when arrival or departure filtering is chosen.
        /// mEndDate is the last second of the end day, so the &lt;= comparison in the SQL covers
        /// that whole day.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;

        /// <summary>
        /// The sheet being built. It is recreated on each GetAccountsReport call and every helper
        /// writes into it, so no helper can run before that call has created it.
        /// </summary>
        ClosedXML mExcelView;

        public async Task<ReportModel> GetAccountsReport(DateTime pStartDate, DateTime pEndDate, int pActiveVenueID, AccountsReportModel pParams)
        {
            mExcelView = new ClosedXML("Accounts");
            // Row 1 is the header row. setFormatting registers it as the column headers range and
            // printAccountHeader writes into it, and both rely on mRow still being 1.
            mCol = mRow = 1;
            mExcelView.setColWidth(1, 15);

            if (pParams.ArrivalRadioButton || pParams.DepartureRadioButton)
            {
                mStartDate = pStartDate.Date;
                // Worked example: an end time of 14:30 becomes 00:00 of the next day minus one
                // second, which is 23:59:59 of the chosen day. The start is cut back to 00:00.
                mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            }

            // Formatting must come before printing. This applies text layout to columns 1 to 29,
            // and printAccountHeader then sets currency format and right alignment on columns 29
            // to 31.
            setFormatting();

            await getAccounts(pParams, pActiveVenueID);

            // The description list is filled only inside printAccountHeader, so the conversion has
            // to wait until getAccounts has finished.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, "Accounts", this.description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Translates the filter model into two SQL fragments. joinStr is a reservation join used
        /// only for arrival or departure filtering. whereStr is a run of " AND ..." conditions
        /// appended after the account IsActive test in printAccounts. Each fragment starts with a
        /// space, so the fragments can be concatenated in any order.
        /// </summary>
        async System.Threading.Tasks.Task getAccounts(AccountsReportModel pParams, int pActiveVenueID)
        {
            bool isActive = false;
            string whereStr = "";
            string joinStr = "";

            // isActive only records that the reservation join and the date parameters are needed,
            // and it picks which printAccounts overload is called. It does not set the account
            // IsActive flag, which is passed as true on both paths.
            if (pParams.ArrivalRadioButton || pParams.DepartureRadioButton)
            {
                isActive = true;

                // PayRespRadioButton picks the reservation column that links to the account:
                // Agent_AccountID when it is set, Other_AccountID otherwise.
                if (pParams.PayRespRadioButton)
                {
                    joinStr = " LEFT OUTER JOIN SdReservations WITH (NOLOCK) ON SdReservations.Agent_AccountID = " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID";
                }
                else
                {
                    joinStr = " LEFT OUTER JOIN SdReservations WITH (NOLOCK) ON SdReservations.Other_AccountID = " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID";
                }

                // These conditions test SdReservations columns in the WHERE clause, so accounts
                // with no matching reservation are dropped even though the join is a LEFT OUTER
                // JOIN.
                whereStr += " AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID = " + pActiveVenueID.ToString();

                // The @StartDate and @EndDate placeholders appear only on this path. printAccounts
                // supplies those parameters only when it receives real dates rather than the
                // SqlDateTime.MinValue marker.
                if (pParams.ArrivalRadioButton)
                {
                    whereStr += " AND SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate";
                }
                else
                {
                    whereStr += " AND SdReservations.DateDepart >= @StartDate AND SdReservations.DateDepart <= @EndDate";
                }
            }

            // With the country box ticked, accounts without a country are dropped. A CountryID of
            // -1 keeps every account that has any country, while a value of 0 or above restricts
            // the report to that one country.
            if (pParams.CountryCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".CountryID IS NOT NULL";

                if (pParams.CountryID >= 0)
                {
                    whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".CountryID = " + pParams.CountryID.ToString();
                }
            }

            // Venue accounts are excluded whatever the checkboxes say. Every other type is
            // excluded only when its checkbox is cleared. Each type is written into the SQL as the
            // integer from its GetHashCode call.
            whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.Venue.GetHashCode();

            if (!pParams.CustomerCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.Patron.GetHashCode();
            }

            if (!pParams.EmployeeCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.Staff.GetHashCode();
            }

            if (!pParams.TravelAgentCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.TravelAgent.GetHashCode();
            }

            if (!pParams.TourOperatorCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.TourOperator.GetHashCode();
            }

            if (!pParams.IntTourOperatorCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.IntTourOperator.GetHashCode();
            }

            if (!pParams.CompanyCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.Company.GetHashCode();
            }

            if (!pParams.OtherCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.Other.GetHashCode();
            }

            if (!pParams.PCOCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.PCO.GetHashCode();
            }

            if (!pParams.SupplierCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.Supplier.GetHashCode();
            }

            if (!pParams.InternetChannelCheckBox)
            {
                whereStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + AccountTypeConsts.Portal_Channel.GetHashCode();
            }

            if (isActive)
            {
                await printAccounts(this.mStartDate, this.mEndDate, joinStr, whereStr, true);
            }
            else
            {
                await printAccounts(whereStr, true);
            }
        }

        /// <summary>
        /// Overload for the path without date filtering. It passes SqlDateTime.MinValue for both
        /// dates as a marker, so the full overload adds no date parameters. It also passes an empty
        /// join, so only the account table and its lookups are queried.
        /// </summary>
        async Task printAccounts(string pWhereStr, bool pIsActive)
        {
            await printAccounts(SqlDateTime.MinValue.Value, SqlDateTime.MinValue.Value, "", pWhereStr, pIsActive);
        }

        /// <summary>
        /// Runs the query, writes the header and one sheet row per account, and fills the three
        /// credit columns from debtor ageing balances. pWhereStr must be empty or begin with "
        /// AND", because it is appended directly after the IsActive test.
        /// </summary>
        async Task printAccounts(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr, bool pIsActive)
        {
            int tmpRow = 0;

            var accountTable = GarletorCache.GetSharedTableName("SdAccounts");

            // Result columns are read back by position, dr[0] to dr[30]. Adding, removing or
            // reordering a selected column means updating every index in the row loop and the
            // headings in printAccountHeader. Rows are ordered by account name. The contact name
            // is joined with SQL "+", which yields NULL when either part is NULL under SQL
            // Server's default setting.
            string strSQL = "SELECT "
                + accountTable + ".AccountID,"
                + accountTable + ".Name,"
                + accountTable + ".Description,"
                + "AccType.Name,"
                + accountTable + ".AccountNumber,"
                + accountTable + ".CompanyRegNo,"
                + accountTable + ".MerchantNumber,"
                + accountTable + ".VATRegNo,"
                + accountTable + ".Taxed,"
                + accountTable + ".TelNumberWork,"
                + accountTable + ".FaxNumberWork,"
                + accountTable + ".TelNumberCell,"
                + accountTable + ".Email,"
                + accountTable + ".AddrWebURL,"
                + "Cntry.Name AS Country,"
                + accountTable + ".DepositRequired,"
                + accountTable + ".Comment,"
                + "Cont.FirstName + ' ' + Cont.LastName AS Contact,"
                + "WorkCntry.Name,"
                + accountTable + ".AddressWorkCity,"
                + accountTable + ".AddressWorkProv,"
                + accountTable + ".AddressWorkAddress,"
                + accountTable + ".AddressWorkCode,"
                + "PostalCntry.Name,"
                + accountTable + ".AddressPostalCity,"
                + accountTable + ".AddressPostalProv,"
                + accountTable + ".AddressPostalAddress,"
                + accountTable + ".AddressPostalCode,"
                + accountTable + ".RedFlag,"
                + accountTable + ".HasCreditLimit,"
                + accountTable + ".CreditLimit"
                + " FROM " + accountTable
                + " WITH (NOLOCK) " + pJoinStr
                + " LEFT OUTER JOIN GarletorAccountTypes AccType WITH (NOLOCK) ON AccType.AccountTypeID = " + accountTable + ".AccountTypeID"
                + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SlCountries") + " Cntry WITH (NOLOCK) ON Cntry.CountryID = " + accountTable + ".CountryID"
                + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SlCountries") + " WorkCntry WITH (NOLOCK) ON WorkCntry.CountryID = " + accountTable + ".AddressWorkCntryID"
                + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SlCountries") + " PostalCntry WITH (NOLOCK) ON PostalCntry.CountryID = " + accountTable + ".AddressPostalCntryID"
                + " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " Cont WITH (NOLOCK) ON Cont.ContactID = " + accountTable + ".ContactID"
                + " WHERE " + accountTable + ".IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) + pWhereStr
                + " ORDER BY " + accountTable + ".Name ";

            var param = new List<DBParam>();

            // Both dates must differ from the marker for any parameter to be added. On the path
            // without dates the query has no placeholders, so an empty list is passed.
            if (pStartDate != SqlDateTime.MinValue.Value && pEndDate != SqlDateTime.MinValue.Value)
            {
                // Reapplying end-of-day to a value already at 23:59:59 leaves it unchanged: its
                // Date is the same day, and adding one day then subtracting one second gives
                // 23:59:59 again.
                pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

                DBParam lpStart = new DBParam();
                lpStart.Name = "@StartDate";
                lpStart.DBType = System.Data.DbType.DateTime;
                lpStart.Value = pStartDate.Date;
                param.Add(lpStart);

                DBParam lpEnd = new DBParam();
                lpEnd.Name = "@EndDate";
                lpEnd.DBType = System.Data.DbType.DateTime;
                lpEnd.Value = pEndDate;
                param.Add(lpEnd);
            }

            // The header is written before the query runs, so it appears even when no rows come
            // back.
            printAccountHeader();

            // tmpRow remembers the first data row. If mRow has not moved past it after the loop,
            // no rows were written.
            tmpRow = mRow;

            var dataSet = await HelperClass.GetDataSet2(strSQL, param);

            var dt = HelperClass.GetDataSetTable(dataSet);

            // A first pass over the rows checks column 29, HasCreditLimit. The debtor ageing data
            // is fetched only if at least one account has a credit limit.
            bool showDebtorColumns = false;

            foreach (System.Data.DataRow dr in dt.Rows)
            {
                if (DBUtils.SQLGetObjectBoolean(dr[29]))
                {
                    showDebtorColumns = true;
                    break;
                }
            }

            // Stays null when no account has a credit limit. The row loop reads it only in the
            // HasCreditLimit branch, and that branch can run only if the first pass found such a
            // row and built the dictionary.
            Dictionary<int, DebtorAgeing> debtors = null;

            if (showDebtorColumns)
            {
                debtors = new Dictionary<int, DebtorAgeing>();

                var debtorsDetails = await BelraBex.SdhDebtor.GetDebtorAgeingDebtorsAsync();

                foreach (var debtorsDetail in debtorsDetails)
                {
                    // Keeps the first ageing record for each AccountID and ignores later ones, so
                    // Dictionary.Add never meets a duplicate key.
                    if (!debtors.ContainsKey(debtorsDetail.AccountID))
                    {
                        debtors.Add(debtorsDetail.AccountID, debtorsDetail);
                    }
                }
            }

            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // Each row restarts at column 1. The writes below must stay in the same order as
                // the header columns.
                mCol = 1;

                // The AccountID is not written to the sheet; it is only the key for looking up the
                // ageing balance.
                int accountID = DBUtils.SQLObjectGetId(dr[0]);

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[1]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[2]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[3]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[4]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[5]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[6]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[7]));

                // Convert.ToBoolean needs a non-null value here. A DBNull in Taxed would throw
                // InvalidCastException, unlike the DBUtils helpers used for the other columns.
                bool taxed = System.Convert.ToBoolean(dr[8]);

                mExcelView.setCellValue(mRow, mCol++, taxed ? "Yes" : "No");
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[9]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[10]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[11]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[12]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[13]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[14]));
                // DepositRequired is read as a decimal and written to the sheet as a
                // single-precision float.
                mExcelView.setCellValue(mRow, mCol++, System.Convert.ToSingle(DBUtils.SQLObjectGetDecimal(dr[15])));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[16]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[17]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[18]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[19]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[20]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[21]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[22]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[23]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[24]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[25]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[26]));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[27]));

                // RedFlag is shown as Yes or No under the "BlackListed" heading.
                bool redFlag = System.Convert.ToBoolean(dr[28]);

                mExcelView.setCellValue(mRow, mCol++, redFlag ? "Yes" : "No");

                // Accounts with a credit limit get the limit, the ageing balance and the available
                // amount. Other accounts get three empty cells, so every row keeps 31 columns.
                if (DBUtils.SQLGetObjectBoolean(dr[29]))
                {
                    decimal creditLimit = DBUtils.SQLObjectGetDecimal(dr[30]);

                    decimal balance;

                    DebtorAgeing debtor;

                    // An account missing from the ageing data counts as a zero balance, so its
                    // available amount equals its limit.
                    if (debtors.TryGetValue(accountID, out debtor))
                    {
                        balance = debtor.Balance;
                    }
                    else
                    {
                        balance = 0;
                    }

                    mExcelView.setCellValue(mRow, mCol++, creditLimit);
                    mExcelView.setCellValue(mRow, mCol++, balance);
                    // Worked example: a limit of 5000 and a balance of 1200 give 3800. A balance
                    // of 1500 against a limit of 1000 gives -500, since nothing clamps the result.
                    mExcelView.setCellValue(mRow, mCol++, creditLimit - balance);
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, "");
                    mExcelView.setCellValue(mRow, mCol++, "");
                    mExcelView.setCellValue(mRow, mCol++, "");
                }

                mRow++;
            }

            // When there are no data rows, the message goes in column 1 of the row just below the
            // header.
            if (tmpRow == mRow)
            {
                mExcelView.setCellValue(mRow, 1, "No results were found!");
            }
        }

        /// <summary>
        /// Write cursor shared by setFormatting, printAccountHeader and printAccounts.
        /// GetAccountsReport resets both values to 1 before any writing.
        /// </summary>
        int mCol = 1;
        int mRow = 1;
        /// <summary>
        /// Explanatory lines passed with the sheet to ConvertFromExcel. printAccountHeader adds
        /// them each time it runs.
        /// </summary>
        List<string> description = new List<string>();
        /// <summary>
        /// Adds the report description lines, writes the bold heading row at mRow, then moves the
        /// cursor to the first data row. Its 31 headings match, in order, the 31 cells that the row
        /// loop in printAccounts writes for each account.
        /// </summary>
        void printAccountHeader()
        {
            description.Add("This report generates a list of all accounts, with the option of specifying which account type (eg staff, patrons, agents, company) the report should display, if not all.");
            description.Add("As well as this, the user has the option of specifying which country the accounts displayed should originate from.");
            description.Add("Accounts are listed in ascending numerical order according to the account names, unless the reservation dates option is chosen.");
            description.Add("If the user chooses arrival date, all accounts where the arrival date falls between the user specified time period will be displayed, else if departure date is chosen, all accounts where the departure date falls between the user specified time period will be displayed.");

            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Account Name");
            mExcelView.setCellValue(mRow, mCol++, "Account Description");
            mExcelView.setCellValue(mRow, mCol++, "Account Type");
            mExcelView.setCellValue(mRow, mCol++, "Account Number");
            mExcelView.setCellValue(mRow, mCol++, "Company Reg. No.");
            mExcelView.setCellValue(mRow, mCol++, "Merchant Number");
            mExcelView.setCellValue(mRow, mCol++, "VAT Reg. No.");
            mExcelView.setCellValue(mRow, mCol++, "Is Taxable");
            mExcelView.setCellValue(mRow, mCol++, "Tel. No.");
            mExcelView.setCellValue(mRow, mCol++, "Fax. No.");
            mExcelView.setCellValue(mRow, mCol++, "Mobile No.");
            mExcelView.setCellValue(mRow, mCol++, "Email");
            mExcelView.setCellValue(mRow, mCol++, "Web URL");
            mExcelView.setCellValue(mRow, mCol++, "Country");
            mExcelView.setCellValue(mRow, mCol++, "Deposit %");
            mExcelView.setCellValue(mRow, mCol++, "Comments");
            mExcelView.setCellValue(mRow, mCol++, "Default Contact");
            mExcelView.setCellValue(mRow, mCol++, "Physical Address Country");
            mExcelView.setCellValue(mRow, mCol++, "City");
            mExcelView.setCellValue(mRow, mCol++, "Province");
            mExcelView.setCellValue(mRow, mCol++, "Address");
            mExcelView.setCellValue(mRow, mCol++, "Code");
            mExcelView.setCellValue(mRow, mCol++, "Postal Address Country");
            mExcelView.setCellValue(mRow, mCol++, "City");
            mExcelView.setCellValue(mRow, mCol++, "Province");
            mExcelView.setCellValue(mRow, mCol++, "Address");
            mExcelView.setCellValue(mRow, mCol++, "Code");
            mExcelView.setCellValue(mRow, mCol++, "BlackListed");
            // mCol is 29 here. The last three columns get right alignment and currency format
            // before their headings are written, so the decimal values from the row loop display
            // as money.
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Credit Limit");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Balance");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Total Available");

            mRow++; mCol = 1;
        }

        /// <summary>
        /// Applies per-column layout to columns 1 to 29: text format, 8 point font, left alignment
        /// and a fixed width for each. It must run while mRow is still 1, so that row 1 is the row
        /// registered as the column headers range.
        /// </summary>
        void setFormatting()
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Each block styles one column and then advances mCol, so the widths apply in column
            // order. Inserting a report column means inserting a block at the matching position.
            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 16);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 14);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 8);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 9);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 13);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 11);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 13);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 7);
            // This 29th block covers the Credit Limit column, which printAccountHeader then
            // switches to currency format and right alignment.
            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 11);
        }
    }
}
