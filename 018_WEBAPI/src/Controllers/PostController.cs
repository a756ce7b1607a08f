/*
 * Exposes HTTP POST endpoints, each at its own name, and passes their arguments on to report
 * builders, the shared GarletorCache, stored procedures, backup routines and point-of-sale
 * controllers, returning what those produce. Report actions create a new report object on every
 * request and await it. Two of them can instead start the build on an unawaited background task,
 * convert the report to Excel, save it for the active user and return null straight away.
 * Point-of-sale actions mostly forward to static controller methods. AddPOSPayment can wrap a
 * payment in a table lock and unlock, and SaveBuyersDetailsOnTable can run tax updates after a
 * successful save.
 */
using ChannelManagement;
// using CurrencyCodes.Common; (no such namespace: nothing of it is used)
using DatabaseHandlers;
// using Infrastructure.Common.Data; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;
// using Infrastructure.Common.Models.POS; (no such namespace: nothing of it is used)
using static Infrastructure.Common.Models.SdlReportModels;
// using Infrastructure.Common.Response; (no such namespace: nothing of it is used)
// using Infrastructure.Common.GarletorEnums; (no such namespace: nothing of it is used)
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using TorteBex;
using TorteBex.Cashup;
using TorteBex.Day_End;
using TorteBex.FrontDesk;
// using TorteBex.HotelReports; (the namespace stands nowhere and nothing of it is used here)
// using TorteBex.KitchenPrintouts; (the namespace stands nowhere and nothing of it is used here)
// using TorteBex.LoginDetails; (the namespace stands nowhere and nothing of it is used here)
using TorteBex.Other;
// using TorteBex.POSReports; (the namespace stands nowhere and nothing of it is used here)
// using TorteBex.SuppliersReport; (the namespace stands nowhere and nothing of it is used here)
using TorteBex.SystemReports;
using TorteBex.Transactions;
using BelraBex;
// using BelraBex.Point_Of_Sale.Common; (the namespace stands nowhere and nothing of it is used here)
using BelraBex.Point_Of_Sale.Controllers;
using static BelraBex.Point_Of_Sale.Controllers.Sync_Controllers.SyncUp;
// using BelraBex.Point_Of_Sale.Processes; (the namespace stands nowhere and nothing of it is used here)
// using BelraBex.Point_Of_Sale.Receipts; (the namespace stands nowhere and nothing of it is used here)
// using BelraBex.Point_Of_Sale.Transfers; (the namespace stands nowhere and nothing of it is used here)
// using BelraBex.SDH.Models; (the namespace stands nowhere and nothing of it is used here)
// using BelraBex.SolReports; (the namespace stands nowhere and nothing of it is used here)
// using BelraBex.VenueTransfers; (the namespace stands nowhere and nothing of it is used here)
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using WEBAPI.Attributes;

namespace WEBAPI.Controllers
{
    public partial class PostController : Controller
    {
        #region Reports

        /// <summary>
        /// Builds the GRV comparison for one order, receipt date and supplier name. All four
        /// values, pForSupplier included, go unchanged to GRVCompareReport, which decides what the
        /// flag alters.
        /// </summary>
        [HttpPost("GenerateGRVCompareReport")]
        public async Task<ReportModel> GenerateGRVCompareReport(string pOrderNumber, DateTime pDateReceived, string pSupplierName, bool pForSupplier)
        {
            GRVComparison grcQuery = new GRVComparison();
            return await grcQuery.GRVCompareReport(pOrderNumber, pDateReceived, pSupplierName, pForSupplier);
        }

        /// <summary>
        /// Has two result modes chosen by pStoreOnline. With the default of false, the report is
        /// built and returned in the response. With true, the response body is null and the report
        /// is saved to a file later.
        /// </summary>
        [HttpPost("GetUsersSelectedReport")]
        public async Task<ReportModel> GetUsersSelectedReport(DateTime pStartDate, DateTime pEndDate, UserSelectedStruct pUserInfo, int pActiveUserID, bool pStoreOnline = false)
        {
            if (pStoreOnline)
            {
                // The task from Task.Run is discarded and never awaited, so the action returns
                // before the report exists. The lambda keeps using the captured parameters after
                // the request has finished.
                _ = Task.Run(
                async () =>
                {
                    UserSelected userQuery = new UserSelected();
                    var report = await userQuery.GetUsersSelectedReport(pStartDate, pEndDate, pUserInfo);
                    // The finished report is converted to Excel and passed to
                    // HelperClass.SaveToFile with the name "User Selected" and pActiveUserID. This
                    // is the only place this action uses the user id.
                    await HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(report), "User Selected", pActiveUserID);
                });
                // Callers that pass pStoreOnline true get this null at once, whether or not the
                // background build later succeeds.
                return null;
            }
            UserSelected userQuery = new UserSelected();
            return await userQuery.GetUsersSelectedReport(pStartDate, pEndDate, pUserInfo);
        }

