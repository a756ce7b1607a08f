using System;
using System.Collections.Generic;


namespace BelraBex
{
    public partial class Cashup
    {
        /// <summary>
        /// All the cashup id.
        /// </summary>
        private static List<int> mCurrentCashUpIDs = new List<int>();

        /// <summary>
        /// Enum for active|reversals|all
        /// </summary>
        private enum TranType
        {
            All,
            Active,
            Reversals
        }

        private enum paymentTranType
        {
            Cash,
            CreditCard,
            Transfer,
            OtherTotalPayments,
            PayoutPayments,
            AllPayments
        }

    }
}
