/*
 * Builds a stock movement spreadsheet in one of two layouts, chosen by whether a single product ID
 * is given. GenerateExcel first orders the stock close, stock take (schedule) and "other" IDs,
 * settles the storage area and writes a description line. It then runs setupExcel and
 * generateReport for one product, or setupExcelAllProducts and generateReportAllProducts for every
 * stock product. Every writer method shares the mRow/mCol cursor on mExcelView and leaves mRow on
 * the next free row, so the calls must run in the order shown. The report period comes from
 * getReportDates and opening balances from getOpeningBalanceUnits; GetBytes and ToReport read the
 * finished sheet afterwards.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorteBex.ReportConverter;
using System.Data;
using BelraBex;


namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// A report that analyses the product movement for the selected product
    /// </summary>
    public class ProductMovementAnalysis
    {
        /// <summary>
        /// Sheet wrapper that every pack and print method writes into. GenerateExcel returns it,
        /// and GetBytes and ToReport read from it.
        /// </summary>
        private ClosedXML mExcelView;
        private int mRow;//The current row to add to
        /// <summary>
        /// Pack methods reset mCol to 1 at the start of each row and step it with mCol++, so a bare
        /// increment leaves that cell blank. The column positions must match the headers written by
        /// the setup methods.
        /// </summary>
        private int mCol;//The current col to add to
        private string mHeader;
        private bool mPrintReportHeader;
        /// <summary>
        /// Together with mStockCloseID and mStockScheduleID this sets the report range. A positive
        /// mStockScheduleID selects stock take mode; otherwise a positive mStockCloseID selects
        /// stock close mode. A positive mStockOtherID marks the end of the range.
        /// </summary>
        private int mStockCloseID;
        private int mStockOtherID;
        private int mStockScheduleID;
        private int mProductID;
        /// <summary>
        /// Zero or below means "all active storage areas" in the single-product report. In
        /// all-products stock take mode the areas come from the schedules in range instead.
        /// </summary>
        private int mStorageAreaID;
        /// <summary>
        /// Lines written under the report header and also passed to the report converter in
        /// ToReport.
        /// </summary>
        private List<string> mDescription = new List<string>();
        /// <summary>
        /// Running sum of the per-area gross profit totals from printStorageAreaAndProducts.
        /// generateReportAllProducts resets it before each all-products run.
        /// </summary>
        private decimal mGrandTotal;
        /// <summary>
        /// Product IDs counted in any stock take schedule from the start ID to the end ID. It is
        /// filled, and checked by getProdMvmntForStorageArea, only when mStockScheduleID &gt; 0.
        /// </summary>
        private HashSet<int> mStockTakeProductIDs = new HashSet<int>();
        /// <summary>
        /// (product, storage area) pairs that had any recorded activity in the widened report
        /// period. It stays null until loadMovementCandidates runs, and mayHaveMovement treats null
        /// as "check every product".
        /// </summary>
        private HashSet<(int ProductId, int StorageAreaId)> mMovementCandidates;


        #region Constructor

        /// <summary>
        /// Starts the cursor at row 1, column 1. The sheet name and the header title are the same
        /// text.
        /// </summary>
        public ProductMovementAnalysis()
        {
            mExcelView = new ClosedXML("Product Movement Analysis");
            mRow = 1;
            mCol = 1;
            mHeader = "Product Movement Analysis";
            mDescription = new List<string>();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Parent Function that checks if the move is for all products (0) or a specific product.
        /// </summary>
        /// <param name="pStockCloseID"></param>
        /// <param name="pStockScheduleID"></param>
        /// <param name="pStockOtherID"></param>
        /// <param name="pProductID"></param>
        /// <param name="pStorageAreaID"></param>
        /// <returns></returns>
        public async Task<ClosedXML> GenerateExcel(int pStockCloseID, int pStockScheduleID, int pStockOtherID, int pProductID, int pStorageAreaID, bool pPrintReportHeader)
        {
            // The parameters are copied into fields because the setup, pack and date methods read
            // them from there rather than taking arguments.
            mStockCloseID = pStockCloseID;
            mStockScheduleID = pStockScheduleID;
            mStockOtherID = pStockOtherID;
            mProductID = pProductID;
            mStorageAreaID = pStorageAreaID;
            mPrintReportHeader = pPrintReportHeader;
            // Puts the lower ID first so that the "other" ID is the end of the range. For example,
            // close 12 with other 9 becomes close 9 with other 12. The close pair is checked
            // first, and the schedule pair only when the close pair was not swapped.
            if (mStockOtherID > 0)
            {
                if (mStockCloseID > 0 && (mStockOtherID < mStockCloseID))
                {
                    int lTemp = mStockOtherID;
                    mStockOtherID = mStockCloseID;
                    mStockCloseID = lTemp;
                }
                else if (mStockScheduleID > 0 && (mStockOtherID < mStockScheduleID))
                {
                    int lTemp = mStockOtherID;
                    mStockOtherID = mStockScheduleID;
                    mStockScheduleID = lTemp;
                }
            }

            // With a schedule ID and no storage area passed in, the report uses the storage area
            // recorded on that schedule. The single-product report then covers only that area.
            if (mStockScheduleID > 0 && pStorageAreaID <= 0)
            {
                var lSchedule = await BelraBex.StockTakeSchedule.Load(mStockScheduleID);
                mStorageAreaID = lSchedule.StorageAreaID;
            }

            // The wording says "close" whenever mStockCloseID > 0 and "take" otherwise. A call
            // with only a schedule ID therefore reads as a stock take report.
            var lDesc = "";
            if (mStockOtherID > 0 && (mStockCloseID != mStockOtherID || mStockScheduleID != mStockOtherID))
                lDesc = $"This report displays the stock movement from one selected stock {(mStockCloseID > 0 ? "close" : "take")} date to another selected stock {(mStockCloseID > 0 ? "close" : "take")} date.";
            else
                lDesc = $"This report displays the stock movement from the selected stock {(mStockCloseID > 0 ? "close" : "take")} date to the present date.";
            
            mDescription.Add(lDesc);

            // A positive product ID gives the detailed single-product layout; zero or below gives
            // the summary with one row per product. Setup must run before generation because it
            // leaves mRow on the first data row below the column headers.
            if (mProductID > 0)
            {
                setupExcel();
                await generateReport();
            }
            else
            {
                setupExcelAllProducts();
                await generateReportAllProducts();
            }

            // The sheet is returned even when generation logged an exception and stopped part way,
            // so a caller can receive headers with little or no data.
            return mExcelView;
        }

        private async Task<StockMovementModel> getData(int pProductID, DateTime pFromDate, DateTime pToDate, int pStorageAreaID, bool pSoldViaResConf = false)
        {
            // Forwards to GetStockMovementDetails, which takes the storage area before the dates,
            // unlike this method's parameter order.
            return await BelraBex.StockMovement.GetStockMovementDetails(pProductID, pStorageAreaID, pFromDate, pToDate, pSoldViaResConf);
        }
        #endregion

        #region Setup Methods

        /// <summary>
        /// Writes the optional title block, then ten column headers: product name, date, supplier,
        /// stock out, stock in, cost price, selling price, storage area, stock balance, and an
        /// unlabelled reason column. The pack methods count on these fixed positions, and
        /// packSectionTotal hard-codes columns 3, 4 and 5.
        /// </summary>
        private void setupExcel()
        {
            if (mPrintReportHeader)
            {
                // The "Generated from" line is written one row above the row that setHeader
                // returns.
                mRow = mExcelView.setHeader(mHeader);

                mRow--;
                // A "from ... to ..." range is shown only when an other ID is set and differs from
                // the start ID. For example, close 9 with other 12 gives "Generated from stock
                // close no. :9 to close no. :12".
                if (mStockOtherID > 0 && ((mStockScheduleID > 0 && mStockScheduleID != mStockOtherID) || (mStockCloseID > 0 && mStockCloseID != mStockOtherID)))
                    mExcelView.setCellValue(mRow, mCol, $"Generated from stock {(mStockCloseID > 0 ? "close" : "take")} no. :" + (mStockCloseID > 0 ? mStockCloseID : mStockScheduleID) + $" to {(mStockCloseID > 0 ? "close" : "take")} no. :" + mStockOtherID);
                else
                    mExcelView.setCellValue(mRow, mCol, $"Generated from stock {(mStockCloseID > 0 ? "close" : "take")} no. :" + (mStockCloseID > 0 ? mStockCloseID : mStockScheduleID));

                // Description lines follow, one per row, and a blank row separates them from the
                // column headers.
                mRow++;
                foreach (string description in mDescription)
                {
                    mExcelView.setCellValue(mRow++, mCol, description);//Get back description
                }
                mRow++;
            }

            // The header row is bold and registered with the wrapper as the column-header row.
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            //Add column headers
            mExcelView.setColWidth(mCol, 75);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The first header cell holds the selected product's name, which ties this layout to
            // mProductID.
            SdhProductModel lSdhProduct = SdhProduct.GetProduct(mProductID);
            mExcelView.setCellValue(mRow, mCol, "Product Name - " + lSdhProduct.Name);
            mCol++;

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontSize(mCol, 10);
            // Dates in this column display as day/month/year.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Date");
            mCol++;

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Supplier");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Stock Out");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Stock In");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Cost Price (Excl.) Per Unit");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Selling Price (Excl.) Per Unit");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Storage Area");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Stock Balance");
            mCol++;

            // The tenth column has an empty header; stock take, issue and loss detail rows put
            // their reason text here.
            mExcelView.setColWidth(mCol, 60);
            mExcelView.setColFontSize(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "");
            mCol++;

            // Two increments leave one blank row between the column headers and the opening
            // position block.
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Gets the report dates, picks the storage areas and fetches each area's movements once.
        /// It then writes the opening position, eight movement sections and a footer per area. If
        /// getReportDates returns false, only the headers remain. An exception is logged and
        /// whatever was written so far stays on the sheet.
        /// </summary>
        private async Task generateReport()
        {
            try
            {
                // Get the Date/Period for the report and validate it
                if (!getReportDates(out DateTime lFromDate, out DateTime lToDate))
                    return;

                // With no area chosen, every active area in SdlCache.StorageAreas is reported;
                // otherwise only the chosen one.
                List<int> storageAreaIDs = new List<int>();
                if (mStorageAreaID <= 0)
                {
                    storageAreaIDs = SdlCache.StorageAreas.Where(sa => sa.IsActive).Select(sa => sa.AreaID).ToList();
                }
                else
                {
                    storageAreaIDs.Add(mStorageAreaID);
                }

                // Each area's movement data is fetched once and reused by every section and by the
                // footers.
                Dictionary<int, StockMovementModel> movementsByStorageArea = new Dictionary<int, StockMovementModel>();
                foreach (var storageAreaID in storageAreaIDs)
                {
                    var lStockMovement = await getData(mProductID, lFromDate, lToDate, storageAreaID);
                    movementsByStorageArea.Add(storageAreaID, lStockMovement);
                }

                // Opening balances per area feed the header block. The footers fetch them again
                // through the same call.
                Dictionary<int, decimal> prodStockPerAreaDict = new Dictionary<int, decimal>();
                foreach (var storageAreaSM in movementsByStorageArea)
                {
                    var lOpeningBalanceUnits = await getOpeningBalanceUnits(storageAreaSM.Key, mProductID);
                    prodStockPerAreaDict.Add(storageAreaSM.Key, lOpeningBalanceUnits);
                }
                // Calls the dictionary overload, which writes one row per area plus a total row.
                packReportHeadder(lFromDate, prodStockPerAreaDict);
                
                // Total GRVs
                decimal lGrandTotalStockIn  = 0;
                // Each section resets both totals, adds up the per-area subtotal returned by its
                // pack method, and writes one section total row. The direction a section does not
                // use stays 0 and prints as "0". In order, the sections are GRVs (in), sales
                // (out), transfers from (out), transfers to (in), stock takes (both), issues
                // (out), losses (out) and POS returns (in).
                decimal lGrandTotalStockOut = 0;
                foreach (var storageAreaSM in movementsByStorageArea)
                {
                    lGrandTotalStockIn += packGRVData(storageAreaSM.Value.GoodsRecieved, storageAreaSM.Key);
                }
                packSectionTotal("Total GRVs:", lGrandTotalStockIn, lGrandTotalStockOut);

                // Total Sales
                lGrandTotalStockOut = 0;
                lGrandTotalStockIn  = 0;
                foreach (var storageAreaSM in movementsByStorageArea)
                {
                    lGrandTotalStockOut += packSalesData(storageAreaSM.Value.Sales, storageAreaSM.Key);
                }
                packSectionTotal("Total Sales:", lGrandTotalStockIn, lGrandTotalStockOut);

                // total Transfered From
                lGrandTotalStockOut = 0;
                lGrandTotalStockIn  = 0;
                foreach (var storageAreaSM in movementsByStorageArea)
                {
                    lGrandTotalStockOut += packTransferFromData(storageAreaSM.Value.Transfers, storageAreaSM.Key);
                }
                packSectionTotal("Total Transferred From:", lGrandTotalStockIn, lGrandTotalStockOut);

                // Total Transfered To
                lGrandTotalStockOut = 0;
                lGrandTotalStockIn  = 0;
                foreach (var storageAreaSM in movementsByStorageArea)
                {
                    lGrandTotalStockIn += packTransferToData(storageAreaSM.Value.Transfers, storageAreaSM.Key);
                }
                packSectionTotal("Total Transferred To:", lGrandTotalStockIn, lGrandTotalStockOut);

                // Total Stock Take
                lGrandTotalStockOut = 0;
                lGrandTotalStockIn  = 0;
                foreach (var storageAreaSM in movementsByStorageArea)
                {
                    // packStockTakeData returns an anonymous object typed as dynamic, so StockIn
                    // and StockOut are bound by name at run time. Renaming either property there
                    // breaks this line without a compile error.
                    var lVars = packStockTakeData(storageAreaSM.Value.Variances, storageAreaSM.Key);
                    lGrandTotalStockIn  += lVars.StockIn;
                    lGrandTotalStockOut += lVars.StockOut;
                }
                packSectionTotal("Total Stock Variance:", lGrandTotalStockIn, lGrandTotalStockOut);

                // Total Issued Stock
                lGrandTotalStockOut = 0;
                lGrandTotalStockIn  = 0;
                foreach (var storageAreaSM in movementsByStorageArea)
                {
                    lGrandTotalStockOut += packIssuedStockData(storageAreaSM.Value.Issues, storageAreaSM.Key);
                }
                packSectionTotal("Total Issued Stock:", lGrandTotalStockIn, lGrandTotalStockOut);

                // Total Stock Loss
                lGrandTotalStockOut = 0;
                lGrandTotalStockIn  = 0;
                foreach (var storageAreaSM in movementsByStorageArea)
                {
                    lGrandTotalStockOut += packStockLossData(storageAreaSM.Value.Losses, storageAreaSM.Key);
                }
                packSectionTotal("Total Stock Loss:", lGrandTotalStockIn, lGrandTotalStockOut);

                //Total POS Returns
                lGrandTotalStockOut = 0;
                lGrandTotalStockIn = 0;
                foreach (var storageAreaSM in movementsByStorageArea)
                {
                    lGrandTotalStockIn += packPOSReturnsData(storageAreaSM.Value.Returns, storageAreaSM.Key);
                }
                packSectionTotal("Total POS Returns:", lGrandTotalStockIn, lGrandTotalStockOut);

                // One three-row footer per area. The movement totals include stock take variances
                // because getMovementTotal defaults to including them.
                foreach (var storageAreaSM in movementsByStorageArea)
                {
                    int lStorageAreaID = storageAreaSM.Key;
                    var lMovementTotals = getMovementTotal(storageAreaSM.Value);
                    // Fetch starting balance.
                    decimal lStartingBalance = await getOpeningBalanceUnits(storageAreaSM.Key, mProductID);
                    // Fetch stock on hand.
                    decimal lStockBalanceDB = await BelraBex.GoodsOnHand.getGoodsOnHandForProduct(mProductID, lStorageAreaID);
                    // The raw on-hand figure for the product and area passes through
                    // GetDbBalanceAsUnits before it is shown as current stock.
                    decimal lGoodsOnHand = BelraBex.GoodsOnHand.GetDbBalanceAsUnits(SdhProduct.GetProduct(mProductID), lStockBalanceDB);

                    packReportFooter(lMovementTotals.TotalStockIn,
                                    lMovementTotals.TotalStockOut,
                                    lStartingBalance,
                                    lGoodsOnHand,
                                    lStorageAreaID);
                }
                return;

            }
            catch (Exception lEx)
            {
                // The exception is logged against the active venue and not rethrown, so
                // GenerateExcel still returns the sheet.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Error in Product Movement Generate:" + lEx, lEx);
            }
            return;
        }

        /// <summary>
        /// Single-balance form of the opening position row. It writes one balance in the Stock
        /// Balance column, labelled with mStorageAreaID's name when one is set.
        /// </summary>
        private void packReportHeadder(DateTime pGeneratedFromDate, decimal pGoodsOnHandBalance)
        {
            mCol = 1;

            //Print Report Header
            mExcelView.setRowFontBold(mRow);
            // The label goes in column 1 and the from date in column 2. Five skipped columns then
            // land on column 8 (Storage Area) and column 9 (Stock Balance).
            mExcelView.setCellValue(mRow, mCol++, "From Date - On Hand Position");
            mExcelView.setCellValue(mRow, mCol++, pGeneratedFromDate);
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, mStorageAreaID > 0 ? getStorageAreaName(mStorageAreaID) : "");
            mExcelView.setCellValue(mRow, mCol++, pGoodsOnHandBalance);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// The first area's name and balance share the label row, and each further area gets its
        /// own row. A bold Total row follows. For example, areas with balances 10 and -2 give rows
        /// 10 and -2, then Total 8.
        /// </summary>
        private void packReportHeadder(DateTime pGeneratedFromDate, Dictionary<int, decimal> pProdStockPerAreaDict)
        {
            mCol = 1;

            //Print Report Header
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "From Date - On Hand Position");
            mExcelView.setCellValue(mRow, mCol++, pGeneratedFromDate);
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            // The two column indices are saved so that each area row writes only the storage area
            // name and the balance.
            int lStorageAreaNameCol = mCol++;
            int lOnHandColIndx = mCol++;

            decimal lTotalGoodsOnHand = 0;
            foreach (var kvp in pProdStockPerAreaDict)
            {
                var lStorageAreaID = kvp.Key;
                mExcelView.setRowFontBold(mRow);
                // An area ID of zero or below gets an empty name.
                mExcelView.setCellValue(mRow, lStorageAreaNameCol, lStorageAreaID > 0 ? getStorageAreaName(lStorageAreaID) : "");
                mExcelView.setCellValue(mRow, lOnHandColIndx, kvp.Value);

                lTotalGoodsOnHand += kvp.Value;
                mRow++;
            }

            // mRow already points past the last area row here, so the total sits directly below
            // it, followed by one blank row.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, lStorageAreaNameCol, "Total:");
            mExcelView.setCellValue(mRow, lOnHandColIndx, lTotalGoodsOnHand);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// Writes three bold rows for one area after a blank row. The Movement Total row shows out
        /// in column 4, in in column 5 and the net in column 9. Stock Position is start + in −
        /// |out|, and Stock On Hand shows today's date and the current balance. For example, start
        /// 20, in 15, out 8 gives net 7 and position 27.
        /// </summary>
        private void packReportFooter(decimal pTotalStockIn, decimal pTotalStockOut, decimal pStartingBalance, decimal pGoodsOnHandBalance, int pStorageAreaID)
        {
            string lStorageAreaName = getStorageAreaName(pStorageAreaID);

            mRow++;
            // The net is in minus out. For example, in 15 and out 8 gives 7.
            decimal lMovementTotalBalance = pTotalStockIn - pTotalStockOut;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"Movement Total ({lStorageAreaName})");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, pTotalStockOut);
            mExcelView.setCellValue(mRow, mCol++, pTotalStockIn);
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, lMovementTotalBalance);
            mRow++;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"Stock Position ({lStorageAreaName})");
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            // The result lands in column 9 after seven skipped columns, under the Stock Balance
            // header.
            mExcelView.setCellValue(mRow, mCol++, pStartingBalance + pTotalStockIn - Math.Abs(pTotalStockOut));
            mRow++;

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"Stock On Hand (Current) ({lStorageAreaName})");
            // Column 2 shows the current date from Methods.GetCurrentDate, so this row reflects
            // the time of generation and not the report's end date.
            mExcelView.setCellValue(mRow, mCol++, Methods.GetCurrentDate());
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, pGoodsOnHandBalance);
            mRow++;
        }

        /// <summary>
        /// Writes one section total row: the label in column 3, the stock out total in column 4 and
        /// the stock in total in column 5. The totals are written as strings, with zero written as
        /// "0". Three increments leave two blank rows before the next section.
        /// </summary>
        private void packSectionTotal(string pString, decimal pStockIn, decimal pStockOut)
        {
            mExcelView.setRowFontBold(mRow);
            // Right alignment puts the label next to the figures it labels.
            mExcelView.setCellAlignment(mRow, 3, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 3, pString);
            mExcelView.setCellValue(mRow, 4, pStockOut == 0 ? "0" : pStockOut.ToString());
            mExcelView.setCellValue(mRow, 5, pStockIn == 0 ? "0" : pStockIn.ToString());
            mRow++;
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Writes a bold title row with the area name and total received, then one detail row per
        /// GRV. Each detail row holds the date, supplier name, quantity under Stock In and cost
        /// price. Only the detail rows are grouped, and the area's total is returned for the
        /// section total.
        /// </summary>
        private decimal packGRVData(List<StockMovementModel.GoodsRecievedStruct> pGRVs, int pStorageAreaID)
        {
            int lStartRowsIndx = mRow;
            // Quantities are summed with their signs. getMovementTotal uses absolute values
            // instead, so quantities 5 and −2 give 3 here and 7 there.
            decimal lTotalStockInForStorageArea = pGRVs.Sum(x => x.Quantitiy);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"GRVs ({getStorageAreaName(pStorageAreaID)})");
            mCol++;
            mCol++;
            mCol++;
            // Three skipped columns put the total in column 5, Stock In.
            mExcelView.setCellValue(mRow, mCol++, lTotalStockInForStorageArea);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            // Every data row writes all ten columns, blanks included, and mRow moves down one row
            // per GRV.
            foreach (var lGRV in pGRVs.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lGRV.DateRecieved);
                mExcelView.setCellValue(mRow, mCol++, getSupplierName(lGRV.SupplierID));
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lGRV.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, lGRV.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mRow++;
            }

            // The title row is at lStartRowsIndx, so grouping starts one row below it and ends at
            // the last detail row. This keeps the title visible when the group collapses.
            mExcelView.group(lStartRowsIndx+1, mRow-1);

            // generateReport adds this to the section total across all areas.
            return lTotalStockInForStorageArea;
        }

        /// <summary>
        /// Same shape as packGRVData, but the unit total goes under Stock Out (column 4). Each
        /// detail row shows the sold product's name, date, units, cost price and selling price.
        /// </summary>
        private decimal packSalesData(List<StockMovementModel.SalesStruct> pSales, int pStorageAreaID)
        {
            int lStartRowsIndx = mRow;
            // Units are summed with their signs; getMovementTotal counts the absolute values.
            decimal lTotalWeigh = pSales.Sum(x => x.Units);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"Sales ({getStorageAreaName(pStorageAreaID)})");
            mCol++;
            mCol++;
            // Column 5, Stock In, is skipped on the title row and left empty.
            mExcelView.setCellValue(mRow, mCol++, lTotalWeigh);
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var lSale in pSales.ToList())
            {
                mCol = 1;
                // The name comes from the sale's own ProductID, which can differ from mProductID.
                mExcelView.setCellValue(mRow, mCol++, getProductName(lSale.ProductID));
                mExcelView.setCellValue(mRow, mCol++, lSale.DateCreated);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lSale.Units);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lSale.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, lSale.SalesPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mRow++;
            }

            mExcelView.group(lStartRowsIndx+1, mRow-1);

            return lTotalWeigh;
        }

        /// <summary>
        /// Lists the area's outgoing transfers (Transfers.Out). The total goes under Stock Out, and
        /// each row shows the destination area's name in the Storage Area column.
        /// </summary>
        private decimal packTransferFromData(StockMovementModel.TransfersClass pTransfers, int pStorageAreaID)
        {
            int lStartRowsIndex = mRow;
            // The list is copied once so that the sum and the detail rows read the same items.
            var lTransfersFrom = pTransfers.Out.ToList();
            decimal lTotalTransferedFromStorageArea = lTransfersFrom.Sum(x => x.Quantitiy);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"Transferred From ({getStorageAreaName(pStorageAreaID)})");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, lTotalTransferedFromStorageArea);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var lTransfer in lTransfersFrom)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lTransfer.TransferDate);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lTransfer.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lTransfer.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // Column 8 is the Storage Area column; for outgoing transfers it shows where the
                // stock went.
                mExcelView.setCellValue(mRow, mCol++, getStorageAreaName(lTransfer.ToStorageAreaID));
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mRow++;
            }

            mExcelView.group(lStartRowsIndex+1, mRow-1);

            return lTotalTransferedFromStorageArea;
        }

        /// <summary>
        /// Mirror of packTransferFromData for Transfers.In. The total goes under Stock In (column
        /// 5), and each row names the source area in column 8.
        /// </summary>
        private decimal packTransferToData(StockMovementModel.TransfersClass pTransfers, int pStorageAreaID)
        {
            int lStartRowsIndx = mRow;
            // The list is copied once so that the sum and the detail rows read the same items.
            var lTransferedTo = pTransfers.In.ToList();
            decimal lTotalStockInForStorageArea = lTransferedTo.Sum(x => x.Quantitiy);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"Transferred To ({getStorageAreaName(pStorageAreaID)})");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            // Column 4, Stock Out, was written as empty just before, so the title row shows only
            // the incoming total.
            mExcelView.setCellValue(mRow, mCol++, lTotalStockInForStorageArea);
            mRow++;

            foreach (var lTransfer in lTransferedTo)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lTransfer.TransferDate);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lTransfer.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, lTransfer.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // For incoming transfers the Storage Area column shows where the stock came from.
                mExcelView.setCellValue(mRow, mCol++, getStorageAreaName(lTransfer.FromStorageAreaID));
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mRow++;
            }

            mExcelView.group(lStartRowsIndx+1, mRow-1);

            return lTotalStockInForStorageArea;
        }

        /// <summary>
        /// Splits variances by sign. Positive variances add up to stock in; negative ones add up to
        /// stock out, which stays negative. For example, variances +3, −5 and −1 give in 3 and out
        /// −6. The title row and the returned StockOut show −6, while the detail rows show 5 and 1
        /// without sign.
        /// </summary>
        private dynamic packStockTakeData(List<StockMovementModel.VarianceStruct> pStockTakeVariances, int pStorageAreaID)
        {
            int lStartRowsIndx = mRow;
            // Zero variances fall in neither sum.
            decimal lTotalStockInForStorageArea = pStockTakeVariances.Where(x => x.Variance > 0).Sum(x => x.Variance);
            decimal lTotalStockOutForStorageArea = pStockTakeVariances.Where(x => x.Variance < 0).Sum(x => x.Variance);//Qty is negative already

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"Stock Takes ({getStorageAreaName(pStorageAreaID)})");
            mCol++;
            mCol++;
            // Stock Out (column 4) gets the negative total and Stock In (column 5) the positive
            // one.
            mExcelView.setCellValue(mRow, mCol++, lTotalStockOutForStorageArea);
            mExcelView.setCellValue(mRow, mCol++, lTotalStockInForStorageArea);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var lStockTakeVariance in pStockTakeVariances.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, "Stock Take ID " + lStockTakeVariance.ScheduleID);
                mExcelView.setCellValue(mRow, mCol++, lStockTakeVariance.DateCreated);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // A negative variance is shown as its absolute value under Stock Out and a
                // positive one under Stock In. A zero variance writes "0" in both columns, and the
                // other cell is blank. All of these are written as strings.
                mExcelView.setCellValue(mRow, mCol++, lStockTakeVariance.Variance < 0 ? Math.Abs(lStockTakeVariance.Variance).ToString() : lStockTakeVariance.Variance == 0 ? 0.ToString() : string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lStockTakeVariance.Variance > 0 ? Math.Abs(lStockTakeVariance.Variance).ToString() : lStockTakeVariance.Variance == 0 ? 0.ToString() : string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lStockTakeVariance.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // The reason goes in the tenth column, the one with the empty header.
                mExcelView.setCellValue(mRow, mCol++, lStockTakeVariance.Reason);
                mRow++;
            }

            mExcelView.group(lStartRowsIndx+1, mRow-1);

            // An anonymous type is returned through dynamic so that generateReport can read both
            // totals from one call.
            return new { StockIn = lTotalStockInForStorageArea, StockOut = lTotalStockOutForStorageArea };
        }

        /// <summary>
        /// Same shape as packSalesData for issued stock. Quantities go under Stock Out, and the
        /// issue reason goes in the tenth column.
        /// </summary>
        private decimal packIssuedStockData(List<StockMovementModel.IssuedStruct> pIssuedStock, int pStorageAreaID)
        {
            int lStartRowsIndx = mRow;
            // Quantities are summed with their signs; getMovementTotal counts the absolute values.
            decimal lTotalWeigh = pIssuedStock.Sum(x => x.Quantitiy);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"Issued Stock ({getStorageAreaName(pStorageAreaID)})");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, lTotalWeigh);
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var lIssuedBelow in pIssuedStock.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, getProductName(lIssuedBelow.ProductID));
                mExcelView.setCellValue(mRow, mCol++, lIssuedBelow.DateIssued);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lIssuedBelow.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lIssuedBelow.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // Each row shows the issued product's name in column 1 and its reason in the last
                // column.
                mExcelView.setCellValue(mRow, mCol++, lIssuedBelow.Reason);
                mRow++;
            }

            mExcelView.group(lStartRowsIndx+1, mRow-1);
            return lTotalWeigh;
        }

        /// <summary>
        /// Same shape as packIssuedStockData for stock losses. Quantities go under Stock Out, and
        /// the loss reason goes in the tenth column.
        /// </summary>
        private decimal packStockLossData(List<StockMovementModel.LossStruct> pStockLoss, int pStorageAreaID)
        {
            int lStartRowsIndx = mRow;
            // Quantities are summed with their signs; getMovementTotal counts the absolute values.
            decimal lTotalWeigh = pStockLoss.Sum(x => x.Quantitiy);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"Stock Loss ({getStorageAreaName(pStorageAreaID)})");
            mCol++;
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, lTotalWeigh);
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var lLoss in pStockLoss.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, getProductName(lLoss.ProductID));
                mExcelView.setCellValue(mRow, mCol++, lLoss.DateCreated);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lLoss.Quantitiy);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lLoss.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lLoss.Reason);
                mRow++;
            }

            mExcelView.group(lStartRowsIndx+1, mRow-1);
            return lTotalWeigh;
        }

        /// <summary>
        /// Writes the area's POS returns under Stock In (column 5). The title total sums Units for
        /// every return. A detail row shows its units only when StockReturned is true. For example,
        /// returns of 2 (returned to stock) and 1 (not) give a title total of 3 and detail cells
        /// "2" and blank.
        /// </summary>
        private decimal packPOSReturnsData(List<StockMovementModel.ReturnsStruct> pPosReturns, int pStorageAreaID)
        {
            int lStartRowsIndx = mRow;
            // Units are summed with their signs. getMovementTotal counts only returns with
            // positive Units, as absolute values.
            decimal lTotalStockInForStorageArea = pPosReturns.Sum(x => x.Units);

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, $"POS Returns ({getStorageAreaName(pStorageAreaID)})");
            mCol++;
            mCol++;
            mCol++;
            // Three skipped columns after the title put the total in column 5, Stock In.
            mExcelView.setCellValue(mRow, mCol++, lTotalStockInForStorageArea);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mExcelView.setCellValue(mRow, mCol++, string.Empty);
            mRow++;

            foreach (var lReturn in pPosReturns.ToList())
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, getProductName(lReturn.ProductID));
                mExcelView.setCellValue(mRow, mCol++, lReturn.ReturnedDate);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // The units are written as a string when shown, so the cell holds text.
                mExcelView.setCellValue(mRow, mCol++, lReturn.StockReturned ? lReturn.Units.ToString() : string.Empty);
                mExcelView.setCellValue(mRow, mCol++, lReturn.CostPrice);
                mExcelView.setCellValue(mRow, mCol++, lReturn.SalesPrice);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                mExcelView.setCellValue(mRow, mCol++, string.Empty);
                // A null return reason is written as an empty string.
                mExcelView.setCellValue(mRow, mCol++, lReturn.ReturnedReason ?? "");
                mRow++;
            }

            mExcelView.group(lStartRowsIndx+1, mRow-1);

            return lTotalStockInForStorageArea;
        }

        /// <summary>
        /// Used to determine the report start and end dates
        /// </summary>
        /// <param name="fromDate">From date, from stock take/close date</param>
        /// <param name="toDate">To date, to stock take/close date</param>
        /// <returns>True if valid dates, else false</returns>
        private bool getReportDates(out DateTime fromDate, out DateTime toDate)
        {
            // The start defaults to DateTime.MinValue, which fails the check below unless a close
            // or schedule date replaces it. The end defaults to the current date, so a missing end
            // ID means "up to now".
            fromDate    = DateTime.MinValue;
            toDate      = Methods.GetCurrentDate();

            try
            {

                // Stock take mode takes precedence; the close ID is used only when no schedule ID
                // is set.
                if (mStockScheduleID > 0)
                {
                    StockTakeScheduleModel lStockTakeSchedule = BelraBex.StockTakeSchedule.Load(mStockScheduleID).Result;
                    // The schedule's stock-updated date is used only when it is later than the SQL
                    // Server minimum date. Otherwise the stock-taken date is used.
                    if (lStockTakeSchedule.DateStockUpdated > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                        fromDate = lStockTakeSchedule.DateStockUpdated;
                    else
                        fromDate = lStockTakeSchedule.StockTakenDate;

                    // With no other ID the end date stays at the current date.
                    if (mStockOtherID > 0)
                    {
                        int id = mStockOtherID;
                        // When the other ID equals the start ID, the next ID supplies the end
                        // date. For example, schedule 7 with other 7 takes its end date from
                        // schedule 8. If that load returns null, the end stays at the current
                        // date.
                        if (mStockScheduleID == id)
                            id++;

                        // .Result blocks until the load completes, because this method is
                        // synchronous.
                        lStockTakeSchedule = BelraBex.StockTakeSchedule.Load(id).Result;
                        if (lStockTakeSchedule != null)
                        {
                            if (lStockTakeSchedule.DateStockUpdated > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                                toDate = lStockTakeSchedule.DateStockUpdated;
                            else
                                toDate = lStockTakeSchedule.StockTakenDate;
                        }
                    }
                }
                else if (mStockCloseID > 0)
                {
                    // A close date not later than DateTime.MinValue leaves fromDate unset, and the
                    // check below then returns false.
                    DateTime lStockClosedDate = BelraBex.StockClose.GetStockCloseDate(mStockCloseID).Result;
                    if (lStockClosedDate > DateTime.MinValue)
                    {
                        fromDate = lStockClosedDate;
                    }

                    // Same rule as the schedule branch: an other ID equal to the start ID is
                    // bumped by one before its close date is loaded.
                    if (mStockOtherID > 0)
                    {
                        int id = mStockOtherID;
                        if (mStockCloseID == id)
                            id++;

                        lStockClosedDate = BelraBex.StockClose.GetStockCloseDate(id).Result;
                        if (lStockClosedDate > DateTime.MinValue)
                        {
                            // The end date changes only when the close date is later than the SQL
                            // Server minimum date.
                            if (lStockClosedDate > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                                toDate = lStockClosedDate;
                        }
                    }
                }

                // Returning false makes both report builders stop before writing any data rows.
                if (fromDate <= System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                    return false;

                // For example, a from date later than the to date is swapped so that the period
                // always runs forward.
                if (fromDate > toDate) // make sure dates are ordered properly
                {
                    DateTime lTemp = fromDate;
                    fromDate = toDate;
                    toDate = lTemp;
                }
            }
            catch (Exception lEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Error in Product Movement while getting report dates:" + lEx, lEx);
            }
            return true;
        }

        #region Setup Excel Methods - All Products

        /// <summary>
        /// Writes the same optional title block as setupExcel, then 21 summary column headers. In
        /// order they are: product, measurement type, opening stock, purchases, sales, POS returns,
        /// issued, transferred, to area, received, from area, stock loss, closing stock, variance
        /// recorded, variance reason, variance cost, adjusted closing stock, average cost, average
        /// selling price, GP % and gross profit. printStorageAreaAndProducts writes its cells in
        /// exactly this order.
        /// </summary>
        private void setupExcelAllProducts()
        {
            if (mPrintReportHeader)
            {
                mRow = mExcelView.setHeader(mHeader);

                // As in setupExcel, the "Generated from" line is written one row above the row
                // that setHeader returns.
                mRow--;
                if (mStockOtherID > 0 && ((mStockScheduleID > 0 && mStockScheduleID != mStockOtherID) || (mStockCloseID > 0 && mStockCloseID != mStockOtherID)))
                    mExcelView.setCellValue(mRow, mCol, $"Generated from stock {(mStockCloseID > 0 ? "close" : "take")} no. :" + (mStockCloseID > 0 ? mStockCloseID : mStockScheduleID) + $" to {(mStockCloseID > 0 ? "close" : "take")} no. :" + mStockOtherID);
                else
                    mExcelView.setCellValue(mRow, mCol, $"Generated from stock {(mStockCloseID > 0 ? "close" : "take")} no. :" + (mStockCloseID > 0 ? mStockCloseID : mStockScheduleID));

                mRow++;
                foreach (string description in mDescription)
                {
                    mExcelView.setCellValue(mRow++, mCol, description);//Get back description
                }

                mRow++;
            }

            // The header row is bold and registered with the wrapper as the column-header row.
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);

            //Add column headers
            mExcelView.setColWidth(mCol, 30);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Measurement Type");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Opening Stock");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Purchases");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Sales");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "POS Returns");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Issued");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Transferred");
            mCol++;

            mExcelView.setColWidth(mCol, 30);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "To Storage Area");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Received");
            mCol++;

            mExcelView.setColWidth(mCol, 30);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "From Storage Area");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Stock Loss");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Closing Stock");
            mCol++;

            mExcelView.setColWidth(mCol, 19);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Variance Recorded");
            mCol++;

            mExcelView.setColWidth(mCol, 19);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Variance Reason");
            mCol++;

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Average Variance Cost Per Unit");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Adjusted/Actual Closing Stock");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Average Cost (Excl.)");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Average Selling Price (Excl.)");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Average GP %");
            // A stored fraction of 0.25 displays as 25.00%.
            mExcelView.setColFormat(mCol, "0.00%");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Gross Profit");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            // The gross profit column index is saved so that printGpTotal can put area and grand
            // totals under it, with their labels one column to the left.
            mGPColIdx = mCol;
            mCol++;

            mRow++;
            mRow++;
        }

        /// <summary>
        /// Set only by setupExcelAllProducts, so it is valid only for the all-products layout.
        /// </summary>
        private int mGPColIdx;

        /// <summary>
        /// Builds the all-products summary. It loads the stock take product filter, the period and
        /// the movement candidates, then fetches two movement sets per area: a normal one and one
        /// with pSoldViaResConf. Three blocks follow: products with normal sales, products with
        /// reservation/conference sales, and products with no normal sales. The unsold block also
        /// drops any product that had reservation/conference sales in any area. A grand gross
        /// profit row ends the sheet.
        /// </summary>
        private async Task generateReportAllProducts()
        {
            try
            {
                // This must run before getProdMvmntForStorageArea, which skips products missing
                // from this set when a schedule ID is set.
                if (mStockScheduleID > 0)
                    mStockTakeProductIDs = await getStockTakeProductIDsInRange();

                // Reset so that only this run's area totals reach the grand total row.
                mGrandTotal = 0;

                // Get the Date/Period for the report and validate it
                if (!getReportDates(out DateTime lFromDate, out DateTime lToDate))
                    return;

                // loadMovementCandidates rethrows on failure. That lands in the catch below,
                // leaving only the headers on the sheet.
                mMovementCandidates = await loadMovementCandidates(lFromDate, lToDate);

                List<int> storageAreaIDs = new List<int>();
                // In stock take mode the areas are those of the schedules in range. mStorageAreaID
                // is not used for the area list in that case.
                if (mStockScheduleID > 0)
                {
                    storageAreaIDs.AddRange(await getStockTakeStorageAreaIDsInRange());
                }
                else if (mStorageAreaID <= 0)
                {
                    storageAreaIDs = SdlCache.StorageAreas.Where(sa => sa.IsActive).Select(sa => sa.AreaID).ToList();
                }
                else
                {
                    storageAreaIDs.Add(mStorageAreaID);
                }

                List<MovementByStorageArea> prodMovementsByStorageArea      = new List<MovementByStorageArea>();
                List<MovementByStorageArea> resConfProdMovementsByStorageArea = new List<MovementByStorageArea>();
                // Each area is read twice, with pSoldViaResConf false and then true. Both lists
                // get one entry per area in the same order.
                foreach (var storageAreaID in storageAreaIDs)
                {
                    var lMovementByStorageArea = await getProdMvmntForStorageArea(lFromDate, lToDate, storageAreaID, false);
                    prodMovementsByStorageArea.Add(lMovementByStorageArea);

                    var lResConfMovementByStorageArea = await getProdMvmntForStorageArea(lFromDate, lToDate, storageAreaID, true);
                    resConfProdMovementsByStorageArea.Add(lResConfMovementByStorageArea);
                }

                // Print the FIRST build of products that SOLD stock on a product that have control stock.
                mCol = 1;
                // A red bold heading marks the first block.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
                mExcelView.setCellValue(mRow, mCol, "Sold Stock control products");
                mRow++;

                // One blank row separates the heading from the first area block.
                mRow++;
                foreach (var lMvmntForStorageArea in prodMovementsByStorageArea)
                {
                    printStorageAreaAndProducts(lMvmntForStorageArea, true);
                }
                
                mRow++;
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
                mExcelView.setCellValue(mRow, mCol, "Stock control products not accounted for (sold via reservations or conference system)");
                mExcelView.mergeAndAlign(mRow, mCol, mRow, mCol + 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
                mRow++;

                mRow++;

                // Product IDs with res/conf sales are collected across every area, so a product
                // that sold this way in one area is dropped from the unsold block of every area.
                List<int> alreadySoldResConfProdIDs = new List<int>();
                foreach (var lMvmntForStorageArea in resConfProdMovementsByStorageArea)
                {
                    // The filter here matches the one printStorageAreaAndProducts applies when
                    // pShowSoldStockItems is true, so the collected IDs are exactly the products
                    // listed in this block.
                    alreadySoldResConfProdIDs.AddRange(lMvmntForStorageArea.Products.Where(p => p.Sales > 0).Select(p => p.ProductID).ToList());
                    printStorageAreaAndProducts(lMvmntForStorageArea, true);
                }
                
                mRow++;
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontColor(mRow, System.Drawing.Color.Red);
                mExcelView.setCellValue(mRow, mCol, "Un-Sold Stock control products");
                mRow++;

                mRow++;
                // Third block: normal movements for products without sales, with the res/conf IDs
                // above removed. For example, product 5 sold only via res/conf in area A is also
                // left out of area B's unsold list.
                foreach (var lMvmntForStorageArea in prodMovementsByStorageArea)
                {
                    // MovementByStorageArea is a struct, so msa is a copy. Replacing its Products
                    // list below leaves the list in prodMovementsByStorageArea unchanged.
                    var msa = lMvmntForStorageArea;
                    if (alreadySoldResConfProdIDs != null && alreadySoldResConfProdIDs.Count > 0)
                    {
                        msa.Products = msa.Products.Where(p => !alreadySoldResConfProdIDs.Contains(p.ProductID)).ToList();
                    }

                    // Passing false lists only products whose Sales is zero or below.
                    printStorageAreaAndProducts(msa, false);
                }
                
                // The grand total adds up the area totals from all three blocks printed above.
                printGpTotal("Grand Total: ", mGrandTotal, mGPColIdx);
            }
            catch (Exception lEx)
            {
                // The exception is logged and not rethrown, so GenerateExcel still returns the
                // partly built sheet.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Error in Product Movement Generate for all products:" + lEx, lEx);
            }

            return;
        }

        /// <summary>
        /// Loads every schedule ID from the start to the end inclusive and collects their storage
        /// areas. For example, 7 to 10 loads 7, 8, 9 and 10. Schedules that load as null are
        /// skipped, and the HashSet removes duplicate areas.
        /// </summary>
        private async Task<List<int>> getStockTakeStorageAreaIDsInRange()
        {
            var storageAreaIDs = new HashSet<int>();
            try
            {
                if (mStockScheduleID > 0)
                {
                    // With no other ID the range is the start schedule alone.
                    int startScheduleID = mStockScheduleID;
                    int endScheduleID = mStockOtherID > 0 ? mStockOtherID : mStockScheduleID;

                    // An other ID equal to the start ID extends the range by one, matching the
                    // end-date rule in getReportDates.
                    if (mStockOtherID > 0 && mStockScheduleID == endScheduleID)
                        endScheduleID++;

                    for (int scheduleID = startScheduleID; scheduleID <= endScheduleID; scheduleID++)
                    {
                        var lSchedule = await BelraBex.StockTakeSchedule.Load(scheduleID);
                        if (lSchedule != null)
                        {
                            storageAreaIDs.Add(lSchedule.StorageAreaID);
                        }
                    }
                }
            }
            catch (System.Exception lEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Error in Product Movement getting storage area's for all products generate:" + lEx, lEx);
            }
            // After a logged exception, the areas gathered before the failure are still returned.
            return storageAreaIDs.ToList();
        }

        /// <summary>
        /// Walks the same inclusive schedule range as getStockTakeStorageAreaIDsInRange and merges
        /// the product IDs of each schedule's stock take. Null or empty results are skipped, and
        /// the HashSet removes duplicates.
        /// </summary>
        private async Task<HashSet<int>> getStockTakeProductIDsInRange()
        {
            var allProductIDs = new HashSet<int>();
            try
            {
                if (mStockScheduleID > 0)
                {
                    int startScheduleID = mStockScheduleID;
                    int endScheduleID = mStockOtherID > 0 ? mStockOtherID : mStockScheduleID;

                    if (mStockOtherID > 0 && mStockScheduleID == endScheduleID)
                        endScheduleID++;

                    for (int scheduleID = startScheduleID; scheduleID <= endScheduleID; scheduleID++)
                    {
                        // Each ID in the range is queried even if no schedule exists for it.
                        var lProductIDs = await BelraBex.StockTakeSchedule.GetProductsInStockTake(scheduleID);
                        if (lProductIDs != null && lProductIDs.Count > 0)
                        {
                            foreach (var productID in lProductIDs)
                            {
                                allProductIDs.Add(productID);
                            }
                        }
                    }
                }
            }
            catch (System.Exception lEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Error in Product Movement getting product ID's for all products generate:" + lEx, lEx);
            }
            return allProductIDs;
        }

        /// <summary>
        /// Runs one query that returns every (product, storage area) pair with activity in the
        /// period. mayHaveMovement uses the result to skip per-product fetches. The period is
        /// widened by one day on each side.
        /// </summary>
        private async Task<HashSet<(int, int)>> loadMovementCandidates(DateTime pFromDate, DateTime pToDate)
        {
            var lCandidates = new HashSet<(int ProductId, int StorageAreaId)>();

            // A from date within one day of the SQL Server minimum becomes that minimum, so
            // AddDays(-1) cannot go below the range a SQL datetime parameter accepts.
            var lSafeFrom = pFromDate <= System.Data.SqlTypes.SqlDateTime.MinValue.Value.AddDays(1)
                ? System.Data.SqlTypes.SqlDateTime.MinValue.Value
                : pFromDate.AddDays(-1);
            // Likewise, a to date within one day of the SQL maximum is clamped before a day is
            // added.
            var lSafeTo = pToDate >= System.Data.SqlTypes.SqlDateTime.MaxValue.Value.AddDays(-1)
                ? System.Data.SqlTypes.SqlDateTime.MaxValue.Value
                : pToDate.AddDays(1);

            // The UNION of pairs from transactions created or returned in range, recipe products
            // of transactions, stock take lines of schedules updated in range, issues, transfers
            // (both source and destination areas), losses and goods received. UNION also removes
            // duplicate pairs, and NOLOCK reads do not wait on locks.
            const string lSql = @"SELECT T.ProductID, T.StorageAreaID FROM SdTransactions T WITH (NOLOCK) WHERE (T.DateCreated >= @FromDate AND T.DateCreated <= @ToDate) OR (T.ReturnedDate >= @FromDate AND T.ReturnedDate <= @ToDate) UNION SELECT TRP.ProductID, T.StorageAreaID FROM SxTransactionRecipeProducts TRP WITH (NOLOCK) INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = TRP.TransactionID WHERE T.DateCreated >= @FromDate AND T.DateCreated <= @ToDate UNION SELECT ST.ProductID, SC.StorageAreaID FROM SdlStockSchedule SC WITH (NOLOCK) INNER JOIN SdlStockTake ST WITH (NOLOCK) ON ST.ScheduleID = SC.ScheduleID WHERE SC.DateStockUpdated >= @FromDate AND SC.DateStockUpdated <= @ToDate UNION SELECT ProductID, StorageAreaID FROM SdlIssuedStock WITH (NOLOCK) WHERE DateIssued >= @FromDate AND DateIssued <= @ToDate UNION SELECT ProductID, FromStorageAreaID FROM SdlStockTransfer WITH (NOLOCK) WHERE TransferDate >= @FromDate AND TransferDate <= @ToDate UNION SELECT ProductID, ToStorageAreaID FROM SdlStockTransfer WITH (NOLOCK) WHERE TransferDate >= @FromDate AND TransferDate <= @ToDate UNION SELECT ProductID, StorageAreaID FROM SdlStockLoss WITH (NOLOCK) WHERE DateCreated >= @FromDate AND DateCreated <= @ToDate UNION SELECT D.ProductID, H.StorageAreaID FROM SdlGoodsReceivedDetail D WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON H.OrderNumber = D.OrderNumber WHERE H.DateTimeReceived >= @FromDate AND H.DateTimeReceived <= @ToDate";

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(lSql, null);
                    DB.SetCommandTimeout(0);
                    // Both bounds are inclusive in the SQL, so the widened dates are compared with
                    // >= and <=.
                    DB.AddParameter("@FromDate", DbType.DateTime, lSafeFrom, ParameterDirection.Input);
                    DB.AddParameter("@ToDate", DbType.DateTime, lSafeTo, ParameterDirection.Input);

                    using (System.Data.Common.DbDataReader lReader = await DB.ExecuteReader(true))
                    {
                        while (await lReader.ReadAsync())
                        {
                            // Rows with a null product or area are skipped. The remaining values
                            // are converted with Convert.ToInt32, whatever their column type.
                            if (!lReader.IsDBNull(0) && !lReader.IsDBNull(1))
                            {
                                lCandidates.Add((Convert.ToInt32(lReader.GetValue(0)), Convert.ToInt32(lReader.GetValue(1))));
                            }
                        }
                    }
                }
            }
            catch (Exception lEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.StockMovement, "Could not load stock movement candidates", lEx);
                // Unlike the other helpers, this one logs and then rethrows, wrapping the original
                // exception.
                throw new Exception("Could not load stock movement candidates", lEx);
            }

            return lCandidates;
        }

        /// <summary>
        /// Returns true, meaning "fetch this product", when there is no candidate set, when the
        /// area ID is zero or below, or when the product or its small-units product has a pair for
        /// this area. For example, product 10 with SmallUnitsProductID 11 passes for area 3 if only
        /// (11, 3) is present.
        /// </summary>
        private bool mayHaveMovement(SdhProductModel pProduct, int pStorageAreaID)
        {
            // With no candidate set or no specific area, nothing can be ruled out.
            if (mMovementCandidates == null || pStorageAreaID <= 0)
                return true;

            if (mMovementCandidates.Contains((pProduct.ProductID, pStorageAreaID)))
                return true;

            // Activity recorded against the small-units product also counts for its parent
            // product.
            return pProduct.SmallUnitsProductID > 0 && mMovementCandidates.Contains((pProduct.SmallUnitsProductID, pStorageAreaID));
        }

        /// <summary>
        /// Builds the summary figures for every qualifying product in one area. Products are
        /// skipped when they are not in the stock take set, when they have no candidate activity,
        /// or when their total in and out are both zero. The rest get quantities, stock positions,
        /// variance figures and average prices. Exceptions are logged, and the products gathered so
        /// far are returned.
        /// </summary>
        private async Task<MovementByStorageArea> getProdMvmntForStorageArea(DateTime pFromDate, DateTime pToDate, int pStorageAreaID, bool pSoldViaResConf)
        {
            // All three struct fields are assigned before the try block, so the struct can be
            // returned even after a logged exception.
            MovementByStorageArea lMvmnt;
            lMvmnt.StorageAreaID    = pStorageAreaID;
            lMvmnt.StorageAreaName  = getStorageAreaName(pStorageAreaID);
            lMvmnt.Products         = new List<ProductMovement>();
            try
            {
                foreach (SdhProductModel P in SdlCache.Products)
                {
                    // Only active stock items are reported. Small products, recipes, accommodation
                    // and conference products are excluded, so a small product appears only as the
                    // second row under its parent.
                    if (P.IsActive && P.IsStockItem && !P.IsSmallProduct && !P.IsRecipe && !SdhProduct.IsAccommodation(P.ProductID) && !SdhProduct.IsConference(P.ProductID))
                    {
                        // In stock take mode, products that were not counted in any schedule in
                        // range are skipped.
                        if (mStockScheduleID > 0 && !mStockTakeProductIDs.Contains(P.ProductID))
                            continue;

                        if (!mayHaveMovement(P, pStorageAreaID))
                            continue;

                        // This is one fetch per remaining product per area, which is why the
                        // candidate filter runs first.
                        StockMovementModel lStockMovement = await getData(P.ProductID, pFromDate, pToDate, pStorageAreaID, pSoldViaResConf);
                        dynamic lMovementTotals = getMovementTotal(lStockMovement);

                        // The check uses totals that include variances, so a product whose only
                        // movement is a stock take variance is still listed.
                        if ((lMovementTotals.TotalStockIn == 0) && (lMovementTotals.TotalStockOut == 0))
                            continue;

                        ProductMovement lProdMovement;
                        // default gives every numeric field zero, which the average-price
                        // accumulators below rely on.
                        lProdMovement = default(ProductMovement);
                        lProdMovement.StockMovement = lStockMovement;

                        lProdMovement.ProductID = P.ProductID;                        
                        lProdMovement.ProductName = P.Name;
                        lProdMovement.MeasurementTypeName = SdhProduct.GetProductMeasurementTypeString(P);
                        decimal lStartingBalance = await getOpeningBalanceUnits(pStorageAreaID, P.ProductID);
                        lProdMovement.OpeningStock = lStartingBalance;

                        // Each quantity is stored as a sum of absolute values, and a null list
                        // counts as 0.
                        lProdMovement.Purchases = lStockMovement.GoodsRecieved?.Sum(i => Math.Abs(i.Quantitiy)) ?? 0;
                        lProdMovement.Sales = lStockMovement.Sales?.Sum(i => Math.Abs(i.Units)) ?? 0;
                        lProdMovement.Returns = lStockMovement.Returns?.Sum(i => Math.Abs(i.Units)) ?? 0;
                        lProdMovement.Issued = lStockMovement.Issues?.Sum(i => Math.Abs(i.Quantitiy)) ?? 0;
                        // TransferedTo holds the total of outgoing transfers, and TransferRecieved
                        // holds the total of incoming ones.
                        lProdMovement.TransferedTo = lStockMovement.Transfers.Out?.Sum(i => Math.Abs(i.Quantitiy)) ?? 0;

                        // Destination area names are listed once each, separated by commas. For
                        // example, transfers to Bar, Bar and Kitchen give "Bar,Kitchen".
                        var lTransferedToAreaIDs = string.Join(",", lStockMovement.Transfers.Out.Select(i => getStorageAreaName(i.ToStorageAreaID)).Distinct(StringComparer.Ordinal).ToArray());
                        lProdMovement.TransferedToAreaNames = lTransferedToAreaIDs;
                        lProdMovement.TransferRecieved = lStockMovement.Transfers.In?.Sum(i => Math.Abs(i.Quantitiy)) ?? 0;

                        var lTransferRecievedIDs = string.Join(",", lStockMovement.Transfers.In.Select(i => getStorageAreaName(i.FromStorageAreaID)).Distinct(StringComparer.Ordinal).ToArray());
                        lProdMovement.TransferRecievedAreaNames = lTransferRecievedIDs;
                        lProdMovement.StockLoss = lStockMovement.Losses?.Sum(i => Math.Abs(i.Quantitiy)) ?? 0;
                        
                        // ClosingStock leaves variances out, while ActualClosingStock below
                        // includes them. For example, opening 10, in 5, out 3 and variances +2 and
                        // −1 give closing 12 and actual closing 13.
                        lMovementTotals = getMovementTotal(lStockMovement, false);
                        lProdMovement.ClosingStock = lProdMovement.OpeningStock + lMovementTotals.TotalStockIn - lMovementTotals.TotalStockOut;

                        // VarianceRecorded is the absolute value of the net variance. For example,
                        // +2 and −5 give 3.
                        decimal lVariance = 0;
                        foreach (StockMovementModel.VarianceStruct lVarianceStruct in lStockMovement.Variances)
                        {
                            lVariance += lVarianceStruct.Variance;
                        }
                        lProdMovement.VarianceRecorded = Math.Abs(lVariance);

                        var lVarianceReasons = string.Join(",", lStockMovement.Variances.Select(i => i.Reason).Distinct(StringComparer.Ordinal).ToArray());
                        lProdMovement.VarianceReason = lVarianceReasons;

                        int lVarianceCount = lStockMovement.Variances.Count;
                        // The mean of the absolute cost prices of the variance rows. With no rows
                        // it divides by 1, giving 0.
                        lProdMovement.VarianceCostPerUnit = (lStockMovement.Variances?.Sum(i => Math.Abs(i.CostPrice)) ?? 0) / (lVarianceCount > 0 ? lVarianceCount : 1);

                        // Recomputed with variances included for the adjusted closing stock.
                        lMovementTotals = getMovementTotal(lStockMovement);
                        lProdMovement.ActualClosingStock = lProdMovement.OpeningStock + lMovementTotals.TotalStockIn - lMovementTotals.TotalStockOut;

                        // First pass, over sales of the product itself. Average cost is weighted
                        // by units: Σ(|cost|×|units|)/Σ|units|. Average selling price is Σ|sales
                        // price|/Σ|units|. For example, sales (2 units, cost 4, price 10) and (1
                        // unit, cost 6, price 5) give cost 14/3 ≈ 4.67, selling 15/3 = 5, GP ≈
                        // 0.33 and GP % ≈ 6.7%.
                        decimal lUnitsSum = 0;
                        foreach (StockMovementModel.SalesStruct lSalesStruct in lStockMovement.Sales)
                        {
                            // Each sale row's product is looked up to split the sales between the
                            // two passes: small products go to the second pass.
                            bool isSmall = SdhProduct.GetProduct(lSalesStruct.ProductID).IsSmallProduct;
                            if (isSmall)
                                continue;

                            var lSalesUnitsSum = Math.Abs(lSalesStruct.Units);
                            lProdMovement.AverageCostPriceExcl += Math.Abs(lSalesStruct.CostPrice) * lSalesUnitsSum;
                            lProdMovement.AverageSellingPriceExcl += Math.Abs(lSalesStruct.SalesPrice);
                            lUnitsSum += Math.Abs(lSalesStruct.Units);
                        }
                        // When there are no units the divisor is 1, so both averages stay 0.
                        lProdMovement.AverageCostPriceExcl /= lUnitsSum <= 0 ? 1 : lUnitsSum;
                        lProdMovement.AverageSellingPriceExcl /= lUnitsSum <= 0 ? 1 : lUnitsSum;

                        var ASP = lProdMovement.AverageSellingPriceExcl;
                        var GpAmt = ASP - lProdMovement.AverageCostPriceExcl;
                        // GP % is stored as a fraction of the average selling price, which the
                        // column's percent format displays. GPAmount is a per-unit difference, not
                        // multiplied by the units sold.
                        lProdMovement.AverageGPPercentage = GpAmt / (ASP == 0 ? 1 : ASP);
                        lProdMovement.GPAmount = GpAmt;


                        // Second pass with the same formulas over sale rows whose product is a
                        // small product, giving the figures for the smaller-unit row.
                        lUnitsSum = 0;
                        foreach (StockMovementModel.SalesStruct lSalesStruct in lStockMovement.Sales)
                        {
                            bool isSmall = SdhProduct.GetProduct(lSalesStruct.ProductID).IsSmallProduct;
                            if (!isSmall)
                                continue;

                            var lSalesUnitsSum = Math.Abs(lSalesStruct.Units);
                            lProdMovement.AverageCostPriceSmallerExcl += Math.Abs(lSalesStruct.CostPrice) * lSalesUnitsSum;
                            lProdMovement.AverageSellingPriceSmallerExcl += Math.Abs(lSalesStruct.SalesPrice);
                            lUnitsSum += Math.Abs(lSalesStruct.Units);
                        }
                        lProdMovement.AverageCostPriceSmallerExcl /= lUnitsSum <= 0 ? 1 : lUnitsSum;
                        lProdMovement.AverageSellingPriceSmallerExcl /= lUnitsSum <= 0 ? 1 : lUnitsSum;

                        var ASPs = lProdMovement.AverageSellingPriceSmallerExcl;
                        var GpAmts = ASPs - lProdMovement.AverageCostPriceSmallerExcl;
                        lProdMovement.AverageGPPercentageSmaller = GpAmts / (ASPs == 0 ? 1 : ASPs);
                        lProdMovement.GPAmountSmaller = GpAmts;

                        // ProductMovement is a struct, so the fully built copy is what goes into
                        // the list.
                        lMvmnt.Products.Add(lProdMovement);
                    }
                }
            }
            catch (System.Exception lEx)
            {
                // The exception is logged, and the area is returned with the products added before
                // the failure.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Error in Product Movement per storage area generate:" + lEx, lEx);
            }
            return lMvmnt;
        }

        /// <summary>
        /// Writes one area block: a bold area name, one row per product that passes the sold or
        /// unsold filter, a second row for its small-units product when there is one, and a gross
        /// profit total. The area total is also added to mGrandTotal.
        /// </summary>
        private void printStorageAreaAndProducts(MovementByStorageArea pMovementByStorageArea, bool pShowSoldStockItems)
        {
            try
            {
                // This sums GPAmount and GPAmountSmaller for the products printed in this block
                // only.
                decimal lProductsGP0;
                lProductsGP0 = 0;
                //Print Storage Area Name
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, pMovementByStorageArea.StorageAreaName);
                mRow++;
                // mRow is not advanced here, so the first product row overwrites this placeholder.
                // If no product passes the filter, the placeholder stays and the total is written
                // on the same row.
                mExcelView.setCellValue(mRow, mCol, "No products");

                //Print Products for Storage Area
                foreach (ProductMovement lProdMovement in pMovementByStorageArea.Products)
                {
                    mCol = 1;
                    // True lists only products with sales; false lists only products with no
                    // sales.
                    if (pShowSoldStockItems)
                    {
                        if (lProdMovement.Sales <= 0)
                            continue;
                    }
                    else
                    {
                        if (lProdMovement.Sales > 0)
                            continue;
                    }

                    SdhProductModel lProduct = SdhProduct.GetProduct(lProdMovement.ProductID);

                    decimal lUnits = lProdMovement.OpeningStock;
                    SdhProductModel lSmallProduct = null;

                    decimal lBoxes = 0;
                    decimal lUnitsSmall = 0;

                    // lSmallProduct starts as the product's small-units product, or null when it
                    // has none. It is passed by ref below.
                    if (lProduct.SmallUnitsProductID > 0)
                        lSmallProduct = SdhProduct.GetProduct(lProduct.SmallUnitsProductID);

                    // The suffix is " x <measure>" unless the measure is "Units", in which case it
                    // is a single space.
                    string lMeasure = SdhProduct.GetProductMeasurementString(lProdMovement.ProductID);
                    lMeasure = lMeasure != "Units" ? " x " + lMeasure : " ";

                    mExcelView.setCellValue(mRow, mCol++, lProdMovement.ProductName);
                    mExcelView.setCellValue(mRow, mCol++, lProdMovement.MeasurementTypeName);

                    lUnits = lProdMovement.OpeningStock;
                    // Each quantity is copied into lUnits and passed by ref to
                    // doStockProductFractionUnits, which can rewrite lUnits, lBoxes and
                    // lSmallProduct before printing.
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);//There was no small item in stock take

                    decimal lValue = 0;
                    // For a product with a small-units product, only the Decimals and Weigh
                    // measurement types get a computed opening value; other types print 0. For
                    // example, 2 units with small SalesQuantity 750 and product SalesQuantity 1000
                    // give 1.5.
                    if (lProduct.SmallUnitsProductID > 0)
                    {
                        var lMStype = (MeasurementTypes)lProduct.MeasurementTypeID;
                        if (lMStype == MeasurementTypes.Decimals || lMStype == MeasurementTypes.Weigh)
                        {
                            lValue = lUnits * lSmallProduct.SalesQuantity / lProduct.SalesQuantity;
                        }
                    }
                    else
                    {
                        lValue = lUnits;
                    }
                    // The 0.#### format shows up to four decimals and drops trailing zeros, so
                    // 1.5000 prints as "1.5". The cell holds text.
                    mExcelView.setCellValue(mRow, mCol++, $"{lValue:0.####}{lMeasure}");

                    lUnits = lProdMovement.Purchases;
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);//There was no small item in stock take
                    mExcelView.setCellValue(mRow, mCol++, $"{lUnits:0.####}{lMeasure}");

                    lUnits = lProdMovement.Sales;
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);
                    mExcelView.setCellValue(mRow, mCol++, $"{lUnits:0.####}{lMeasure}");

                    lUnits = lProdMovement.Returns;
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);
                    mExcelView.setCellValue(mRow, mCol++, $"{lUnits:0.####}{lMeasure}");

                    lUnits = lProdMovement.Issued;
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);
                    mExcelView.setCellValue(mRow, mCol++, $"{lUnits:0.####}{lMeasure}");

                    lUnits = lProdMovement.TransferedTo;
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);
                    mExcelView.setCellValue(mRow, mCol++, $"{lUnits:0.####}{lMeasure}");

                    // Area name lists are written as built in getProdMvmntForStorageArea.
                    mExcelView.setCellValue(mRow, mCol++, lProdMovement.TransferedToAreaNames);

                    lUnits = lProdMovement.TransferRecieved;
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);
                    mExcelView.setCellValue(mRow, mCol++, $"{lUnits:0.####}{lMeasure}");

                    mExcelView.setCellValue(mRow, mCol++, lProdMovement.TransferRecievedAreaNames);

                    lUnits = lProdMovement.StockLoss;
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);
                    mExcelView.setCellValue(mRow, mCol++, $"{lUnits:0.####}{lMeasure}");

                    lUnits = lProdMovement.ClosingStock;
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);
                    mExcelView.setCellValue(mRow, mCol++, $"{lUnits:0.####}{lMeasure}");

                    lUnits = lProdMovement.VarianceRecorded;
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);
                    mExcelView.setCellValue(mRow, mCol++, $"{lUnits:0.####}{lMeasure}");

                    mExcelView.setCellValue(mRow, mCol++, lProdMovement.VarianceReason);
                    // Money values are written as text with two decimals.
                    mExcelView.setCellValue(mRow, mCol++, $"{lProdMovement.VarianceCostPerUnit:0.00}");

                    lUnits = lProdMovement.ActualClosingStock;
                    SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lBoxes, ref lSmallProduct);
                    mExcelView.setCellValue(mRow, mCol++, $"{lUnits:0.####}{lMeasure}");

                    mExcelView.setCellValue(mRow, mCol++, $"{lProdMovement.AverageCostPriceExcl:0.00}");
                    mExcelView.setCellValue(mRow, mCol++, $"{lProdMovement.AverageSellingPriceExcl:0.00}");
                    // GP % is written as a number, so the column's 0.00% format applies to it.
                    mExcelView.setCellValue(mRow, mCol++, lProdMovement.AverageGPPercentage);
                    mExcelView.setCellValue(mRow, mCol++, $"{lProdMovement.GPAmount:0.00}");

                    // Smaller
                    if (lProduct.SmallUnitsProductID > 0 && lSmallProduct != null)
                    {
                        // The small-units row follows the same 21 columns, leaving the area name,
                        // variance reason and variance cost columns empty.
                        mRow++;
                        mCol = 1;
                        var lmSmallM = SdhProduct.GetProductMeasurementString(lSmallProduct);
                        lmSmallM = lmSmallM != "Units" ? " x " + lmSmallM : " ";

                        mExcelView.setCellValue(mRow, mCol++, "--- " + lSmallProduct.Name);
                        mExcelView.setCellValue(mRow, mCol++, SdhProduct.GetProductMeasurementTypeString(lSmallProduct));
                        lUnits = lProdMovement.OpeningStock;
                        lUnitsSmall = 0; // doStockProductFractionUnits sets the smaller units
                        // The third by-ref argument receives the smaller unit count that is
                        // printed, while lUnits holds the product's units.
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");

                        lUnits = lProdMovement.Purchases;
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");
                        
                        lUnits = lProdMovement.Sales;
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");

                        lUnits = lProdMovement.Returns;
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");

                        lUnits = lProdMovement.Issued;
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");

                        lUnits = lProdMovement.TransferedTo;
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");

                        // Skipped so that the next value lines up under Received.
                        mCol++; // To Storage Area

                        lUnits = lProdMovement.TransferRecieved;
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");

                        mCol++; // From Storage Area

                        lUnits = lProdMovement.StockLoss;
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");

                        lUnits = lProdMovement.ClosingStock;
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");

                        lUnits = lProdMovement.VarianceRecorded;
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");

                        // Skips the variance reason and variance cost columns so that the adjusted
                        // closing stock lines up.
                        mCol++;
                        mCol++;
                        lUnits = lProdMovement.ActualClosingStock;
                        SdhProduct.doStockProductFractionUnits(lProduct, ref lUnits, ref lUnitsSmall, ref lSmallProduct);
                        mExcelView.setCellValue(mRow, mCol++, $"{lUnitsSmall:0.####}{lmSmallM}");

                        mExcelView.setCellValue(mRow, mCol++, $"{lProdMovement.AverageCostPriceSmallerExcl:0.00}");
                        mExcelView.setCellValue(mRow, mCol++, $"{lProdMovement.AverageSellingPriceSmallerExcl:0.00}");
                        mExcelView.setCellValue(mRow, mCol++, lProdMovement.AverageGPPercentageSmaller);
                        mExcelView.setCellValue(mRow, mCol++, $"{lProdMovement.GPAmountSmaller:0.00}");
                    }
                    
                    // Products without a small-units row add 0 for GPAmountSmaller, because the
                    // struct started from default.
                    lProductsGP0 += lProdMovement.GPAmount + lProdMovement.GPAmountSmaller;
                    mRow++;
                }

                // The total uses the gross profit column recorded in setupExcelAllProducts.
                printGpTotal("Total: ", lProductsGP0, mGPColIdx);

                // Two blank rows separate this area block from the next.
                mGrandTotal += lProductsGP0;
                mRow++;
                mRow++;
            }
            catch (System.Exception lEx)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Error in Product Movement printing storage area's and products:" + lEx, lEx);
            }
        }
                
        /// <summary>
        /// Writes a bold label one column left of pColIdx and the value in pColIdx. The value is
        /// text with two decimals, and the cell is given the currency format. Callers move mRow
        /// themselves.
        /// </summary>
        private void printGpTotal(string pLabel, decimal pValue, int pColIdx)
        {
            mExcelView.setRowFontBold(mRow);
            // If pColIdx is 1, the label goes to column 0.
            mExcelView.setCellValue(mRow, pColIdx - 1, pLabel);
            mExcelView.setCellFormat(mRow, pColIdx, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, pColIdx, $"{pValue:0.00}");
        }

        private bool productCategoryIsInStorageArea(SdhProductModel pProduct, int pStorageAreaID)
        {
            // Passes the product type ID and category IDs 2 to 5 together and returns the answer
            // of IsCategoryAndStorageLinkedToTerminal.
            if (SdhTerminal.IsCategoryAndStorageLinkedToTerminal(new List<int> { pProduct.ProductTypeID, pProduct.CategoryID2, pProduct.CategoryID3, pProduct.CategoryID4, pProduct.CategoryID5 }, pStorageAreaID))
                return true;

            return false;
        }

        /// <summary>
        /// Gets the opening balance units for the product in the specific storage area.
        /// </summary>
        /// <param name="pStorageAreaID"></param>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        private async Task<decimal> getOpeningBalanceUnits(int pStorageAreaID, int pProductID)
        {
            // Returns 0 when neither a schedule ID nor a close ID is set.
            decimal lStartingBalance = 0;
            // Stock take mode takes precedence. The schedule lookup gets the start ID, the other
            // ID and the area, while the close lookup gets only the close ID.
            if (mStockScheduleID > 0)
            {
                lStartingBalance = await BelraBex.StockTakeSchedule.GetStockOpenBalanceForProductsFirstAppearance(mStockScheduleID, mStockOtherID, pStorageAreaID, pProductID);
            }
            else if(mStockCloseID > 0)
            {
               lStartingBalance = await BelraBex.StockClose.GetStockRecordedForProduct(mStockCloseID, pStorageAreaID, pProductID);
            }

            return lStartingBalance;
        }

        private async Task<decimal> getProdClosingStock(int pStorageAreaID, SdhProductModel pProduct)
        {
            // Same on-hand conversion as the single-product footer, taking the product model
            // instead of an ID.
            decimal lStockBalanceDB = await BelraBex.GoodsOnHand.getGoodsOnHandForProduct(pProduct.ProductID, pStorageAreaID);
            return BelraBex.GoodsOnHand.GetDbBalanceAsUnits(pProduct, lStockBalanceDB);
        }

        /// <summary>
        /// Adds up movement as non-negative amounts. In: GRVs, incoming transfers, positive
        /// variances and positive-unit returns. Out: sales, outgoing transfers, negative variances,
        /// issues and losses. For example, GRV 5, transfer in 2, variances +1 and −3, return 1,
        /// sales 4, transfer out 1, issue 2 and loss 1 give in 9 and out 11. With pInclVariance
        /// false the result is in 8 and out 8.
        /// </summary>
        private dynamic getMovementTotal(StockMovementModel pMovement, bool pInclVariance = true)
        {
            decimal lTotalStockIn = 0;
            decimal lTotalStockOut = 0;

            // These lists are used without null checks, unlike the ?. sums in
            // getProdMvmntForStorageArea.
            lTotalStockIn  += pMovement.GoodsRecieved.Sum(x => Math.Abs(x.Quantitiy));
            lTotalStockIn  += pMovement.Transfers.In.Sum(x => Math.Abs(x.Quantitiy));//Incoming
            if(pInclVariance)
                lTotalStockIn  += pMovement.Variances.Where(x => x.Variance > 0).Sum(x => Math.Abs(x.Variance));

            // Only returns with positive Units count as stock in.
            lTotalStockIn  += pMovement.Returns.Where(x => x.Units > 0).Sum(x => Math.Abs(x.Units));

            lTotalStockOut += pMovement.Sales.Sum(x => Math.Abs(x.Units));
            lTotalStockOut += pMovement.Transfers.Out.Sum(x => Math.Abs(x.Quantitiy));//Outgoing
            if(pInclVariance)
                lTotalStockOut += pMovement.Variances.Where(x => x.Variance < 0).Sum(x => Math.Abs(x.Variance));

            lTotalStockOut += pMovement.Issues.Sum(x => Math.Abs(x.Quantitiy));
            lTotalStockOut += pMovement.Losses.Sum(x => Math.Abs(x.Quantitiy));

            // Callers read TotalStockIn and TotalStockOut through dynamic, so these names must
            // stay as they are.
            return new { TotalStockIn = lTotalStockIn, TotalStockOut = lTotalStockOut };
        }

        private string getProductName(int pProductID)
        {
            return SdhProduct.GetProductName(pProductID);
        }

        /// <summary>
        /// The name shown in area titles, footers and transfer columns.
        /// </summary>
        private string getStorageAreaName(int pStorageAreaID)
        {
            return BelraBex.StorageArea.GetStorageAreaName(pStorageAreaID);
        }

        private string getSupplierName(int pAccountID)
        {
            return BelraBex.GarletorAccount.GetAccountName(pAccountID);
        }
        #endregion

        #endregion

        #region Getters

        /// <summary>
        /// Reads out the sheet as it stands; call it after GenerateExcel has finished.
        /// </summary>
        public byte[] GetBytes()
        {

            byte[] lReportBytes = mExcelView.GetAsStreamBytes();


            return lReportBytes;


        }

        public async Task<ReportModel> ToReport()
        {
            // Computes its own from date instead of using getReportDates. In schedule mode only
            // DateStockUpdated is used, with no fallback to the stock-taken date. The to date is
            // always the current date.
            DateTime fromDate = DateTime.MinValue;
            DateTime toDate = Methods.GetCurrentDate();
            if (mStockScheduleID > 0)
            {
                StockTakeScheduleModel lStockTakeSchedule = await BelraBex.StockTakeSchedule.Load(mStockScheduleID);
                if (lStockTakeSchedule.DateStockUpdated > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                    fromDate = lStockTakeSchedule.DateStockUpdated;
            }
            else if (mStockCloseID > 0)
            {
                // .Result blocks on the close date lookup, even though this method is async.
                DateTime lStockClosedDate = BelraBex.StockClose.GetStockCloseDate(mStockCloseID).Result;
                if (lStockClosedDate > DateTime.MinValue)
                {
                    fromDate = lStockClosedDate;
                }
            }

            // The converter gets the sheet, title, description lines and the two dates.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, fromDate, toDate);
        }
        #endregion

        #region Local Objects
        /// <summary>
        /// Value type: copies share the Products list reference until a copy's field is given a new
        /// list.
        /// </summary>
        private struct MovementByStorageArea
        {
            public int StorageAreaID;
            public string StorageAreaName;
            /// <summary>
            /// Filled in getProdMvmntForStorageArea and filtered per block by
            /// printStorageAreaAndProducts.
            /// </summary>
            public List<ProductMovement> Products;
        }

        /// <summary>
        /// One summary row per product and area. Quantities are sums of absolute values, and prices
        /// are the averages computed in getProdMvmntForStorageArea.
        /// </summary>
        private struct ProductMovement
        {
            /// <summary>
            /// The raw movement data the totals were computed from.
            /// </summary>
            public StockMovementModel StockMovement;
            public int ProductID;
            public string ProductName;
            public string MeasurementTypeName;
            public decimal OpeningStock;
            public decimal Purchases;
            public decimal Sales;
            public decimal Returns;
            public decimal Issued;
            public decimal TransferedTo;
            public string TransferedToAreaNames;
            public decimal TransferRecieved;
            public string TransferRecievedAreaNames;
            public decimal StockLoss;
            /// <summary>
            /// Opening plus in minus out, without stock take variances.
            /// </summary>
            public decimal ClosingStock;
            public decimal VarianceRecorded;
            public string VarianceReason;
            public decimal VarianceCostPerUnit;
            /// <summary>
            /// Opening plus in minus out, with stock take variances included.
            /// </summary>
            public decimal ActualClosingStock;
            public decimal AverageCostPriceExcl;
            public decimal AverageSellingPriceExcl;
            public decimal AverageGPPercentage;
            public decimal GPAmount;
            public decimal AverageCostPriceSmallerExcl;
            public decimal AverageSellingPriceSmallerExcl;
            public decimal AverageGPPercentageSmaller;
            public decimal GPAmountSmaller;
        }
        #endregion
    }
}
