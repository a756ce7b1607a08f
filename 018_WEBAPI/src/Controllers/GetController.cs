using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Microsoft.AspNetCore.Mvc;
using TorteBex.Day_End;
using BelraBex;
using static Infrastructure.Common.Structs.AccountingSummaryExportModel;
using static BelraBex.DBUtils;
using static BelraBex.DayEndAnalysisClass;

namespace WEBAPI.Controllers
{
    // [Route("LordaliaServer/WEB")] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    // [ApiController] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    // [Attributes.ReloadCache] (declared once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs)
    public partial class GetController : Controller
    {
        [HttpGet("LoadInvoiceSetupDataOnRes")]
        public List<sTransDispInfo> LoadInvoiceSetupDataOnRes(int pResID, int pQuoteID, bool pIsQuote)
        {
            var Transactions = new SdhTransactionLayout(pResID, pQuoteID, pIsQuote).Transactions;

            return Transactions ?? [];
        }

        [HttpGet("SaveInvoiceLayout")]
        public async Task<bool> SaveInvoiceLayout()
        {
            var saveresult = await SdhInvoiceLayout.Save(SdlCache.InvoiceLayout);
            return saveresult.Saved;
        }

        [HttpGet("RefreshInvoiceSetupDoNotSummarise")]
        public List<InvoiceSetupDoNotSummarizeModel> RefreshInvoiceSetupDoNotSummarise()
        {
            var ReturnValue = InvoiceLayout.RefreshInvoiceSetupDoNotSummarise();

            return ReturnValue;
        }

        [HttpGet("GetKeyCardInterfaceCurrentIP")]
        public string GetKeyCardInterfaceCurrentIP()
        {
            return Methods.GetCurrentIP();
        }

        [HttpGet("LoadApiInterfaceDetails")]
        public SdlInterfacesModel LoadApiInterfaceDetails(int pVenueID)
        {
            return SdlCache.Interfaces;
        }

        [HttpGet("GetTelSetupFormInfo")]
        public async Task<TelSetupFormInfo> GetTelSetupFormInfo(int pVenueID)
        {
            var returnVal = await SdlInterfaces.GetTelSetupFormInfo(pVenueID);
            return returnVal;
        }

        [HttpGet("LoadPOSRestaurants")]
        public async Task<List<POSRestaurant>> LoadPOSRestaurants()
        {
            var returnVal = await TabletPOSInterface.LoadPOSRestaurants();
            return returnVal;
        }


        [HttpGet("AddPOSRestaurants")]
        public async Task<bool> AddPOSRestaurants(string pTabletPOSName, string pTabletPOSCode)
        {
            var returnVal = await TabletPOSInterface.AddPOSRestaurants(pTabletPOSName, pTabletPOSCode);
            return returnVal;
        }

        [HttpGet("LoadGroups")]
        public async Task<List<GroupInfo>> LoadGroups(DateTime pDateArrive)
        {
            var returnVal = await SdhGroupReservation.LoadGroups(pDateArrive);
            return returnVal;
        }

        [HttpGet("OnlineOrderingTerminalExecuteUpdateProcedure")]
        public async Task<bool> OnlineOrderingTerminalExecuteUpdateProcedure(int pTerminalID, int pRateNameID = -1)
        {
            var returnVal = await GarletorOnlineOrderingProduct.ExecuteUpdateProcedure(pTerminalID, pRateNameID);
            return returnVal;
        }

        [HttpGet("DeactivateOnlineOrderingCategory")]
        public async Task<bool> DeactivateOnlineOrderingCategory(int pCatID, bool pDeactivate)
        {
            var returnVal = await GarletorOnlineOrderingProduct.DeactivateOnlineOrderingSalesCategory(pCatID, pDeactivate);
            return returnVal;
        }

        [HttpGet("LoadOnlineOrderingLogo")]
        public async Task<OnlineOrderingSetupLogoModel> LoadOnlineOrderingLogo()
        {
            var returnVal = await OnlineOrderingSetupLogo.LoadOnlineSetupLogo();
            return returnVal;
        }

        [HttpGet("LoadOnlineOrderingWebsiteLogo")]
        public async Task<string> LoadOnlineOrderingWebsiteLogo(int pImageID)
        {
            var returnVal = await OnlineOrderingSetupLogo.LoadOnlineOrderingWebsiteLogo(pImageID);
            return returnVal;
        }

