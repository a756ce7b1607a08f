/*
 * Serves reports over HTTP GET from the GetController partial class, grouped in regions that
 * follow the TorteBex report namespaces. Each action takes its arguments from the request, creates
 * a new report object, awaits one report method with those arguments and returns the resulting
 * ReportModel. Four actions also take pStoreOnline. When it is true, they start the same work on a
 * thread-pool task that converts the result with ConvertToExcel and passes it to
 * HelperClass.SaveToFile with a title and the user ID, and the request returns null without
 * waiting. The two stock-take actions instead call GenerateExcel and then ToReport on one
 * instance, and no action keeps state between requests.
 */
namespace WEBAPI.Controllers
{
    using global::WEBAPI.Attributes;
    using Infrastructure.Common.Models;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Options;
    using Newtonsoft.Json;
    using System;
    using System.Threading.Tasks;

    public partial class GetController : Controller
    {
        #region TorteBex
        #region Invoices
        /// <summary>
        /// Returns the report directly, or, when pStoreOnline is true, queues it to be saved as an
        /// Excel file for pActiveUserID and returns null. pActiveUserID is only used on the stored
        /// path. pStoreOnline defaults to false, so a call that omits it gets the report in the
        /// response.
        /// </summary>
        [HttpGet("GetInvoiceTransByGLCodeReport")]
        public async Task<ReportModel> GetInvoiceTransByGLCodeReport(DateTime pStartDate, DateTime pEndDate, int pByDate, int pActiveUserID, bool pStoreOnline = false)
        {
            // For example, pStoreOnline=true with pActiveUserID=12 takes this branch. The response
            // carries no report, and the file is saved for user 12 only once the background task
            // finishes.
            if (pStoreOnline)
            {
                // The task is discarded rather than awaited, so the action returns before the
                // report is built, and any exception thrown inside the task does not reach this
                // request's caller. The lambda reads only captured parameter values and uses no
                // request objects.
                _ = Task.Run(async () =>
                {
                    var report = new TorteBex.Invoices.InvoiceTransByGLCode();
                    // This is the same call as in the direct branch, so both paths build the same
                    // ReportModel for the same arguments.
                    ReportModel Result = await report.GetInvoiceTransByGLCodeReport(pStartDate, pEndDate, pByDate);
                    // Conversion starts only after the report has been awaited. SaveToFile
                    // receives the converted report, the fixed title and pActiveUserID.
                    await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(Result), "Invoiced Transactions by GL Codes", pActiveUserID);
                });
                // This null is returned before the background task completes, so callers must not
                // expect a ReportModel when pStoreOnline is true.
                return null;
            }
            else
            {
                // On the direct path, the report is built within the request and its ReportModel
                // becomes the response.
                var report = new TorteBex.Invoices.InvoiceTransByGLCode();
                ReportModel Result = await report.GetInvoiceTransByGLCodeReport(pStartDate, pEndDate, pByDate);
                return Result;
            }
        }

        /// <summary>
        /// pEntity and pEffective are forwarded unchanged as ints, and this action does no
        /// validation of its own.
        /// </summary>
        [HttpGet("GetDepartmentalIncomeForAllReport")]
        public async Task<ReportModel> GetDepartmentalIncomeForAllReport(DateTime pStartDate, DateTime pEndDate, int pEntity, int pEffective)
        {
            var report = new TorteBex.Invoices.DepartmentalInvoices();
            ReportModel Result = await report.GetDepartmentalIncomeForAllReport(pStartDate, pEndDate, pEntity, pEffective);
            return Result;
        }

