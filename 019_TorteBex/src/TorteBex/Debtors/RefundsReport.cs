/*
 * Builds the Refunds Excel sheet and converts it into a ReportModel. GetRefundsReport first loads
 * one record per payer per reservation. Unprocessed refunds come from SdhReservation, while
 * processed ones come from a grouped SQL query over invoiced transactions in the date range that
 * keeps only groups summing to zero. It then collects the reservation IDs any shown section needs,
 * and loadDetailLines fetches their transaction lines in batches into one dictionary keyed by
 * guestKey or companyKey. The Guest and Company sections read only from that dictionary, writing
 * per-payer headings and lines, section totals and a grand total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.Debtors
{
    public class RefundsReport
    {
        /// <summary>
        /// BATCHED LOADING IN ORDER TO BYPASS LARGE IN CLAUSE LIMMITATIONS.
        /// </summary>
        private const int mDetailBatchSize = 1000;

        /// <summary>
        /// Worksheet and two-column cursor; mRow advances as each section is written, and
        /// mStartDate and mEndDate are set only on the processed path.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        private DateTime mStartDate, mEndDate;

        /// <summary>
        /// pAll turns on both sections; pGuest, pCompany and pAccount pick sections and filters.
        /// pPayBy pins processed account rows to one account unless it is -1, and pRefunds filters
        /// detail lines by PaymentTypeID unless it is -1.
        /// </summary>
        public async Task<ReportModel> GetRefundsReport(DateTime pStartDate, DateTime pEndDate, bool pProcessed, bool pUnprocessed, bool pAll, bool pAccount, bool pCompany, bool pGuest, int pPayBy, int pRefunds)
        {
            string sql = "";

            List<string> description = new List<string>();
            string header, SQLstm;
            int resID, confID, contactID, accID;
            decimal incl = 0;
            decimal runningTotal = 0;
            decimal grandTotalGuest = 0;
            decimal grandTotalCompany = 0;
            bool isFirst = true;
            bool added = false;
            List<RefundReservations> resers = new List<RefundReservations>();
            Dictionary<string, List<KeyValuePair<string, decimal>>> lineCache;

            header = "Refunds";
            // The label reads Processed whenever pUnprocessed is false.
            description.Add("Refunds - " + (pUnprocessed ? "Unprocessed" : "Processed"));
            description.Add("This report displays all unprocessed refunds based off current information that need to be processed or all refunds processed between the user selected period depending on the display option selected.");
            description.Add("Note: these are all unprocessed/ processed refunds under the Refund Management Function.");

            mExcelView = new ClosedXML("Refunds");
            mExcelView.setColAlignment(1, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(1, 30);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColFormat(2, mExcelView.getCurrencyFormat());

            // 1. Load initial list of eligible reservations.
            if (pUnprocessed)
            {
                resers = await SdhReservation.GetRefundReservations(pProcessed, pGuest, pCompany, pAccount, pPayBy);
            }
            else
            {
                // The reader loop below depends on this column order: 0 summed amount, 1
                // reservation, 2 conference reservation ID or -1, 3 contact, 4 account, 5 payer
                // name (account name, or title and names for guests), 6 account type or -1. It
                // counts only non-cancelled transactions on inactive reservations whose invoice
                // link was created in the range and is not cancelled.
                sql = "SELECT SUM(SdTransactions.Amount),R.ReservationID," +
                      "(case when (R.IsConference = 1) then (SELECT R.Conf_ReservationID) else (SELECT -1) end)," +
                      "SdTransactions.ContactID,SdTransactions.AccountID," +
                      "(CASE WHEN (SdTransactions.AccountID > 0) THEN (A.Name) ELSE (ISNULL(T.Name,'') + ' ' + ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')) END)," +
                      "(CASE WHEN (SdTransactions.AccountID > 0) THEN (A.AccountTypeID) ELSE (SELECT -1) END)" +
                      " FROM SdTransactions WITH (NOLOCK) " +
                      "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=SdTransactions.ReservationID" +
                      "\tINNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                      " FULL OUTER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = SdTransactions.AccountID " +
                      " FULL OUTER JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = SdTransactions.ContactID " +
                      " FULL OUTER JOIN " + GarletorCache.GetSharedTableName("GarletorTitles") + " T WITH (NOLOCK) ON T.TitleID = C.TitleID " +
                      " WHERE SdTransactions.Cancel_TransactionID IS NULL " +
                      "AND R.IsActive=" + DatabaseHandler.SQLBoolean(false) + 
                      " AND SxInvoiceTransaction.DateCreated>=@StartDate AND SxInvoiceTransaction.DateCreated<=@EndDate AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false);

                // Guest takes precedence and keeps only transactions without an account; otherwise
                // company or staff require an account, and pPayBy other than -1 pins one account
                // ID. With none of the three flags set, no account filter is added.
                if (pGuest)
                {
                    sql += " AND SdTransactions.AccountID IS NULL";
                }
                else
                {
                    if (pCompany | pAccount)
                    {
                        sql += " AND SdTransactions.AccountID IS NOT NULL";
                        if (pPayBy != -1)
                            sql += " AND SdTransactions.AccountID = " + pPayBy;
                    }
                }

                // Grouping by reservation, account, contact and name yields one summed row per
                // payer per reservation.
                sql += " GROUP BY R.ReservationID,R.IsConference,R.Conf_ReservationID,SdTransactions.AccountID," +
                       "SdTransactions.ContactID,A.Name,(ISNULL(T.Name,'') + ' ' + ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'')),A.AccountTypeID";

                mStartDate = pStartDate.Date;
                // The end widens to the last second of its day, 23:59:59, so the inclusive <=
                // covers the whole final day.
                mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

                var parameters = new List<DBParam>();

                var param = new DBParam
                {
                    Name = "@StartDate",
                    DBType = DbType.DateTime,
                    Value = mStartDate
                };
                parameters.Add(param);

                param = new DBParam
                {
                    Name = "@EndDate",
                    DBType = DbType.DateTime,
                    Value = mEndDate
                };
                parameters.Add(param);

                var SQLdta = await HelperClass.GetDataSet2(sql, parameters);
                
                DataTable table = HelperClass.GetDataSetTable(SQLdta);
                
                foreach (DataRow tabRow in table.Rows)
                {
                    RefundReservations tmp = new RefundReservations();
                    var tAmt = DBUtils.SQLObjectGetDecimal(tabRow[0]);
                    // Only groups whose transactions sum to exactly zero are kept, so Balance is
                    // always 0 on this path and every other group is dropped.
                    if (tAmt == 0)
                    {
                        resID = DBUtils.SQLObjectGetId(tabRow[1]);
                        confID = DBUtils.SQLObjectGetId(tabRow[2]);
                        contactID = DBUtils.SQLObjectGetId(tabRow[3]);
                        accID = DBUtils.SQLObjectGetId(tabRow[4]);
                        tmp.ReservationID = resID;
                        tmp.ConferenceID = confID;
                        tmp.AccountID = accID;
                        tmp.ContactID = contactID;
                        tmp.PaymentBy = DBUtils.SQLObjectGetString(tabRow[5]);
                        tmp.AccountTypeID = DBUtils.SQLObjectGetId(tabRow[6]);
                        tmp.Balance = tAmt;

                        resers.Add(tmp);
                    }
                }
            }

            // 2. Prefetch all detail lines for all shown reservations in a single pass.
            mRow = 1;
            // Guests are wanted for pGuest or pAll and companies for pAccount, pCompany or pAll,
            // the same flags that gate the sections below, so the cache covers every reservation
            // those sections look up.
            lineCache = await loadDetailLines(getShownReservationIDs(resers, pGuest | pAll, pAccount | pCompany | pAll, pCompany, pAccount), pRefunds);

            // 3. Write the report from the prefetched map.
            if (pGuest | pAll)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Guest");
                mRow++;

                for (int counter = 0; counter < resers.Count; counter++)
                {
                    RefundReservations tmp = resers[counter];
                    runningTotal = 0;

                    // Only payers with a contact appear here; a record with both a contact and an
                    // account can also appear in the company section.
                    if (tmp.ContactID > 0)
                    {
                        isFirst = true;
                        added = false;

                        // A missing key yields an empty list, so a payer with no lines writes
                        // nothing, not even a heading.
                        foreach (KeyValuePair<string, decimal> line in getDetailLines(lineCache, guestKey(tmp.ReservationID, tmp.ContactID)))
                        {
                            SQLstm = line.Key;
                            incl = line.Value;

                            // Before the first line the cursor skips one row as a gap, writes the
                            // bold payer-reservation title such as "X-1234", then the
                            // Description/Amount header.
                            if (isFirst)
                            {
                                mRow++;

                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 1, tmp.PaymentBy + "-" + tmp.ReservationID);
                                mRow++;
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 1, "Description");
                                mExcelView.setCellValue(mRow, 2, "Amount");
                                mRow++;
                            }

                            mExcelView.setCellValue(mRow, 1, SQLstm);
                            mExcelView.setCellValue(mRow, 2, incl);

                            runningTotal += incl;

                            isFirst = false;
                            added = true;
                            mRow++;
                        }

                        // Per-payer totals appear only for unprocessed refunds with at least one
                        // line, but the running total adds to the guest grand total either way.
                        if (pUnprocessed & added)
                        {
                            mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 1, "Total");
                            mExcelView.setCellValue(mRow, 2, runningTotal);
                            mRow++;
                        }

                        grandTotalGuest += runningTotal;
                    }
                }

                // Written without advancing mRow; the company section's opening mRow++ or the step
                // before Grand Total moves past it.
                mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Total Guests");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, grandTotalGuest);
            }

            if (pAccount | pCompany | pAll)
            {
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Company");
                mRow++;

                for (int counter = 0; counter < resers.Count; counter++)
                {
                    RefundReservations tmp = resers[counter];
                    runningTotal = 0;

                    if (tmp.AccountID > 0)
                    {
                        isFirst = true;
                        added = false;

                        // pCompany drops staff account types and pAccount drops the others, the
                        // same test used when the IDs were collected.
                        if (!isExcludedAccountType(tmp, pCompany, pAccount))
                        {
                            foreach (KeyValuePair<string, decimal> line in getDetailLines(lineCache, companyKey(tmp.ReservationID, tmp.AccountID)))
                            {
                                // added is cleared at each line but set again at its end, so after
                                // the loop it is true whenever any line was written.
                                added = false;
                                SQLstm = line.Key;
                                incl = line.Value;

                                if (isFirst)
                                {
                                    mRow++;

                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, 1, tmp.PaymentBy + "-" + tmp.ReservationID);
                                    mRow++;
                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, 1, "Description");
                                    mExcelView.setCellValue(mRow, 2, "Amount");
                                    mRow++;
                                }

                                mExcelView.setCellValue(mRow, 1, SQLstm);
                                mExcelView.setCellValue(mRow, 2, incl);

                                runningTotal += incl;

                                isFirst = false;
                                added = true;
                                mRow++;
                            }

                            if (pUnprocessed & added)
                            {
                                mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Right);
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 1, "Total");
                                mExcelView.setCellValue(mRow, 2, runningTotal);
                                mRow++;
                            }

                            grandTotalCompany += runningTotal;
                        }
                    }
                }

                // Unlike the guest total this row advances mRow, so when the company section is
                // shown a blank row precedes the grand total.
                mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Total Company");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, grandTotalCompany);
                mRow++;
            }

            mRow++;

            mExcelView.setCellAlignment(mRow, 1, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 1, "Grand Total");
            mExcelView.setRowFontBold(mRow);
            // Sum of both section totals; a section not shown contributes 0.
            mExcelView.setCellValue(mRow, 2, grandTotalCompany + grandTotalGuest);

            // Unprocessed reports carry today's date at both ends; processed ones use the start
            // date's day and the end date as given.
            return Converter.ConvertFromExcel(mExcelView, header, description, pUnprocessed ? Methods.GetCurrentDate() : pStartDate.Date, pUnprocessed ? Methods.GetCurrentDate() : pEndDate);
        }

        /// <summary>
        /// Collects the distinct reservation IDs that any section of the report needs detail lines for.
        ///
        /// This is used to ensure that one batch of detail lines is cached, instead of one 
        /// database call per account record for each reservation.
        ///
        /// </summary>
        /// <param name="pResers">Reservations eligible for the report</param>
        /// <param name="pShowGuests">Include guests</param>
        /// <param name="pShowCompanies">Include companies</param>
        /// <param name="pCompany">Show only companies</param>
        /// <param name="pAccount">Show only staff</param>
        private List<int> getShownReservationIDs(List<RefundReservations> pResers, bool pShowGuests, bool pShowCompanies, bool pCompany, bool pAccount)
        {
            // The HashSet drops duplicates, so a reservation with several payers is fetched once;
            // the list order follows set enumeration, which the keyed lookup does not depend on.
            HashSet<int> ids = new HashSet<int>();
            foreach (RefundReservations tmp in pResers)
            {
                bool showAsGuest = pShowGuests && tmp.ContactID > 0;
                bool showAsCompany = pShowCompanies && tmp.AccountID > 0 && !isExcludedAccountType(tmp, pCompany, pAccount);
                if (showAsGuest || showAsCompany)
                {
                    ids.Add(tmp.ReservationID);
                }
            }
            return new List<int>(ids);
        }

        private bool isExcludedAccountType(RefundReservations pRefund, bool pCompany, bool pAccount)
        {
            // Types 2 and 7 count as staff. pCompany alone excludes staff, pAccount alone excludes
            // non-staff, both together exclude every type and neither excludes none.
            bool isStaffAccount = pRefund.AccountTypeID == 2 || pRefund.AccountTypeID == 7;
            return (pCompany && isStaffAccount) || (pAccount && !isStaffAccount);
        }

        /// <summary>
        /// Loads standalone-refund detail lines for all given reservations, batched and in one pass
        /// from SdTransactions. Standalone refunds are rows with Cancel_TransactionID IS NULL, regardless of date. The detail lines
        /// are cached in a dictionary keyed by reservation + account.
        /// </summary>
        /// <param name="pReservationIDs">Reservation IDs to pull transactions for.</param>
        /// <param name="pRefunds">-1 for both refunds types, else pull specific types from SdTransactions.</param>
        private async Task<Dictionary<string, List<KeyValuePair<string, decimal>>>> loadDetailLines(List<int> pReservationIDs, int pRefunds)
        {
            Dictionary<string, List<KeyValuePair<string, decimal>>> lines = new Dictionary<string, List<KeyValuePair<string, decimal>>>();

            // For example, 2500 IDs give batches of 1000, 1000 and 500, while an empty list runs
            // no query and returns an empty dictionary; every batch fills the same dictionary.
            for (int start = 0; start < pReservationIDs.Count; start += mDetailBatchSize)
            {
                List<int> batch = pReservationIDs.GetRange(start, Math.Min(mDetailBatchSize, pReservationIDs.Count - start));
                await loadDetailBatch(batch, pRefunds, lines);
            }
            return lines;
        }

        private async Task loadDetailBatch(List<int> pIDs, int pRefunds, Dictionary<string, List<KeyValuePair<string, decimal>>> pLines)
        {
            // One numbered parameter per ID, @ReservationID0 up to one less than the batch size,
            // keeps values out of the SQL text. Ordering by Comments then TransactionID fixes the
            // order in which each key's list receives its lines.
            string sql = "SELECT ReservationID,ContactID,AccountID,Comments,Amount FROM SdTransactions WITH (NOLOCK) WHERE ReservationID IN (" +
                         string.Join(",", Enumerable.Range(0, pIDs.Count).Select(I => "@ReservationID" + I)) + ") AND Cancel_TransactionID IS NULL";
            if (pRefunds != -1)
                sql += " AND PaymentTypeID = @PaymentTypeID";
            sql += " ORDER BY Comments, TransactionID";

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    for (int i = 0; i < pIDs.Count; i++)
                    {
                        // Parameter names match the placeholders built above, index for index.
                        DB.AddParameter("@ReservationID" + i, DbType.Int32, pIDs[i], ParameterDirection.Input);
                    }

                    if (pRefunds != -1)
                    {
                        DB.AddParameter("@PaymentTypeID", DbType.Int32, pRefunds, ParameterDirection.Input);
                    }
                    
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // A row with both a positive contact and a positive account is stored
                            // under both keys, so the same line can print in the guest and the
                            // company section.
                            int resID = await DB.SQLGetId(SQLdta, 0);
                            int contactID = await DB.SQLGetId(SQLdta, 1);
                            int accountID = await DB.SQLGetId(SQLdta, 2);
                            string desc = await DB.SQLGetString(SQLdta, 3);
                            KeyValuePair<string, decimal> line = new KeyValuePair<string, decimal>(desc, await DB.SQLGetDecimal(SQLdta, 4));
                            if (contactID > 0) addDetailLine(pLines, guestKey(resID, contactID), line);
                            if (accountID > 0) addDetailLine(pLines, companyKey(resID, accountID), line);
                        }
                        
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failure is logged and rethrown wrapped, so the whole report fails; lines from
                // earlier batches stay in the dictionary, but the caller never receives it.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.SevereSQLError, "Could not load refund detail lines", ex, false, LordaliaLogCategory.Accounts);
                throw new Exception("Could not load refund detail lines", ex);
            }
        }

        private void addDetailLine(Dictionary<string, List<KeyValuePair<string, decimal>>> pLines, string pKey, KeyValuePair<string, decimal> pLine)
        {
            List<KeyValuePair<string, decimal>> lst;
            // Creates a key's list on first use; later lines append in read order.
            if (!pLines.TryGetValue(pKey, out lst))
            {
                lst = new List<KeyValuePair<string, decimal>>();
                pLines.Add(pKey, lst);
            }
            lst.Add(pLine);
        }

        private List<KeyValuePair<string, decimal>> getDetailLines(Dictionary<string, List<KeyValuePair<string, decimal>>> pLines, string pKey)
        {
            List<KeyValuePair<string, decimal>> lst;
            // Missing keys get a fresh empty list so callers can iterate without a null check.
            if (!pLines.TryGetValue(pKey, out lst)) return new List<KeyValuePair<string, decimal>>();
            return lst;                 
        }

        private string guestKey(int pReservationID, int pContactID)
        {
            // The G and A prefixes keep guest and company entries apart when IDs coincide, e.g.
            // reservation 15 with contact 7 is "G15_7" and with account 7 is "A15_7"; the
            // underscore keeps 1/23 and 12/3 distinct.
            return "G" + pReservationID + "_" + pContactID;
        }

        private string companyKey(int pReservationID, int pAccountID)
        {
            return "A" + pReservationID + "_" + pAccountID;
        }
    }
}