        [HttpGet("LoadOnlineOrderingAddressBackGround")]
        public async Task<OnlineOrderingSetupAddressBackGroundModel> LoadOnlineOrderingAddressBackGround()
        {
            var returnVal = await OnlineOrderingSetupAddressBackGround.LoadAddressBackGround();
            return returnVal;
        }

        [HttpGet("LoadOnlineOrderingProducts")]
        public async Task<List<OnlineOrderingProductModel>> LoadOnlineOrderingProducts(bool pImages, bool pViewInactive = false)
        {
            var returnVal = await GarletorOnlineOrderingProduct.LoadOnlineOrderingProducts(pImages, pViewInactive);
            return returnVal;
        }

        [HttpGet("GetOnlineOrderingProductsTable")]
        public async Task<List<OnlineOrderingProductModel>> GetOnlineOrderingProductsTable(bool pViewInactive, int pTerminalID)
        {
            var returnVal = await GarletorOnlineOrderingProduct.GetOnlineOrderingProductsTable(pViewInactive, pTerminalID);
            return returnVal;
        }

        [HttpGet("CheckExistingOOSettings")]
        public async Task<bool> CheckExistingOOSettings()
        {
            var returnVal = await DBUtils.Exists("OnlineOrderingSetup", " WHERE OnlineOrderingSetupID > 0");
            return returnVal;

        }
        [HttpGet("IsOnlineOrderingWebsiteActive")]
        public async Task<ResponseStruct> IsOnlineOrderingWebsiteActive()
        {
            var returnVal = await OnlineOrderingSetup.IsActiveOnline();
            return returnVal;
        }

        [HttpGet("LoadOnlineOrderingDisplaySequenceCategories")]
        public List<OnlineOrderingCategoryModel> LoadOnlineOrderingDisplaySequenceCategories()
        {
            var returnVal = GarletorOnlineOrderingProduct.LoadOnlineOrderingDisplaySequenceCategories();
            return returnVal;
        }

        [HttpGet("LoadOnlineOrderingProductCategoriesDisplay")]
        public async Task<List<OnlineOrderingCategoryModel>> LoadOnlineOrderingProductCategoriesDisplay(int pTerminalID)
        {
            var returnVal = await GarletorOnlineOrderingProduct.LoadOnlineOrderingProductCategoriesDisplay(pTerminalID);
                return returnVal;
        }

        [HttpGet("GetOnlineOrderingSelectedCategories")]
        public async Task<List<SelectedOnlineOrderCategoriesModel>> GetOnlineOrderingSelectedCategories(int pTerminalID)
        {
            var returnVal = await GarletorOnlineOrderingProduct.GetOnlineOrderingSelectedCategories(pTerminalID);
            return returnVal;
        }

        [HttpGet("GetSubCategoryDisplaySequenceCategories")]
        public List<OnlineOrderingCategoryModel> GetSubCategoryDisplaySequenceCategories(int pSubCategoryID)
        {
            var returnVal = GarletorOnlineOrderingProduct.GetSubCategoryItems(pSubCategoryID);
            return returnVal;
        }

        [HttpGet("GetOnlineOrderingCategories")]
        public async Task<List<OnlineOrderingCategoryModel>> GetOnlineOrderingCategories(int pTerminalID)
        {
            var returnVal = await GarletorOnlineOrderingProduct.LoadOnlineOrderingProductCategories(pTerminalID);
            return returnVal;
        }


        [HttpGet("GetOnlineOrderingProductModifiers")]
        public List<SellingOptionsModel> GetOnlineOrderingProductModifiers(int pProductID)
        {
            var returnVal = GarletorOnlineOrderingProduct.GetProductModifiers(pProductID);
            return returnVal;
        }

        [HttpGet("OnlineOrderingSetupTerminalLoad")]
        public List<SdhTerminalModel> OnlineOrderingSetupTerminalLoad()
        {
            var returnVal = OnlineOrderingSetup.OnlineOrderingSetupTerminalLoad();

            return returnVal;
        }

        [HttpGet("LoadOnlineOrderingExistingSettings")]
        public async Task<OnlineOrderingSetupModel> LoadOnlineOrderingExistingSettings()
        {
            var returnVal = await OnlineOrderingSetup.LoadOnlineOrderingExistingSettings();

            return returnVal;
        }