        /// <summary>
        /// Follows the same two-path shape as GetInvoiceTransByGLCodeReport, with pIncludeESD as
        /// the fourth report argument. A change to the report arguments has to be made in both
        /// branches.
        /// </summary>
        [HttpGet("GetInvoiceDetailsReport")]
        public async Task<ReportModel> GetInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate, bool pIncludeESD, int pActiveUserID, bool pStoreOnline = false)
        {
            if (pStoreOnline)
            {
                // Uses the same discarded background task as the GL-code action, so its result is
                // written to a file and never returned.
                _ = Task.Run(async () =>
                {
                    var report = new TorteBex.Invoices.InvoiceDetails();
                    ReportModel Result = await report.GetInvoiceDetailsReport(pStartDate, pEndDate, pByDate, pIncludeESD);
                    await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(Result), "Invoice Details", pActiveUserID);
                });
                return null;
            }
            else
            {
                var report = new TorteBex.Invoices.InvoiceDetails();
                ReportModel Result = await report.GetInvoiceDetailsReport(pStartDate, pEndDate, pByDate, pIncludeESD);
                return Result;
            }
        }
        #endregion

        #region Key_Statistics

        /// <summary>
        /// There is no user ID or store flag, so this report is always returned in the response.
        /// </summary>
        [HttpGet("GenerateManagementStatisticsReport")]
        public async Task<ReportModel> GenerateManagementStatisticsReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.Key_Statistics.ManagementStatistics();
            ReportModel Result = await report.ManagementStatisticsReport(pStartDate, pEndDate);
            return Result;
        }
        #endregion

        #region Marketing

        /// <summary>
        /// Takes a single start date rather than a range, plus pAccountID, and forwards both as
        /// given.
        /// </summary>
        [HttpGet("GetIncomePercentageByRateReport")]
        public async Task<ReportModel> GetIncomePercentageByRateReport(DateTime pStartDate, int pAccountID)
        {
            var report = new TorteBex.Marketing.IncomePercentageByRate();
            ReportModel Result = await report.IncomePercentageByRateReport(pStartDate, pAccountID);
            return Result;
        }
        #endregion

        #region Month_End
        [HttpGet("GenerateViewSelectedMonthEndReport")]
        public async Task<ReportModel> GenerateViewSelectedMonthEndReport(int pMonthEndID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter)
        {
            var report = new TorteBex.Month_End.ViewSelected();
            // The fifth argument is fixed to false, so callers of this endpoint cannot change it.
            ReportModel Result = await report.ViewSelectedReport(pMonthEndID, pSummarise, pGroupAccounts, pMonthEndFilter, false);
            return Result;
        }
        #endregion

        #region Patron_and_Employee_Accounts
        /// <summary>
        /// Every action in this region forwards a date range, plus any flags, and returns its
        /// report in the response; none has a stored path.
        /// </summary>
        [HttpGet("GetAccountDepositsAppliedReport")]
        public async Task<ReportModel> GetAccountDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.Patron_and_Employee_Accounts.AccountDepositsApplied();
            ReportModel Result = await report.AccountDepositsAppliedReport(pStartDate, pEndDate);
            return Result;
        }

        [HttpGet("GetAccountDepositsReceivedReport")]
        public async Task<ReportModel> GetAccountDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.Patron_and_Employee_Accounts.AccountDepositsReceived();
            ReportModel Result = await report.AccountDepositsReceivedReport(pStartDate, pEndDate);
            return Result;
        }

        [HttpGet("GetAccountPaymentsReceivedReport")]
        public async Task<ReportModel> GetAccountPaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.Patron_and_Employee_Accounts.PaymentsReceived();
            ReportModel Result = await report.PaymentsReceivedReport(pStartDate, pEndDate);
            return Result;
        }

        /// <summary>
        /// pEffective and pCreated are forwarded as two separate flags, and this action does not
        /// enforce any combination of them.
        /// </summary>
        [HttpGet("GetDetailedActiveInvoicesReport")]
        public async Task<ReportModel> GetDetailedActiveInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            var report = new TorteBex.Patron_and_Employee_Accounts.DetailedActiveInvoices();
            ReportModel Result = await report.DetailedActiveInvoicesReport(pStartDate, pEndDate, pEffective, pCreated);
            return Result;
        }

        /// <summary>
        /// Same inputs as the active-invoices action, plus pCancelled as a third flag.
        /// </summary>
        [HttpGet("GetDetailedCancelledInvoicesReport")]
        public async Task<ReportModel> GetDetailedCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated, bool pCancelled)
        {
            var report = new TorteBex.Patron_and_Employee_Accounts.DetailedCancelledInvoices();
            ReportModel Result = await report.DetailedCancelledInvoicesReport(pStartDate, pEndDate, pEffective, pCreated, pCancelled);
            return Result;
        }

        /// <summary>
        /// Query values bind to parameters by name, so reordering the parameters would not change
        /// binding. Reordering the call arguments would, because pCharges, pExpenses and pPayments
        /// are passed by position.
        /// </summary>
        [HttpGet("GetUninvoicedTransAccountsReport")]
        public async Task<ReportModel> GetUninvoicedTransAccountsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            var report = new TorteBex.Patron_and_Employee_Accounts.UninvoicedTransactionsAccounts();
            ReportModel Result = await report.UninvoicedTransactionsAccountsReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
            return Result;
        }
        #endregion

        #region POS_And_Stock
        /// <summary>
        /// Builds and then reads on one instance: GenerateExcel is awaited before ToReport is
        /// called on the same object, and the code keeps that order.
        /// </summary>
        [HttpGet("StockTakeVarianceReport")]
        public async Task<ReportModel> StockTakeVarianceReport(int pScheduleID, int pStorageAreaID, bool pIsSummary, bool pInclZeroVariances)
        {
            // pIsSummary is given once at construction rather than to either later call.
            var report = new TorteBex.POS_And_Stock.StockTakeVariance(pIsSummary);
            await report.GenerateExcel(pScheduleID, pStorageAreaID, pInclZeroVariances);
            // ToReport is awaited here but not in StockTakeItemListReport, where it returns a
            // ReportModel directly.
            var result = await report.ToReport();
            return result;
        }

        /// <summary>
        /// pOrderBy binds to the StockTakeList.OrderByType enum. ASP.NET Core model binding accepts
        /// either the member name or its numeric value from the query string.
        /// </summary>
        [HttpGet("StockTakeItemListReport")]
        public async Task<ReportModel> StockTakeItemListReport(int pScheduleID, int pStorageAreaID, TorteBex.POS_And_Stock.StockTakeList.OrderByType pOrderBy)
        {
            var report = new TorteBex.POS_And_Stock.StockTakeList();
            await report.GenerateExcel(pScheduleID, pStorageAreaID, pOrderBy);
            // ToReport is synchronous here, and the async method wraps its value in the returned
            // task.
            return report.ToReport();
        }

        /// <summary>
        /// pIsAllProducts is forwarded together with pCategoryID, and this action does not check
        /// one against the other.
        /// </summary>
        [HttpGet("GetStockMarginsReport")]
        public async Task<ReportModel> GetStockMarginsReport(int pStorageAreaID, int pCategoryID, bool pIsAllProducts)
        {
            var report = new TorteBex.POS_And_Stock.StockMargins();
            ReportModel Result = await report.StockMarginsReport(pStorageAreaID, pCategoryID, pIsAllProducts);
            return Result;
        }

        [HttpGet("GetStockOnHandReport")]
        public async Task<ReportModel> GetStockOnHandReport(int pStorageAreaID, int pCategoryID, int pSubCategoryID, bool pShowBulkProducts)
        {
            var report = new TorteBex.POS_And_Stock.StockOnHand();
            ReportModel Result = await report.StockOnHandReport(pStorageAreaID, pCategoryID, pSubCategoryID, pShowBulkProducts);
            return Result;
        }

        [HttpGet("GetIssuedStockStorageAreaReport")]
        public async Task<ReportModel> GetIssuedStockStorageAreaReport(DateTime pStartDate, DateTime pEndDate, int pStorageAreaID)
        {
            var report = new TorteBex.POS_And_Stock.IssuedStockStorageArea();
            ReportModel Result = await report.IssuedStockStorageAreaReport(pStartDate, pEndDate, pStorageAreaID);
            return Result;
        }

        /// <summary>
        /// Seven filters are forwarded by position. The from and to storage area IDs are adjacent
        /// ints, so swapping them in the call would still compile but change the report.
        /// </summary>
        [HttpGet("GetStockTransferReport")]
        public async Task<ReportModel> GetStockTransferReport(DateTime pStartDate, DateTime pEndDate, int pFromStorageAreaID, int pToStorageAreaID, int pProductID, int pCategoryID, int pSubCategoryID)
        {
            var report = new TorteBex.POS_And_Stock.StockTransfer();
            ReportModel Result = await report.StockTransferReport(pStartDate, pEndDate, pFromStorageAreaID, pToStorageAreaID, pProductID, pCategoryID, pSubCategoryID);
            return Result;
        }

        [HttpGet("GetSelectedStockTransferReport")]
        public async Task<ReportModel> GetSelectedStockTransferReport(DateTime pDate, int pUserID)
        {
            // Shares the StockTransfer class with GetStockTransferReport but calls its
            // selected-transfer method, keyed by a date and a user ID.
            var report = new TorteBex.POS_And_Stock.StockTransfer();
            ReportModel Result = await report.SelectedStockTransferReport(pDate, pUserID);
            return Result;
        }

        [HttpGet("GetIncomeSalesTypeReport")]
        public async Task<ReportModel> GetIncomeSalesTypeReport(DateTime pStartDate, DateTime pEndDate, int pStatusID)
        {
            var report = new TorteBex.POS_And_Stock.IncomeBySalesType();
            ReportModel Result = await report.IncomeBySalesTypeReport(pStartDate, pEndDate, pStatusID);
            return Result;
        }

        [HttpGet("GetPromotionalLossReport")]
        public async Task<ReportModel> GetPromotionalLossReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pProductID)
        {
            var report = new TorteBex.POS_And_Stock.PromotionalLoss();
            ReportModel Result = await report.PromotionalLossReport(pStartDate, pEndDate, pCategoryID, pProductID);
            return Result;
        }

        /// <summary>
        /// pInclLordaliaVariance, pFilterByDateCreated and pSplitBySubCategory are bools passed by
        /// position, so the argument order must match the report method's parameter order.
        /// </summary>
        [HttpGet("GetGoodsReceivedByCatReport")]
        public async Task<ReportModel> GetGoodsReceivedByCatReport(DateTime pStartDate, DateTime pEndDate, bool pInclLordaliaVariance, int pCategoryID, int pSubCategoryID, bool pFilterByDateCreated, bool pSplitBySubCategory)
        {
            var report = new TorteBex.POS_And_Stock.GoodsReceivedPerCat();
            ReportModel Result = await report.GoodsReceivedPerCatReport(pStartDate, pEndDate, pInclLordaliaVariance, pCategoryID, pSubCategoryID, pFilterByDateCreated, pSplitBySubCategory);
            return Result;
        }

        /// <summary>
        /// Uses the same pInclLordaliaVariance and pFilterByDateCreated flags as the per-category
        /// action, with pSupplierID in place of the category filters.
        /// </summary>
        [HttpGet("GetGoodsReceivedBySupplierReport")]
        public async Task<ReportModel> GetGoodsReceivedBySupplierReport(DateTime pStartDate, DateTime pEndDate, bool pInclLordaliaVariance, int pSupplierID, bool pFilterByDateCreated)
        {
            var report = new TorteBex.POS_And_Stock.GoodsReceivedPerSupplier();
            ReportModel Result = await report.GoodsReceivedPerSupplierReport(pStartDate, pEndDate, pInclLordaliaVariance, pSupplierID, pFilterByDateCreated);
            return Result;
        }

        [HttpGet("GetGrossProfitReport")]
        public async Task<ReportModel> GetGrossProfitReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
        {
            var report = new TorteBex.POS_And_Stock.GrossProfit();
            ReportModel Result = await report.GrossProfitReport(pStartDate, pEndDate, pByCreated);
            return Result;
        }

        /// <summary>
        /// Same three inputs as GetGrossProfitReport, with no product count. GetBottomMoversReport
        /// and GetHighestProfitItemsReport take that count as pProducts.
        /// </summary>
        [HttpGet("TopTwentyProductsReport")]
        public async Task<ReportModel> TopTwentyProductsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
        {
            var report = new TorteBex.POS_And_Stock.TopTwentyProducts();
            ReportModel Result = await report.TopTwentyProductsReport(pStartDate, pEndDate, pByCreated);
            return Result;
        }

        /// <summary>
        /// pProducts is passed as given; this action does not reject zero or negative values.
        /// </summary>
        [HttpGet("GetBottomMoversReport")]
        public async Task<ReportModel> GetBottomMoversReport(DateTime pStartDate, DateTime pEndDate, bool pUseMainCat, int pProducts, int pCategoryID)
        {
            var report = new TorteBex.POS_And_Stock.BottomMovers();
            ReportModel Result = await report.BottomMoversReport(pStartDate, pEndDate, pUseMainCat, pProducts, pCategoryID);
            return Result;
        }

        [HttpGet("GetHighestProfitItemsReport")]
        public async Task<ReportModel> GetHighestProfitItemsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated, int pProducts)
        {
            var report = new TorteBex.POS_And_Stock.HighestProfitItems();
            ReportModel Result = await report.HighestProfitItemsReport(pStartDate, pEndDate, pByCreated, pProducts);
            return Result;
        }

        /// <summary>
        /// All six values are forwarded in declaration order, and four of them are bool or int
        /// flags that the compiler cannot tell apart by meaning.
        /// </summary>
        [HttpGet("GetGoodsReceivedReport")]
        public async Task<ReportModel> GetGoodsReceivedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, bool pLordaliaVariance, int pEmployee, bool pFilterByDateCreated)
        {
            var report = new TorteBex.POS_And_Stock.GoodsReceived();
            ReportModel Result = await report.GoodsReceivedReport(pStartDate, pEndDate, pByDate, pLordaliaVariance, pEmployee, pFilterByDateCreated);
            return Result;
        }

        /// <summary>
        /// Fetches one goods-received entry by the string pOrderNumber, which is passed on without
        /// any check here.
        /// </summary>
        [HttpGet("GetSelectedGoodsReceivedReport")]
        public async Task<ReportModel> GetSelectedGoodsReceivedReport(string pOrderNumber)
        {
            var report = new TorteBex.POS_And_Stock.GoodsReceived();
            ReportModel Result = await report.SelectedGoodsReceivedReport(pOrderNumber);
            return Result;
        }

        [HttpGet("GetGoodsReturnedReport")]
        public async Task<ReportModel> GetGoodsReturnedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, int pEmployee)
        {
            var report = new TorteBex.POS_And_Stock.GoodsReturned();
            ReportModel Result = await report.GoodsReturnedReport(pStartDate, pEndDate, pByDate, pEmployee);
            return Result;
        }

        [HttpGet("GetIssuedStockReport")]
        public async Task<ReportModel> GetIssuedStockReport(DateTime pStartDate, DateTime pEndDate, int pEmployee)
        {
            var report = new TorteBex.POS_And_Stock.IssuedStock();
            ReportModel Result = await report.IssuedStockReport(pStartDate, pEndDate, pEmployee);
            return Result;
        }

        /// <summary>
        /// Uses the same IssuedStock class as GetIssuedStockReport, but selects one issue by its
        /// date and issuing user.
        /// </summary>
        [HttpGet("GetSelectedIssuedStockReport")]
        public async Task<ReportModel> GetSelectedIssuedStockReport(DateTime pIssueDate, int pIssueUserID)
        {
            var report = new TorteBex.POS_And_Stock.IssuedStock();
            ReportModel Result = await report.SelectedIssuedStockReport(pIssueDate, pIssueUserID);
            return Result;
        }

        /// <summary>
        /// Unlike the invoice actions, pStoreOnline has no default value in this signature.
        /// </summary>
        [HttpGet("GetPricelistReport")]
        public async Task<ReportModel> GetPricelistReport(int pRateID, bool pStockOnHandOnly, bool pRecalculate, int pActiveUserID, bool pStoreOnline)
        {
            if (pStoreOnline)
            {
                // This is the background path; as in the invoice actions, the task is not awaited
                // and the request ends with null.
                _ = Task.Run(async () =>
                {
                    var report = new TorteBex.POS_And_Stock.Pricelist();
                    // pActiveUserID reaches PricelistReport on both paths, not only SaveToFile.
                    // The fourth argument is fixed to false, and pRecalculate is passed last
                    // rather than in signature order.
                    ReportModel Result = await report.PricelistReport(pRateID, pStockOnHandOnly, pActiveUserID, false, pRecalculate);
                    await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(Result), "Pricelist", pActiveUserID);
                });
                return null;
            }
            else
            {
                var report = new TorteBex.POS_And_Stock.Pricelist();
                // This call is identical to the one on the background path, so both paths build
                // the same report for the same inputs.
                ReportModel Result = await report.PricelistReport(pRateID, pStockOnHandOnly, pActiveUserID, false, pRecalculate);
                return Result;
            }
        }

        [HttpGet("GetCoversReport")]
        public async Task<ReportModel> GetCoversReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.POS_And_Stock.Covers();
            ReportModel Result = await report.CoversReport(pStartDate, pEndDate);
            return Result;
        }

        [HttpGet("GetStockLossReport")]
        public async Task<ReportModel> GetStockLossReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.POS_And_Stock.StockLoss();
            ReportModel Result = await report.StockLossReport(pStartDate, pEndDate);
            return Result;
        }

        /// <summary>
        /// Takes no query parameters, and the report method is called with no arguments.
        /// </summary>
        [HttpGet("GetStockOnHandPerProductReport")]
        public async Task<ReportModel> GetStockOnHandPerProductReport()
        {
            var report = new TorteBex.POS_And_Stock.StockOnHandPerProduct();
            ReportModel Result = await report.StockOnHandPerProductReport();
            return Result;
        }

        /// <summary>
        /// pActiveUserID reaches the report method on both paths, while pStoreOnline chooses
        /// between returning the report and storing it.
        /// </summary>
        [HttpGet("GetRecipeProductReport")]
        public async Task<ReportModel> GetRecipeProductReport(bool pRecalculate, int pActiveUserID, bool pStoreOnline)
        {
            if (pStoreOnline)
            {
                _ = Task.Run(async () =>
                {
                    var report = new TorteBex.POS_And_Stock.RecipeProducts();
                    // The third argument is fixed to false on both paths.
                    ReportModel Result = await report.RecipeProductsReport(pRecalculate, pActiveUserID, false);
                    await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(Result), "Recipe Products", pActiveUserID);
                });
                return null;
            }
            else
            {
                var report = new TorteBex.POS_And_Stock.RecipeProducts();
                ReportModel Result = await report.RecipeProductsReport(pRecalculate, pActiveUserID, false);
                return Result;
            }
        }

        [HttpGet("GetIncomeAnalCatReport")]
        public async Task<ReportModel> GetIncomeAnalCatReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.POS_And_Stock.IncomeAnalByCategory();
            ReportModel Result = await report.IncomeAnalByCategoryReport(pStartDate, pEndDate);
            return Result;
        }

        [HttpGet("GetVoidedPOSTransactionsReport")]
        public async Task<ReportModel> GetVoidedPOSTransactionsReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.POS_And_Stock.VoidedPOSTransactions();
            ReportModel Result = await report.VoidedPOSTransactionsReport(pStartDate, pEndDate);
            return Result;
        }

        [HttpGet("GetIssuedStockUserReport")]
        public async Task<ReportModel> GetIssuedStockUserReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.POS_And_Stock.IssuedStockPerUser();
            ReportModel Result = await report.IssuedStockPerUserReport(pStartDate, pEndDate);
            return Result;
        }

        /// <summary>
        /// pReason is a free-text string forwarded as given, and this action does not check it for
        /// null or empty.
        /// </summary>
        [HttpGet("GetIssuedStockReasonReport")]
        public async Task<ReportModel> GetIssuedStockReasonReport(DateTime pStartDate, DateTime pEndDate, string pReason)
        {
            var report = new TorteBex.POS_And_Stock.IssuedStockByReasons();
            ReportModel Result = await report.IssuedStockByReasonsReport(pStartDate, pEndDate, pReason);
            return Result;
        }

        /// <summary>
        /// The three flags and two category IDs are forwarded by position in the order
        /// ProductListReport declares them.
        /// </summary>
        [HttpGet("GetProductListReport")]
        public async Task<ReportModel> GetProductListReport(bool pNotActive, bool pByProduct, int pCategoryID, int pSubCategoryID, bool pMainCategory)
        {
            var report = new TorteBex.POS_And_Stock.ProductList();
            ReportModel Result = await report.ProductListReport(pNotActive, pByProduct, pCategoryID, pSubCategoryID, pMainCategory);
            return Result;
        }

        [HttpGet("GetIncomeTypeReport")]
        public async Task<ReportModel> GetIncomeTypeReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.POS_And_Stock.IncomeByType();
            ReportModel Result = await report.IncomeByTypeReport(pStartDate, pEndDate);
            return Result;
        }

        [HttpGet("GetDailyPrepSheetReport")]
        public async Task<ReportModel> GetDailyPrepSheetReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.POS_And_Stock.DailyPrepSheet();
            ReportModel Result = await report.DailyPrepSheetReport(pStartDate, pEndDate);
            return Result;
        }
        #endregion

        #region Reservations

        /// <summary>
        /// Every reservation action forwards a start date, plus an end date or display flags where
        /// present, and returns the report in the response.
        /// </summary>
        [HttpGet("GenerateNoShowsReport")]
        public async Task<ReportModel> GenerateNoShowsReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.Reservations.NoShows();
            ReportModel Result = await report.NoShowsReport(pStartDate, pEndDate);
            return Result;
        }

        /// <summary>
        /// Takes only pStartDate, and no end date is sent to the report.
        /// </summary>
        [HttpGet("GetReservationMonthlyReport")]
        public async Task<ReportModel> GetReservationMonthlyReport(DateTime pStartDate)
        {
            var report = new TorteBex.Reservations.ReservationMonthly();
            ReportModel Result = await report.ReservationMonthlyReport(pStartDate);
            return Result;
        }

        /// <summary>
        /// pInclRemarks and pGroupNameAndPax are forwarded in this order after the start date.
        /// </summary>
        [HttpGet("GetReservationWeeklyReport")]
        public async Task<ReportModel> GetReservationWeeklyReport(DateTime pStartDate, bool pInclRemarks, bool pGroupNameAndPax)
        {
            var report = new TorteBex.Reservations.ReservationWeekly();
            ReportModel Result = await report.ReservationWeeklyReport(pStartDate, pInclRemarks, pGroupNameAndPax);
            return Result;
        }

        [HttpGet("GetHospitalityReport")]
        public async Task<ReportModel> GetHospitalityReport(DateTime pStartDate, DateTime pEndDate)
        {
            var report = new TorteBex.Reservations.Hospitality();
            ReportModel Result = await report.HospitalityReport(pStartDate, pEndDate);
            return Result;
        }
        #endregion
        #endregion
    }
}
