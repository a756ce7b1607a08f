/*
 * Pairs a sales recon ID with its date, which defaults to DateTime.MinValue.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public struct DayEndInfoStruct
    {
        public int SalesReconID { get; set; }
        public DateTime SalesReconDate { get; set; }
    }
}
