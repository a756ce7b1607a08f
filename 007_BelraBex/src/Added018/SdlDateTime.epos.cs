using System;

namespace BelraBex
{
    /// <summary>The clock the web API's loaders date their work by.</summary>
    public static partial class SdlDateTime
    {
        /// <summary>The current date and time in UTC.</summary>
        public static DateTime UtcNow()
        {
            return DateTime.UtcNow;
        }
    }
}
