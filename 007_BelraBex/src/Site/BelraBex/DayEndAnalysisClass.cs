/*
 * Builds a day-end guest ledger report from one reconciliation's transaction list.
 * GuestLedgerPrintReport turns the transactions into fixed summary rows: opening balance, section
 * totals, per-payment-type rows, refunds, total, movement and closing balance. It also fills a
 * LedgerMovements with debit/credit pairs. GuestLedgerPrintReportSubItems expands one summary row
 * into per-transaction rows by matching that row's Tag. The summary routes transactions only by
 * their Section number, while the drill-down uses the predicate helpers below, so the two paths
 * select transactions by different rules. The Tag descriptions and flags set on summary rows are
 * what the drill-down keys on, so a label string changed in one method must be changed in the
 * other.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace BelraBex
{
	public partial class DayEndAnalysisClass
	{
		/// <summary>
		/// Makes one pass over Transactions per section and adds one summary row per section. Every
		/// value shown in a DR column is added to lTotDr, and every value shown in a CR column is
		/// added to lTotCr. Movement is their sum, and the closing balance is the opening balance
		/// plus Movement. RowNumber values are fixed per row kind. Payment rows reuse 10 and 11 for
		/// every payment type.
		/// </summary>
		public static GuestLedgerModel GuestLedgerPrintReport(AccountingReconStruct pReportData, int pReconID, out LedgerMovements pMovements, bool pCheckMinReconID = true)
		{
			List<GuestLedgerRow> lList;
			GuestLedgerRow lLedgerRow;
			GuestLedgerLabel lLabel;

			pMovements = new LedgerMovements();
			pMovements.DepositsApplied = new KeyValuePair<decimal, decimal>();
			pMovements.Expenses = new KeyValuePair<decimal, decimal>();
			pMovements.Payments = new KeyValuePair<decimal, decimal>();
			pMovements.Sales = new KeyValuePair<decimal, decimal>();
			pMovements.TransfToDebtors = new KeyValuePair<decimal, decimal>();
			lList = new List<GuestLedgerRow>();
			// A recon ID of -2 is shown in the label as 0.
			lLabel = new GuestLedgerLabel()
					 {
						 Date = pReportData.ReconDate.ToString("dd/MM/yyyy"),
						 GuestLabel = (pReconID == -2 ? 0 : pReconID).ToString(),
					 };

			decimal lTotCr = 0;
			decimal lTotDr = 0;
			
			#region Opening Balance
			lLedgerRow = new GuestLedgerRow()
					     {
						     Header = "Opening Balance",
						     Description = "Opening Balance",
						     RowNumber = 1,
						     Tag = new TagStruct()
								   {
									   Description = "Opening Balance"
								   },
						     FontBold = true,
						     Folio = string.Empty,
						     EffectiveDate = string.Empty
					     };

			// A positive opening balance goes in CR. Zero or negative goes in DR.
			if (pReportData.InHouseLedgerOpening > 0)
			{
				lLedgerRow.DR = string.Empty;
				lLedgerRow.CR = formatStringForDayEnd(pReportData.InHouseLedgerOpening);
			}
			else
			{
				lLedgerRow.DR = formatStringForDayEnd(pReportData.InHouseLedgerOpening);
				lLedgerRow.CR = string.Empty;
			}

			lList.Add(lLedgerRow);
			// Spacer rows carry only RowNumber and FontBold.
			lLedgerRow = new GuestLedgerRow() { RowNumber = 2, FontBold = true };
			lList.Add(lLedgerRow);
			#endregion
			#region Transferred To Debtors
			decimal lCrTransfAmount = 0, lDrTransfAmount = 0;

			if (pReportData.Transactions !=null && pReportData.Transactions.Count > 0)
				for (int i = 0; i < pReportData.Transactions.Count; i++)
					if (transTransfToDebtorsAR(pReportData.Transactions, pReportData.Transactions[ i ], pReconID, pReportData.PrevReconDate, pReportData.ReconDate))
					{
						// Section 5 totals land in lDrTransfAmount and section 6 totals in
						// lCrTransfAmount. The row, the pair and the running totals then cross
						// them. For example, section 5 at -300 and section 6 at 120 give DR 120
						// and CR -300, lTotDr +120 and lTotCr -300.
						if (pReportData.Transactions[ i ].Section == 5)
							lDrTransfAmount += (pReportData.Transactions[ i ].Amount);
						else
							lCrTransfAmount += (pReportData.Transactions[ i ].Amount);
					}
			lLedgerRow = new GuestLedgerRow()
						 {
							 Header = "Transfered to Debtors (AR)",
							 Description = "Transfered to Debtors (AR)",
							 RowNumber = 3,
							 Tag = new TagStruct()
								   {
									   Description = "Transfered to Debtors (AR)"
								   },
							 Folio = string.Empty,
							 EffectiveDate = string.Empty,
							 FontBold = false,
							 DR = formatStringForDayEnd(lCrTransfAmount),
							 CR = formatStringForDayEnd(lDrTransfAmount)
						 };
			lList.Add(lLedgerRow);
			pMovements.TransfToDebtors = new KeyValuePair<decimal, decimal>(lCrTransfAmount, lDrTransfAmount);
			lTotDr += lCrTransfAmount;
			lTotCr += lDrTransfAmount;
			#endregion

			lLedgerRow = new GuestLedgerRow() { RowNumber = 4, FontBold = true };
			lList.Add(lLedgerRow);
			#region Sales
			decimal lCrSalesAmount = 0, lDrSalesAmount = 0;
			if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
				for (int i = 0; i < pReportData.Transactions.Count; i++)
				{
					if (pReportData.Transactions[ i ].Section == 3)
					{
						// Zero or positive amounts add to the credit total, and negatives to the
						// debit total. For example, 500 and -50 give CR 500 and DR -50.
						if (pReportData.Transactions[ i ].Amount >= 0)
							lCrSalesAmount += pReportData.Transactions[ i ].Amount;
						else
							lDrSalesAmount += pReportData.Transactions[ i ].Amount;
					}
				}

			lLedgerRow = new GuestLedgerRow()
						 {
							 Header = "Sales",
							 Description = "Sales",
							 RowNumber = 5,
							 Tag = new TagStruct()
								   {
									   Description = "Sales"
								   },
							 FontBold = false,
							 Folio = string.Empty,
							 EffectiveDate = string.Empty,
							 DR = formatStringForDayEnd(lDrSalesAmount),
							 CR = formatStringForDayEnd(lCrSalesAmount)
						 };
			lList.Add(lLedgerRow);
			pMovements.Sales = new KeyValuePair<decimal, decimal>(lDrSalesAmount, lCrSalesAmount);
			lTotDr += lDrSalesAmount;
			lTotCr += lCrSalesAmount;
			#endregion
			#region Expenses
			decimal lCrExpenseAmount = 0, lDrExpenseAmount = 0;

			if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
				for (int i = 0; i < pReportData.Transactions.Count; i++)
				{
					// Uses the same sign split as Sales. Zero amounts fall into the credit total,
					// where they change nothing.
					if (pReportData.Transactions[ i ].Section == 4)
					{
						if (pReportData.Transactions[ i ].Amount >= 0)
							lCrExpenseAmount += pReportData.Transactions[ i ].Amount;
						else
							lDrExpenseAmount += pReportData.Transactions[ i ].Amount;
					}
				}

			lLedgerRow = new GuestLedgerRow()
						 {
							 Header = "Expenses",
							 Description = "Expenses",
							 FontBold = false,
							 RowNumber = 6,
							 Tag = new TagStruct()
								   {
									   Description = "Expenses",
									   IsExpense = true
								   },
							 Folio = string.Empty,
							 EffectiveDate = string.Empty,
							 DR = formatStringForDayEnd(lDrExpenseAmount)
						 };
			// CR is assigned only for a non-zero credit total. Otherwise it keeps whatever the row
			// type defaults to.
			if (lCrExpenseAmount != 0)
				lLedgerRow.CR = formatStringForDayEnd(lCrExpenseAmount);

			lList.Add(lLedgerRow);
			pMovements.Expenses = new KeyValuePair<decimal, decimal>(lDrExpenseAmount, lCrExpenseAmount);
			lTotDr += lDrExpenseAmount;
			lTotCr += lCrExpenseAmount;
			#endregion
			#region Deposits Applied
			// lDepositAmount and lFullAmount stay 0 through this section. The payments block later
			// reuses them to collect totals across all payment types.
			decimal lDrDepositAmt = 0, lCrDepositAmt = 0, lDepositAmount = 0, lFullAmount = 0;
			if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
				for (int i = 0; i < pReportData.Transactions.Count; i++)
				{
					if (pReportData.Transactions[ i ].Section == 1)
					{
						if (pReportData.Transactions[ i ].Amount >= 0)
							lCrDepositAmt += pReportData.Transactions[ i ].Amount;
						else
							lDrDepositAmt += pReportData.Transactions[ i ].Amount;
					}
				}
			// The pair is stored as (negative sum, non-negative sum).
			pMovements.DepositsApplied = new KeyValuePair<decimal, decimal>(lDrDepositAmt, lCrDepositAmt);
			lLedgerRow = new GuestLedgerRow()
						 {
							 Header = "Deposits Applied",
							 Description = "Deposits Applied",
							 FontBold = false,
							 RowNumber = 7,
							 Tag = new TagStruct()
								   {
									   Description = "Deposits Applied",
									   IsDeposit = true,
									   IsPayment = true,
									   IsReversal = false
								   },
							 Folio = string.Empty,
							 EffectiveDate = string.Empty,
							 DR = formatStringForDayEnd(lDrDepositAmt)
						 };
			if (lCrDepositAmt != 0)
				lLedgerRow.CR = formatStringForDayEnd(lCrDepositAmt);
			lList.Add(lLedgerRow);
			lTotCr += lCrDepositAmt;
			lTotDr += lDrDepositAmt;
			#endregion
			#region Payments
			// The payments header and per-type rows appear only when at least one section-7
			// transaction exists.
			if (dayEndContainsPayments(pReportData, pReconID))
			{
				lLedgerRow = new GuestLedgerRow() { RowNumber = 8, FontBold = true };
				lList.Add(lLedgerRow);
				lLedgerRow = new GuestLedgerRow()
							 {
								 Header = "Payments",
								 Description = "Payments",
								 FontBold = true,
								 RowNumber = 9,
								 Tag = new TagStruct()
									   {
										   Description = "Payments"
									   }
							 };
				lList.Add(lLedgerRow);
				// Holds the payment types already totalled. The first section-7 transaction of a
				// type triggers a full scan for that type, and later transactions of the same type
				// are skipped, so each type yields at most one adjustments row and one payment
				// row.
				List<int> pPaymentTypeIDList = new List<int>();
				lDrDepositAmt = 0; lCrDepositAmt = 0; lDepositAmount = 0; lFullAmount = 0;

				if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
					for (int i = 0; i < pReportData.Transactions.Count; i++)
					{
						if (!pPaymentTypeIDList.Contains(pReportData.Transactions[ i ].PaymentTypeID))
						{
							if (pReportData.Transactions[ i ].Section == 7)
							{
								pPaymentTypeIDList.Add(pReportData.Transactions[ i ].PaymentTypeID);

								lDrDepositAmt = 0; lCrDepositAmt = 0;
								// getPaymentTypeBalance returns the non-negative total in its
								// first out and the negative total in its second. Here the first
								// lands in lDrDepositAmt. For example, amounts 50 and -400 of one
								// type give an Adjustments row with CR 50 and a payment row with
								// DR -400.
								getPaymentTypeBalance(pReportData, pReconID, pReportData.Transactions[ i ].PaymentTypeID, false/*pIsRefund*/, out lDrDepositAmt, out lCrDepositAmt); //Adjustments
								if (lDrDepositAmt != 0)
								{
									lLedgerRow = new GuestLedgerRow()
												 {
													 RowNumber = 10,
													 Header = pReportData.Transactions[ i ].PaymentTypeDescription + " Adjustments",
													 Description = pReportData.Transactions[ i ].PaymentTypeDescription + " Adjustments",
													 Tag = new TagStruct()
														   {
															   Description = pReportData.Transactions[ i ].PaymentTypeDescription,
															   PaymentTypeID = pReportData.Transactions[ i ].PaymentTypeID,
															   IsReversal = true,
															   IsPayment = true,
															   IsDeposit = false
														   },
													 FontBold = false,
													 Folio = string.Empty,
													 EffectiveDate = string.Empty,
													 DR = string.Empty,
													 CR = formatStringForDayEnd(lDrDepositAmt)
												 };
									lList.Add(lLedgerRow);
									lTotCr += lDrDepositAmt;
								}
								if (lCrDepositAmt != 0)
								{
									lLedgerRow = new GuestLedgerRow()
												 {
													 RowNumber = 11,
													 Header = pReportData.Transactions[ i ].PaymentTypeDescription,
													 Description = pReportData.Transactions[ i ].PaymentTypeDescription,
													 Tag = new TagStruct()
														   {
															   Description = pReportData.Transactions[ i ].PaymentTypeDescription,
															   PaymentTypeID = pReportData.Transactions[ i ].PaymentTypeID,
															   IsReversal = false,
															   IsPayment = true,
															   IsDeposit = false
														   },
													 FontBold = false,
													 Folio = string.Empty,
													 EffectiveDate = string.Empty,
													 DR = formatStringForDayEnd(lCrDepositAmt),
													 CR = string.Empty
												 };
									lList.Add(lLedgerRow);
									lTotDr += lCrDepositAmt;
								}
								// Across all types, lDepositAmount gathers non-negative totals and
								// lFullAmount gathers negative totals. Both feed the Payments pair
								// below.
								lDepositAmount += lDrDepositAmt;
								lFullAmount += lCrDepositAmt;
							}
						}
					}
			}
			#endregion
			// The variables are reset and reused for section 8. This block runs whether or not the
			// payments block ran. Negative amounts go to lCrDepositAmt, and zero or positive
			// amounts go to lDrDepositAmt.
			lDrDepositAmt = 0; lCrDepositAmt = 0;
			if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
				for (int i = 0; i < pReportData.Transactions.Count; i++)
				{
					if (pReportData.Transactions[ i ].Section == 8)
					{
						if (pReportData.Transactions[ i ].Amount < 0)
							lCrDepositAmt += pReportData.Transactions[ i ].Amount;
						else
							lDrDepositAmt += pReportData.Transactions[ i ].Amount;
					}
				}
			// A non-zero non-negative refund total becomes a "Refunds" row in CR. A non-zero
			// negative total becomes a "Refunds Adjustments" row in DR. Both rows are tagged as
			// expenses.
			if (lDrDepositAmt != 0)
			{
				lLedgerRow = new GuestLedgerRow()
							 {
								 RowNumber = 12,
								 Header = "Refunds",
								 Description = "Refunds",
								 Tag = new TagStruct()
									   {
										   Description = "Refunds",
										   IsReversal = false,
										   IsExpense = true
									   },
								 Folio = string.Empty,
								 EffectiveDate = string.Empty,
								 FontBold = false,
								 DR = string.Empty,
								 CR = formatStringForDayEnd(lDrDepositAmt)
							 };
				lList.Add(lLedgerRow);
				lTotCr += lDrDepositAmt;
			}

			if (lCrDepositAmt != 0)
			{
				lLedgerRow = new GuestLedgerRow()
							 {
								 RowNumber = 13,
								 Header = "Refunds Adjustments",
								 Description = "Refunds Adjustments",
								 FontBold = false,
								 Tag = new TagStruct()
									   {
										   Description = "Refunds Adjustments",
										   IsReversal = true,
										   IsExpense = true
									   },
								 Folio = string.Empty,
								 EffectiveDate = string.Empty,
								 DR = formatStringForDayEnd(lCrDepositAmt),
								 CR = string.Empty
							 };
				lList.Add(lLedgerRow);
				lTotDr += lCrDepositAmt;
			}
			// The pair is (negative refunds + negative payments, non-negative refunds +
			// non-negative payments). For example, payments -400 and 50 with a refund of 30 give
			// (-400, 80).
			pMovements.Payments = new KeyValuePair<decimal, decimal>((lCrDepositAmt + lFullAmount), (lDrDepositAmt + lDepositAmount));

			lLedgerRow = new GuestLedgerRow() { FontBold = true, RowNumber = 14 };
			lList.Add(lLedgerRow);
			lLedgerRow = new GuestLedgerRow()
						 {
							 RowNumber = 15,
							 Header = "Total",
							 Description = "Total",
							 FontBold = true,
							 Tag = new TagStruct()
								   {
									   Description = "Total"
								   },
							 Folio = string.Empty,
							 EffectiveDate = string.Empty,
							 DR = formatStringForDayEnd(lTotDr),
							 CR = formatStringForDayEnd(lTotCr)
						 };
			lList.Add(lLedgerRow);
			lLedgerRow = new GuestLedgerRow() { FontBold = true, RowNumber = 16 };
			lList.Add(lLedgerRow);

			lLedgerRow = new GuestLedgerRow()
						 {
							 RowNumber = 17,
							 Header = "Movement",
							 Description = "Movement",
							 Tag = new TagStruct()
								   {
									   Description = "Movement"
								   },
							 FontBold = true,
							 Folio = string.Empty,
							 EffectiveDate = string.Empty
						 };
			// The net movement is shown in CR when zero or positive. Note that a zero opening
			// balance goes in DR. For example, opening 100, sales 500 and -50, and a payment of
			// -400 give lTotCr 500 and lTotDr -450. The movement is 50 in CR and the closing
			// balance is 150 in CR.
			if ((lTotCr + lTotDr) >= 0)
			{
				lLedgerRow.DR = string.Empty;
				lLedgerRow.CR = formatStringForDayEnd((lTotCr + lTotDr));
			}
			else
			{
				lLedgerRow.DR = formatStringForDayEnd((lTotCr + lTotDr));
				lLedgerRow.CR = string.Empty;
			}
			lList.Add(lLedgerRow);

			lLedgerRow = new GuestLedgerRow() { FontBold = true, RowNumber = 18 };
			lList.Add(lLedgerRow);
			lLedgerRow = new GuestLedgerRow()
						 {
							 RowNumber = 19,
							 Header = "Closing Balance",
							 Description = "Closing Balance",
							 Tag = new TagStruct()
								   {
									   Description = "Closing Balance"
								   },
							 FontBold = true,
							 Folio = string.Empty,
							 EffectiveDate = string.Empty
						 };
			if ((pReportData.InHouseLedgerOpening + lTotCr + lTotDr) >= 0)
			{
				lLedgerRow.DR = string.Empty;
				lLedgerRow.CR = formatStringForDayEnd((pReportData.InHouseLedgerOpening + lTotCr + lTotDr));
			}
			else
			{
				lLedgerRow.DR = formatStringForDayEnd((pReportData.InHouseLedgerOpening + lTotCr + lTotDr));
				lLedgerRow.CR = string.Empty;
			}
			lList.Add(lLedgerRow);

			pMovements.Movement = (lTotCr + lTotDr);
			return new GuestLedgerModel()
				   {
					   Labels = lLabel,
					   Rows = lList,
					   ErrorMessage = string.Empty
				   };
		}

		/// <summary>
		/// Passes a fresh AccountingReconStruct, so the other overload loads the data for pReconID
		/// unless that fresh instance's ReconID already equals pReconID.
		/// </summary>
		public static async Task<List<GuestLedgerRow>> GuestLedgerPrintReportSubItems( GuestLedgerRow pItem, int pReconID )
		{
			return await GuestLedgerPrintReportSubItems(new AccountingReconStruct(), pItem, pReconID);
		}

		/// <summary>
		/// Reloads the report data (Item1 of the fetched tuple) when the supplied data belongs to
		/// another recon. It then keeps the transactions that fit the clicked row's Tag and builds
		/// one row per kept transaction. Each row is marked with TransTypeID and SubRowDropDownName
		/// so it can be tied back to its parent row.
		/// </summary>
		public static async Task<List<GuestLedgerRow>> GuestLedgerPrintReportSubItems(AccountingReconStruct pReportData, GuestLedgerRow pItem, int pReconID)
		{
			if (pReportData.ReconID != pReconID)
				pReportData = (await GarletorMonthEnds.GetGuestLedgerReportData(pReconID)).Item1;
			List<GuestLedgerRow> lList = new List<GuestLedgerRow>();
			GuestLedgerRow lLedgerRow;

			TagStruct lTag = pItem.Tag;

			if (pItem.Tag.Description == lTag.Description && pReportData.Transactions != null && pReportData.Transactions.Count > 0)
				for (int i = 0; i < pReportData.Transactions.Count; i++)
				{
					// The branches have empty bodies. A matching condition falls through to the
					// row-building code below, and if none match the loop continues. The first
					// match wins. A tag matching no branch, such as the "Payments" header or
					// "Total", yields an empty list. Per-type payment rows (IsPayment, not
					// IsDeposit) go through CheckPayment, and "Deposits Applied" (both flags) goes
					// through TransIsDepositApplied.
					if (lTag.Description == "Transfered to Debtors (AR)" && transTransfToDebtorsAR(pReportData.Transactions, pReportData.Transactions[ i ], pReconID, pReportData.PrevReconDate, pReportData.ReconDate));
					else
						if (lTag.Description == "Sales" && transIsSales(pReportData.Transactions[ i ]) && TransIsInHouse(pReportData.Transactions[ i ], pReconID));
					else
							if (lTag.Description == "Expenses" && isExpenses(pReportData.Transactions[ i ]) && !TransIsRefund(pReportData.Transactions[ i ], pReconID) && TransIsInHouse(pReportData.Transactions[ i ], pReconID));
					else
								if (lTag.IsPayment && !lTag.IsDeposit && CheckPayment(pReportData.Transactions, pReportData.Transactions[ i ], lTag.IsDeposit, pReconID, pReportData.ReconDate, pReportData.PrevReconDate));
					else
									if (lTag.IsPayment && lTag.IsDeposit && TransIsDepositApplied(pReportData.Transactions, pReportData.Transactions[ i ], pReconID));
					else
										if (lTag.Description == "Refunds" && TransIsRefund(pReportData.Transactions[ i ], pReconID) && !pReportData.Transactions[ i ].IsReversal);
					else
											if (lTag.Description == "Refunds Adjustments" && TransIsRefund(pReportData.Transactions[ i ], pReconID) && pReportData.Transactions[ i ].IsReversal);
					else
						continue;

					// Row kind is chosen by PaymentTypeID first, then ExpenseTypeID, and otherwise
					// treated as a sale. A tag with a PaymentTypeID restricts rows to that type,
					// while a tag without one accepts any type.
					if (pReportData.Transactions[ i ].PaymentTypeID > 0)
					{
						if (lTag.PaymentTypeID > 0)
							if (lTag.PaymentTypeID != pReportData.Transactions[ i ].PaymentTypeID)
								continue;
						// The tag text joins the parent label and the TransactionID, so each
						// sub-row's tag is distinct. Folio is filled only for a positive
						// ReservationID.
						lLedgerRow = new GuestLedgerRow()
									 {
										 Header = pReportData.Transactions[ i ].Description,
										 Description = pReportData.Transactions[ i ].Description,
										 Tag = new TagStruct()
											   {
												   Description = lTag.Description + " - " + pReportData.Transactions[ i ].TransactionID.ToString(),
												   ReservationID = pReportData.Transactions[ i ].ReservationID,
												   AccountID = pReportData.Transactions[ i ].AccountID
											   },
										 Folio = pReportData.Transactions[ i ].ReservationID > 0 ? pReportData.Transactions[ i ].ReservationID.ToString() : string.Empty,
										 EffectiveDate = pReportData.Transactions[ i ].EffectiveDate.ToString("dd/MM/yyyy"),
									 };
						// The shown value comes from getPaymentAmount, not the raw Amount.
						// Positive values go in CR, and zero or negative values go in DR.
						decimal lBalance = getPaymentAmount(pReportData.Transactions, pReportData.Transactions[ i ], pReconID, pReportData.PrevReconDate, pReportData.ReconDate);
						if (lBalance > 0)
						{
							lLedgerRow.DR = string.Empty;
							lLedgerRow.CR = formatStringForDayEnd(lBalance);
						}
						else
						{
							lLedgerRow.DR = formatStringForDayEnd(lBalance);
							lLedgerRow.CR = string.Empty;
						}
						// Every payment-typed row is marked as a deposit, including plain
						// payments.
						lLedgerRow.TransTypeID = tranType.Deposit;

						// Ties the sub-row to the summary row it was expanded from.
						lLedgerRow.SubRowDropDownName = pItem.Tag.Description;
						lList.Add(lLedgerRow);
					}
					else
						if (pReportData.Transactions[ i ].ExpenseTypeID > 0)
						{
							lLedgerRow = new GuestLedgerRow()
										 {
											 Header = pReportData.Transactions[ i ].Description,
											 Description = pReportData.Transactions[ i ].Description,
											 Tag = new TagStruct()
												   {
													   Description = lTag.Description + " - " + pReportData.Transactions[ i ].TransactionID.ToString(),
													   ReservationID = pReportData.Transactions[ i ].ReservationID,
													   AccountID = pReportData.Transactions[ i ].AccountID
												   },
											 Folio = pReportData.Transactions[ i ].ReservationID > 0 ? pReportData.Transactions[ i ].ReservationID.ToString() : string.Empty,
											 EffectiveDate = pReportData.Transactions[ i ].EffectiveDate.ToString("dd/MM/yyyy"),
										 };
							if (pReportData.Transactions[ i ].Amount > 0)
							{
								lLedgerRow.DR = string.Empty;
								lLedgerRow.CR = formatStringForDayEnd(pReportData.Transactions[ i ].Amount);
							}
							else
							{
								lLedgerRow.DR = formatStringForDayEnd(pReportData.Transactions[ i ].Amount);
								lLedgerRow.CR = string.Empty;
							}
							lLedgerRow.TransTypeID = tranType.Expense;
							lLedgerRow.SubRowDropDownName = pItem.Tag.Description;
							lList.Add(lLedgerRow);
						}
					else
						{
							lLedgerRow = new GuestLedgerRow()
										 {
											 Header = pReportData.Transactions[ i ].Description,
											 Description = pReportData.Transactions[ i ].Description,
											 Tag = new TagStruct()
												   {
													   Description = lTag.Description + " - " + pReportData.Transactions[ i ].TransactionID.ToString(),
													   ReservationID = pReportData.Transactions[ i ].ReservationID,
													   AccountID = pReportData.Transactions[ i ].AccountID
												   },
											 Folio = pReportData.Transactions[ i ].ReservationID > 0 ? pReportData.Transactions[ i ].ReservationID.ToString() : string.Empty,
											 EffectiveDate = pReportData.Transactions[ i ].EffectiveDate.ToString("dd/MM/yyyy"),
										 };

							// For in-house refunds moved to AR in this recon, the raw amount may
							// be replaced by GetRefundAmount, negated and placed in CR.
							bool lRefundAmountSet = false;
							if (refundInHouseToAR(pReportData.Transactions, pReportData.Transactions[ i ], pReconID, pReportData.PrevReconDate, pReportData.ReconDate))
							{
								// Tracing the conditions: Amount 120 with OrigTranAmount -100
								// qualifies (120 > 100). Amount 80 with -100 does not. Amount -120
								// with 100 qualifies (-120 < -100). Amount 50 with 100 also
								// qualifies (50 > -100). Any levy charge with a LevySourceTranID
								// qualifies.
								if ((pReportData.Transactions[ i ].Amount > 0 && pReportData.Transactions[ i ].OrigTranAmount != 0 && pReportData.Transactions[ i ].Amount > -1 * pReportData.Transactions[ i ].OrigTranAmount)
									|| (pReportData.Transactions[ i ].Amount < 0 && pReportData.Transactions[ i ].OrigTranAmount != 0 && pReportData.Transactions[ i ].Amount < -1 * pReportData.Transactions[ i ].OrigTranAmount)
									|| pReportData.Transactions[ i ].LevySourceTranID > 0)
								{
									decimal lDifference = GetRefundAmount(pReportData.Transactions, pReportData.Transactions[ i ]);
									lLedgerRow.DR = string.Empty;
									lLedgerRow.CR = formatStringForDayEnd(-1 * lDifference);
									lRefundAmountSet = true;
								}
							}

							// Falls back to the transaction's own Amount: positive goes in CR, and
							// zero or negative goes in DR.
							if (!lRefundAmountSet)
							{
								if (pReportData.Transactions[ i ].Amount > 0)
								{
									lLedgerRow.DR = string.Empty;
									lLedgerRow.CR = formatStringForDayEnd(pReportData.Transactions[ i ].Amount);
								}
								else
								{
									lLedgerRow.DR = formatStringForDayEnd(pReportData.Transactions[ i ].Amount);
									lLedgerRow.CR = string.Empty;
								}
							}
							lLedgerRow.TransTypeID = tranType.sale;
							lLedgerRow.SubRowDropDownName = pItem.Tag.Description;
							lList.Add(lLedgerRow);
						}
				}
			return lList;
		}

        /// <summary>
        /// Only corporate-account transactions can be debtors. If the transaction was sold in this
        /// recon, the result is whether "ReconID is this recon" matches pFromCurrentDayEnd. If it
        /// was sold into this recon, the same comparison uses ReverseReconID. For example, a row
        /// sold in this recon but posted in another returns true only when pFromCurrentDayEnd is
        /// false.
        /// </summary>
        public static bool TransIsDebtor(AccountingTransStruct pTran, bool pFromCurrentDayEnd, int pReconID)
        {
            // The else-if pairs with the inner if. A corporate transaction tied to neither recon
            // field reaches the final return false.
            if (pTran.LedgerTypeID == (int)AccountingLedgerTypes.CorpAccount)
                if (pTran.FromSalesReconID == pReconID)
                    return pFromCurrentDayEnd == (pTran.ReconID == pReconID);
                else if (pTran.ToSalesReconID == pReconID)
                    return pFromCurrentDayEnd == (pTran.ReverseReconID == pReconID);
            return false;
        }

        /// <summary>
        /// The result depends only on Section being 5 or 6. The list, recon and dates do not affect
        /// it.
        /// </summary>
        static bool transTransfToDebtorsAR(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID, DateTime pPrevReconDate, DateTime pReconDate)
		{
			return pTran.Section == 5 || pTran.Section == 6;
		}

		/// <summary>
		/// True only for an in-house ledger transaction with a reservation that was sold into this
		/// recon. A refund also needs a corporate-account row with the same TransactionID sold from
		/// this recon. A levy charge takes the result of its source transaction. Anything else
		/// returns false.
		/// </summary>
		private static bool refundInHouseToAR(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID, DateTime pPrevReconDate, DateTime pReconDate)
		{
			if (pTran.ReservationID > 0 &&
				pTran.LedgerTypeID == (int)AccountingLedgerTypes.InhouseLedger && pTran.ToSalesReconID == pReconID)
			{
				if (pTran.IsReFund || pTran.ProductID == (int)ProductEnum.Refund)
				{
					var lPair = pTrans.Find(T => T.TransactionID == pTran.TransactionID && T.LedgerTypeID == (int)AccountingLedgerTypes.CorpAccount && T.FromSalesReconID == pReconID);
					// A found pair is accepted only when its TransactionID is positive, which is
					// how an absent match is told apart here.
					return lPair.TransactionID > 0;
				}
				else if (pTran.LevyID > 0 && pTran.LevySourceTranID > 0)
				{
					// Looks up the levy's source transaction and evaluates it with the same recon,
					// so the levy row follows its source's outcome.
					var orgTran = pTrans.Find(T => T.TransactionID == pTran.LevySourceTranID);
					if (orgTran.TransactionID > 0)
						return refundInHouseToAR(pTrans, orgTran, pReconID, pPrevReconDate, pReconDate);
				}
			}
			return false;
		}

		static bool transIsSales(AccountingTransStruct pTran)
		{
			// Any product or levy charge counts as a sale, whatever its ledger.
			return pTran.ProductID > 0 || pTran.LevyID > 0;
		}

		public static bool TransIsRefund(AccountingTransStruct pTran, int pReconID)
		{
			// A refund counts only when it is in-house for this recon and not a corporate-account
			// debtor posted from this day end.
			return pTran.IsReFund && TransIsInHouse(pTran, pReconID) && !TransIsDebtor(pTran, true, pReconID);
		}

		public static bool TransIsInHouse(AccountingTransStruct pTran, int pReconID)
		{
			// In-house means the in-house ledger, and either sold from this recon or both sold
			// into and reversed in this recon.
			return pTran.LedgerTypeID == (int)AccountingLedgerTypes.InhouseLedger &&
			(pTran.FromSalesReconID == pReconID ||
			(pTran.ToSalesReconID == pReconID && pTran.ReverseReconID == pReconID));
		}

		private static bool isExpenses(AccountingTransStruct pTran)
		{
			return pTran.ExpenseTypeID > 0;
		}

		static bool dayEndContainsPayments(AccountingReconStruct pReportData, int pReconID)
		{
			// True when any transaction is in section 7. An empty or null list gives false.
			if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
				return pReportData.Transactions.Any(T => isInHousePayment(pReportData.Transactions, T, pReconID));
			return false;
		}

		/// <summary>
		/// Rejects transactions without a positive PaymentTypeID. In deposit mode, it keeps those
		/// posted before this recon that are effective by the recon date, and drops those effective
		/// on or before the previous recon date unless they are reversals. Reversals must be
		/// effective by the previous recon date and not be deposits applied. Other payments must
		/// belong to this recon and be effective by its date.
		/// </summary>
		public static bool CheckPayment(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, bool pIsDeposit, int pReconID, DateTime pReconDate, DateTime pPrevReconDate)
		{
            if (pTran.PaymentTypeID <= 0)
                return false;
			else if (pIsDeposit)
			{
				if (pTran.ReconID >= pReconID)
					return false;
				else if (pTran.EffectiveDate > pReconDate)
					return false;
				else if (pTran.EffectiveDate <= pPrevReconDate && !pTran.IsReversal)
					return false;
			}
			else if (pTran.IsReversal)
			{
				if (pTran.EffectiveDate > pPrevReconDate)
					return false;
				else if (TransIsDepositApplied(pTrans, pTran, pReconID))
					return false;
			}
			else
			{
				if (pTran.ReconID != pReconID)
					return false;
				else if (pTran.EffectiveDate > pReconDate)
					return false;
				else if (pTran.RefundedAmount == -1 * pTran.Amount)
				{
					var lList = pTrans.FindAll(T => T.RefundID == pTran.TransactionID);
					for (int i = 0; i < lList.Count; i++)
					{
						if (refundInHouseToAR(pTrans, lList[i], pReconID, pPrevReconDate, pReconDate))
							return true;
					}
					return false;
				}
			}
            return true;
		}

		/// <summary>
		/// Sums the section-7 amounts of one payment type. Zero and positive amounts go to the
		/// first out, and negative amounts go to the second. Both are 0 when the list is null or
		/// empty.
		/// </summary>
		private static void getPaymentTypeBalance(AccountingReconStruct pReportData, int pReconID, int pPaymentTypeID, bool pIsRefund, out decimal pCrAmount, out decimal pDrAmount)
		{
			pCrAmount = 0;
			pDrAmount = 0;
			if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
			{
				decimal lAmount;
				for (int i = 0; i < pReportData.Transactions.Count; i++)
					if (pReportData.Transactions[i].PaymentTypeID == pPaymentTypeID)
					{
						if (pReportData.Transactions[i].Section == 7)
						{
							lAmount = pReportData.Transactions[ i ].Amount;
							if (lAmount >= 0)
								pCrAmount = pCrAmount + lAmount;
							else
								pDrAmount = pDrAmount + lAmount;
						}
					}
			}
		}

		private static bool isInHousePayment(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
		{
			// Only Section is tested. The list and recon are not consulted.
			return pTran.Section == 7;
		}
	}
}
