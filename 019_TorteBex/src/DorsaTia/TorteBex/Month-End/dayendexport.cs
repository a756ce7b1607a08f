/*
 * Builds an accounting summary export for one reconciliation ID. CreateAsync loads the report data
 * and its summary rows. doExportMonthEnd first expands every row whose Debtor starts with "+",
 * then writes all rows into a ClosedXML sheet and converts it to a ReportModel. expandALL hands
 * one "+" row at a time to printReport, which rebuilds the whole row list with that row turned to
 * "-" and its detail rows placed right after it. Detail rows come from the report's transactions
 * or, for the "Suppliers" GL code, from per-supplier GRV invoice totals. mItems is the shared list
 * each expansion replaces; mReportData supplies the transactions, invoices, debtor and close date
 * used throughout.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using System.Text.RegularExpressions;

namespace TorteBex.Month_End
{
	/// <summary>
	/// The constructor is private, so instances come only from CreateAsync, which loads the data
	/// the export methods read.
	/// </summary>
	public class ExportSelected
	{
		/// <summary>
		/// Picks the data query in CreateAsync, the sheet title, and whether the Comparison-only
		/// filters below apply.
		/// </summary>
		private ReportAccountingType mAccountingType;
		/// <summary>
		/// Source of the transactions, GRV invoices, debtor name and close date used by the
		/// expansion and export code.
		/// </summary>
		private AccountingExportStruct mReportData;
		/// <summary>
		/// Sheet built by doExportMonthEnd; it stays null until that method runs.
		/// </summary>
		private ClosedXML excelview;
		/// <summary>
		/// Current flat list of summary and detail rows in display order; expandALL replaces it
		/// after every expansion step.
		/// </summary>
		private List<AccountingSummaryExportRow> mItems;
		/// <summary>
		/// Reconciliation ID, used as the month-end ID when filtering transactions and in the
		/// report title.
		/// </summary>
		private int mReconID;

		private ExportSelected(int pID, ReportAccountingType pReportAccountingType, AccountingExportStruct pReportData, List<AccountingSummaryExportRow> pItems)
		{
			mReconID = pID;
			mAccountingType = pReportAccountingType;
			mReportData = pReportData;
			mItems = pItems;
		}

		// create instance asynchronously
		public static async Task<ExportSelected> CreateAsync(int pID, ReportAccountingType pReportAccountingType)
		{
			AccountingExportStruct reportData;
			AccountingSummaryExportModel model;
			var reportType = pReportAccountingType;
			// Only StartMonthEnd and EndMonthEnd are accepted; any other value throws
			// ArgumentOutOfRangeException before any data is loaded.
			switch (reportType)
			{
				case ReportAccountingType.StartMonthEnd:
				case ReportAccountingType.EndMonthEnd:
					reportData = await BelraBex.GarletorMonthEnds.GetAcountingSummaryData(pReportAccountingType, pID);
					// Only the Rows of this model are kept; they become mItems.
					model = BelraBex.DayEndAnalysisClass.AccountingSummaryExportPrintReport(reportData, pID, pReportAccountingType, false);
					break;
				default:
					{
						throw new ArgumentOutOfRangeException("pReportAccountingType");
					}
			}

			return new ExportSelected(pID, pReportAccountingType, reportData, model.Rows);
		}

		/// <summary>
		/// Returns a ReportModel holding one header row plus one sheet row per item in mItems,
		/// after every row has been expanded.
		/// </summary>
		public ReportModel doExportMonthEnd()
		{
			bool rebind = true;
			try
			{
				// Expansion must come first, so the sheet receives the detail rows and not only
				// the summary rows.
				expandALL(rebind, mReconID);

				// The sheet name is the close date as ddMMyyyy, then "Sales", then the close time
				// as HHmmss, each part zero-padded to two digits by alterDate.
				var tday = alterDate(mReportData.Balances.CloseDate.Day);
				var tMonth = alterDate(mReportData.Balances.CloseDate.Month);
				var tYear = mReportData.Balances.CloseDate.Year.ToString();
				var fMonthEnd = tday + tMonth + tYear;

				var tHour = alterDate(mReportData.Balances.CloseDate.Hour);
				var tMin = alterDate(mReportData.Balances.CloseDate.Minute);
				var tSec = alterDate(mReportData.Balances.CloseDate.Second);
				var tTime = tHour + tMin + tSec;

				excelview = new ClosedXML(fMonthEnd.Trim() + "Sales" + tTime.Trim());
				var rowX = 1;
				var groupStart = -1;
				var colY = 1;


				// Row 1 holds the twelve column headings; each data row below writes its fields in
				// this same column order.
				excelview.setCellValue(rowX, colY, "Debtor");
				excelview.setColWidth(colY, 12);
				colY++;
				excelview.setCellValue(rowX, colY, "GL Code");
				excelview.setColWidth(colY, 7);
				colY++;
				excelview.setCellValue(rowX, colY, "GL Description");
				excelview.setColWidth(colY, 11);
				colY++;
				excelview.setCellValue(rowX, colY, "Folio");
				excelview.setColWidth(colY, 4);
				colY++;
				excelview.setCellValue(rowX, colY, "Effective Date");
				excelview.setColWidth(colY, 11);
				colY++;
				excelview.setCellValue(rowX, colY, "Bank Date");
				excelview.setColWidth(colY, 8);
				colY++;
				excelview.setCellValue(rowX, colY, "Capture Date");
				excelview.setColWidth(colY, 10);
				colY++;
				excelview.setCellValue(rowX, colY, "Excl. Tax");
				excelview.setColWidth(colY, 8);
				colY++;
				excelview.setCellValue(rowX, colY, "Tax");
				excelview.setColWidth(colY, 8);
				colY++;
				excelview.setCellValue(rowX, colY, "Incl. Tax");
				excelview.setColWidth(colY, 8);
				colY++;
				excelview.setCellValue(rowX, colY, "Tax %");
				excelview.setColWidth(colY, 5);
				colY++;
				excelview.setCellValue(rowX, colY, "Total Credit");
				excelview.setColWidth(colY, 10);

				// Data rows start at row 2. tag remembers the header row of the group that is
				// currently open.
				rowX++;
				TagStruct tag = new TagStruct();
				for (var i = 0; i < mItems.Count; i++)
				{
					colY = 1;
					// A group is closed when the GL code of the row's tag differs from the open
					// header's. Example: a header on row 2 opens a group at row 3, details fill
					// rows 3 and 4, and a row 5 with another GL code groups rows 3 to 4.
					if (groupStart > 0 && !string.IsNullOrEmpty(tag.GLCode))
					{
						if (mItems[i].Tag.GLCode != tag.GLCode)
						{
							excelview.group(groupStart, rowX - 1);
							groupStart = -1;
							// The tag is reset so this check does not run again until the next
							// header row sets it.
							tag = new TagStruct();
						}
					}

					if (mItems[i].Debtor != null)
					{
						if (!string.IsNullOrEmpty(mItems[i].Debtor))
						{
							// A Debtor starting with "-" marks an expanded header. Any group still
							// open ends on the row above it, and the header is shown in bold.
							if (mItems[i].Debtor.StartsWith("-"))
							{
								if (groupStart > 0)
								{
									excelview.group(groupStart, rowX - 1);
								}
								// The group begins one row below the header, so the bold header
								// stays visible outside the grouped rows.
								groupStart = rowX + 1;
								tag = mItems[i].Tag;
								excelview.setRowFontBold(rowX);
							}
						}
					}



					if (mItems[i].Debtor != null)
					{
						var debtor = mItems[i].Debtor;
						// The "-" marker is removed from the displayed debtor, and the rest is
						// trimmed.
						if (!string.IsNullOrEmpty(debtor) && debtor.StartsWith("-"))
						{
							excelview.setCellValue(rowX, colY, debtor.Substring(1).Trim());
						}
						else
						{
							excelview.setCellValue(rowX, colY, debtor);
						}
					}
					// colY moves on even when a field is null, so a missing value leaves its cell
					// empty without shifting later columns.
					colY++;
					if (mItems[i].GLCode != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].GLCode);
					}
					colY++;
					if (mItems[i].GLDescription != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].GLDescription);
					}
					colY++;
					if (mItems[i].Folio != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].Folio);
					}
					colY++;
					if (mItems[i].EffectiveDate != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].EffectiveDate);
					}
					colY++;
					if (mItems[i].BankDate != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].BankDate);
					}
					colY++;
					if (mItems[i].CaptureDate != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].CaptureDate);
					}
					colY++;
					if (mItems[i].ExclTax != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].ExclTax);
					}
					colY++;
					if (mItems[i].Tax != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].Tax);
					}
					colY++;
					if (mItems[i].InclTax != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].InclTax);
					}
					colY++;
					if (mItems[i].TaxPercentage != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].TaxPercentage);
					}
					colY++;
					if (mItems[i].TotalCredit != null)
					{
						excelview.setCellValue(rowX, colY, mItems[i].TotalCredit);
					}
					rowX++;
				}
			}
			catch (Exception ex)
			{
				// Rewraps any failure in a plain Exception with the same message and the original
				// as InnerException.
				throw new Exception(ex.Message, ex);
			}

			List<string> details = new List<string>();
			var title = "";

			// The title depends on the accounting type; for any other type it stays empty.
			switch (mAccountingType)
			{
				case ReportAccountingType.StartMonthEnd:
					title = "Month-end #" + mReconID.ToString();
					break;
				case ReportAccountingType.EndMonthEnd:
					title = "Day-end #" + mReconID.ToString();
					break;
			}

			// The close date is passed as both date arguments. The two lists passed here are
			// empty.
			return ReportConverter.Converter.ConvertFromExcel(excelview, title, new List<string>(), details, mReportData.Balances.CloseDate.Date, mReportData.Balances.CloseDate.Date, false);
		}

		/// <summary>
		/// Repeats passes over mItems: each pass finds the first row that still needs work,
		/// rebuilds the list through printReport, and starts over. The loop ends only when a full
		/// pass finds no matching row, so each printReport call must change or drop the prefix of
		/// the row it was given.
		/// </summary>
		private void expandALL(bool pExpand, int pMonthEndID)
		{
			bool rebind = true;
			List<AccountingSummaryExportRow> results = new List<AccountingSummaryExportRow>();


			while (rebind)
			{
				rebind = false;
				for (var i = 0; i < mItems.Count; i++)
				{
					if (mItems[i].Debtor != null)
					{
						// Since && binds tighter than ||, this reads as (expand and "+") or
						// (collapse and "-").
						if (pExpand && mItems[i].Debtor.StartsWith("+") || !pExpand && mItems[i].Debtor.StartsWith("-"))
						{
							rebind = true;
							printReport(mItems[i], out results, pMonthEndID);
							// The rebuilt list is deep-copied into mItems. Then the scan restarts
							// at index 0, because the indices of the old list no longer apply.
							mItems = BelraBex.GarletorCache.DeepCopy<List<AccountingSummaryExportRow>>(results);
							results.Clear();
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Pads a number to at least two digits: 5 becomes "05" and 12 stays "12".
		/// </summary>
		private string alterDate(int pDte)
		{
			string returnDte = "";
			if (pDte < 10)
			{
				returnDte = "0" + pDte.ToString();
			}
			else
			{
				returnDte = pDte.ToString();
			}
			return returnDte;
		}

		/// <summary>
		/// Builds in pItems a new copy of mItems in which pItem is expanded. Each row is kept,
		/// copied with a changed prefix, replaced by generated detail rows, or left out. The result
		/// depends on whether the row belongs to the same group as pItem according to
		/// expandLineItem.
		/// </summary>
		private void printReport(AccountingSummaryExportRow pItem, out List<AccountingSummaryExportRow> pItems, int pMonthEndID)
		{
			string transID = string.Empty;
			pItems = new List<AccountingSummaryExportRow>();

			try
			{
				var itemTag = pItem.Tag;
				TagStruct tag = new TagStruct();

				foreach (var r in mItems)
				{
					TagStruct rowTag = r.Tag;
					// The row's tag fills expandLineItem's itemTag parameter, and the selected
					// item's tag fills its tag parameter.
					if (expandLineItem(pItem, r, rowTag, itemTag))
					{
						// A matching "+" row with the same GL code becomes the "-" header. Its
						// detail rows are then generated right after it, so they follow it in list
						// order.
						if (r.Debtor != null && r.Debtor.StartsWith("+") && r.GLCode == pItem.GLCode)
						{

							AccountingSummaryExportRow newR = BelraBex.GarletorCache.DeepCopy<AccountingSummaryExportRow>(r);

							// Replace changes every "+" in the string, not only the leading one.
							newR.Debtor = newR.Debtor.Replace("+", "-");

							pItems.Add(newR);
							// For GL codes other than "Suppliers", detail rows come from the
							// transactions. The supplier breakdown runs only when this row's
							// Debtor is exactly the selected item's.
							if (itemTag.GLCode != "Suppliers")
							{
								if (mReportData.Transactions != null && mReportData.Transactions.Count > 0)
								{
									for (int i = 0; i < mReportData.Transactions.Count; i++)
									{
										if (mAccountingType != ReportAccountingType.Comparison)
										{
											// Outside Comparison mode, a transaction counts only
											// if it belongs to this month-end or is a reversal;
											// the same filter appears in isSales, isExpense and
											// getBalances.
											if (mReportData.Transactions[i].ReconID != pMonthEndID && !mReportData.Transactions[i].IsReversal)
											{
												continue;
											}
										}

										if (mReportData.Transactions[i].GLCode == itemTag.GLCode)
										{
											// Only the transaction's GL code chooses the header
											// here. The branches below split payments, expenses
											// and other transactions by their type IDs.
											if (mReportData.Transactions[i].InvoiceID > 0 && mAccountingType == ReportAccountingType.Comparison)
											{
												continue;
											}

											if (mReportData.Transactions[i].PaymentTypeID > 0)
											{
												// Payments go under a deposit header when their
												// effective date is after the close date, and under
												// a non-deposit header when it is on or before it.
												if (itemTag.IsPayment && ((itemTag.IsDeposit && mReportData.Balances.CloseDate < mReportData.Transactions[i].EffectiveDate.Date) || (!itemTag.IsDeposit && mReportData.Balances.CloseDate >= mReportData.Transactions[i].EffectiveDate.Date)))
												{
													// Under a payment-made header, only transactions
													// with PaymentTypeID 20 and no invoice are kept;
													// under any other payment header, exactly those
													// transactions are skipped.
													if (itemTag.IsPaymentMade)
													{
														if (mReportData.Transactions[i].InvoiceID > 0 || mReportData.Transactions[i].PaymentTypeID != 20)
														{
															continue;
														}
													}
													else if (mReportData.Transactions[i].PaymentTypeID == 20 && mReportData.Transactions[i].InvoiceID <= 0)
													{
														continue;
													}

													decimal balance = mReportData.Transactions[i].Amount;
													if (mAccountingType == ReportAccountingType.Comparison)
													{
														if (mReportData.Transactions[i].AdjustNegativeAmount)
														{
															balance = balance * -1;
														}
													}

													transID = string.Empty;

													if (mReportData.Transactions[i].ReservationID > 0)
													{
														transID = mReportData.Transactions[i].ReservationID.ToString();
													}


													// Deposit rows show the venue's PastelGLDepositCode
													// in the Debtor column when one is set; other rows
													// show the report's debtor.
													string sGLCode = mReportData.Balances.Debtor;
													if (itemTag.IsDeposit)
													{
														if (!string.IsNullOrEmpty(BelraBex.GarletorCache.ActiveVenue.PastelGLDepositCode))
														{
															sGLCode = BelraBex.GarletorCache.ActiveVenue.PastelGLDepositCode;
														}
													}

													// Payment detail rows put the amount only in Total
													// Credit and leave the tax columns empty. The Folio
													// is the reservation ID when it is positive.
													AccountingSummaryExportRow newRow = new AccountingSummaryExportRow();

													tag = new TagStruct
													{
														GLCode = itemTag.GLCode,
														TransactionID = mReportData.Transactions[i].TransactionID,
														ReservationID = mReportData.Transactions[i].ReservationID,
														AccountID = mReportData.Transactions[i].AccountID,
														IsPayment = true,
														IsDeposit = mReportData.Balances.CloseDate < mReportData.Transactions[i].EffectiveDate,
														IsPaymentMade = itemTag.IsPaymentMade,
														IsInvoiced = itemTag.IsInvoiced,
													};




													newRow.Tag = tag;
													// The two leading spaces make sure no detail row
													// starts with "+" or "-", so expandALL and the
													// grouping code never treat it as a header.
													newRow.Debtor = "  " + sGLCode;

													newRow.GLCode = mReportData.Transactions[i].GLCode.ToString();
													newRow.GLDescription = mReportData.Transactions[i].Description.ToString();
													newRow.Folio = transID;
													newRow.EffectiveDate = mReportData.Transactions[i].EffectiveDate.ToShortDateString();
													newRow.BankDate = mReportData.Transactions[i].BankDate.ToShortDateString();
													newRow.CaptureDate = mReportData.Transactions[i].CreatedDate.ToShortDateString();
													newRow.ExclTax = string.Empty;
													newRow.Tax = string.Empty;
													newRow.InclTax = string.Empty;
													newRow.TaxPercentage = string.Empty;
													newRow.TotalCredit = balance.ToString("0.00");

													pItems.Add(newRow);
												}
											}
											else if (mReportData.Transactions[i].ExpenseTypeID > 0)
											{
												// An expense transaction is listed only when its
												// isSales and isExpense results equal the header's
												// section flags.
												if (itemTag.IsSalesSection == isSales(mReportData.Transactions[i], pMonthEndID) && itemTag.IsExpenseSection == isExpense(mReportData.Transactions[i], pMonthEndID))
												{
													if (mAccountingType == ReportAccountingType.Comparison && itemTag.ExcludeOthers != mReportData.Transactions[i].ExcludeFromOthers)
													{
														continue;
													}

													transID = string.Empty;

													if (mReportData.Transactions[i].ReservationID > 0)
													{
														transID = mReportData.Transactions[i].ReservationID.ToString();
													}

													// When the selected item has no tax percentage, all
													// matching expenses are listed with only the
													// inclusive amount filled in.
													if (pItem.TaxPercentage == null || string.IsNullOrEmpty(pItem.TaxPercentage))
													{
														decimal balance = mReportData.Transactions[i].Amount;

														if (mAccountingType == ReportAccountingType.Comparison)
														{
															if (mReportData.Transactions[i].AdjustNegativeAmount)
															{
																balance = balance * -1;
															}
														}

														AccountingSummaryExportRow newRow = new AccountingSummaryExportRow();

														tag = new TagStruct
														{
															GLCode = itemTag.GLCode,
															TransactionID = mReportData.Transactions[i].TransactionID,
															ReservationID = mReportData.Transactions[i].ReservationID,
															AccountID = mReportData.Transactions[i].AccountID,
															ExcludeOthers = itemTag.ExcludeOthers,
															IsExpense = itemTag.IsExpense,
															TaxPercentage = mReportData.Transactions[i].TaxPercentage
														};


														newRow.Tag = tag;
														newRow.Debtor = "  " + mReportData.Balances.Debtor;

														newRow.GLCode = mReportData.Transactions[i].GLCode.ToString();
														newRow.GLDescription = mReportData.Transactions[i].Description.ToString();
														newRow.Folio = transID;
														newRow.EffectiveDate = mReportData.Transactions[i].EffectiveDate.ToShortDateString();
														newRow.BankDate = string.Empty;
														newRow.CaptureDate = mReportData.Transactions[i].CreatedDate.ToShortDateString();
														newRow.ExclTax = string.Empty;
														newRow.Tax = string.Empty;
														newRow.InclTax = balance.ToString("0.00");

														pItems.Add(newRow);
													}
													else if (mReportData.Transactions[i].TaxPercentage == itemTag.TaxPercentage)
													{
														decimal balance = mReportData.Transactions[i].Amount;
														decimal taxBalance = mReportData.Transactions[i].TaxAmount;
														if (mAccountingType == ReportAccountingType.Comparison)
														{
															if (mReportData.Transactions[i].AdjustNegativeAmount)
															{
																balance = balance * -1;
																taxBalance = taxBalance * -1;
															}
														}

														AccountingSummaryExportRow newRow = new AccountingSummaryExportRow();

														tag = new TagStruct
														{
															GLCode = itemTag.GLCode,
															TransactionID = mReportData.Transactions[i].TransactionID,
															ReservationID = mReportData.Transactions[i].ReservationID,
															AccountID = mReportData.Transactions[i].AccountID,
															TaxPercentage = mReportData.Transactions[i].TaxPercentage
														};


														newRow.Tag = tag;
														newRow.Debtor = "  " + mReportData.Balances.Debtor;

														newRow.GLCode = mReportData.Transactions[i].GLCode.ToString();
														newRow.GLDescription = mReportData.Transactions[i].Description.ToString();
														newRow.Folio = transID;
														newRow.EffectiveDate = mReportData.Transactions[i].EffectiveDate.ToShortDateString();
														newRow.BankDate = string.Empty;
														newRow.CaptureDate = mReportData.Transactions[i].CreatedDate.ToShortDateString();
														newRow.ExclTax = (balance - taxBalance).ToString("0.00");
														newRow.Tax = taxBalance.ToString("0.00");
														newRow.InclTax = balance.ToString("0.00");
														newRow.TaxPercentage = mReportData.Transactions[i].TaxPercentage.ToString("0.00");

														pItems.Add(newRow);
													}
												}
											}
											else if (mReportData.Transactions[i].TaxPercentage == itemTag.TaxPercentage)
											{
												transID = string.Empty;

												if (mReportData.Transactions[i].ReservationID > 0)
												{
													transID = mReportData.Transactions[i].ReservationID.ToString();
												}

												// not payment, deposit, expense transaction but not deposit
												AccountingSummaryExportRow newRow = new AccountingSummaryExportRow();

												tag = new TagStruct
												{
													GLCode = itemTag.GLCode,
													TransactionID = mReportData.Transactions[i].TransactionID,
													ReservationID = mReportData.Transactions[i].ReservationID,
													AccountID = mReportData.Transactions[i].AccountID,
													TaxPercentage = mReportData.Transactions[i].TaxPercentage
												};


												newRow.Tag = tag;
												newRow.Debtor = "  " + mReportData.Balances.Debtor;

												newRow.GLCode = mReportData.Transactions[i].GLCode.ToString();
												newRow.GLDescription = mReportData.Transactions[i].Description.ToString();
												newRow.Folio = transID;
												newRow.EffectiveDate = mReportData.Transactions[i].EffectiveDate.ToShortDateString();
												newRow.BankDate = string.Empty;
												newRow.CaptureDate = mReportData.Transactions[i].CreatedDate.ToShortDateString();
												newRow.ExclTax = (mReportData.Transactions[i].Amount - mReportData.Transactions[i].TaxAmount).ToString("0.00");
												newRow.Tax = mReportData.Transactions[i].TaxAmount.ToString("0.00");
												newRow.InclTax = mReportData.Transactions[i].Amount.ToString("0.00");
												newRow.TaxPercentage = mReportData.Transactions[i].TaxPercentage.ToString("0.00");

												pItems.Add(newRow);
											}
										}
									}
								}
							}
							else if (pItem.Debtor == r.Debtor)
							{
								// foundNames makes sure each supplier gets at most one row, at its
								// first invoice; getGRVBalances then sums across all of that
								// supplier's invoices.
								List<string> foundNames = new List<string>();
								if (mReportData.GRVInvoices != null && mReportData.GRVInvoices.Count > 0)
								{
									for (int i = 0; i < mReportData.GRVInvoices.Count; i++)
									{
										if (!foundNames.Contains(mReportData.GRVInvoices[i].SupplierName))
										{
											foundNames.Add(mReportData.GRVInvoices[i].SupplierName);
											decimal balance = 0;
											decimal taxBalance = 0;
											// The first phrase found in the selected Debtor
											// decides the sum: "General Expenses" or "C.O.S." use
											// the line-based overload, and "Delivery Fee" or
											// "Discount" use the invoice-total overload. If none
											// is found, the balance stays 0 and no row is added.
											if (pItem.Debtor.Contains("General Expenses"))
											{
												getGRVBalances(true, false, mReportData.GRVInvoices[i].SupplierName, out balance, out taxBalance);
											}
											else if (pItem.Debtor.Contains("C.O.S."))
											{
												getGRVBalances(false, pItem.Debtor.ToUpper().Contains("EXCL"), mReportData.GRVInvoices[i].SupplierName, out balance, out taxBalance);
											}
											else if (pItem.Debtor.Contains("Delivery Fee"))
											{
												balance = getGRVBalances(true, false, mReportData.GRVInvoices[i].SupplierName);
											}
											else if (pItem.Debtor.Contains("Discount"))
											{
												balance = getGRVBalances(false, true, mReportData.GRVInvoices[i].SupplierName);
											}

											// Suppliers whose selected total is zero get no row.
											if (balance != decimal.Zero)
											{
												AccountingSummaryExportRow newRow = new AccountingSummaryExportRow();

												// Supplier rows are tagged with GLCode "Suplliers"
												// and with Parent set to the selected Debtor. The
												// keep/drop checks below compare against this exact
												// string and parent, and each one tries both the "+"
												// and "-" forms.
												itemTag = new TagStruct
												{
													GLCode = "Suplliers",
													SupplierName = mReportData.GRVInvoices[i].SupplierName,
													Parent = pItem.Debtor
												};

												newRow.Tag = itemTag;
												newRow.Debtor = "";
												newRow.GLCode = string.Empty;
												newRow.GLDescription = mReportData.GRVInvoices[i].SupplierName;
												newRow.Folio = string.Empty;
												newRow.EffectiveDate = string.Empty;
												newRow.BankDate = string.Empty;
												newRow.CaptureDate = string.Empty;
												newRow.ExclTax = string.Empty;
												newRow.Tax = taxBalance.ToString("0.00");
												newRow.InclTax = string.Empty;
												newRow.InclTax = string.Empty;
												newRow.TaxPercentage = balance.ToString("0.00");

												pItems.Add(newRow);
											}
										}
									}
								}
							}
						}
						else if ((r.Tag.IsDeposit  || r.Tag.IsPayment || r.Tag.IsExpense) && r.Tag.IsPayment != true && r.Tag.IsExpense != true && (rowTag.GLCode != "Suplliers" || (rowTag.Parent != pItem.Debtor.Replace("-", "+") && rowTag.Parent != pItem.Debtor.Replace("+", "-"))))
						{
							AccountingSummaryExportRow newR = BelraBex.GarletorCache.DeepCopy<AccountingSummaryExportRow>(r);

							if (!string.IsNullOrEmpty(newR.Debtor) && newR.Debtor.StartsWith("-"))
							{
								newR.Debtor = newR.Debtor.Replace("-", "+");
							}

							pItems.Add(newR);
						}
					}
					else
					{
						// Rows outside the matched group that share pItem's GL code and carry a
						// deposit, payment or expense flag are kept only when one of the listed
						// tag differences places them in a separate group.
						if (r.GLCode != null && pItem.GLCode != null && r.GLCode == pItem.GLCode
							&& (r.Tag.IsDeposit || r.Tag.IsPayment || r.Tag.IsExpense))
						{
							if ((itemTag.IsPayment && rowTag.IsPayment && itemTag.IsDeposit != rowTag.IsDeposit) || (mAccountingType == ReportAccountingType.Comparison && itemTag.ExcludeOthers != rowTag.ExcludeOthers) ||
								itemTag.IsPaymentMade != rowTag.IsPaymentMade
								|| (itemTag.IsPaymentMade && itemTag.IsInvoiced != rowTag.IsInvoiced))
							{
								pItems.Add(r);
							}
						}
						else if ((rowTag.GLCode != null && !rowTag.GLCode.Equals("Suplliers")) || (rowTag.Parent != null && rowTag.Parent != pItem.Debtor.Replace("-", "+") && rowTag.Parent != pItem.Debtor.Replace("+", "-")))
						{

							pItems.Add(r);
						}
					}

				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message, ex);
			}
		}

		/// <summary>
		/// Returns true when the row belongs to the same group as the selected item. Each rule
		/// below can only reject the row.
		/// </summary>
		private bool expandLineItem(AccountingSummaryExportRow pItem, AccountingSummaryExportRow pRowItem, TagStruct itemTag, TagStruct tag)
		{
			if (itemTag.GLCode != tag.GLCode)
			{
				return false;
			}

			// These nested tests reduce to one rule: if pItem has a non-empty TaxPercentage, the
			// row is rejected unless its TaxPercentage is the same string. Example: "15.00"
			// against "0.00" returns false. An empty pItem value rejects nothing.
			if ((pItem.TaxPercentage != null && !string.IsNullOrEmpty(pItem.TaxPercentage)) || (pRowItem.TaxPercentage != null && !string.IsNullOrEmpty(pItem.TaxPercentage)))
			{
				if ((pItem.TaxPercentage != null && !string.IsNullOrEmpty(pItem.TaxPercentage)) || (pRowItem.TaxPercentage == null && string.IsNullOrEmpty(pItem.TaxPercentage)) || pRowItem.TaxPercentage != "0.00")
				{
					if ((pItem.TaxPercentage == null && string.IsNullOrEmpty(pItem.TaxPercentage)) || (pRowItem.TaxPercentage == null && string.IsNullOrEmpty(pItem.TaxPercentage)) || pItem.TaxPercentage != pRowItem.TaxPercentage)
					{
						if ((pItem.TaxPercentage == null && string.IsNullOrEmpty(pItem.TaxPercentage)) || (pRowItem.TaxPercentage == null && string.IsNullOrEmpty(pItem.TaxPercentage)) ||
							(!string.IsNullOrEmpty(pItem.TaxPercentage) || pRowItem.TaxPercentage != "0.00"))
						{
							if ((pItem.TaxPercentage == null && string.IsNullOrEmpty(pItem.TaxPercentage)) || (pRowItem.TaxPercentage != null && !string.IsNullOrEmpty(pItem.TaxPercentage) || (!string.IsNullOrEmpty(pItem.TaxPercentage))))
							{
								return false;
							}
						}
					}
				}
			}

			// When the selected item is a payment, deposit and non-deposit rows are kept apart.
			if (tag.IsPayment)
			{
				if (tag.IsDeposit != itemTag.IsDeposit)
				{
					return false;
				}
			}

			// Under "Suppliers", rows match only when their Debtor text is exactly the same.
			if (tag.GLCode == "Suppliers" && pItem.Debtor != pRowItem.Debtor)
			{
				return false;
			}

			if (mAccountingType == ReportAccountingType.Comparison)
			{
				if (tag.ExcludeOthers != itemTag.ExcludeOthers)
				{
					return false;
				}
			}

			// The payment-made flag must always match; the invoiced flag is compared only when
			// both are payment-made.
			if (tag.IsPaymentMade != itemTag.IsPaymentMade)
			{
				return false;
			}

			if (tag.IsPaymentMade)
			{
				if (tag.IsInvoiced != itemTag.IsInvoiced)
				{
					return false;
				}
			}

			// The sales and expense section flags must both match, so a sales header never gathers
			// expense rows.
			if (tag.IsSalesSection != itemTag.IsSalesSection)
			{
				return false;
			}

			if (tag.IsExpenseSection != itemTag.IsExpenseSection)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true only for transactions that pass the month-end filter and are not payments
		/// or levies. Outside Comparison mode every expense is excluded; in Comparison mode only
		/// ExpenseTypeID 26 counts and credit-note GL codes are left out.
		/// </summary>
		private bool isSales(AccountingTransStruct pTran, int pMonthEndID)
		{
			if (mAccountingType != ReportAccountingType.Comparison)
			{
				if (pTran.ReconID != pMonthEndID && !pTran.IsReversal)
				{
                    return false;
				}
			}
            
			if (pTran.PaymentTypeID > 0) // payment
			{
				
				return  false;
			}

			if (mAccountingType == ReportAccountingType.Comparison)
			{
				// With && binding tighter than ||, this is (an expense other than type 26) or a GL
				// code ending in " (Credit Note)".
				if (pTran.ExpenseTypeID > 0 && pTran.ExpenseTypeID != 26 || pTran.GLCode.EndsWith(" (Credit Note)")) // expenses
				{
					return false;
				}
			}

			if (mAccountingType != ReportAccountingType.Comparison && pTran.ExpenseTypeID > 0)
			{
				return false;
			}


			if (pTran.LevyID > 0) // levies
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true only for transactions that pass the month-end filter, have an expense type
		/// and no payment type, and are not ExpenseTypeID 24. Comparison mode adds further
		/// exclusions.
		/// </summary>
		private bool isExpense(AccountingTransStruct pTran, int pMonthEndID)
		{
			if (mAccountingType != ReportAccountingType.Comparison)
			{
				if (pTran.ReconID != pMonthEndID && !pTran.IsReversal)
				{
					return false;
				}
			}

			if (pTran.ExpenseTypeID > 0 && pTran.PaymentTypeID <= 0)
			{
				if (mAccountingType == ReportAccountingType.Comparison)
				{
					if (pTran.GLCode.EndsWith(" (Credit Note)") || pTran.ExpenseTypeID == 26 || !pTran.ExcludeFromOthers || pTran.IsReFund || pTran.ExpenseTypeID == 6)
					{
						return false;
					}
				}
				if (pTran.ExpenseTypeID == 24)
				{
					return false;
				}


				return true;
			}

			return false;
		}

		/// <summary>
		/// Sums Amount and TaxAmount over transactions matching the GL code, invoice ID and tax
		/// percentage exactly, after the month-end filter and the tag's deposit, payment-made and
		/// exclude-others filters. Both totals start at 0, so no match gives 0.
		/// </summary>
		private void getBalances(string pSelectedGLCode, int pInvoiceID, TagStruct pTag, double pTaxPerc, out decimal balance, out decimal taxBalance, int pMonthEndID)
		{
			balance = 0;
			taxBalance = 0;

			try
			{
				if (mReportData.Transactions != null && mReportData.Transactions.Count > 0)
				{
					for (int i = 0; i < mReportData.Transactions.Count; i++)
					{
						if (mAccountingType != ReportAccountingType.Comparison)
						{
							if (mReportData.Transactions[i].ReconID != pMonthEndID && !mReportData.Transactions[i].IsReversal)
							{
								continue;
							}
						}

						if (pSelectedGLCode == mReportData.Transactions[i].GLCode)
						{
							if (pInvoiceID == mReportData.Transactions[i].InvoiceID)
							{
								if (pTaxPerc == mReportData.Transactions[i].TaxPercentage)
								{
									if (pTag.IsPayment)
									{
										// Here the deposit test compares the full timestamps,
										// while printReport compares against the effective date's
										// Date part.
										if (pTag.IsDeposit != (mReportData.Balances.CloseDate < mReportData.Transactions[i].EffectiveDate))
										{
											continue;
										}

										if (mAccountingType == ReportAccountingType.Comparison)
										{
											if (pTag.IsPaymentMade)
											{
												if (mReportData.Transactions[i].PaymentTypeID == 20 && mReportData.Transactions[i].InvoiceID > 0)
												{
													continue;
												}
											}
											else if (mReportData.Transactions[i].PaymentTypeID == 20 && mReportData.Transactions[i].InvoiceID <= 0)
											{
												continue;
											}
										}
									}

									if (pTag.IsExpense)
									{
										if (pTag.ExcludeOthers != mReportData.Transactions[i].ExcludeFromOthers)
										{
											continue;
										}
									}

									balance += mReportData.Transactions[i].Amount;
									taxBalance += mReportData.Transactions[i].TaxAmount;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message, ex);
			}
		}

		/// <summary>
		/// Sums GRV detail lines for one supplier, or for all invoices when pSupplierName is null
		/// or empty. pGeneralExpense picks lines whose product is a general expense. Otherwise
		/// non-general lines are split by pExclTax: zero-tax lines count at their net value, and
		/// taxed lines count at their gross value plus their tax.
		/// </summary>
		private void getGRVBalances(bool pGeneralExpense, bool pExclTax, string pSupplierName, out decimal pBalance, out decimal pTaxBalance)
		{
			decimal n_unitPriceTax = 0;
			decimal n_unitAmount = 0;
			pBalance = 0;
			pTaxBalance = 0;
			try
			{
				if (mReportData.GRVInvoices != null && mReportData.GRVInvoices.Count > 0)
				{
					for (var i = 0; i < mReportData.GRVInvoices.Count; i++)
					{
						if (!string.IsNullOrEmpty(pSupplierName))
						{
							if (pSupplierName != mReportData.GRVInvoices[i].SupplierName)
							{
								continue;
							}
						}

						for (var p = 0; p <= (mReportData.GRVInvoices[i].Details.Count -1); p++)
						{
							decimal unitPrice = mReportData.GRVInvoices[i].Details[p].UnitPrice;
							decimal qty = mReportData.GRVInvoices[i].Details[p].UnitsReceived;
							// Net line value is UnitPrice times received minus returned units,
							// with Discount then added as stored. Example: price 10, 5 received, 1
							// returned and Discount 0 give 40.
							decimal n_TotAmt = unitPrice * (qty - mReportData.GRVInvoices[i].Details[p].UnitsReturned);
							n_unitAmount = n_TotAmt + mReportData.GRVInvoices[i].Details[p].Discount;
							// Gross value is the net value scaled by (100 + TaxPercentage) / 100,
							// and the tax added to pTaxBalance is gross minus net.
							n_unitPriceTax = n_unitAmount * Convert.ToDecimal((100 + mReportData.GRVInvoices[i].Details[p].TaxPercentage) / 100);
							bool isGeneralExpense = BelraBex.SdhProduct.IsGeneralExpense(mReportData.GRVInvoices[i].Details[p].ProductID);
							if (pGeneralExpense & isGeneralExpense)
							{
								pBalance += n_unitPriceTax;
								pTaxBalance += (n_unitPriceTax - n_unitAmount);
							}
							else if (!pGeneralExpense && !isGeneralExpense)
							{
								// In exclusive mode only zero-tax lines count, and pTaxBalance
								// stays 0.
								if (pExclTax)
								{
									if (mReportData.GRVInvoices[i].Details[p].TaxPercentage == 0)
									{
										pBalance += n_unitAmount;
									}
								}
								else
								{
									if (mReportData.GRVInvoices[i].Details[p].TaxPercentage != 0)
									{
										pBalance += n_unitPriceTax;
										pTaxBalance += (n_unitPriceTax - n_unitAmount);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message, ex);
			}
		}

		/// <summary>
		/// Adds up an invoice-level field for one supplier, or for all invoices when the name is
		/// empty. pDeliveryFee takes precedence over pDiscount, and with both false the invoice
		/// Amount is summed.
		/// </summary>
		private decimal getGRVBalances(bool pDeliveryFee, bool pDiscount, string pSupplierName)
		{
			decimal pBalance = 0;
			try
			{
				if (mReportData.GRVInvoices != null && mReportData.GRVInvoices.Count > 0)
				{
					for (var i = 0; i < mReportData.GRVInvoices.Count; i++)
					{

						if (!string.IsNullOrEmpty(pSupplierName))
						{
							if (pSupplierName != mReportData.GRVInvoices[i].SupplierName)
							{
								continue;
							}
						}

						if (pDeliveryFee)
						{
							pBalance += mReportData.GRVInvoices[i].DeliveryFee;
						}
						else if (pDiscount)
						{
							pBalance += mReportData.GRVInvoices[i].Discount;
						}
						else
						{
							pBalance += mReportData.GRVInvoices[i].Amount;
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message, ex);
			}

			return pBalance;
		}
	}
}
