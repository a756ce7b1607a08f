/*
 * Builds a yearly key statistics workbook for the twelve months starting one year before the
 * current date, then converts it into a ReportModel. The public entry method fills an Excel view
 * one section at a time: nationality, business source, reservation type, pax per room, booked by,
 * and payment responsibility. Each section writes a month header row, an RN/BN/Amount subheader
 * row, one row per group with three cells per month, and a totals row. For each group and month
 * the caller sets mStartDate and mEndDate to that calendar month and calls printSource, which
 * queries night counts and amounts, writes cells at the shared mRow/mCol cursor and adds into the
 * mTotal fields; the caller then folds those fields into per-month arrays and zeroes them. Because
 * the cursor, the month window and the accumulators all live in fields, the order of these calls
 * decides both the cell layout and the totals.
 */
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using Infrastructure.Common.Utilities;
using System.Data;
using DatabaseHandlers;

namespace TorteBex.Key_Statistics
{
    /// <summary>
    /// All working state lives in instance fields that every run overwrites, so two reports running
    /// at once on one instance would interleave the cursor, the month window and the totals.
    /// </summary>
    public class KeyStatisticsYearly
    {
        /// <summary>
        /// Created anew at the start of each report run; every writer method targets it through the
        /// mRow/mCol cursor.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based column cursor; printSource and the header writers write at this column and
        /// then advance it.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// One-based row cursor; in yearly mode printSource leaves it alone and the entry method
        /// advances it after each group row.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// When false, printSource subtracts the summed Tax1 of the matching transactions from the
        /// summed amount before writing it.
        /// </summary>
        private bool mShowAmountVatIncl = true;
        /// <summary>
        /// Inclusive day count of the current window, set by getDates; a window from the 1st to the
        /// 31st gives 31.
        /// </summary>
        private int mPeriod = -1;

        private bool mIncludeConf;

        /// <summary>
        /// Subset of the cached product types that match the user's selection; getProductType
        /// searches only this list, so it must be filled before any product filter is built.
        /// </summary>
        private List<SdhProductTypeModel> mProductTypes;


        /// <summary>
        /// Start of the window the query helpers bind as their date parameters; the entry method
        /// sets it to the first day of each month before calling printSource.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// End of the same window, the last day of that month, also bound as a date parameter by
        /// the query helpers.
        /// </summary>
        private DateTime mEndDate;

        /// <summary>
        /// Comma-separated list of quoted short dates, one per day of the window, rebuilt by
        /// getDates.
        /// </summary>
        private string mDateArrayString;

        /// <summary>
        /// One entry per day of the window, starting at mStartDate, rebuilt by getDates.
        /// </summary>
        private DateTime[] mDateArray;

        /// <summary>
        /// Running sum that printSource adds to; the entry method reads it into the month array and
        /// resets it after every month cell.
        /// </summary>
        private int mTotalBedNights;
        private int mTotalRoomNights;
        private int mTotalAdults;
        private int mTotalChild1;
        private int mTotalChild2;
        private int mTotalChild3;
        /// <summary>
        /// Running amount sum, already net of tax when mShowAmountVatIncl is false; it is drained
        /// and reset per month like the night totals.
        /// </summary>
        private decimal mTotalStatsAmount;
        private decimal mTotalReturnBN;

