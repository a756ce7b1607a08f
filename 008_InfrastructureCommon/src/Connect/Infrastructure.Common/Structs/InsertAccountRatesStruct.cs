/*
 * Pairs the account rates model to insert with its AccountRatesInfo.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Newtonsoft.Json;

namespace Infrastructure.Common.Structs
{
    public struct InsertAccountRatesStruct
    {
        public SdhAccountRatesModel AccountRates { get; set; }
        public AccountRatesInfo RatesInfo { get; set; }
    }
}
