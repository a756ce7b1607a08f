/*
 * Serves month-end, point-of-sale and stock, reservation, revenue and system reports as POST
 * endpoints on the partial PostController. Each action is a thin pass-through to a report class in
 * the TorteBex namespaces, or to BelraBex for one invoice layout action. Per request, an action
 * builds a report object, hands it the bound parameters unchanged and returns the ReportModel,
 * byte array or transaction list that object produces, so actions share no state between requests.
 * Three actions branch on a pStoreOnline flag: when it is set, they build the report on a
 * background task, convert it to Excel, save it under the active user's ID and answer at once with
 * null.
 */
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Runtime.InteropServices.JavaScript;
using System.Text;
using System.Text.Json;
using WEBAPI.Attributes;
// using WEBAPI.Filters; (no such namespace: nothing of it is used)
// using WEBAPI.Infrastructure.Attributes; (no such namespace: nothing of it is used)

namespace WEBAPI.Controllers
{
    public partial class PostController : Controller
    {

        #region Month End

        /// <summary>
        /// Month-end balances are selected by a start and end date, while the cashflow and movement
        /// actions below identify a month-end period by its ID instead.
        /// </summary>
        [HttpPost("GetMonthEndBalanceReport")]
        public async Task<ReportModel> GetMonthEndBalanceReport(DateTime pStartDate, DateTime pEndDate)
        {
            TorteBex.Month_End.MonthEndBalances vReport = new TorteBex.Month_End.MonthEndBalances();
            return await vReport.GetMonthEndBalanceReport(pStartDate, pEndDate);
        }

        /// <summary>
        /// The summary and the detailed cashflow actions take the same pMonthEndID, so a client can
        /// request both views of one period with the same key.
        /// </summary>
        [HttpPost("GetMonthEndCashflowSummaryReport")]
        public async Task<ReportModel> GetMonthEndCashflowSummaryReport(int pMonthEndID)
        {
            TorteBex.Month_End.MonthEndCashflowSummary vReport = new TorteBex.Month_End.MonthEndCashflowSummary();
            return await vReport.GetMonthEndCashflowSummaryReport(pMonthEndID);
        }

        [HttpPost("GetMonthEndCashflowDetailedReport")]
        public async Task<ReportModel> GetMonthEndCashflowDetailedReport(int pMonthEndID)
        {
            TorteBex.Month_End.MonthEndCashflowDetailed vReport = new TorteBex.Month_End.MonthEndCashflowDetailed();
            return await vReport.GetMonthEndCashflowDetailedReport(pMonthEndID);
        }

        [HttpPost("GetMonthEndMovementReport")]
        public async Task<ReportModel> GetMonthEndMovementReport(int pMonthEndID)
        {
            // The movement report comes from DebtorMonthlyMovement, a differently named class from
            // the other month-end reports, but it is keyed by the same month-end ID.
            TorteBex.Month_End.DebtorMonthlyMovement vReport = new TorteBex.Month_End.DebtorMonthlyMovement();
            return await vReport.GetMonthEndMovementReport(pMonthEndID);
        }

        /// <summary>
        /// Takes no parameters at all, so which allocations count as outstanding is decided
        /// entirely inside MonthEndOutstandingAllocations.
        /// </summary>
        [HttpPost("GetMonthOutstandingAllocationsReport")]
        public async Task<ReportModel> GetMonthOutstandingAllocationsReport()
        {
            TorteBex.Month_End.MonthEndOutstandingAllocations vReport = new TorteBex.Month_End.MonthEndOutstandingAllocations();
            return await vReport.GetMonthOutstandingAllocationsReport();
        }

        #endregion


        #region POS & Stock

        /// <summary>
        /// pGroupBy, pCategoryID and pSubCategoryID are plain integers forwarded without any check
        /// here, so any range rules for them live in IncomeAnalysis.
        /// </summary>
        [HttpPost("GetIncomeAnalReport")]
        public async Task<ReportModel> GetIncomeAnalReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pSubCategoryID, int pGroupBy)
        {
            TorteBex.POS_And_Stock.IncomeAnalysis vReport = new TorteBex.POS_And_Stock.IncomeAnalysis();
            return await vReport.IncomeAnalysisReport(pStartDate, pEndDate, pCategoryID, pSubCategoryID, pGroupBy);
        }