        [HttpGet("DeleteAttachment")]
        public async Task<bool> DeleteAttachment(int pAttachmentID, int pReservationID, string pFileName, int pActiveUserID)
        {
            var returnVal = await SdlAttachment.Delete(pAttachmentID, pReservationID, pFileName, pActiveUserID);
            return returnVal;
        }

        [HttpGet("LoadEmployeesDropDown")]
        public async Task<List<EmployeeUsers>> LoadEmployeesDropDown(bool pIsActive)
        {
            var returnVal = await OnlineOrderingSetup.LoadEmployeesDropDown(pIsActive);
            return returnVal;
        }

        [HttpGet("LoadExistingOperatingHours")]
        public async Task<OnlineOrderingOperatingHoursModel> LoadExistingOperatingHours()
        {
            var returnVal = await OnlineOrderingSetup.LoadExistingOperatingHours();
            return returnVal;
        }

        [HttpGet("ChangeGroupTentative")]
        public async Task<bool> ChangeGroupTentative(int pResID, int pGroupResID, bool pIsTentative, bool pStatusChanged)
        {
            var returnVal = await SdhGroupReservation.ChangeGroupTentative(pResID, pGroupResID, pIsTentative, pStatusChanged);
            return returnVal;
        }

        [HttpGet("GetAcountingSummaryData")]
        public async Task<AccountingExportStruct> GetAcountingSummaryData(ReportAccountingType pType, int pReconID)
        {
            var returnVal = await GarletorMonthEnds.GetAcountingSummaryData(pType, pReconID);

            return returnVal;
        }

        [HttpGet("GetDuplicateAccNumbers")]
        public async Task<List<string>> GetDuplicateAccNumbers()
        {
            var returnVal = await GarletorAccount.GetDuplicateAccNumbers();
            return returnVal;
        }

        [HttpGet("loadMonthEnds")]
        public async Task<List<MonthEndDataTableModel>> loadMonthEnds(int pFrom)
        {
            var returnVal = await MonthEndAnalysisClass.loadMonthEnds(pFrom);
            return returnVal;
        }

        [HttpGet("GenerateBalances")]
        public async Task<bool> GenerateBalances(int pMonthEndID)
        {
            var returnVal = await MonthEndAnalysisClass.GenerateBalances(pMonthEndID);
            return returnVal;
        }

        [HttpGet("GenerateBalances1")]
        public async Task<bool> GenerateBalances1(int pMonthEndID, decimal pBalance, bool pIsOpenBalance)
        {
            var returnVal = await MonthEndAnalysisClass.GenerateBalances(pMonthEndID, pBalance, pIsOpenBalance);
            return returnVal;
        }

#if false // declared twice; the route is kept once, in PMS2WEB/PMS2WEB.webapi/Controllers/GetController.cs (DoMonthEnd)
        [HttpGet("doMonthEnd")]
        public async Task<bool> doMonthEnd(int pMonthEndID, DateTime pMonthEndDate, bool pDetailedRadioButton, MonthEndFilter pMonthEndFilter, bool pAccountSummaryButton, int pActiveUserID)
        {
            var returnVal = await MonthEndAnalysisClass.doMonthEnd(pMonthEndID, pMonthEndDate, pDetailedRadioButton, pMonthEndFilter, pAccountSummaryButton, pActiveUserID);

            return returnVal;
        }
#endif

        [HttpGet("AllowMonthEndPreCheck")]
        public async Task<bool> AllowMonthEndPreCheck()
        {
            var returnVal = await DBUtils.Exists("SdlMonthEnds", " WHERE GLDateCreated IS NOT NULL");
            return returnVal;
        }

        [HttpGet("GenerateMonthEndCheck")]
        public async Task<bool> GenerateMonthEndCheck()
        {
            var returnVal = await DBUtils.Exists("SdlMonthEnds", "WHERE MonthEndID IS NOT NULL");
            return !returnVal;
        }

