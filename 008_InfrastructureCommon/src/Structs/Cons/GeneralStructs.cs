/*
 * A cash-up summary for one revenue centre: its ID and name, its users with their own Sales
 * values, and a separately stored decimal TotalSales.
 */
namespace Infrastructure.Common.Structs
{
    using Infrastructure.Common.Models;
    using System.Collections.Generic;

    public struct SummaryUserCashupModel
    {
        public int RevenueCentreID { get; set; }
        public string RevenueCentreName { get; set; }
        public List<UsersModel> RevenueUsers { get; set; }
        public decimal TotalSales { get; set; }
    }
}