        /// <summary>
        /// Every selection criterion for this report arrives in one StorageAreaVarianceStruct,
        /// which is forwarded as bound.
        /// </summary>
        [HttpPost("GetStorageAreaVarianceReport")]
        public async Task<ReportModel> GetStorageAreaVarianceReport(StorageAreaVarianceStruct pSelected)
        {
            TorteBex.POS_And_Stock.StorageAreaVariance vReport = new TorteBex.POS_And_Stock.StorageAreaVariance();
            return await vReport.StorageAreaVarianceReport(pSelected);
        }

        /// <summary>
        /// The two awaited calls run in order on one instance: GenerateExcel first, with the five
        /// IDs and a fixed true, then ToReport, which takes no arguments and so works from what
        /// that instance holds after the first call.
        /// </summary>
        [HttpPost("GetProductMovementAnalysisReport")]
        public async Task<ReportModel> GetProductMovementAnalysisReport(int pStockCloseID, int pStockScheduleID, int pStockOtherID, int pProductID, int pStorageAreaID, int pActiveUserID,
                                                                        bool pStoreOnline = false)
        {
            TorteBex.POS_And_Stock.ProductMovementAnalysis report = new TorteBex.POS_And_Stock.ProductMovementAnalysis(); // the report as 019 builds it (GenerateExcel, then ToReport)
            await report.GenerateExcel(pStockCloseID, pStockScheduleID, pStockOtherID, pProductID, pStorageAreaID, true);
            return await report.ToReport();
        }
        
        /// <summary>
        /// Shares the GenerateExcel step with the action above but returns the workbook as bytes;
        /// GetBytes takes no arguments and is not awaited, so it depends on GenerateExcel having
        /// finished on the same instance first.
        /// </summary>
        [HttpPost("GetProductMovementAnalysisReportExcel")]
        public async Task<byte[]> GetProductMovementAnalysisReportExcel(int pStockCloseID, int pStockScheduleID, int pStockOtherID, int pProductID, int pStorageAreaID)
        {
            TorteBex.POS_And_Stock.ProductMovementAnalysis report = new TorteBex.POS_And_Stock.ProductMovementAnalysis();
            await report.GenerateExcel(pStockCloseID, pStockScheduleID, pStockOtherID, pProductID, pStorageAreaID, true);

            return report.GetBytes();
        }
        
        #endregion


        #region Reservation Reports

        #region Activity Schedule

