/*
 * Exposes HTTP GET endpoints on the partial GetController, most of which build a report. Each
 * report action creates a fresh report object from the TorteBex namespaces, awaits its report
 * method with the request parameters passed straight through, and returns the resulting
 * ReportModel for the framework to serialize. Three actions take pStoreOnline. When it is true,
 * they start the report on a thread-pool task, convert it with Converter.ConvertToExcel, hand it
 * to HelperClass.SaveToFile with a fixed title and the active user ID, and return null at once.
 * The other actions are lookups that forward to static helpers such as TableSetup, SdlVenueInfo,
 * SdhReservation, GarletorCache and DBUtils, and none of them reads or writes controller fields.
 */
using BelraBex;
using Infrastructure.Common.Models;
using DatabaseHandlers.DatabaseInterface;
using Google.Authenticator;
using Infrastructure.Common.Enums;
// using Infrastructure.Common.Models.Channel_Management; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Models.Permissions; (no such namespace: nothing of it is used)
using static Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using TorteBex;
using TorteBex.ReportConverter;
// using TorteBex.AllocationsForecast.Planning; (the namespace stands nowhere and nothing of it is used here)
using TorteBex.Cashup;
// using TorteBex.System; (the namespace stands nowhere and nothing of it is used here)
using TorteBex.Day_End;
using TorteBex.Revenue;
using TorteBex.Reservations;
using TorteBex.SystemReports;
using TorteBex.Transactions;
// using BelraBex.GarletorCRSConnections; (the namespace stands nowhere and nothing of it is used here)
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Text.Json;
using WEBAPI.Attributes;
// using WEBAPI.Mappers; (no such namespace: nothing of it is used)
// using static Infrastructure.Common.Models.Permissions.FnPermissionModel; (the type stands nowhere and nothing of it is used here)
// using Chart = Infrastructure.Common.Models.SdlReportModels.Chart; (the type stands nowhere and this file does not use the alias)
// using TaskStatus = Infrastructure.Common.Enums.TaskStatus; (the type stands nowhere and this file does not use the alias)
using Methods = Infrastructure.Common.Utilities.Methods;
using Task = System.Threading.Tasks.Task;
using CancelledReservations = TorteBex.Reservations.CancelledReservations; // the report
using TimeAndAttendance = TorteBex.SystemReports.TimeAndAttendance; // the report
using CasualSales = TorteBex.Transactions.CasualSales; // the report

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        /// <summary>
        /// A new GroupForecast is made on every call, so no report object is shared between
        /// requests. Both dates go through unchanged, and no range check is made here.
        /// </summary>
        [HttpGet("GetGroupForecastReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetGroupForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            GroupForecast groupForecast = new GroupForecast();
            var mGroupForecast = await groupForecast.GroupForecastReport(pStartDate, pEndDate);
            return mGroupForecast;
        }

        /// <summary>
        /// Same pattern: a fresh ResText1PaxList per request, dates forwarded as given, and the
        /// ReportModel returned untouched.
        /// </summary>
        [HttpGet("GetResText1PaxList")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetResText1PaxList(DateTime pStartDate, DateTime pEndDate)
        {
            ResText1PaxList resText1Pax = new ResText1PaxList();
            var mResText = await resText1Pax.ResText1PaxListReport(pStartDate, pEndDate);
            return mResText;
        }

        /// <summary>
        /// Nothing here compares the dates, so an end date earlier than the start date reaches
        /// ReservationContactReport unchanged.
        /// </summary>
        [HttpGet("GenerateReservationContactReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateReservationContactReport(DateTime pStartDate, DateTime pEndDate)
        {
            ReservationContact resContact = new ReservationContact();
            var mResContact = await resContact.ReservationContactReport(pStartDate, pEndDate);       
            return mResContact;
        }

        /// <summary>
        /// mPayments and mExtras are passed positionally in the same order as the report method's
        /// parameters. Because both are bool, swapping them at either end compiles and silently
        /// swaps the two flags.
        /// </summary>
        [HttpGet("GenerateCRSTransactionsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateCRSTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool mPayments, bool mExtras)
        {
            CRSTransactions crsTransactions = new CRSTransactions();
            var mCRSTransaction = await crsTransactions.CRSTransactionsReport(pStartDate, pEndDate, mPayments, mExtras);
            return mCRSTransaction;
        }

        /// <summary>
        /// Takes no parameters, so the report is built entirely from what InHouseGuestBalanceReport
        /// reads for itself.
        /// </summary>
        [HttpGet("GenerateInHouseGuestBalanceReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateInHouseGuestBalanceReport()
        {
            InHouseGuestBalance inHouseGuestBalance = new InHouseGuestBalance();
            var mInHouseGuestBalance = await inHouseGuestBalance.InHouseGuestBalanceReport();
            return mInHouseGuestBalance;
        }

        [HttpGet("GenerateActiveReservationsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateActiveReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            ActiveReservations activeReservations = new ActiveReservations();
            var mActiveReservations = await activeReservations.ActiveReservationsReport(pStartDate, pEndDate);
            return mActiveReservations;
        }

        /// <summary>
        /// pReservationStatus is a plain int and is not checked against any enum here, so whatever
        /// number the caller sends reaches AllOutstandingBalancesReport.
        /// </summary>
        [HttpGet("GenerateAllOutstandingBalancesReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateAllOutstandingBalancesReport(int pReservationStatus)
        {
            AllOutstandingBalances allOutstandingBalances = new AllOutstandingBalances();
            var mAllOutstandingBalances = await allOutstandingBalances.AllOutstandingBalancesReport(pReservationStatus);
            return mAllOutstandingBalances;
        }

        /// <summary>
        /// CancelledReservations resolves through the using alias to
        /// TorteBex.Reservations.CancelledReservations. Removing the alias could make the name
        /// ambiguous if another imported namespace declares a type with the same name.
        /// </summary>
        [HttpGet("GenerateCancelledReservationsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateCancelledReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            CancelledReservations cancelledReservations = new CancelledReservations();
            var mCancelledReservations = await cancelledReservations.CancelledReservationsReport(pStartDate, pEndDate);
            return mCancelledReservations;
        }

        /// <summary>
        /// pByArrival and pByCancelled are forwarded as given. Nothing here stops both being true
        /// or both false, so how such combinations behave is decided inside
        /// DetailedCancelledReservationsReport.
        /// </summary>
        [HttpGet("GenerateDetailedCancelledTransactionsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateDetailedCancelledTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pByArrival, bool pByCancelled)
        {
            DetailedCancelledReservations detailedCancelledReservations = new DetailedCancelledReservations();
            var mDetailedCancelledTransactions = await detailedCancelledReservations.DetailedCancelledReservationsReport(pStartDate, pEndDate, pByArrival, pByCancelled);
            return mDetailedCancelledTransactions;
        }

        [HttpGet("GenerateCancelledPercentageReservationsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateCancelledPercentageReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            CancelledPercentageReservations cancelledPercentageReservations = new CancelledPercentageReservations();
            var mCancelledPercentageReservations = await cancelledPercentageReservations.CancelledPercentageReservationsReport(pStartDate, pEndDate);
            return mCancelledPercentageReservations;
        }

        [HttpGet("GenerateNewlyCreatedReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateNewlyCreatedReport(DateTime pStartDate, DateTime pEndDate)
        {
            NewlyCreated newlyCreated = new NewlyCreated();
            var mNewlyCreated = await newlyCreated.NewlyCreatedReport(pStartDate, pEndDate);
            return mNewlyCreated;
        }

        /// <summary>
        /// The period is chosen by pMonthID and pYear rather than by dates. Neither is
        /// range-checked here, so a month of 13 or a year of 0 goes straight to
        /// ThreeMonthForecastReport.
        /// </summary>
        [HttpGet("GenerateThreeMonthForecastReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateThreeMonthForecastReport(int pMonthID, bool pPackage, int pYear)
        {
            ThreeMonthForecast threeMonthForecast = new ThreeMonthForecast();
            var mThreeMonthForecast = await threeMonthForecast.ThreeMonthForecastReport(pMonthID, pPackage, pYear);
            return mThreeMonthForecast;
        }

        [HttpGet("GenerateReservationByPayPercentageReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateReservationByPayPercentageReport(DateTime pStartDate, DateTime pEndDate, bool mInclConfRes)
        {
            ReservationByPayPercentage reservationByPayPercentage = new ReservationByPayPercentage();
            var mReservationByPayPercentage = await reservationByPayPercentage.ReservationByPayPercentageReport(pStartDate, pEndDate, mInclConfRes);
            return mReservationByPayPercentage;
        }

        /// <summary>
        /// Two modes share one endpoint. With pStoreOnline false, the report is awaited and
        /// returned. With it true, the report is built in the background and saved for
        /// pActiveUserID, while the caller gets null straight away, so the client cannot read the
        /// report from this response.
        /// </summary>
        [HttpGet("GenerateRoomTypeHistoryForecastReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateRoomTypeHistoryForecastReport(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pExcludeProvisional, bool pInclGhost, bool pExcludeTradeDiscounts, int pActiveUserID, bool pStoreOnline = false)
        {
            if (pStoreOnline)
            {
                // The task is started with Task.Run (System.Threading.Tasks.Task through the using
                // alias) and discarded, not awaited. The action therefore returns before the
                // report exists, and exceptions thrown inside the lambda never reach this request.
                _ = Task.Run(async () =>
                    {
                        // The lambda captures only the action's value-type parameters and calls
                        // static helpers. It does not touch the controller or the request, which
                        // are no longer in use once the action has returned.
                        RoomTypeHistoryForecast roomTypeHistoryForecast = new RoomTypeHistoryForecast();
                        ReportModel mRoomTypeHistoryForecast = await roomTypeHistoryForecast.RoomTypeHistoryForecastReport(pStartDate, pEndDate, pRoomType, pExcludeProvisional, pInclGhost, pExcludeTradeDiscounts);                        
                        // The null-forgiving ! only quiets the compiler's nullable warning and
                        // adds no runtime check, so a null report reaches ConvertToExcel as null.
                        // SaveToFile receives the converted result together with the fixed title
                        // and pActiveUserID.
                        await HelperClass.SaveToFile(Converter.ConvertToExcel(mRoomTypeHistoryForecast!), "Room Types History and Forecast", pActiveUserID);
                    }
                );

                // Returning null ends the request with no report body, while the background task
                // keeps running on its own.
                return null;
            }
            else
            {
                // This branch repeats the construction and call from the background branch without
                // the Excel step. Any change to the report's arguments must be made in both
                // branches.
                RoomTypeHistoryForecast roomTypeHistoryForecast = new RoomTypeHistoryForecast();
                var mRoomTypeHistoryForecast = await roomTypeHistoryForecast.RoomTypeHistoryForecastReport(pStartDate, pEndDate, pRoomType, pExcludeProvisional, pInclGhost, pExcludeTradeDiscounts);
                return mRoomTypeHistoryForecast;
            }
        }

        /// <summary>
        /// Runs synchronously, unlike its neighbours, so the call to TableSetup holds the request
        /// thread until the list is ready. pInclGhostRoom is passed through unchanged.
        /// </summary>
        [HttpGet("LoadRoomTypesExclHourlyConf")]
        public List<TypeStruct> LoadRoomTypesExclHourlyConf(bool pInclGhostRoom)
        {
            return TableSetup.LoadRoomTypesExclHourlyConf(pInclGhostRoom);
        }

        /// <summary>
        /// Only a start date is taken. Whatever period is compared is derived inside
        /// GetRevenueCompareReport from pStartDate and pRevenueID.
        /// </summary>
        [HttpGet("GetRevenueCompareReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetRevenueCompareReport(int pRevenueID, DateTime pStartDate)
        {
            RevenueCompare revenueCompare = new RevenueCompare();
            var mGetRevenueCompareReport = await revenueCompare.GetRevenueCompareReport(pRevenueID, pStartDate);
            return mGetRevenueCompareReport;
        }

        /// <summary>
        /// Follows the same two-mode pattern as the room type history forecast: either a background
        /// save with a null response, or the report returned directly. The revenue centre, category
        /// and product IDs are forwarded in that order in both branches.
        /// </summary>
        [HttpGet("GetIncomeRevCentreReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetIncomeRevCentreReport(DateTime pStartDate, DateTime pEndDate, int pRevenueCentreID, int pCategoryID, int pProductID, int pActiveUserID, bool pStoreOnline = false)
        {
            if (pStoreOnline)
            {
                _ = Task.Run(async () =>
                {
                    IncomeByRevenueCentre incomeByRevenueCentre = new IncomeByRevenueCentre();
                    ReportModel mIncomeByRevenueCentre = await incomeByRevenueCentre.IncomeByRevenueCentreReport(pStartDate, pEndDate, pRevenueCentreID, pCategoryID, pProductID);                    
                    // Unlike the room type branch, there is no null-forgiving operator here, and
                    // the report goes to ConvertToExcel exactly as returned.
                    await HelperClass.SaveToFile(Converter.ConvertToExcel(mIncomeByRevenueCentre), "Income by Revenue Centre", pActiveUserID);
                }
               );

                // The caller gets null while the Excel save continues on the thread-pool task.
                return null;
            }
            else
            {
                // Same arguments as the background branch; edits to the report call belong in both
                // places.
                IncomeByRevenueCentre incomeByRevenueCentre = new IncomeByRevenueCentre();
                var mGetIncomeRevCentreReport = await incomeByRevenueCentre.IncomeByRevenueCentreReport(pStartDate, pEndDate, pRevenueCentreID, pCategoryID, pProductID);
                return mGetIncomeRevCentreReport;
            }
        }

        /// <summary>
        /// Only a start date is taken, so any period length is fixed inside ByProductTypeReport.
        /// </summary>
        [HttpGet("GenerateRevenueByProductTypeReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateRevenueByProductTypeReport(DateTime pStartDate)
        {
            ByProductType byProductType = new ByProductType();
            var mRevenueByProductType = await byProductType.ByProductTypeReport(pStartDate);
            return mRevenueByProductType;
        }

        /// <summary>
        /// TimeAndAttendance is pinned by the using alias to the TorteBex.SystemReports type, so
        /// this name does not depend on which other namespaces are imported.
        /// </summary>
        [HttpGet("GenerateTimeAndAttendanceReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateTimeAndAttendanceReport(DateTime pStartDate, DateTime pEndDate)
        {
            TimeAndAttendance timeAndAttendance = new TimeAndAttendance();
            var mTimeAndAttendance = await timeAndAttendance.TimeAndAttendanceReport(pStartDate, pEndDate);
            return mTimeAndAttendance;
        }

        /// <summary>
        /// The four flags are forwarded positionally. IncomeAnalByRoomReport's parameter order must
        /// match pComplimentary, pGhostHouse, pHourly and pTaxInclusive exactly, because bool
        /// arguments can be swapped without a compile error.
        /// </summary>
        [HttpGet("GetIncomeAnalRoomReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetIncomeAnalRoomReport(DateTime pStartDate, bool pComplimentary, bool pGhostHouse, bool pHourly, bool pTaxInclusive)
        {
            IncomeAnalByRoom incomeAnalByRoom = new IncomeAnalByRoom();
            var mIncomeAnalRoom = await incomeAnalByRoom.IncomeAnalByRoomReport(pStartDate, pComplimentary, pGhostHouse, pHourly, pTaxInclusive);
            return mIncomeAnalRoom;
        }

        [HttpGet("GetCashFlowForecastReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetCashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            CashFlowForecast cashFlowForecast = new CashFlowForecast();
            var mCashFlowForecast = await cashFlowForecast.CashFlowForecastReport(pStartDate, pEndDate);
            return mCashFlowForecast;
        }

        [HttpGet("GetRevByProductReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetRevByProductReport(DateTime pStartDate)
        {
            RevenueByProduct revenueByProduct = new RevenueByProduct();
            var mGetRevByProductReport = await revenueByProduct.RevenueByProductReport(pStartDate);
            return mGetRevByProductReport;
        }

        /// <summary>
        /// The route speaks of revenue projections, but the work is done by
        /// IncomeProjections.IncomeProjectionsReport with only the start date.
        /// </summary>
        [HttpGet("GenerateRevenueProjectionsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateRevenueProjectionsReport(DateTime pStartDate)
        {
            IncomeProjections incomeProjections = new IncomeProjections();
            var mGenerateRevenueProjectionsReport = await incomeProjections.IncomeProjectionsReport(pStartDate);
            return mGenerateRevenueProjectionsReport;
        }

        /// <summary>
        /// The class is GratuitiesReport, but the method called is GetGratuityReport.
        /// pPaidGratuities is forwarded unchanged.
        /// </summary>
        [HttpGet("GenerateGratuityReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
        {
            GratuitiesReport gratuitiesReport = new GratuitiesReport();
            var mGenerateGratuityReport = await gratuitiesReport.GetGratuityReport(pStartDate, pEndDate, pPaidGratuities);
            return mGenerateGratuityReport;
        }

        [HttpGet("GetPerDayByProductReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetPerDayByProductReport(DateTime pStartDate, DateTime pEndDate, bool pIncInActive)
        {
            PerDayByProduct perDayByProduct = new PerDayByProduct();
            var mGetPerDayByProductReport = await perDayByProduct.PerDayByProductReport(pStartDate, pEndDate, pIncInActive);
            return mGetPerDayByProductReport;
        }

        /// <summary>
        /// pDeparture is forwarded as given to SummarisedByResDateReport alongside the two dates.
        /// </summary>
        [HttpGet("GetSummarisedByResReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetSummarisedByResReport(DateTime pStartDate, DateTime pEndDate, bool pDeparture)
        {
            SummarisedByResDate summarisedByResDate = new SummarisedByResDate();
            var mGetSummarisedByResReport = await summarisedByResDate.SummarisedByResDateReport(pStartDate, pEndDate, pDeparture);
            return mGetSummarisedByResReport;
        }

        /// <summary>
        /// Five flags follow the start date and are passed positionally, in this same order, to
        /// MonthlyAnalysisReport. Reordering either signature compiles and mixes them up.
        /// </summary>
        [HttpGet("GetMontlhyAnalysisReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetMontlhyAnalysisReport(DateTime pStartDate, bool pHeldBF, bool pReceived, bool pApplied, bool pHeldCF, bool pAccomIncome)
        {
            MonthlyAnalysis monthlyAnalysis = new MonthlyAnalysis();
            var mGetMontlhyAnalysisReport = await monthlyAnalysis.MonthlyAnalysisReport(pStartDate, pHeldBF, pReceived, pApplied, pHeldCF, pAccomIncome);
            return mGetMontlhyAnalysisReport;
        }

        [HttpGet("GetReversedTransactionsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetReversedTransactionsReport(DateTime pStartDate, DateTime pEndDate)
        {
            ReversedTransactions reversedTransactions = new ReversedTransactions();
            var mGetReversedTransactionsReport = await reversedTransactions.GetReversedTransactionsReport(pStartDate, pEndDate);
            return mGetReversedTransactionsReport;
        }

        /// <summary>
        /// The report method on InHouseReservation is InHouseReport, and only a start date is
        /// passed to it.
        /// </summary>
        [HttpGet("GetInhouseReservationsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetInhouseReservationsReport(DateTime pStartDate)
        {
            InHouseReservation inHouseReservation = new InHouseReservation();
            var mGetInhouseReservationsReport = await inHouseReservation.InHouseReport(pStartDate);
            return mGetInhouseReservationsReport;
        }

        /// <summary>
        /// This is the third endpoint with the pStoreOnline switch. pAccountID is forwarded in both
        /// branches, and the background branch saves under the title Transaction Log.
        /// </summary>
        [HttpGet("GetTransactionLogReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetTransactionLogReport(DateTime pStartDate, DateTime pEndDate, int pAccountID, int pActiveUserID, bool pStoreOnline = false)
        {
            if (pStoreOnline)
            {
                // As in the other store-online actions, the task is discarded rather than awaited,
                // so the request does not wait for the report or the save.
                _ = Task.Run(async () =>
                {
                    TransactionsLog transactionsLog = new TransactionsLog();
                    ReportModel mTransactionsLog = await transactionsLog.GetTransactionLogReport(pStartDate, pEndDate, pAccountID);
                    await HelperClass.SaveToFile(Converter.ConvertToExcel(mTransactionsLog), "Transaction Log", pActiveUserID);                   
                });
                // The caller receives null, not the report, whenever pStoreOnline is true.
                return null;
            }
            else
            {
                // The foreground branch mirrors the background call, so the two must be kept in
                // step.
                TransactionsLog transactionsLog = new TransactionsLog();
                var mGetTransactionLogReport = await transactionsLog.GetTransactionLogReport(pStartDate, pEndDate, pAccountID);
                return mGetTransactionLogReport;
            }
        }

        /// <summary>
        /// pUserID is forwarded as the third argument. No active-user ID is taken, because this
        /// action saves nothing.
        /// </summary>
        [HttpGet("GetPostedToReservationReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetPostedToReservationReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            PostedToReservations postedToReservations = new PostedToReservations();
            var mGetPostedToReservationReport = await postedToReservations.GetPostedToReservationReport(pStartDate, pEndDate, pUserID);
            return mGetPostedToReservationReport;
        }

        /// <summary>
        /// Same shape as the posted-to-reservation action, but routed to
        /// PostedToAccounts.GetPostedToAccountsReport.
        /// </summary>
        [HttpGet("GetPostedToAccountsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetPostedToAccountsReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            PostedToAccounts postedToAccounts = new PostedToAccounts();
            var mGetPostedToAccountsReport = await postedToAccounts.GetPostedToAccountsReport(pStartDate, pEndDate, pUserID);
            return mGetPostedToAccountsReport;
        }

        /// <summary>
        /// CasualSales resolves through the using alias to TorteBex.Transactions.CasualSales.
        /// </summary>
        [HttpGet("GetCasualSalesReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetCasualSalesReport(DateTime pStartDate, DateTime pEndDate)
        {
            CasualSales casualSales = new CasualSales();
            var mGetCasualSalesReport = await casualSales.GetCasualSalesReport(pStartDate, pEndDate);
            return mGetCasualSalesReport;
        }

        /// <summary>
        /// pMainCategory is passed straight through with the two dates.
        /// </summary>
        [HttpGet("GetSummarisedByProdTypeReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetSummarisedByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pMainCategory)
        {
            SummarisedByProdType summarisedByProdType = new SummarisedByProdType();
            var mGetSummarisedByProdTypeReport = await summarisedByProdType.GetSummarisedByProdTypeReport(pStartDate, pEndDate, pMainCategory);
            return mGetSummarisedByProdTypeReport;
        }

        [HttpGet("GetSummarisedByProductReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetSummarisedByProductReport(DateTime pStartDate, DateTime pEndDate)
        {
            SummarisedByProduct summarisedByProduct = new SummarisedByProduct();
            var mGetSummarisedByProductReport = await summarisedByProduct.GetSummarisedByProductReport(pStartDate, pEndDate);
            return mGetSummarisedByProductReport;
        }

        /// <summary>
        /// pIncludeInActive and pMainCategory are both bool and are forwarded in this order, so
        /// their positions must match GetPerDayProdTypeReport.
        /// </summary>
        [HttpGet("GetPerDayProdTypeReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetPerDayProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pIncludeInActive, bool pMainCategory)
        {
            ByProductTypePerDay byProductTypePerDay = new ByProductTypePerDay();
            var mGetPerDayProdTypeReport = await byProductTypePerDay.GetPerDayProdTypeReport(pStartDate, pEndDate, pIncludeInActive, pMainCategory);
            return mGetPerDayProdTypeReport;
        }

        /// <summary>
        /// Unlike most report actions, this one declares ReportModel? and takes a string ID.
        /// pReconID reaches GetManagementBySummaryReport without any parsing or check here.
        /// </summary>
        [HttpGet("GenerateManagementBySummaryReport")]
        public async Task<ReportModel?> GenerateManagementBySummaryReport(string pReconID)
        {
            ManagementSummary managementSummary = new ManagementSummary();
            var mManagementSummary = await managementSummary.GetManagementBySummaryReport(pReconID);
            return mManagementSummary;
        }

        /// <summary>
        /// Of the three cash-up actions, only the summary also forwards pActiveUserID to its report
        /// method. The detailed and consolidated ones take the same first three arguments without
        /// it.
        /// </summary>
        [HttpGet("GetCashupSummaryReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetCashupSummaryReport(int pUserID, int pCashUpID, bool pExcludeChecked, int pActiveUserID)
        {
            CashupSummary cashupSummary = new CashupSummary();
            var mGetCashupSummaryReport = await cashupSummary.GetCashupSummaryReport(pUserID, pCashUpID, pExcludeChecked, pActiveUserID);
            return mGetCashupSummaryReport;
        }

        [HttpGet("GetCashupDetailedReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetCashupDetailedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
        {
            CashupDetailed cashupDetailed = new CashupDetailed();
            var mGetCashupDetailed = await cashupDetailed.GetCashupDetailedReport(pUserID, pCashUpID, pExcludeChecked);
            return mGetCashupDetailed;
        }

        [HttpGet("GetCashupConsolidatedReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetCashupConsolidatedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
        {
            CashupConsolidated cashupConsolidated = new CashupConsolidated();
            var mGetCashupConsolidatedReport = await cashupConsolidated.GetCashupConsolidatedReport(pUserID, pCashUpID, pExcludeChecked);
            return mGetCashupConsolidatedReport;
        }

        /// <summary>
        /// Returns a raw DataTable from SdhReservation rather than a ReportModel. The nullable
        /// return lets a null table pass through unchanged.
        /// </summary>
        [HttpGet("GetCancelledReservationsData")]
        public async Task<DataTable?> GetCancelledReservationsData()
        {
            DataTable? mCancelledReservations = await SdhReservation.GetCancelledReservationsData();
            return mCancelledReservations;
        }

        /// <summary>
        /// Same passthrough as the cancelled reservations data, for the table SdhReservation builds
        /// in GetCancelledResersWithActiveTrans.
        /// </summary>
        [HttpGet("GetCancelledResersWithActiveTrans")]
        public async Task<DataTable?> GetCancelledResersWithActiveTrans()
        {
            DataTable mCancelledWithActiveTrans = await SdhReservation.GetCancelledResersWithActiveTrans();
            return mCancelledWithActiveTrans;
        }

        /// <summary>
        /// Reads the payment types from GarletorCache. This method makes no database call of its
        /// own; what happens on first access is up to the cache.
        /// </summary>
        [HttpGet("LoadAllPaymentTypes")]
        public List<SdlPaymentTypeModel> LoadAllPaymentTypes()
        {
            return GarletorCache.PaymentTypes;
        }
       
        /// <summary>
        /// Returns whatever int SdlVenueInfo.GetSQLVersion yields, with no interpretation added
        /// here.
        /// </summary>
        [HttpGet("GetSQLVersion")]
        public async Task<int> GetSQLVersion()
        {
            var mGetSQLVersion = await SdlVenueInfo.GetSQLVersion();
            return mGetSQLVersion;
        }

        /// <summary>
        /// The cache property is read and its value set aside. The action returns true whatever
        /// that read produced, so the result tells the caller only that the read did not throw.
        /// </summary>
        [HttpGet("LoadSHD2WebCache")]
        public bool LoadSHD2WebCache()
        {
            var mSHD2WebCache = GarletorCache.SHD2WebCache;
            return true;
        }

        /// <summary>
        /// Methods is the alias for Infrastructure.Common.Utilities.Methods, and its bool is
        /// returned unchanged.
        /// </summary>
        [HttpGet("IsLordaliaPC")]
        public bool IsLordaliaPC()
        {
            return Methods.IsLordaliaPC();
        }
       
        /// <summary>
        /// Always returns a list with at least one element. When LoadAll gives null, an empty list,
        /// or a list whose first entry is null, the result is a single default SdlVenueInfoModel.
        /// For example, [null, v2] becomes [default model], while [v1, null] passes the check and
        /// is returned as [v1, null], because only the first entry is tested.
        /// </summary>
        [HttpGet("LoadAllVenues")]
        public async Task<List<SdlVenueInfoModel>?> LoadAllVenues()
        {
            var mAllVenues = await SdlVenueInfo.LoadAll();

            List<SdlVenueInfoModel> mVenues = new List<SdlVenueInfoModel>();
            if (mAllVenues == null || mAllVenues.Count <= 0 || mAllVenues[0] == null)
            {
                mVenues.Add(new SdlVenueInfoModel());
                return mVenues;
            }

            // Each venue goes into the new list built here, so later changes to the returned list
            // do not alter the one LoadAll produced.
            foreach (SdlVenueInfoModel mVenue in mAllVenues)
            {
                mVenues.Add(mVenue);
            }

            return mVenues;
        }

        /// <summary>
        /// Uses the same empty and first-null check as LoadAllVenues but returns only the first
        /// element. The active venue is therefore whichever venue LoadAll lists first, and with
        /// nothing loaded the caller gets a default SdlVenueInfoModel rather than null.
        /// </summary>
        [HttpGet("GetActiveVenueBase")]
        public async Task<SdlVenueInfoModel?> GetActiveVenueBase()
        {
            var mAllVenues = await SdlVenueInfo.LoadAll();

            List<SdlVenueInfoModel> mVenues = new List<SdlVenueInfoModel>();
            if (mAllVenues == null || mAllVenues.Count <= 0 || mAllVenues[0] == null)
            {
                mVenues.Add(new SdlVenueInfoModel());
                return mVenues[0];
            }

            // Only index 0 is read afterwards, so the result is mAllVenues[0] however many venues
            // were copied.
            foreach (SdlVenueInfoModel mVenue in mAllVenues)
            {
                mVenues.Add(mVenue);
            }

            return mVenues[0];
        }
      
        /// <summary>
        /// Written with the full BelraBex.DBUtils name, and returns the server name string as
        /// DBUtils gives it.
        /// </summary>
        [HttpGet("GetDataSource")]
        public string GetDataSource()
        {
            return BelraBex.DBUtils.DatabaseServerName();
        }
     
        /// <summary>
        /// Companion to GetDataSource, returning the database name from the same DBUtils class.
        /// </summary>
        [HttpGet("GetDatabaseName")]
        public string GetDatabaseName()
        {
            return BelraBex.DBUtils.DatabaseName();
        }
        
        [HttpGet("GetHashedComboData")]
        public async Task<DataTable?> GetHashedComboData(string pLuIDField, string pLuDisplayField, string pLuTable, string pLuFilter)
        {
            string mSql = "SELECT " + pLuIDField + "," + pLuDisplayField + " FROM " + pLuTable + " " + pLuFilter;
            DataSet? mDataSet = await GarletorCache.GetDataSet(mSql, null, null);
            DataTable? mDataTable = GarletorCache.GetDataTable(mDataSet);

            return mDataTable;
        }

        /// <summary>
        /// The table, field and reason strings are forwarded as given to
        /// TableSetup.CheckReasonExists, whose bool is returned.
        /// </summary>
        [HttpGet("CheckReasonExists")]
        public async Task<bool> CheckReasonExists(string pTableName, string pFieldName, string pReason)
        {
            var mCheckReasonExists = await TableSetup.CheckReasonExists(pTableName, pFieldName, pReason);
            return mCheckReasonExists;
        }

        /// <summary>
        /// A GET request runs SdlVenueInfo.RunBackgroundScripts and waits for it to finish,
        /// returning its bool. Unlike the store-online actions, it does not leave the work running
        /// after the response.
        /// </summary>
        [HttpGet("RunBackgroundScripts")]
        public async Task<bool> RunBackgroundScripts()
        {
            var mRunBackgroundScripts = await SdlVenueInfo.RunBackgroundScripts();
            return mRunBackgroundScripts;
        }
               
        /// <summary>
        /// pVenueID is forwarded unchecked, and the answer comes entirely from
        /// SdlVenueInfo.CheckCRSActive.
        /// </summary>
        [HttpGet("CheckCRSActive")]
        public async Task<bool> CheckCRSActive(int pVenueID)
        {
            var mCheckCRSActive = await SdlVenueInfo.CheckCRSActive(pVenueID);
            return mCheckCRSActive;
        }

        /// <summary>
        /// Returns the venue ID exactly as SdlVenueInfo.GetVenueID reports it.
        /// </summary>
        [HttpGet("GetVenueID")]
        public async Task<int> GetVenueID()
        {
            var mVenueID = await SdlVenueInfo.GetVenueID();
             return mVenueID;
        }

        /// <summary>
        /// pProd is bound to the ShAppTypes enum from the request, and both arguments go to
        /// GarletorCache.GetAppName. Its string, which may be null, is returned as is.
        /// </summary>
        [HttpGet("GetAppName")]
        public string? GetAppName(ShAppTypes pProd,bool pShortName)
        {
            return GarletorCache.GetAppName(pProd,pShortName); 
        }
    }
}