        /// <summary>
        /// pComplimentary false excludes the complimentary reservation type, pShowGhostRooms admits
        /// ghost-room products, and pProductTypes limits which accommodation products count. The
        /// result carries the header, the description lines and the one-year date range.
        /// </summary>
        public async Task<ReportModel> KeyStatisticsYearlyReport(bool pComplimentary, bool pShowAmountVatIncl, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            // Must run before getSelectedParametersString, because that method resolves each
            // product's type through mProductTypes.
            mProductTypes = getProductTypes(pProductTypes);


            mShowAmountVatIncl = pShowAmountVatIncl;

            // Despite the name, later sections reuse this array for referral, reservation type and
            // account IDs.
            int[] Countries = new int[] { };

            // Indexed 0 to 11 by month offset from YearEnd_StartDate, and zeroed again before each
            // section.
            var totalBedNights = new int[12];
            var totalRoomNights = new int[12];
            var totalStatsAmount = new decimal[12];

            var description = new List<string>();
            var YearEnd_EndDate = Methods.GetCurrentDate().Date;
            // The window spans exactly one year back from today, so the twelve month columns begin
            // with the current month of the previous year.
            var YearEnd_StartDate = YearEnd_EndDate.AddYears(-1);
            var header = "Key Statistics (Yearly)";

            description.Add("Statistics are of past year");
            description.Add("Statistics that includes pax information, bed nights, room nights and accommodation values for the user selection.");
            mExcelView = new ClosedXML("Key Statistics (Yearly)");
            // Column 1 holds the row labels, and month blocks of three columns start at column 2.
            mCol = 2;
            mRow = 1;
            mExcelView.setColWidth(1, 15);

            // Month headers land on columns 2, 5, 8 and so on up to 35, one over each RN/BN/Amount
            // triple.
            for (var i = 0; i < 12; i++)
            {
                printMonthHeader(YearEnd_StartDate.AddMonths(i).ToString("MMM") + YearEnd_StartDate.AddMonths(i).ToString(" yyyy"));
            }
            // Moves down to the subheader row; the month loop has left mCol past the last block,
            // so it is reset to 2 first.
            mRow++;
            mCol = 2;
            printYearlyStatsHeader();
            mRow++;

            // Redundant on the first section, since new arrays start at zero, but later sections
            // rely on the same reset.
            for (var i = 0; i < 12; i++)
            {
                totalBedNights[i] = totalRoomNights[i] = 0;
                totalStatsAmount[i] = 0;
            }
            var c = "";
            List<int> folios = null;
            var reserIDStr = "";

            // The section title sits in column 1 of the RN/BN/Amount subheader row, one row above
            // the first data row.
            mExcelView.setRowFontBold(mRow - 1);
            mExcelView.setCellValue(mRow - 1, 1, "Nationality");
            // Built once per run and passed down to every printSource call, so the product list is
            // not rebuilt for each cell.
            var selectedParamStr = getSelectedParametersString("SdReservations", pComplimentary, pShowGhostRooms, pProductTypes);
            // Lists only countries that have an active, non-cancelled reservation overlapping the
            // whole year under the same product filter.
            var dtCountries = await selectDistinctCountries(YearEnd_StartDate, YearEnd_EndDate, selectedParamStr);
            for (var j = 0; j < dtCountries.Length; j++)
            {

                mCol = 1;
                mExcelView.setCellValue(mRow, 1, dtCountries[j].CountryName);
                mCol++;
                for (var i = 0; i < 12; i++)
                {
                    // Both values are reset because they are declared outside the loops and reused
                    // for every month.
                    folios = null;
                    reserIDStr = "";
                    // Country filter plus the product and complimentary filter; it begins with "
                    // AND " so it can be appended straight after the fixed conditions.
                    c = " AND " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + dtCountries[j].CountryID + selectedParamStr;

                    // First day of month i; if YearEnd_StartDate falls in March, i = 2 gives the
                    // first of May.
                    mStartDate = new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1);
                    // Adding one month to the first day and stepping back a day gives the month's
                    // last day, whatever its length, for example the 31st for May or the 28th or
                    // 29th for February.
                    mEndDate = (new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1)).AddMonths(1).AddDays(-1);

                    // Collects the IDs of reservations for this country that overlap the month,
                    // matching by stay dates rather than transaction dates.
                    folios = await getFoliosFromRes(mStartDate, mEndDate, true, c, false);
                    if (folios.Count > 0)
                    {
                        foreach (var reservationID in folios)
                        {
                            // Builds a list such as "12,15,20," whose trailing comma is removed
                            // below before it goes into an IN clause.
                            reserIDStr = reserIDStr + reservationID + ",";
                        }
                    }
                    if (!string.IsNullOrEmpty(reserIDStr.Trim()))
                    {
                        reserIDStr = reserIDStr.Remove(reserIDStr.Length - 1, 1);
                        // The ID list is passed as pWhere, so printSource skips its field-equality
                        // branch; pFieldDBName stays empty.
                        if (!printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, "", "", dtCountries[j].CountryName, " AND SdReservations.ReservationID in ( " + reserIDStr + " )", "", selectedParamStr))
                        {
                            // printSource writes nothing when it finds no room nights, so three
                            // zero cells are written here to keep later months under their own
                            // headers.
                            for (var i1 = 0; i1 < 3; i1++)
                            {
                                mExcelView.setCellValue(mRow, mCol, 0);
                                mCol++;
                            }
                        }
                        // When printSource returned false the mTotal fields are still zero, so
                        // adding them changes nothing.
                        totalBedNights[i] = totalBedNights[i] + mTotalBedNights;
                        totalRoomNights[i] = totalRoomNights[i] + mTotalRoomNights;
                        totalStatsAmount[i] = totalStatsAmount[i] + mTotalStatsAmount;
                        // Resetting here stops this month's figures from being added again into
                        // the next month's column.
                        mTotalRoomNights = mTotalBedNights = 0;
                        mTotalStatsAmount = 0;
                    }
                    else
                    {
                        // No reservations matched the country in this month, so its three cells
                        // are written as zeros.
                        for (var i1 = 0; i1 < 3; i1++)
                        {
                            mExcelView.setCellValue(mRow, mCol, 0);
                            mCol++;
                        }
                    }

                }
                mRow++;
            }

            // Writes the totals on the row after the last country; printYKeyStatTotals does not
            // move mRow itself.
            printYKeyStatTotals(totalBedNights, totalRoomNights, totalStatsAmount);
            // Two increments leave one blank row before the next section's month header.
            mRow++;
            mRow++;

            mCol = 2;
            for (var i = 0; i < 12; i++)
            {
                // Later sections show the full month name without the year.
                printMonthHeader(YearEnd_StartDate.AddMonths(i).ToString("MMMM"));
            }
            mRow++;
            mCol = 2;
            printYearlyStatsHeader();
            mRow++;
            for (var i = 0; i < 12; i++)
            {
                totalBedNights[i] = totalRoomNights[i] = 0;
                totalStatsAmount[i] = 0;
            }

            // Distinct non-null referral IDs seen in the year; rows are then produced in the order
            // of SdlCache.Referals, limited to those IDs.
            Countries = await getDistinctIDs(YearEnd_StartDate, YearEnd_EndDate, "SdReservations.ReferalID", selectedParamStr);

            mExcelView.setRowFontBold(mRow - 1);
            mExcelView.setCellValue(mRow - 1, 1, "Business Source");
            if (Countries != null)
            {

                foreach (var n in SdlCache.Referals)
                {
                    if (Countries.Contains(n.ReferalID))
                    {
                        mCol = 1;
                        mExcelView.setCellValue(mRow, 1, n.Name);
                        mCol++;
                        for (var i = 0; i < 12; i++)
                        {

                            mStartDate = new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1);
                            mEndDate = (new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1)).AddMonths(1).AddDays(-1);

                            // With an empty pWhere, printSource adds "SdReservations.ReferalID =
                            // id" as the group filter.
                            if (!printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, n.ReferalID.ToString(), "ReferalID", n.Name, "", "", selectedParamStr))
                            {
                                for (var i1 = 0; i1 < 3; i1++)
                                {
                                    mExcelView.setCellValue(mRow, mCol, 0);
                                    mCol++;
                                }
                            }
                            totalBedNights[i] = totalBedNights[i] + mTotalBedNights;
                            totalRoomNights[i] = totalRoomNights[i] + mTotalRoomNights;
                            totalStatsAmount[i] = totalStatsAmount[i] + mTotalStatsAmount;
                            mTotalRoomNights = mTotalBedNights = 0;
                            mTotalStatsAmount = 0;
                        }
                        mRow++;
                    }
                }
            }
            printYKeyStatTotals(totalBedNights, totalRoomNights, totalStatsAmount);

            mRow++;
            mRow++;
            mCol = 2;
            for (var i = 0; i < 12; i++)
            {
                printMonthHeader(YearEnd_StartDate.AddMonths(i).ToString("MMMM"));
            }
            mRow++;
            mCol = 2;
            printYearlyStatsHeader();
            mRow++;
            for (var i = 0; i < 12; i++)
            {
                totalBedNights[i] = totalRoomNights[i] = 0;
                totalStatsAmount[i] = 0;
            }
            // Same pattern as business source, using the reservation type column; rows follow the
            // order of SdlCache.ResTypes and are labelled with each type's Code.
            Countries = await getDistinctIDs(YearEnd_StartDate, YearEnd_EndDate, "SdReservations.ReservationTypeID", selectedParamStr);
            mExcelView.setRowFontBold(mRow - 1);
            mExcelView.setCellValue(mRow - 1, 1, "Reservation Type");
            foreach (var r in SdlCache.ResTypes)
            {
                if (Countries != null && Countries.Contains(r.ReservationTypeID))
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, 1, r.Code);
                    mCol++;
                    for (var i = 0; i < 12; i++)
                    {

                        mStartDate = new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1);
                        mEndDate = (new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1)).AddMonths(1).AddDays(-1);

                        if (!printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, r.ReservationTypeID.ToString(), "ReservationTypeID", r.Code, "", "", selectedParamStr))
                        {
                            for (var i1 = 0; i1 < 3; i1++)
                            {
                                mExcelView.setCellValue(mRow, mCol, 0);
                                mCol++;
                            }
                        }
                        totalBedNights[i] = totalBedNights[i] + mTotalBedNights;
                        totalRoomNights[i] = totalRoomNights[i] + mTotalRoomNights;
                        totalStatsAmount[i] = totalStatsAmount[i] + mTotalStatsAmount;
                        mTotalRoomNights = mTotalBedNights = 0;
                        mTotalStatsAmount = 0;
                    }
                    mRow++;
                }
            }
            printYKeyStatTotals(totalBedNights, totalRoomNights, totalStatsAmount);

            mRow++;
            mRow++;

            mCol = 2;
            for (var i = 0; i < 12; i++)
            {
                printMonthHeader(YearEnd_StartDate.AddMonths(i).ToString("MMMM"));
            }
            mRow++;
            mCol = 2;
            printYearlyStatsHeader();
            mRow++;
            for (var i = 0; i < 12; i++)
            {
                totalBedNights[i] = totalRoomNights[i] = 0;
                totalStatsAmount[i] = 0;
            }
            mExcelView.setRowFontBold(mRow - 1);
            mExcelView.setCellValue(mRow - 1, 1, "Reservation Pax");
            // Rows for total pax of 0 through 5 per reservation; a separate row afterwards covers
            // 6 and more.
            for (var c1 = 0; c1 < 6; c1++)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, 1, "Pax per Room  = " + c1);
                mCol++;
                for (var i = 0; i < 12; i++)
                {

                    mStartDate = new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1);
                    mEndDate = (new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1)).AddMonths(1).AddDays(-1);

                    // Adults and the three child counts are summed; for c1 = 2 this adds " AND
                    // (... ) = 2", so only two-person reservations count.
                    var Where = " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) " + " = " + c1;

                    // The pax condition is passed as pWhere, which makes printSource use it
                    // instead of a field-equality filter.
                    if (!printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, "", "", "Pax per Room  = " + c1, Where, Where, selectedParamStr))
                    {
                        for (var i1 = 0; i1 < 3; i1++)
                        {
                            mExcelView.setCellValue(mRow, mCol, 0);
                            mCol++;
                        }
                    }
                    totalBedNights[i] = totalBedNights[i] + mTotalBedNights;
                    totalRoomNights[i] = totalRoomNights[i] + mTotalRoomNights;
                    totalStatsAmount[i] = totalStatsAmount[i] + mTotalStatsAmount;
                    mTotalRoomNights = mTotalBedNights = 0;
                    mTotalStatsAmount = 0;
                }
                mRow++;
            }
            // A single catch-all row for reservations with six or more pax, using ">= 6" so no
            // larger count is left out.
            mCol = 1;
            mExcelView.setCellValue(mRow, 1, "Pax per Room  >= 6");
            mCol++;
            for (var i = 0; i < 12; i++)
            {

                mStartDate = new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1);
                mEndDate = (new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1)).AddMonths(1).AddDays(-1);

                var Where = " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3)" + " >= 6";
                if (!printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, "", "", "Pax per Room >= 6", Where, Where, selectedParamStr))
                {
                    for (var i1 = 0; i1 < 3; i1++)
                    {
                        mExcelView.setCellValue(mRow, mCol, 0);
                        mCol++;
                    }
                }
                totalBedNights[i] = totalBedNights[i] + mTotalBedNights;
                totalRoomNights[i] = totalRoomNights[i] + mTotalRoomNights;
                totalStatsAmount[i] = totalStatsAmount[i] + mTotalStatsAmount;
                mTotalRoomNights = mTotalBedNights = 0;
                mTotalStatsAmount = 0;
            }
            mRow++;
            printYKeyStatTotals(totalBedNights, totalRoomNights, totalStatsAmount);

            mRow++;
            mRow++;

            mCol = 2;
            for (var i = 0; i < 12; i++)
            {
                printMonthHeader(YearEnd_StartDate.AddMonths(i).ToString("MMMM"));
            }
            mRow++;
            mCol = 2;
            printYearlyStatsHeader();
            mRow++;
            for (var i = 0; i < 12; i++)
            {
                totalBedNights[i] = totalRoomNights[i] = 0;
                totalStatsAmount[i] = 0;
            }
            mCol = 1;
            mExcelView.setRowFontBold(mRow- 1);
            mExcelView.setCellValue(mRow - 1, 1, "Booked By");
            // The first row of this section covers reservations with no Other_AccountID, labelled
            // "Guest".
            mExcelView.setCellValue(mRow, 1, "Guest");
           
            mCol++;

            for (var i = 0; i < 12; i++)
            {

                mStartDate = new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1);
                mEndDate = (new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1)).AddMonths(1).AddDays(-1);

                // pWhere carries the IS NULL condition, so printSource never builds
                // "Other_AccountID =  IS NULL "; the " IS NULL " field ID makes getAccountNumber
                // return an empty string.
                if (!printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, " IS NULL ", "Other_AccountID", "Guest", "AND SdReservations.Other_AccountID IS NULL", "AND SdReservations.Other_AccountID IS NULL", selectedParamStr))
                {
                    for (var i1 = 0; i1 < 3; i1++)
                    {
                        mExcelView.setCellValue(mRow, mCol, 0);
                        mCol++;
                    }
                }
                totalBedNights[i] = totalBedNights[i] + mTotalBedNights;
                totalRoomNights[i] = totalRoomNights[i] + mTotalRoomNights;
                totalStatsAmount[i] = totalStatsAmount[i] + mTotalStatsAmount;
                mTotalRoomNights = mTotalBedNights = 0;
                mTotalStatsAmount = 0;
            }
            mRow++;
            // Distinct Other_AccountID values seen in the year; each is matched against the cached
            // account list below.
            Countries = await getDistinctIDs(YearEnd_StartDate, YearEnd_EndDate, "SdReservations.Other_AccountID", selectedParamStr);
            for (var o = 0; o < SdlCache.Accounts.Count; o++)
            {
                // Only accounts with a positive ID get a row.
                if (SdlCache.Accounts[o].mAccountID > 0)
                {
                    if (Countries.Contains(SdlCache.Accounts[o].mAccountID))
                    {
                        mCol = 1;
                        // The account name labels the row; printSource is passed the ID and the
                        // column name, so it filters on that account.
                        mExcelView.setCellValue(mRow, 1, SdlCache.Accounts[o].mName);

                        mCol++;
                        for (var i = 0; i < 12; i++)
                        {

                            mStartDate = new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1);
                            mEndDate = (new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1)).AddMonths(1).AddDays(-1);

                            if (!printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, SdlCache.Accounts[o].mAccountID.ToString(), "Other_AccountID", SdlCache.Accounts[o].mName, "", "", selectedParamStr))
                            {
                                for (var i1 = 0; i1 < 3; i1++)
                                {
                                    mExcelView.setCellValue(mRow, mCol, 0);
                                    mCol++;
                                }
                            }
                            totalBedNights[i] = totalBedNights[i] + mTotalBedNights;
                            totalRoomNights[i] = totalRoomNights[i] + mTotalRoomNights;
                            totalStatsAmount[i] = totalStatsAmount[i] + mTotalStatsAmount;
                            mTotalRoomNights = mTotalBedNights = 0;
                            mTotalStatsAmount = 0;
                        }
                        mRow++;
                    }
                }
            }
            printYKeyStatTotals(totalBedNights, totalRoomNights, totalStatsAmount);

            mRow++;
            mRow++;

            mCol = 2;
            for (var i = 0; i < 12; i++)
            {
                printMonthHeader(YearEnd_StartDate.AddMonths(i).ToString("MMMM"));
            }
            mRow++;
            mCol = 2;
            printYearlyStatsHeader();
            mRow++;
            for (var i = 0; i < 12; i++)
            {
                totalBedNights[i] = totalRoomNights[i] = 0;
                totalStatsAmount[i] = 0;
            }
            mCol = 1;
            mExcelView.setRowFontBold(mRow - 1);
            mExcelView.setCellValue(mRow - 1, 1, "Payment Responsibility");
            // Same layout as "Booked By", but grouped by the agent account column: a Guest row for
            // reservations with no agent, then one row per agent account.
            mExcelView.setCellValue(mRow, 1, "Guest");
            mCol++;


            for (var i = 0; i < 12; i++)
            {
                mStartDate = new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1);
                mEndDate = (new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1)).AddMonths(1).AddDays(-1);
                if (!printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, " IS NULL ", "Agent_AccountID", "Guest", "AND SdReservations.Agent_AccountID IS NULL", "AND SdReservations.Agent_AccountID IS NULL", selectedParamStr))
                {
                    for (var i1 = 0; i1 < 3; i1++)
                    {
                        mExcelView.setCellValue(mRow, mCol, 0);
                        mCol++;
                    }
                }
                totalBedNights[i] = totalBedNights[i] + mTotalBedNights;
                totalRoomNights[i] = totalRoomNights[i] + mTotalRoomNights;
                totalStatsAmount[i] = totalStatsAmount[i] + mTotalStatsAmount;
                mTotalRoomNights = mTotalBedNights = 0;
                mTotalStatsAmount = 0;
            }
            mRow++;
            // Distinct Agent_AccountID values in the year; rows again follow the order of
            // SdlCache.Accounts.
            Countries = await getDistinctIDs(YearEnd_StartDate, YearEnd_EndDate, "SdReservations.Agent_AccountID", selectedParamStr);
            for (var o = 0; o < SdlCache.Accounts.Count; o++)
            {
                if (SdlCache.Accounts[o].mAccountID > 0)
                {
                    if (Countries.Contains(SdlCache.Accounts[o].mAccountID))
                    {
                        mCol = 1;
                        mExcelView.setCellValue(mRow, 1, SdlCache.Accounts[o].mName);

                        mCol++;
                        for (var i = 0; i < 12; i++)
                        {
                            mStartDate = new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1);
                            mEndDate = (new DateTime(YearEnd_StartDate.AddMonths(i).Year, YearEnd_StartDate.AddMonths(i).Month, 1)).AddMonths(1).AddDays(-1);

                            if (!printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, SdlCache.Accounts[o].mAccountID.ToString(), "Agent_AccountID", SdlCache.Accounts[o].mName, "", "", selectedParamStr))
                            {
                                for (var i1 = 0; i1 < 3; i1++)
                                {
                                    mExcelView.setCellValue(mRow, mCol, 0);
                                    mCol++;
                                }
                            }
                            totalBedNights[i] = totalBedNights[i] + mTotalBedNights;
                            totalRoomNights[i] = totalRoomNights[i] + mTotalRoomNights;
                            totalStatsAmount[i] = totalStatsAmount[i] + mTotalStatsAmount;
                            mTotalRoomNights = mTotalBedNights = 0;
                            mTotalStatsAmount = 0;
                        }
                        mRow++;
                    }
                }
            }
            printYKeyStatTotals(totalBedNights, totalRoomNights, totalStatsAmount);


            // The finished view is converted together with the title, the description lines and
            // the one-year range.
            return Converter.ConvertFromExcel(mExcelView, header, description, YearEnd_StartDate, YearEnd_EndDate);
        }



        /// <summary>
        /// Writes a month label as text at the cursor and moves three columns right. Starting at 2,
        /// the twelfth call writes at column 35 and does not advance, because the guard stops at
        /// 35.
        /// </summary>
        private void printMonthHeader(string pMonth)
        {
            mExcelView.setRowFontBold(mRow);
            // Text format stops the spreadsheet from reading a label such as "Mar 2023" as a date.
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, pMonth);

            if (mCol < 35)
            {
                mCol++;
                mCol++;
                mCol++;
            }
        }

        /// <summary>
        /// For each of the twelve months it formats three columns and writes their captions: RN and
        /// BN as whole numbers left-aligned, Amount in the view's currency format right-aligned.
        /// From column 2 it ends with mCol at 38.
        /// </summary>
        private void printYearlyStatsHeader()
        {
            for (int i = 0; i < 12; i++)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "RN");
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFormat(mCol, "0");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "BN");
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Amount");
            }
        }
        /// <summary>
        /// Returns each distinct country, as ID and name, for contacts holding an active,
        /// non-cancelled reservation at the active venue that overlaps the range. pWhere must begin
        /// with " AND ", because it is appended after the fixed conditions.
        /// </summary>
        private async Task<CountryStruct[]> selectDistinctCountries(DateTime pStartDate, DateTime pEndDate, string pWhere)
        {
            var countries = new List<CountryStruct>();
            var sdContactTable = SdlCache.GetSharedTableName("SdContacts");
            // A reservation overlaps when it departs after the start and arrives on or before the
            // end; a stay departing exactly on the start date is excluded.
            var tableSQLStr = " FROM " + sdContactTable + "  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON  " + sdContactTable + ".ContactID = SdReservations.ContactID INNER JOIN SlCountries WITH (NOLOCK) ON " + sdContactTable + ".CountryID = SlCountries.CountryID WHERE  DateDepart > @DateArrival AND DateArrival<= @DateDepart "
                + " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.ReservationStatusID <> " + Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.Cancelled) + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID;
            tableSQLStr += pWhere;
            var sqlStr = "SELECT DISTINCT " + sdContactTable + ".CountryID,SlCountries.Name " + tableSQLStr;
            try
            {
                // The date parts of the bounds are passed as parameters, while the filter
                // fragments are concatenated into the SQL text.
                var tillsDBParams = new List<DBParam>();
                DBParam dbP = new DBParam();
                dbP.Name = "@DateArrival";
                dbP.DBType = DbType.DateTime;
                dbP.Value = pStartDate.Date;
                tillsDBParams.Add(dbP);
                dbP.Name = "@DateDepart";
                dbP.DBType = DbType.DateTime;
                dbP.Value = pEndDate.Date;
                tillsDBParams.Add(dbP);
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, tillsDBParams));
                foreach (DataRow dr in dt.Rows)
                {
                    countries.Add(new CountryStruct()
                    {
                        CountryID = DBUtils.SQLObjectGetId(dr[0]),
                        CountryName = DBUtils.SQLObjectGetString(dr[1])
                    });
                }
            }
            catch (Exception E)
            {

                // Rethrows with the same message, keeping the original exception as the inner
                // exception.
                throw new Exception(E.Message, E);
            }

            return countries.ToArray();
        }

        /// <summary>
        /// Builds an SQL filter fragment that always starts with " AND ". It limits rows to the
        /// selected accommodation products, then optionally excludes complimentary reservations.
        /// pTableAlias prefixes each column name.
        /// </summary>
        string getSelectedParametersString(string pTableAlias, bool pComplimentary, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            var selectedParameters = "";
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                // The alias gets its dot here, so "SdReservations" yields column names such as
                // "SdReservations.ProductID".
                pTableAlias = pTableAlias + ".";
            }
            // An empty selection skips the loop and falls through to the IS NULL branch below.
            if (pProductTypes.Count > 0)
            {

                // A product qualifies when it is active, its type is in the selection, is
                // accommodation, is 24-hour and is not a conference room; ghost-room types count
                // only when pShowGhostRooms is true.
                foreach (var i in SdlCache.Products)
                {
                    // Returns null for types that are outside mProductTypes, and the null check
                    // below then skips those products.
                    var productType = getProductType(i.ProductTypeID);
                    if (productType != null && i.IsActive && SdhProductType.IsTypeAccommodation(i.ProductTypeID) && productType.Is24Hours && !productType.IsConferenceRoom && pProductTypes.Exists(PT => { return PT.TypeID == productType.ProductTypeID; }))
                    {
                        if (pShowGhostRooms)
                        {
                            selectedParameters = selectedParameters + pTableAlias + "ProductID = " + i.ProductID + " OR ";
                        }
                        else
                        {
                            if (!productType.IsGhostRoom)
                            {
                                selectedParameters = selectedParameters + pTableAlias + "ProductID = " + i.ProductID + " OR ";
                            }
                        }
                    }
                }

            }
            if (!string.IsNullOrEmpty(selectedParameters.Trim()))
            {
                // Drops the trailing " OR " (four characters); products 7 and 9 give " AND
                // (SdReservations.ProductID = 7 OR SdReservations.ProductID = 9)".
                selectedParameters = selectedParameters.Substring(0, selectedParameters.Length - 4);
                selectedParameters = " AND (" + selectedParameters + ")";
            }
            else
            {
                // With no qualifying products, the filter matches only reservations that have no
                // product.
                selectedParameters = " AND " + pTableAlias + "ProductID IS NULL";
            }

            // The check reads the alias with its dot already appended, so any alias containing
            // "SdTransactions" never gets the complimentary exclusion.
            if (!pComplimentary && !pTableAlias.Contains("SdTransactions"))
            {
                selectedParameters = selectedParameters + " AND " + pTableAlias + "ReservationTypeID <>" + Convert.ToInt32(Infrastructure.Common.Enums.ReservationTypes.Complimentary);
            }

            return selectedParameters;
        }
        /// <summary>
        /// Returns the IDs of reservations at the active venue that are not conference rooms,
        /// no-shows, temporary or cancelled, with IsActive equal to pIsActive and matching
        /// pWhereStr. pDateEffective picks how the window applies: by transaction effective date or
        /// by stay overlap.
        /// </summary>
        private async Task<List<int>> getFoliosFromRes(DateTime pStartDate, DateTime pEndDate, bool pIsActive, string pWhereStr, bool pDateEffective)
        {
            string sdBookingTable;
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            var folios = new List<int>();
            sdBookingTable = "SELECT SdReservations.ReservationID FROM SdReservations  WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON  " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID";
            if (pDateEffective)
            {
                // Joining transactions can yield one row per transaction, so the GROUP BY added
                // below collapses them back to one row per reservation.
                sdBookingTable = sdBookingTable + " INNER JOIN SdTransactions WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID";
            }
            sdBookingTable = sdBookingTable + " WHERE ";
            if (pDateEffective == true)
            {
                sdBookingTable = sdBookingTable + " SdTransactions.DateEffective > @DateArrival  AND SdTransactions.DateEffective<= @DateDepart ";
            }
            else
            {
                // Stay overlap: a stay arriving on the 30th and departing on the 2nd of the next
                // month counts in both months.
                sdBookingTable = sdBookingTable + " DateDepart > @DateArrival  AND DateArrival<= @DateDepart ";
            }
            sdBookingTable = sdBookingTable + " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) + " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false);
            // pWhreStr is appended last and must begin with " AND ".
            sdBookingTable = sdBookingTable + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND SdReservations.ReservationStatusID <> " + Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.Cancelled) + " " + pWhereStr;
            if (pDateEffective)
            {
                sdBookingTable = sdBookingTable + " GROUP BY SdReservations.ReservationID";
            }
            try
            {
                var tillsDBParams = new List<DBParam>();
                DBParam dbP = new DBParam();
                dbP.Name = "@DateArrival";
                dbP.DBType = DbType.DateTime;
                dbP.Value = pStartDate.Date;
                tillsDBParams.Add(dbP);
                dbP.Name = "@DateDepart";
                dbP.DBType = DbType.DateTime;
                dbP.Value = pEndDate.Date;
                tillsDBParams.Add(dbP);
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sdBookingTable, tillsDBParams));
                foreach (DataRow dr in dt.Rows)
                {
                    folios.Add(DBUtils.SQLObjectGetId(dr[0]));
                }
            }
            catch (Exception E)
            {

                throw new Exception(E.Message, E);
            }

            return folios;
        }
        /// <summary>
        /// Filters reservations for one group over the current month window, writes its cells at
        /// the cursor and adds into the mTotal fields. It returns true only when the night count is
        /// positive; on false it writes nothing and leaves the totals unchanged.
        /// </summary>
        private bool printSource(bool pComplimentary, bool pShowGhostRooms, List<TypeStruct> pProductTypes, bool pIsYearlyReport, string pFieldID, string pFieldDBName, string pFieldName, string pWhere, string pAmountWhere, string pSelectedParametersString = "")
        {
            var rBool = false;
            var roomNights = 0;
            var bedNights = 0;
            int mAdults = 0;
            int mChild1 = 0;
            int mChild2 = 0;
            int mChild3 = 0;
            decimal mAmount = 0;
            decimal mTotalTax = 0;
            int mReturnBN = 0;
            // Reassigns the window fields from themselves and rebuilds mPeriod and the date array
            // for this window.
            getDates(mStartDate, mEndDate);
            var whereStr = " SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false);
            whereStr = whereStr + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID <> " + Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.Cancelled) + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID;
            // An empty pWhere means the group is a column value, so "SdReservations.<pFieldDBName>
            // = <pFieldID>" is added; otherwise pWhere supplies the group condition.
            if (pWhere.Length <= 0)
            {
                whereStr = whereStr + " AND SdReservations." + pFieldDBName + " = " + pFieldID;
                // The prebuilt product filter is reused when given; an empty one is rebuilt from
                // the flags.
                whereStr = whereStr + (string.IsNullOrEmpty(pSelectedParametersString) ? getSelectedParametersString("SdReservations", pComplimentary, pShowGhostRooms, pProductTypes) : pSelectedParametersString);
            }
            else
            {
                whereStr = whereStr + " " + pWhere;
                whereStr = whereStr + (string.IsNullOrEmpty(pSelectedParametersString) ? getSelectedParametersString("SdReservations", pComplimentary, pShowGhostRooms, pProductTypes) : pSelectedParametersString);
            }

            // getRNBN's first output, the per-night pax sum, lands in roomNights here, and its
            // second, the per-night reservation count, lands in bedNights. The cells and totals
            // below follow these local names.
            getRNBN(whereStr, out roomNights, out bedNights);
            if (bedNights > 0)
            {
                rBool = true;
                // Three forms of the same filter: one appended to the amount query, one with the
                // stay-overlap condition for the return count, and one opened with WHERE for the
                // pax sums.
                getSourceDetails(" AND " + whereStr, " AND " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)", "WHERE " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)", pIsYearlyReport, out mAdults, out mChild1, out mChild2, out mChild3, out mReturnBN, out mAmount, out mTotalTax);
                if (!mShowAmountVatIncl)
                {
                    // Net amount: a gross of 1150 with 150 of Tax1 is written as 1000.
                    mAmount = mAmount - mTotalTax;
                }
                // In yearly mode the caller has already written the row label in column 1, so
                // printSource writes only the month's cells.
                if (!pIsYearlyReport)
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, pFieldName);
                    mCol++;
                }
                if (pFieldDBName == "Other_AccountID" || pFieldDBName == "Agent_AccountID")
                {
                    mExcelView.setCellFormatText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, getAccountNumber(pFieldID));
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, string.Empty);
                }
                // The RN column receives the reservation-night count and the BN column the
                // pax-night sum, matching the subheader order.
                mExcelView.setCellValue(mRow, mCol, bedNights);
                mCol++;
                mExcelView.setCellValue(mRow, mCol, roomNights);
                mCol++;
                // Only the non-yearly layout adds adult, child and return columns; the yearly
                // layout keeps three cells per month, which the caller's zero padding mirrors.
                if (!pIsYearlyReport)
                {
                    mExcelView.setCellValue(mRow, mCol, mAdults);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, mChild1);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, mChild2);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, mChild3);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, mReturnBN);
                    mCol++;
                }
                mExcelView.setCellValue(mRow, mCol, mAmount);
                mCol++;

                // Yearly rows hold twelve months, so the entry method, not printSource, moves to
                // the next row.
                if (!pIsYearlyReport)
                {
                    mRow++;
                }
                // The pax-night sum goes into mTotalBedNights and the reservation-night count into
                // mTotalRoomNights; printYKeyStatTotals writes them back in RN, BN order.
                mTotalBedNights = mTotalBedNights + roomNights;
                mTotalRoomNights = mTotalRoomNights + bedNights;
                if (!pIsYearlyReport)
                {
                    mTotalAdults = mTotalAdults + mAdults;
                    mTotalChild1 = mTotalChild1 + mChild1;
                    mTotalChild2 = mTotalChild2 + mChild2;
                    mTotalChild3 = mTotalChild3 + mChild3;
                }
                mTotalStatsAmount = mTotalStatsAmount + mAmount;
                mTotalReturnBN = mTotalReturnBN + mReturnBN;
            }

            return rBool;
        }
        /// <summary>
        /// Runs one SELECT made of scalar subqueries: the accommodation amount, the tax on the same
        /// transactions, the return-guest count and, outside yearly mode, four pax sums. A NULL
        /// result, for example a SUM over no rows, becomes 0.
        /// </summary>
        private void getSourceDetails(string paccomAmountSumWhereStr, string pReturnBNWhere, string pPaxAllWhere, bool pIsYearlyReport, out int pAdults, out int pChild1, out int pChild2, out int pChild3, out int pReturnBN, out decimal pAmount, out decimal pTotalTax)
        {
            pAdults = pChild1 = pChild2 = pChild3 = pReturnBN = 0;
            pAmount = pTotalTax = 0;

            var paccomAmountSumSQLStr = getAccomAmountSumSQLStr(mStartDate, mEndDate, paccomAmountSumWhereStr, false);
            // The tax query is derived by text replacement, so it depends on
            // getAccomAmountSumSQLStr keeping the exact text "SUM(Amount)".
            var paccomAmountTaxSumSQLStr = paccomAmountSumSQLStr.Replace("SUM(Amount)", "SUM(SdTransactions.Tax1)");

            // The return count applies the stay-overlap window, while the amount queries filter
            // transactions by effective date.
            var preturnBNSqlStr = getReturnBNSQLStr(pReturnBNWhere);
            try
            {
                DBParam dbP = new DBParam();
                List<DBParam> Params = new List<DBParam>();
                dbP.Name = "@DateArrival";
                dbP.DBType = DbType.DateTime;
                dbP.Value = mStartDate.Date;
                Params.Add(dbP);
                dbP.Name = "@DateDepart";
                dbP.DBType = DbType.DateTime;
                dbP.Value = mEndDate.Date;
                Params.Add(dbP);

                dbP.Name = "@StartDate";
                dbP.DBType = DbType.DateTime;
                dbP.Value = mStartDate.Date;
                Params.Add(dbP);
                dbP.Name = "@EndDate";
                dbP.DBType = DbType.DateTime;
                dbP.Value = mEndDate.Date;
                Params.Add(dbP);

                // A SELECT with no FROM returns a single row, so the loop below runs once.
                var sqlStr = "Select (" + paccomAmountSumSQLStr + "),(" + paccomAmountTaxSumSQLStr + "),(" + preturnBNSqlStr + ")";
                if (!pIsYearlyReport)
                {
                    sqlStr = sqlStr + ",(SELECT SUM(Adults) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child1) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child2) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child3) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + ")";
                }
                // Waits synchronously on the query task through Result.
                var se = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlStr, Params).Result);
                foreach (DataRow dr in se.Rows)
                {
                    pAmount = pAmount + (dr[0] == DBNull.Value ? 0 : DBUtils.SQLObjectGetDecimal(dr[0]));
                    pTotalTax = pTotalTax + (dr[1] == DBNull.Value ? 0 : DBUtils.SQLObjectGetDecimal(dr[1]));
                    pReturnBN = pReturnBN + (dr[2] == DBNull.Value ? 0 : Convert.ToInt32(dr[2]));
                    if (!pIsYearlyReport)
                    {
                        pAdults = pAdults + (dr[3] == DBNull.Value ? 0 : Convert.ToInt32(dr[3]));
                        pChild1 = pChild1 + (dr[4] == DBNull.Value ? 0 : Convert.ToInt32(dr[4]));
                        pChild2 = pChild2 + (dr[5] == DBNull.Value ? 0 : Convert.ToInt32(dr[5]));
                        pChild3 = pChild3 + (dr[6] == DBNull.Value ? 0 : Convert.ToInt32(dr[6]));
                    }

                }
            }
            catch (Exception E)
            {

                throw new Exception(E.Message, E);
            }
        }
        /// <summary>
        /// Stores the window and rebuilds the per-day array and its string form. For the 1st to the
        /// 31st, mPeriod is 31 and the array holds 31 dates; a negative mPeriod leaves both the
        /// array and the string unchanged or empty.
        /// </summary>
        private void getDates(DateTime pStartDate, DateTime pEndDate)
        {
            mDateArrayString = "";
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            // Subtracting a day from the start makes the count inclusive, so a one-day window
            // gives 1.
            mPeriod = (mEndDate.Date - mStartDate.AddDays(-1).Date).Days;
            if (mPeriod >= 0)
            {
                // mPeriod is 0 only when the end is the day before the start; the array then holds
                // the start date alone.
                if (mPeriod == 0)
                {
                    mDateArray = new DateTime[1];
                    mDateArray[0] = mStartDate.Date;
                    mDateArrayString = mStartDate.ToString("dd/MM/yyyy");
                }
                else
                {
                    mDateArray = new DateTime[mPeriod];
                    for (int i = 0; i < mPeriod; i++)
                    {
                        mDateArray[i] = mStartDate.AddDays(i).Date;
                        // Short-date text depends on the current culture, unlike the fixed
                        // dd/MM/yyyy format in the single-day branch.
                        mDateArrayString = mDateArrayString + "'" + mDateArray[i].ToShortDateString() + "',";
                    }
                }
            }

            // Removes the last character, which in the multi-day branch is the trailing comma.
            if (mDateArrayString.Length > 1)
            {
                mDateArrayString = mDateArrayString.Remove(mDateArrayString.Length - 1, 1);
            }
        }
        /// <summary>
        /// Sums pax-nights and reservation-nights over the window, one day at a time. For each day
        /// it counts reservations in house, meaning arrived on or before that day and departing
        /// after it.
        /// </summary>
        private void getRNBN(string pWhereStr, out int bedNights, out int roomNights)
        {
            // Both outputs start at zero, so an empty result or a NULL sum adds nothing.
            roomNights = bedNights = 0;

            try
            {
                DBParam dbP = new DBParam();
                List<DBParam> Params = new List<DBParam>();
                dbP.Name = "@StartDate";
                dbP.DBType = DbType.DateTime;
                dbP.Value = mStartDate.Date;
                Params.Add(dbP);
                dbP.Name = "@EndDate";
                dbP.DBType = DbType.DateTime;
                dbP.Value = mEndDate.Date;
                Params.Add(dbP);
                // The loop covers the window in chunks of at most 101 days. Each recursive CTE
                // produces one row per day, which keeps every CTE within SQL Server's default
                // recursion limit of 100.
                var sqlStr = "DECLARE @Date AS DATETIME; SET @Date = @StartDate; DECLARE @ToDate AS DATETIME;IF(@EndDate > DATEADD(DAY, 100, @StartDate)) set @ToDate = DATEADD(DAY, 100, @StartDate); ELSE set @ToDate = @EndDate;" +
                "WHILE(@Date <= @EndDate) BEGIN; " +
                "WITH mycte AS (\tSELECT CAST(@Date AS DATETIME) DateValue UNION ALL SELECT DATEADD(DAY,1,DateValue) FROM mycte WHERE DATEADD(DAY,1,DateValue) <= @ToDate)" +
                " SELECT (SELECT SUM( Adults + Child1 + Child2 + Child3 ) FROM SdReservations WITH (NOLOCK) WHERE " + pWhereStr + " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND DateDepart> DateValue AND DateArrival<= DateValue)" +
                ",(SELECT COUNT(*)  From SdReservations WITH (NOLOCK) WHERE  DateDepart> DateValue AND DateArrival<= DateValue" +
                " AND  IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND VenueID=" + SdlCache.ActiveVenue.VenueID +
                " AND " + pWhereStr + " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID <> " + Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.Cancelled) + ")" +
                " FROM mycte; SET @Date = (@ToDate + 1); IF(@EndDate > DATEADD(DAY, 100, @Date)) set @ToDate = DATEADD(DAY, 100, @Date); ELSE set @ToDate = @EndDate; END;";

                // Every WHILE pass returns its own result set, so the data set may contain several
                // tables.
                var ds = HelperClass.GetDataSet2(sqlStr, Params).Result;
                if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                {
                    // Summing every row of every table gives totals for the whole window. A
                    // two-adult, one-child stay of three nights inside the window adds 9 to the
                    // first output and 3 to the second.
                    foreach (DataTable dt in ds.Tables)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            bedNights = bedNights + (dr[0] == DBNull.Value ? 0 : Convert.ToInt32(dr[0]));
                            roomNights = roomNights + (dr[1] == DBNull.Value ? 0 : Convert.ToInt32(dr[1]));
                        }
                    }
                }
            }
            catch (Exception E)
            {

                throw new Exception(E.Message, E);
            }
        }
        public static string getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            var sqlStr = "SELECT SUM(Amount) FROM SdTransactions  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID " +
                " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
                " WHERE SdlProductTypes.ProductTypeType <> " + Convert.ToInt32(Infrastructure.Common.Enums.ProductTypeTypes.NonAccommodation) + " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL" +
                " AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID +
                " AND SdReservations.ReservationStatusID <> " + Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.Cancelled) + " " + pWhereStr;
            // The effective-date range is inclusive at both ends, so the caller must supply
            // @StartDate and @EndDate.
            var dateEffective = " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
            sqlStr = sqlStr + dateEffective;
            return sqlStr;
        }
        /// <summary>
        /// Returns an SQL count of contact links on matching reservations in the window whose
        /// contact appears on more than one reservation link anywhere in the table.
        /// </summary>
        private string getReturnBNSQLStr(string pWhere)
        {
            // Every "SdReservations." in pWhere, including those in the product filter, is
            // rewritten to the alias R so the filter applies to the aliased table.
            var RWhere = " WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationStatusID <> " + Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.Cancelled) + " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND R.DateDepart > @DateArrival AND R.DateArrival <= @DateDepart " + pWhere.Replace("SdReservations.", "R.");
            // The inner count is not limited by venue, date or status, so a contact with any other
            // linked reservation makes this one count as a return.
            var preturnBNSqlStr = "SELECT COUNT(*) FROM SxReservationContacts RC WITH (NOLOCK) INNER JOIN SdReservations R ON R.ReservationID = RC.ReservationID" + RWhere + " AND ((SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=RC.ContactID) > 1)";

            return preturnBNSqlStr;
        }
        private string getPaxAllSQLStr(string pWhereStr)
        {
            return "SELECT SUM(Adults),SUM(Child1),SUM(Child2),SUM(Child3) FROM SdReservations WITH (NOLOCK) " + pWhereStr; ;
        }
        /// <summary>
        /// Looks up an account number by ID and returns an empty string for a null, empty or "IS
        /// NULL" ID. When several rows come back, the last one wins; when none come back, the
        /// result is empty.
        /// </summary>
        public static async Task<string> getAccountNumber(string pAccountID)
        {
            string AccountNumber = "";
            // Trimming lets the " IS NULL " marker passed for Guest rows match here.
            if (string.IsNullOrEmpty(pAccountID) || pAccountID.Trim() == "IS NULL")
            {
                return AccountNumber;
            }
            var sdResTable = SdlCache.GetSharedTableName("SdAccounts");
            // The ID is concatenated into the SQL, so it must be a plain numeric string.
            var sqlStr = "SELECT " + sdResTable + ".AccountNumber FROM " + sdResTable + " WITH (NOLOCK) WHERE " + sdResTable + ".AccountID=" + pAccountID;

            try
            {
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlStr, ""));
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        AccountNumber = DBUtils.SQLObjectGetString(dr[0]);
                    }
                }
            }
            catch (Exception E)
            {

                throw new Exception(E.Message, E);
            }

            return AccountNumber;
        }
        /// <summary>
        /// Writes a bold "Totals" row at the current row: the label in column 1, then RN, BN and
        /// Amount for each month in columns 2 to 37. It leaves mRow unchanged.
        /// </summary>
        private void printYKeyStatTotals(int[] pTotalBedNights, int[] pTotalRoomNights, decimal[] pTotalStatsAmount)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            mCol++;
            for (var i = 0; i < 12; i++)
            {
                mExcelView.setCellValue(mRow, mCol, pTotalRoomNights[i]);
                mCol++;
                mExcelView.setCellValue(mRow, mCol, pTotalBedNights[i]);
                mCol++;
                mExcelView.setCellValue(mRow, mCol, pTotalStatsAmount[i]);
                mCol++;
            }
        }
        /// <summary>
        /// Returns the distinct non-null values of one reservation column for active, non-cancelled
        /// reservations at the active venue that overlap the range. pWhere must start with " AND ".
        /// </summary>
        private async Task<int[]> getDistinctIDs(DateTime pDate1, DateTime pDate2, string pFieldName, string pWhere)
        {
            var IDArray = new List<int>();
            var sqlStr = "SELECT  DISTINCT " + pFieldName + " FROM SdReservations  WITH (NOLOCK) WHERE SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.DateDepart > @DateArrival AND SdReservations.DateArrival <= @DateDepart AND SdReservations.ReservationStatusID <> " + Convert.ToInt32(Infrastructure.Common.Enums.ReservationStatuses.Cancelled) + " AND " + pFieldName + " IS NOT NULL ";
            sqlStr = sqlStr + pWhere;
            try
            {
                var tillsDBParams = new List<DBParam>();
                DBParam dbP = new DBParam();
                dbP.Name = "@DateArrival";
                dbP.DBType = DbType.DateTime;
                dbP.Value = pDate1.Date;
                tillsDBParams.Add(dbP);
                dbP.Name = "@DateDepart";
                dbP.DBType = DbType.DateTime;
                dbP.Value = pDate2.Date;
                tillsDBParams.Add(dbP);
                var dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sqlStr, tillsDBParams));
                foreach (DataRow dr in dt.Rows)
                {
                    // Only values the data layer returns as int are kept; values of other types
                    // are dropped.
                    if (dr[0].GetType() == typeof(int))
                    {
                        IDArray.Add(DBUtils.SQLObjectGetId(dr[0]));
                    }
                }
            }
            catch (Exception E)
            {

                throw new Exception(E.Message, E);
            }

            return IDArray.ToArray();
        }

        /// <summary>
        /// Keeps the cached product types whose ID is in the selection, in cache order.
        /// </summary>
        private List<SdhProductTypeModel> getProductTypes(List<TypeStruct> pProductTypes)
        {
            return SdlCache.ProductTypes.Where(a => pProductTypes.Any(b => b.TypeID == a.ProductTypeID)).ToList();
        }

        /// <summary>
        /// Linear search of the filtered list; returns null for a type that was not selected.
        /// </summary>
        private SdhProductTypeModel getProductType(int pProductTypeID)
        {
            foreach (var productType in mProductTypes)
            {
                if (productType.ProductTypeID == pProductTypeID)
                {
                    return productType;
                }
            }
            return null;
        }

        /// <summary>
        /// One country row from selectDistinctCountries, read by the nationality section for the
        /// row label and the country filter.
        /// </summary>
        private struct CountryStruct
        {
            public int CountryID;
            public string CountryName;
        }
    }
}
