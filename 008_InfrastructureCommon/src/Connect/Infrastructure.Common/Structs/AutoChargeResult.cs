/*
 * Reports an auto-charge outcome; Messages starts as an empty list, so callers can add to it
 * without a null check.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public class AutoChargeResult
    {
        public bool Success { get; set; }
        public List<string> Messages { get; set; } = new List<string>();
    }
}