        /// <summary>
        /// The product type list is forwarded with the date range; what an empty list selects is
        /// left to ActivitySchedule.
        /// </summary>
        [HttpPost("GetActivityScheduleReport")]
        public async Task<ReportModel> GetActivityScheduleReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            TorteBex.Reservations.ActivitySchedule vReport = new TorteBex.Reservations.ActivitySchedule();
            return await vReport.ActivityScheduleReport(pStartDate, pEndDate, pProductTypes);
        }

        #endregion

        #region Outstanding Balances

        /// <summary>
        /// One report class serves outstanding balances in two forms: this action returns the
        /// viewer model and the next returns a workbook as bytes, both taking the same three
        /// parameters so one selection can be fetched either way.
        /// </summary>
        [HttpPost("GenerateOutstandingBalancesReport")]
        public async Task<ReportModel> GenerateOutstandingBalancesReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            TorteBex.Reservations.OutstandingBalances vReport = new TorteBex.Reservations.OutstandingBalances();
            return await vReport.OutstandingBalancesReport(pStartDate, pEndDate, pReservationStatus);
        }

        [HttpPost("GetOutstandingBalancesReportExcel")]
        public async Task<byte[]> GetOutstandingBalancesReportExcel(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            TorteBex.Reservations.OutstandingBalances vReport = new TorteBex.Reservations.OutstandingBalances();
            return await vReport.GetOutstandingBalancesWorkbook(pStartDate, pEndDate, pReservationStatus);
        }

        #endregion

        #region Reservation By

        /// <summary>
        /// Most reservation actions below construct ReservationBy and differ only in the method
        /// they call and the filter values they put between the date range and the shared
        /// ReservationByStruct.
        /// </summary>
        [HttpPost("GenerateReservationByStatusReport")]
        public async Task<ReportModel> GenerateReservationByStatusReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByStatusReport(pStartDate, pEndDate, pReservationStatus, pReservationByStruct);
        }

        /// <summary>
        /// Uses ReservationsRevenue rather than ReservationBy and filters by a list of product
        /// types instead of a ReservationByStruct.
        /// </summary>
        [HttpPost("GenerateReservationRevenueReport")]
        public async Task<ReportModel> GenerateReservationRevenueReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            TorteBex.Reservations.ReservationsRevenue vReport = new TorteBex.Reservations.ReservationsRevenue();
            return await vReport.ReservationsRevenueReport(pStartDate, pEndDate, pProductTypes);
        }

        /// <summary>
        /// The voucher filter is a string rather than an ID and is passed through as received.
        /// </summary>
        [HttpPost("GenerateReservationByVoucherReport")]
        public async Task<ReportModel> GenerateReservationByVoucherReport(DateTime pStartDate, DateTime pEndDate, string pVoucher, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByVoucherReport(pStartDate, pEndDate, pVoucher, pReservationByStruct);
        }
        
        /// <summary>
        /// Adds no filter of its own beyond the date range and the struct.
        /// </summary>
        [HttpPost("GenerateReservationListReport")]
        public async Task<ReportModel> GenerateReservationListReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationListReport(pStartDate, pEndDate, pReservationByStruct);
        }
        
        /// <summary>
        /// Builds a ReservationExport report and returns it as a ReportModel, with the same inputs
        /// as the list report above.
        /// </summary>
        [HttpPost("GetReservationExportReport")]
        public async Task<ReportModel> GetReservationExportReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationExport vReport = new TorteBex.Reservations.ReservationExport();
            return await vReport.ReservationExportReport(pStartDate, pEndDate, pReservationByStruct);
        }

        [HttpPost("GenerateReservationByRateReport")]
        public async Task<ReportModel> GenerateReservationByRateReport(DateTime pStartDate, DateTime pEndDate, int pSelectedRate, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByRateReport(pStartDate, pEndDate, pSelectedRate, pReservationByStruct);
        }

        [HttpPost("GenerateReservationByReasonReport")]
        public async Task<ReportModel> GenerateReservationByReasonReport(DateTime pStartDate, DateTime pEndDate, int pResReason, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByReasonReport(pStartDate, pEndDate, pResReason, pReservationByStruct);
        }

        [HttpPost("GenerateOwnWebsiteReport")]
        public async Task<ReportModel> GenerateOwnWebsiteReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.OwnWebsiteReport(pStartDate, pEndDate, pReservationByStruct);
        }
        
        /// <summary>
        /// pCreatedEmployee travels as a flag next to the employee ID; pResEmployeeStruct is the
        /// same ReservationByStruct type the other actions take, under another name.
        /// </summary>
        [HttpPost("GenerateReservationByEmployeeReport")]
        public async Task<ReportModel> GenerateReservationByEmployeeReport(DateTime pStartDate, DateTime pEndDate, int pEmployee, bool pCreatedEmployee, ReservationByStruct pResEmployeeStruct,
                                                                           int pActiveUserID, bool pStoreOnline = false)
        {
            // With pStoreOnline set, the report is produced in the background and saved as an
            // Excel file for pActiveUserID instead of being returned; otherwise it is built and
            // returned inline like the other actions.
            if (pStoreOnline)
            {
                // Task.Run starts the work on the thread pool, and the Task it returns is kept in
                // a local that is never awaited, so the response does not wait for the save and
                // carries nothing about its outcome.
                Task TaskOne = Task.Run(async () =>
                    {
                        TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
                        ReportModel vData = await vReport.ReservationByEmployeeReport(pStartDate, pEndDate, pEmployee, pCreatedEmployee, pResEmployeeStruct);
                        // Inside the task each await completes before the next step: the
                        // ReportModel is built, converted to Excel, then saved under the given
                        // title and user ID.
                        await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(vData), "Reservation By Employee", pActiveUserID);
                    });

                // Returned as soon as the task is started, so a client that sets pStoreOnline gets
                // no report in the response.
                return null;
            }

            // Named vReport2 because C# does not let a local in the enclosing method reuse the
            // name vReport already declared inside the lambda.
            TorteBex.Reservations.ReservationBy vReport2 = new TorteBex.Reservations.ReservationBy();
            return await vReport2.ReservationByEmployeeReport(pStartDate, pEndDate, pEmployee, pCreatedEmployee, pResEmployeeStruct);
        }

        /// <summary>
        /// pUseRepServer is forwarded straight after the filter value, and the same pattern holds
        /// for the business source, ResText1, room, room type, type, province, booked-by and pay
        /// responsibility actions below.
        /// </summary>
        [HttpPost("GenerateReservationByNationalityReport")]
        public async Task<ReportModel> GenerateReservationByNationalityReport(DateTime pStartDate, DateTime pEndDate, int pNationality, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByNationalityReport(pStartDate, pEndDate, pNationality, pUseRepServer, pReservationByStruct);
        }

        [HttpPost("GenerateReservationByBusinessSourceReport")]
        public async Task<ReportModel> GenerateReservationByBusinessSourceReport(DateTime pStartDate, DateTime pEndDate, int pBusSource, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByBusinessSourceReport(pStartDate, pEndDate, pBusSource, pUseRepServer, pReservationByStruct);
        }

        [HttpPost("GenerateReservationByResText1Report")]
        public async Task<ReportModel> GenerateReservationByResText1Report(DateTime pStartDate, DateTime pEndDate, int pResText1, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByResText1Report(pStartDate, pEndDate, pResText1, pUseRepServer, pReservationByStruct);
        }

        [HttpPost("GenerateReservationByRoomReport")]
        public async Task<ReportModel> GenerateReservationByRoomReport(DateTime pStartDate, DateTime pEndDate, int pRoom, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByRoomReport(pStartDate, pEndDate, pRoom, pUseRepServer, pReservationByStruct);
        }

        [HttpPost("GenerateReservationByRoomTypeReport")]
        public async Task<ReportModel> GenerateReservationByRoomTypeReport(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByRoomTypeReport(pStartDate, pEndDate, pRoomType, pUseRepServer, pReservationByStruct);
        }

        /// <summary>
        /// pIncCompTypes is a flag only this action takes; it follows pUseRepServer in the call.
        /// </summary>
        [HttpPost("GenerateReservationByTypeReport")]
        public async Task<ReportModel> GenerateReservationByTypeReport(DateTime pStartDate, DateTime pEndDate, int pType, bool pUseRepServer, bool pIncCompTypes, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByTypeReport(pStartDate, pEndDate, pType, pUseRepServer, pIncCompTypes, pReservationByStruct);
        }

        /// <summary>
        /// Both a country and a province ID are forwarded, country first, ahead of pUseRepServer.
        /// </summary>
        [HttpPost("GenerateReservationByProvinceReport")]
        public async Task<ReportModel> GenerateReservationByProvinceReport(DateTime pStartDate, DateTime pEndDate, int pCountry, int pProvince, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByProvinceReport(pStartDate, pEndDate, pCountry, pProvince, pUseRepServer, pReservationByStruct);
        }

        /// <summary>
        /// The four flags pAll, pAccount, pCompany and pGuest follow pUseRepServer in that order;
        /// which combination selects which reservations is decided in ReservationBy.
        /// </summary>
        [HttpPost("GenerateReservationByBookedByReport")]
        public async Task<ReportModel> GenerateReservationByBookedByReport(DateTime pStartDate, DateTime pEndDate, int pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, bool pGuest, ReservationByStruct pResBookedByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByBookedByReport(pStartDate, pEndDate, pBookedBy, pUseRepServer, pAll, pAccount, pCompany, pGuest, pResBookedByStruct);
        }

        /// <summary>
        /// Takes the booked-by parameters of the action above without pGuest and calls the pay
        /// responsibility report method instead.
        /// </summary>
        [HttpPost("GenerateReservationByPayResponsibilityReport")]
        public async Task<ReportModel> GenerateReservationByPayResponsibilityReport(DateTime pStartDate, DateTime pEndDate, int pBookedBy, bool pUseRepServer, 
                                                                                    bool pAll, bool pAccount, bool pCompany, ReservationByStruct pResBookedByStruct)
        {
            TorteBex.Reservations.ReservationBy vReport = new TorteBex.Reservations.ReservationBy();
            return await vReport.ReservationByPayResponsibilityReport(pStartDate, pEndDate, pBookedBy, pUseRepServer, pAll, pAccount, pCompany, pResBookedByStruct);
        }
        #endregion

        #endregion


        #region Revenue Reports

        /// <summary>
        /// The whole request is one DailyRevenueDetails object, handed to printRevenueVSBudget
        /// unchanged.
        /// </summary>
        [HttpPost("GetRevenueVSBudget")]
        public async Task<ReportModel> GetRevenueVSBudget(DailyRevenueDetails pDailyRevenueDetails)
        {
            TorteBex.Revenue.DailyRevenueVSBudget vReport = new TorteBex.Revenue.DailyRevenueVSBudget();
            return await vReport.printRevenueVSBudget(pDailyRevenueDetails);
        }

        /// <summary>
        /// The four IncomeComp actions each take a single ReportParams and differ only in the class
        /// and method they call: product type, product type monthly, product monthly and product.
        /// </summary>
        [HttpPost("GenerateIncomeCompProductTypeReport")]
        public async Task<ReportModel> GenerateIncomeCompProductTypeReport(ReportParams pParams)
        {
            TorteBex.Revenue.IncomeCompProductType vReport = new TorteBex.Revenue.IncomeCompProductType();
            return await vReport.IncomeCompProductTypeReport(pParams);
        }

        /// <summary>
        /// pComplimentary is forwarded as a flag between the date range and the product type list.
        /// </summary>
        [HttpPost("GenerateRevenueForecastReport")]
        public async Task<ReportModel> GenerateRevenueForecastReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, List<TypeStruct> pProductTypes)
        {
            TorteBex.Revenue.Forecast vReport = new TorteBex.Revenue.Forecast();
            return await vReport.RevenueForecastReport(pStartDate, pEndDate, pComplimentary, pProductTypes);
        }

        [HttpPost("GenerateIncomeCompProductTypeMonthlyReport")]
        public async Task<ReportModel> GenerateIncomeCompProductTypeMonthlyReport(ReportParams pParams)
        {
            TorteBex.Revenue.IncomeCompProductTypeMonthly vReport = new TorteBex.Revenue.IncomeCompProductTypeMonthly();
            return await vReport.IncomeCompProductTypeMonthlyReport(pParams);
        }

        [HttpPost("GetIncomeCompProductMonthlyReport")]
        public async Task<ReportModel> GetIncomeCompProductMonthlyReport(ReportParams pParams)
        {
            TorteBex.Revenue.IncomeCompProductMonthly vReport = new TorteBex.Revenue.IncomeCompProductMonthly();
            return await vReport.IncomeCompProductMonthlyReport(pParams);
        }

        [HttpPost("GetIncomeCompProductReport")]
        public async Task<ReportModel> GetIncomeCompProductReport(ReportParams pParams)
        {
            TorteBex.Revenue.IncomeCompProduct vReport = new TorteBex.Revenue.IncomeCompProduct();
            return await vReport.IncomeCompProductReport(pParams);
        }

        [HttpPost("GetRoomIncomeIclResReport")]
        public async Task<ReportModel> GetRoomIncomeIclResReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            TorteBex.Revenue.RoomIncomeIncludingRes vReport = new TorteBex.Revenue.RoomIncomeIncludingRes();
            return await vReport.RoomIncomeIncludingResReport(pStartDate, pEndDate, pProductTypes);
        }

        /// <summary>
        /// Unlike the room income action above, this one takes a list of ProductTypeStruct rather
        /// than TypeStruct.
        /// </summary>
        [HttpPost("GetRoomIncomeSummarisedByRoomReport")]
        public async Task<ReportModel> GetRoomIncomeSummarisedByRoomReport(DateTime pStartDate, DateTime pEndDate, List<ProductTypeStruct> pProductTypes)
        {
            TorteBex.Revenue.RoomIncomeSummarisedByRoom vReport = new TorteBex.Revenue.RoomIncomeSummarisedByRoom();
            return await vReport.RoomIncomeSummarisedByRoomReport(pStartDate, pEndDate, pProductTypes);
        }

        /// <summary>
        /// The one synchronous action here: it builds the layout from the fields of pData plus two
        /// fixed false flags and reads its Transactions list, with no await, so the request thread
        /// does all the work.
        /// </summary>
        [HttpPost("GetESDInvoicePDFLayoutTrans")]
        public List<sTransDispInfo> GetESDInvoicePDFLayoutTrans(ESDInvoiceTransPostStruct pData)
        {
            BelraBex.SdhTransactionLayout vReport = new BelraBex.SdhTransactionLayout(pData.TransView, pData.Res, pData.Trans, pData.DocType, pData.DoSort, false, false);

            return vReport.Transactions;
        }

        /// <summary>
        /// Filters revenue by the date range and a ReservationByStruct; the two alternative display
        /// actions below take exactly the same inputs.
        /// </summary>
        [HttpPost("GenerateTotalRevSelectedPeriodReport")]
        public async Task<ReportModel> GenerateTotalRevSelectedPeriodReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Revenue.TotalRevenueSelected vReport = new TorteBex.Revenue.TotalRevenueSelected();
            return await vReport.TotalRevenueSelectedReport(pStartDate, pEndDate, pReservationByStruct);
        }

        /// <summary>
        /// The report object comes from the static CreateAsync factory rather than a constructor,
        /// and GetViewer then turns that already built object into a ReportModel without awaiting.
        /// </summary>
        [HttpPost("GenerateManageByDepartmentReport")]
        public async Task<ReportModel> GenerateManageByDepartmentReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pBank, int pActiveUserID, bool pStoreOnline = false)
        {
            // Same background pattern as the employee report: a Task.Run that is not awaited saves
            // the Excel file as Manage By Department for pActiveUserID, and the response is null.
            if (pStoreOnline)
            {
                Task TaskOne = Task.Run(async () =>
                    {
                        // CreateAsync is awaited inside the lambda, so the background task holds
                        // its own report object and nothing is shared with the request that
                        // started it.
                        TorteBex.Day_End.ManagementByDepartmentNew vReport = await TorteBex.Day_End.ManagementByDepartmentNew.CreateAsync(pStartDate, pEndDate, pEffective, false);
                        ReportModel vData = vReport.GetViewer();

                        await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(vData), "Manage By Department", pActiveUserID);
                    });

                return null;
            }

            // Inline path: awaits the same CreateAsync call with the same four arguments and
            // returns the viewer model directly.
            TorteBex.Day_End.ManagementByDepartmentNew vReport2 = await TorteBex.Day_End.ManagementByDepartmentNew.CreateAsync(pStartDate, pEndDate, pEffective, false);
            return vReport2.GetViewer();
        }

        /// <summary>
        /// Same inputs as the selected-period revenue action; only the report class differs.
        /// </summary>
        [HttpPost("GetTotalRevAlternativeDisplayReport")]
        public async Task<ReportModel> GetTotalRevAlternativeDisplayReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Revenue.TotalRevenueSelectedAltDisp vReport = new TorteBex.Revenue.TotalRevenueSelectedAltDisp();
            return await vReport.TotalRevenueSelectedAltDispReport(pStartDate, pEndDate, pReservationByStruct);
        }

        /// <summary>
        /// A second alternative display, again with identical inputs; only the class and method
        /// name change.
        /// </summary>
        [HttpPost("GetTotalRevAlternativeDisplay2Report")]
        public async Task<ReportModel> GetTotalRevAlternativeDisplay2Report(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            TorteBex.Revenue.TotalRevenueSelectedAltDisp2 vReport = new TorteBex.Revenue.TotalRevenueSelectedAltDisp2();
            return await vReport.TotalRevenueSelectedAltDispReport2(pStartDate, pEndDate, pReservationByStruct);
        }

        #endregion

        #region System Reports

        /// <summary>
        /// pSearchDates, pUserID and pTableName are optional and take their declared defaults when
        /// the client leaves them out; all three reach EmployeeActivityLogReport unchanged.
        /// </summary>
        [HttpPost("GenerateEmployeeActivityLogReport")]
        public async Task<ReportModel> GenerateEmployeeActivityLogReport(DateTime pStartDate, DateTime pEndDate, string pResID, int pSelectedCategory, int pActiveUserID,
                                                                         bool pSearchDates = true, int pUserID = -1, string pTableName = "", bool pStoreOnline = false)
        {
            // With pStoreOnline set, the log is built on a background task and saved as Activity
            // Log for pActiveUserID; otherwise it is returned inline.
            if (pStoreOnline)
            {
                Task TaskOne = Task.Run(async () =>
                    {
                        TorteBex.SystemReports.EmployeeActivityLog vReport = new TorteBex.SystemReports.EmployeeActivityLog();
                        // The background call receives the same seven arguments in the same order
                        // as the inline call further down, so both paths select the same log
                        // entries.
                        ReportModel vData = await vReport.EmployeeActivityLogReport(pStartDate, pEndDate, pResID, pSelectedCategory, pSearchDates,
                                                                                    pUserID, pTableName);

                        await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(vData), "Activity Log", pActiveUserID);
                    });

                // The response is null whenever the log goes to a saved file.
                return null;
            }

            // A separate local name again, since vReport is already declared inside the lambda
            // above.
            TorteBex.SystemReports.EmployeeActivityLog vReport2 = new TorteBex.SystemReports.EmployeeActivityLog();
            return await vReport2.EmployeeActivityLogReport(pStartDate, pEndDate, pResID, pSelectedCategory, pSearchDates, pUserID, pTableName);
        }

        #endregion
    }
}
