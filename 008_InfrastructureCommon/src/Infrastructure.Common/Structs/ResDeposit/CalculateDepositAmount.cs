/*
 * A deposit amount paired with the first accommodation's creation date.
 */
namespace Infrastructure.Common.Structs
{
    using System;

    public struct CalculateDepositAmount
    {
        public decimal Amount { get; set; }
        public DateTime FirstAccomDateCreated { get; set; }
    }
}
