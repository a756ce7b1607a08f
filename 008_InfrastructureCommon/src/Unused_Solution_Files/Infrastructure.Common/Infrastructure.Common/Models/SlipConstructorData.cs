/*
 * One text slip bound for a named printer, with a type, a raw-print flag and a queue ID.
 * PrintingModel.PrintingData carries lists of these.
 */
using System;
using Infrastructure.Common.Enums;
namespace Infrastructure.Common.Models
{
    public class SlipConstructorData
    {
        /// <summary>
        /// Leaves everything at type defaults, unlike the other constructor. Strings are null,
        /// SlipQueueID is 0 rather than -1, and SlipType is the enum's zero value.
        /// </summary>
        public SlipConstructorData()
        { }
        
        /// <summary>
        /// Sets SlipName to empty, PrintRaw to false and SlipQueueID to -1. SlipType defaults to
        /// Order when it is omitted.
        /// </summary>
        public SlipConstructorData(String pPrinterName, String pSlipText, SlipTypes pSlipType = SlipTypes.Order)
        {
            PrinterName = pPrinterName;
            SlipText = pSlipText;
            SlipName = string.Empty;
            PrintRaw = false;
            SlipQueueID = -1;
            SlipType = pSlipType;
        }

        public String PrinterName { get; set; }
        public String SlipName { get; set; }
        public String SlipText { get; set; }
        public Boolean PrintRaw { get; set; }
        public int SlipQueueID { get; set; }
        public SlipTypes SlipType { get; set; }

        /// <summary>
        /// Returns SlipText, so SlipText must be set before this is called. After the parameterless
        /// constructor it is null, and the call would throw.
        /// </summary>
        public override String ToString()
        {
            return SlipText.ToString();
        }
    }
}
