/*
 * Builds the cash-up report content as one section per revenue centre, using data from the class's
 * asynchronous get...DataForCashUpView loaders. It handles an unspecified centre of ID 0 first,
 * then each centre in the cached lookup list. For each centre it loads unposted and posted sales,
 * expenses, returns, payments, refunds, gratuities and employee commissions. It turns them into an
 * ordered list of coloured heading rows with amounts and adds the running figures to a
 * DisplayFinalTotal. A centre's section is returned only if revenueHasData accepts the DisplayData
 * collected for it.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class Cashup
    {
        /// <summary>
        /// Returns one CashupContentRevenueModel per kept revenue centre, each holding the heading
        /// rows, the raw DisplayData behind them and the computed totals. pData supplies the user
        /// IDs and cash-up IDs passed to every loader, and pTerminalNos is passed to the loaders
        /// too. Every loader is awaited before the next call starts, so one centre's queries finish
        /// before the next centre begins.
        /// </summary>
        public static async Task<List<CashupContentRevenueModel>> LoadCashUpTransactions(CashupReportDataPosting pData, List<string> pTerminalNos)
        {
            // Any failure, from a loader or from the grouping below, is logged with the active
            // venue's ID and then rethrown to the caller, so no partial list is ever returned.
            try
            {
                var allRevItems = new List<CashupContentRevenueModel>();
                // The centre list starts with a made-up entry of ID 0 named "< Unspecified >", so
                // the loaders are also queried with revenue centre 0. That section, if it has
                // data, comes first in the result, and the cached lookup centres follow in their
                // cached order.
                var luRevenues = new List<SdlLookupElement>{
                    new SdlLookupElement{ ID = 0, name = "< Unspecified >", IsActive = true }
                };
                luRevenues.AddRange(GarletorCache.LuLookupPOSRevenueIDs.List);
                foreach (SdlLookupElement rev in luRevenues)
                {
                    // Every working object here is created fresh inside the loop, so headings,
                    // category name lists and totals never carry over from one revenue centre to
                    // the next.
                    CashUpContentModel allItems = new CashUpContentModel();
                    var items = new List<CashUpHeadingModel>();
                    // TotalPayments and TotalRefunds start as empty lists because the payment and
                    // refund loops add one entry per payment type and the grand total later sums
                    // them; with no payment rows they stay empty and sum to 0.
                    var totals = new DisplayFinalTotal {
                        TotalPayments = new List<CashupFinalTotalPaymentAndExpensesModel>(),
                        TotalRefunds = new List<CashupFinalTotalPaymentAndExpensesModel>()
                    };
                    CashUpHeadingModel item = new CashUpHeadingModel();
                    var displayItems = new DisplayData();
                    // RevExpanded starts false, and RevenueCentresTrans is replaced with the
                    // filled content model only when the centre is kept at the end of the loop.
                    var revItem = new CashupContentRevenueModel
                    {
                        RevExpanded = false,
                        RevenueCentreID = rev.ID,
                        RevenueCentreName = rev.name,
                        RevenueCentresTrans = new CashUpContentModel()
                    };
                    displayItems.RevenueCentreID = rev.ID;
                    var reportTotals = new DisplayFinalTotalList();
                    reportTotals.RevenueCentreID = rev.ID;
                    // The two name lists record which category headings have already been emitted
                    // for this centre, unposted and posted kept apart; they must be non-null
                    // before the Contains and Add calls in the category loops below.
                    if (allItems.ChargesCategoriesNames == null)
                    {
                        allItems.ChargesCategoriesNames = new List<string>();
                    }
                    if (allItems.ChargesPostedCategoriesNames == null)
                    {
                        allItems.ChargesPostedCategoriesNames = new List<string>();
                    }
                    item = new CashUpHeadingModel();
                    item.Header = "Sales";
                    item.Tag = new TransTagStruct { Description = "Sales", pType = CashupTranType.ttSale  };
                    item.FontBold = true;
                    item.ForeColor = "White";
                    item.BackColor = "Green";
                    // Sales are loaded twice with the same filters: third argument false gives the
                    // rows kept as charges, true gives postedSales. Both are stored separately on
                    // displayItems, then the posted rows and total are merged into
                    // displayItems.Sales. So TotalSales and the Sales heading include posted
                    // sales, while TotalPostedSales holds the posted part alone; charges of 900
                    // and posted sales of 100 give a Sales heading of 1000.
                    DataModel charges = await getChargeDataForCashUpView(pData.UserIDs, pData.CashupIDs, false, rev.ID, pTerminalNos);
                    displayItems.Sales = charges;
                    DataModel postedSales = await getChargeDataForCashUpView(pData.UserIDs, pData.CashupIDs, true, rev.ID, pTerminalNos);
                    displayItems.PostedSales = postedSales;
                    displayItems.Sales.Item.AddRange(postedSales.Item);
                    DataModel salesData = displayItems.Sales;
                    salesData.TotalAmount += postedSales.TotalAmount;
                    displayItems.Sales = salesData;
                    totals.TotalPostedSales = postedSales.TotalAmount;
                    totals.TotalSales = displayItems.Sales.TotalAmount;
                    // The heading row is read into a local, its text columns are set empty and its
                    // amount is filled, then it is written back through item.Row. Every heading
                    // below follows the same pattern, so between headings only Amount and
                    // sometimes DescriptionComments differ.
                    TransCashupItem itmCashUpHeader = item.Row;
                    itmCashUpHeader.CaptDate = string.Empty;
                    itmCashUpHeader.EffDate = string.Empty;
                    itmCashUpHeader.BankDate = string.Empty;
                    itmCashUpHeader.ReservationID = string.Empty;
                    itmCashUpHeader.Table = string.Empty;
                    itmCashUpHeader.Invoice = string.Empty;
                    itmCashUpHeader.ProductName = string.Empty;
                    itmCashUpHeader.DescriptionComments = string.Empty;
                    itmCashUpHeader.Amount = displayItems.Sales.TotalAmount;
                    itmCashUpHeader.ForexAmount = 0;
                    itmCashUpHeader.Guest = string.Empty;
                    itmCashUpHeader.UserName = string.Empty;
                    itmCashUpHeader.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeader;
                    items.Add(item);

                    //categorize charges
                    var totalsList = (from i in charges.Item ?? new List<TransCashupItem>()
                                        where string.IsNullOrEmpty(i.Category) == false
                                        select i).GroupBy(x => x.Category).ToDictionary(y => y.Key, z => z.Sum(x => x.Quantity * x.Amount));
                    // totalsList, built just above, maps each non-empty category in charges.Item
                    // to the sum of Quantity × Amount over its rows. Rows with a null or empty
                    // category are left out, and a null Item list gives an empty map. For example,
                    // Food rows of 2 × 10 and 1 × 5 plus a Drinks row of 3 × 4 give Food 25 and
                    // Drinks 12. The map is built before the modifier pass below fills in missing
                    // categories.
                    if (charges.Item != null && charges.Item.Count > 0)
                    {
                        for (int i = 0; i < charges.Item.Count; i++)
                        {
                            TransCashupItem f = charges.Item[i];
                            // Only modifier rows (ModifierTransactionID above 0) with no category
                            // are changed: each takes the category of a matching row so it groups
                            // under the same heading in the loop that follows. Rows are replaced
                            // by index, which is why this pass uses a for loop rather than a
                            // foreach.
                            if (f.ModifierTransactionID > 0)
                            {
                                f = charges.Item[i];
                                if (string.IsNullOrEmpty(f.Category))
                                {
                                    TransCashupItem x = charges.Item[i];
                                    // Find returns the first row whose TranIDsAndAmount,
                                    // TerminalNo, Amount and Quantity all equal those of x. That
                                    // first match can be x itself or another row without a
                                    // category, in which case m.Category is empty and x keeps its
                                    // empty category.
                                    var m = charges.Item.Find(custItem => custItem.TranIDsAndAmount == x.TranIDsAndAmount && custItem.TerminalNo == x.TerminalNo 
                                        && custItem.Amount == x.Amount && custItem.Quantity == x.Quantity);
                                    if (string.IsNullOrEmpty(m.Category) == false)
                                    {
                                        x.Category = m.Category;
                                        charges.Item[i] = x;
                                    }
                                }
                            }
                        }
                        // One heading is emitted per distinct category, in the order each category
                        // first appears in charges.Item, and the name list stops repeats; rows of
                        // Food, Drinks, Food produce a Food heading and then a Drinks heading.
                        foreach (TransCashupItem i in charges.Item)
                        {
                            // Rows with a real category other than Levies get a plain, non-bold
                            // ttSale heading named after the category, carrying that category's
                            // total from totalsList.
                            if (string.IsNullOrEmpty(i.Category) == false && i.Category != "Levies")
                            {
                                if (allItems.ChargesCategoriesNames.Contains(i.Category) == false)
                                {
                                    var amt = totalsList.Where(x => x.Key == i.Category).Sum(y => y.Value);
                                    item = new CashUpHeadingModel();
                                    item.Header = i.Category;
                                    item.Tag = new TransTagStruct { Description = i.Category, pType = CashupTranType.ttSale };
                                    item.FontBold = false;
                                    TransCashupItem pp = item.Row;
                                    pp.CaptDate = string.Empty;
                                    pp.EffDate = string.Empty;
                                    pp.BankDate = string.Empty;
                                    pp.ReservationID = string.Empty;
                                    pp.Table = string.Empty;
                                    pp.Invoice = string.Empty;
                                    pp.ProductName = string.Empty;
                                    pp.DescriptionComments = string.Empty;
                                    pp.Amount = amt;
                                    pp.ForexAmount = 0;
                                    pp.Guest = string.Empty;
                                    pp.UserName = string.Empty;
                                    pp.OriginalUser = string.Empty;
                                    item.Row = pp;
                                    items.Add(item);
                                    allItems.ChargesCategoriesNames.Add(i.Category);
                                }
                            }
                            else
                            {
                                // Rows whose category is null, empty or exactly Levies land here
                                // and get a heading captioned Levies, whatever their own category
                                // value. Each distinct value reaching this branch is recorded
                                // separately, so null and Levies can each produce their own Levies
                                // heading.
                                if (allItems.ChargesCategoriesNames.Contains(i.Category) == false)
                                {
                                    var amt = totalsList.Where(x => string.IsNullOrEmpty(x.Key)).Sum(y => y.Value);
                                    item = new CashUpHeadingModel();
                                    item.Header = "Levies";
                                    item.Tag = new TransTagStruct { Description = i.Category, pType = CashupTranType.ttSale };
                                    item.FontBold = false;
                                    TransCashupItem pp = item.Row;
                                    pp.CaptDate = string.Empty;
                                    pp.EffDate = string.Empty;
                                    pp.BankDate = string.Empty;
                                    pp.ReservationID = string.Empty;
                                    pp.Table = string.Empty;
                                    pp.Invoice = string.Empty;
                                    pp.ProductName = string.Empty;
                                    pp.DescriptionComments = string.Empty;
                                    pp.Amount = amt;
                                    pp.ForexAmount = 0;
                                    pp.Guest = string.Empty;
                                    pp.UserName = string.Empty;
                                    pp.OriginalUser = string.Empty;
                                    item.Row = pp;
                                    items.Add(item);
                                    allItems.ChargesCategoriesNames.Add(i.Category);
                                }
                            }
                        }
                    }

                    //Expenses
                    item = new CashUpHeadingModel();
                    // The Expenses heading is added even when there are no expense rows; its
                    // amount is read only after the unposted and posted expense loads below have
                    // been merged.
                    item.Header = "Expenses";
                    item.Tag = new TransTagStruct { Description = "Expenses", pType = CashupTranType.ttExpense };
                    item.FontBold = false;
                    item.ForeColor = "White";
                    item.BackColor = "Orange";
                    // Expenses follow the same two-load merge as sales: the postedExpense rows are
                    // appended to displayItems.Expenses and its TotalAmount is raised by the
                    // posted total. So TotalExpense includes posted expenses and
                    // TotalPostedExpenses keeps the posted share; unposted 150 plus posted 30
                    // gives an Expenses heading of 180.
                    DataModel expenses = await getExpenseDataForCashUpView(pData.UserIDs, pData.CashupIDs, false, rev.ID, pTerminalNos);
                    displayItems.Expenses = expenses;
                    decimal totalExp = expenses.TotalAmount;
                    DataModel postedExpense = await getExpenseDataForCashUpView(pData.UserIDs, pData.CashupIDs, true, rev.ID, pTerminalNos);
                    displayItems.PostedExpenses = postedExpense;
                    totalExp += postedExpense.TotalAmount;
                    displayItems.Expenses.Item.AddRange(postedExpense.Item);
                    DataModel expensesData = displayItems.Expenses;
                    expensesData.TotalAmount += postedExpense.TotalAmount;
                    displayItems.Expenses = expensesData;
                    totals.TotalExpense = displayItems.Expenses.TotalAmount;
                    totals.TotalPostedExpenses = postedExpense.TotalAmount;
                    TransCashupItem itmCashUpHeaderTwo = item.Row;
                    itmCashUpHeaderTwo.CaptDate = string.Empty;
                    itmCashUpHeaderTwo.EffDate = string.Empty;
                    itmCashUpHeaderTwo.BankDate = string.Empty;
                    itmCashUpHeaderTwo.ReservationID = string.Empty;
                    itmCashUpHeaderTwo.Table = string.Empty;
                    itmCashUpHeaderTwo.Invoice = string.Empty;
                    itmCashUpHeaderTwo.ProductName = string.Empty;
                    itmCashUpHeaderTwo.DescriptionComments = string.Empty;
                    itmCashUpHeaderTwo.Amount = displayItems.Expenses.TotalAmount;
                    itmCashUpHeaderTwo.ForexAmount = 0;
                    itmCashUpHeaderTwo.Guest = string.Empty;
                    itmCashUpHeaderTwo.UserName = string.Empty;
                    itmCashUpHeaderTwo.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderTwo;
                    items.Add(item);

                    //Returns
                    DataModel returns = await getReturnsDataForCashUpView(pData.UserIDs, pData.CashupIDs, false, rev.ID, pTerminalNos);
                    // Returns are loaded and merged the same way, unposted first and posted
                    // second, so TotalReturns includes the posted returns and TotalPostedReturns
                    // holds the posted part.
                    displayItems.Returns = returns;
                    decimal totalReturns = returns.TotalAmount;
                    DataModel postedReturns = await getReturnsDataForCashUpView(pData.UserIDs, pData.CashupIDs, true, rev.ID, pTerminalNos);
                    displayItems.PostedReturns = postedReturns;
                    totalReturns += postedReturns.TotalAmount;
                    displayItems.Returns.Item.AddRange(postedReturns.Item);
                    DataModel returnsData = displayItems.Returns;
                    returnsData.TotalAmount += postedReturns.TotalAmount;
                    displayItems.Returns = returnsData;
                    totals.TotalReturns = displayItems.Returns.TotalAmount;
                    totals.TotalPostedReturns = postedReturns.TotalAmount;  
                    // Unlike Expenses, the Returns heading appears only when at least one of the
                    // two return lists is non-null and non-empty. With no returns the heading is
                    // left out, but TotalReturns still holds the loaded total.
                    if ((returns.Item != null && returns.Item.Count > 0) || (postedReturns.Item != null && postedReturns.Item.Count > 0))
                    {
                        item = new CashUpHeadingModel();
                        item.Header = "Returns";
                        item.Tag = new TransTagStruct { Description = "Returns", pType = CashupTranType.ttAmendReturn };
                        item.FontBold = false;
                        item.ForeColor = "White";
                        item.BackColor = "Purple";
                        TransCashupItem itmCashUpHeaderThree = item.Row;
                        itmCashUpHeaderThree.CaptDate = string.Empty;
                        itmCashUpHeaderThree.EffDate = string.Empty;
                        itmCashUpHeaderThree.BankDate = string.Empty;
                        itmCashUpHeaderThree.ReservationID = string.Empty;
                        itmCashUpHeaderThree.Table = string.Empty;
                        itmCashUpHeaderThree.Invoice = string.Empty;
                        itmCashUpHeaderThree.ProductName = string.Empty;
                        itmCashUpHeaderThree.DescriptionComments = "";
                        itmCashUpHeaderThree.Amount = displayItems.Returns.TotalAmount;
                        itmCashUpHeaderThree.ForexAmount = 0;
                        itmCashUpHeaderThree.Guest = string.Empty;
                        itmCashUpHeaderThree.UserName = string.Empty;
                        itmCashUpHeaderThree.OriginalUser = string.Empty;
                        item.Row = itmCashUpHeaderThree;
                        items.Add(item);
                    }

                    //Revenue
                    decimal revenue = displayItems.Sales.TotalAmount + displayItems.Expenses.TotalAmount + displayItems.Returns.TotalAmount;
                    // Revenue is the plain sum of the three merged totals, each already including
                    // its posted part, so the signs the loaders give expenses and returns decide
                    // whether they reduce it. With sales 1000, expenses −150 and returns −50 it
                    // comes to 800.
                    totals.TotalRevenue = revenue;
                    item = new CashUpHeadingModel();
                    item.Header = "Revenue";
                    // The Revenue tag sets no pType, so it carries the enum's default value, and
                    // it gets no colours, only bold text; the Balance heading below is built the
                    // same way.
                    item.Tag = new TransTagStruct { Description = "Revenue" };
                    item.FontBold = true;
                    TransCashupItem itmCashUpHeaderFour = item.Row;
                    itmCashUpHeaderFour.CaptDate = string.Empty;
                    itmCashUpHeaderFour.EffDate = string.Empty;
                    itmCashUpHeaderFour.BankDate = string.Empty;
                    itmCashUpHeaderFour.ReservationID = string.Empty;
                    itmCashUpHeaderFour.Table = string.Empty;
                    itmCashUpHeaderFour.Invoice = string.Empty;
                    itmCashUpHeaderFour.ProductName = string.Empty;
                    itmCashUpHeaderFour.DescriptionComments = "Total Revenue";
                    itmCashUpHeaderFour.Amount = revenue;
                    itmCashUpHeaderFour.ForexAmount = 0;
                    itmCashUpHeaderFour.Guest = string.Empty;
                    itmCashUpHeaderFour.UserName = string.Empty;
                    itmCashUpHeaderFour.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderFour;
                    items.Add(item);

                    item = new CashUpHeadingModel();
                    item.Header = "Posted Sales";
                    item.Tag = new TransTagStruct { Description = "Posted Sales", pType = CashupTranType.ttSale };
                    item.ForeColor = "White";
                    item.BackColor = "Green";
                    item.FontBold = true;
                    TransCashupItem itmCashUpHeaderFive = item.Row;
                    itmCashUpHeaderFive.CaptDate = string.Empty;
                    itmCashUpHeaderFive.EffDate = string.Empty;
                    itmCashUpHeaderFive.BankDate = string.Empty;
                    itmCashUpHeaderFive.ReservationID = string.Empty;
                    itmCashUpHeaderFive.Table = string.Empty;
                    itmCashUpHeaderFive.Invoice = string.Empty;
                    itmCashUpHeaderFive.ProductName = string.Empty;
                    itmCashUpHeaderFive.DescriptionComments = "Posted Sales";
                    // The Posted Sales heading shows the posted total negated, so posted sales of
                    // 100 show as −100 here after already counting in the Sales heading above. The
                    // posted category headings below are negated the same way.
                    itmCashUpHeaderFive.Amount = -postedSales.TotalAmount;
                    itmCashUpHeaderFive.ForexAmount = 0;
                    itmCashUpHeaderFive.Guest = string.Empty;
                    itmCashUpHeaderFive.UserName = string.Empty;
                    itmCashUpHeaderFive.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderFive;
                    items.Add(item);

                    //categorize posted sales
                    var postedTotalsList = postedSales.Item.GroupBy(x => x.Category).ToDictionary(y => y.Key, z => z.Sum(x => x.Quantity * x.Amount));
                    foreach (TransCashupItem i in postedSales.Item)
                    {
                        if (string.IsNullOrEmpty(i.Category) == false && i.Category != "Levies")
                        {
                            // Posted category headings are tracked under a "Posted " prefix in
                            // their own name list. A posted Food heading is therefore emitted even
                            // when an unposted Food heading already exists, while the Header
                            // itself shows only the bare category.
                            if (allItems.ChargesPostedCategoriesNames.Contains("Posted " + i.Category) == false)
                            {
                                var amt = postedTotalsList.Where(x => x.Key == i.Category).Sum(y => y.Value);
                                item = new CashUpHeadingModel();
                                item.Header = i.Category; 
                                item.Tag = new TransTagStruct { Description = "Posted " + i.Category, pType = CashupTranType.ttSale };
                                item.FontBold = false;
                                TransCashupItem pp = item.Row;
                                pp.CaptDate = string.Empty;
                                pp.EffDate = string.Empty;
                                pp.BankDate = string.Empty;
                                pp.ReservationID = string.Empty;
                                pp.Table = string.Empty;
                                pp.Invoice = string.Empty;
                                pp.ProductName = string.Empty;
                                pp.DescriptionComments = string.Empty;
                                pp.Amount = -amt;
                                pp.ForexAmount = 0;
                                pp.Guest = string.Empty;
                                pp.UserName = string.Empty;
                                pp.OriginalUser = string.Empty;
                                item.Row = pp;
                                items.Add(item);
                                allItems.ChargesPostedCategoriesNames.Add("Posted " + i.Category);
                            }
                        }
                        else
                        {
                            // Posted rows with a null, empty or Levies category get a Levies
                            // heading, recorded under "Posted " plus the category value so each
                            // such value yields at most one heading.
                            if (allItems.ChargesPostedCategoriesNames.Contains("Posted " + i.Category) == false)
                            {
                                var amt = postedTotalsList.Where(x => string.IsNullOrEmpty(x.Key)).Sum(y => y.Value);
                                item = new CashUpHeadingModel();
                                item.Header = "Levies";
                                item.Tag = new TransTagStruct { Description = "Posted " + i.Category, pType = CashupTranType.ttSale };
                                item.FontBold = false;
                                TransCashupItem pp = item.Row;
                                pp.CaptDate = string.Empty;
                                pp.EffDate = string.Empty;
                                pp.BankDate = string.Empty;
                                pp.ReservationID = string.Empty;
                                pp.Table = string.Empty;
                                pp.Invoice = string.Empty;
                                pp.ProductName = string.Empty;
                                pp.DescriptionComments = string.Empty;
                                pp.Amount = -amt;
                                pp.ForexAmount = 0;
                                pp.Guest = string.Empty;
                                pp.UserName = string.Empty;
                                pp.OriginalUser = string.Empty;
                                item.Row = pp;
                                items.Add(item);
                                allItems.ChargesPostedCategoriesNames.Add("Posted " + i.Category);
                            }
                        }
                    }
                    item = new CashUpHeadingModel();
                    item.Header = "Posted Expenses";
                    item.Tag = new TransTagStruct { Description = "Posted Expenses", pType = CashupTranType.ttExpense };
                    item.ForeColor = "White";
                    item.BackColor = "Orange";
                    item.FontBold = false;
                    TransCashupItem itmCashUpHeaderSix = item.Row;
                    itmCashUpHeaderSix.CaptDate = string.Empty;
                    itmCashUpHeaderSix.EffDate = string.Empty;
                    itmCashUpHeaderSix.BankDate = string.Empty;
                    itmCashUpHeaderSix.ReservationID = string.Empty;
                    itmCashUpHeaderSix.Table = string.Empty;
                    itmCashUpHeaderSix.Invoice = string.Empty;
                    itmCashUpHeaderSix.ProductName = string.Empty;
                    itmCashUpHeaderSix.DescriptionComments = "Posted Expenses";
                    // Unlike the Posted Sales heading, the posted expenses total is shown as is,
                    // without negation.
                    itmCashUpHeaderSix.Amount = postedExpense.TotalAmount;
                    itmCashUpHeaderSix.ForexAmount = 0;
                    itmCashUpHeaderSix.Guest = string.Empty;
                    itmCashUpHeaderSix.UserName = string.Empty;
                    itmCashUpHeaderSix.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderSix;
                    items.Add(item);
    
                    displayItems.Payments = new List<CashupPaymentsAndRefundsStruct>();
                    // With the last argument false and the posted flag false, the payment loader
                    // returns unposted payments. The same loader returns refunds when the last
                    // argument is true, and posted payments when the posted flag is true.
                    // displayItems.Payments is set to an empty list first so the total below sums
                    // to 0 when no payment rows come back.
                    var payments = await getPaymentDataForCashUpView(pData.UserIDs, pData.CashupIDs, false, rev.ID, pTerminalNos, false);
                    if (payments.Item != null && payments.Item.Count > 0)
                    {
                        DataModel pymt = payments;
                        // Payment rows are grouped by PaymentTypeID in the order each type first
                        // appears. Each group becomes one CashupPaymentsAndRefundsStruct, one blue
                        // heading and one TotalPayments entry. Name, description and ShowAsRefund
                        // are taken from the group's first row.
                        var listByPayment = payments.Item.GroupBy(x => x.PaymentTypeID).ToList();
                        foreach (IGrouping<int, TransCashupItem> PT in listByPayment)
                        {
                            // payments is reset to the loader result held in pymt before each
                            // group. Its Item list is then narrowed to the current type's rows and
                            // stored as row.Data, so each row's data covers a single payment type.
                            payments = pymt;
                            var row = new CashupPaymentsAndRefundsStruct
                            {
                                PaymentTypeID = PT.Key,
                                PaymentTypeName = PT.First().PaymentTypeName,
                                PaymentTypeDescription = PT.First().PaymentTypeDescription,
                                ShowAsRefund = PT.First().ShowAsRefund
                            };
                            // The type's total is the sum of Quantity × Amount over its rows, not
                            // the loader's TotalAmount. Cash rows of 1 × 50 and 2 × 20 total 90,
                            // and that 90 goes to the struct, the heading and TotalPayments alike.
                            var PTIemsAmount = PT.Sum(x => x.Quantity * x.Amount);
                            payments.Item = payments.Item.Where(i => i.PaymentTypeID == PT.Key).ToList();
                            row.Data = payments;
                            row.TotalAmount = PTIemsAmount;
                            displayItems.Payments.Add(row);
                            item = new CashUpHeadingModel();
                            item.Header = row.PaymentTypeName;
                            item.Tag = new TransTagStruct { PaymentTypeID = row.PaymentTypeID, Description = "Payment", pType = CashupTranType.ttSalePayment  };
                            item.ForeColor = "White";
                            item.BackColor = "Blue";
                            item.FontBold = false;
                            totals.TotalPayments.Add(new CashupFinalTotalPaymentAndExpensesModel
                            {
                                PaymentTypeID = row.PaymentTypeID,
                                PaymentTypeName = row.PaymentTypeName,
                                TotalAmount = row.TotalAmount
                            });
                            TransCashupItem itmCashUpHeaderSeven = item.Row;
                            itmCashUpHeaderSeven.CaptDate = string.Empty;
                            itmCashUpHeaderSeven.EffDate = string.Empty;
                            itmCashUpHeaderSeven.BankDate = string.Empty;
                            itmCashUpHeaderSeven.ReservationID = string.Empty;
                            itmCashUpHeaderSeven.Table = string.Empty;
                            itmCashUpHeaderSeven.Invoice = string.Empty;
                            itmCashUpHeaderSeven.ProductName = string.Empty;
                            itmCashUpHeaderSeven.DescriptionComments = string.Empty;
                            itmCashUpHeaderSeven.Amount = row.TotalAmount;
                            itmCashUpHeaderSeven.ForexAmount = 0;
                            itmCashUpHeaderSeven.Guest = string.Empty;
                            itmCashUpHeaderSeven.UserName = string.Empty;
                            itmCashUpHeaderSeven.OriginalUser = string.Empty;
                            item.Row = itmCashUpHeaderSeven;
                            items.Add(item);
                        }
                    }
                    // Total Payments is the sum of the per-type totals just built; with no payment
                    // rows the list is empty and the heading shows 0.
                    decimal totalPaymentsAmount = displayItems.Payments?.Sum(x => x.TotalAmount) ?? 0;
                    item = new CashUpHeadingModel();
                    item.Header = "Total Payments";
                    item.Tag = new TransTagStruct { Description = "Total Payments", pType = CashupTranType.ttSalePayment };
                    item.FontBold = true;
                    TransCashupItem itmCashUpHeaderEight = item.Row;
                    itmCashUpHeaderEight.CaptDate = string.Empty;
                    itmCashUpHeaderEight.EffDate = string.Empty;
                    itmCashUpHeaderEight.BankDate = string.Empty;
                    itmCashUpHeaderEight.ReservationID = string.Empty;
                    itmCashUpHeaderEight.Table = string.Empty;
                    itmCashUpHeaderEight.Invoice = string.Empty;
                    itmCashUpHeaderEight.ProductName = string.Empty;
                    itmCashUpHeaderEight.DescriptionComments = "Total Payments";
                    itmCashUpHeaderEight.Amount = totalPaymentsAmount;
                    itmCashUpHeaderEight.ForexAmount = 0;
                    itmCashUpHeaderEight.Guest = string.Empty;
                    itmCashUpHeaderEight.UserName = string.Empty;
                    itmCashUpHeaderEight.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderEight;
                    items.Add(item);

                    displayItems.Refunds = new List<CashupPaymentsAndRefundsStruct>();
                    // Refunds reuse the payment loader with the last argument true, and are
                    // grouped, totalled and headed per payment type exactly as payments are, but
                    // with tag Description Refund. Their per-type totals go to TotalRefunds and
                    // are summed into the Total Refunds heading.
                    var refunds = await getPaymentDataForCashUpView(pData.UserIDs, pData.CashupIDs, false, rev.ID, pTerminalNos, true);
                    if (refunds.Item != null && refunds.Item.Count > 0)
                    {
                        DataModel rfnd = refunds;
                        var listRefundsByPayment = refunds.Item.GroupBy(x => x.PaymentTypeID).ToList();
                        foreach (IGrouping<int, TransCashupItem> RT in listRefundsByPayment)
                        {
                            refunds = rfnd;
                            var refund = new CashupPaymentsAndRefundsStruct
                            {
                                PaymentTypeID = RT.Key,
                                PaymentTypeName = RT.First().PaymentTypeName,
                                PaymentTypeDescription = RT.First().PaymentTypeDescription,
                                ShowAsRefund = RT.First().ShowAsRefund
                            };
                            var PTItemsAmount = RT.Sum(x => x.Quantity * x.Amount);
                            refunds.Item = refunds.Item.Where(i => i.PaymentTypeID == RT.Key).ToList();
                            refund.Data = refunds;
                            refund.TotalAmount = PTItemsAmount;
                            displayItems.Refunds.Add(refund);
                            item = new CashUpHeadingModel();
                            item.Header = refund.PaymentTypeName;
                            item.Tag = new TransTagStruct { PaymentTypeID = refund.PaymentTypeID, Description = "Refund", pType = CashupTranType.ttSalePayment };
                            item.ForeColor = "White";
                            item.BackColor = "Blue";
                            item.FontBold = false;
                            totals.TotalRefunds.Add(new CashupFinalTotalPaymentAndExpensesModel
                            {
                                PaymentTypeID = refund.PaymentTypeID,
                                PaymentTypeName = refund.PaymentTypeName,
                                TotalAmount = refund.TotalAmount
                            });
                            TransCashupItem itmCashUpHeaderNine = item.Row;
                            itmCashUpHeaderNine.CaptDate = string.Empty;
                            itmCashUpHeaderNine.EffDate = string.Empty;
                            itmCashUpHeaderNine.BankDate = string.Empty;
                            itmCashUpHeaderNine.ReservationID = string.Empty;
                            itmCashUpHeaderNine.Table = string.Empty;
                            itmCashUpHeaderNine.Invoice = string.Empty;
                            itmCashUpHeaderNine.ProductName = string.Empty;
                            itmCashUpHeaderNine.DescriptionComments = string.Empty;
                            itmCashUpHeaderNine.Amount = refund.TotalAmount;
                            itmCashUpHeaderNine.ForexAmount = 0;
                            itmCashUpHeaderNine.Guest = string.Empty;
                            itmCashUpHeaderNine.UserName = string.Empty;
                            itmCashUpHeaderNine.OriginalUser = string.Empty;
                            item.Row = itmCashUpHeaderNine;
                            items.Add(item);
                        }
                    }
                    decimal totalRefundsAmount = displayItems.Refunds?.Sum(x => x.TotalAmount) ?? 0;
                    item = new CashUpHeadingModel();
                    item.Header = "Total Refunds";
                    item.Tag = new TransTagStruct { Description = "Total Refunds", pType = CashupTranType.ttSalePayment };
                    item.FontBold = true;
                    TransCashupItem itmCashUpHeaderTen = item.Row;
                    itmCashUpHeaderTen.CaptDate = string.Empty;
                    itmCashUpHeaderTen.EffDate = string.Empty;
                    itmCashUpHeaderTen.BankDate = string.Empty;
                    itmCashUpHeaderTen.ReservationID = string.Empty;
                    itmCashUpHeaderTen.Table = string.Empty;
                    itmCashUpHeaderTen.Invoice = string.Empty;
                    itmCashUpHeaderTen.ProductName = string.Empty;
                    itmCashUpHeaderTen.DescriptionComments = "Total Refunds";
                    itmCashUpHeaderTen.Amount = totalRefundsAmount;
                    itmCashUpHeaderTen.ForexAmount = 0;
                    itmCashUpHeaderTen.Guest = string.Empty;
                    itmCashUpHeaderTen.UserName = string.Empty;
                    itmCashUpHeaderTen.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderTen;
                    items.Add(item);

                    // Float received and cash denomination are looked up only when at least one
                    // cash-up ID was given; otherwise those totals keep their defaults.
                    // getLastRowsData runs synchronously, fills both values through its ref
                    // parameters, and is given the user IDs, cash-up IDs and revenue centre but no
                    // terminal numbers.
                    if (pData.CashupIDs.Count > 0)
                    {
                        decimal floatReceived = 0;
                        decimal cashDenomination = 0;

                        getLastRowsData(ref floatReceived, ref cashDenomination, pData.UserIDs, pData.CashupIDs, rev.ID);
                        totals.FloatReceived = floatReceived;
                        totals.CashDenomination = cashDenomination;
                    }

                    item = new CashUpHeadingModel();
                    item.Header = "Posted Payments";
                    item.Tag = new TransTagStruct { Description = "Posted Payments", pType = CashupTranType.ttSalePayment };
                    item.ForeColor = "White";
                    item.BackColor = "Blue";
                    item.FontBold = false;
                    // Posted payments come from the payment loader with the posted flag true and
                    // the refund flag false. Only their total is shown, in one heading with no
                    // per-type breakdown.
                    DataModel postedPayments = await getPaymentDataForCashUpView(pData.UserIDs, pData.CashupIDs, true, rev.ID, pTerminalNos, false);
                    displayItems.PostedPayments = postedPayments;
                    totals.TotalPostedPayments = postedPayments.TotalAmount;
                    TransCashupItem itmCashUpHeaderEleven = item.Row;
                    itmCashUpHeaderEleven.CaptDate = string.Empty;
                    itmCashUpHeaderEleven.EffDate = string.Empty;
                    itmCashUpHeaderEleven.BankDate = string.Empty;
                    itmCashUpHeaderEleven.ReservationID = string.Empty;
                    itmCashUpHeaderEleven.Table = string.Empty;
                    itmCashUpHeaderEleven.Invoice = string.Empty;
                    itmCashUpHeaderEleven.ProductName = string.Empty;
                    itmCashUpHeaderEleven.DescriptionComments = "Posted Payments";
                    itmCashUpHeaderEleven.Amount = postedPayments.TotalAmount;
                    itmCashUpHeaderEleven.ForexAmount = 0;
                    itmCashUpHeaderEleven.Guest = string.Empty;
                    itmCashUpHeaderEleven.UserName = string.Empty;
                    itmCashUpHeaderEleven.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderEleven;
                    items.Add(item);

                    //Gratuities
                    item = new CashUpHeadingModel();
                    item.Header = "Gratuities";
                    item.Tag = new TransTagStruct { pType = CashupTranType.ttExpense, Description = "Gratuities" };
                    item.FontBold = false;
                    item.ForeColor = "White";
                    item.BackColor = "Orange";
                    // Gratuities are loaded unposted and posted like the other kinds, and the
                    // posted rows are appended to displayItems.Gratuities. Unlike sales, expenses
                    // and returns, its TotalAmount is not raised by the posted total here. The
                    // Gratuities heading and TotalGratuities take that TotalAmount, while the
                    // posted total gets its own Posted Gratuities heading.
                    DataModel gratuities = await getGratuitiesDataForCashUpView(pData.UserIDs, pData.CashupIDs, false, rev.ID, pTerminalNos);
                    displayItems.Gratuities = gratuities;
                    totalExp += gratuities.TotalAmount;
                    DataModel postedGratuities = await getGratuitiesDataForCashUpView(pData.UserIDs, pData.CashupIDs, true, rev.ID, pTerminalNos);
                    displayItems.PostedGratuities = postedGratuities;
                    totals.TotalPostedGratuities = postedGratuities.TotalAmount;
                    totalExp += postedGratuities.TotalAmount;
                    displayItems.Gratuities.Item.AddRange(postedGratuities.Item);
                    totals.TotalGratuities = displayItems.Gratuities.TotalAmount;
                    totals.TotalPostedGratuities = postedGratuities.TotalAmount;
                    TransCashupItem itmCashUpHeaderTweleve = item.Row;
                    itmCashUpHeaderTweleve.CaptDate = string.Empty;
                    itmCashUpHeaderTweleve.EffDate = string.Empty;
                    itmCashUpHeaderTweleve.BankDate = string.Empty;
                    itmCashUpHeaderTweleve.ReservationID = string.Empty;
                    itmCashUpHeaderTweleve.Table = string.Empty;
                    itmCashUpHeaderTweleve.Invoice = string.Empty;
                    itmCashUpHeaderTweleve.ProductName = string.Empty;
                    itmCashUpHeaderTweleve.DescriptionComments = string.Empty;
                    itmCashUpHeaderTweleve.Amount = displayItems.Gratuities.TotalAmount;
                    itmCashUpHeaderTweleve.ForexAmount = 0;
                    itmCashUpHeaderTweleve.Guest = string.Empty;
                    itmCashUpHeaderTweleve.UserName = string.Empty;
                    itmCashUpHeaderTweleve.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderTweleve;
                    items.Add(item);
                    item = new CashUpHeadingModel();
                    item.Header = "Posted Gratuities";
                    item.Tag = new TransTagStruct { pType = CashupTranType.ttExpense, Description = "Posted Gratuities" };
                    item.ForeColor = "White";
                    item.BackColor = "Orange";
                    item.FontBold = false;
                    TransCashupItem itmCashUpHeaderThirteen = item.Row;
                    itmCashUpHeaderThirteen.CaptDate = string.Empty;
                    itmCashUpHeaderThirteen.EffDate = string.Empty;
                    itmCashUpHeaderThirteen.BankDate = string.Empty;
                    itmCashUpHeaderThirteen.ReservationID = string.Empty;
                    itmCashUpHeaderThirteen.Table = string.Empty;
                    itmCashUpHeaderThirteen.Invoice = string.Empty;
                    itmCashUpHeaderThirteen.ProductName = string.Empty;
                    itmCashUpHeaderThirteen.DescriptionComments = "Posted Gratuities";
                    itmCashUpHeaderThirteen.Amount = postedGratuities.TotalAmount;
                    itmCashUpHeaderThirteen.ForexAmount = 0;
                    itmCashUpHeaderThirteen.Guest = string.Empty;
                    itmCashUpHeaderThirteen.UserName = string.Empty;
                    itmCashUpHeaderThirteen.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderThirteen;
                    items.Add(item);
           
                    //Balance
                    decimal balance = revenue + totalPaymentsAmount + totalRefundsAmount + displayItems.Gratuities.TotalAmount + postedGratuities.TotalAmount - 
                        (postedSales.TotalAmount + postedExpense.TotalAmount + postedPayments.TotalAmount + postedGratuities.TotalAmount);
                    // Balance adds revenue, the payment and refund totals and both gratuity
                    // totals, then subtracts the posted sales, expense, payment and gratuity
                    // totals, so the posted gratuity total cancels out. With revenue 500, payments
                    // 300, refunds 20, gratuities 15, posted gratuities 5, posted sales 40, posted
                    // expenses 10 and posted payments 30: 500 + 300 + 20 + 15 + 5 − (40 + 10 + 30
                    // + 5) = 755.
                    totals.TotalBalance = balance;
                    item = new CashUpHeadingModel();
                    item.Header = "Balance";
                    item.Tag = new TransTagStruct { Description = "Balance" };
                    item.FontBold = true;
                    TransCashupItem itmCashUpHeaderFourteen = item.Row;
                    itmCashUpHeaderFourteen.CaptDate = string.Empty;
                    itmCashUpHeaderFourteen.EffDate = string.Empty;
                    itmCashUpHeaderFourteen.BankDate = string.Empty;
                    itmCashUpHeaderFourteen.ReservationID = string.Empty;
                    itmCashUpHeaderFourteen.Table = string.Empty;
                    itmCashUpHeaderFourteen.Invoice = string.Empty;
                    itmCashUpHeaderFourteen.ProductName = string.Empty;
                    itmCashUpHeaderFourteen.DescriptionComments = "Total Balance";
                    itmCashUpHeaderFourteen.Amount = balance;
                    itmCashUpHeaderFourteen.ForexAmount = 0;
                    itmCashUpHeaderFourteen.Guest = string.Empty;
                    itmCashUpHeaderFourteen.UserName = string.Empty;
                    itmCashUpHeaderFourteen.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderFourteen;
                    items.Add(item);

                    item = new CashUpHeadingModel();
                    item.Header = "Employee Commissions";
                    item.Tag = new TransTagStruct { Description = "Employee Commissions", pType = CashupTranType.ttExpense };
                    item.FontBold = false;
                    item.ForeColor = "White";
                    item.BackColor = "Orange";
                    decimal totalAmount = 0;
                    // Commissions are loaded once per user ID rather than for the whole list.
                    // totalAmount accumulates across users and is shown in the heading.
                    // displayItems.EmployeeCommissions and TotalEmployeeCommissions are
                    // overwritten on each pass, so they end holding the last user's result; users
                    // with 12 and 8 give a heading of 20 and a stored total of 8. With no user IDs
                    // the heading shows 0.
                    foreach (var u in pData.UserIDs)
                    {
                        DataModel EmployeeCommissions = await getEmployeeCommissionsDataForCashUpView(u, pData.CashupIDs, rev.ID, pTerminalNos);
                        displayItems.EmployeeCommissions = EmployeeCommissions;
                        totals.TotalEmployeeCommissions = EmployeeCommissions.TotalAmount;
                        totalExp += (totalAmount += EmployeeCommissions.TotalAmount);
                    }
                    TransCashupItem itmCashUpHeaderFifteen = item.Row;
                    itmCashUpHeaderFifteen.CaptDate = string.Empty;
                    itmCashUpHeaderFifteen.EffDate = string.Empty;
                    itmCashUpHeaderFifteen.BankDate = string.Empty;
                    itmCashUpHeaderFifteen.ReservationID = string.Empty;
                    itmCashUpHeaderFifteen.Table = string.Empty;
                    itmCashUpHeaderFifteen.Invoice = string.Empty;
                    itmCashUpHeaderFifteen.ProductName = string.Empty;
                    itmCashUpHeaderFifteen.DescriptionComments = string.Empty;
                    itmCashUpHeaderFifteen.Amount = totalAmount;
                    itmCashUpHeaderFifteen.ForexAmount = 0;
                    itmCashUpHeaderFifteen.Guest = string.Empty;
                    itmCashUpHeaderFifteen.UserName = string.Empty;
                    itmCashUpHeaderFifteen.OriginalUser = string.Empty;
                    item.Row = itmCashUpHeaderFifteen;
                    items.Add(item);

                    // GrandTotal uses the same terms as Balance, summing the TotalPayments and
                    // TotalRefunds lists, which hold the same per-type totals. It does not add the
                    // posted gratuity total before subtracting it, so it equals Balance less
                    // posted gratuities; in the example above that is 755 − 5 = 750. Employee
                    // commissions enter neither figure.
                    totals.GrandTotal = revenue + totals.TotalPayments.Sum(x => x.TotalAmount) + totals.TotalRefunds.Sum(x => x.TotalAmount) + totals.TotalGratuities - 
                        (totals.TotalPostedSales + totals.TotalPostedExpenses + totals.TotalPostedPayments + totals.TotalPostedGratuities);
                    reportTotals.FinalTotals = totals;
                    
                    // A centre is kept only if revenueHasData accepts its DisplayData; otherwise
                    // everything built for it is dropped. Kept centres are added in the order of
                    // luRevenues.
                    if (revenueHasData(displayItems))
                    {
                        allItems.ReportTotals = totals;
                        allItems.DropDownItems = displayItems;
                        allItems.HeaderRows = items;
                        revItem.RevenueCentresTrans = allItems;
                        allRevItems.Add(revItem);
                        allItems = new CashUpContentModel();
                        totals = new DisplayFinalTotal();
                        item = new CashUpHeadingModel();
                        displayItems = new DisplayData();
                        reportTotals = new DisplayFinalTotalList();
                    }
                }
                // The list can be empty when no centre passes revenueHasData, but it is not null
                // on a normal return.
                return allRevItems;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, string.Empty, ex);
                // A bare throw rethrows the original exception with its stack trace intact, after
                // the log entry is written.
                throw;
            }
        }
    }
}
