/*
 * Plain data holders for debtor accounting: invoice records, an outstanding invoice bundled with
 * the booking contact's details, reservation and debtor transactions, commission entries, extra
 * product selections and account rate settings. Callers fill and read them, and only
 * DebtorInvoice.mBalance derives a value, from three stored amounts. The classes preset ID fields
 * to -1 and strings to empty. The structs keep the language defaults of 0, null and
 * DateTime.MinValue. Code that tests whether a value is set must therefore check the sentinel that
 * fits each type.
 */
namespace Infrastructure.Common.Structs
{
    #region using
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Utilities;
    using System;
    using System.Collections.Generic;
    #endregion using

    //--------------------------------------------------------------------------
    public class DebtorInvoice
    {
        #region properties

        public int mInvoiceID { get; set; }
        public int mReservationID { get; set; }
        public string mDescription { get; set; }
        public string mGuestName { get; set; }
        public string mPayResp { get; set; }
        public DateTime mDate { get; set; }
        public DateTime mDateDeparture { get; set; }
        public DateTime mArrivalDate { get; set; }
        /// <summary>
        /// Stored on its own and not part of mBalance.
        /// </summary>
        public decimal mTotal { get; set; }
        public decimal mCharges { get; set; }
        public decimal mPayments { get; set; }
        public decimal mExpenses { get; set; }
        /// <summary>
        /// Sum of charges, payments and expenses, worked out again on every read, and the setter
        /// discards whatever is assigned. With mCharges 500, mPayments -300 and mExpenses 20 it
        /// returns 220. Payments are added, not subtracted, so the sign of each stored amount
        /// decides the result.
        /// </summary>
        public decimal mBalance { get { return this.mCharges + this.mPayments + this.mExpenses; } set { } }
        public string mVoucher { get; set; }
        public int mCreditNoteTransID { get; set; }
        public bool mESDPrinted { get; set; }
        public bool mESDRequireAuthenticationCode { get; set; }
        public bool mESDHasNoLineItems { get; set; }
        public DateTime mDateCreated { get; set; }
        #endregion properties
    }

    public class DebtorOutstandingInvoice
    {
        /// <summary>
        /// Preset to a new DebtorInvoice, so Invoice is non-null on a fresh instance. The -1 IDs
        /// and empty strings below stay until a caller assigns real values.
        /// </summary>
        public DebtorInvoice Invoice { get; set; } = new DebtorInvoice();
        public int AccountID { get; set; } = -1;
        public int BookedByContactID { get; set; } = -1;
        public string BookedByName { get; set; } = string.Empty;
        public string BookedByTelNumberWork { get; set; } = string.Empty;
        public string BookedByFaxNumberWork { get; set; } = string.Empty;
        public string BookedByEmailAddress { get; set; } = string.Empty;
    }

    //--------------------------------------------------------------------------
    public class GenerateLevyTrans1Struct
    {
        #region properties

        public decimal NewAccomAmount { get; set; }
        /// <summary>
        /// Created empty for each instance, so callers can Add without a null check.
        /// </summary>
        public List<Infrastructure.Common.Models.SdhTransactionModel> Transactions { get; set; } = new List<Models.SdhTransactionModel>();

        #endregion properties
    }

    //--------------------------------------------------------------------------
    public class ResTrans
    {
        #region properties

        public TransType mType { get; set; }
        public decimal mAmount { get; set; }
        public decimal mRefundedAmount { get; set; }
        /// <summary>
        /// Every ID here defaults to -1, so a fresh instance can be told apart from one carrying
        /// real IDs.
        /// </summary>
        public int mReservationID { get; set; } = -1;
        public string mResDetails { get; set; } = string.Empty;
        public int mResStatusID { get; set; } = -1;
        public int mTransactionID { get; set; } = -1;
        public string mDescription { get; set; } = string.Empty;
        /// <summary>
        /// Property initialisers run on each construction, so every instance takes its date from
        /// Methods.GetCurrentDate at the moment it is created.
        /// </summary>
        public DateTime mDate { get; set; } = Methods.GetCurrentDate();

        #endregion properties
    }

    //---------------------------------------------------------------------------------
    public struct DebtorCommTrans
    {
        #region properties

        /// <summary>
        /// As a struct it is copied on assignment. A default instance has mIsPaid false, a null
        /// description and both dates at DateTime.MinValue.
        /// </summary>
        public bool mIsPaid { get; set; }
        public string mDescription { get; set; }
        public decimal mAmount { get; set; }
        public DateTime mDate { get; set; }
        public DateTime mDatePaid { get; set; }

        #endregion properties
    }

    //---------------------------------------------------------------------------------
    public class DebtorTrans
    {
        #region properties

        public bool mCreditNotePaid { get; set; }
        public TransType mType { get; set; }
        public decimal mAmount { get; set; }
        public decimal mRefundedAmount { get; set; }
        public int mInvoiceID { get; set; } = -1;
        public int mExpenseTypeID { get; set; } = -1;
        public int mPaymentTypeID { get; set; } = -1;
        public int mTransactionID { get; set; } = -1;
        public int mReservationID { get; set; } = -1;
        public string mDescription { get; set; } = string.Empty;
        public DateTime mDate { get; set; } = Methods.GetCurrentDate();
        /// <summary>
        /// The refund, cancellation and POS tab links default to -1 like the other IDs, and mDate
        /// is stamped at construction.
        /// </summary>
        public int mRefundID { get; set; } = -1;
        public int mCancellationID { get; set; } = -1;
        public int mPosTabID { get; set; } = -1;

        #endregion properties
    }

    //---------------------------------------------------------------------------------
    public struct ExtraProduct
    {
        #region properties

        /// <summary>
        /// Value type: editing a copy taken from a list or property does not change the stored
        /// entry.
        /// </summary>
        public int ProductID { get; set; }
        public decimal Unit { get; set; }
        public decimal ChildrenAmount { get; set; }
        public bool Selected { get; set; }

        #endregion properties
    }

    //--------------------------------------------------------------------------
    // used when adding, editing and deleting debtor transactions. in case the commission is updated, all invoices have to go through this structure before saving.
    public class CommTransactions
    {
        #region properties

        public int mTransactionID { get; set; } = -1;
        public int mReservationID { get; set; } = -1;
        public decimal mAmount { get; set; }
        /// <summary>
        /// Defaults to the current date when the instance is constructed.
        /// </summary>
        public DateTime mEffectiveDate { get; set; } = Methods.GetCurrentDate();
        public string mAccountName { get; set; } = string.Empty;
        public int mAccountID { get; set; } = -1;

        #endregion properties
    }

    //---------------------------------------------------------------------------------
    public struct AccountRatesInfo
    {
        #region properties

        public int mAgentRateID { get; set; }
        public int mAccountID { get; set; }
        public int mRateNameID { get; set; }
        public bool mCommDeducted { get; set; }
        /// <summary>
        /// Commission is a double while the money amounts in these types are decimal, so combining
        /// them needs an explicit conversion.
        /// </summary>
        public double mCommission { get; set; }
        public bool mIsDefaultRate { get; set; }
        public string mName { get; set; }

        #endregion properties
    }
}
