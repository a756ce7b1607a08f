/*
 * Builds the HTML transaction table of a debtor statement and holds the small helpers used in
 * building it. getStatementTransactions2 goes through the debtor's invoices, unallocated payments
 * and uninvoiced expenses, and then, unless the statement is WithOutstandingBalances, allocated
 * transactions and paid commissions. It writes each row through getTableData, and the two
 * mayNotShow overloads filter rows by balance and by date. Every amount is either converted with
 * getExchangeValue or formatted with CurrenceyFormat, depending on
 * mActiveVenue.ActivateForeignCurrency and mShowLocalRates. setCurrencyDisplay sets those flags,
 * so it has to run before rendering for the chosen currency to take effect. getReference builds a
 * label from a type, an optional folio number, the venue ID and the current time.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
	/// <summary>
	/// Bookmark Class to create the Printings of a transaction. 
	/// </summary>
	public partial class BookmarkClass
	{
		/// <summary>
		/// Returns the statement table as one HTML string in a fixed section order: invoices,
		/// unallocated payments, uninvoiced expenses, then invoices with allocations and paid
		/// commissions. vTotal is a single running total carried through every section, so changing
		/// the section order changes every cumulative figure after the change.
		/// </summary>
		private string getStatementTransactions2(HTMLDocType pHTMLDocType, List<sTransDispInfo> pTrans, decimal pBalance,
												decimal pUnAllocated, SdhDebtorModel pDebtor, DateTime pStartDate, DateTime pEndDate, StatementType pStatementType)
		{
			string vHeaderBackCol = "##000000";

			// With a fixed table layout, the percentage widths set on the header cells control
			// every column, whatever the content of the body rows.
			string vOut = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed;  width:100%\">";

			vOut += "<THEAD>";
			vOut += "<tr style=\"border-bottom: 2px;\">";
            // The six header widths are 12, 10, 42, 14, 14 and 8 per cent, which add up to 100. If
            // a column is added or removed, the remaining widths need rebalancing.
            vOut += "<th style=\"background-color:" + vHeaderBackCol + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:bottom; width:12%\"><span style=\"color:" + vHeaderBackCol + "\">Date</span></th>";
            vOut += "<th style=\"background-color:" + vHeaderBackCol + "; font-family: Arial, Helvetica, sans-serif; text-align:center; vertical-align:bottom; width:10%\"><span style=\"color:" + vHeaderBackCol + "\">Invoice<br>Number</span></th>";
            vOut += "<th style=\"background-color:" + vHeaderBackCol + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:bottom; width:42%\"><span style=\"color:" + vHeaderBackCol + "\">Description</span></th>";
            vOut += "<th style=\"background-color:" + vHeaderBackCol + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:bottom; width:14%\"><span style=\"color:" + vHeaderBackCol + "\">Invoice<br>Amount</span></th>";
            vOut += "<th style=\"background-color:" + vHeaderBackCol + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:bottom; width:14%\"><span style=\"color:" + vHeaderBackCol + "\">Cumulative<br>Outstanding</span></th>";
            vOut += "<th style=\"background-color:" + vHeaderBackCol + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:bottom; width:8%\"><span style=\"color:" + vHeaderBackCol + "\">Days<br>Old</span></th>";
			vOut += "</tr>";
			vOut += "</THEAD>";
			vOut += "<tbody>";

			// Both totals are reset to zero here whatever values were passed in. They then build
			// up from invoice balances and from the unallocated remainders of payments and
			// expenses.
			pBalance = 0;
			pUnAllocated = 0;

			// When pDebtor is null, the returned string holds only the table start, the header and
			// the opening tbody, because the closing tags are appended at the end of this block.
			if (pDebtor != null)
			{
				bool vAlreadyDidIt;

				//first do it for invoices with allocations
				List<int> vProcessed = new List<int>();
				// Running cumulative outstanding amount, shared by all sections below and never
				// reset between them.
				decimal vTotal = 0;

				if (pDebtor.DebtorInvoices != null)
				{
					for (int i = 0; i < pDebtor.DebtorInvoices.Count; i++)
					{
						DebtorInvoice debtInv = pDebtor.DebtorInvoices[i];

                        // Only account-level statements (an account ID with no reservation) apply
                        // the balance filter, and that filter hides an invoice only on
                        // WithOutstandingBalances statements when its balance rounds to zero.
                        if (pDebtor.AccountID > 0 && pDebtor.ReservationID <= 0)
                        {
                            if (mayNotShow(debtInv.mBalance, pStatementType)) continue;
                        }
                        if (mayNotShow(debtInv.mDate, pStartDate, pEndDate, pStatementType)) continue;

						// An invoice whose ID is zero or negative produces no row and adds nothing
						// to pBalance.
						if (debtInv.mInvoiceID > 0)
						{
							decimal vTotalAlloc = 0;

							//calc total allocated transactions
							if (pDebtor.PaymentAllocations != null)
							{
								// Adds up every allocation aimed at this invoice, whichever
								// payment or expense it came from.
								foreach (DebtorTrans alloc in pDebtor.PaymentAllocations)
								{
									if (alloc.mInvoiceID == debtInv.mInvoiceID)
									{
										vTotalAlloc = vTotalAlloc + alloc.mAmount;
									}
								}
							}

							decimal vTotalOutstanding = debtInv.mTotal;
							// Allocations are subtracted only on account-level statements. With
							// mTotal 100 and allocations totalling 40, an account statement shows
							// 60 and a reservation statement shows 100.
							if (pDebtor.AccountID > 0 && pDebtor.ReservationID <= 0)
							{
								vTotalOutstanding = vTotalOutstanding - vTotalAlloc;
							}

							vTotal = vTotal + vTotalOutstanding;

							vOut = vOut + "<tr>";
							// The SQL minimum date marks an unset date and renders as an empty
							// cell. Any other date is written as day, abbreviated month and
							// two-digit year.
							vOut = vOut + getTableData((debtInv.mDate != SqlDateTime.MinValue.Value) ? debtInv.mDate.ToString("dd-MMM-yy") : "", true, "left", 1);
							vOut = vOut + getTableData(debtInv.mInvoiceID.ToString(), true, "center", 1);
							// A voucher, when present, is appended in parentheses after the
							// description.
							vOut = vOut + getTableData(debtInv.mDescription + ((string.IsNullOrEmpty(debtInv.mVoucher) == false) ? " (" + debtInv.mVoucher + ")" : ""), true, "left", 1);

							// This branch recurs for every amount in the method. When foreign
							// currency is active and local rates are hidden, the value goes
							// through getExchangeValue; otherwise it gets the local currency
							// format.
							if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
							{
								vOut = vOut + getTableData(getExchangeValue(vTotalOutstanding), true, "right", 1);
							}
							else
							{
								vOut = vOut + getTableData(vTotalOutstanding.CurrenceyFormat(), true, "right", 1);
							}

							// if invoice has no allocated transactions show cumulative till inv

							if (pDebtor.PaymentAllocations == null || pDebtor.PaymentAllocations.Count == 0 || pDebtor.PaymentAllocations.All(D => D.mInvoiceID != debtInv.mInvoiceID))
							{
								DateTime vInvDate = debtInv.mDate;
								DateTime vCurrentDT = Methods.GetCurrentDate();
								// Days old is the whole-day difference between the current date
								// and the invoice date, so an invoice dated ten days before today
								// shows 10.
								TimeSpan vTS = vCurrentDT.Subtract(vInvDate);

								if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
								{
									vOut = vOut + getTableData(getExchangeValue(vTotal), true, "right", 1);
								}
								else
								{
									vOut = vOut + getTableData(vTotal.CurrenceyFormat(), true, "right", 1);
								}

                                vOut = vOut + getTableData(vTS.Days.ToString(), true, "right", 1);
							}
							vOut = vOut + "</tr>";

							// Each allocation row is first stored as seven comma-separated fields:
							// the opening tr, date, an empty invoice-number cell, description,
							// amount, running total and the closing tr. The split below indexes
							// them 0 to 6. Amounts are written with "0.00" so they can be parsed
							// back into decimals.
							List<string> vInvFooter = new List<string>();
							if (pDebtor.PaymentAllocations != null)
							{
								for (int j = 0; j < pDebtor.PaymentAllocations.Count; j++)
								{
									if (pDebtor.PaymentAllocations[j].mInvoiceID == debtInv.mInvoiceID)
									{
										// Each allocation adds its own signed amount to vTotal, so
										// an allocation of -40 after an invoice that left vTotal
										// at 100 makes that footer's cumulative value 60.
										vTotal = vTotal + pDebtor.PaymentAllocations[j].mAmount;
										vInvFooter.Add("<tr>," + ((pDebtor.PaymentAllocations[j].mDate != SqlDateTime.MinValue.Value) ? pDebtor.PaymentAllocations[j].mDate.ToString("dd-MMM-yy") : "")
																	+ ",,"
																	+ pDebtor.PaymentAllocations[j].mDescription + ","
																	+ pDebtor.PaymentAllocations[j].mAmount.ToString("0.00") + ","
																	+ vTotal.ToString("0.00") + ","
																	+ "</tr>");
									}
								}
							}

							//now add footers
							if (vInvFooter.Count > 0)
							{
								for (int j = 0; j < vInvFooter.Count; j++)
								{
									string[] vArr = vInvFooter[j].Split(',');

									// Days old on allocation rows is measured from the invoice
									// date, not from the allocation's own date.
									DateTime vInvDate = debtInv.mDate;
									DateTime vCurrentDT = Methods.GetCurrentDate();
									TimeSpan vTS = vCurrentDT.Subtract(vInvDate);

									vOut = vOut + vArr[0];
									vOut = vOut + getTableData(vArr[1], true, "left", 1);
									vOut = vOut + getTableData(vArr[2], true, "center", 1);
									vOut = vOut + getTableData(vArr[3], true, "left", 1);

									if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
									{
										vOut = vOut + getTableData(getExchangeValue(decimal.Parse(vArr[4])), true, "right", 1);
										vOut = vOut + getTableData(getExchangeValue(decimal.Parse(vArr[5])), true, "right", 1);
									}
									else
									{
										vOut = vOut + getTableData(decimal.Parse(vArr[4]).CurrenceyFormat(), true, "right", 1);
										vOut = vOut + getTableData(decimal.Parse(vArr[5]).CurrenceyFormat(), true, "right", 1);
									}
                                    vOut = vOut + getTableData(vTS.Days.ToString(), true, "right", 1);

									vOut = vOut + vArr[6];
								}
							}

							// The balance grows by the invoice's stored mBalance, not by the
							// outstanding amount shown on the row.
							pBalance = pBalance + debtInv.mBalance;
						}
					}
				}

				//now do remaining payments
				vAlreadyDidIt = false;

				// Payments and expenses are handled in separate sections, and each section gets
				// its own heading row only when at least one of its rows survives the filters.
				if (pDebtor.DebtorPayments != null || pDebtor.DebtorExpenses != null)
				{
					if (pDebtor.DebtorPayments != null)
					{
						//add a blank row here if invoice rows have already been added
						if (pDebtor.DebtorInvoices != null)
						{
							vOut = vOut + "<tr>";
							vOut = vOut + "<td></td>";
							vOut = vOut + "<td></td>";
							vOut = vOut + "<td></td>";
							vOut = vOut + "<td></td>";
							vOut = vOut + "<td></td>";
							vOut = vOut + "</tr>";
						}

						//then process all unallocated payments
						for (int j = 0; j < pDebtor.DebtorPayments.Count; j++)
						{
							DebtorTrans pay = pDebtor.DebtorPayments[j];

							// Payments flagged mCreditNotePaid are left off the statement
							// entirely.
							if (pay.mCreditNotePaid == false)
							{
								//check if transaction is already allocated
								decimal vAllocatedAmount = 0;
								if (pDebtor.PaymentAllocations != null)
								{
									// Matches allocations by transaction ID across all invoices,
									// which gives the total already applied from this payment.
									for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
									{
										if (pDebtor.PaymentAllocations[k].mTransactionID == pay.mTransactionID)
										{
											vAllocatedAmount = vAllocatedAmount + pDebtor.PaymentAllocations[k].mAmount;
										}
									}
								}

								//ignore if full allocation
								if (vAllocatedAmount != pay.mAmount)
								{
									if (!mayNotShow(pay.mDate, pStartDate, pEndDate, pStatementType))
									{
										// The heading row is emitted once, just before the first
										// payment that passes every check.
										if (vAlreadyDidIt == false)
										{
											vAlreadyDidIt = true;
											vOut = vOut + "<tr>";
											vOut = vOut + getTableData("Unallocated Payments", true, "left", 1);
											vOut = vOut + "</tr>";
										}

										// Only the unallocated remainder enters the running total,
										// matching the amount shown on the row.
										vTotal = vTotal + (pay.mAmount - vAllocatedAmount);

										vOut = vOut + "<tr>";
										vOut = vOut + getTableData((pay.mDate != SqlDateTime.MinValue.Value) ? pay.mDate.ToString("dd-MMM-yy") : "", true, "left", 1);
										vOut = vOut + getTableData("", true, "center", 1);
										vOut = vOut + getTableData(pay.mDescription, true, "left", 1);

										if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
										{
											vOut = vOut + getTableData(getExchangeValue(pay.mAmount - vAllocatedAmount), true, "right", 1);
											vOut = vOut + getTableData(getExchangeValue(vTotal), true, "right", 1);
										}
										else
										{
											vOut = vOut + getTableData((pay.mAmount - vAllocatedAmount).CurrenceyFormat(), true, "right", 1);
											vOut = vOut + getTableData(vTotal.CurrenceyFormat(), true, "right", 1);
										}

										vOut = vOut + "</tr>";

										// pBalance and pUnAllocated both grow by the same
										// remainder that is shown on the row.
										pBalance = pBalance + (pay.mAmount + (vAllocatedAmount * -1));
										pUnAllocated = pUnAllocated + (pay.mAmount + (vAllocatedAmount * -1));
									}
								}
							}
						}
					}

					// Reset so the expense section writes its own heading independently of whether
					// the payment section wrote one.
					vAlreadyDidIt = false;

					if (pDebtor.DebtorExpenses != null)
					{
						//add a blank row here
						vOut = vOut + "<tr>";
						vOut = vOut + "<td></td>";
						vOut = vOut + "<td></td>";
						vOut = vOut + "<td></td>";
						vOut = vOut + "<td></td>";
						vOut = vOut + "<td></td>";
						vOut = vOut + "</tr>";

						//now expenses
						for (int j = 0; j < pDebtor.DebtorExpenses.Count; j++)
						{
							DebtorTrans exp = pDebtor.DebtorExpenses[j];

							//check if transaction is already allocated
							decimal vAllocatedAmount = 0;
							if (pDebtor.PaymentAllocations != null)
							{
								for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
								{
									if (pDebtor.PaymentAllocations[k].mTransactionID == exp.mTransactionID)
									{
										vAllocatedAmount = vAllocatedAmount + pDebtor.PaymentAllocations[k].mAmount;
									}
								}
							}

							//ignore if full allocation
							if (vAllocatedAmount != exp.mAmount)
							{
								if (!mayNotShow(exp.mDate, pStartDate, pEndDate, pStatementType))
								{
									if (vAlreadyDidIt == false)
									{
										vAlreadyDidIt = true;
										vOut = vOut + "<tr>";
										vOut = vOut + getTableData("Uninvoiced Expenses", true, "left", 1);
										vOut = vOut + "</tr>";
									}

									vTotal = vTotal + (exp.mAmount);

									vOut = vOut + "<tr>";
									vOut = vOut + getTableData((exp.mDate != SqlDateTime.MinValue.Value) ? exp.mDate.ToString("dd-MMM-yy") : "", true, "left", 1);
									vOut = vOut + getTableData("", true, "center", 1);
									vOut = vOut + getTableData(exp.mDescription, true, "left", 1);

									if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
									{
										// The amount cell shows the expense minus what has already
										// been allocated from it.
										vOut = vOut + getTableData(getExchangeValue(exp.mAmount - vAllocatedAmount), true, "right", 1);
										vOut = vOut + getTableData(getExchangeValue(vTotal - vAllocatedAmount), true, "right", 1);
									}
									else
									{
										vOut = vOut + getTableData((exp.mAmount - vAllocatedAmount).CurrenceyFormat(), true, "right", 1);
										vOut = vOut + getTableData((vTotal - vAllocatedAmount).CurrenceyFormat(), true, "right", 1);
									}

									vOut = vOut + "</tr>";

									// Both totals take the unallocated remainder of the expense.
									pBalance = pBalance + (exp.mAmount + (vAllocatedAmount * -1));
									pUnAllocated = pUnAllocated + (exp.mAmount + (vAllocatedAmount * -1));
								}
							}
						}
					}
				}

				// The allocation detail and commission sections appear only outside
				// WithOutstandingBalances statements. Their rows do not touch vTotal, pBalance or
				// pUnAllocated.
				if (pStatementType != StatementType.WithOutstandingBalances)
				{
					//now show invoices w/ allocations
					vAlreadyDidIt = false;

					// For each invoice, lists every payment and then every expense with an
					// allocation to it. Under the invoice row, each transaction gets one row at
					// its full amount, followed by its matching allocations.
					if (pDebtor.DebtorInvoices != null)
					{
						for (int i = 0; i < pDebtor.DebtorInvoices.Count; i++)
						{
							DebtorInvoice inv = pDebtor.DebtorInvoices[i];
							// Tracks whether this invoice's own row has been written yet. Its
							// payments and expenses share the flag, so the invoice row appears
							// once, above whichever allocated transaction comes first.
							bool vInvDone = false;

							if (pDebtor.DebtorPayments != null)
							{
								//then process all payments
								for (int j = 0; j < pDebtor.DebtorPayments.Count; j++)
								{
									DebtorTrans pay = pDebtor.DebtorPayments[j];

									decimal vAllocatedAmount = 0;

									if (pDebtor.PaymentAllocations != null)
									{
										//check if transaction is already allocated
										for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
										{
											// Only allocations from this payment to this
											// particular invoice count here, unlike the earlier
											// checks that matched on the transaction alone.
											if (pDebtor.PaymentAllocations[k].mTransactionID == pay.mTransactionID
											&& inv.mInvoiceID == pDebtor.PaymentAllocations[k].mInvoiceID)
											{
												vAllocatedAmount = vAllocatedAmount + pDebtor.PaymentAllocations[k].mAmount;
											}
										}
									}

									//ignore if no allocation
									if (vAllocatedAmount != 0)
									{
										if (!mayNotShow(pay.mDate, pStartDate, pEndDate, pStatementType))
										{
											// One heading covers both payments and expenses,
											// because the flag is not reset between the two loops
											// for an invoice, nor between invoices.
											if (vAlreadyDidIt == false)
											{
												vAlreadyDidIt = true;
												vOut = vOut + "<tr>";
												vOut = vOut + getTableData("Invoices with allocated Payments or Expenses", true, "left", 1);
												vOut = vOut + "</tr>";
											}

											if (!vProcessed.Contains(inv.mInvoiceID))
											{
												vProcessed.Add(inv.mInvoiceID);
											}

											if (vInvDone == false)
											{
												vInvDone = true;

												vOut = vOut + "<tr>";
												vOut = vOut + getTableData((inv.mDate != SqlDateTime.MinValue.Value) ? inv.mDate.ToString("dd-MMM-yy") : "", true, "left", 1);
												vOut = vOut + getTableData(inv.mInvoiceID.ToString(), true, "center", 1);
												vOut = vOut + getTableData(inv.mDescription + ((string.IsNullOrEmpty(inv.mVoucher) == false) ? " (" + inv.mVoucher + ")" : ""), true, "left", 1);

												if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
												{
													vOut = vOut + getTableData(getExchangeValue(inv.mTotal), true, "right", 1);
												}
												else
												{
													vOut = vOut + getTableData(inv.mTotal.CurrenceyFormat(), true, "right", 1);
												}
												// The cumulative column is left empty and no
												// days-old cell is written for rows in this section.
												vOut = vOut + getTableData("", true, "right", 1);
												vOut = vOut + "</tr>";
											}

											vOut = vOut + "<tr>";
											vOut = vOut + getTableData((pay.mDate != SqlDateTime.MinValue.Value) ? pay.mDate.ToString("dd-MMM-yy") : "", true, "left", 1);
											vOut = vOut + getTableData("", true, "center", 1);
											vOut = vOut + getTableData(pay.mDescription, true, "left", 1);

											if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
											{
												// The payment row shows its full amount; the
												// allocation rows below show how that amount was
												// split.
												vOut = vOut + getTableData(getExchangeValue(pay.mAmount), true, "right", 1);
											}
											else
											{
												vOut = vOut + getTableData(pay.mAmount.CurrenceyFormat(), true, "right", 1);
											}
											vOut = vOut + getTableData("", true, "right", 1);
											vOut = vOut + "</tr>";

											//now add the allocation
											if (pDebtor.PaymentAllocations != null)
											{
												// Each matching allocation gets its own row with its
												// sign flipped, so an allocation of 300 shows as
												// -300.
												for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
												{
													DebtorTrans alloc = pDebtor.PaymentAllocations[k];

													if (alloc.mTransactionID == pay.mTransactionID && inv.mInvoiceID == alloc.mInvoiceID)
													{
														vOut = vOut + "<tr>";
														vOut = vOut + getTableData("", true, "left", 1);
														vOut = vOut + getTableData("", true, "center", 1);
														vOut = vOut + getTableData("Allocated to Invoice " + alloc.mInvoiceID.ToString(), true, "left", 1);

														if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
														{
															vOut = vOut + getTableData(getExchangeValue(alloc.mAmount * -1), true, "right", 1);
														}
														else
														{
															vOut = vOut + getTableData((alloc.mAmount * -1).CurrenceyFormat(), true, "right", 1);
														}
														vOut = vOut + getTableData("", true, "right", 1);
														vOut = vOut + "</tr>";
													}
												}
											}
										}
									}
								}
							}

							if (pDebtor.DebtorExpenses != null)
							{
								//then process all expenses
								for (int j = 0; j < pDebtor.DebtorExpenses.Count; j++)
								{
									DebtorTrans exp = pDebtor.DebtorExpenses[j];

									decimal vAllocatedAmount = 0;

									if (pDebtor.PaymentAllocations != null)
									{
										//check if transaction is already allocated
										for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
										{
											if (pDebtor.PaymentAllocations[k].mTransactionID == exp.mTransactionID
											&& inv.mInvoiceID == pDebtor.PaymentAllocations[k].mInvoiceID)
											{
												vAllocatedAmount = vAllocatedAmount + pDebtor.PaymentAllocations[k].mAmount;
											}
										}
									}

									//ignore if no allocation
									if (vAllocatedAmount != 0)
									{
										// The date filter uses the expense's date, so an expense
										// outside the statement range hides both its row and its
										// allocation rows under this invoice.
										if (!mayNotShow(exp.mDate, pStartDate, pEndDate, pStatementType))
										{
											if (vAlreadyDidIt == false)
											{
												vAlreadyDidIt = true;
												vOut = vOut + "<tr>";
												vOut = vOut + getTableData("Invoices with allocated Payments or Expenses", true, "left", 1);
												vOut = vOut + "</tr>";
											}

											if (!vProcessed.Contains(inv.mInvoiceID))
											{
												vProcessed.Add(inv.mInvoiceID);
											}

											if (vInvDone == false)
											{
												vInvDone = true;

												vOut = vOut + "<tr>";
												vOut = vOut + getTableData((inv.mDate != SqlDateTime.MinValue.Value) ? inv.mDate.ToString("dd-MMM-yy") : "", true, "left", 1);
												vOut = vOut + getTableData(inv.mInvoiceID.ToString(), true, "center", 1);
												vOut = vOut + getTableData(inv.mDescription + ((string.IsNullOrEmpty(inv.mVoucher) == false) ? " (" + inv.mVoucher + ")" : ""), true, "left", 1);

												if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
												{
													vOut = vOut + getTableData(getExchangeValue(inv.mTotal), true, "right", 1);
												}
												else
												{
													vOut = vOut + getTableData(inv.mTotal.CurrenceyFormat(), true, "right", 1);
												}

												vOut = vOut + getTableData("", true, "right", 1);
												vOut = vOut + "</tr>";
											}

											vOut = vOut + "<tr>";
											vOut = vOut + getTableData((exp.mDate != SqlDateTime.MinValue.Value) ? exp.mDate.ToString("dd-MMM-yy") : "", true, "left", 1);
											vOut = vOut + getTableData("", true, "center", 1);
											vOut = vOut + getTableData(exp.mDescription, true, "left", 1);

											if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
											{
												vOut = vOut + getTableData(getExchangeValue(exp.mAmount), true, "right", 1);
											}
											else
											{
												vOut = vOut + getTableData(exp.mAmount.CurrenceyFormat(), true, "right", 1);
											}
											vOut = vOut + getTableData("", true, "right", 1);
											vOut = vOut + "</tr>";

											//now add the allocation
											if (pDebtor.PaymentAllocations != null)
											{
												for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
												{
													DebtorTrans alloc = pDebtor.PaymentAllocations[k];

													if (alloc.mTransactionID == exp.mTransactionID && inv.mInvoiceID == alloc.mInvoiceID)
													{
														vOut = vOut + "<tr>";
														vOut = vOut + getTableData("", true, "left", 1);
														vOut = vOut + getTableData("", true, "center", 1);
														vOut = vOut + getTableData("Allocated to Invoice " + alloc.mInvoiceID.ToString(), true, "left", 1);

														if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
														{
															vOut = vOut + getTableData(getExchangeValue(alloc.mAmount * -1), true, "right", 1);
														}
														else
														{
															vOut = vOut + getTableData((alloc.mAmount * -1).CurrenceyFormat(), true, "right", 1);
														}
														vOut = vOut + getTableData("", true, "right", 1);
														vOut = vOut + "</tr>";
													}
												}
											}
										}
									}
								}
							}
						}
					}

					// Reset so the commission heading depends only on the commission rows.
					vAlreadyDidIt = false;

					if (pDebtor.DebtorCommisionsPaid != null)
					{
						// paid transactions

						for (int j = 0; j < pDebtor.DebtorCommisionsPaid.Count; j++)
						{
							var comPaid = pDebtor.DebtorCommisionsPaid[j];
							// Only paid commissions are listed. The date filter uses mDatePaid,
							// while the row displays mDate.
							if (comPaid.mIsPaid)
							{
								if (!mayNotShow(comPaid.mDatePaid, pStartDate, pEndDate, pStatementType))
								{
									if (vAlreadyDidIt == false)
									{
										vAlreadyDidIt = true;
										vOut = vOut + "<tr>";
										vOut = vOut + getTableData("Commission Transactions Paid", true, "left", 1);
										vOut = vOut + "</tr>";
									}

									vOut = vOut + "<tr>";
									vOut = vOut + getTableData((comPaid.mDate != SqlDateTime.MinValue.Value) ? comPaid.mDate.ToString("dd-MMM-yy") : "", true, "left", 1);
									vOut = vOut + getTableData("", true, "center", 1);
									vOut = vOut + getTableData(comPaid.mDescription, true, "left", 1);

									if (mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
									{
										vOut = vOut + getTableData(getExchangeValue(comPaid.mAmount), true, "right", 1);
									}
									else
									{
										vOut = vOut + getTableData(comPaid.mAmount.CurrenceyFormat(), true, "right", 1);
									}
									// Leaves the cumulative column empty for commission rows.
									vOut = vOut + getTableData("", true, "left", 1);
									vOut = vOut + "</tr>";
								}
							}
						}
					}
				}

				//table closure
				vOut += "</tbody>";
				vOut = vOut + "</table>";
			}

			return vOut;
		}

		/// <summary>
		/// Hides a row only on WithOutstandingBalances statements when the amount is zero after
		/// rounding to two decimals. For example, 0.004 becomes 0.00 and is hidden, and 0.006
		/// becomes 0.01 and is shown. decimal.Round rounds a midpoint to the even digit, so 0.005
		/// also becomes 0.00 and is hidden.
		/// </summary>
		private bool mayNotShow(decimal pAmount, StatementType pStatementType)
		{
			if (pStatementType == StatementType.WithOutstandingBalances)
			{
				if (decimal.Round(pAmount, 2) == 0) return true;
			}
			return false;
		}

		/// <summary>
		/// Standard statements keep only dates inside the requested range. WithOutstandingBalances
		/// statements drop future-dated rows. Every other statement type shows every date.
		/// </summary>
		public bool mayNotShow(DateTime pDate, DateTime pStartDate, DateTime pEndDate, StatementType pStatementType)
		{
			if (pStatementType == StatementType.Standard)
			{
				// Only the calendar date is compared, so both the start date and the end date are
				// included whatever their time of day.
				if (pDate.Date > pEndDate.Date || pDate.Date < pStartDate.Date) return true;
			}
			else if (pStatementType == StatementType.WithOutstandingBalances)
			{
				// The row date is truncated to its day, but the current date is compared exactly
				// as Methods.GetCurrentDate returns it.
				if (pDate.Date > Methods.GetCurrentDate()) return true;
			}

			return false;
		}


		/// <summary>
		/// The venue ID and the current time as HHmmss are joined with no separator. Type "Inv",
		/// folio 123, venue 5 at 14:03:07 gives "Inv - Folio 123 - 5140307", and without a
		/// reservation it gives "Inv - 5140307".
		/// </summary>
		private string getReference(string pType, int pReservationID)
		{
			if (pReservationID > 0)
			{
				return pType + " - Folio " + pReservationID.ToString() + " - " + mActiveVenue.VenueID.ToString() + Methods.GetCurrentDate().ToString("HHmmss");
			}
			else
			{
				return pType + " - " + mActiveVenue.VenueID.ToString() + Methods.GetCurrentDate().ToString("HHmmss");
			}
		}

		/// <summary>
		/// Wraps a value in one td cell with top alignment, word wrapping and the requested text
		/// alignment, lower-cased. The value is inserted into the markup exactly as given.
		/// </summary>
		private string getTableData(string pValue, bool pShowBorder, string pAlign, int colspan = 1)
		{
			return "<td colspan=\"" + colspan.ToString() + "\" style=\"" +
				"vertical-align:top; font-family: Arial, Helvetica, sans-serif; word-wrap: break-all; white-space: normal; text-align:" + pAlign.ToLower() + ";\">" + pValue + "</td>";
		}

		/// <summary>
		/// Builds the same cell as getTableData, but spans two columns unless another colspan is
		/// passed.
		/// </summary>
		private string getTableData2(string pValue, bool pShowBorder, string pAlign, int colspan = 2)
		{
			return "<td colspan=\"" + colspan.ToString() + "\" style=\"" +
				"vertical-align:top; font-family: Arial, Helvetica, sans-serif; word-wrap: break-all; white-space: normal; text-align:" + pAlign.ToLower() + ";\">" + pValue + "</td>";
		}

		/// <summary>
		/// Sets mShowLocalRates, mShowForeignRates and, when foreign currency is active,
		/// mResCurrencyInfo. getStatementTransactions2 and the other renderers read these fields.
		/// </summary>
		private async Task setCurrencyDisplay(int pPaymentTypeID, HTMLDocType pHTMLDocType, SdhReservationModel pRes = null, int pAccountID = -1)
		{
			int vCurrNum = -1;
			// Both kinds of rates are shown by default; the reservation settings and currency
			// restriction below can narrow this.
			mShowLocalRates = true;
			mShowForeignRates = true;

            if (pRes != null)
            {
                // Local rates are hidden only when foreign currency is active and the reservation
                // asks to leave local prices out.
                mShowLocalRates = !mActiveVenue.ActivateForeignCurrency || !pRes.ExcludeLocalPricePDF;
                mShowForeignRates = !pRes.ExcludeForeignPricePDF;
            }

            if (mActiveVenue.ActivateForeignCurrency)
			{
				// Invoice and folio documents use the quote exchange information, and all other
				// document types use the general one. Without a reservation, -1 is passed as the
				// reservation ID.
				switch (pHTMLDocType)
				{
                    case HTMLDocType.Invoice:
                    case HTMLDocType.Invoicefolio:
                    case HTMLDocType.InvoiceA4:
                    case HTMLDocType.InvoicefolioA4:
                    case HTMLDocType.ReservationFolio:
						mResCurrencyInfo = await ApplyExchangeRate.GetQuoteExchangeCurrencyInfo(pRes != null ? pRes.ReservationID : -1);
						break;

					default:
						mResCurrencyInfo = await ApplyExchangeRate.GetExchangeCurrencyInfo(pRes != null ? pRes.ReservationID : -1);
						break;
				}

				//currency restriction processing
				if (mActiveVenue.EnforceCurrencyRestriction)
				{
					//this means currency resolution is via payment type
					if (pPaymentTypeID > 0)
					{
						SdlPaymentTypeModel vPT;

						// Looks the payment type up in the cached list. An unknown ID leaves
						// vCurrNum at -1, so the account lookup below still gets a chance.
						vPT = GarletorCache.PaymentTypes.FirstOrDefault(pt => pt.PaymentTypeID == pPaymentTypeID);
						if (vPT != null)
						{
							if (vPT.CurrencyNumber > 0 && vPT.CurrencyNumber != mActiveVenue.CurrencyNumber)
							{
								vCurrNum = vPT.CurrencyNumber;
							}
							else
							{
								vCurrNum = mActiveVenue.CurrencyNumber;
							}
						}
					}

					//if not resolved currency by payment type then do it by account
					if (vCurrNum <= 0 && pAccountID > 0)
					{
						SdlAccountModel vAcc = await GarletorAccount.Load(pAccountID);
						if (vAcc != null)
						{
							//cross currency account
							if (vAcc.CurrencyNumber > 0 && vAcc.CurrencyNumber != mActiveVenue.CurrencyNumber)
							{
								vCurrNum = vAcc.CurrencyNumber;
							}
							else
							{
								vCurrNum = mActiveVenue.CurrencyNumber;
							}
						}
					}

					//if we have the currency now then work out
					if (vCurrNum > 0)
					{
						SdhCurrencyModel vSdhCurr = SdhCurrency.GetCurrency(mActiveVenue.ForeignCurrencyID);
						// When the venue's foreign currency cannot be found, the flags keep the
						// values set earlier from the reservation.
						if (vSdhCurr != null)
						{
							mShowForeignRates = mActiveVenue.ActivateForeignCurrency
												&& vCurrNum == vSdhCurr.CurrencyNumber;
							mShowLocalRates = !mShowForeignRates;
						}
					}
				}
			}
		}

	}
}
