/*
 * Inputs for finding rate name IDs for a product and account: a RateConsts value,
 * accommodation-only and conference flags, the current app type, and a start and end date.
 */
using Infrastructure.Common.Enums;
using System;

namespace Infrastructure.Common.Structs
{
    public struct RateNameIDsData
    {
        public int ProductID { get; set; }
        public int AccountID { get; set; }
        public RateConsts Rate { get; set; }
        public bool AccommOnly { get; set; }
        public bool ForConference { get; set; }
        public ShAppTypes CurrentApp { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
