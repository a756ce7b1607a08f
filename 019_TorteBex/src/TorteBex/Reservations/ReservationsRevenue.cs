/*
 * Builds the Reservations Revenue spreadsheet report: one row per master reservation whose stay
 * overlaps the chosen period, showing accommodation, levies, VAT, extras and totals, plus one
 * column for each payment type and each expense type found. ReservationsRevenueReport first awaits
 * loadReportRows. That runs one SQL batch through loadReservations, reads its two result sets into
 * RevenueReservation objects with their RevenueLine lists, and turns each into a ReportRowStruct
 * while collecting payment and expense type IDs. The header is written only after that, because
 * the type columns depend on the collected IDs. Every write shares the mRow and mCol cursor
 * fields, and the finished sheet goes through Converter.ConvertFromExcel.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex;
using TorteBex.ReportConverter;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Keeps the sheet and its write cursor in instance fields, so concurrent calls on one instance
    /// would share them. Each call to ReservationsRevenueReport replaces mExcelView and resets both
    /// cursors before writing.
    /// </summary>
    public class ReservationsRevenue
    {
        /// <summary>
        /// The sheet being built. It is created anew at the start of each report call and handed to
        /// the converter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor, 1-based. The header and data loops advance it one step for every cell
        /// written or skipped, which keeps each row's cells lined up under the header columns.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Row cursor, 1-based. Row 1 holds the headers, row 2 stays empty, data starts at row 3,
        /// and the totals row follows the last data row.
        /// </summary>
        private int mRow = 1;

        /// <summary>
        /// Only the venue with this ID gets the Sustainability Levies and External Transfers
        /// columns and the four extra SQL fields. Every such check compares the active venue's ID
        /// with this value.
        /// </summary>
        private const int SustainabilityVenueID = 16961;
        private const int SustainabilityLevyProductTypeID = 1019;
        private const int ExternalTransferSubCategoryID = 1000;
        /// <summary>
        /// The only room-type filter value used when no product types are passed in.
        /// </summary>
        private const int NoRoomTypeID = 0;
        /// <summary>
        /// Fixed 1-based positions of Rate Name and Invoice in the header order: Folio, company,
        /// guest, agent, employee, arrival, pax, beds, rooms, lodge income, rate, rate name,
        /// invoice. The totals row skips these two columns, so adding or moving any earlier column
        /// means updating both constants.
        /// </summary>
        private const int RateNameCol = 12;
        private const int InvoiceCol = 13;

        #region Report Row Struct
        /// <summary>
        /// One finished spreadsheet row, built by buildReportRow. Its money fields are already
        /// split into net amounts and VAT, as they are written to the sheet.
        /// </summary>
        [Serializable]
        private struct ReportRowStruct
        {
            public string BookedBy;
            public string Guest;
            public string BookedByAgent;
            public DateTime DateArrival;
            public DateTime DateDepart;
            public int Pax;
            /// <summary>
            /// Guests times nights.
            /// </summary>
            public int BedsSold;
            /// <summary>
            /// Rooms times nights.
            /// </summary>
            public int RoomsSold;
            /// <summary>
            /// Accommodation charges with their tax removed, shown in the Lodge Income column.
            /// </summary>
            public decimal AccomTotal;
            /// <summary>
            /// Gross accommodation per bed-night, or 0 when BedsSold is 0.
            /// </summary>
            public decimal Rate;
            public string RateName;
            public string Invoice;
            public decimal Levies;
            public decimal VAT;
            public decimal Comms;
            /// <summary>
            /// Net sustainability levy amount. It stays 0 outside the sustainability venue.
            /// </summary>
            public decimal SubStantialLevies;
            public decimal ExternalTransfers;
            public decimal Extras;
            /// <summary>
            /// Gross sum shown as Total and used as the base of TotalOutstanding.
            /// </summary>
            public decimal Total;
            /// <summary>
            /// Payment dates joined with commas in dd/MM/yyyy form. It is written only when the row
            /// has zero or several dates.
            /// </summary>
            public string PaymentDate;
            public List<DateTime> PaymentDates;
            /// <summary>
            /// Holds at most one entry per payment type, carrying that type's total for the
            /// reservation. Expenses works the same way for expense types.
            /// </summary>
            public List<Payment> Payments;
            public List<Expense> Expenses;
            /// <summary>
            /// Total plus the payment totals plus the totals of non-commission expense types.
            /// </summary>
            public decimal TotalOutstanding;
            public int ResID;
            public int ResponsibleEmployee;
        }

        /// <summary>
        /// Raw values for one master reservation from the first result set. Charge amounts are
        /// gross and their tax is held separately, so the report can show net amounts and VAT
        /// apart. The four sustainability and external transfer fields are filled only for the
        /// sustainability venue; otherwise they stay 0.
        /// </summary>
        private sealed class RevenueReservation
        {
            public int ReservationID;
            public string BookedBy;
            public string Guest;
            public string BookedByAgent;
            public DateTime DateArrival;
            public DateTime DateDepart;
            public int ResponsibleEmployee;
            public int GuestCount;
            public int RoomCount;
            public decimal AccomTotal;
            public decimal AccomTax;
            public string RateName;
            public string Invoices;
            public decimal Extras;
            public decimal ExtrasTax;
            public decimal Levies;
            public decimal LeviesTax;
            public decimal SustainabilityLevies;
            public decimal SustainabilityLeviesTax;
            public decimal ExternalTransfers;
            public decimal ExternalTransfersTax;
            public decimal Comms;
            /// <summary>
            /// Filled by readLines from the second result set, in the SQL's order of bank date and
            /// then type IDs.
            /// </summary>
            public List<RevenueLine> Lines = new List<RevenueLine>();
        }

        /// <summary>
        /// One distinct combination of bank date and payment or expense type for a reservation. Its
        /// amounts are that type's total across the whole reservation, not just for this date, so
        /// the same amount repeats on every line of one type.
        /// </summary>
        private sealed class RevenueLine
        {
            public DateTime BankDate;
            public int PaymentTypeID;
            public int ExpenseTypeID;
            public decimal PaymentAmount;
            public decimal ExpenseAmount;
        }

        /// <summary>
        /// Amount for one type on one report row; Expense mirrors this for expense types.
        /// </summary>
        [Serializable]
        private struct Payment
        {
            public int PaymentTypeID;
            public decimal Amount;
        }

        [Serializable]
        private struct Expense
        {
            public int ExpenseTypeID;
            public decimal Amount;
        }
        #endregion

        /// <summary>
        /// Produces the report in three steps: it loads and builds all rows first, then writes the
        /// header row, one data row per reservation and finally a totals row. Payment-type and
        /// expense-type columns appear in the order their IDs were first met while the rows were
        /// built. Each data row fills those columns by ID and leaves a blank cell for any type it
        /// lacks.
        /// </summary>
        public async Task<ReportModel> ReservationsRevenueReport(
            DateTime pStartDate,
            DateTime pEndDate,
            List<TypeStruct> pProductTypes)
        {
            // The same list goes to the converter at the end, so the lines added below reach it.
            List<string> description = new List<string>();
            ReportModel reportModel = new ReportModel("Reservations Revenue", new List<string>(), description, pStartDate, pEndDate, false);

            reportModel.DateGenerated = Infrastructure.Common.Utilities.Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm:ss");

            string _header = "Reservations Revenue";
            description.Add("This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive. ");
            description.Add("The figures displayed reflect the totals of ALL transactions recorded on the reservations.");
            description.Add("Only the master room of group bookings will be displayed on the report. All charges and extras for all active rooms in a group booking are added together and displayed on the report next to the master room.");
            mExcelView = new ClosedXML("Reservations Revenue");

            // These lists are filled as a side effect of loadReportRows through addTypeColumns,
            // and the header loops below read them.
            List<int> paymentTypes = new List<int>();
            List<int> expenseTypes = new List<int>();

            try
            {
                // This must finish before any column is written, because it fills paymentTypes and
                // expenseTypes, which decide how many type columns follow Payment Date.
                List<ReportRowStruct> reportRows = await loadReportRows(pStartDate, pEndDate, pProductTypes, paymentTypes, expenseTypes);

                mCol = 1;
                mRow = 1;

                // Row 1 is the header row and is registered here as the column header range.
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontSize(mRow, 12);
                mExcelView.setRowHeight(mRow, 30);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol, "Folio");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

                mCol++;

                // Booking Company
                mExcelView.setRowFontSize(mRow, 12);
                mExcelView.setRowHeight(mRow, 30);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 39.50);
                mExcelView.setCellValue(mRow, mCol, "Booking Company");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

                mCol++;

                // Guest Name
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 26.17);
                mExcelView.setCellValue(mRow, mCol, "Guest Name");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

                mCol++;

                // Booking Agent
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 26.17);
                mExcelView.setCellValue(mRow, mCol, "Booking Agent");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mCol++;

                // Responsible Employee
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 26.17);
                mExcelView.setCellValue(mRow, mCol, "Responsible Employee");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

                mCol++;

                // Arrival Date
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 26.17);
                // Arrival dates are written as DateTime values, so the date format is set both on
                // the whole column and on each data cell.
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setCellValue(mRow, mCol, "Arrival Date");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

                mCol++;

                // Pax
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 13.5);
                mExcelView.setCellValue(mRow, mCol, "Pax");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);

                mCol++;

                // Beds Sold
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 16.33);
                mExcelView.setCellValue(mRow, mCol, "Beds Sold");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);

                mCol++;

                // Rooms Sold
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 16.5);
                mExcelView.setCellValue(mRow, mCol, "Rooms Sold");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);

                mCol++;

                // Lodge Income
                mExcelView.setRowFontBold(mRow);
                // Money columns get the currency format. The values below are passed as strings
                // already formatted with two decimals.
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 27.33);
                mExcelView.setCellValue(mRow, mCol, "Lodge Income");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                
                mCol++;
                
                // Rate
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Rate");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                mCol++;
                
                // Rate Name
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Rate Name");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

                mCol++;
                
                // Invoice
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Invoice");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

                mCol++;

                // Tourism Levy
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Tourism Levy");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                mCol++;

                // VAT
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "VAT");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                mCol++;

                // These two columns exist only for the sustainability venue. The data loop and the
                // SQL use the same check, so the number of cells per row stays in step with these
                // headers.
                if (GarletorCache.ActiveVenue.VenueID == SustainabilityVenueID)
                {
                    // Sustainability
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 21.83);
                    mExcelView.setCellValue(mRow, mCol, "Sustainability Levies");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                    mCol++;

                    // ExternalTransfers
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 21.83);
                    mExcelView.setCellValue(mRow, mCol, "External Transfers");
                    mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                    mCol++;
                }

                // Extras
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Extras");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                mCol++;

                // Stay Cost
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Total");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                mCol++;

                // Payment Date
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Payment Date");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);

                // Remembered so the totals row can skip this text column.
                int paymentDateCol = mCol;

                mCol++;

                // Adds one column per collected payment type ID, titled with the type's name,
                // followed by one column per expense type ID.
                if (!GarletorCache.ListIsNullOrEmpty(paymentTypes))
                {
                    for (int i = 0; i < paymentTypes.Count; i++)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setColWidth(mCol, 21.83);
                        mExcelView.setCellValue(mRow, mCol,
                            SdlPaymentType.GetPaymentTypeName(paymentTypes[i]));
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                        mCol++;
                    }
                }

                if (!GarletorCache.ListIsNullOrEmpty(expenseTypes))
                {
                    for (int i = 0; i < expenseTypes.Count; i++)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setColWidth(mCol, 21.83);
                        mExcelView.setCellValue(mRow, mCol,
                            SdlExpenseType.GetExpenseTypeName(expenseTypes[i]));
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                        mCol++;
                    }
                }

                // Total Outstanding
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 21.83);
                mExcelView.setCellValue(mRow, mCol, "Total Outstanding");
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

                mCol++;

                // One past the Total Outstanding column; the totals loop stops before it.
                int totalCol = mCol;

                // Leaves row 2 empty. The loop below increments before writing, so the first data
                // row is row 3, which matches dataStartRow.
                mRow++;

                int dataStartRow = mRow + 1;

                foreach (ReportRowStruct reportRow in reportRows)
                {
                    mRow++;
                    mCol = 1;

                    // Cells are written left to right with mCol++ in exactly the header order. Any
                    // column added to the header must be added here at the same position.
                    mExcelView.setCellValue(mRow, mCol++, reportRow.ResID);

                    mExcelView.setCellValue(mRow, mCol++, reportRow.BookedBy);

                    mExcelView.setCellValue(mRow, mCol++, reportRow.Guest);

                    mExcelView.setCellValue(mRow, mCol++, reportRow.BookedByAgent);

                    mExcelView.setCellValue(mRow, mCol++, SdlUser.UserDisplayName(reportRow.ResponsibleEmployee));

                    mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                    mExcelView.setCellValue(mRow, mCol++, reportRow.DateArrival);

                    mExcelView.setCellValue(mRow, mCol++, reportRow.Pax.ToString());

                    mExcelView.setCellValue(mRow, mCol++, reportRow.BedsSold.ToString());

                    mExcelView.setCellValue(mRow, mCol++, reportRow.RoomsSold.ToString());

                    // Amounts are passed as strings rounded to two decimals by ToString("0.00");
                    // for example, 191.666... becomes 191.67.
                    mExcelView.setCellValue(mRow, mCol++, reportRow.AccomTotal.ToString("0.00"));

                    mExcelView.setCellValue(mRow, mCol++, reportRow.Rate.ToString("0.00"));

                    mExcelView.setCellValue(mRow, mCol++, reportRow.RateName);

                    mExcelView.setCellValue(mRow, mCol++, reportRow.Invoice);

                    mExcelView.setCellValue(mRow, mCol++, reportRow.Levies.ToString("0.00"));

                    mExcelView.setCellValue(mRow, mCol++, reportRow.VAT.ToString("0.00"));

                    if (GarletorCache.ActiveVenue.VenueID == SustainabilityVenueID)
                    {
                        mExcelView.setCellValue(mRow, mCol++, reportRow.SubStantialLevies.ToString("0.00"));
                        mExcelView.setCellValue(mRow, mCol++, reportRow.ExternalTransfers.ToString("0.00"));
                    }

                    mExcelView.setCellValue(mRow, mCol++, reportRow.Extras.ToString("0.00"));

                    mExcelView.setCellValue(mRow, mCol++, reportRow.Total.ToString("0.00"));

                    // Zero or one payment date gets a date cell format. A single date is written
                    // as a DateTime. Zero dates write an empty string, and several dates write the
                    // comma-joined dd/MM/yyyy text.
                    if (reportRow.PaymentDates.Count <= 1)
                    {
                        mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                    }
                    if (reportRow.PaymentDates.Count == 1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, reportRow.PaymentDates[0]);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, reportRow.PaymentDate);
                    }

                    // Walks the shared column order. Each payment type column gets the row's
                    // amount for that ID; when the row has none, the cursor simply moves on so
                    // later columns still line up. buildReportRow keeps one entry per type, so the
                    // first match is the only one.
                    foreach (int paymentTypeID in paymentTypes)
                    {
                        bool foundPayment = false;

                        for (int j = 0; j < reportRow.Payments.Count; j++)
                        {
                            if (reportRow.Payments[j].PaymentTypeID == paymentTypeID)
                            {
                                mExcelView.setCellValue(mRow, mCol++,
                                    reportRow.Payments[j].Amount.ToString("0.00"));

                                foundPayment = true;

                                break;
                            }
                        }

                        if (!foundPayment)
                        {
                            mCol++;
                        }
                    }

                    // Keeps the expense type columns aligned in the same way.
                    foreach (int expenseTypeID in expenseTypes)
                    {
                        bool foundExpense = false;

                        for (int i = 0; i < reportRow.Expenses.Count; i++)
                        {
                            if (reportRow.Expenses[i].ExpenseTypeID == expenseTypeID)
                            {
                                mExcelView.setCellValue(mRow, mCol++, reportRow.Expenses[i].Amount.ToString("0.00"));

                                foundExpense = true;

                                break;
                            }
                        }

                        if (!foundExpense)
                        {
                            mCol++;
                        }
                    }

                    mExcelView.setCellValue(mRow, mCol++, reportRow.TotalOutstanding.ToString("0.00"));
                }

                // The totals row sits directly below the last data row. Its label goes in the
                // Arrival Date column (6), and the sums start at Pax (7).
                mRow++;
                mCol = 6;

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total:");

                while (mCol < totalCol)
                {
                    // Text columns get no total.
                    if (mCol == RateNameCol || mCol == InvoiceCol || mCol == paymentDateCol)
                    {
                        mCol++;
                    }
                    else
                    {
                        // With at least one data row, the cell gets a sum formula over rows
                        // dataStartRow through the row above. With no data rows, mRow equals
                        // dataStartRow and 0.00 is written instead, since the range would end
                        // above its start.
                        if (mRow > dataStartRow)
                        {
                            mExcelView.setCellSumFormula(mRow, mCol, dataStartRow, mCol, mRow - 1, mCol, 0);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol, "0.00");
                        }

                        mCol++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original as the inner exception.
                // Nothing reaches the converter when loading or writing fails.
                throw new Exception(ex.Message, ex);
            }

            // Converts the finished sheet together with the header text, the description lines and
            // the period.
            return Converter.ConvertFromExcel(mExcelView, _header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Loads the reservations and builds one row for each, in the order the SQL returns them
        /// (by reservation ID). The type lists passed in are filled along the way.
        /// </summary>
        private async Task<List<ReportRowStruct>> loadReportRows(
            DateTime pStartDate,
            DateTime pEndDate,
            List<TypeStruct> pProductTypes,
            List<int> pPaymentTypes,
            List<int> pExpenseTypes)
        {
            // Computed once so the SQL text and the positional column reads agree on whether the
            // four extra columns exist.
            bool isSustainabilityVenue = GarletorCache.ActiveVenue.VenueID == SustainabilityVenueID;
            List<RevenueReservation> reservations =
                await loadReservations(pStartDate, pEndDate, pProductTypes, isSustainabilityVenue);
            List<ReportRowStruct> reportRows = new List<ReportRowStruct>();

            foreach (RevenueReservation reservation in reservations)
            {
                reportRows.Add(buildReportRow(reservation, pPaymentTypes, pExpenseTypes));
            }

            return reportRows;
        }

        /// <summary>
        /// Turns one reservation into a row. Lines arrive sorted by bank date and then type IDs,
        /// and each carries its type's reservation-wide total, so only the first line per type is
        /// used. That counts each total once and records the earliest bank date for that type.
        /// Example: two cash lines on different dates, each carrying the total 500, give one cash
        /// payment of 500 and only the earlier date.
        /// </summary>
        private ReportRowStruct buildReportRow(
            RevenueReservation pReservation,
            List<int> pPaymentTypes,
            List<int> pExpenseTypes)
        {
            List<Payment> payments = new List<Payment>();
            List<Expense> expenses = new List<Expense>();
            List<DateTime> paymentDates = new List<DateTime>();
            decimal paymentTotal = 0;
            decimal commsAndPenalties = 0;

            foreach (RevenueLine line in pReservation.Lines)
            {
                // A line can carry a payment type, an expense type or both, and each part is
                // handled on its own.
                if (line.PaymentTypeID > 0 && !payments.Any(P => P.PaymentTypeID == line.PaymentTypeID))
                {
                    payments.Add(new Payment() { PaymentTypeID = line.PaymentTypeID, Amount = line.PaymentAmount });
                    paymentDates.Add(line.BankDate.Date);

                    paymentTotal += line.PaymentAmount;
                }

                // Commission expenses already reach Total through Comms, so only other expense
                // types are added to the outstanding amount here.
                if (line.ExpenseTypeID > 0 && !expenses.Any(E => E.ExpenseTypeID == line.ExpenseTypeID))
                {
                    expenses.Add(new Expense() { ExpenseTypeID = line.ExpenseTypeID, Amount = line.ExpenseAmount });

                    // only comms go in comms column, not penalties
                    if (line.ExpenseTypeID != (int)ExpenseTypeConsts.Commissions)
                    {
                        commsAndPenalties += line.ExpenseAmount;
                    }
                }
            }

            // Registers this reservation's type IDs in the report-wide column lists.
            addTypeColumns(pReservation.Lines, pPaymentTypes, pExpenseTypes);

            // Counts whole days between arrival and departure, ignoring time of day. Arriving on
            // the 10th and departing on the 13th gives 3; with 2 guests and 1 room that makes 6
            // beds sold and 3 rooms sold.
            int nightsCount = (pReservation.DateDepart - pReservation.DateArrival).Days;

            ReportRowStruct reportRow = new ReportRowStruct();
            reportRow.ResID = pReservation.ReservationID;
            reportRow.Pax = pReservation.GuestCount;
            reportRow.BedsSold = pReservation.GuestCount * nightsCount;
            reportRow.RoomsSold = pReservation.RoomCount * nightsCount;
            reportRow.RateName = pReservation.RateName;
            // Net accommodation: a gross 1150 with 150 tax shows as 1000.
            reportRow.AccomTotal = pReservation.AccomTotal - pReservation.AccomTax;
            reportRow.BookedBy = pReservation.BookedBy;
            reportRow.BookedByAgent = pReservation.BookedByAgent;
            reportRow.DateArrival = pReservation.DateArrival;
            reportRow.DateDepart = pReservation.DateDepart;
            reportRow.ResponsibleEmployee = pReservation.ResponsibleEmployee;
            reportRow.Extras = pReservation.Extras - pReservation.ExtrasTax;
            reportRow.Guest = pReservation.Guest;
            reportRow.Invoice = pReservation.Invoices;
            reportRow.Levies = pReservation.Levies - pReservation.LeviesTax;
            reportRow.PaymentDates = paymentDates;
            // The same dates as text, for the multi-date case. It is empty when there are no
            // payment dates.
            reportRow.PaymentDate = String.Join(",", paymentDates.Select(D => D.ToString("dd/MM/yyyy")));
            reportRow.ExternalTransfers = pReservation.ExternalTransfers - pReservation.ExternalTransfersTax;
            reportRow.SubStantialLevies = pReservation.SustainabilityLevies - pReservation.SustainabilityLeviesTax;
            // VAT adds up the tax of every charge group. For non-sustainability venues the last
            // two terms are 0.
            reportRow.VAT =
                pReservation.AccomTax +
                pReservation.ExtrasTax +
                pReservation.LeviesTax +
                pReservation.SustainabilityLeviesTax +
                pReservation.ExternalTransfersTax;
            reportRow.Comms = pReservation.Comms;
            // Gross amounts plus commissions.
            reportRow.Total =
                pReservation.AccomTotal +
                pReservation.Levies +
                pReservation.ExternalTransfers +
                pReservation.SustainabilityLevies +
                pReservation.Extras +
                pReservation.Comms;
            // Example: a Total of 1000, payment lines summing to -800 and one non-commission
            // expense of 50 give 250 outstanding.
            reportRow.TotalOutstanding = reportRow.Total + paymentTotal + commsAndPenalties;
            reportRow.Payments = payments;
            reportRow.Expenses = expenses;
            // Divides the gross, tax-inclusive accommodation by bed-nights, and guards against
            // zero nights or guests. For example, 1150 over 6 beds gives 191.67 once formatted.
            reportRow.Rate = reportRow.BedsSold == 0 ? 0 : (pReservation.AccomTotal / reportRow.BedsSold);

            return reportRow;
        }

        /// <summary>
        /// Appends each positive payment and expense type ID not yet listed. The sort affects order
        /// only within one reservation; across reservations the lists keep first-seen order. So
        /// reservation A with types 3 and 5, followed by B with type 2, gives columns 3, 5, 2.
        /// </summary>
        private static void addTypeColumns(
            List<RevenueLine> pLines,
            List<int> pPaymentTypes,
            List<int> pExpenseTypes)
        {
            foreach (RevenueLine line in pLines.OrderBy(L => L.PaymentTypeID).ThenBy(L => L.ExpenseTypeID))
            {
                if (line.PaymentTypeID > 0 && !pPaymentTypes.Contains(line.PaymentTypeID))
                {
                    pPaymentTypes.Add(line.PaymentTypeID);
                }

                if (line.ExpenseTypeID > 0 && !pExpenseTypes.Contains(line.ExpenseTypeID))
                {
                    pExpenseTypes.Add(line.ExpenseTypeID);
                }
            }
        }

        /// <summary>
        /// Runs the report SQL batch and reads both of its result sets. Any failure is logged
        /// against the active venue and rethrown with a fixed message that wraps the original
        /// exception.
        /// </summary>
        private async Task<List<RevenueReservation>> loadReservations(
            DateTime pStartDate,
            DateTime pEndDate,
            List<TypeStruct> pProductTypes,
            bool pIsSustainabilityVenue)
        {
            List<string> roomTypeParameters = new List<string>();

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // When no product types are selected, the filter uses NoRoomTypeID alone.
                    List<int> productTypeIDs = GarletorCache.ListIsNullOrEmpty(pProductTypes)
                        ? new List<int>(new[] { NoRoomTypeID })
                        : pProductTypes.Select(T => T.TypeID).ToList();

                    // Creates one named parameter per product type (@RoomType0, @RoomType1 and so
                    // on), so the IDs reach the IN list as parameters rather than as text. The
                    // same list builds the SQL and binds the values below, so their positions
                    // match.
                    for (int i = 0; i < productTypeIDs.Count; i++)
                    {
                        roomTypeParameters.Add("@RoomType" + i);
                    }

                    DB.CreateCommand(getReportSql(roomTypeParameters, pIsSustainabilityVenue));
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate, ParameterDirection.Input);
                    DB.AddParameter("@True", DbType.Boolean, true, ParameterDirection.Input);
                    DB.AddParameter("@False", DbType.Boolean, false, ParameterDirection.Input);
                    // Every name bound here is used in getReportSql. A name used in the SQL but
                    // left unbound would make the command fail.
                    DB.AddParameter("@Blocked", DbType.Int32, (int)ReservationStatusConsts.Blocked, ParameterDirection.Input);
                    DB.AddParameter("@Accommodation", DbType.Byte, (byte)ProductTypeTypes.Accommodation, ParameterDirection.Input);
                    DB.AddParameter("@NonAccommodation", DbType.Byte, (byte)ProductTypeTypes.NonAccommodation, ParameterDirection.Input);
                    DB.AddParameter("@Commissions", DbType.Int32, (int)ExpenseTypeConsts.Commissions, ParameterDirection.Input);
                    DB.AddParameter("@SustainabilityLevyType", DbType.Int32, SustainabilityLevyProductTypeID, ParameterDirection.Input);
                    DB.AddParameter("@ExternalTransferSubCategory", DbType.Int32, ExternalTransferSubCategoryID, ParameterDirection.Input);

                    for (int i = 0; i < productTypeIDs.Count; i++)
                    {
                        DB.AddParameter(roomTypeParameters[i], DbType.Int32, productTypeIDs[i], ParameterDirection.Input);
                    }

                    // The batch returns reservations first and lines second. readReservations must
                    // run before NextResultAsync and readLines, because readLines attaches lines
                    // to the reservations it produced.
                    using (DbDataReader reader = await DB.ExecuteReader(true))
                    {
                        List<RevenueReservation> reservations = await readReservations(reader, pIsSustainabilityVenue);

                        await reader.NextResultAsync();

                        await readLines(reader, reservations);
                        return reservations;
                    }
                }
            }
            catch (Exception e)
            {
                string error = "The Reservations Revenue report could not load its reservations.";
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.ReportException, error, e);
                throw new Exception(error, e);
            }
        }

        /// <summary>
        /// Reads columns by position using a running index, so the field order here must match the
        /// SELECT list in getReportSql exactly. That includes the four sustainability fields, which
        /// are appended last and only when the flag is set.
        /// </summary>
        private async Task<List<RevenueReservation>> readReservations(DbDataReader pReader, bool pIsSustainabilityVenue)
        {
            List<RevenueReservation> reservations = new List<RevenueReservation>();

            while (await pReader.ReadAsync())
            {
                int x = 0;

                // Agent and invoice text are trimmed. The agent name is built as first name, a
                // space, then last name, so trimming removes the space left over when one part is
                // empty.
                RevenueReservation reservation = new RevenueReservation()
                {
                    ReservationID = pReader.GetValue(x++).SQLObjectGetId(),
                    BookedBy = pReader.GetValue(x++).SQLObjectGetString(),
                    Guest = pReader.GetValue(x++).SQLObjectGetString(),
                    BookedByAgent = pReader.GetValue(x++).SQLObjectGetString().Trim(),
                    DateArrival = pReader.GetValue(x++).SQLObjectGetDateTime(),
                    DateDepart = pReader.GetValue(x++).SQLObjectGetDateTime(),
                    ResponsibleEmployee = pReader.GetValue(x++).SQLObjectGetId(),
                    GuestCount = pReader.GetValue(x++).SQLObjectGetId(),
                    RoomCount = pReader.GetValue(x++).SQLObjectGetId(),
                    AccomTotal = pReader.GetValue(x++).SQLObjectGetDecimal(),
                    AccomTax = pReader.GetValue(x++).SQLObjectGetDecimal(),
                    RateName = pReader.GetValue(x++).SQLObjectGetString(),
                    Invoices = pReader.GetValue(x++).SQLObjectGetString().Trim(),
                    Extras = pReader.GetValue(x++).SQLObjectGetDecimal(),
                    ExtrasTax = pReader.GetValue(x++).SQLObjectGetDecimal(),
                    Levies = pReader.GetValue(x++).SQLObjectGetDecimal(),
                    LeviesTax = pReader.GetValue(x++).SQLObjectGetDecimal(),
                    Comms = pReader.GetValue(x++).SQLObjectGetDecimal()
                };

                if (pIsSustainabilityVenue)
                {
                    reservation.SustainabilityLevies = pReader.GetValue(x++).SQLObjectGetDecimal();
                    reservation.SustainabilityLeviesTax = pReader.GetValue(x++).SQLObjectGetDecimal();
                    reservation.ExternalTransfers = pReader.GetValue(x++).SQLObjectGetDecimal();
                    reservation.ExternalTransfersTax = pReader.GetValue(x++).SQLObjectGetDecimal();
                }
                
                reservations.Add(reservation);
            }

            return reservations;
        }

        private async Task readLines(DbDataReader pReader, List<RevenueReservation> pReservations)
        {
            // ReservationID is the primary key of #Res, so the IDs are unique and ToDictionary
            // meets no duplicates.
            Dictionary<int, RevenueReservation> reservationsByID = pReservations.ToDictionary(R => R.ReservationID);

            while (await pReader.ReadAsync())
            {
                // Column 0 is the reservation ID, 1 the bank date, 2 and 3 the type IDs, and 4 and
                // 5 the per-type totals. The SQL sets each total to 0 when the matching type ID is
                // NULL.
                RevenueLine payment = new RevenueLine()
                {
                    BankDate = pReader.GetValue(1).SQLObjectGetDateTime(),
                    PaymentTypeID = pReader.GetValue(2).SQLObjectGetId(),
                    ExpenseTypeID = pReader.GetValue(3).SQLObjectGetId(),
                    PaymentAmount = pReader.GetValue(4).SQLObjectGetDecimal(),
                    ExpenseAmount = pReader.GetValue(5).SQLObjectGetDecimal()
                };

                // The line query joins #Res, the same table the first result set reads, so each
                // line's reservation should be in the dictionary. An unknown ID would throw
                // KeyNotFoundException.
                reservationsByID[pReader.GetValue(0).SQLObjectGetId()].Lines.Add(payment);
            }
        }
        
        /// <summary>
        /// Builds one T-SQL batch over temp tables. For the sustainability venue,
        /// externalTransferFilter keeps sustainability levy and external transfer charges out of
        /// Extras, so they appear only in their own columns. The IS NULL test is needed because
        /// comparing a NULL SubCategoryID with &lt;&gt; is not true, which would otherwise drop
        /// uncategorised extras.
        /// </summary>
        private string getReportSql(List<string> pRoomTypeParameters, bool pIsSustainabilityVenue)
        {
            //Get appropriate shared table names
            string Contacts = GarletorCache.GetSharedTableName("SdContacts");
            // The contact and account table names come from GarletorCache and are spliced into the
            // text; all values go in as parameters.
            string Accounts = GarletorCache.GetSharedTableName("SdAccounts");

            // find the correct search so that it does not appear twice on the report

            string externalTransferFilter = pIsSustainabilityVenue
                ? " AND X.ProductTypeID <> @SustainabilityLevyType AND (X.SubCategoryID IS NULL OR X.SubCategoryID <> @ExternalTransferSubCategory)"
                : "";

            // Appended after A.Comms so the four extra columns come last, where readReservations
            // expects them.
            string levyFields = pIsSustainabilityVenue
                ? ", A.SustainabilityLevies, A.SustainabilityLeviesTax, A.ExternalTransfers, A.ExternalTransfersTax"
                : "";


            // #Res takes reservations that overlap the period: arrival on or before the end and
            // departure after the start, so a stay leaving on the start date is excluded. It keeps
            // only masters or ungrouped reservations that are active, not no-shows, not blocked
            // and on a selected product type. #Rooms maps each master and its active group rooms
            // to the master's ID. #Tx gathers every transaction on those rooms under that ID,
            // flagged live when not cancelled and flagged as a charge when it has neither a
            // payment nor an expense type.
            string sql =
                // Selected report reservation IDs
                "SET NOCOUNT ON; " +

                "CREATE TABLE #Res (ReservationID INT NOT NULL PRIMARY KEY, ContactID INT NULL, Other_AccountID INT NULL); " +

                "INSERT INTO #Res (ReservationID, ContactID, Other_AccountID) " +
                "SELECT R.ReservationID, R.ContactID, R.Other_AccountID " +
                "FROM SdReservations R WITH (NOLOCK, FORCESCAN) " +
                "WHERE R.DateArrival <= @EndDate AND R.DateDepart > @StartDate " +
                "AND (R.Group_ReservationID IS NULL OR R.Group_ReservationID = R.ReservationID) " +
                "AND R.NoShow = @False AND R.ReservationStatusID <> @Blocked AND R.IsActive = @True " +
                "AND R.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + String.Join(", ", pRoomTypeParameters) + ")); " +

                // Master and group rooms, grouped transactions live invoices

                "CREATE TABLE #Rooms (RoomID INT NOT NULL PRIMARY KEY, ReservationID INT NOT NULL, ContactID INT NULL, Other_AccountID INT NULL); " +

                "INSERT INTO #Rooms (RoomID, ReservationID, ContactID, Other_AccountID) " +
                "SELECT S.ReservationID, S.ReservationID, S.ContactID, S.Other_AccountID " +
                "FROM #Res S " +
                "UNION ALL " +
                "SELECT G.ReservationID, S.ReservationID, G.ContactID, G.Other_AccountID " +
                "FROM #Res S " +
                "INNER JOIN SdReservations G WITH (NOLOCK) ON G.Group_ReservationID = S.ReservationID " +
                "WHERE G.ReservationID <> S.ReservationID AND G.IsActive = @True; " +

                "CREATE TABLE #Tx (ReservationID INT NOT NULL, TransactionID INT NOT NULL, IsLive BIT NOT NULL, IsCharge BIT NOT NULL, PaymentTypeID INT NULL, ExpenseTypeID INT NULL, BankDate DATETIME NULL, Amount MONEY NULL, Tax1 MONEY NULL, ProductTypeType TINYINT NULL, ProductTypeID INT NULL, SubCategoryID INT NULL); " +

                "INSERT INTO #Tx " +
                "SELECT M.ReservationID, T.TransactionID, CASE WHEN T.Cancel_TransactionID IS NULL THEN 1 ELSE 0 END, CASE WHEN T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL THEN 1 ELSE 0 END, T.PaymentTypeID, T.ExpenseTypeID, T.BankDate, T.Amount, T.Tax1, PT.ProductTypeType, P.ProductTypeID, P.SubCategoryID " +
                "FROM #Rooms M " +
                "INNER JOIN SdTransactions T WITH (NOLOCK, FORCESEEK) ON T.ReservationID = M.RoomID " +
                "LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID " +
                "LEFT JOIN GarletorProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID; " +

                "CREATE TABLE #Inv (ReservationID INT NOT NULL, InvoiceID INT NOT NULL, PRIMARY KEY (ReservationID, InvoiceID)); " +

                "INSERT INTO #Inv (ReservationID, InvoiceID) " +
                "SELECT M.ReservationID, I.InvoiceID " +
                "FROM #Rooms M " +
                "INNER JOIN SdInvoices I WITH (NOLOCK) ON I.ReservationID = M.RoomID " +
                "WHERE M.ContactID IS NULL OR I.ContactID = M.ContactID " +
                "OR M.Other_AccountID IS NULL OR I.AccountID = M.Other_AccountID; " +

                "CREATE TABLE #Alloc (ReservationID INT NOT NULL, IsLive BIT NOT NULL, PaymentTypeID INT NULL, ExpenseTypeID INT NULL, BankDate DATETIME NULL); " +

                "INSERT INTO #Alloc " +
                "SELECT V.ReservationID, CASE WHEN T.Cancel_TransactionID IS NULL THEN 1 ELSE 0 END, T.PaymentTypeID, T.ExpenseTypeID, T.BankDate " +
                "FROM #Inv V " +
                "INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.InvoiceID = V.InvoiceID " +
                "INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = X.TransactionID " +
                "WHERE X.IsCancelled = @False AND X.IsAllocated = @True AND X.IsPayment = @True; " +

                "CREATE TABLE #InvList (ReservationID INT NOT NULL, InvoiceID INT NOT NULL, PRIMARY KEY (ReservationID, InvoiceID)); " +

                "INSERT INTO #InvList (ReservationID, InvoiceID) " +
                "SELECT DISTINCT X.ReservationID, SIT.InvoiceID " +
                "FROM #Tx X " +
                "INNER JOIN SxInvoiceTransaction SIT WITH (NOLOCK) ON SIT.TransactionID = X.TransactionID " +
                "WHERE X.IsLive = 1 AND SIT.InvoiceID IS NOT NULL AND SIT.IsCancelled = @False; " +

                "DELETE S FROM #Res S " +
                "WHERE (EXISTS (SELECT 1 FROM #Tx X WHERE X.ReservationID = S.ReservationID) " +
                "OR EXISTS (SELECT 1 FROM #Alloc X WHERE X.ReservationID = S.ReservationID)) " +
                "AND NOT EXISTS (SELECT 1 FROM #Tx X WHERE X.ReservationID = S.ReservationID AND X.IsLive = 1) " +
                "AND NOT EXISTS (SELECT 1 FROM #Alloc X WHERE X.ReservationID = S.ReservationID AND X.IsLive = 1); " +

                // Final report
                "SELECT S.ReservationID, " +
                    "(SELECT A1.Name FROM " + Accounts + " A1 WITH (NOLOCK) WHERE A1.AccountID = R.Other_AccountID), " +
                    "(SELECT ISNULL(C1.FirstName, '') + ' ' + ISNULL(C1.LastName, '') FROM " + Contacts + " C1 WITH (NOLOCK) WHERE C1.ContactID = R.ContactID), " +
                    "CASE WHEN R.Other_AccountID IS NOT NULL THEN (SELECT ISNULL(C2.FirstName, '') + ' ' + ISNULL(C2.LastName, '') FROM " + Contacts + " C2 WITH (NOLOCK) WHERE C2.ContactID = (SELECT A2.ContactID FROM " + Accounts + " A2 WITH (NOLOCK) WHERE A2.AccountID = R.Other_AccountID)) ELSE '' END, " +
                    "R.DateArrival, R.DateDepart, R.Responsible_UserID, GR.Pax, GR.Rooms, A.AccomTotal, A.AccomTax, " +
                    "(SELECT RN.Name FROM GarletorRateNames RN WITH (NOLOCK) WHERE RN.RateNameID = R.RateNameID), " +
                    "INV.Invoices, A.Extras, A.ExtrasTax, L.Levies, L.LeviesTax, A.Comms" + levyFields + " " +
                "FROM #Res S " +
                "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = S.ReservationID " +
                "LEFT JOIN (SELECT M.ReservationID, SUM(R1.Adults + R1.Child1 + R1.Child2 + R1.Child3) AS Pax, COUNT(*) AS Rooms " +
                    "FROM #Rooms M INNER JOIN SdReservations R1 WITH (NOLOCK) ON R1.ReservationID = M.RoomID " +
                    "WHERE R1.IsActive = @True " +
                    "GROUP BY M.ReservationID) GR ON GR.ReservationID = R.ReservationID " +
                "LEFT JOIN (SELECT X.ReservationID, " +
                    "SUM(CASE WHEN X.IsCharge = 1 AND X.ProductTypeType = @Accommodation THEN X.Amount END) AS AccomTotal, " +
                    "SUM(CASE WHEN X.IsCharge = 1 AND X.ProductTypeType = @Accommodation THEN X.Tax1 END) AS AccomTax, " +
                    "SUM(CASE WHEN X.IsCharge = 1 AND X.ProductTypeType = @NonAccommodation" + externalTransferFilter + " THEN X.Amount END) AS Extras, " +
                    "SUM(CASE WHEN X.IsCharge = 1 AND X.ProductTypeType = @NonAccommodation" + externalTransferFilter + " THEN X.Tax1 END) AS ExtrasTax, " +
                    "SUM(CASE WHEN X.ExpenseTypeID = @Commissions THEN X.Amount END) AS Comms, " +
                    "SUM(CASE WHEN X.IsCharge = 1 AND X.ProductTypeID = @SustainabilityLevyType THEN X.Amount END) AS SustainabilityLevies, " +
                    "SUM(CASE WHEN X.IsCharge = 1 AND X.ProductTypeID = @SustainabilityLevyType THEN X.Tax1 END) AS SustainabilityLeviesTax, " +
                    "SUM(CASE WHEN X.IsCharge = 1 AND X.SubCategoryID = @ExternalTransferSubCategory THEN X.Amount END) AS ExternalTransfers, " +
                    "SUM(CASE WHEN X.IsCharge = 1 AND X.SubCategoryID = @ExternalTransferSubCategory THEN X.Tax1 END) AS ExternalTransfersTax " +
                    "FROM #Tx X WHERE X.IsLive = 1 GROUP BY X.ReservationID) A ON A.ReservationID = S.ReservationID " +
                "LEFT JOIN (SELECT X.ReservationID, SUM(LT.Amount) AS Levies, SUM(LT.Tax1) AS LeviesTax " +
                    "FROM #Tx X INNER JOIN SdTransactions LT WITH (NOLOCK) ON LT.LevySource_TransactionID = X.TransactionID " +
                    "WHERE X.IsLive = 1 AND X.IsCharge = 1 AND X.ProductTypeType = @Accommodation AND LT.LevyID IS NOT NULL AND LT.Cancel_TransactionID IS NULL " +
                    "GROUP BY X.ReservationID) L ON L.ReservationID = S.ReservationID " +
                "OUTER APPLY (SELECT STUFF((SELECT ' , ' + CAST(N.InvoiceID AS VARCHAR(50)) AS [text()] FROM #InvList N WHERE N.ReservationID = S.ReservationID ORDER BY N.InvoiceID FOR XML PATH ('')), 1, 3, '') AS Invoices) INV " +
                "ORDER BY S.ReservationID; " +

                // Payment and expense type amounts
                "CREATE TABLE #Amounts (ReservationID INT NOT NULL, PaymentTypeID INT NULL, ExpenseTypeID INT NULL, Amount MONEY NULL); " +

                "INSERT INTO #Amounts " +
                "SELECT ReservationID, PaymentTypeID, ExpenseTypeID, Amount FROM #Tx WHERE IsLive = 1 AND (PaymentTypeID IS NOT NULL OR ExpenseTypeID IS NOT NULL) " +
                "UNION ALL " +
                "SELECT V.ReservationID, AT.PaymentTypeID, AT.ExpenseTypeID, AX.Amount FROM #Inv V " +
                "INNER JOIN SxInvoiceTransaction AX WITH (NOLOCK) ON AX.InvoiceID = V.InvoiceID " +
                "INNER JOIN SdTransactions AT WITH (NOLOCK) ON AT.TransactionID = AX.TransactionID " +
                "WHERE AX.IsCancelled = @False AND AX.IsAllocated = @True AND AT.Cancel_TransactionID IS NULL AND (AT.PaymentTypeID IS NOT NULL OR AT.ExpenseTypeID IS NOT NULL) " +
                "AND NOT EXISTS (SELECT 1 FROM #Rooms M WHERE M.RoomID = AT.ReservationID AND M.ReservationID = V.ReservationID); " +

                "SELECT G.ReservationID, G.BankDate, G.PaymentTypeID, G.ExpenseTypeID, " +
                    "CASE WHEN G.PaymentTypeID IS NULL THEN 0 ELSE ISNULL(PS.Amount, 0) END, " +
                    "CASE WHEN G.ExpenseTypeID IS NULL THEN 0 ELSE ISNULL(ES.Amount, 0) END " +
                "FROM (SELECT ReservationID, BankDate, PaymentTypeID, ExpenseTypeID FROM #Tx WHERE IsLive = 1 UNION SELECT ReservationID, BankDate, PaymentTypeID, ExpenseTypeID FROM #Alloc WHERE IsLive = 1) G " +
                "INNER JOIN #Res S ON S.ReservationID = G.ReservationID " +
                "LEFT JOIN (SELECT ReservationID, PaymentTypeID, SUM(Amount) AS Amount FROM #Amounts WHERE PaymentTypeID IS NOT NULL GROUP BY ReservationID, PaymentTypeID) PS ON PS.ReservationID = G.ReservationID AND PS.PaymentTypeID = G.PaymentTypeID " +
                "LEFT JOIN (SELECT ReservationID, ExpenseTypeID, SUM(Amount) AS Amount FROM #Amounts WHERE ExpenseTypeID IS NOT NULL GROUP BY ReservationID, ExpenseTypeID) ES ON ES.ReservationID = G.ReservationID AND ES.ExpenseTypeID = G.ExpenseTypeID " +
                "WHERE G.PaymentTypeID IS NOT NULL OR G.ExpenseTypeID IS NOT NULL " +
                "ORDER BY G.ReservationID, G.BankDate, G.PaymentTypeID, G.ExpenseTypeID; " +

                // Cleanup
                "DROP TABLE #Amounts; " +
                "DROP TABLE #InvList; " +
                "DROP TABLE #Alloc; " +
                "DROP TABLE #Inv; " +
                "DROP TABLE #Tx; " +
                "DROP TABLE #Rooms; " +
                "DROP TABLE #Res;";

            // #Inv, #Alloc and #InvList gather invoices and allocated payments. Reservations whose
            // transactions and allocations are all cancelled are deleted, while those with none
            // stay. The first SELECT sums live charges per group, adds levies raised from live
            // accommodation charges and joins invoice IDs as '11 , 12'. #Amounts adds allocations
            // from transactions outside the reservation's rooms. The second SELECT lists distinct
            // bank-date and type rows, each carrying its type's reservation-wide total. An empty
            // SUM group returns NULL.
            return sql;
        }
    }
}
