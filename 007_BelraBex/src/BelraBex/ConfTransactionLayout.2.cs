/*
 * Nests two private structs in the partial class: one holds three integer IDs, the other pairs an
 * ID with an amount.
 */
using System;
using DatabaseHandlers;

namespace BelraBex
{
    public partial class ConfTransactionLayout
    {
        private struct accInfo
        {
            public Int32    ResID;
            public Int32    ContactID;
            public Int32    AccountID;
        }
        private struct levInfo
        {
            public Int32    LevyID;
            /// <summary>
            /// Decimal stores base-ten fractions exactly, unlike Double.
            /// </summary>
            public Decimal  Amount;
        }
    }
}
