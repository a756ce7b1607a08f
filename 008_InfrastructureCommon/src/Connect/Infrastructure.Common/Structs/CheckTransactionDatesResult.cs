/*
 * Reports the result of a transaction date check; Messages has no initializer, so it stays null
 * until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public class CheckTransactionDatesResult
    {
        public bool Ok { get; set; }
        public List<String> Messages { get; set; }
    }
}
