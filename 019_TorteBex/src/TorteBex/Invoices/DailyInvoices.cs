/*
 * Lays out the daily invoices sheet: section rows down column 1, one column per day, and a final
 * Totals column. GetLevyPaymentExpenseSections turns the cached active levies, payment types and
 * expense types into sections whose amount delegates read from a DailyInvoiceAmounts, and Print
 * writes them. Print first computes each section's row totals, because every pass uses them to
 * decide which rows appear. The label pass, each day column and the totals column then skip the
 * same rows and add the same gap rows, so cells stay beside their labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Infrastructure.Common.Models;

namespace TorteBex.Invoices
{
    /// <summary>
    /// A block of the daily invoices report (Levies, Payments or Expenses)
    /// </summary>
    internal sealed class DailyInvoiceSection
    {
        /// <summary>
        /// Labels and Amounts are parallel lists: the delegate at index i returns the amount for
        /// label i on a given day.
        /// </summary>
        public List<string> Labels = new List<string>();
        public List<Func<DateTime, decimal>> Amounts = new List<Func<DateTime, decimal>>();
        public string TotalLabel;
        /// <summary>
        /// When set, the section's total slot holds only the last day's sum instead of the sum over
        /// the whole period.
        /// </summary>
        public bool IsTotalLastDayOnly;
        /// <summary>
        /// One entry per label plus a final entry for the section total; filled in by Print.
        /// </summary>
        public decimal[] RowTotals;
    }

    /// <summary>
    /// Prints the daily invoices grid. Labels and their printed rows are written on the same rows they
    /// are printed on, so totals stay aligned with the labels
    /// </summary>
    internal sealed class DailyInvoicesGrid
    {
        private readonly ClosedXML mExcelView;

        private int mCol = 1;
        private int mRow = 1;

        public DailyInvoicesGrid(ClosedXML pExcelView)
        {
            mExcelView = pExcelView;
        }

        /// <summary>
        /// All the days from the start date to the end date
        /// </summary>
        public static List<DateTime> GetDays(DateTime pStartDate, DateTime pEndDate)
        {
            List<DateTime> days = new List<DateTime>();
            // Includes both ends and keeps the start's time of day; an end before the start gives
            // an empty list.
            for (DateTime day = pStartDate; day <= pEndDate; day = day.AddDays(1))
            {
                days.Add(day);
            }
            return days;
        }

        /// <summary>
        /// The Levies, Payments and Expenses sections
        /// </summary>
        public static List<DailyInvoiceSection> GetLevyPaymentExpenseSections(DailyInvoiceAmounts pAmounts)
        {
            DailyInvoiceSection levies = new DailyInvoiceSection { TotalLabel = "Total Levies", IsTotalLastDayOnly = true };
            // A null cache is treated as empty, and only active entries become rows, in cache
            // order.
            foreach (Infrastructure.Common.Structs.LevyInfo levy in (BelraBex.GarletorCache.Levies ?? new List<Infrastructure.Common.Structs.LevyInfo>())
                                                                                              .Where(L => L.mIsActive))
            {
                // The id is copied into a local that the lambda captures, so each delegate looks
                // up its own item.
                int levyID = levy.mLevyID;
                levies.Labels.Add(levy.mName);
                levies.Amounts.Add(day => pAmounts.GetLevyAmount(day, levyID));
            }

            DailyInvoiceSection payments = new DailyInvoiceSection { TotalLabel = "Total Payments" };
            foreach (SdlPaymentTypeModel type in (BelraBex.GarletorCache.PaymentTypes ?? new List<SdlPaymentTypeModel>()).Where(P => P.IsActive))
            {
                int paymentTypeID = type.PaymentTypeID;
                payments.Labels.Add(type.Name);
                payments.Amounts.Add(day => pAmounts.GetPaymentAmount(day, paymentTypeID));
            }

            DailyInvoiceSection expenses = new DailyInvoiceSection { TotalLabel = "Total Expenses " };
            foreach (SdlExpenseTypeModel type in (BelraBex.GarletorCache.ExpenseTypes ?? new List<SdlExpenseTypeModel>()).Where(E => E.IsActive))
            {
                int expenseTypeID = type.ExpenseTypeID;
                expenses.Labels.Add(type.Name);
                expenses.Amounts.Add(day => pAmounts.GetExpenseAmount(day, expenseTypeID));
            }

            return new List<DailyInvoiceSection> { levies, payments, expenses };
        }

        /// <summary>
        /// Print the grid, one column per day
        /// </summary>
        public void Print(List<DailyInvoiceSection> pSections, List<DateTime> pDays)
        {
            int columnHeaderRow;

            foreach (DailyInvoiceSection section in pSections)
            {
                // Row totals must exist before printLabels runs, since isRowPrinted reads them.
                section.RowTotals = getRowTotals(section, pDays);
            }

            columnHeaderRow = mRow;
            // Labels go in column 1 (mCol is still 1), starting below the header row, which stays
            // empty in that column.
            printLabels(pSections);

            // Returns to the header row for the first day column, column 2.
            mRow = columnHeaderRow;
            mCol = 2;
            mExcelView.addRowToColumnHeadersRange(columnHeaderRow);
            mExcelView.setRowFontBold(columnHeaderRow);
            mExcelView.setColFontBold(1);
            mExcelView.setColFormat(1, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(1, 19);

            foreach (DateTime day in pDays)
            {
                printDay(pSections, day);
                // Each day column restarts at the header row; after the loop, mCol is the column
                // after the last day, which is where printTotals writes.
                mRow = columnHeaderRow;
                mCol++;
            }

            printTotals(pSections);
        }

        private static decimal[] getRowTotals(DailyInvoiceSection pSection, List<DateTime> pDays)
        {
            int itemCount = pSection.Labels.Count;
            // Example: a levy section with levy A (10, then 5) and levy B (0 on both days) gives
            // [15, 0, 5] with IsTotalLastDayOnly, or [15, 0, 15] without it; B's row is then
            // hidden in every pass.
            decimal[] totals = new decimal[itemCount + 1];

            foreach (DateTime day in pDays)
            {
                decimal dayTotal = 0;
                for (int i = 0; i < itemCount; i++)
                {
                    decimal amount = pSection.Amounts[i](day);
                    totals[i] += amount;
                    dayTotal += amount;
                }
                totals[itemCount] = pSection.IsTotalLastDayOnly ? dayTotal : totals[itemCount] + dayTotal;
            }

            return totals;
        }

        /// <summary>
        /// A row is printed only when its total over the period is not zero
        /// </summary>
        private static bool isRowPrinted(DailyInvoiceSection pSection, int pRow)
        {
            // pRow indexes RowTotals, so a pRow equal to Labels.Count tests the section total row.
            return pSection.RowTotals[pRow] != 0;
        }

        private void printLabels(List<DailyInvoiceSection> pSections)
        {
            foreach (DailyInvoiceSection section in pSections)
            {
                // Skips the header row before the first section and leaves one blank row before
                // each later section, matching the gaps in printDay and printTotals.
                mRow++;
                for (int i = 0; i <= section.Labels.Count; i++)
                {
                    if (isRowPrinted(section, i))
                    {
                        mExcelView.setCellValue(mRow++, mCol, i < section.Labels.Count ? section.Labels[i] : section.TotalLabel);
                    }
                }
            }
        }

        private void printDay(List<DailyInvoiceSection> pSections, DateTime pDay)
        {
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            // The date sits in the header row, and the amounts follow below it row by row.
            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow++, mCol, pDay);

            for (int s = 0; s < pSections.Count; s++)
            {
                DailyInvoiceSection section = pSections[s];
                decimal sectionTotal = 0;

                if (s > 0)
                {
                    mRow++; //gap between the sections on a day's column
                }

                for (int i = 0; i < section.Labels.Count; i++)
                {
                    decimal amount = section.Amounts[i](pDay);
                    // The section total adds every item, including hidden ones whose period total
                    // is zero.
                    sectionTotal += amount;

                    if (isRowPrinted(section, i))
                    {
                        mExcelView.setCellValue(mRow++, mCol, amount);
                    }
                }

                // Bold applies to the whole row, so the total's label in column 1 is bold as well.
                if (isRowPrinted(section, section.Labels.Count))
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow++, mCol, sectionTotal);
                }
            }
        }

        private void printTotals(List<DailyInvoiceSection> pSections)
        {
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFontBold(mCol);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow++, mCol, "Totals");

            for (int s = 0; s < pSections.Count; s++)
            {
                DailyInvoiceSection section = pSections[s];
                if (s > 0)
                {
                    mRow++; //gap to line up with the section labels
                }
                // Runs through the extra slot too, so the section total prints its last entry,
                // which is only the last day's sum for levies.
                for (int i = 0; i < section.RowTotals.Length; i++)
                {
                    if (isRowPrinted(section, i))
                    {
                        mExcelView.setCellValue(mRow++, mCol, section.RowTotals[i]);
                    }
                }
            }
        }
    }
}
