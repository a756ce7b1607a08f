using System;
using System.Data.SqlTypes;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Whether a payment (or refund) is a deposit at the close date: paid on a reservation for a date after the close
        /// (the deposit ledger's rule: DateEffective later than the date closed). A refund follows the payment it refunds
        /// when that one is known: a deposit it was (OrigTranIsDeposit) and its date is still ahead of the close.
        /// </summary>
        public static bool IsDeposit(AccountingTransStruct pTrans, DateTime pCloseDate)
        {
            if (pTrans.PaymentTypeID <= 0 && !pTrans.IsReFund)
                return false;

            if (pTrans.ReservationID <= 0)
                return false;

            if ((pTrans.IsReFund || pTrans.RefundID > 0) && pTrans.OrigTranEffectiveDate > SqlDateTime.MinValue.Value)
                return pTrans.OrigTranIsDeposit && pTrans.OrigTranEffectiveDate > pCloseDate;

            return pTrans.EffectiveDate > pCloseDate;
        }

        /// <summary>
        /// Whether the accounting export posts the transaction itself. Xero keeps deposits as prepayments: a refund or a
        /// cancellation fee taken from a deposit must be allocated against that prepayment by hand, so the day end lists
        /// it under the manual adjustments instead. Every other package takes every transaction.
        /// </summary>
        public static bool CanPostToAccountingSystem(int pAccountingSystem, AccountingTransStruct pTrans, DateTime pCloseDate)
        {
            if (pAccountingSystem != (int)AccountingSystem.Xero)
                return true;

            if (pTrans.RefundID <= 0 && pTrans.CancellationID <= 0)
                return true;

            return !(pTrans.OrigTranIsDeposit || IsDeposit(pTrans, pCloseDate));
        }
    }
}
