/*
 * Builds the Daily Invoices (by Category) report the same way as the product report, but with one
 * row per active product type instead of per product. Day amounts are loaded once, and the
 * category section is followed by the shared levy, payment and expense sections. The grid is drawn
 * into a ClosedXML view, which is then converted to a ReportModel.
 */
namespace TorteBex.Invoices {
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using Infrastructure.Common.Models;
  using BelraBex;

  public class InvoicesByProdType {
    public async Task<ReportModel> GetInvoicesByProdTypeReport(System.DateTime pStartDate, System.DateTime pEndDate, bool pByEffective) {
      var excelView = new ClosedXML("Daily Invoices (by Category)");

      List<string> description = new List<string> { "This report lists all invoiced transactions for the period selected.",
                                                    "The effective date or capture date can be used as the selection criteria.",
                                                    "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",
                                                    "The report displays all days within the period and a total per category of all categories that appear on the invoice.",
                                                    "A total for all Sales (charges) Expenses and Payments for each day is produced." };
      List<System.DateTime> days = DailyInvoicesGrid.GetDays(pStartDate, pEndDate);
      DailyInvoiceAmounts amounts = await DailyInvoiceAmounts.Load(days, pByEffective);
      List<DailyInvoiceSection> sections = new List<DailyInvoiceSection> { getProductTypeSection(amounts) };
      sections.AddRange(DailyInvoicesGrid.GetLevyPaymentExpenseSections(amounts));
      new DailyInvoicesGrid(excelView).Print(sections, days);
      return TorteBex.ReportConverter.Converter.ConvertFromExcel(excelView, "Daily Invoices (by Category)", description, pStartDate, pEndDate);
    }

    /// <summary>
    /// Inactive types are skipped, and each remaining type gets the IDs of its cached products,
    /// built once and captured by its delegate. The type's daily amount is the sum of those
    /// products' amounts for that day, which is 0 for a type with no products.
    /// </summary>
    private static DailyInvoiceSection getProductTypeSection(DailyInvoiceAmounts pAmounts) {
      var section = new DailyInvoiceSection { TotalLabel = "Total Products" };
      List<SdhProductModel> products = SdlCache.Products ?? new List<SdhProductModel>();
      foreach (SdhProductTypeModel productType in SdlCache.ProductTypes ?? new List<SdhProductTypeModel>()) {
        if (!productType.IsActive)
          continue;
        List<int> productIDs = products.Where(P => P.ProductTypeID == productType.ProductTypeID).Select(P => P.ProductID).ToList();
        section.Labels.Add(productType.Name);
        section.Amounts.Add(day => productIDs.Sum(id => pAmounts.GetProductAmount(day, id)));
      }
      return section;
    }
  }
}
