/*
 * Exposes HTTP POST endpoints on the PostController partial class, most of which forward their
 * parameters to a static service class and return that service's result unchanged. The endpoints
 * are grouped into regions: day-ends and ledger reports, documents, transactions and card
 * payments, MFA support, accounting close, table setup, conferences and guests. Handlers keep no
 * state of their own. The only shared values are the active venue from SdlCache and the _mURL
 * field, which are used when exceptions are logged. A few endpoints chain calls in a fixed order:
 * a day-end or accounting close runs first, and the automated reports run after it. The MFA pair
 * stores a per-user secret on the first QR request, and later PIN checks validate against that
 * secret.
 */
using Microsoft.AspNetCore.Mvc;
// using Storage.Domain.Entities.Reservations; (no such namespace: nothing of it is used)
using BelraBex;
using TorteBex;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
// using Swashbuckle.AspNetCore.Annotations; (no such namespace: nothing of it is used)
using DatabaseHandlers.DatabaseInterface;
using Logging;
using ChannelManagement;
// using static TorteBex.SdlReportDefaults; (no such class: nothing of it is used)
// using StockInterfaceConnect; (no such namespace: nothing of it is used)
using Google.Authenticator;
// using StockConnectManagement.StockConnectManagementStructs; (no such namespace: nothing of it is used)
// using StockConnectManagement.Entities; (no such namespace: nothing of it is used)
using WEBAPI.Attributes;
// using LordaliaAppTemplate.Classes; (no such namespace: nothing of it is used)
using PaymentDevices;
using WEBAPI;
// using HtmlAgilityPack; (no such namespace: nothing of it is used)
namespace WEBAPI.Controllers;


// [Route("LordaliaServer/WEB")] (declared once, in WEBAPI/Controllers/PostController.cs)
// [ApiController] (declared once, in WEBAPI/Controllers/PostController.cs)
// [ReloadCache] (declared once, in WEBAPI/Controllers/PostController.cs)
public partial class PostController : Controller
{
    // readonly string _mURL = "POST"; (declared once, the fuller, in backup/Server_LATEST/WebAPI/Controllers/PostController.cs)

