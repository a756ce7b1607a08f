/*
 * Answers three yes/no questions for invoice layout work: whether a payment line already exists in
 * the mTransactions list, whether an expense line already exists there, and whether a product may
 * be summarised under the venue's invoice layouts. The two existence checks walk mTransactions and
 * return on the first entry that matches all the criteria in force. Which criteria apply depends
 * on the shared mRes reservation (conference or not), the venue's summarise settings in
 * GarletorCache, whether an amount is given, and whether a real date is given.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

using Newtonsoft.Json.Linq;

using System;
using System.Data.SqlTypes;

namespace BelraBex
{
	public partial class SdhTransactionLayout
	{
		/// <summary>
		/// Returns true on the first transaction matching payment type, account, contact and
		/// reservation, and optionally package, unit price and bank date; an empty list gives
		/// false.
		/// </summary>
		private bool paymentExist(int paymentID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount, bool inclAmount)
		{
			foreach ( sTransDispInfo mTransaction in mTransactions )
			{
				// A date at or below SqlDateTime.MinValue means no date filter, so any bank date
				// matches; default(DateTime) is also below it, so passing it has the same effect.
				if ( pDate <= SqlDateTime.MinValue.Value )
				{
					// For a conference, the reservation argument is ignored and transactions must
					// carry mRes.ConfResID instead, e.g. with ConfResID 40 and reservationID 12,
					// only rows with reservation 40 can match.
					if ( mRes.IsConference )
					{
						if ( inclAmount )
						{
							// The package clause reduces to "summarising is on and the packages
							// differ": with InvoiceSummarisePackages on, a row in package 5 fails
							// a search for package 7, and with it off the package is not compared
							// at all.
							if ( mTransaction.mPaymentTypeID != paymentID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != mRes.ConfResID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID || removeExtraDecimals(mTransaction.mUnitPrice) != removeExtraDecimals(amount) )
							{
								continue;
							}
							return true;
						}
						if ( mTransaction.mPaymentTypeID != paymentID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != mRes.ConfResID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID )
						{
							continue;
						}
						return true;
					}
					// Non-conference branch: the caller's reservationID is compared directly.
					if ( inclAmount )
					{
						if ( mTransaction.mPaymentTypeID != paymentID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != reservationID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID || removeExtraDecimals(mTransaction.mUnitPrice) != removeExtraDecimals(amount) )
						{
							continue;
						}
						return true;
					}
					if ( mTransaction.mPaymentTypeID != paymentID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != reservationID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID )
					{
						continue;
					}
					return true;
				}
				// From here a real date was given, so each candidate must also fall on the same
				// calendar day as pDate; time of day is dropped by .Date.
				if ( mRes.IsConference )
				{
					if ( inclAmount )
					{
						if ( mTransaction.mPaymentTypeID != paymentID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != mRes.ConfResID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID || removeExtraDecimals(mTransaction.mUnitPrice) != removeExtraDecimals(amount) )
						{
							continue;
						}
						// Payments are matched on their bank date, not the capture date used for
						// expenses.
						if ( mTransaction.mBankDate.Date != pDate.Date )
						{
							continue;
						}
						return true;
					}
					if ( mTransaction.mPaymentTypeID != paymentID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != mRes.ConfResID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID )
					{
						continue;
					}
					if ( mTransaction.mBankDate.Date != pDate.Date )
					{
						continue;
					}
					return true;
				}
				// Same criteria for an ordinary reservation, plus the bank date check.
				if ( inclAmount )
				{
					if ( mTransaction.mPaymentTypeID != paymentID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != reservationID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID || removeExtraDecimals(mTransaction.mUnitPrice) != removeExtraDecimals(amount) )
					{
						continue;
					}
					if ( mTransaction.mBankDate.Date != pDate.Date )
					{
						continue;
					}
					return true;
				}
				if ( mTransaction.mPaymentTypeID != paymentID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != reservationID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID )
				{
					continue;
				}
				if ( mTransaction.mBankDate.Date != pDate.Date )
				{
					continue;
				}
				return true;
			}
			// Reached only when no transaction passed every test.
			return false;
		}

		/// <summary>
		/// Match on type, package, reservation, account and contact only: the sentinel date turns
		/// off the date test and inclAmount false means the zero amount is never compared.
		/// </summary>
		private bool expenseExist(int expenseID, int packageID, int reservationID, int accountID, int contactID)
		{
			return expenseExist(expenseID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID, contactID, decimal.Zero, false);
		}

		/// <summary>
		/// Adds a unit price check but still no date filter; it routes through the seven-argument
		/// overload, which sets inclAmount to true.
		/// </summary>
		private bool expenseExist(int expenseID, int packageID, int reservationID, int accountID, int contactID, decimal amount)
		{
			return expenseExist(expenseID, packageID, SqlDateTime.MinValue.Value, reservationID, accountID, contactID, amount);
		}

		/// <summary>
		/// Any call with an explicit amount compares that amount, even when it is zero.
		/// </summary>
		private bool expenseExist(int expenseID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount)
		{
			return expenseExist(expenseID, packageID, pDate, reservationID, accountID, contactID, amount, true);
		}

		/// <summary>
		/// Same matching as paymentExist, keyed on mExpenseTypeID, with two differences: some POS
		/// rows are skipped first, and the date test uses mDateCapture rather than mBankDate.
		/// </summary>
		private bool expenseExist(int expenseID, int packageID, DateTime pDate, int reservationID, int accountID, int contactID, decimal amount, bool inclAmount)
		{
			foreach ( sTransDispInfo mTransaction in mTransactions )
			{
				// When the venue summarises POS transactions, rows for which hasExpensePosTab is
				// true are never treated as matches, whatever their fields hold.
				if ( GarletorCache.ActiveVenue.InvoiceSummarisePOSTrans && hasExpensePosTab(mTransaction) )
				{
					continue;
				}
				// As in paymentExist, a date at or below SqlDateTime.MinValue switches off the
				// capture date check.
				if ( pDate <= SqlDateTime.MinValue.Value )
				{
					// Conference reservations are matched on mRes.ConfResID, not the reservationID
					// argument.
					if ( mRes.IsConference )
					{
						if ( inclAmount )
						{
							// When the amount is included, both sides go through
							// removeExtraDecimals before comparing, so they are compared at the
							// precision that method keeps rather than exactly.
							if ( mTransaction.mExpenseTypeID != expenseID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != mRes.ConfResID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID || removeExtraDecimals(mTransaction.mUnitPrice) != removeExtraDecimals(amount) )
							{
								continue;
							}
							return true;
						}
						if ( mTransaction.mExpenseTypeID != expenseID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != mRes.ConfResID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID )
						{
							continue;
						}
						return true;
					}
					if ( inclAmount )
					{
						if ( mTransaction.mExpenseTypeID != expenseID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != reservationID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID || removeExtraDecimals(mTransaction.mUnitPrice) != removeExtraDecimals(amount) )
						{
							continue;
						}
						return true;
					}
					if ( mTransaction.mExpenseTypeID != expenseID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != reservationID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID )
					{
						continue;
					}
					return true;
				}
				// A real date was given, so the capture day must also equal pDate's day.
				if ( mRes.IsConference )
				{
					if ( inclAmount )
					{
						if ( mTransaction.mExpenseTypeID != expenseID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != mRes.ConfResID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID || removeExtraDecimals(mTransaction.mUnitPrice) != removeExtraDecimals(amount) )
						{
							continue;
						}
						// Only the date part is compared, so two captures at different times on
						// the same day match.
						if ( mTransaction.mDateCapture.Date != pDate.Date )
						{
							continue;
						}
						return true;
					}
					if ( mTransaction.mExpenseTypeID != expenseID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != mRes.ConfResID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID )
					{
						continue;
					}
					if ( mTransaction.mDateCapture.Date != pDate.Date )
					{
						continue;
					}
					return true;
				}
				if ( inclAmount )
				{
					if ( mTransaction.mExpenseTypeID != expenseID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != reservationID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID || removeExtraDecimals(mTransaction.mUnitPrice) != removeExtraDecimals(amount) )
					{
						continue;
					}
					if ( mTransaction.mDateCapture.Date != pDate.Date )
					{
						continue;
					}
					return true;
				}
				if ( mTransaction.mExpenseTypeID != expenseID || GarletorCache.ActiveVenue.InvoiceSummarisePackages && ( !GarletorCache.ActiveVenue.InvoiceSummarisePackages || mTransaction.mPackageID != packageID ) || mTransaction.mReservationID != reservationID || mTransaction.mAccountID != accountID || mTransaction.mContactID != contactID )
				{
					continue;
				}
				if ( mTransaction.mDateCapture.Date != pDate.Date )
				{
					continue;
				}
				return true;
			}
			// No row met every criterion, including the case where every row was skipped as a POS
			// entry.
			return false;
		}

		/// <summary>
		/// Returns false when an invoice layout entry names this product or its product type;
		/// returns true when there is no valid product, no known type, no layouts, or no matching
		/// entry.
		/// </summary>
		private bool mayBeSummarised(int productID)
		{
			// Looked up before productID is checked, so the lookup runs even for non-positive IDs.
			int productTypeID = SdhProduct.GetProductTypeID(productID);
			// Products with no valid ID or type cannot be tied to a layout entry, so they default
			// to being summarisable.
			if ( productID <= 0 || productTypeID <= 0 )
			{
				return true;
			}
			// With no layout list loaded, nothing is excluded from summarising.
			if ( GarletorCache.InvoiceLayout.InvoiceLayouts == null )
			{
				return true;
			}
			// One entry matching on either field is enough: with product 15 of type 3, an entry
			// with mProductTypeID 3 returns false even if its mProductID differs.
			foreach ( InvoiceLayoutInfo invoiceLayout in GarletorCache.InvoiceLayout.InvoiceLayouts )
			{
				if ( productID == invoiceLayout.mProductID )
				{
					return false;
				}
				if ( productTypeID == invoiceLayout.mProductTypeID )
				{
					return false;
				}
			}
			// Also the result for an empty layout list.
			return true;
		}
	}
}
