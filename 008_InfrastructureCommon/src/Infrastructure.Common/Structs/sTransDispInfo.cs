using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// used to pass into transaction engine
    /// does not match the stored procedure.  See the DBNotes for DLL related procedures.
    /// </summary>
    public struct sTransDispInfo
    {
        // Variables used for reservation charging.
        public int mReservationID { get; set; }
        // Variables used for re instated reservation charging.
        public int mOriginalReservationID { get; set; }
        public int mTransactionID { get; set; }
        public int mAccountID { get; set; }
        public int mContactID { get; set; }
        public int mProductID { get; set; }
        public int mLevyID { get; set; }
        public int mTaxID { get; set; }
        public int mPaymentTypeID { get; set; }
        public int mExpenseTypeID { get; set; }
        public int mPackageID { get; set; }
        public int mRateNameID { get; set; }
        public int mCategoryID { get; set; }

        public DateTime mDateEffective { get; set; }
        public DateTime mDateCapture { get; set; }
        public DateTime mBankDate { get; set; }
        public string mBankDateShort { get; set; }
        public string mBankDateLong { get; set; }
        public string mDateEffectiveShort { get; set; }
        public string mDateCaptureShort { get; set; }
        public string mDateEffectiveLong { get; set; }
        public string mDateCaptureLong { get; set; }

        public string mRoom { get; set; }
        public string mName { get; set; }
        public string mDescription { get; set; }
        public string mLocalDescription { get; set; }
        public string mAllocated { get; set; }
        public string mUser { get; set; }
        public string mReceipt { get; set; }
        public string mInvoice { get; set; }
        public Int16 mQuantity { get; set; }
        public decimal mTax { get; set; }
        public decimal mAmount { get; set; }
        public decimal mUnitPrice { get; set; }
        public decimal mLevies { get; set; }
        public string mTerminalID { get; set; }
        public decimal mLevyTaxes { get; set; }
        public List<SdhTransactionModel> mTransacts { get; set; }
        public int mIsNonAccom { get; set; }
        public List<int> mLevyIDs { get; set; }
        public int mSubCategoryID { get; set; }
        public bool mMustRefund { get; set; }
        public decimal mRefundedAmount { get; set; }
        public float mOwnerCommissionPerc { get; set; }
        // the rows the statements leave out of the charges: ledger adjustments, currency exchanges and journal entries
        public int mAdjustmentID { get; set; }
        public int mCurrencyExchangeID { get; set; }
        public int mLedgerJournalID { get; set; }
        // the foreign currency (SdTransactions.ForexCurrencyID) a payment was taken in; null: the venue's own
        public int? CurrencyTypeID { get; set; }
    }
}