        [HttpGet("AllowMontEndNotPreCheck")]
        public async Task<bool> AllowMontEndNotPreCheck(DateTime pCompareMonthDate)
        {
            var returnVal = await DBUtils.Exists("SdPosTabs", pCompareMonthDate.AddMonths(1).AddDays(-1), "WHERE DateCreated < @Date AND Closed=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false), "@Date");
            return returnVal;
        }

        [HttpGet("allowMonthEndPreCheckLoadData")]
        public async Task<ResponseStruct> allowMonthEndPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            var returnVal = await MonthEndAnalysisClass.allowMonthEndPreCheckLoadData(pCompareMonthDate, preCheck);
            return returnVal;
        }

        [HttpGet("allowMonthEndNotPreCheckLoadData")]
        public async Task<ResponseStruct> allowMonthEndNotPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            var returnVal = await MonthEndAnalysisClass.allowMonthEndNotPreCheckLoadData(pCompareMonthDate, preCheck);
            return returnVal;
        }

        [HttpGet("getCurrentMonthEndDate")]
        public DateTime getCurrentMonthEndDate()
        {
            var returnVal = MonthEndAnalysisClass.getCurrentMonthEndDate();
            return returnVal;
        }

        [HttpGet("getMonthEndDateTime")]
        public DateTime getMonthEndDateTime(DateTime pDate)
        {
            var returnVal = MonthEndAnalysisClass.getMonthEndDateTime(pDate);
            return returnVal;
        }

        [HttpGet("UnallocatedPaymentsOrExpensesAccounts")]
        public async Task<string> UnallocatedPaymentsOrExpensesAccounts(DateTime pMonthEndDate)
        {
            var (exists, returnVal) = await GarletorMonthEnds.UnallocatedPaymentsOrExpensesExist(pMonthEndDate);
            return exists ? returnVal : string.Empty;
        }

        [HttpGet("GetLastMonthEndDate")]
        public async Task<DateTime> GetLastMonthEndDate()
        {
            var returnVal = await MonthEndAnalysisClass.GetLastMonthEndDate();
            return returnVal;
        }

        [HttpGet("AnyOutstandingCashups")]
        public async Task<bool> AnyOutstandingCashups(DateTime pDate, int pUserID = -1)
        {
            var returnVal = await Cashup.AnyOutstandingCashups(pDate, pUserID);
            return returnVal;
        }

