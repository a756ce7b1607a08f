/*
 * Holds the totals for one numbered day end: its date, the day-end total, and the sales, expenses
 * and payments totals, all as decimals.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using System;

namespace Infrastructure.Common.Structs
{
    public struct DayEndModel
    {
        public int No { get; set; }
        public DateTime Date { get; set; }
        public decimal DayEndTotal { get; set; }
        public decimal TotalSales { get; set; }
        public decimal TotalExpenses { get; set; }
        public decimal TotalPayments { get; set; }
    }
}
