/*
 * A class whose Date is set by calling GetCurrentDate each time an instance is created.
 */
using System;
using static Infrastructure.Common.Utilities.Methods;

namespace Infrastructure.Common.Structs
{
    public class CalculatedDepositAmount
    {
        public decimal Amount { get; set; }
        public DateTime Date { get; set; } = GetCurrentDate();
    }
}
