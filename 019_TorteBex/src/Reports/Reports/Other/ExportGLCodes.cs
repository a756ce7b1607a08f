/*
 * Builds a single-sheet GL code spreadsheet from pData inside the constructor, and GetBytes then
 * returns that sheet. The sheet has one header row, then one row per TableData entry, with mRow
 * and mCol as the shared write cursor. The number of columns depends on
 * ActiveVenue.AccountingSystem: six for 1, five for 2 and four otherwise. Any exception while
 * filling is logged and swallowed, so GetBytes can return a partly filled sheet.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using static Infrastructure.Common.Models.SdlReportModels;
using Logging;
using TorteBex.ReportConverter;
using BelraBex;
using System;

namespace TorteBex.Other
{
    public class ExportGLCodes
    {
        public ClosedXML mExcelView;
        /// <summary>
        /// mRow and mCol are 1-based cursors. mCol is reset to 1 for each data row, and mRow only
        /// moves forward.
        /// </summary>
        private int mRow = 1;
        private int mCol = 1;

        public ExportGLCodes(GarletorGLCodesWeb pData)
        {
            mExcelView = new ClosedXML("GlCodes");
            mRow = 1;
            mCol = 1;

            // The whole sheet is written here, so a caller only needs to construct the object and
            // then call GetBytes.
            exportGLCodesToExcel(pData);
        }

        private void exportGLCodesToExcel(GarletorGLCodesWeb pData)
        {
            try
            {
                mExcelView.setCellValue(mRow, mCol, "Lordalia Product Code");
                mExcelView.setColWidth(mCol, 35);
                // The post-increment moves the cursor after the alignment is set. The four fixed
                // headers therefore land in columns 1 to 4, and any optional ones start at column
                // 5.
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setCellValue(mRow, mCol, "GL Account Code");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setCellValue(mRow, mCol, "GL Account Description");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);

                mExcelView.setCellValue(mRow, mCol, "GL Account Type");
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);

                // This test has to match the one in the row loop, or data cells would sit under
                // the wrong headers.
                if (GarletorCache.ActiveVenue.AccountingSystem == 1 || GarletorCache.ActiveVenue.AccountingSystem == 2)
                {
                    mExcelView.setCellValue(mRow, mCol, "Accounting Account Type");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);

                    if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                    {
                        mExcelView.setCellValue(mRow, mCol, "Refund Bank Control");
                        mExcelView.setColWidth(mCol, 20);
                        mExcelView.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Center);
                    }
                }

                for (int i = 0; i < pData.TableData.Count; i++)
                {
                    mCol = 1;
                    mRow++;

                    // Values made only of digits and spaces get a leading apostrophe, so "1234"
                    // becomes "'1234". Other names with GLType 6 are indented by ten spaces. An
                    // all-digit name with GLType 6 gets the apostrophe but no indent.
                    if (isAllNumbers(pData.TableData[i].Name))
                        mExcelView.setCellValue(mRow, mCol++, "'" + pData.TableData[i].Name);
                    else
                        mExcelView.setCellValue(mRow, mCol++, (pData.TableData[i].GLType == 6 ? "          " : "") + pData.TableData[i].Name);

                    if (isAllNumbers(pData.TableData[i].GLAccount))
                        mExcelView.setCellValue(mRow, mCol++, "'" + pData.TableData[i].GLAccount);
                    else
                        mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLAccount);

                    if (isAllNumbers(pData.TableData[i].GLAccountDescription))
                        mExcelView.setCellValue(mRow, mCol++, "'" + pData.TableData[i].GLAccountDescription);
                    else
                        mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLAccountDescription);


                    // GLType is written as-is, with no apostrophe check.
                    mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLType);

                    if (GarletorCache.ActiveVenue.AccountingSystem == 1 || GarletorCache.ActiveVenue.AccountingSystem == 2)
                    {
                        mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLAccountType);

                        if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                        {
                            mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].RefundBankCtrl);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Rows written before the failure stay in the sheet, and the exception is not
                // rethrown.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
            }
        }
        /// <summary>
        /// Returns true when every character is a space or passes Char.IsNumber, so "12 34" is true
        /// and "12-34" is false. An empty string returns true because the loop never runs. A null
        /// value throws here, and the caller's catch handles it.
        /// </summary>
        private bool isAllNumbers(string pValue)
        {
            char[] _tempVal = pValue.ToCharArray();
            bool _ret = true;

            for (int x = 0; x < _tempVal.Length; x++)
            {
                if (_tempVal[x] != ' ' && !Char.IsNumber(_tempVal[x]))
                {
                    _ret = false; break;
                }
            }

            return _ret;
        }
        /// <summary>
        /// Returns whatever the constructor managed to write.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
