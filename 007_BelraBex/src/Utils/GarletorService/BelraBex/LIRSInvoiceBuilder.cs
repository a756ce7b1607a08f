/*
 * Builds an LIRSInvoiceModel from DataRows of a result set read purely by column position. The
 * DataRow constructor fills the number, date and contact from the first row, then passes that row
 * to AddDataRow. Later rows of the same invoice are added through AddDataRow, which collects items
 * and running totals. IsValid checks that the column-22 amounts of all rows sum to zero, and
 * GetLIRSInvoice works out the tax-excluded amount when it is called.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System.Data;

namespace BelraBex
{
	public class LIRSInvoiceBuilder
	{
		private LIRSInvoiceModel Invoice;
		/// <summary>
		/// This is the sum of column 22 over every row given to AddDataRow, including rows that
		/// produce no item.
		/// </summary>
		private decimal TransactionTotal;

		/// <summary>
		/// Default constructor thats presets the invoicemodel and the items list
		/// </summary>
		public LIRSInvoiceBuilder()
		{
			Invoice = new LIRSInvoiceModel();
			// Only Items is created here; the invoice number and contact stay unset.
			Invoice.Items = new System.Collections.Generic.List<LIRSItem>();
		}

		public LIRSInvoiceBuilder(DataRow pDR)
		{
			Invoice = new LIRSInvoiceModel();
			Invoice.InvoiceNumber = DBUtils.SQLObjectGetId(pDR[0]);
			Invoice.CreatedAt = DBUtils.SQLObjectGetDateTime(pDR[2]);
			// The first contact found wins: columns 4 to 7 when column 3 is not SQLNull, otherwise
			// columns 9 to 12 when column 8 is set, otherwise an empty contact. Email is read
			// before phone in both sets.
			if (DBUtils.SQLObjectGetString(pDR[3]) != DBUtils.SQLNull())
			{
				Invoice.BilledTo = new LIRSContact()
				{
					Name = DBUtils.SQLObjectGetString(pDR[4]),
					Phone = DBUtils.SQLObjectGetString(pDR[6]),
					Email = DBUtils.SQLObjectGetString(pDR[5]),
					Address = DBUtils.SQLObjectGetString(pDR[7]),
				};
			}
			else if (DBUtils.SQLObjectGetString(pDR[8]) != DBUtils.SQLNull())
			{
				Invoice.BilledTo = new LIRSContact()
				{
					Name = DBUtils.SQLObjectGetString(pDR[9]),
					Phone = DBUtils.SQLObjectGetString(pDR[11]),
					Email = DBUtils.SQLObjectGetString(pDR[10]),
					Address = DBUtils.SQLObjectGetString(pDR[12]),
				};
			}
			else
			{
				Invoice.BilledTo = new LIRSContact();
			}
			Invoice.Items = new System.Collections.Generic.List<LIRSItem> { };
			Invoice.AmountTaxExcluded = 0;
			Invoice.AmountTaxIncluded = 0;
			Invoice.TaxAmount = 0;
			Invoice.Discount = 0;
			AddDataRow(pDR);
		}

		/// <summary>
		/// Extract the data of the row and add the items
		/// </summary>
		public void AddDataRow(DataRow pDR)
		{
			LIRSItem invoiceItem = new LIRSItem();
			int packageID = DBUtils.SQLObjectGetId(pDR[24]);
			int itemType = DBUtils.SQLObjectGetId(pDR[25]);
			TransactionTotal += DBUtils.SQLObjectGetDecimal(pDR[22]);
			// Only packageID < 0 decides whether the row becomes an item, since an absolute value
			// is never below zero.
			if (System.Math.Abs(DBUtils.SQLObjectGetDecimal(pDR[22])) >= 0 && packageID < 0)
			{
				// The item's fields come from columns 16 to 18 if set, else from 28 to 30. If both
				// are null, they keep their defaults.
				if (pDR[16] != System.DBNull.Value)
				{
					invoiceItem.ID = DBUtils.SQLObjectGetId(pDR[16]).ToString();
					invoiceItem.Name = DBUtils.SQLObjectGetString(pDR[17]);
					invoiceItem.Description = DBUtils.SQLObjectGetString(pDR[18]);
				}
				else if (pDR[28] != System.DBNull.Value)
				{
					invoiceItem.ID = DBUtils.SQLObjectGetId(pDR[28]).ToString();
					invoiceItem.Name = DBUtils.SQLObjectGetString(pDR[29]);
					invoiceItem.Description = DBUtils.SQLObjectGetString(pDR[30]);
				}
				invoiceItem.Quantity = DBUtils.SQLGetObjectZeroId(pDR[21]);
				invoiceItem.Price = System.Math.Abs(DBUtils.SQLObjectGetDecimal(pDR[22]));
				invoiceItem.TaxAmount = System.Math.Abs(DBUtils.SQLObjectGetDecimal(pDR[23]));
				// For Price 30 and Quantity 3, UnitPrice is 10. A quantity of zero throws
				// DivideByZeroException, because Price is a decimal.
				invoiceItem.UnitPrice = invoiceItem.Price / invoiceItem.Quantity;
				// Typed rows take their ID from column 0 and their name and description from
				// column 26. They are left out of AmountTaxIncluded and TaxAmount, and only
				// discount rows add to Discount.
				if (itemType >= 0)
				{
					invoiceItem.ID = DBUtils.SQLObjectGetId(pDR[0]).ToString();
					invoiceItem.Name = DBUtils.SQLObjectGetString(pDR[26]);
					invoiceItem.Description = DBUtils.SQLObjectGetString(pDR[26]);
					if (itemType == (int)InvoiceItemTypeEnum.ItemTypeDiscount)
					{
						Invoice.Discount += System.Math.Abs(DBUtils.SQLObjectGetDecimal(pDR[22]));
					}
				}
				else
				{
					Invoice.AmountTaxIncluded += invoiceItem.Price;
					Invoice.TaxAmount += invoiceItem.TaxAmount;
				}
				Invoice.Items.Add(invoiceItem);
			}
		}

		public int InvoiceID()
		{
			return Invoice.InvoiceNumber;
		}

		public bool IsValid()
		{
			// Rows of 50 and -50 sum to 0, so the invoice is valid; any remainder makes it
			// invalid.
			return TransactionTotal == 0;
		}

		public LIRSInvoiceModel GetLIRSInvoice()
		{
			// This is recomputed on each call from the running totals; for 121 including tax and
			// 21 tax, it gives 100.
			Invoice.AmountTaxExcluded = Invoice.AmountTaxIncluded - Invoice.TaxAmount;
			return Invoice;
		}
	}
}
