using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
//using BelraBex.Database;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class ExportScaleSetup
    {
        #region Constructors

        public ExportScaleSetup(int pEANCode, bool pGenerateCSV, List<ScaleSetupListItem> pScaleSetupList, ref ScaleSetupExport exportCSVFileHandler)
        {
            exportCSVFileHandler = new ScaleSetupExport();
            Export(pEANCode, pGenerateCSV, pScaleSetupList, ref exportCSVFileHandler);
        }

        #endregion Constructors

        #region Public Methods

        public void Export(int pEANCode, bool pGenerateCSV, List<ScaleSetupListItem> pScaleSetupList, ref ScaleSetupExport exportCSVFileHandler)
        {

            string csv = string.Empty;

            //Header: Ind, PLU #, Department, bar format, EAN #, Price, Shelf life, Best Before, Wt / Qty, CDV, Font Line 1, Description Line 1, Font Line 2, Description Line 2, Font Line 3, Description Line 3, Font Line 4, Description Line 4

            //<Ind><PLU#><Department><Bar_format><EAN#><Price><Shelf_Life><Best_Before><Wt_Qty><CDV><Font_Line_1><Description_Line_1><Font_Line_2><Description_Line_2> <Font_Line_3><Description_Line_3><Font_Line_4><Description_Line_4>

            //Ind: always 0
            //PLU #: PLU code (number – 999999) Number-Character
            //Department.: Department name (All for all department) Character max 20
            //Bar format: The bar format you want to use.There are 3 formats: F1F2CCCCXXXXXXCD or F1F2C2X5C5D or CCCCCX5CD
            //F1F2CCCCXXXXXXCD: Bar-code including price
            //F1F2C2X5C5D: Bar-code including weight - codes
            //CCCCCX5CD: Bar-code including PLU-code
            //EAN #: EAN-code        Character(maximum 12 - digit text)
            //Price.: Price 0.00
            //Shelf life: Shelf life (number only)
            //Best Before: Not relevant.Normally zero
            //Wt / Qty.: Weight
            //CDV: Control Digit interval(Random = 0 / 2 / 3 / 5 / 10).Normally zero.For producing one barcode only with the same control digit we should use empty or 1.
            //Font_Line_1…4: Font size of line 1…4 in the label (Beware of the size of the label and the amount of text)
            //Description_Line_1…4: Description in the label (Beware of the size of the label and the amount of text)

            string exportPath = exportCSVFileHandler.GetExportPath().Result;
            string fileName = exportPath + @"ScaleSetup.csv";

            if (!Directory.Exists(exportPath))
            {
                Directory.CreateDirectory(exportPath);
            }

            // Delete previous files
            exportCSVFileHandler.DeleteExportFiles().Wait();

            StreamWriter sw = new StreamWriter(fileName, true);

            try
            {
                if (pScaleSetupList != null && pScaleSetupList.Count > 0)
                {
                    if (pGenerateCSV)
                    {
                        ////Create header
                        csv = "Ind,PLU #,Department,Bar Format,EAN #,Price,Shelf Life,Best By,Wt/Qty,CDV,Font Line 1,Description Line 1,Font Line 2,Description Line 2,Font Line 3,Description Line 3,Font Line 4,Description Line 4";
                        if (!Directory.Exists(exportPath))
                        {
                            Directory.CreateDirectory(exportPath);
                        }

                        sw.WriteLine(csv);
                    }

                    foreach (ScaleSetupListItem item in pScaleSetupList)
                    {
                        SdhProductModel prod = getProductFromCache(Convert.ToInt32(item.ProductCode));
                        prod.Description = item.Description;
                        prod.ScaleProductPrice = item.Price;
                        prod.ScaleFont1 = (item.FontSizeLine1 > 0 ) ? item.FontSizeLine1:7;
                        prod.ScaleFont2 = (item.FontSizeLine2 > 0) ? item.FontSizeLine2 : 3;
                        prod = SdhProduct.Save(prod).Result;
                        if (!prod.Saved)
                        {
                            break;
                        }

                        if (pGenerateCSV)
                        {
                            ////Ind
                            csv = "0";

                            //PLU #: PLU code (number – 999999) Number-Character
                            csv += "," + prod.ScaleProductID.ToString();
                            //Department.: Department name (All for all department) Character max 20
                            csv += ",all";
                            //Bar format: The bar format you want to use.There are 3 formats: F1F2CCCCXXXXXXCD or F1F2C2X5C5D or CCCCCX5CD
                            //F1F2CCCCXXXXXXCD: Bar-code including price
                            //F1F2C2X5C5D: Bar-code including weight - codes
                            //CCCCCX5CD: Bar-code including PLU-code
                            csv += ",F1F2 CCCC XXXXXX CD";
                            //EAN #: EAN-code        Character(maximum 12 - digit text)
                            csv += "," + pEANCode.ToString() + prod.ScaleProductID.ToString();
                            //Price.: Price 0.00
                            csv += "," + prod.ScaleProductPrice.ToString("0.00");
                            //Shelf life: Shelf life (number only)
                            csv += ",0";
                            //Best Before: Not relevant.Normally zero
                            csv += ",0";
                            //Wt / Qty.: Weight
                            csv += "," + (prod.MeasurementTypeID != 2 ? 1 : 0); 
                            //CDV: Control Digit interval(Random = 0 / 2 / 3 / 5 / 10).Normally zero.For producing one barcode only with the same control digit we should use empty or 1.
                            csv += ",0";
                            //Font_Line_1…4: Font size of line 1…4 in the label (Beware of the size of the label and the amount of text)
                            csv += "," + prod.ScaleFont1.ToString();
                            //Description_Line_1…4: Description in the label (Beware of the size of the label and the amount of text)
                            csv += "," + prod.Description;
                            //<Font_Line_2>
                            csv += ","+prod.ScaleFont2.ToString();
                            //<Description_Line_2>
                            csv += ",";
                            //<Font_Line_3>
                            csv += ",0";
                            //<Description_Line_3>
                            csv += ",";
                            //Font_Line_4> (always 0)
                            csv += ",0";
                            //Description_Line_4> (always empty)
                            csv += ",";

                            sw.WriteLine(csv);
                        }
                    }
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                sw.Close();
                throw new Exception("Error saving Scale setup", e);
            }
            finally
            {
                sw.Dispose();
            }
        }

        public static SdhProductModel getProductFromCache(int pScaleProductID)
        {
            SdhProductModel prod = null;
            if (pScaleProductID <= 0 || SdlCache.Products == null)
            {
                return prod;
            }
            foreach (SdhProductModel p in SdlCache.Products)
            {
                if (p.ScaleProductID == pScaleProductID)
                {
                    prod = p;
                    break;
                }
            }
            return prod;
        }

        public async Task<byte[]> DownloadCSVFile(ScaleSetupExport pSetup)
        {
            return await pSetup.GetExportAsCSVFileBytes("ScaleSetup.csv");
        }

        public static async Task<bool> SaveScaleSetup(int pEANCode, List<ScaleSetupListItem> pScaleSetupList)
        {
            try
            {
                if (pScaleSetupList != null && pScaleSetupList.Count > 0)
                {
                    foreach (ScaleSetupListItem item in pScaleSetupList)
                    {
                        SdhProductModel prod = getProductFromCache(Convert.ToInt32(item.ProductCode));
                        prod.Description = item.Description;
                        prod.ScaleProductPrice = item.Price;
                        prod.ScaleFont1 = (item.FontSizeLine1 > 0) ? item.FontSizeLine1 : 7;
                        prod.ScaleFont2 = (item.FontSizeLine2 > 0) ? item.FontSizeLine2 : 3;
                        await SdhProduct.Save(prod);
                    }
                   
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion Public Methods
    }
}
