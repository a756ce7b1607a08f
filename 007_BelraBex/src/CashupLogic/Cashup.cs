/*
 * Declares, for the partial Cashup class, a static list of cash-up IDs shared by every instance,
 * and two private enums that sort transactions by state and payments by kind.
 */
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
            /// <summary>
            /// With no initializers, All is 0, Active 1 and Reversals 2.
            /// </summary>
            All,
            Active,
            Reversals
        }

        private enum paymentTranType
        {
            /// <summary>
            /// Cash has no initializer and is the first member, so it is 0; CashPayments is a
            /// different member that takes the PaymentTypeConsts cash constant.
            /// </summary>
            Cash,
            CreditCard = Infrastructure.Common.Enums.PaymentTypeConsts.CreditCard,
            Transfer = Infrastructure.Common.Enums.PaymentTypeConsts.Transfer,
            /// <summary>
            /// OtherTotalPayments and AllPayments carry fixed negative values instead of a
            /// PaymentTypeConsts constant.
            /// </summary>
            OtherTotalPayments = -1,
            PayoutPayments = Infrastructure.Common.Enums.PaymentTypeConsts.PayOut,
            AllPayments = -2,
            // the payment types (SdlPaymentTypes.PaymentTypeID) the cash-on-hand screen groups under the ones above
            CashPayments = Infrastructure.Common.Enums.PaymentTypeConsts.Cash,
            ChequePayments = Infrastructure.Common.Enums.PaymentTypeConsts.Cheque,
            CPCreditCard = Infrastructure.Common.Enums.PaymentTypeConsts.DebitCard,
            DirectBilled = Infrastructure.Common.Enums.PaymentTypeConsts.BankTransfer,
            MastercardTransfers = Infrastructure.Common.Enums.PaymentTypeConsts.InternetTransfer
        }

    }
}