    #region DayEnds
    [HttpPost("UpdateDayEndID")]
    public async Task<bool> UpdateDayEndID(int pReconID, bool pIncludeAccomm, DateTime pReconDate, int pCreatedUserID, bool pDoClosingStock, int pActiveUserID, outputModel pDEnd)
    {
        // The flag becomes true only after every awaited step below has completed. If any step
        // throws, the exception propagates and no false is ever returned.
        bool result = false;

        // The day-end is applied before it is logged and before reports run, so the activity entry
        // and the end-of-day reports reflect the completed reconciliation.
        await GarletorMonthEnds.UpdateDayEndID(pReconID, pIncludeAccomm, pReconDate, pCreatedUserID, pDoClosingStock);

        // The date in the message depends on pIncludeAccomm. For example, with a recon date of 5
        // March, the message reads "05 March" when accommodation is included and "04 March" when
        // it is not.
        await SdlActivityLog.AddActivity("User performed Day-end #" + pReconID.ToString() + (pDEnd.DoClosingStock ? " with a closing stock." : " without a closing stock.") + " Accommodation up to the " + (pIncludeAccomm ? pReconDate.ToString("dd MMMM") : pReconDate.AddDays(-1).ToString("dd MMMM")) + " was included in the Day-end.", ActivityCategory.Edit, -1, pActiveUserID);

        // The end-of-day automated reports use the same recon ID that was just updated.
        await AutomatedReports.DoAutomatedReports(pReconID, AutoReportType.EndOfDay);

        result = true;

        return result;
    }
    [HttpPost("TrailBalancePrintReportSubItems")]
    public async Task<List<TrailBalanceRow>?> TrailBalancePrintReportSubItems(TrailBalanceRow pItem, int pReconID, ReportAccountingType AccountingType)
    {
        var result = await DayEndAnalysisClass.TrailBalancePrintReportSubItems(pItem, pReconID, AccountingType);

        return result;
    }
    [HttpPost("AccountingSummaryDeposits")]
    public async Task<List<AccountingSummaryDepositsModel>?> AccountingSummaryDeposits(AccountingSummaryDepositsReportType pReportType, ReportAccountingType AccountingType, int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
    {

        AccountingExportStruct accExport;

        // ManualXML deposit and net-charge reports skip fetching export data. They build the
        // export from the caller's balances and date, with an empty transaction list.
        if (AccountingType == ReportAccountingType.ManualXML && ((pReportType == AccountingSummaryDepositsReportType.Deposits) || (pReportType == AccountingSummaryDepositsReportType.NetCharges)))
        {
            accExport = new AccountingExportStruct { Balances = pBalances, ExportDate = pDateExported, Transactions = new List<AccountingTransStruct>() };
        }
        else
        {
            // All other cases pick the source by accounting type. ManualXML reads accounting
            // export data using the supplied balances and date, and any other type reads month-end
            // summary data for the recon ID.
            accExport = AccountingType == ReportAccountingType.ManualXML ? await SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported) : await GarletorMonthEnds.GetAcountingSummaryData(AccountingType, pReconID);
        }

        var result = await DayEndAnalysisClass.AccountingSummaryDeposits(accExport, pReportType, AccountingType, pReconID);

        // The service returns a tuple, and only its first item (the row list) reaches the client.
        return result.Item1;
    }
    [HttpPost("AccountingManualAdjustments")]
    public async Task<List<AccountingManualAdjustmentsModel>?> AccountingManualAdjustments(ReportAccountingType AccountingType, int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
    {

        AccountingExportStruct accExort;

        // Uses the same source selection as AccountingSummaryDeposits, but without the
        // deposits/net-charges shortcut: ManualXML always loads full export data.
        if (AccountingType == ReportAccountingType.ManualXML)
        {
            accExort = await SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported);
        }
        else
        {
            accExort = await GarletorMonthEnds.GetAcountingSummaryData(AccountingType, pReconID);

        }

        var result = await DayEndAnalysisClass.AccountingManualAdjustments(accExort, AccountingType, pReconID);

        return result.Item1;
    }
    [HttpPost("AccountingSummaryDepositsExport")]
    public byte[] AccountingSummaryDepositsExport(AccountingSummaryDepositsReportType pReportType, List<AccountingSummaryDepositsModel> pReportdata)
    {
        // Builds the report from rows the client already holds rather than reloading them, so the
        // bytes match what the client displayed.
        TorteBex.Accounting_Close_and_Post.PostingDepositsReports reports = new(pReportType, pReportdata);

        var result = reports.GetBytes();

        return result;
    }
    [HttpPost("AccountingSummaryExportPrintReportSubItems")]
    public async Task<List<AccountingSummaryExportRow>?> AccountingSummaryExportPrintReportSubItems(AccountingSummaryExportRow pItem, int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
    {
        // Sub-items are requested with a freshly constructed AccountingExportStruct, so no
        // preloaded export data is passed to the service.
        var result = await DayEndAnalysisClass.AccountingSummaryExportPrintReportSubItems(pItem, pStartReconID, pReconID, AccountingType, pDisplayRevCentres, new AccountingExportStruct());

        return result;
    }
    [HttpPost("DebtorLedgerPrintReportSubItems")]
    public async Task<List<DebtorLedgerRow>?> DebtorLedgerPrintReportSubItems(DebtorLedgerRow pItem, int pReconID)
    {
        // A new AccountingReconStruct is passed in, and only the row list from the returned tuple
        // is sent back.
        var result = await DayEndAnalysisClass.DebtorLedgerPrintReportSubItems(pItem, pReconID, new AccountingReconStruct());

        return result.Item1;
    }
    [HttpPost("GuestLedgerPrintReportSubItems")]
    public async Task<List<GuestLedgerRow>?> GuestLedgerPrintReportSubItems(GuestLedgerRow pItem, int pReconID)
    {
        var result = await DayEndAnalysisClass.GuestLedgerPrintReportSubItems(pItem, pReconID);

        return result;
    }
    [HttpPost("DepositLedgerprintReportSubItems")]
    public async Task<List<DepositLedgerRow>?> DepositLedgerprintReportSubItems(DepositLedgerRow pItem, int pReconID)
    {
        var result = await DayEndAnalysisClass.DepositLedgerPrintReportSubItems(pItem, pReconID);

        return result;
    }
    [HttpPost("LoadSummarizedUserCashUps")]
    public async Task<List<CashUpManagementReportData>> LoadSummarizedUserCashUps(CashUpManagementReportParams pData)
    {
        var result = await CashupManagement.LoadCashUpReportData(pData);

        return result;

    }
    #endregion
    #region Search
    [HttpPost("SearchUndesirablesTable")]
    public async Task<List<UndesirablesTable>> SearchUndesirablesTable(UndesirablesModel pParams)
    {

        return await SearchUndesirables.SearchUndesirablesTable(pParams);

    }
    #endregion
    #region Docs
    [HttpPost("SaveCustomDocData")]
    public async Task<List<Guid>?> SaveCustomDocData(List<CustomDocsData> pData)
    {
        var result = await SdhHTMLDoc.SaveCustomDocData(pData);

        return result;
    }
    [HttpPost("LoadHTMLDocWithVariables")]
    public async Task<List<SdhHTMLDoc>?> LoadHTMLDocWithVariables(List<Guid> pCustomDocGUIDnos, bool pShowAccountInfo)
    {
        var result = await SdhHTMLDoc.LoadHTMLDocWithVariables(pCustomDocGUIDnos, pShowAccountInfo);

        return result;
    }
    [HttpPost("UpdateCustomDocText")]
    public async Task<bool> UpdateCustomDocumentData(IUpdateDoc pData)
    {
        var result = await SdhHTMLDoc.UpdateCustomDocText(pData);

        return result;
    }
    [HttpPost("GetRoomRateInfo")]
    public async Task<List<RoomRateInfo>?> GetRoomRateInfo(List<int> pRateNameIDs)
    {
        var result = await SdhMonthRates.GetRoomRateInfo(pRateNameIDs);

        return result;
    }
    #endregion
    #region Transactions
    [HttpPost("GetReservationGroupTransactions")]
    public async Task<List<SdhTransactionModel>> GetReservationGroupTransactions(int pReservationID, bool pIsGroup)
    {
        // A null result from the service is turned into an empty list, so the client always
        // receives an array.
        var result = await SdhTransaction.GetResGroupTrans(pReservationID, pIsGroup) ?? new();

        return result;
    }
    [HttpPost("GetTransactionLayout")]
    public List<sTransDispInfo> GetTransactionLayout(TransactionViewConsts pTranView, int pReservationID, int pQuoteID, HTMLDocType pDocType, bool pDoSort)
    {
        // The layout is computed when the SdhTransactionLayout object is constructed; its
        // Transactions list is read straight away, with null replaced by an empty list.
        var result = new SdhTransactionLayout(pTranView, pReservationID, pQuoteID, pDocType, pDoSort).Transactions ?? new();

        return result;
    }
    [HttpPost("GetConfTransactionLayout")]
    public List<sTransDispInfo> GetConfTransactionLayout(TransactionViewConsts pTranView, int pReservationID, int pQuoteID, HTMLDocType pDocType, bool pDoSort)
    {
        // Follows the same pattern as GetTransactionLayout, but with the conference layout class.
        var result = new ConfTransactionLayout(pTranView, pReservationID, pQuoteID, pDocType, pDoSort).Transactions ?? new();

        return result;
    }
    [HttpPost("LoadLegacyTransactionLayout")]
    public List<sTransDispInfo> LoadLegacyTransactionLayout(LoadTranLayoutStruct pData)
    {
        // Unlike the two layout endpoints above, this one works on reservation and transaction
        // data supplied in the request, and it returns the service's list without a null check.
        return SdhTransactionLayout.LegacyTransactionLayout(pData.TransView, pData.Reservation, pData.Transactions, pData.DocType, pData.DoSort, pData.IsQuote, pData.ExcludeLevyFromPDFAmount);
    }
    [HttpPost("ProcessPaymentRefund")]
    public ResponseStruct ProcessPaymentRefund(ProcessRefundStruct pProcessRefund, bool pCancelRes)
    {
        int lTranID;

        // The service reports the new transaction ID through an out parameter, and that ID is
        // returned to the client as ResponseStruct.ID alongside the result.
        var result = SdhTransaction.ProcessPaymentRefund(pProcessRefund, out lTranID);

        return new ResponseStruct { ID = lTranID, Result = result };
    }
    [HttpPost("DoCardPayment")]
    public async Task<DevicePaymentResponse> DoCardPayment(DevicePaymentData pData)
    {
        DevicePaymentResponse result = new();

        try
        {
            // If the device call throws, the response keeps this newly constructed Transaction
            // instead of being replaced.
            result.Transaction = new();
            result = await Entry.DevicePayment(pData);
        }
        catch (Exception ex)
        {
            // Failures are logged against the active venue and swallowed. The client then receives
            // the default response rather than an error status.
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, _mURL, ex);
        }

        return result;
    }
    [HttpPost("DoCardSignatureResult")]
    public async Task<DevicePaymentResponse> DoCardSignatureResult(CardDeviceSignatureFeedback pData)
    {
        DevicePaymentResponse result = new();

        try
        {
            // Any exception here is logged in the same way as DoCardPayment, and the default
            // response is returned.
            result = await Entry.DoCardSignatureResult(pData);
        }
        catch (Exception ex)
        {
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, _mURL, ex);
        }


