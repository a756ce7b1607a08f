/*
 * Produces a CRM report of reservations departing inside a date range at the active venue and
 * converts it into a ReportModel. CRMReport fixes the date bounds and row cursor, then doCRMReport
 * writes the header row, runs one SQL query returning a row per reservation with its contact,
 * booking account and money received, and turns those rows into CRMReportData values. Reservations
 * without an email are listed one by one; those with an email are merged into one row per address,
 * summing room nights, reservations and amount spent, and are appended after the email-less rows.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using BelraBex;
using DatabaseHandlers;
using TorteBex.ReportConverter;

namespace TorteBex.Contact_And_Accounts
{
    /// <summary>
    /// One report line: either a single reservation or the totals for one email address. NoOfRes is
    /// held as a string and parsed back with Convert.ToInt32 when totals are added up.
    /// </summary>
    public struct CRMReportData
    {
        public string Firstname { set; get; }
        public string Lastname { set; get; }
        public string Email { set; get; }
        public string Bookedby { set; get; }
        public int RoomNights { set; get; }
        public string NoOfRes { set; get; }
        public decimal TotalSpent { set; get; }
        public DateTime DateArrival { set; get; }
        public DateTime DateDepart { set; get; }
        public int ContactID { set; get; }
    };

    /// <summary>
    /// Keeps the sheet, the cursor and the date bounds as instance state passed from CRMReport to
    /// doCRMReport.
    /// </summary>
    public class CRM
    {
        ClosedXML mExcelView;
        int mCol;
        int mRow;
        /// <summary>
        /// Inclusive query bounds set by CRMReport and bound as parameters in doCRMReport.
        /// </summary>
        DateTime mStartDate, mEndDate;

        public async Task<ReportModel> CRMReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            // Extends the end to the last second of its day so departures at any time on that day
            // pass the <= filter: 2024-03-31 14:00 becomes 2024-03-31 23:59:59.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            List<string> description = new List<string>();
            string header;

            header = "CRM Report";
            description.Add("This report displays a list of contacts where the departure date falls between the user specified time period.");
            mExcelView = new ClosedXML("CRM Report");
            mCol = 1;
            // Row 1 holds the column headers; data starts on row 2.
            mRow = 1;

            await doCRMReport();

            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task doCRMReport()
        {
            string vEmail = "";
            int vNoOfRes = 0;
            List<CRMReportData> reportData = new List<CRMReportData>();
            List<CRMReportData> sameEmailData = new List<CRMReportData>();

            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest First Name");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Guest Last name");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Email");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Booked By");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Room Nights");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "No of Reservations");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Total Spent");
            // Total Spent takes the currency format; its cells receive decimal values, while room
            // nights and reservation counts are written as text.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The last column does not advance mCol; only the row moves on to the first data row.
            mRow++;

            try
            {
                // Keeps active reservations that are not no-shows and not in temporary storage, at
                // the active venue, whose departure lies within the bounds.
                string vReservationFilter = "SdReservations.DateDepart >= @StartDate " +
                                            "AND SdReservations.DateDepart <= @EndDate " +
                                            "AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " " +
                                            "AND SdReservations.NoShow = " + DatabaseHandler.SQLBoolean(false) + " " +
                                            "AND SdReservations.TempStorage = " + DatabaseHandler.SQLBoolean(false) + " " +
                                            "AND SdReservations.VenueID =" + GarletorCache.ActiveVenue.VenueID;

                // res holds the filtered reservations. payments sums non-cancelled payment
                // transactions per reservation, reached through ReservationID when
                // Conf_ReservationID is null or through Conf_ReservationID when it is set.
                // allocated sums non-cancelled, allocated payment links on account invoices of the
                // reservation, counting only transactions without a ReservationID of their own.
                // The final select gives one row per reservation with TotalSpent as both sums, a
                // missing one taken as 0; NoOfReservations carries the ReservationID and is not
                // read below. Ordering by Email keeps equal addresses adjacent for the merge.
                string vSQL =
                @"
        WITH res AS (
            SELECT SdReservations.ReservationID,
                    SdReservations.ContactID,
                    SdReservations.Other_AccountID,
                    SdReservations.DateArrival,
                    SdReservations.DateDepart
            FROM   SdReservations WITH (NOLOCK)
            WHERE  " + vReservationFilter + @")
        ,payments AS (
            SELECT x.ReservationID, SUM(x.Amount) AS Amount FROM (
                SELECT t.ReservationID, t.Amount FROM SdTransactions t WITH (NOLOCK) INNER JOIN res ON res.ReservationID = t.ReservationID 
                WHERE t.Conf_ReservationID IS NULL AND t.VenueID = " + GarletorCache.ActiveVenue.VenueID + @" AND t.Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL
                UNION ALL
                SELECT t.Conf_ReservationID, t.Amount FROM SdTransactions t WITH (NOLOCK) INNER JOIN res ON res.ReservationID = t.Conf_ReservationID 
                WHERE t.Conf_ReservationID IS NOT NULL AND t.VenueID = " + GarletorCache.ActiveVenue.VenueID + @" AND t.Cancel_TransactionID IS NULL AND t.PaymentTypeID IS NOT NULL
                ) x GROUP BY x.ReservationID
            )
        ,allocated AS (
            SELECT inv.ReservationID, SUM(it.Amount) AS Amount
            FROM   res
                    INNER JOIN SdInvoices inv WITH (NOLOCK) ON inv.ReservationID = res.ReservationID
                    INNER JOIN SxInvoiceTransaction it WITH (NOLOCK) ON it.InvoiceID = inv.InvoiceID
                    INNER JOIN SdTransactions t2 WITH (NOLOCK) ON t2.TransactionID = it.TransactionID
            WHERE  inv.AccountID IS NOT NULL
                    AND inv.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + @"
                    AND it.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + @"
                    AND it.IsPayment = " + DatabaseHandler.SQLBoolean(true) + @"
                    AND it.IsAllocated = " + DatabaseHandler.SQLBoolean(true) + @"
                    AND t2.Cancel_TransactionID IS NULL
                    AND (t2.PaymentTypeID IS NOT NULL OR t2.ExpenseTypeID IS NOT NULL)
                    AND t2.ReservationID IS NULL
            GROUP BY inv.ReservationID
            )
        SELECT c.Firstname                    AS Firstname,
                c.Lastname                     AS Lastname,
                c.EmailAddress                 AS Email,
                acc.Name                       AS BookedBy,
                res.ReservationID              AS NoOfReservations,
                ISNULL(p.Amount, 0) + ISNULL(a.Amount, 0) AS TotalSpent,
                res.DateArrival,
                res.DateDepart, 
                c.ContactID AS ContactID
        FROM   res
                LEFT JOIN " + GarletorCache.GetSharedTableName("SdContacts") + @" c WITH (NOLOCK)
                        ON c.ContactID = res.ContactID
                LEFT JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + @" acc WITH (NOLOCK)
                        ON acc.AccountID = res.Other_AccountID
                LEFT JOIN payments p ON p.ReservationID=res.ReservationID
                LEFT JOIN allocated a ON a.ReservationID=res.ReservationID
        ORDER  BY Email, TotalSpent";

                List<DBParam> vParams = new List<DBParam>();
                DBParam vParam = new DBParam();

                // Both bounds come from the fields, so the query uses the day-aligned start and
                // the end-of-day end.
                vParam = new DBParam(); vParam.Name = "@StartDate"; vParam.DBType = DbType.DateTime; vParam.Value = mStartDate;
                vParams.Add(vParam);
                vParam = new DBParam(); vParam.Name = "@EndDate"; vParam.DBType = DbType.DateTime; vParam.Value = mEndDate;
                vParams.Add(vParam);

                DataTable vDt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(vSQL, vParams));

                // When the query returns no rows nothing is written below the header.
                if (vDt != null && vDt.Rows != null && vDt.Rows.Count > 0)
                {
                    foreach (DataRow vRow in vDt.Rows)
                    {
                        vEmail = DBUtils.SQLObjectGetString(vRow[2]);
                        DateTime pArrivalDate = DBUtils.SQLObjectGetDateTime(vRow[6]);
                        DateTime pDepartDate = DBUtils.SQLObjectGetDateTime(vRow[7]);
                        // Room nights count calendar days between arrival and departure, ignoring
                        // times: arriving 2024-03-01 15:00 and leaving 2024-03-04 10:00 gives 3.
                        TimeSpan vSpan = pDepartDate.Date - pArrivalDate.Date;
                        int roomnights = vSpan.Days;
                        CRMReportData pReportData = new CRMReportData();
                        pReportData.Firstname = DBUtils.SQLObjectGetString(vRow[0]);
                        pReportData.Lastname = DBUtils.SQLObjectGetString(vRow[1]);
                        pReportData.Email = vEmail;
                        pReportData.Bookedby = DBUtils.SQLObjectGetString(vRow[3]);
                        pReportData.RoomNights = roomnights;
                        // Each reservation counts as one; the string starts null, so appending
                        // gives "1".
                        pReportData.NoOfRes += (1).ToString();
                        pReportData.TotalSpent = DBUtils.SQLObjectGetDecimal(vRow[5]);
                        pReportData.DateArrival = DBUtils.SQLObjectGetDateTime(vRow[6]);
                        pReportData.DateDepart = DBUtils.SQLObjectGetDateTime(vRow[7]);
                        pReportData.ContactID = DBUtils.SQLObjectGetId(vRow[8]);
                        reportData.Add(pReportData);
                    }
                    // Rows with an email move to refList for merging; reportData keeps only
                    // email-less rows, which are printed unmerged and first.
                    var refList = reportData.Where(x => !string.IsNullOrEmpty(x.Email)).ToList();
                    reportData.RemoveAll(x => !string.IsNullOrEmpty(x.Email));
                    bool vIsFirstRow = true;
                    CRMReportData pReportDataTwo = new CRMReportData();
                    int rn = 0, nres = 0;
                    decimal ts = 0;
                    string vEmailFfirstValue = "", vCurrentEmail = "";
                    // The last row of refList marks where the final group must be flushed; it is
                    // recognised with the struct's Equals, which compares every field.
                    CRMReportData lastRowData = new CRMReportData();
                    if (refList.Count > 0)
                    {
                        lastRowData = refList.Last();
                    }
                    // Walks the email-sorted list, accumulating rn, nres and ts for the current
                    // address and flushing a merged row when the address changes or the last row
                    // is reached. Example: emails a, a, b — the first a opens a group, the second
                    // a adds to it, b flushes a with 2 reservations, opens its own group and,
                    // being last, is flushed with 1.
                    foreach (var listItem in refList)
                    {
                        vEmailFfirstValue = listItem.Email;
                        if (vIsFirstRow)
                        {
                            vCurrentEmail = listItem.Email;
                        }
                        // Addresses are compared through ToUpper, so adjacent rows differing only
                        // in letter case are merged.
                        if (vCurrentEmail.ToUpper() == vEmailFfirstValue.ToUpper())
                        {
                            // The first row of a group supplies the name and booked-by shown for
                            // the whole address.
                            if (vIsFirstRow)
                            {
                                pReportDataTwo.Firstname = listItem.Firstname;
                                pReportDataTwo.Lastname = listItem.Lastname;
                                pReportDataTwo.Email = listItem.Email;
                                pReportDataTwo.Bookedby = listItem.Bookedby;
                                rn += listItem.RoomNights;
                                nres += Convert.ToInt32(listItem.NoOfRes);
                                ts += listItem.TotalSpent;
                                vCurrentEmail = listItem.Email;
                                vIsFirstRow = false;
                                // With a single email row the group is flushed here and the loop
                                // ends, because the continue would otherwise skip the last-row
                                // check and the row would never be saved.
                                if (refList.Count == 1)
                                {
                                    pReportDataTwo.RoomNights = rn;
                                    pReportDataTwo.NoOfRes = nres.ToString();
                                    pReportDataTwo.TotalSpent = ts;
                                    sameEmailData.Add(pReportDataTwo);
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                rn += listItem.RoomNights;
                                nres += Convert.ToInt32(listItem.NoOfRes);
                                ts += listItem.TotalSpent;
                            }
                        }
                        // A new address: store the totals collected so far, then start a fresh
                        // group seeded from this row.
                        if (vCurrentEmail.ToUpper() != vEmailFfirstValue.ToUpper())
                        {
                            pReportDataTwo.RoomNights = rn;
                            pReportDataTwo.NoOfRes = nres.ToString();
                            pReportDataTwo.TotalSpent = ts;
                            sameEmailData.Add(pReportDataTwo);
                            pReportDataTwo = new CRMReportData();
                            rn = 0;
                            nres = 0;
                            ts = 0;
                            pReportDataTwo.Firstname = listItem.Firstname;
                            pReportDataTwo.Lastname = listItem.Lastname;
                            pReportDataTwo.Email = listItem.Email;
                            pReportDataTwo.Bookedby = listItem.Bookedby;
                            rn += listItem.RoomNights;
                            nres += Convert.ToInt32(listItem.NoOfRes);
                            ts += listItem.TotalSpent;
                            vCurrentEmail = listItem.Email;
                            vIsFirstRow = false;
                        }

                        // At the last row the open group is still unsaved, so its totals are
                        // written out and the loop ends.
                        if (listItem.Equals(lastRowData))
                        {
                            pReportDataTwo.RoomNights = rn;
                            pReportDataTwo.NoOfRes = nres.ToString();
                            pReportDataTwo.TotalSpent = ts;
                            sameEmailData.Add(pReportDataTwo);
                            break;
                        }
                    }
                    // Merged rows are placed after the email-less reservations.
                    reportData.AddRange(sameEmailData);

                    if (reportData != null)
                    {
                        foreach (CRMReportData template in reportData)
                        {
                            // Each line fills columns 1–7 in the header's order and then moves the
                            // row cursor down.
                            mExcelView.setCellValue(mRow, 1, template.Firstname);
                            mExcelView.setCellValue(mRow, 2, template.Lastname);
                            mExcelView.setCellValue(mRow, 3, template.Email);
                            mExcelView.setCellValue(mRow, 4, template.Bookedby);
                            mExcelView.setCellValue(mRow, 5, template.RoomNights.ToString());
                            mExcelView.setCellValue(mRow, 6, template.NoOfRes);
                            mExcelView.setCellValue(mRow, 7, template.TotalSpent);
                            mRow++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown with the same message, keeping the original as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
