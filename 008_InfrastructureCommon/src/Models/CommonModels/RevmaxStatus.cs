/*
 * Reports fiscal day status with the last receipt global number and the last fiscal day number.
 */
namespace Infrastructure.Common.Models
{
    public class RevmaxDayStatus
    {
        public string fiscalDayStatus { get; set; }
        public int lastReceiptGlobalNo { get; set; }
        public int lastFiscalDayNo { get; set; }
        public string operationID { get; set; }
    }
}