        [HttpPost("GetPaxListReport")]
        public async Task<ReportModel> GetPaxListReport(List<int> pProductTypeIDs, [FromQuery] DateTime pStartDate, [FromQuery] DateTime pEndDate)
        {
            PaxList pl = new PaxList();

            // The library method takes the two dates first and the product type ids last, the
            // reverse of this action's parameter order. The dates themselves are bound from the
            // query string.
            return await pl.GetPaxListReport(pStartDate, pEndDate, pProductTypeIDs);
        }

        [HttpPost("GetManageByDepartmentReportDayEnd")]
        public async Task<ReportModel> GetManageByDepartmentReportDayEnd(int pFromReconID, int pToReconID, bool pIsDayEnd, int pActiveUserID, bool pStoreOnline = false)
        {
            // Follows the same two-mode pattern as GetUsersSelectedReport: true starts an
            // unawaited background build saved as "Manage By Department" and returns null, while
            // false returns the report directly.
            if (pStoreOnline)
            {
                _ = Task.Run(
                async () =>
                {
                    // CreateAsync is an async factory, so the object is fully created before
                    // GetViewer is called on it. The fourth argument is fixed at false in both
                    // branches.
                    var mbdQuery = await ManagementByDepartmentNew.CreateAsync(pFromReconID, pToReconID, pIsDayEnd, false);
                    var report = mbdQuery.GetViewer();
                    await HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(report), "Manage By Department", pActiveUserID);
                });
                return null;
            }
            // Builds the report the same way as the background path but returns the viewer model
            // to the caller instead of saving it.
            var mbdQuery2 = await ManagementByDepartmentNew.CreateAsync(pFromReconID, pToReconID, pIsDayEnd, false);
            return mbdQuery2.GetViewer();
        }

        [HttpPost("GenerateDayEndReport")]
        public async Task<ReportModel> GenerateDayEndReport(string pReconID, bool pSummarised)
        {
            DayEnd dayEndQuery = new DayEnd();
            // The recon id arrives as a string and is converted here. "42" becomes 42, and a null
            // string becomes 0. A non-numeric value throws FormatException, and a value beyond the
            // Int32 range throws OverflowException, both before doDayEnd runs.
            return await dayEndQuery.doDayEnd(Convert.ToInt32(pReconID), pSummarised);
        }

        [HttpPost("ExportTrailBalancePrintReportClick")]
        public async Task<ReportModel> ExportTrailBalancePrintReportClick(ExportTrailBalancePrintingData pExportTrailBalancePrintingData)
        {
            TrailBalance trailBalanceQuery = new TrailBalance();
            // The whole printing-data object is forwarded, and the report model comes back from
            // doTrailBalanceExportPrint unchanged.
            return await trailBalanceQuery.doTrailBalanceExportPrint(pExportTrailBalancePrintingData);
        }

        /// <summary>
        /// Runs synchronously and returns raw bytes rather than a report model.
        /// </summary>
        [HttpPost("ExportStockPlanner")]
        public byte[] ExportStockPlanner(int pActiveUserID, List<StockPlannerProductList> pStockPlannerList)
        {
            ExportStockPlanner exportQuery = new ExportStockPlanner();
            // GenerateStockPlanner must run on this same instance before GetBytes. The bytes read
            // on the next step are whatever this call built from the product list and user id.
            exportQuery.GenerateStockPlanner(pActiveUserID, pStockPlannerList);

            return exportQuery.GetBytes();
        }

        [HttpPost("DownloadNewCashupReport")]
        public async Task<byte[]> DownloadNewCashupReport(CashupReportDataPosting pData)
        {
            // Loads the cashup transactions first, passing a new empty string list as the second
            // argument. The loaded data then feeds the report on the next steps.
            var cashupData = await Cashup.LoadCashUpTransactions(pData, new List<string>());

            CashUpNewReport report = new CashUpNewReport();
            // The report view is built from both the posted parameters and the loaded
            // transactions, with the third argument fixed at true. It has to finish before
            // GetBytes is read from the same report object.
            await report.CashupReportNewView(pData, cashupData, true);

            return report.GetBytes();
        }

        [HttpPost("GetCashupManagementSummaryReport")]
        public async Task<ReportModel> GetCashupManagementSummaryReport(CashUpManagementReportDataParams pData)
        {
            // A fresh query object per request; the awaited report is returned as is.
            CashupManagementSummaryReport query = new CashupManagementSummaryReport();
            var report = await query.GetCashupManagementSummaryReport(pData);
            return report;
        }

        [HttpPost("GenerateEmployeeSettingsReport")]
        public ReportModel GenerateEmployeeSettingsReport(int pUserID, List<int> pSecurities)
        {
            EmployeeSettingsReport settings = new EmployeeSettingsReport();
            // The only synchronous report action here. The user id and the list of security ids go
            // straight to GetEmployeeReport.
            return settings.GetEmployeeReport(pUserID, pSecurities);
        }

        [HttpPost("LoadTurnOverAmounts")]
        public async Task<CashUpTurnoverModel> LoadTurnOverAmounts(int pUserID, List<string> pTerminalNos)
        {
            // Uses the static Cashup class. LoadPOSTurnOverAmounts further down has the same
            // parameters but goes through CashupController instead.
            return await Cashup.LoadTurnOverAmounts(pUserID, pTerminalNos);
        }

        #endregion Reports

        #region Venue

        [HttpPost("SaveVenueEnvironmentData")]
        public async Task<bool> SaveVenueEnvironmentData(VenueEnvironmentStruct pEnvStruct)
        {
            // The venue environment struct goes to SdlVenueInfo, and its bool result is returned
            // to the caller.
            return await SdlVenueInfo.SaveVenueEnvironmentData(pEnvStruct);
        }

        [HttpPost("ResetProductVolumes")]
        public void ResetProductVolumes()
        {
            // Sets the static cached product volumes to null. The response has no body, and every
            // caller sharing GarletorCache sees the change.
            GarletorCache.ProductVolumes = null;
        }

        [HttpPost("ResetProductWeights")]
        public void ResetProductWeights()
        {
            // Same as ResetProductVolumes, but for the cached product weights.
            GarletorCache.ProductWeights = null;
        }

        [HttpPost("MustReloadCache")]
        public async Task<bool> MustReloadCache(DateTime pLastChecked)
        {
            // The caller's last-checked time is passed to GarletorCache, whose bool answer is
            // returned unchanged.
            return await GarletorCache.MustReloadCache(pLastChecked);
        }

        #endregion Venue

        #region Database

        [HttpPost("MetaReindex")]
        public async Task<int> MetaReindex()
        {
            // Runs the stored procedure named "MetaReindex" with no parameters and returns the int
            // that SetDataSetStoredProcedure1 produces.
            return await DBUtils.SetDataSetStoredProcedure1("MetaReindex");
        }

        [HttpPost("MetaUpdateSequences")]
        public async Task<int> MetaUpdateSequences()
        {
            // Runs "MetaUpdateSequences" the same way, with no parameters.
            return await DBUtils.SetDataSetStoredProcedure1("MetaUpdateSequences");
        }

        [HttpPost("DeleteReplication")]
        public async Task<int> DeleteReplication()
        {
            // Runs "DeleteReplication" through the same helper. The procedure name is the only
            // thing that differs between these three database actions.
            return await DBUtils.SetDataSetStoredProcedure1("DeleteReplication");
        }

        #endregion Database

        #region BackupRestore

        [HttpPost("UploadBackupFileFromServer")]
        public void UploadBackupFileFromServer(string pSource, string pFilename)
        {//Upload current users backup file to resort to restore if needed
            // The action is void, so the response carries no result from the upload. Only an
            // exception from DBBackups changes what the caller receives.
            DBBackups.UploadBackupFile(pSource, pFilename);
        }

        [HttpPost("DownloadWebBackup")]
        public async Task<byte[]> DownloadWebBackup(BackupDetails pBackup, int pVenueID)
        {//Download latest backup for user
            // The backup file content is returned as a byte array, built only from the posted
            // backup details.
            return await DBBackups.DownloadWEBBackupFile(pBackup);
        }

        #endregion BackupRestore

        #region Point Of Sale

        #region Transactions

        [HttpPost("GetPOSPerPersonPrice")]
        public async Task<List<SdhTransactionModel>> GetPOSPerPersonPrice(
            PriceParamsStruct pParams) => await TransactionsController.GetPOSPerPersonPrice(pParams);

        #endregion Transactions

        #region Cashup

        [HttpPost("LoadPOSTurnOverAmounts")]
        public async Task<CashUpTurnoverModel> LoadPOSTurnOverAmounts(
            int pUserID, List<string> pTerminalNos)
            => await CashupController.LoadPOSTurnOverAmounts(pUserID, pTerminalNos);

        #endregion Cashup

        #region Syncup

        [HttpPost("PostSyncUpData")]
        public async Task<SyncUpResponseModel> PostSyncUpData(
            SyncUpModel pData)
            => await SyncUpHosted.PostSyncUpData(pData);

        [HttpPost("PostSyncUpCashupData")]
        public async Task<List<SyncUpCashupResponseModel>> PostSyncUpCashupData(
            List<CashupSyncUpModel> pData)
            => await SyncUpHosted.PostSyncUpCashupData(pData);

        [HttpPost("SavePOSCashupPayments")]
        public async Task<bool> SavePOSCashupPayments(
            List<UserCashupPayments> pCashupUserPayments, int pCashupID
        ) => await CashupController.SavePOSCashupPayments(pCashupUserPayments, pCashupID);

        #endregion Syncup

        #region ActivityLogs

        [HttpPost("AddAppActivity")]
        public async Task<bool> AddAppActivity(ActivityDetails pActivityData)
            => await ActivityLogsController.AddAppActivity(pActivityData);

        #endregion ActivityLogs

        #region PointOfSale

        [HttpPost("TransactionRateRuleApplied")]
        public async Task<bool> TransactionRateRuleApplied(
            int pPosTabID, List<int> pTransIDs)
            => await TransactionsController.TransactionRateRuleApplied(pPosTabID, pTransIDs);

        [HttpPost("UpdatePOSTransProcessMessage")]
        public async Task<bool> UpdatePOSTransProcessMessage(
            List<POSProccessMessageStruct> pProccessList)
            => await TransactionsController.UpdatePOSTransProcessMessage(pProccessList);

        [HttpPost("IsTableReservationsTentative")]
        public async Task<bool> IsTableReservationsTentative(
            List<int> pResIDs)
            => await ReservationsController.IsTableReservationsTentative(pResIDs);

        [HttpPost("MarkTransactionsAsReturns")]
        public async Task<bool> MarkTransactionsAsReturns(
            List<int> pTransIDs, int pActiveUserID)
            => await TransactionsController.MarkTransactionsAsReturns(pTransIDs, pActiveUserID);

        #endregion PointOfSale

        #endregion Point Of Sale

        #region PointOfSaleMethods

        [HttpPost("TransferPOSTransToRoom")]
        public Task<bool> TransferPOSTransToRoom(
                int pPosTabID, int pActiveUserID, string pLordaliaAPI, ReserTagInfo pReserTag)
            => TransactionsController.TransferPOSTransToRoom(pPosTabID, pActiveUserID, pLordaliaAPI, pReserTag);

        [HttpPost("AddPOSPayment")]
        public async Task<POSResponseStruct> AddPOSPayment(POSPaymentStruct pPayment, int pActiveUserID)
        {
            //disable/enable pos table - to allow threading issues - fifo store tills
            if (pPayment.LockTableForPaymentProcess)
            {
                // Locks the tab before the payment is added and unlocks it only after
                // AddPOSPayment has completed. This keeps the payment call between lock and unlock
                // for tills posting to the same table.
                await SdhPosTab.LockForPaymentProcess(pPayment.PosTabID);
                await TransactionsController.AddPOSPayment(pPayment, pActiveUserID);
                await SdhPosTab.UnLockFromPaymentProcess(pPayment.PosTabID);

                // In the locked path the response is built here with Result true and an empty
                // message. The struct returned by TransactionsController.AddPOSPayment is not
                // read.
                POSResponseStruct result = new POSResponseStruct();
                result.Result = true;
                result.ResponseMessage = "";
                return result;
            }

            // Without the lock flag, the controller's own response struct is returned unchanged.
            return await TransactionsController.AddPOSPayment(pPayment, pActiveUserID);
        }

        [HttpPost("AddPOSGratuity")]
        public async Task<bool> AddPOSGratuity(POSTenderedStruct pTendered, int pPosTabID, string pPosTerminalNo, int pActiveUserID)
            => await TransactionsController.AddPOSGratuity(pTendered, pPosTabID, pPosTerminalNo, pActiveUserID);

        [HttpPost("AddPOSDiscount")]
        public async Task<bool> AddPOSDiscount(POSTenderedStruct pTendered, int pPosTabID, string pPosTerminalNo, int pActiveUserID, string pReason, int pSuperUserID)
            => await TransactionsController.AddPOSDiscount(pTendered, pPosTabID, pPosTerminalNo, pActiveUserID, pReason, pSuperUserID);

        [HttpPost("EditPOSTransactions")]
        public async Task<bool> EditPOSTransactions(POSEditTransStruct pTendered, bool pUpdateStock, int pActiveUserID)
            => await TransactionsController.EditPOSTransactions(pTendered, pUpdateStock, pActiveUserID);

        [HttpPost("VoidPOSUnprocessed")]
        public async Task<POSVoidResponseStruct> VoidPOSUnprocessed(int pPosTabID, int pActiveUserID, int pSuperVisorUserID, List<SdhTransactionModel> pTrans)
            => await TransactionsController.VoidPOSUnprocessed(pTrans, pPosTabID, pActiveUserID, pSuperVisorUserID);

        [HttpPost("VoidPOSTransactions")]
        public async Task<POSVoidResponseStruct> VoidPOSTransactions(List<SdhTransactionModel> pTransList, string pTransLog, string pReason, bool pUpdateStock, int pPosTabID, int pPosTabUserID, int pPosTerminalID, int pActiveUserID, int pSuperVisorUserID)
            => await TransactionsController.VoidPOSTransactions(pTransList, pTransLog, pReason, pUpdateStock, pPosTabID, pPosTabUserID, pPosTerminalID, pActiveUserID, pSuperVisorUserID);

        [HttpPost("ReverseTransactionsAfterTableClosed")]
        public async Task<POSReverseLateTransResponseStruct> ReverseTransactionsAfterTableClosed(int pPosTabID, int pActiveUserID)
            => await TransactionsController.ReverseTransactionsAfterTableClosed(pPosTabID, pActiveUserID);

        [HttpPost("ReEnterIntoStock")]
        public bool ReEnterIntoStock(List<SdhTransactionModel> pTransList)
            => TransactionsController.ReEnterIntoStock(pTransList);

        [HttpPost("GetPOSTransactions")]
        public async Task<List<SdhTransactionModel>> GetPOSTransactions(
            List<int> pTranIDs
        ) => await TransactionsController.GetPOSTransactions(pTranIDs);

        #endregion PointOfSaleMethods

        #region TablesAndDelivery

        [HttpPost("GetPOSClosedTables")]
        public async Task<List<SdhPosTabModel>> GetPOSClosedTables(int pActiveUserID, ClosedSearchStruct pSearchInfo)
            => await TablesController.LoadAllClosed(pActiveUserID, pSearchInfo);

        [HttpPost("ChangePOSTableStaff")]
        public async Task<bool> ChangePOSTableStaff(SdhPosTabModel pPosTab, string pActivity, int pActiveUserID)
            => await TablesController.ChangeStaff(pPosTab, pActivity, pActiveUserID);

        [HttpPost("SaveTerminalInfo")]
        public async Task<bool> SaveTerminalInfo(SdhTerminalModel pTerminal)
            => await TerminalsController.SaveTerminalInfo(pTerminal);

        [HttpPost("UpdatePosSeperatorIndexes")]
        public async Task<bool> UpdatePosSeperatorIndexes(SdhPosTabModel pTable)
            => await TablesController.UpdatePosSeperatorIndexes(pTable);

        [HttpPost("CreatePOSTable")]
        public async Task<CreateTableStruct> CreatePOSTable(SdhPosTabModel pTable, bool pPermitDuplicates, int pActiveUserID)
            => await TablesController.CreateTable(pTable, pPermitDuplicates, pActiveUserID);

        [HttpPost("ClosePOSTable")]
        public async Task<TableSaveStruct> ClosePOSTable(SdhPosTabModel pTable, int pActiveUserID, string pActivityStr, string pLordaliaAPI, bool pSaveInvoice)
            => await TablesController.CloseTable(pTable, pActiveUserID, pActivityStr, pLordaliaAPI, pSaveInvoice);

        [HttpPost("DeliveryPersonSearch")]
        public async Task<List<DeliveryContact>> DeliveryPersonSearch(ContactSearchCriteria pCriteria)
            => await DeliveryController.DeliveryPersonSearch(pCriteria);

        [HttpPost("SplitPosTable")]
        public async Task<bool> SplitPosTable(SplitTableStruct pSplitStruct)
            => await TablesController.SplitPosTable(pSplitStruct);

        [HttpPost("SaveBuyersDetailsOnTable")]
        public async Task<bool> SaveBuyersDetailsOnTable(POSSaveBuyerDetails pSaveDetails, int pActiveUserID)
        {
            var saved = await TablesController.SaveBuyersDetailsOnTable(pSaveDetails);
            // Both follow-up steps run only after a successful save. This one runs only when LPO
            // is non-empty. For example, if the save succeeds, LPO is "" and the ESD device id is
            // 10, only the Malawi step runs.
            if (saved && !string.IsNullOrEmpty(pSaveDetails.LPO))
            {
                await SdhPosTab.UpdatePOSTransLPOTax(pSaveDetails.PosTabID, pActiveUserID);
            }
            // Checked on its own, after the LPO step, so both can run for one request when the
            // cached ESD device id equals 10.
            if (saved && GarletorCache.Interfaces.ESDDeviceID == 10)
            {
                await BelraBex.ESD.Malawi.MalawiESD.CorrectTaxForTable(pSaveDetails.PosTabID, pActiveUserID);
            }
            // Returns the result of the save alone. The follow-up tax calls do not change the
            // value sent back.
            return saved;
        }

        [HttpPost("SaveDelivery")]
        public async Task<int> SaveDelivery(PosDeliveryModel pPosDelivery, int pActiveUserID)
            => await DeliveryController.SaveDelivery(pPosDelivery, pActiveUserID);

        [HttpPost("SavePOSTakeOutContact")]
        public async Task<bool> SavePOSTakeOutContact(int pPosTabID, int pActiveUserID, POSTakeoutContactModel pContact)
            => await TakeoutContactController.SaveTakeOutContact(pPosTabID, pActiveUserID, pContact);

        [HttpPost("ChargeRateRuleDiscount")]
        public async Task<List<SdhTransactionModel>> ChargeRateRuleDiscount(List<SdlModifierRulesModel> pRules, int pProductID, int pRateNameID, int pPosTabID, string pTerminalNo, int pActiveUserID)
            => await TransactionsController.ChargeRateRuleDiscount(pRules, pProductID, pRateNameID, pPosTabID, pTerminalNo, pActiveUserID);

        [HttpPost("EditRepeatTransaction")]
        public async Task<bool> EditRepeatTransaction(SdhTransactionModel pTran, int pPosTabID, int pActiveUserID, int pSuperUserID)
            => await TransactionsController.EditRepeatTransaction(pTran, pPosTabID, pActiveUserID, pSuperUserID);

        [HttpPost("CreateRecipeExclusions")]
        public async Task<bool> CreateRecipeExclusions(List<RecipeExclusionsStruct> pRecipeList, int pProductID, int pTranID, int pActiveUserID, string pTerminalNo)
            => await ProductsController.CreateRecipeExclusions(pRecipeList, pProductID, pTranID, pActiveUserID, pTerminalNo);

        [HttpPost("TransactionHasModifiers")]
        public async Task<bool> TransactionHasModifiers(SdhTransactionModel pTran)
            => await TransactionsController.TransactionHasModifiers(pTran);

        [HttpPost("PosRateRuleValid")]
        public async Task<bool> PosRateRuleValid(SdlPOSRateRulesModel pPOSRateRule, string pTerminalNo, DateTime pProductCharged, int pPosTabID, int pActiveUserID)
            => await RateRulesController.PosRateRuleValid(pPOSRateRule, pTerminalNo, pProductCharged, pPosTabID, pActiveUserID);

        [HttpPost("GetPosTabRoomsList")]
        public async Task<List<RoomTag>> GetPosTabRoomsList(List<int> pResIDs)
            => await ReservationsController.GetPosTabRoomsList(pResIDs);

        [HttpPost("ChargePOSTransactionProduct")]
        public async Task<POSChargeResponse> ChargePOSTransactionProduct(POSProductChargeStruct pProductChargeStruct)
            => await TransactionsController.ChargePOSTransactionProduct(pProductChargeStruct);

        #endregion TablesAndDelivery
    }
}
