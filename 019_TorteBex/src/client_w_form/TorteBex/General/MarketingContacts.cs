/*
 * Builds a one-sheet "Marketing" spreadsheet from a list of marketing contacts and returns it as
 * bytes. The static Columns table drives the whole layout. The constructor walks it once to write
 * and style the header row, then once per contact to fill one row for each contact. Adding or
 * reordering a column therefore only means editing that table. Callers construct the object and
 * then call GetBytes.
 */
using System.Collections.Generic;
using Infrastructure.Common.Structs;
using System;

namespace TorteBex.General 
{
    public class MarketingContacts 
    {
        /// <summary>
        /// One report column: its header caption, the function that reads the cell text from a
        /// contact, and two per-column formatting flags that default to false.
        /// </summary>
        private sealed class ReportColumn
        {
            public String Header;
            public Func<MarketingContact, String> Value;
            public bool TextFormat;
            public bool CenterAligned;
        }
        
        /// <summary>
        /// Array position decides the sheet column: entry c lands in column c + 1, because the
        /// sheet's columns are numbered from 1.
        /// </summary>
        private static readonly ReportColumn[] Columns =
        {
		    new ReportColumn
            {
                Header = "Title", Value = I => getString(I.TitleName)
            },
            new ReportColumn
            {
                Header = "Firstname", Value = I => getString(I.FirstName)
            },
            new ReportColumn
            {
                Header = "Lastname", Value = I => getString(I.LastName)
            },
            new ReportColumn
            {
                Header = "Email", Value = I => getString(I.EmailAddress)
            },
            new ReportColumn
            {
                Header = "Mobile", Value = I => getString(I.CellNumber), TextFormat = true
            },
            new ReportColumn
            {
                Header = "Visits", Value = I => getString(I.NumberOfVisits.ToString()), CenterAligned = true
            },
            new ReportColumn
            {
                Header = "Nationality", Value = I => getString(I.AddressCountryName)
            },
            new ReportColumn
            {
                Header = "Province", Value = I => getString(I.AddressPostalProv)
            },
            new ReportColumn
            {
                Header = "City/Town", Value = I => getString(I.AddressPostalCity)
            },
            new ReportColumn
            {
                Header = "Code", Value = I => getString(I.AddressPostalCode)
            },
        };

        /// <summary>
        /// The workbook wrapper the rows are written into; GetBytes reads its contents.
        /// </summary>
        public ClosedXML mExcelView;

        /// <summary>
        /// Next sheet row to write; headers go in row 1, so contacts start in row 2.
        /// </summary>
        private int mRow = 1;

        public MarketingContacts(List<MarketingContact> pMarketingContacts)
        {
            mExcelView = new ClosedXML("Marketing");
            mRow = 1;

            // Each column's formatting is applied to the whole column, and its header cell is
            // written in the same pass, before any contact value.
            for (int c = 0; c < Columns.Length; c++)
            {
                if (Columns[c].TextFormat)
                {
                    mExcelView.setColFormatText(c + 1);
                }
                if (Columns[c].CenterAligned)
                {
                    mExcelView.setColAlignment(c + 1, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Center);
                }
                mExcelView.setCellValue(mRow, c + 1, Columns[c].Header);
            }

            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            mRow++;

            // Set when any cell text holds a carriage return or line feed; the sizing call at the
            // end depends on it.
            bool tNeedsRowAdjustmentToContents = false;
            foreach (var R in pMarketingContacts)
            {
                for (int c = 0; c < Columns.Length; c++)
                {
                    // getString turns a null field into an empty string, so IndexOf below never
                    // runs on null.
                    string tValue = Columns[c].Value(R);
                    if (tValue.IndexOf('\n') >= 0 || tValue.IndexOf('\r') >= 0)
                    {
                        tNeedsRowAdjustmentToContents = true;
                    }

                    mExcelView.setCellValue(mRow, c + 1, tValue);
                }

                mRow++;
            }

            // Multi-line text selects adjustToContents; otherwise adjustToContentsUniformRows is
            // called with 1.
            if (tNeedsRowAdjustmentToContents)
            {
                mExcelView.adjustToContents();
            }
            else
            {
                mExcelView.adjustToContentsUniformRows(1);
            } 
        }

        /// <summary>
        /// Returns "" for null or empty input and the input unchanged otherwise.
        /// </summary>
        private static string getString(string pString)
        {
            if (string.IsNullOrEmpty(pString))
            {
                pString = "";
            }


            return pString;
        }

        /// <summary>
        /// Serializes the sheet the constructor filled.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
