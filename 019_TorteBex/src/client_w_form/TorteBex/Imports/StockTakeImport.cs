/*
 * Reads a stock take count sheet from an uploaded spreadsheet and saves one recording per counted
 * product against a stock take schedule, then completes that schedule. Rows of the first worksheet
 * are loaded through ImportHelper into a string DataTable. Each row is matched by name to an
 * active stock product in SdlCache, and its counted quantity is scaled by the product's
 * measurement type. StockTakeSchedule saves each result. Problems are collected as lines in
 * pErrorMessage, and the method returns true only when it finishes without a message or an
 * unhandled exception.
 */
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using BelraBex;
using System;
using System.Linq;
using System.Data;
using System.IO;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Logging;

namespace TorteBex.Imports
{
    public class StockTakeImport : ImportHelper
    {
        public static bool ImportStockTake(PostedFile pFileData, int pStockTakeScheduleID, int pStorageAreaID, int pActiveUserID, out string pErrorMessage)
        {
            // pErrorMessage collects one "\n"-prefixed line per problem row; empty means no
            // problem was recorded.
            pErrorMessage = "";
            try
            {
                // Blocks on the async conversion, since this method is synchronous.
                var tWb = ConvertFileToWorkbook(pFileData).Result;
                var tSheet = tWb.Worksheets.Worksheet(1);

                var tLast = tSheet.LastRowUsed().RowNumber();

                // Only sheet columns 1 to 8 of the used rows are read; DataTable column 0 is sheet
                // column A, and DataTable row 0 is sheet row 1.
                DataTable tDT = ReadFileToDataTable(tSheet.Range(1, 1, tLast, 8));

                if (tDT != null)
                {
                    var tStart = 0;
                    // The extension test is case-sensitive, so ".CSV" does not take this branch.
                    if (Path.GetExtension(pFileData.FileName) == ".csv" || pFileData.FileName.EndsWith(".csv"))
                    {
                        for (int i = 0; i < tDT.Rows.Count; i++)
                        {
                            string[] tRow = tDT.Rows[i].ItemArray[1].ToString().Split(',');
                            for (int j = 0; j < tRow.Length; j++)
                            {
                                tDT.Rows[i].ItemArray[j + 1] = tRow[j].Trim();
                            }
                        }
                    }

                    // Index 7 is sheet row 8; rows above it are not read as products.
                    for (int i = 7; i <= tDT.Rows.Count; i++)
                    {
                        SdhProductModel tProduct = null;
                        if (tStart == 0)
                        {
                            for (int j = 7; j < tDT.Rows.Count; j++)
                            {
                                if (!string.IsNullOrEmpty(GetValue(tDT.Rows[j].ItemArray[0])))
                                {
                                    if (!string.IsNullOrEmpty(GetValue(tDT.Rows[j].ItemArray[2])) || !string.IsNullOrEmpty(GetValue(tDT.Rows[j].ItemArray[3])) ||
                                        !string.IsNullOrEmpty(GetValue(tDT.Rows[j].ItemArray[4])) || !string.IsNullOrEmpty(GetValue(tDT.Rows[j].ItemArray[5])))
                                    {
                                        tStart++;
                                    }
                                }
                            }
                        }

                        try
                        {

                            // Column A holds the product name; a row without one is skipped
                            // silently.
                            if (string.IsNullOrEmpty(GetValue(tDT.Rows[i].ItemArray[0])))
                            {
                                continue;
                            }
                            else if (string.IsNullOrEmpty(GetValue(tDT.Rows[i].ItemArray[2])) && string.IsNullOrEmpty(GetValue(tDT.Rows[i].ItemArray[3])) &&
                                string.IsNullOrEmpty(GetValue(tDT.Rows[i].ItemArray[4])) && string.IsNullOrEmpty(GetValue(tDT.Rows[i].ItemArray[5])))
                            {
                                // A named row with columns C to F all empty has nothing counted
                                // and is skipped without a message.
                                continue;
                            }

                            else if (string.IsNullOrEmpty(GetValue(tDT.Rows[i].ItemArray[3])) && string.IsNullOrEmpty(GetValue(tDT.Rows[i].ItemArray[6])))
                            {
                                // A row needs either an excess quantity in column D or a loose
                                // count in column G; otherwise it is reported and skipped.
                                pErrorMessage += "\n" + GetValue(tDT.Rows[i].ItemArray[0]) + " (Value is empty)";
                                continue;
                            }

                            string tProductName = GetValue(tDT.Rows[i].ItemArray[0]);

                            bool tFound = false;
                            // The first active stock item whose name matches exactly, case
                            // included, is used.
                            foreach (var P in SdlCache.Products)
                            {
                                if (P.IsActive && P.IsStockItem && P.Name == tProductName)
                                {
                                    tProduct = P;
                                    tFound = true;
                                    break;
                                }
                            }
                            if (!tFound)
                            {
                                pErrorMessage += "\n" + tProductName + " (Could not find product)";
                                continue;
                            }


                            // An empty column D leaves the quantity at 0, so a row counted only in
                            // loose units can still be saved.
                            decimal tExcessQty = 0;

                            string tExcessString = GetValue(tDT.Rows[i].ItemArray[3]);
                            if (!string.IsNullOrEmpty(tExcessString))
                            {
                                // Convert.ToDecimal parses with the current culture; text that
                                // fails to parse throws into the row catch below.
                                tExcessQty = Convert.ToDecimal(tExcessString);
                            }

                            // Scales the count by measurement type. Unit counts lose their
                            // fraction toward zero, so 2.7 becomes 2. Bulk volume is multiplied by
                            // 1,000,000 and bulk weight by 1,000. Other volume or weight products
                            // are multiplied by a positive SalesQuantity, so 3 with SalesQuantity
                            // 500 becomes 1500. Other measurement types keep the raw number.
                            switch ((MeasurementTypes)tProduct.MeasurementTypeID)
                            {
                                case MeasurementTypes.Unit:
                                    tExcessQty = (int)tExcessQty;
                                    break;

                                case MeasurementTypes.Volume:
                                    if (tProduct.IsBulkProduct)
                                    {
                                        tExcessQty *= 1000000;
                                    }
                                    else if (tProduct.SalesQuantity > 0)
                                    {
                                        tExcessQty *= tProduct.SalesQuantity;
                                    }
                                    break;

                                case MeasurementTypes.Weight:
                                    if (tProduct.IsBulkProduct)
                                    {
                                        tExcessQty *= 1000;
                                    }
                                    else if (tProduct.SalesQuantity > 0)
                                    {
                                        tExcessQty *= tProduct.SalesQuantity;
                                    }
                                    break;
                            }

                            // Column E names a small product and column G holds its loose count;
                            // both must be filled for the loose count to be added.
                            if (!string.IsNullOrEmpty(GetValue(tDT.Rows[i].ItemArray[4])) && !string.IsNullOrEmpty(GetValue(tDT.Rows[i].ItemArray[6])))
                            {
                                SdhProductModel tSmallProduct = null;
                                try
                                {
                                    string tSmallProductName = GetValue(tDT.Rows[i].ItemArray[4]);

                                    // Only active small products are searched; if none matches,
                                    // the loose count is dropped without a message.
                                    tSmallProduct = SdlCache.Products.FirstOrDefault(p => p.IsSmallProduct && p.IsActive && p.Name == tSmallProductName);
                                    if (tSmallProduct != null)
                                    {
                                        decimal tLooseQty = Convert.ToDecimal(GetValue(tDT.Rows[i].ItemArray[6]));

                                        if (tSmallProduct.SalesQuantity > 0)
                                        {
                                            // Adds the loose count times the small product's
                                            // SalesQuantity, so 4 loose with SalesQuantity 250
                                            // adds 1000. A SalesQuantity of zero or below adds
                                            // nothing.
                                            tExcessQty += tLooseQty * tSmallProduct.SalesQuantity;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure is reported only once the small product has been
                                    // found, for example a loose count that will not parse.
                                    if (tSmallProduct != null)
                                    {
                                        pErrorMessage += "\n" + tSmallProduct.Name + " (" + ex.Message + ")";
                                    }
                                }
                            }

                            // Any recorded message, from this row or an earlier one, stops the
                            // import here with false before this row is saved; recordings saved
                            // for earlier rows remain.
                            if (string.IsNullOrEmpty(pErrorMessage))
                            {
                                // A false save result is reported as the product not being on the
                                // schedule's stock list, and the loop continues with the next row.
                                if (!StockTakeSchedule.SaveStockTakeRecording(pStockTakeScheduleID, tProduct, pActiveUserID, Methods.GetCurrentDate(), tExcessQty, pStorageAreaID).Result)
                                {
                                    pErrorMessage += "\n" + tProduct.Name + " (Not on the stock list)";
                                }
                            }
                            else
                            {
                                //there was an error in the stock take so just exit now
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // On an error after the product was matched, that product is removed
                            // from the schedule's stock list and reported; errors raised before a
                            // match are swallowed.
                            if (tProduct != null)
                            {
                                StockTakeSchedule.RemoveProductFromStockList(pStockTakeScheduleID, tProduct.ProductID).Wait();

                                pErrorMessage += "\n" + tProduct.Name + " (" + ex.Message + ")";
                            }
                        }
                    }

                    // The stock take is completed only when no row left a message. The activity is
                    // logged only when completion reports success, and the method returns true
                    // either way.
                    if (string.IsNullOrEmpty(pErrorMessage))
                    {
                        if (StockTakeSchedule.CompleteStockTake(pStockTakeScheduleID, pActiveUserID).Result)
                        {
                            SdlActivityLog.AddActivity("User completed stock take #" + pStockTakeScheduleID, ActivityCategory.Setup, -1, pActiveUserID).Wait();
                        }
                    }
                    else
                    {
                        //there was an error in the stock take so just exit now
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error outside the per-row handling, such as an unreadable file, is logged
                // and gives false.
                CustomLogger.CreateLog(-1, LordaliaLogType.Error, "", ex);
                return false;
            }

            return true;
        }
    }
}
