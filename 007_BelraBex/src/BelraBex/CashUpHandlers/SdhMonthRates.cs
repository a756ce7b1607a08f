/*
 * Moves the blocking month-rate lookup onto a thread-pool task so callers can await it, and
 * declares a key for rates by name ID, month and year.
 */
using AutoMapper;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdhMonthRates
    {
        #region nMethodDeclrs

        private async Task<List<Infrastructure.Common.Models.SdhMonthRatesModel.kRateVals>> getApiResults(
            SdhMonthRatesModel.kMonthRates nMonthRates)
        {
            // StartNew runs the synchronous lookup on the thread pool; any exception it throws is
            // rethrown here when awaited.
            return await Task.Factory.StartNew(() => iGetMonthRates.getMonthRates(nMonthRates));
        }
        #endregion

        private struct CompletedAPIRate
        {
            public int RateNameID;
            public int Month;
            public int Year;
        }
    }
}
