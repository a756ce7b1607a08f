/*
 * Filter inputs for cash-up management: a user, a date range and revenue centre IDs. The ID list
 * is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct CashUpManagementData
    {
        public int UserID { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public List<int> RevenueCentreIDs { get; set; }
    }
}
