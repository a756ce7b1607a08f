using System;

namespace ObvoTec
{
    internal static class DecimalExtensions
    {
        /// <summary>
        /// True when the amount is zero to the cent.
        /// </summary>
        public static bool IsZero(this decimal pAmount)
        {
            return Math.Truncate(pAmount * 100) / 100m == 0;
        }
    }
}
