/*
 * Builds the Daily Invoices (by Product) report: a grid of days for the period with one row per
 * cached product. The shared levy, payment and expense sections follow the product rows. Amounts
 * are loaded once for all days and drawn into a ClosedXML view by DailyInvoicesGrid, and the view
 * is then converted to a ReportModel.
 */
namespace TorteBex.Invoices {
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Infrastructure.Common.Models;
  using BelraBex;

  public class InvoicesByProd {
    public async Task<ReportModel> InvoicesByProdReport(System.DateTime pStartDate, System.DateTime pEndDate, bool pByEffective) {
      List<string> description = new List<string>();
      const string header = "Daily Invoices (by Product)";
      description.Add("This report lists all invoiced transactions for the period selected.");
      description.Add("The effective date or capture  date can be used as the selection criteria.");
      description.Add("The effective date is the date that appears on the invoice. It is set as the creation date unless altered.");
      description.Add("The report displays all days within the period and all product transactions that appear on the invoice.");
      description.Add("A total for all Sales (charges) Expenses and Payments for each day is produced.");
      var excelView = new ClosedXML("Daily Invoices (by Product)");
      List<System.DateTime> days = DailyInvoicesGrid.GetDays(pStartDate, pEndDate);
      DailyInvoiceAmounts amounts = await DailyInvoiceAmounts.Load(days, pByEffective);
      List<DailyInvoiceSection> sections = new List<DailyInvoiceSection> { getProductSection(amounts) };
      sections.AddRange(DailyInvoicesGrid.GetLevyPaymentExpenseSections(amounts));
      new DailyInvoicesGrid(excelView).Print(sections, days);
      return TorteBex.ReportConverter.Converter.ConvertFromExcel(excelView, header, description, pStartDate, pEndDate);
    }

    /// <summary>
    /// Each row is labelled with name and description, and its amount is a delegate queried per
    /// day. productID is copied to a local so each delegate keeps its own product. With no cached
    /// products the section has no rows.
    /// </summary>
    private static DailyInvoiceSection getProductSection(DailyInvoiceAmounts pAmounts) {
      var section = new DailyInvoiceSection { TotalLabel = "Total Products" };
      List<SdhProductModel> products = SdlCache.Products ?? new List<SdhProductModel>();
      foreach (SdhProductModel product in products) {
        int productID = product.ProductID;
        section.Labels.Add(product.Name + " - " + product.Description);
        section.Amounts.Add(day => pAmounts.GetProductAmount(day, productID));
      }
      return section;
    }
  }
}
