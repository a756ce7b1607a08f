/*
 * Builds a spreadsheet report of projected accommodation income. IncomeProjectionsReport creates
 * the ClosedXML workbook wrapper, stores the selected date and resets the row and column cursor.
 * It then awaits PrintBookingsByStatus and passes the filled sheet, a header and description lines
 * to ReportConverter.Converter.ConvertFromExcel. PrintBookingsByStatus writes an eleven-column
 * header row and calls a stored procedure with the selected date as @Date. For every returned data
 * row it writes a block of rows: prior-year actuals, confirmed bookings, provisional bookings,
 * their totals, and percentages of capacity worked out from the cached active accommodation
 * products of the active venue. The mRow and mCol fields are a write cursor shared by both
 * methods, so it must be set before PrintBookingsByStatus runs, and each block leaves it where the
 * next block starts.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Holds one workbook and one write cursor per instance. Each call to IncomeProjectionsReport
    /// replaces the workbook and resets the cursor, so a sheet is built by one call at a time.
    /// </summary>
    public class IncomeProjections
    {
        /// <summary>
        /// The sheet every cell is written into. It is created in IncomeProjectionsReport and must
        /// exist before PrintBookingsByStatus touches it.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// One-based row and column cursor into mExcelView. Cell writes use mCol++ so each value
        /// lands one column to the right of the last, and mRow is advanced once a sheet row is
        /// finished.
        /// </summary>
        private int mCol, mRow;
        private DateTime mSelectedDate;
       
        /// <summary>
        /// Produces the report model for the given date. It fills a fresh sheet through
        /// PrintBookingsByStatus in summary mode, then converts the sheet, passing the same
        /// pStartDate as both date arguments of ConvertFromExcel.
        /// </summary>
        public async Task<ReportModel> IncomeProjectionsReport(DateTime pStartDate)
        {
            List<string> description = new List<string>();
            String header = "Income projections for provisional and confirmed bookings";

            description.Add("This report will show revenue and occupancy details for provisional and confirmed bookings for the following 12 month of selected date.");
            description.Add("This report will display the total accommodation charges for each month for the month selected and the next 12 months.");
            description.Add("It displays confirmed and provisional bookings and compares them against actuals for the previous year on a month by month basis.");
            description.Add("The report also compares the provisional and confirmed accommodation charges against budget (if captured) for the next 12 months.");
            description.Add("Rooms nights, Beds Nights and number of guests (Pax) is also displayed.");

            // A new wrapper per call, so cells from an earlier run on this instance are not
            // carried into this one.
            mExcelView = new ClosedXML("Income projections for provisional and confirmed bookings");
            mSelectedDate = pStartDate;

            // The cursor must start at the top-left cell, because PrintBookingsByStatus writes its
            // header row at mRow and starts at mCol without resetting them first.
            mCol = 1;
            mRow = 1;

            // Passing false selects the summary branch, which calls the IncomeProjectionsReport
            // stored procedure and writes no product type or budget columns.
            await PrintBookingsByStatus(false);

            // Runs only after the awaited fill has finished, so the converter receives the fully
            // written sheet.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pStartDate);

        }

        /// <summary>
        /// Writes the header row and then one block of rows per data row from a stored procedure.
        /// pDetails picks the procedure and the layout: false reads 22 columns per row, and true
        /// reads 25 columns, adding a product type at index 0 and two budget values at the end. Any
        /// exception from the database call or the cell writes is rethrown wrapped in a new
        /// Exception.
        /// </summary>
        private async Task PrintBookingsByStatus(bool pDetails)

        {
            // Per-row values read from the data row by column index. The prefixes group them as
            // actuals, confirmed and provisional figures, and they are overwritten on every row.
            DateTime mMonth;
            int MActNoBookings, MActAdults, MActChildren;
            decimal mRTAccommodation, mRTVat, mEvtAccommodation, mEvtVat;
            int MConfNoBookings, MConfAdults, MConfChildren;
            decimal mConfAccommodation, mConfVat, mConfBedRate, mConfBedVat;
            int MPropNoBookings, MPropAdults, MPropChildren;
            decimal mPropAccommodation, mPropVat, mPropBedRate, mPropBedVat;
            decimal mBudgetAccommodation, mBudgetDB;

            // Capacity denominators for the percentage row. They are rebuilt for each data row,
            // because the month, and with it the number of days, can differ from row to row.
            double mMaxPossibleAccom = 0.00, mMaxPossiblePax = 0.00, mMaxPossibleBed = 0.00;

            // Row 1 is handed to addRowToColumnHeadersRange and set bold before any data row is
            // written below it.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            // Column 1 gets a month-and-year date format. The data rows write their month into it
            // as a preformatted "MM/yyyy" string.
            mExcelView.setColFormat(mCol, "MMMM yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Date");

            mCol++;
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Description");

            mCol++;
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Room Nights");

            mCol++;
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Pax");

            mCol++;
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Bed Nights");

            mCol++;
            // Columns 6 to 11 take the wrapper's currency format and right alignment, and they
            // receive the decimal amounts of each block. Columns 3 to 5 get the "@" text format
            // and receive the integer counts.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Total Acc");

            mCol++;
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Commission");

            mCol++;
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol, "Nett");

            mCol++;
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Acc Pre Vat");

            mCol++;
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Comm Pre Vat");

            mCol++;
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Nett Pre Vat");


            // Data blocks start on row 2, directly under the header.
            mRow++;

            try
            {
                // A single DateTime parameter named @Date that carries mSelectedDate. Both stored
                // procedures receive the same parameter list.
                List<DBParam> add = new List<DBParam>();
                DBParam sp = new DBParam();

                sp.Name = "@Date";
                sp.DBType = DbType.DateTime;
                sp.Value = mSelectedDate;
                add.Add(sp);

                if (!pDetails)
                {
                    // Every table in the returned data set is walked, not just the first. Rows
                    // from several tables therefore produce consecutive blocks.
                    foreach (DataTable dt in (await HelperClass.GetDataSetStoredProcedure2("IncomeProjectionsReport", add)).Tables)
                        foreach (DataRow dr in dt.Rows)

                        {
                            // Resetting is required because the loop below adds with +=. Without
                            // it, a second month's percentages would be divided by the capacity of
                            // both months together.
                            mMaxPossibleAccom = 0.00; mMaxPossiblePax = 0.00; mMaxPossibleBed = 0.00;
                            // The reads depend on the procedure's column order. Index 0 is the
                            // month, 1–3 are actual counts, 4–7 are two amount/VAT pairs, 8–14 are
                            // confirmed counts and amounts, and 15–21 are the same for provisional
                            // bookings.
                            mMonth = BelraBex.DBUtils.SQLObjectGetDateTime(dr[0]);

                            MActNoBookings = BelraBex.DBUtils.SQLObjectGetId(dr[1]);
                            MActAdults = BelraBex.DBUtils.SQLObjectGetId(dr[2]);
                            MActChildren = BelraBex.DBUtils.SQLObjectGetId(dr[3]);

                            mRTAccommodation = BelraBex.DBUtils.SQLObjectGetDecimal(dr[4]);
                            mRTVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                            mEvtAccommodation = BelraBex.DBUtils.SQLObjectGetDecimal(dr[6]);
                            mEvtVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[7]);

                            MConfNoBookings = BelraBex.DBUtils.SQLObjectGetId(dr[8]);
                            MConfAdults = BelraBex.DBUtils.SQLObjectGetId(dr[9]);
                            MConfChildren = BelraBex.DBUtils.SQLObjectGetId(dr[10]);

                            mConfAccommodation = BelraBex.DBUtils.SQLObjectGetDecimal(dr[11]);
                            mConfVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[12]);
                            mConfBedRate = BelraBex.DBUtils.SQLObjectGetDecimal(dr[13]);
                            mConfBedVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[14]);

                            MPropNoBookings = BelraBex.DBUtils.SQLObjectGetId(dr[15]);
                            MPropAdults = BelraBex.DBUtils.SQLObjectGetId(dr[16]);
                            MPropChildren = BelraBex.DBUtils.SQLObjectGetId(dr[17]);

                            mPropAccommodation = BelraBex.DBUtils.SQLObjectGetDecimal(dr[18]);
                            mPropVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[19]);
                            mPropBedRate = BelraBex.DBUtils.SQLObjectGetDecimal(dr[20]);
                            mPropBedVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[21]);

                            // Only products that are active, belong to the cached active venue and
                            // pass SdhProduct.IsAccommodation count toward capacity. Each one adds
                            // the number of days in the row's month to mMaxPossibleAccom.
                            foreach (SdhProductModel Product in BelraBex.GarletorCache.Products)
                                if ((Product.IsActive) && (Product.VenueID == BelraBex.GarletorCache.ActiveVenue.VenueID) && ((BelraBex.SdhProduct.IsAccommodation(Product.ProductID))))
                                {
                                    mMaxPossibleAccom += DateTime.DaysInMonth(mMonth.Year, mMonth.Month);

                                    // The first product type whose ID matches supplies MaxPax. Pax
                                    // capacity adds MaxPax once per product, while bed capacity
                                    // multiplies it by the days in the month. Example: two
                                    // products with MaxPax 2 and 4 in a 30-day month give accom
                                    // 60, pax 6 and bed 180.
                                    foreach (SdhProductTypeModel Type in BelraBex.GarletorCache.ProductTypes)
                                        if ((Product.ProductTypeID == Type.ProductTypeID))
                                        {
                                            mMaxPossiblePax += (double)Type.MaxPax;
                                            mMaxPossibleBed += (double)Type.MaxPax * DateTime.DaysInMonth(mMonth.Year, mMonth.Month);
                                            // Stops at the first match, so a product type listed
                                            // twice in the cache is counted once. A product with
                                            // no matching type still adds days to
                                            // mMaxPossibleAccom, but nothing to pax or bed.
                                            break;
                                        }
                                }
                            // The actuals row starts in column 2, which leaves the date column
                            // empty. Its counts go to columns 3–5, the first amount, VAT and their
                            // sum to columns 6–8, and the second pair and its sum to columns 9–11.
                            mCol = 2;
                            mExcelView.setRowFontBold(mRow);
                            // The label names the same month one year earlier. For a row month of
                            // 2024-03-01 it reads "Actuals for 03/2023".
                            mExcelView.setCellValue(mRow, mCol++, "Actuals for " + mMonth.AddYears(-1).ToString("MM/yyyy"));
                            mExcelView.setCellValue(mRow, mCol++, (int)MActNoBookings);
                            mExcelView.setCellValue(mRow, mCol++, (int)MActAdults);
                            mExcelView.setCellValue(mRow, mCol++, (int)MActChildren);

                            mExcelView.setCellValue(mRow, mCol++, mRTAccommodation);
                            mExcelView.setCellValue(mRow, mCol++, mRTVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mRTAccommodation + mRTVat));

                            mExcelView.setCellValue(mRow, mCol++, mEvtAccommodation);
                            mExcelView.setCellValue(mRow, mCol++, mEvtVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mEvtAccommodation + mEvtVat));

                            // The confirmed row is the only row in a summary block that fills
                            // column 1, with the row's month as "MM/yyyy".
                            mRow++;
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol++, mMonth.ToString("MM/yyyy"));
                            mExcelView.setCellValue(mRow, mCol++, "Confirmed Bookings");

                            mExcelView.setCellValue(mRow, mCol++, (int)MConfNoBookings);
                            mExcelView.setCellValue(mRow, mCol++, (int)MConfAdults);
                            mExcelView.setCellValue(mRow, mCol++, (int)MConfChildren);

                            mExcelView.setCellValue(mRow, mCol++, mConfAccommodation);
                            mExcelView.setCellValue(mRow, mCol++, mConfVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfAccommodation + mConfVat));

                            mExcelView.setCellValue(mRow, mCol++, mConfBedRate);
                            mExcelView.setCellValue(mRow, mCol++, mConfBedVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfBedRate + mConfBedVat));

                            // The provisional row mirrors the confirmed row from column 2 onward
                            // and leaves column 1 blank.
                            mRow++;
                            mCol = 2;
                            mExcelView.setCellValue(mRow, mCol++, "Provisional Bookings");

                            mExcelView.setCellValue(mRow, mCol++, (int)MPropNoBookings);
                            mExcelView.setCellValue(mRow, mCol++, (int)MPropAdults);
                            mExcelView.setCellValue(mRow, mCol++, (int)MPropChildren);

                            mExcelView.setCellValue(mRow, mCol++, mPropAccommodation);
                            mExcelView.setCellValue(mRow, mCol++, mPropVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mPropAccommodation + mPropVat));

                            mExcelView.setCellValue(mRow, mCol++, mPropBedRate);
                            mExcelView.setCellValue(mRow, mCol++, mPropBedVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mPropBedRate + mPropBedVat));

                            // The totals row puts "Total" in column 1, skips column 2, and adds
                            // confirmed and provisional values column by column in the same
                            // positions as the two rows above.
                            mRow++;
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol++, "Total");
                            mCol++;

                            mExcelView.setCellValue(mRow, mCol++, (int)(MConfNoBookings + MPropNoBookings));
                            mExcelView.setCellValue(mRow, mCol++, (int)(MConfAdults + MPropAdults));
                            mExcelView.setCellValue(mRow, mCol++, (int)(MConfChildren + MPropChildren));

                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfAccommodation + mPropAccommodation));
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfVat + mPropVat));
                            // The sum of both amount-plus-VAT figures. Example: confirmed 1000 +
                            // 150 and provisional 200 + 30 give 1380.
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mPropAccommodation + mPropVat + (mConfAccommodation + mConfVat)));

                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfBedRate + mPropBedRate));
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfBedVat + mPropBedVat));
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfBedRate + mConfBedVat + (mPropBedRate + mPropBedVat)));

                            // The percentage row writes its label in column 2 and three
                            // percentages in columns 3–5. They line up under the count columns of
                            // the rows above.
                            mRow++;
                            mCol = 2;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol++, "Perc of max capacity :");

                            // Each value is a combined count divided by its capacity, times 100,
                            // rounded to two decimals with midpoints away from zero. Example: 15
                            // bookings over 60 possible nights gives 25; 20 over 60 gives 33.33.
                            // The division is in double, so a zero capacity yields infinity, or
                            // NaN when the count is also 0, instead of throwing.
                            mExcelView.setCellValue(mRow, mCol++, Math.Round(Convert.ToDouble(MConfNoBookings + MPropNoBookings) / mMaxPossibleAccom * 100, 2, MidpointRounding.AwayFromZero));
                            mExcelView.setCellValue(mRow, mCol++, Math.Round(Convert.ToDouble(MConfAdults + MPropAdults) / mMaxPossiblePax * 100, 2, MidpointRounding.AwayFromZero));
                            // Combined children are divided by bed capacity, which is MaxPax times
                            // the days in the month. Example: 9 over 180 gives 5.
                            mExcelView.setCellValue(mRow, mCol++, Math.Round(Convert.ToDouble(MConfChildren + MPropChildren) / mMaxPossibleBed * 100, 2, MidpointRounding.AwayFromZero));
                            mCol++;
                            mCol++;
                            // The second increment leaves one empty row between blocks. Each data
                            // row therefore moves the cursor down six rows.
                            mRow++;
                            mRow++;

                        }
                    return;
                }
                else //details
                {

                    // The detailed branch calls a different stored procedure with the same @Date
                    // parameter. Its indexes are shifted by one, because index 0 holds the product
                    // type ID.
                    foreach (DataTable dt in (await HelperClass.GetDataSetStoredProcedure2("BookingsByStatusReportDetailed", add)).Tables)
                        foreach (DataRow dr in dt.Rows)

                        {
                            mMaxPossibleAccom = 0.00; mMaxPossiblePax = 0.00; mMaxPossibleBed = 0.00;
                            // The product type ID is used only to look up the description written
                            // into column 1 of the actuals row. It takes the place of the blank
                            // cell in the summary layout.
                            int mProductTypeID = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                            mMonth = BelraBex.DBUtils.SQLObjectGetDateTime(dr[1]);
                            MActNoBookings = BelraBex.DBUtils.SQLObjectGetId(dr[2]);
                            MActAdults = BelraBex.DBUtils.SQLObjectGetId(dr[3]);
                            MActChildren = BelraBex.DBUtils.SQLObjectGetId(dr[4]);

                            mRTAccommodation = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                            mRTVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[6]);
                            mEvtAccommodation = BelraBex.DBUtils.SQLObjectGetDecimal(dr[7]);
                            mEvtVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[8]);

                            MConfNoBookings = BelraBex.DBUtils.SQLObjectGetId(dr[9]);
                            MConfAdults = BelraBex.DBUtils.SQLObjectGetId(dr[10]);
                            MConfChildren = BelraBex.DBUtils.SQLObjectGetId(dr[11]);

                            mConfAccommodation = BelraBex.DBUtils.SQLObjectGetDecimal(dr[12]);
                            mConfVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[13]);
                            mConfBedRate = BelraBex.DBUtils.SQLObjectGetDecimal(dr[14]);
                            mConfBedVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[15]);

                            MPropNoBookings = BelraBex.DBUtils.SQLObjectGetId(dr[16]);
                            MPropAdults = BelraBex.DBUtils.SQLObjectGetId(dr[17]);
                            MPropChildren = BelraBex.DBUtils.SQLObjectGetId(dr[18]);

                            mPropAccommodation = BelraBex.DBUtils.SQLObjectGetDecimal(dr[19]);
                            mPropVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[20]);
                            mPropBedRate = BelraBex.DBUtils.SQLObjectGetDecimal(dr[21]);
                            mPropBedVat = BelraBex.DBUtils.SQLObjectGetDecimal(dr[22]);

                            // Indexes 23 and 24 exist only in the detailed procedure's rows.
                            // Reading them from a 22-column row would fail, so this branch must
                            // stay paired with its procedure.
                            mBudgetAccommodation = BelraBex.DBUtils.SQLObjectGetDecimal(dr[23]);
                            // The second budget value is sign-flipped before display. Example: a
                            // stored -500 is shown as 500, and the budget total at the end of the
                            // row becomes budget accommodation plus 500.
                            mBudgetDB = BelraBex.DBUtils.SQLObjectGetDecimal(dr[24]) * (-1);

                            foreach (SdhProductModel Product in BelraBex.GarletorCache.Products)
                                if ((Product.IsActive) && (Product.VenueID == BelraBex.GarletorCache.ActiveVenue.VenueID) && ((BelraBex.SdhProduct.IsAccommodation(Product.ProductID))))
                                {
                                    mMaxPossibleAccom += DateTime.DaysInMonth(mMonth.Year, mMonth.Month);

                                    foreach (SdhProductTypeModel Type in BelraBex.GarletorCache.ProductTypes)
                                        if ((Product.ProductTypeID == Type.ProductTypeID))
                                        {
                                            mMaxPossiblePax += (double)Type.MaxPax;
                                            mMaxPossibleBed += (double)Type.MaxPax * DateTime.DaysInMonth(mMonth.Year, mMonth.Month);
                                            break;
                                        }
                                }
                            // The detailed block has the same five rows as the summary block. Here
                            // every row except the percentage row sets bold before writing, and
                            // the actuals row is labelled with the product type description.
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol++, BelraBex.SdhProductType.GetProductTypeDescription(mProductTypeID));
                            mExcelView.setCellValue(mRow, mCol++, "Actuals for " + mMonth.AddYears(-1).ToString("MM/yyyy"));
                            mExcelView.setCellValue(mRow, mCol++, (int)MActNoBookings);
                            mExcelView.setCellValue(mRow, mCol++, (int)MActAdults);
                            mExcelView.setCellValue(mRow, mCol++, (int)MActChildren);

                            mExcelView.setCellValue(mRow, mCol++, mRTAccommodation);
                            mExcelView.setCellValue(mRow, mCol++, mRTVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mRTAccommodation + mRTVat));

                            mExcelView.setCellValue(mRow, mCol++, mEvtAccommodation);
                            mExcelView.setCellValue(mRow, mCol++, mEvtVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mEvtAccommodation + mEvtVat));

                            mRow++;
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol++, mMonth.ToString("MM/yyyy"));
                            mExcelView.setCellValue(mRow, mCol++, "Confirmed Bookings");

                            mExcelView.setCellValue(mRow, mCol++, (int)MConfNoBookings);
                            mExcelView.setCellValue(mRow, mCol++, (int)MConfAdults);
                            mExcelView.setCellValue(mRow, mCol++, (int)MConfChildren);

                            mExcelView.setCellValue(mRow, mCol++, mConfAccommodation);
                            mExcelView.setCellValue(mRow, mCol++, mConfVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfAccommodation + mConfVat));

                            mExcelView.setCellValue(mRow, mCol++, mConfBedRate);
                            mExcelView.setCellValue(mRow, mCol++, mConfBedVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfBedRate + mConfBedVat));

                            mRow++;
                            mCol = 2;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol++, "Provisional Bookings");

                            mExcelView.setCellValue(mRow, mCol++, (int)MPropNoBookings);
                            mExcelView.setCellValue(mRow, mCol++, (int)MPropAdults);
                            mExcelView.setCellValue(mRow, mCol++, (int)MPropChildren);

                            mExcelView.setCellValue(mRow, mCol++, mPropAccommodation);
                            mExcelView.setCellValue(mRow, mCol++, mPropVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mPropAccommodation + mPropVat));

                            mExcelView.setCellValue(mRow, mCol++, mPropBedRate);
                            mExcelView.setCellValue(mRow, mCol++, mPropBedVat);
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mPropBedRate + mPropBedVat));

                            mRow++;
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol++, "Total");
                            mCol++;

                            mExcelView.setCellValue(mRow, mCol++, (int)(MConfNoBookings + MPropNoBookings));
                            mExcelView.setCellValue(mRow, mCol++, (int)(MConfAdults + MPropAdults));
                            mExcelView.setCellValue(mRow, mCol++, (int)(MConfChildren + MPropChildren));

                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfAccommodation + mPropAccommodation));
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfVat + mPropVat));
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mPropAccommodation + mPropVat + (mConfAccommodation + mConfVat)));

                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfBedRate + mPropBedRate));
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfBedVat + mPropBedVat));
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mConfBedRate + mConfBedVat + (mPropBedRate + mPropBedVat)));
                            mCol++;

                            mRow++;
                            mCol = 2;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, mCol++, "Perc of max capacity :");

                            mExcelView.setCellValue(mRow, mCol++, Math.Round(Convert.ToDouble(MConfNoBookings + MPropNoBookings) / mMaxPossibleAccom * 100, 2, MidpointRounding.AwayFromZero));
                            mExcelView.setCellValue(mRow, mCol++, Math.Round(Convert.ToDouble(MConfAdults + MPropAdults) / mMaxPossiblePax * 100, 2, MidpointRounding.AwayFromZero));
                            mExcelView.setCellValue(mRow, mCol++, Math.Round(Convert.ToDouble(MConfChildren + MPropChildren) / mMaxPossibleBed * 100, 2, MidpointRounding.AwayFromZero));
                            // After the three percentages the cursor is at column 6. The two
                            // increments move it to column 8, so the budget label sits in column 8
                            // and its three amounts in columns 9–11, under the second group of
                            // currency columns.
                            mCol++;
                            mCol++;

                            // The budget label uses the row's own month, not the prior year.
                            // Example: a row month of 2024-03-01 gives "Budget for 03/2024 :".
                            mExcelView.setCellValue(mRow, mCol++, "Budget for " + mMonth.ToString("MM/yyyy") + " :");
                            mExcelView.setCellValue(mRow, mCol++, mBudgetAccommodation);
                            mExcelView.setCellValue(mRow, mCol++, mBudgetDB);
                            // The budget total is the budget accommodation plus the already
                            // negated second value.
                            mExcelView.setCellValue(mRow, mCol++, (decimal)(mBudgetAccommodation + mBudgetDB));
                            mRow++;
                            mRow++;

                        }

                }

            }


            catch (Exception ex)
            {
                // The original exception is kept as InnerException, and its message is reused.
                // Callers see the general Exception type instead of the specific one.
                throw new Exception(ex.Message, ex);
            }


        }


    }
}
