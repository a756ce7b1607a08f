/*
 * Recovers the tax rate from a tax-inclusive amount and its tax, using absolute values and
 * rounding to one decimal place.
 */
using System;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        public static Double calcTaxPercentage(decimal pTax, decimal pAmount)
        {
            if (pAmount == 0)
                return 0;

            if (pTax == 0)
                return 0;

            if (pAmount < 0)
                pAmount = 0 - pAmount;

            if (pTax < 0)
                pTax = 0 -pTax;

            // Avoids dividing by zero when the tax equals the whole amount.
            if ((pAmount - pTax) == 0)
                return 0;

            // The rate is tax over the net amount: 115 with tax 15 gives 100 × 15 / 100 = 15.0.
            // Midpoints round away from zero.
            return (double)(Math.Round(100 * (pTax/(pAmount - pTax)), 1, MidpointRounding.AwayFromZero));
        }
    }
}