        return result;
    }
    #endregion
    #region Support
    [HttpPost("SHDVerify")]
    public async Task<bool> SHDVerify(int pVenueID, string pVerifiedBy)
    {
        var result = await SdlVenueInfo.SHDVerify(pVenueID, pVerifiedBy);

        return result;
    }
    [HttpPost("GetUserQRCode")]
    public async Task<QRCodeMFA> GetUserQRCode(QRCodeMFA pData)
    {
        // The user is looked up by the ID carried in the request, which assumes the user exists.
        var user = SdlUser.GetUserFromUserID(pData.UserID);
        // A secret is created only when the user has none. Repeat calls reuse the stored secret,
        // so codes from an authenticator app set up earlier stay valid.
        if (string.IsNullOrEmpty(user.MFA_GUID))
        {


            // Removing the hyphens from a GUID leaves a 32-character hex string, which is used as
            // the per-user secret.
            user.MFA_GUID = Guid.NewGuid().ToString().Replace("-", "");
            // The user is replaced with the saved copy returned by Save, so the secret read below
            // comes from what was stored.
            user = await SdlUser.Save(user, -1);

        }

        MultiFactorAuthenticator tfa = new MultiFactorAuthenticator();
        // The secret given to the authenticator must be the same one that CheckMFA later validates
        // PINs against.
        SetupCode setupInfo = tfa.GenerateSetupCode(pData.Issuer, pData.AccountName, user.MFA_GUID!, 3, false);
        // The setup image value is copied onto the incoming request object, which is then returned
        // as the response.
        pData.Base64Image = setupInfo.QrCodeSetupImageUrl;

        return pData;
    }
    [HttpPost("CheckMFA")]
    public bool CheckMFA(string[] pDetails)
    {
        // The detail array is positional: index 2 holds the user ID and index 1 the PIN, and index
        // 0 is not read here. The array needs at least three elements, and a non-numeric ID throws
        // from Convert.ToInt32.
        int comm = Convert.ToInt32(pDetails[2]);
        string pin = pDetails[1];
        // A user ID of zero or below, including a null entry which converts to 0, skips validation
        // and returns false.
        if (comm > 0)
        {
            var user = SdlUser.GetUserFromUserID(comm);
            // A user with no stored secret, or an empty PIN, is rejected without calling the
            // authenticator.
            if (!string.IsNullOrEmpty(user.MFA_GUID) && !string.IsNullOrEmpty(pin))
            {
                MultiFactorAuthenticator tfa = new MultiFactorAuthenticator();
                return tfa.ValidateTwoFactorPIN(user.MFA_GUID, pin);
            }
        }
        return false;
    }
    [HttpPost("PosDeliveryPersonSearch")]
    public async Task<List<DeliveryContact>> PosDeliveryPersonSearch(ContactSearchCriteria pCriteria)
    {
        var result = await PosDelivery.PosDeliverySearchContact(pCriteria);

        return result;
    }
    #endregion
    #region Meta
    [HttpPost("DoMetaUpdate")]
    public async Task<bool> DoMetaUpdate(List<DBScriptInfo> pDBScripts)
    {
        // Scripts are run for the active venue from the cache, with the flag set to true.
        var result = await SdlDBScripts.ExecuteScripts(pDBScripts, SdlCache.ActiveVenue.VenueID, true);

        return result;
    }
    [HttpPost("MarkReservationExportCompleted")]
    public async Task<bool> MarkReservationExportCompleted(int pResID)
    {
        var result = await SdlInterfaces.MarkReservationExportCompleted(pResID);

        return result;
    }
    #endregion
    #region Global Settings
    [HttpPost("SubCategoryExists")]
    public SubCategoryModel SubCategoryExists(int pCategoryID, SubCategoryModel pSubCategory)
    {
        return SubCategory.SubCategoryExists(pCategoryID, pSubCategory);
    }
    [HttpPost("SalesSubCategoryExists")]
    public SalesSubCategoryModel SalesSubCategoryExists(int pCategoryID, SalesSubCategoryModel pSubCategory)
    {
        return SalesSubCategory.SalesSubCategoryExists(pCategoryID, pSubCategory);
    }
    [HttpPost("ResetProduct")]
    public async Task<bool> ResetProduct(SdhProductModel pProduct)
    {
        // Only SdhProduct.Reload is called, and its flag is returned.
        var result = await SdhProduct.Reload();

        return result;
    }
    #endregion
    #region Post Prep

    [HttpPost("SaveAccountingExport")]
    public async Task<bool> SaveAccountingExport(DateTime pExportDate, int pActiveUserID)
    {
        // The accounting period is closed first. The follow-up steps run only when the close
        // reports success.
        var okResult = await SdlAccountingExports.Close(pExportDate, pActiveUserID);

        if (okResult)
        {
            // After a successful close, the latest accounting ID is read and the accounting
            // automated reports are run for it.
            var lStartID = await SdlAccountingExports.GetLastAccountingID();
            await AutomatedReports.DoAutomatedReports(lStartID, AutoReportType.Accounting);
        }

        return okResult;
    }
    [HttpPost("InvoiceAllHistoryTransactions")]
    public ResponseStruct InvoiceAllHistoryTransactions(DateTime pInvDate, int pActiveUserID)
    {
        // The service returns a result plus a message through an out parameter, and both are sent
        // back in the ResponseStruct.
        var result = SdhReservation.InvoiceAllHistory(pInvDate, pActiveUserID, out string lMessage);

        return new ResponseStruct { Result = result, MessageText = lMessage };
    }
    [HttpPost("ReverseLastAccountingClose")]
    public async Task<int> ReverseLastAccountingClose(int pActiveUserID)
    {
        // Returns the integer produced by clearing the last export.
        var result = await SdlAccountingExports.ClearLastExport(pActiveUserID);

        return result;

    }

    #endregion
    #region Tables


    [HttpPost("SetProductSequence")]
    public async Task<bool> SetProductSequence(List<MultiSelectSequenceModel> pParam)
    {
        var result = await SdhProduct.SetProductSequence(pParam);

        return result;
    }
    [HttpPost("DeleteDataTableListRow")]
    public async Task<ResponseStruct> DeleteDataTableListRow(DeleteDataTableRowStruct pData)
    {
        // The row details are unpacked from the request struct, and -1 is passed as the final
        // argument.
        var result = await TableSetup.DeleteDataTableListRow(pData.TableName, pData.SelectedID, pData.TableTypeInfo, pData.IsActive, pData.IDFieldName, pData.TableData, -1);

        return result;
    }
    [HttpPost("SaveDataTableRow")]
    public async Task<ResponseStruct> SaveDataTableRow(SaveDataTableRowStruct pData)
    {
        var result = await TableSetup.SaveDataTableRow(pData);

        return result;
    }
    [HttpPost("LoadDataTableList")]
    public async Task<List<DataTableReturnDataStruct>?> LoadDataTableList(DataTableListStruct pData)
    {
        var result = await TableSetup.LoadDataTableList(pData);

        return result;
    }

    #endregion
    #region Users

    [HttpPost("GetSuperUserPassword")]
    public async Task<int> GetSuperUserPassword(string pPassword)
    {
        var result = await SdlUser.GetSuperUserPassword(pPassword);

        return result;
    }
    #endregion
    #region Payments
    [HttpPost("RefundBPayPayment")]
    public async Task<MessagesResponseStruct> RefundBPayPayment(int pTranID, decimal pAmount)
    {
        var result = await SdhTransaction.RefundBPayPayment(pTranID, pAmount);

        return result;
    }
    #endregion
    #region Conferences
    [HttpPost("ClearConferenceReservationTransactions")]
    public async Task<bool> ClearConferenceReservationTransactions(int pConfID, int pActiveUserID, List<ConfCancelTransDetailsStruct> pTransactions)
    {
        // Keeps one entry per reservation ID, namely the first, so its Reason is the one used. For
        // example, entries for reservations 10, 10 and 12 become two entries, 10 and 12. Without
        // this, a duplicate ID would send the same transaction to CancelTransaction a second time.
        pTransactions = pTransactions.GroupBy(t => t.ReservationID).Select(g => g.First()).ToList();
        List<SdhTransactionModel>? trans = new();
        var cTxns = await SdhTransaction.GetConfTrans(pConfID);
        // The conference transactions are narrowed to those the service treats as belonging to the
        // conference only. The empty list created above is overwritten here.
        trans = SdhConferenceReservation.GetTransForConfOnly(cTxns, pConfID);

        if (trans != null)
        {

            foreach (ConfCancelTransDetailsStruct reverInfo in pTransactions)
            {
                foreach (var tran in trans)
                {
                    // A transaction is cancelled only if all of these hold: it is not invoiced,
                    // its original reservation ID is positive and matches this entry, it has no
                    // POS terminal ID, and it has no POS tab (PosTabID ≤ 0).
                    if ((!SdhTransaction.IsInvoiced(tran.TransactionID)) && (tran.OriginalReservationID > 0) && (tran.OriginalReservationID == reverInfo.ReservationID) && (string.IsNullOrEmpty(tran.POSTerminalID)) && (tran.PosTabID <= 0))
                    {
                        await SdhTransaction.CancelTransaction(tran, reverInfo.Reason, pActiveUserID);
                    }
                }
            }
        }
        // Returns true whether or not anything was cancelled, including when no conference
        // transactions are found.
        return true;
    }

    #endregion
    #region Transfers
    [HttpPost("AllocateCreditNoteToReservation")]
    public async Task<bool> AllocateCreditNoteToReservation(int pResID, int pTranID, int pActiveUserID, string pTerminalID)
    {
        var result = await SdhTransaction.AllocateCreditNoteToReservation(pResID, pTranID, pActiveUserID, pTerminalID);

        return result;
    }
    #endregion
    #region Group Reservations
    [HttpPost("GetGroupReservations")]
    public async Task<List<SdhReservationModel>> GetGroupReservations(int pGroupReservationFolio)
    {
        var result = await SdhGroupReservation.GetGroupResers(pGroupReservationFolio) ?? new();

        return result;
    }
    #endregion
    #region Guests

    [HttpPost("GuestExists")]
    public async Task<SdlContactModel?> GuestExists(GuestExistsParams pParams)
    {
        try
        {
            // Matches the guest on CRS contact ID, name, surname, channel email and email, with -1
            // as the final argument.
            return await SdlContact.GuestExists(pParams.CRSContactID, pParams.Name, pParams.Surname, pParams.ChannelEmail, pParams.Email, -1);
        }
        catch (Exception ex)
        {
            // The failure is logged under the CreateReservation log type and then rethrown, so
            // unlike the card endpoints the caller still receives the error.
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CreateReservation, _mURL, ex);
            throw;
        }
    }
    #endregion
}