        [HttpGet("getFirstandLastNameFromCache")]
        public string getFirstandLastNameFromCache(int pUserID)
        {
            var returnVal = SdlUser.GetUserFirstLastName(pUserID);
            return returnVal;
        }
        [HttpGet("DayEndhasProvisionalConfirmed")]
        public async Task<bool> DayEndhasProvisionalConfirmed(bool pIncludeAccom, DateTime pDate)
        {
            var returnVal = await DBUtils.Exists("SdReservations", pIncludeAccom ? pDate : pDate.AddDays(-1).Date, " WHERE isActive = "
                                                                + DatabaseHandlers.DatabaseHandler.SQLBoolean(true)
                                                                + " AND ((ReservationStatusID <= "
                                                                + ((int)Infrastructure.Common.Enums.ReservationStatusEnum.Confirmed).ToString()
                                                                + "AND NoShow = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") "
                                                                + "OR (ReservationStatusID <> "
                                                                + ((int)Infrastructure.Common.Enums.ReservationStatusEnum.CheckedIn).ToString() + " AND ReservationStatusID <> "
                                                                + ((int)Infrastructure.Common.Enums.ReservationStatusEnum.CheckedOut).ToString()
                                                                + " AND NoShow = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")) "
                                                                + "AND DateArrival <= @Date", "@Date");
            return returnVal;
        }

        [HttpGet("DayEndhasUnprocessedSales")]
        public async Task<bool> DayEndhasUnprocessedSales()
        {
            var sql = " WHERE T.SalesReconID IS NULL AND T.Cancel_TransactionID IS NULL AND T.DateEffective <= @DateEffective AND T.StockUpdated="
                   + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
                   + " AND T.IsPOSPrinted=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND T.DateCreated > @LastStockCloseDate AND (SELECT SdlProducts.StockItem FROM "
                   + "SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = T.ProductID)=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND "
                   + "(SELECT SdlProductTypes.IsMiniBar FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType="
                   + ((int)Infrastructure.Common.Enums.ProductTypeTypeConsts.Restaurant).ToString() + " AND SdlProductTypes.ProductTypeID=T.CategoryID)="
                   + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " "
                   + "AND T.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN "
                   + "(SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType="
                   + ((int)Infrastructure.Common.Enums.ProductTypeTypeConsts.Restaurant).ToString() + "))";
            var sqlcmd = "SELECT COUNT(*) FROM SdTransactions T WITH (NOLOCK) " + sql;

            using var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
            DB.CreateCommand(sqlcmd);
            DB.AddParameter("@DateEffective", System.Data.DbType.DateTime, Methods.GetCurrentDate(), System.Data.ParameterDirection.Input);
            var DT = await BelraBex.StockClose.GetLastStockCloseDate();
            DB.AddParameter("@LastStockCloseDate", System.Data.DbType.DateTime, BelraBex.DBUtils.SQLSetDateTimeParm(DT), System.Data.ParameterDirection.Input);
            DB.SetCommandTimeout(0);
            using var SQLdta = await DB.ExecuteReader(true);
            if (await SQLdta.ReadAsync())
                return SQLdta.GetInt32(0) > 0;
            else 
                return false;
        }

        [HttpGet("DayEndhasActiveOut")]
        public async Task<bool> DayEndhasActiveOut()
        {
            var returnVal = await DBUtils.Exists("SdReservations", " WHERE isActive = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND ReservationStatusID = "
                                                                   + ((int)Infrastructure.Common.Enums.ReservationStatusEnum.CheckedOut).ToString());
            return returnVal;
        }

        [HttpGet("DayEndClosePosTabs")]
        public async Task<bool> DayEndClosePosTabs(DateTime pDate)
        {
            var returnVal = await DBUtils.Exists("SdPosTabs", pDate, "WHERE Closed=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND DateCreated <= @Date", "@Date");
            return returnVal;
        }

        [HttpGet("GetnextValueSequence")]
        public async Task<int> GetnextValueSequence(string pSequenceName)
        {
            var returnVal = await SdlSequence.GetNextValue(pSequenceName);
            return returnVal;
        }

        [HttpGet("GetDepositLedgerReportData")]
        public async Task<AccountingReconStruct> GetDepositLedgerReportData(int pReconID)
        {
            var (pRecon, pLedgerStatus) = await GarletorMonthEnds.GetDepositLedgerReportData(pReconID);
          
            return pRecon;
        }

        [HttpGet("DepositLedgerPrintReportClick")]
        public async Task<ReportModel> DepositLedgerPrintReportClick(int pReconID)
        {
            var depositLedger = new DepositLedger();
            var PrintResult = await depositLedger.doDepositLedgerPrint(pReconID);
            return PrintResult;
        }

        [HttpGet("DebtorLedgerPrintReportClick")]
        public async Task<ReportModel> DebtorLedgerPrintReportClick(int pReconID)
        {
            var debtLedger = new DebtorsLedger();
            var PrintResult = await debtLedger.doDebtorLedgerPrint(pReconID);
            return PrintResult;
        }

        [HttpGet("GuestLedgerPrintReportClick")]
        public async Task<ReportModel> GuestLedgerPrintReportClick(int pReconID)
        {
            var guestLedger = new GuestLedger();
            var PrintResult = await guestLedger.doGuestLedgerPrint(pReconID);
            return PrintResult;
        }

        [HttpGet("TrailBalanceReport")]
        public async Task<TrailBalanceModel> TrailBalanceReport(int pReconID, ReportAccountingType AccountingType)
        {
            var (trailBalanceModel, accExport) = await DayEndAnalysisClass.TrailBalanceReport(pReconID, AccountingType);
            return trailBalanceModel;
        }

        [HttpGet("AccountingSummaryExportPrintReport")]
        public async Task<AccountingSummaryExportModel> AccountingSummaryExportPrintReport(int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            var pAccountExport = await GarletorMonthEnds.GetAcountingSummaryData(AccountingType, pStartReconID, pReconID);

            return DayEndAnalysisClass.AccountingSummaryExportPrintReport(pAccountExport, pStartReconID, pReconID, AccountingType, pDisplayRevCentres);
        }
        [HttpGet("GenerateDetailExportReport")]
        public async Task<byte[]> GenerateDetailExportReport(int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            var detailReport = await TorteBex.Accounting_Close_and_Post.ExportDetail.CreateAsync(pStartReconID, pReconID, AccountingType, pDisplayRevCentres);
            return detailReport.GetBytes();
        }
    }
}
