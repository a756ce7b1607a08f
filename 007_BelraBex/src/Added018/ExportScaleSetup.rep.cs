using Infrastructure.Common.Structs;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class ExportScaleSetup
    {
        /// <summary>
        /// Saves the scale setup of the products and, with pGenerateCSV, answers the scale's CSV file (ScaleSetup.csv)
        /// as the export writes it (the way 018's ExportScaleItems does it).
        /// </summary>
        public static async Task<byte[]> GenerateScaleSetupCSV(int pEANCode, bool pGenerateCSV, List<ScaleSetupListItem> pScaleSetupList)
        {
            ScaleSetupExport csv = new ScaleSetupExport();
            return await new ExportScaleSetup(pEANCode, pGenerateCSV, pScaleSetupList, ref csv).DownloadCSVFile(csv);
        }
    }
}
