/*
 * Result of updating a reservation's exchange rate: a saved flag plus the currency number, rate
 * and timestamp.
 */
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using System;

namespace Infrastructure.Common.Structs
{
    public struct UpdateResExchangeRateResponse
    {
        public bool Saved { get; set; }
        public int CurrencyNumber { get; set; }
        public decimal CurrencyRate { get; set; }
        public DateTime CurrencyDateTime { get; set; }
    }
}
