/*
 * Exposes a set of HTTP GET report endpoints. Each one binds its filter values from the query
 * string, builds a fresh report object from the TorteBex library, awaits that object's report
 * method and returns the resulting ReportModel for the framework to serialize. Actions share no
 * state: every call constructs its own report object, so the endpoints can be called in any order
 * and at the same time. Two invoice endpoints have a second mode, chosen by pStoreOnline. In that
 * mode the report is built on a background task, converted to Excel and saved against the
 * requesting user instead of being returned. The controller does no validation or reshaping of its
 * own, so date ranges and flag combinations reach the report classes exactly as the caller sent
 * them.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Infrastructure.Common;
// using WEBAPI.Dataroutines; (no such namespace: nothing of it is used)
using System.Threading.Tasks;
using System;
using Newtonsoft.Json;

namespace WEBAPI.Controllers
{
    public partial class GetController : Controller
    {
        /// <summary>
        /// Neither the route template nor the signature has a placeholder, so pStartDate, pEndDate
        /// and the other simple-typed parameters are bound from query-string keys of the same
        /// names. A key that is left out binds to its type's default, such as DateTime.MinValue,
        /// false or 0, and does not fail the request.
        /// </summary>
        [HttpGet]
        [Route("GenerateBirthdayAnniversaryReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateBirthdayAnniversaryReport(DateTime pStartDate, DateTime pEndDate, bool pBirthday, bool pAnniversary, int pSelectedViewOption)
        {
            // A new report object is created for each request and dropped when the action returns,
            // so nothing computed in one call carries into the next.
            TorteBex.Contact_And_Accounts.BirthdayAnniversary obj = new TorteBex.Contact_And_Accounts.BirthdayAnniversary();
            // Both booleans and pSelectedViewOption are forwarded untouched. What a combination
            // means, including both flags being false, is decided inside BirthdayAnniversaryReport
            // and not here.
            var data = await obj.BirthdayAnniversaryReport(pStartDate, pEndDate, pBirthday, pAnniversary, pSelectedViewOption);
            // The model is returned exactly as the report method produced it. If that method
            // yields null, null goes straight back to the caller.
            return data;
        }
        /// <summary>
        /// Takes only a date range. The controller does not check that pStartDate comes before
        /// pEndDate, so an inverted range reaches CRMReport as given.
        /// </summary>
        [HttpGet]
        [Route("GetCRMReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetCRMReport(DateTime pStartDate, DateTime pEndDate)
        {
            TorteBex.Contact_And_Accounts.CRM obj = new TorteBex.Contact_And_Accounts.CRM();
            var data = await obj.CRMReport(pStartDate, pEndDate);
            return data;
        }
        /// <summary>
        /// Anchored on a single date with no end date. The seven values are passed positionally in
        /// the same order as this signature, and six of them are bool. Reordering either list would
        /// therefore still compile while silently swapping filters.
        /// </summary>
        [HttpGet]
        [Route("GetAgedAnalCustomReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetAgedAnalCustomReport(DateTime pStartDate, bool pExcludeDeposits, bool pInclRetainCredit, bool pInclExpenses, bool pAll, bool pGuestOnly, bool pCompaniesOnly)
        {
            TorteBex.Debtors.AgedAnalysisCustom obj = new TorteBex.Debtors.AgedAnalysisCustom();
            var data = await obj.AgedAnalysisCustomReport(pStartDate, pExcludeDeposits, pInclRetainCredit, pInclExpenses, pAll, pGuestOnly, pCompaniesOnly);
            return data;
        }
        /// <summary>
        /// pBookedBy and pRefunds are plain ints whose meaning belongs to RefundsReport. The
        /// overlapping flags pProcessed, pUnprocessed and pAll are not reconciled here, so a
        /// request can set any mix of them and the report class decides the outcome.
        /// </summary>
        [HttpGet]
        [Route("GetRefundsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetRefundsReport(DateTime pStartDate, DateTime pEndDate, bool pProcessed, bool pUnprocessed, bool pAll, bool pAccount, bool pCompany, bool pGuest, int pBookedBy, int pRefunds)
        {
            TorteBex.Debtors.RefundsReport obj = new TorteBex.Debtors.RefundsReport();
            // The ten arguments go through in declaration order. This method on RefundsReport has
            // the same name as the action, GetRefundsReport.
            var data = await obj.GetRefundsReport(pStartDate, pEndDate, pProcessed, pUnprocessed, pAll, pAccount, pCompany, pGuest, pBookedBy, pRefunds);
            return data;
        }
        /// <summary>
        /// Has no parameters, so every call requests the same report. Any date cut-off or scope has
        /// to come from inside GetRetainedCreditsReport.
        /// </summary>
        [HttpGet]
        [Route("GetRetainedCreditsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetRetainedCreditsReport()
        {
            TorteBex.Debtors.RetainedCredits obj = new TorteBex.Debtors.RetainedCredits();
            var data = await obj.GetRetainedCreditsReport();
            return data;
        }
        /// <summary>
        /// Same parameter list as GetAgedAnalCustomReport plus a trailing pIncludeUnInvoicedTrans,
        /// but backed by a different class, AgedAnalysis. A filter change meant for both
        /// aged-analysis endpoints has to be made in each of them.
        /// </summary>
        [HttpGet]
        [Route("GenerateAgedAnalReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateAgedAnalReport(DateTime pStartDate, bool pExcludeDeposits, bool pInclRetainCredit, bool pInclExpenses, bool pAll, bool pGuestOnly, bool pCompaniesOnly, bool pIncludeUnInvoicedTrans)
        {
            TorteBex.Debtors.AgedAnalysis obj = new TorteBex.Debtors.AgedAnalysis();
            var data = await obj.AgedAnalysisReport(pStartDate, pExcludeDeposits, pInclRetainCredit, pInclExpenses, pAll, pGuestOnly, pCompaniesOnly, pIncludeUnInvoicedTrans);
            return data;
        }

        /// <summary>
        /// Parameterless counterpart of GetAllUninvoicedTransactionsReportParams further down. The
        /// two are separate routes backed by different classes, UninvoicedTransaction here and
        /// AllUninvoicedTransactions there.
        /// </summary>
        [HttpGet]
        [Route("GetAllUninvoicedTransactionsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetAllUninvoicedTransactionsReport()
        {
            TorteBex.Debtors.UninvoicedTransaction obj = new TorteBex.Debtors.UninvoicedTransaction();
            var data = await obj.UninvoicedTransactionReport();
            return data;
        }
        /// <summary>
        /// Another parameterless report. The whole selection is fixed inside
        /// DebtorCreditBalanceReport, and callers cannot narrow it through this endpoint.
        /// </summary>
        [HttpGet]
        [Route("GetDebtorsCreditBalanceReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetDebtorsCreditBalanceReport()
        {
            TorteBex.Debtors.DebtorCreditBalance obj = new TorteBex.Debtors.DebtorCreditBalance();
            var data = await obj.DebtorCreditBalanceReport();
            return data;
        }
        /// <summary>
        /// PatronAccounts and PatronAccountsCustom both take the single pStartDate but are distinct
        /// classes, so the two routes can return differently shaped reports for the same date.
        /// </summary>
        [HttpGet]
        [Route("GetPatronAccountsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetPatronAccountsReport(DateTime pStartDate)
        {
            TorteBex.Debtors.PatronAccounts obj = new TorteBex.Debtors.PatronAccounts();
            var data = await obj.PatronAccountsReport(pStartDate);
            return data;
        }
        [HttpGet]
        [Route("GetPatronAccountsCustomReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetPatronAccountsCustomReport(DateTime pStartDate)
        {
            TorteBex.Debtors.PatronAccountsCustom obj = new TorteBex.Debtors.PatronAccountsCustom();
            var data = await obj.PatronAccountsCustomReport(pStartDate);
            return data;
        }
        /// <summary>
        /// Three booleans choose charges, expenses and payments for
        /// AllUninvoicedTransactionsReport. If all three are false, that call still goes ahead with
        /// them as given. GetGuestUninvoicedTransactionsReport takes an identical parameter list.
        /// </summary>
        [HttpGet]
        [Route("GetAllUninvoicedTransactionsReportParams")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetAllUninvoicedTransactionsReportParams(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            TorteBex.Debtors.AllUninvoicedTransactions obj = new TorteBex.Debtors.AllUninvoicedTransactions();
            var data = await obj.AllUninvoicedTransactionsReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
            return data;
        }
        /// <summary>
        /// Plain date-range pass-through to AllocatedRetainCredit, with the same unchecked ordering
        /// of start and end as the other ranged endpoints.
        /// </summary>
        [HttpGet]
        [Route("GetAllocatedRetainCreditReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetAllocatedRetainCreditReport(DateTime pStartDate, DateTime pEndDate)
        {
            TorteBex.Debtors.AllocatedRetainCredit obj = new TorteBex.Debtors.AllocatedRetainCredit();
            var data = await obj.AllocatedRetainCreditReport(pStartDate, pEndDate);
            return data;
        }
        /// <summary>
        /// Same five arguments as the all-transactions variant above, sent to
        /// GuestUninvoicedTransactions instead. The two classes alone decide how their results
        /// differ.
        /// </summary>
        [HttpGet]
        [Route("GetGuestUninvoicedTransactionsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetGuestUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            TorteBex.Debtors.GuestUninvoicedTransactions obj = new TorteBex.Debtors.GuestUninvoicedTransactions();
            var data = await obj.GuestUninvoicedTransactionsReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
            return data;
        }
        /// <summary>
        /// The one filtered debtors endpoint with no date at all. pBookedBy leads the argument
        /// list, and the four flags follow in the order pAll, pGuest, pCompany, pInclContact.
        /// </summary>
        [HttpGet]
        [Route("GetAgedAnalysisInvoicesReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetAgedAnalysisInvoicesReport(int pBookedBy, bool pAll, bool pGuest, bool pCompany, bool pInclContact)
        {
            TorteBex.Debtors.AgedAnalysisInvoices obj = new TorteBex.Debtors.AgedAnalysisInvoices();
            var data = await obj.AgedAnalysisInvoicesReport(pBookedBy, pAll, pGuest, pCompany, pInclContact);
            return data;
        }
        /// <summary>
        /// Single-date pass-through to CreditBalances. Whether the date is treated as a cut-off or
        /// as a period is left to CreditBalancesReport.
        /// </summary>
        [HttpGet]
        [Route("GenerateCreditBalancesReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateCreditBalancesReport(DateTime pStartDate)
        {
            TorteBex.Debtors.CreditBalances obj = new TorteBex.Debtors.CreditBalances();
            var data = await obj.CreditBalancesReport(pStartDate);
            return data;
        }
        /// <summary>
        /// Single-date pass-through to DebtorsBasedOnTransactions, shaped like the credit-balances
        /// endpoint above but backed by its own class.
        /// </summary>
        [HttpGet]
        [Route("GenerateDebtorsBasedTransactionsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateDebtorsBasedTransactionsReport(DateTime pStartDate)
        {
            TorteBex.Debtors.DebtorsBasedOnTransactions obj = new TorteBex.Debtors.DebtorsBasedOnTransactions();
            var data = await obj.DebtorsBasedOnTransactionsReport(pStartDate);
            return data;
        }
        /// <summary>
        /// Keyed by the integer pReconID rather than by dates. A missing query value arrives here
        /// as 0 and is forwarded like any other ID.
        /// </summary>
        [HttpGet]
        [Route("GenerateDebtorsClosingBalanceReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateDebtorsClosingBalanceReport(int pReconID)
        {
            TorteBex.Debtors.DebtorsClosingBalance obj = new TorteBex.Debtors.DebtorsClosingBalance();
            var data = await obj.DebtorsClosingBalanceReport(pReconID);
            return data;
        }
        /// <summary>
        /// Takes the same pReconID input as the debtors closing-balance endpoint but calls
        /// InHouseClosingBalance, so one ID can be fed to both reports.
        /// </summary>
        [HttpGet]
        [Route("GenerateInHouseClosingBalanceReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateInHouseClosingBalanceReport(int pReconID)
        {
            TorteBex.Debtors.InHouseClosingBalance obj = new TorteBex.Debtors.InHouseClosingBalance();
            var data = await obj.InHouseClosingBalanceReport(pReconID);
            return data;
        }
        /// <summary>
        /// StaffAccounts and the StaffAccountsCustom endpoint below both take one date and differ
        /// only in the class they construct.
        /// </summary>
        [HttpGet]
        [Route("GenerateStaffAccountsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateStaffAccountsReport(DateTime pStartDate)
        {
            TorteBex.Debtors.StaffAccounts obj = new TorteBex.Debtors.StaffAccounts();
            var data = await obj.StaffAccountsReport(pStartDate);
            return data;
        }
        [HttpGet]
        [Route("GetStaffAccountsCustomReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetStaffAccountsCustomReport(DateTime pStartDate)
        {
            TorteBex.Debtors.StaffAccountsCustom obj = new TorteBex.Debtors.StaffAccountsCustom();
            var data = await obj.StaffAccountsCustomReport(pStartDate);
            return data;
        }
        /// <summary>
        /// Deposits report over a date range, sent to ReceivedAndApplied with no checks on the
        /// range.
        /// </summary>
        [HttpGet]
        [Route("GenerateDepositsReceivedAndAppliedReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateDepositsReceivedAndAppliedReport(DateTime pStartDate, DateTime pEndDate)
        {
            TorteBex.Deposits.ReceivedAndApplied obj = new TorteBex.Deposits.ReceivedAndApplied();
            var data = await obj.ReceivedAndAppliedReport(pStartDate, pEndDate);
            return data;
        }
        /// <summary>
        /// This endpoint and the exclusive-refunds endpoint below both construct OnHandAtMonthEnd.
        /// They differ only in which method they call on it.
        /// </summary>
        [HttpGet]
        [Route("GenerateDepositsOnHandAtMonthEndReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateDepositsOnHandAtMonthEndReport(DateTime pStartDate)
        {
            TorteBex.Deposits.OnHandAtMonthEnd obj = new TorteBex.Deposits.OnHandAtMonthEnd();
            var data = await obj.OnHandAtMonthEndReport(pStartDate);
            return data;
        }
        [HttpGet]
        [Route("GetDepositsOnHandAtMonthEndExclRefundsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetDepositsOnHandAtMonthEndExclRefundsReport(DateTime pStartDate)
        {
            TorteBex.Deposits.OnHandAtMonthEnd obj = new TorteBex.Deposits.OnHandAtMonthEnd();
            // Calls OnHandAtMonthEndExcludingRefundsReport instead of OnHandAtMonthEndReport. Each
            // request still gets its own OnHandAtMonthEnd instance.
            var data = await obj.OnHandAtMonthEndExcludingRefundsReport(pStartDate);
            return data;
        }
        /// <summary>
        /// Single-date pass-through to DepositsHeld.
        /// </summary>
        [HttpGet]
        [Route("GetDepositsHeldReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetDepositsHeldReport(DateTime pStartDate)
        {
            TorteBex.Deposits.DepositsHeld obj = new TorteBex.Deposits.DepositsHeld();
            var data = await obj.DepositsHeldReport(pStartDate);
            return data;
        }
        /// <summary>
        /// pAll, pOutstanding and pArrivingIn are independent booleans, and nothing here makes them
        /// mutually exclusive. Outstanding receives whatever combination the query supplied.
        /// </summary>
        [HttpGet]
        [Route("GenerateDepositsOutstandingReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateDepositsOutstandingReport(DateTime pStartDate, bool pAll, bool pOutstanding, bool pArrivingIn)
        {
            TorteBex.Deposits.Outstanding obj = new TorteBex.Deposits.Outstanding();
            var data = await obj.OutstandingReport(pStartDate, pAll, pOutstanding, pArrivingIn);
            return data;
        }
        /// <summary>
        /// A single pFilter flag goes along with the range. Its effect is defined only inside
        /// BookingsAndCancellationsReport.
        /// </summary>
        [HttpGet]
        [Route("GenerateBookingsAndCancellationsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateBookingsAndCancellationsReport(DateTime pStartDate, DateTime pEndDate, bool pFilter)
        {
            TorteBex.FrontDesk.BookingsAndCancellations obj = new TorteBex.FrontDesk.BookingsAndCancellations();
            var data = await obj.BookingsAndCancellationsReport(pStartDate, pEndDate, pFilter);
            return data;
        }
        /// <summary>
        /// Three DateTime values are bound separately, so pHighlightDate can fall outside the
        /// pStartDate to pEndDate range without being rejected here.
        /// </summary>
        [HttpGet]
        [Route("GetAvailabilityByProductTypeReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetAvailabilityByProductTypeReport(DateTime pStartDate, DateTime pEndDate, DateTime pHighlightDate, bool pHighlightDiff, bool pAvailable)
        {
            TorteBex.FrontDesk.AvailabilityByProductType obj = new TorteBex.FrontDesk.AvailabilityByProductType();
            var data = await obj.AvailabilityByProductTypeReport(pStartDate, pEndDate, pHighlightDate, pHighlightDiff, pAvailable);
            return data;
        }
        [HttpGet]
        [Route("GenerateCateringForecastReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateCateringForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            TorteBex.FrontDesk.CateringForecast obj = new TorteBex.FrontDesk.CateringForecast();
            var data = await obj.CateringForecastReport(pStartDate, pEndDate);
            return data;
        }
        /// <summary>
        /// The per-product variant of the availability report. Unlike the product-type endpoint
        /// above, it has no pAvailable flag.
        /// </summary>
        [HttpGet]
        [Route("GetAvailabilityByProductReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetAvailabilityByProductReport(DateTime pStartDate, DateTime pEndDate, DateTime pHighlightDate, bool pHighlightDiff)
        {
            TorteBex.FrontDesk.AvailabilityByProduct obj = new TorteBex.FrontDesk.AvailabilityByProduct();
            var data = await obj.AvailabilityByProductReport(pStartDate, pEndDate, pHighlightDate, pHighlightDiff);
            return data;
        }
        /// <summary>
        /// The pExclude flag is forwarded unchanged to ReservationByProductTypeReport along with
        /// the range.
        /// </summary>
        [HttpGet]
        [Route("GetReservationByProductType")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetReservationByProductType(DateTime pStartDate, DateTime pEndDate, bool pExclude)
        {
            TorteBex.FrontDesk.ReservationByProductType obj = new TorteBex.FrontDesk.ReservationByProductType();
            var data = await obj.ReservationByProductTypeReport(pStartDate, pEndDate, pExclude);
            return data;
        }
        /// <summary>
        /// Takes a single date and calls RoomingListCustom2Report on a fresh RoomingListCustom2.
        /// </summary>
        [HttpGet]
        [Route("GetRoomingListCustom2Report")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetRoomingListCustom2Report(DateTime pStartDate)
        {
            TorteBex.FrontDesk.RoomingListCustom2 obj = new TorteBex.FrontDesk.RoomingListCustom2();
            var data = await obj.RoomingListCustom2Report(pStartDate);
            return data;
        }
        /// <summary>
        /// Date-range pass-through to QuoteEmails, with no other filters.
        /// </summary>
        [HttpGet]
        [Route("GenerateQuoteEmailsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateQuoteEmailsReport(DateTime pStartDate, DateTime pEndDate)
        {
            TorteBex.FrontDesk.QuoteEmails obj = new TorteBex.FrontDesk.QuoteEmails();
            var data = await obj.QuoteEmailsReport(pStartDate, pEndDate);
            return data;
        }
        /// <summary>
        /// Like the quote-emails endpoint but with a pInactive flag, which QuotesReport receives as
        /// given.
        /// </summary>
        [HttpGet]
        [Route("GenerateQuotesReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateQuotesReport(DateTime pStartDate, DateTime pEndDate, bool pInactive)
        {
            TorteBex.FrontDesk.Quotes obj = new TorteBex.FrontDesk.Quotes();
            var data = await obj.QuotesReport(pStartDate, pEndDate, pInactive);
            return data;
        }
        /// <summary>
        /// Date-range pass-through to GuestOnlineComments.
        /// </summary>
        [HttpGet]
        [Route("GenerateGuestOnlineCommentsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateGuestOnlineCommentsReport(DateTime pStartDate, DateTime pEndDate)
        {
            TorteBex.FrontDesk.GuestOnlineComments obj = new TorteBex.FrontDesk.GuestOnlineComments();
            var data = await obj.GuestOnlineCommentsReport(pStartDate, pEndDate);
            return data;
        }
        /// <summary>
        /// pEmployeeID is an int bound from the query. When it is missing it arrives as 0, and
        /// UserTrackingReport alone decides what 0 selects.
        /// </summary>
        [HttpGet]
        [Route("GenerateUserTrackingReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateUserTrackingReport(DateTime pStartDate, DateTime pEndDate, int pEmployeeID, bool pNewRes, bool pNewTrans, bool pCancelledRes, bool pCancelledTrans)
        {
            TorteBex.FrontDesk.UserTracking obj = new TorteBex.FrontDesk.UserTracking();
            var data = await obj.UserTrackingReport(pStartDate, pEndDate, pEmployeeID, pNewRes, pNewTrans, pCancelledRes, pCancelledTrans);
            return data;
        }
        /// <summary>
        /// This endpoint and the custom-layout one below share the MealPlan class. Here the choice
        /// is made by pDetailed, while the other uses pTranDate and pResDate.
        /// </summary>
        [HttpGet]
        [Route("GenerateMealPlanReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateMealPlanReport(DateTime pStartDate, DateTime pEndDate, bool pDetailed)
        {
            TorteBex.FrontDesk.MealPlan obj = new TorteBex.FrontDesk.MealPlan();
            var data = await obj.MealPlanReport(pStartDate, pEndDate, pDetailed);
            return data;
        }
        [HttpGet]
        [Route("GenerateMealPlanCustomLayout1Report")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateMealPlanCustomLayout1Report(DateTime pStartDate, DateTime pEndDate, bool pTranDate, bool pResDate)
        {
            TorteBex.FrontDesk.MealPlan obj = new TorteBex.FrontDesk.MealPlan();
            // Calls MealPlanReportCustomLayout1 on a separate MealPlan instance. Nothing is shared
            // with the plain meal-plan call.
            var data = await obj.MealPlanReportCustomLayout1(pStartDate, pEndDate, pTranDate, pResDate);
            return data;
        }
        /// <summary>
        /// pResStatus, pArrivals and pDepartures are forwarded in this order to
        /// ArrivalsDeparturesCustomReport.
        /// </summary>
        [HttpGet]
        [Route("GenerateArrivalsDeparturesCustomReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateArrivalsDeparturesCustomReport(DateTime pStartDate, DateTime pEndDate, bool pResStatus, bool pArrivals, bool pDepartures)
        {
            TorteBex.FrontDesk.ArrivalsDeparturesCustom obj = new TorteBex.FrontDesk.ArrivalsDeparturesCustom();
            var data = await obj.ArrivalsDeparturesCustomReport(pStartDate, pEndDate, pResStatus, pArrivals, pDepartures);
            return data;
        }
        /// <summary>
        /// Date-range pass-through to GroupPaxList.
        /// </summary>
        [HttpGet]
        [Route("GenerateGroupPaxListReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateGroupPaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            TorteBex.FrontDesk.GroupPaxList obj = new TorteBex.FrontDesk.GroupPaxList();
            var data = await obj.GroupPaxListReport(pStartDate, pEndDate);
            return data;
        }
        /// <summary>
        /// Date-range pass-through to the SMS report class.
        /// </summary>
        [HttpGet]
        [Route("GenerateSMSReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateSMSReport(DateTime pStartDate, DateTime pEndDate)
        {
            TorteBex.FrontDesk.SMS obj = new TorteBex.FrontDesk.SMS();
            var data = await obj.SMSReport(pStartDate, pEndDate);
            return data;
        }
        /// <summary>
        /// This endpoint and the next three housekeeping endpoints take the same six parameters in
        /// the same order and differ only in the class they build. A change to those flags has to
        /// be repeated in all four.
        /// </summary>
        [HttpGet]
        [Route("GenerateHousekeepDetailedReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateHousekeepDetailedReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            TorteBex.FrontDesk.DetailedHouseKeeping obj = new TorteBex.FrontDesk.DetailedHouseKeeping();
            var data = await obj.DetailedHouseKeepingReport(pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
            return data;
        }
        [HttpGet]
        [Route("GenerateHousekeepDetailedCustomReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateHousekeepDetailedCustomReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            // Custom variant. It has the same arguments as the detailed housekeeping endpoint and
            // a different class.
            TorteBex.FrontDesk.DetailedHouseKeepingCustom obj = new TorteBex.FrontDesk.DetailedHouseKeepingCustom();
            var data = await obj.DetailedHouseKeepingCustomReport(pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
            return data;
        }
        [HttpGet]
        [Route("GenerateDetailedHouseKeepingRemarksReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateDetailedHouseKeepingRemarksReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            // Remarks variant. The same six arguments go to DetailedHouseKeepingRemarks.
            TorteBex.FrontDesk.DetailedHouseKeepingRemarks obj = new TorteBex.FrontDesk.DetailedHouseKeepingRemarks();
            var data = await obj.DetailedHouseKeepingRemarksReport(pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
            return data;
        }
        [HttpGet]
        [Route("GenerateHouseKeepingSummarisedReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GenerateHouseKeepingSummarisedReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            // Summarised variant, and the last of the four housekeeping endpoints with the shared
            // six-flag signature.
            TorteBex.FrontDesk.HouseKeepingSummarised obj = new TorteBex.FrontDesk.HouseKeepingSummarised();
            var data = await obj.HouseKeepingSummarisedReport(pStartDate, pArrivals, pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
            return data;
        }
        /// <summary>
        /// pStoreOnline defaults to false, so a request that leaves it out gets the report in the
        /// response. Only an explicit true switches to the background export path. pActiveUserID is
        /// used only on that path.
        /// </summary>
        [HttpGet]
        [Route("GetInvoicesByProdTypeReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetInvoicesByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective, Int32 pActiveUserID, bool pStoreOnline = false)
        {
            // Chooses between exporting in the background and returning the report inline. Both
            // branches build the same report with the same three arguments.
            if(pStoreOnline)
            {
                // The task from Task.Run is neither awaited nor stored, so the action carries on
                // at once and the work may finish after the response has been sent. Any exception
                // raised inside the lambda does not reach this request.
                Task.Run(async () =>
                {
                    // The background task constructs its own InvoicesByProdType instead of sharing
                    // one with the inline branch.
                    TorteBex.Invoices.InvoicesByProdType Report = new TorteBex.Invoices.InvoicesByProdType();
                    Infrastructure.Common.Models.ReportModel data = await Report.GetInvoicesByProdTypeReport(pStartDate, pEndDate, pByEffective);
                    await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(data), "Daily Invoices (by Category)\u00A0", pActiveUserID);
                });
                // In store-online mode the caller always receives null rather than report content.
                // The saved file is the only output of this mode.
                return null;
            }
            else
            {
                // Inline path: the report is built and returned directly, with no Excel conversion
                // and nothing saved.
                TorteBex.Invoices.InvoicesByProdType Report = new TorteBex.Invoices.InvoicesByProdType();
                var data = await Report.GetInvoicesByProdTypeReport(pStartDate, pEndDate, pByEffective);
                return data;
            }
        }
        /// <summary>
        /// Mirrors GetInvoicesByProdTypeReport but uses InvoicesByProd and InvoicesByProdReport.
        /// Any change to the store-online handling has to be made in both endpoints.
        /// </summary>
        [HttpGet]
        [Route("GetDailyInvoicesByProductReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetDailyInvoicesByProductReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective, Int32 pActiveUserID, bool pStoreOnline = false)
        {
            if (pStoreOnline)
            {
                // Same unawaited background pattern as the by-category export. The captured
                // arguments are all value types, so the task works with the values this request
                // bound.
                Task.Run(async () =>
                {
                    TorteBex.Invoices.InvoicesByProd Report = new TorteBex.Invoices.InvoicesByProd();
                    Infrastructure.Common.Models.ReportModel data = await Report.InvoicesByProdReport(pStartDate, pEndDate, pByEffective);
                    // Saved under the title "Daily Invoices (by Product)" with no trailing
                    // non-breaking space, and tied to pActiveUserID.
                    await TorteBex.HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(data), "Daily Invoices (by Product)", pActiveUserID);
                });
                // Returns null straight away, before the background export has necessarily
                // finished.
                return null;
            }
            else
            {
                    TorteBex.Invoices.InvoicesByProd Report = new TorteBex.Invoices.InvoicesByProd();
                    // Declares ReportModel explicitly where the by-category inline branch uses
                    // var. The value returned is the same kind of object in both.
                    Infrastructure.Common.Models.ReportModel data = await Report.InvoicesByProdReport(pStartDate, pEndDate, pByEffective);
                return data;
            }
        }
        /// <summary>
        /// pByDate is an int rather than a bool like pByEffective, and its values are interpreted
        /// inside GetCancelledInvoiceDetailsReport.
        /// </summary>
        [HttpGet]
        [Route("GetCancelledInvoiceDetailsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetCancelledInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            TorteBex.Invoices.CancelledInvoiceDetails obj = new TorteBex.Invoices.CancelledInvoiceDetails();
            var data = await obj.GetCancelledInvoiceDetailsReport(pStartDate, pEndDate, pByDate);
            return data;
        }
        /// <summary>
        /// Date-range pass-through to CreditNoteDetails with no extra filters.
        /// </summary>
        [HttpGet]
        [Route("GetCreditNotesDetailsReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetCreditNotesDetailsReport(DateTime pStartDate, DateTime pEndDate)
        {
            TorteBex.Invoices.CreditNoteDetails obj = new TorteBex.Invoices.CreditNoteDetails();
            var data = await obj.GetCreditNotesDetailsReport(pStartDate, pEndDate);
            return data;
        }
        /// <summary>
        /// Uses the same three-argument shape as the cancelled-invoice details endpoint, including
        /// the int pByDate, and sends it to TrialForCancelledInvoices.
        /// </summary>
        [HttpGet]
        [Route("GetTrailForCancelledInvoicesReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetTrailForCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            TorteBex.Invoices.TrialForCancelledInvoices obj = new TorteBex.Invoices.TrialForCancelledInvoices();
            var data = await obj.GetTrailForCancelledInvoicesReport(pStartDate, pEndDate, pByDate);
            return data;
        }
        /// <summary>
        /// Same shape again for all invoices, sent to TrialForInvoices. This is the last report
        /// endpoint in this part of the controller.
        /// </summary>
        [HttpGet]
        [Route("GetTrailForInvoicesReport")]
        public async Task<Infrastructure.Common.Models.ReportModel> GetTrailForInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            TorteBex.Invoices.TrialForInvoices obj = new TorteBex.Invoices.TrialForInvoices();
            var data = await obj.GetTrailForInvoicesReport(pStartDate, pEndDate, pByDate);
            return data;
        }
    }
}
