/*
 * Gives the rest of the program one-call, static access to server operations. Each public method
 * builds a request path from a Methods.ApiFunctionPaths constant (in a few places a literal path)
 * and appends query parameters. It then sends the request through a new CommunicationWrapper from
 * GetCommunicationWrapper. Reads go through Get<T>, saves and jobs go through Post<T>, and calls
 * whose answer is not needed go through PostAsync with nothing returned. Most methods hand back
 * the wrapper's result unchanged; a few reshape it, fill in failure messages, log errors or turn
 * exceptions into false. No state is held here beyond what Cache supplies (venue and user IDs),
 * and Cache.Terminals is cleared before a terminal save.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
//using Infrastructure.Common.Properties;
using Infrastructure.Common.Utilities;
using Logging;
using JalvaVel.Properties;
using System.Xml;
using System.Globalization;
using CurrencyCodes;
//using Infrastructure.Common.ExternalApis;

namespace JalvaVel
{
	public partial class Legacy2API
    {
        /// <summary>
        /// Returns the MessagesResponseStruct exactly as the wrapper deserialises it. Unlike
        /// DataBaseBackUp2, nothing here checks Result or fills in Messages when the reply is a
        /// failure.
        /// </summary>
        public static MessagesResponseStruct GetUnprocessedAndErrorScripts()
        {
            return GetCommunicationWrapper().Get<MessagesResponseStruct>(Methods.ApiFunctionPaths.VenueController_GetUnprocessedAndErrorScripts);
        }

        /// <summary>
        /// Passes the server's integer straight back, so any meaning of zero or negative values
        /// comes from the server side.
        /// </summary>
        public static int GetReplicationSYMTableRows()
        {
            return GetCommunicationWrapper().Get<int>(Methods.ApiFunctionPaths.VenueController_GetReplicationSYMTableRows);
        }

        /// <summary>
        /// Sends a PostAsync with no body and no query and returns at once. The caller receives no
        /// result and cannot tell from this method whether the reset took place.
        /// </summary>
        public static void ResetSurveyReservations()
        {
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.VenueController_ResetSurveyReservations);
        }
        
        /// <summary>
        /// Always hands back a MessagesResponseStruct rather than letting an exception reach the
        /// caller. A failed reply without messages gets a default message, and a thrown exception
        /// is logged and turned into a failed struct with the same text.
        /// </summary>
        public static MessagesResponseStruct DataBaseBackUp2(int pVenueID, bool pIsSymDSClient)
        {
            try
            {
                // string.Format writes the booleans as True or False. For venue 7 on a SymDS
                // client the query ends ?pVenueID=7&pIsSymDSClient=True.
                MessagesResponseStruct result = GetCommunicationWrapper()
                .Get<MessagesResponseStruct>(string.Format("{0}?pVenueID={1}&pIsSymDSClient={2}", Methods.ApiFunctionPaths.VenueController_DataBaseBackUp2,
                pVenueID,pIsSymDSClient));
                // Only a failed reply whose list is null is patched. A failed reply that already
                // carries server messages keeps them, and a successful reply is returned untouched
                // even when Messages is null.
                if (!result.Result && result.Messages == null)
                {
                    result.Messages = new List<string>() { "Error in Legacy2API DataBaseBackUp2, please Check Logs" };
                }
                return result;
            }
            catch(Exception ex)
            {
                // The error is logged against Cache.ActiveVenueID, not against pVenueID, and is
                // not rethrown. The caller sees only the failed struct below.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Errors, "",ex);
                return new MessagesResponseStruct() { Result = false, Messages = new List<string>() { "Error in Legacy2API DataBaseBackUp2, please Check Logs" } };
            }
        }

        /// <summary>
        /// Returns nothing. A failure thrown by the call is logged and swallowed, so the caller
        /// cannot detect it from this method.
        /// </summary>
        public static void UploadBackupFileFromServer(string pSource, string pFilename)
        {
            try
            {
                // pSource and pFilename go into the query text as they are given; neither is
                // passed through UrlEncode here.
                GetCommunicationWrapper().PostAsync(string.Format("{0}?pSource={1}&pFilename={2}", Methods.ApiFunctionPaths.VenueController_UploadBackupFileFromServer, pSource, pFilename));
            }
            catch
            {
                // The catch has no exception variable, so the log entry carries only this text
                // with the source and filename. It does not carry the exception object that
                // DataBaseBackUp2 logs.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Errors, "Error in Legacy2API UploadBackupFile: " + pSource + " " + pFilename);
            }
        }

        /// <summary>
        /// Venue-scoped jobs like this one send the venue as the body, in a list of one int, rather
        /// than in the query. For pVenueID 7 the body is a list holding only 7.
        /// </summary>
        public static void SyncSHD(int pVenueID)
        {
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.Utils_SyncSHD, new List<int> { pVenueID });
        }

        /// <summary>
        /// Same one-element list body as SyncSHD, sent to the stock update path. Nothing is awaited
        /// or returned.
        /// </summary>
        public static void UpdateESDStock(int pVenueID)
        {
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.Utils_UpdateAllESDStock, new List<int> { pVenueID });
        }

        /// <summary>
        /// Posts the venue ID as a one-item list to the time-based report job and returns without
        /// any result.
        /// </summary>
        public static void DoTimeBasedAutomatedReports(int pVenueID)
        {
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.Reports_DoTimeBasedAutomatedReports, new List<int> { pVenueID });
        }

        /// <summary>
        /// Returns the guest data as one string in whatever form the server produces; nothing here
        /// parses it.
        /// </summary>
        public static string GetSHAPIInHouseGuests()
        {
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Reservations_GetSHAPIInHouseGuests);
        }

        /// <summary>
        /// Passes the server's ResponseStruct back unchanged, with no default message on failure.
        /// </summary>
        public static ResponseStruct RetrieveBDCGuestReviews()
        {
            return GetCommunicationWrapper().Get<ResponseStruct>(Methods.ApiFunctionPaths.ApiInterfaces_RetrieveBDCGuestReviews);
        }

        /// <summary>
        /// Uses the same single-ID list body as SyncSHD and discards any reply by using PostAsync.
        /// </summary>
        public static void SyncDailyProductStatusReset(int pVenueID)
        {
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.Utils_SyncDailyProductStatusReset, new List<int> { pVenueID });
        }

        /// <summary>
        /// Returns the Saved flag of whichever model ends up in pVenueInfoModel. On success that is
        /// the server's reply; if the post throws, it is the caller's own object.
        /// </summary>
        public static bool SaveVenueInfoModel(SdlVenueInfoModel pVenueInfoModel)
        {
            try
            {
                // Only the local parameter is reassigned. pVenueInfoModel is not a ref parameter,
                // so the caller's variable still refers to its own object, not the server's copy.
                pVenueInfoModel = GetCommunicationWrapper().Post<SdlVenueInfoModel>(Methods.ApiFunctionPaths.VenueController_SaveVenueInfoModel, pVenueInfoModel);
            }
            catch
            {
                // The reassignment above never completed when this runs, so the serialized JSON
                // shows the model as the caller passed it.
                CustomLogger.CreateLog(Cache.ActiveVenueID, LordaliaLogType.Errors, "Error in Legacy2API SaveVenueInfoModel: " + Newtonsoft.Json.JsonConvert.SerializeObject(pVenueInfoModel));
            }
            // If the post failed and the caller's model had Saved set to false, this returns
            // false. If the caller's flag was already true, it returns true even though the save
            // threw.
            return pVenueInfoModel.Saved;
        }

        public static int GetActiveInHouseResIDForTelProductID(int pProductID)
        {
            // The ID is appended with +, so product 42 gives ?pProductID=42. The int that comes
            // back is the server's value with no check here.
            return GetCommunicationWrapper().Get<int>(Methods.ApiFunctionPaths.Reservations_GetActiveInHouseResIDForTelProductID + "?pProductID=" + pProductID);
        }

        public static bool SaveTelOrPosIntTransaction(SaveIntTransactionData pData)
        {
            // Posts the whole SaveIntTransactionData as the body and returns the server's bool
            // unchanged.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.Transactions_SaveTelOrPosIntTransaction, pData);
        }

        public static int GetProductTaxID(int pProductID)
        {
            // Same query shape as GetActiveInHouseResIDForTelProductID, on the tax path; the tax
            // ID is passed through as received.
            return GetCommunicationWrapper().Get<int>(Methods.ApiFunctionPaths.Taxes_GetProductTaxID + "?pProductID=" + pProductID);
        }

        public static List<POSFileAccountData> GetPOSFileAccountData()
        {
            // Reads the POS account list with no parameters and returns it as deserialised.
            return GetCommunicationWrapper().Get<List<POSFileAccountData>>(Methods.ApiFunctionPaths.Accounts_GetPOSFileAccountData);
        }

        public static List<POSFileReservationData> GetPosFileReservationData(int pResStatus, bool pActiveOutsInPos)
        {
            // A bool concatenated into a string gives True or False. pResStatus 2 with
            // pActiveOutsInPos false therefore sends ?pResStatus=2&pActiveOutsInPos=False.
            return GetCommunicationWrapper().Get<List<POSFileReservationData>>(Methods.ApiFunctionPaths.Reservations_GetPosFileReservationData
                + "?pResStatus=" + pResStatus + "&pActiveOutsInPos=" + pActiveOutsInPos);
        }

        public static List<int> GetPOSTransactionsAccounts(string pAccountNumber)
        {
            // Returns the integer IDs the server lists for the given account number.
            return GetCommunicationWrapper().Get<List<int>>(Methods.ApiFunctionPaths.Accounts_GetPOSTransactionsAccounts + "?pAccountNumber=" + pAccountNumber);
        }

        public static bool CheckAccountExistsForAccountID(int pPosRef)
        {
            // Uses the POS reference as the account ID in the query and returns the server's bool.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.Accounts_CheckAccountExistsForAccountID + "?pPosRef=" + pPosRef);
        }

        /// <summary>
        /// Same path and parameter names as SaveInterface, but the expense, levy and user IDs are
        /// fixed at -1 instead of supplied by the caller. Account 12, reservation 34, product 5,
        /// payment 0, not a cash sale sends
        /// ?pAccID=12&amp;pResID=34&amp;pProdID=5&amp;pExpID=-1&amp;pPayID=0&amp;pLevyID=-1&amp;pIsCashSale=False&amp;pUserID=-1.
        /// </summary>
        public static SdhTransactionModel SaveTransactionInterface(SdhTransactionModel pTran, int pAccountID, int pResID, int pProductID, int pPaymentID, bool pIsCashSale = false)
        {
            return GetCommunicationWrapper().Post<SdhTransactionModel>(Methods.ApiFunctionPaths.Transactions_SaveTransactionInterface +
             "?pAccID=" + pAccountID + "&pResID=" + pResID + "&pProdID=" + pProductID + "&pExpID=" + (int)-1 + "&pPayID=" + pPaymentID + "&pLevyID="
             + (int)-1 + "&pIsCashSale=" + pIsCashSale + "&pUserID=" + (int)-1, pTran);
        }

        /// <summary>
        /// The server sends the version as a VersionStruct with four separate parts, which are
        /// copied into a System.Version.
        /// </summary>
        public static Version GetServerVersion()
        {
            VersionStruct lVersion = GetCommunicationWrapper().Get<VersionStruct>(Methods.ApiFunctionPaths.Utils_GetServerVersion);
            // The four-part Version constructor throws ArgumentOutOfRangeException when any part
            // is negative, so such a reply surfaces as an exception from this method.
            return new Version(lVersion._Major, lVersion._Minor, lVersion._Build, lVersion._Revision);
        }

        public static DeviceExecuteInfo SaveDeviceInfo(DeviceInfo pDeviceInfo)
        {
            // Posts the device description and returns the DeviceExecuteInfo the server builds for
            // it.
            return GetCommunicationWrapper().Post<DeviceExecuteInfo>(Methods.ApiFunctionPaths.DevicesController_saveDeviceInfo, pDeviceInfo);
        }

        public static MessagesResponseStruct RestoreDatabase(string pFile, bool pFromInternet)
        {
            // Passes 1800000 as a second argument to Get, the same value RestoreHybridPOSDatabase
            // passes; the plain reads pass none. pFile goes into the query as given.
            return GetCommunicationWrapper().Get<MessagesResponseStruct>(string.Format("{0}?pFile={1}&pFromInternet={2}", Methods.ApiFunctionPaths.Utils_RestoreDatabase, pFile, pFromInternet), 1800000);
        }
        /// <summary>
        /// Same backup request shape as DataBaseBackUp2, but sent through a wrapper created with
        /// pStandalonePOS true. A failed reply is returned as is, with no default message. An
        /// exception is swallowed without a log entry and replaced by a failed struct with a fixed
        /// message.
        /// </summary>
        public static MessagesResponseStruct HybridPOSDataBaseBackUp(int pVenueID)
        {

            try
            {
                return GetCommunicationWrapper(pStandalonePOS: true)
                    .Get<MessagesResponseStruct>(string.Format("{0}?pVenueID={1}", Methods.ApiFunctionPaths.POSApp_HybridPOSDataBaseBackUp,
                    pVenueID));

            }
            catch
            {

                return new MessagesResponseStruct() { Result = false, Messages = new List<string>() { "Error in Legacy2API HybridPOSDataBaseBackUp, please Check Logs" } };
            }
        }

        public static MessagesResponseStruct RestoreHybridPOSDatabase(string pFile)
        {
            // Uses the standalone POS wrapper and the same 1800000 second argument as
            // RestoreDatabase. Exceptions are not caught here and reach the caller.
            return GetCommunicationWrapper(pStandalonePOS: true)
                .Get<MessagesResponseStruct>(string.Format("{0}?pFile={1}", Methods.ApiFunctionPaths.POSApp_RestoreHybridPOSDatabase,
            pFile), 1800000);
        }

        public static string GetWebBackups(int pVenueID)
        {
            // Returns the server's string for the venue's web backups without parsing it.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Utils_GetWebBackups + "?pVenueID=" + pVenueID);
        }

        public static bool DownloadBackupFile(string pFilename)
        {
            // pFilename is URL-encoded, so a name such as a b&c.bak is sent as a+b%26c.bak and the
            // ampersand cannot split the query into two parameters.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.Utils_DownloadBackupFile + "?pFilename=" + System.Web.HttpUtility.UrlEncode(pFilename));
        }

        public static List<SdlConferenceTypeModel> LoadAllConferenceTypes()
        {
            // Reads every conference type with no filter and returns the list as deserialised.
            return GetCommunicationWrapper().Get<List<SdlConferenceTypeModel>>(Methods.ApiFunctionPaths.ProductTypesController_LoadAllConferenceTypes);
        }

        public static List<ConfSetupType> GetConfSetupTypes(bool pOrderByDisplaySeq = false)
        {
            // pOrderByDisplaySeq defaults to false, so a call without it still sends
            // ?pOrderByDisplaySeq=False rather than leaving the parameter out.
            return GetCommunicationWrapper().Get<List<ConfSetupType>>(Methods.ApiFunctionPaths.ProductTypesController_GetConfSetupTypes + "?pOrderByDisplaySeq=" + pOrderByDisplaySeq);
        }

        public static string GetPMSAPIInhouseGuests(bool pActiveOutStatus)
        {
            // Returns the in-house guest string for the given status flag; the bool is sent as
            // True or False.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Reservations_GetPMSAPIInhouseGuests + "?pActiveOutStatus=" + pActiveOutStatus);
        }

        public static List<SurveyInfo> LoadSurveyReservations(int pActiveVenue, bool pGuestSurvInterface, bool pActivateTorqueInterface, bool pActiveCampaign)
        {
            // All four values are concatenated into the query. Venue 3 with only the guest survey
            // interface on sends
            // ?pActiveVenue=3&pGuestSurvInterface=True&pActivateTorqueInterface=False&pActiveCampaign=False.
            return GetCommunicationWrapper().Get<List<SurveyInfo>>(Methods.ApiFunctionPaths.SurveysController_LoadSurveyReservations + "?pActiveVenue=" + pActiveVenue + "&pGuestSurvInterface=" + pGuestSurvInterface + "&pActivateTorqueInterface=" + pActivateTorqueInterface + "&pActiveCampaign=" + pActiveCampaign);
        }

        public static void UpdateContactsActiveCamp(List<ContactsActiveCamp> pData)
        {
            // Posts the whole contact list as the body through PostAsync and returns nothing.
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.SurveysController_UpdateContactsActiveCamp, pData);
        }

        public static void UpdateReserSurveyUploaded(XmlNodeList pData)
        {
            // The XmlNodeList itself is handed to PostAsync as the body; no conversion happens
            // before the call.
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.SurveysController_UpdateReserSurveyUploaded, pData);
        }

        public static void UpdateReserSurveyUploaded2(bool pActivateTorqueInterface)
        {
            // Unlike UpdateReserSurveyUploaded, no body is sent; only the flag travels, in the
            // query.
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.SurveysController_UpdateReserSurveyUploaded2 + "?pActivateTorqueInterface=" + pActivateTorqueInterface);
        }

        public static List<APIInfo> GetESPGuests(DateTime pDate)
        {
            // Only year, month and day are written, in yyyy-MM-dd form. Any time of day held in
            // pDate is not sent.
            return GetCommunicationWrapper().Get<List<APIInfo>>(Methods.ApiFunctionPaths.ContactsController_GetESPGuests + "?pDate=" + pDate.ToString("yyyy-MM-dd"));
        }

        public static string GetPMSAPIAccountsString()
        {
            // Returns the accounts as one string from the server, unparsed.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Accounts_GetPMSAPIAccountsString);
        }

        public static List<APIInfo> SearchESPGuests(APIInfo pAPIInfo)
        {
            // Posts the search criteria as the body and returns the list of matching guests the
            // server sends.
            return GetCommunicationWrapper().Post<List<APIInfo>>(Methods.ApiFunctionPaths.ContactsController_SearchESPGuests, pAPIInfo);
        }

        public static bool SaveESPGuests(List<APIInfo> pInfoList)
        {
            // Posts the whole list in one request and returns the single bool the server sends for
            // it.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.ContactsController_SaveESPGuests, pInfoList);
        }

        public static SdhTransactionModel SaveInterface(SdhTransactionModel pModel, int pAccID, int pResID, int pProdID, int pExpID, int pPayID, int pLevyID, bool pIsCashSale, int pUserID)
        {
            // Full form of SaveTransactionInterface, on the same path with the same parameter
            // names. Here every ID, including expense, levy and user, comes from the caller.
            return GetCommunicationWrapper().Post<SdhTransactionModel>(Methods.ApiFunctionPaths.Transactions_SaveTransactionInterface + "?pAccID=" + pAccID + "&pResID=" + pResID + "&pProdID=" + pProdID +
            "&pExpID=" + pExpID + "&pPayID=" + pPayID + "&pLevyID=" + pLevyID + "&pIsCashSale=" + pIsCashSale + "&pUserID=" + pUserID, pModel);
        }

        public static int GetAccountID(string pAccNum)
        {
            // pAccNum is URL-encoded before being added, so spaces, slashes or ampersands in an
            // account number reach the server as part of the value.
            return GetCommunicationWrapper().Get<int>(Methods.ApiFunctionPaths.Accounts_GetAccountID + "?pAccNum=" + System.Web.HttpUtility.UrlEncode(pAccNum));
        }

        public static RemotePOSProductTypeStruct GetPOSProductTypeID()
        {
            // Reads the POS product type data as one struct with no parameters.
            return GetCommunicationWrapper().Get<RemotePOSProductTypeStruct>(Methods.ApiFunctionPaths.POSApp_GetPOSProductTypeID);
        }

        public static int GetEmployeeID(string pWaiterName)
        {
            // The waiter name is appended as given, and the matching employee ID comes back as an
            // int.
            return GetCommunicationWrapper().Get<int>(Methods.ApiFunctionPaths.POSApp_GetEmployeeID + "?pWaiterName=" + pWaiterName);
        }

        public static bool CheckReceiptExists(string pReceipt)
        {
            // Same query shape as CheckDailyReceiptExists; the two differ only in the path they
            // call.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.POSApp_CheckReceiptExists + "?pReceipt=" + pReceipt);
        }

        public static bool CheckDailyReceiptExists(string pReceipt)
        {
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.POSApp_CheckDailyReceiptExists + "?pReceipt=" + pReceipt);
        }

        public static ResponseStruct ReverseReceiptTransactions(string pReceipt, int pUserID)
        {
            // Goes through Get even though it reverses transactions. Receipt and user ID both
            // travel in the query, and the ResponseStruct comes back unchanged.
            return GetCommunicationWrapper().Get<ResponseStruct>(Methods.ApiFunctionPaths.POSApp_ReverseReceiptTransactions + "?pReceipt=" + pReceipt + "&pUserID=" + pUserID);
        }

        public static bool MustReloadCache(DateTime pLastChecked)
        {
            // InvariantCulture keeps the colons and the dot literal whatever the machine's
            // culture, with milliseconds included. UrlEncode then turns each colon into %3a, so
            // the whole timestamp arrives as one parameter.
            string lLastChecked = System.Web.HttpUtility.UrlEncode(pLastChecked.ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
            // Posts with no body; the timestamp travels only in the query, and the server's bool
            // says whether to reload.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.Utils_MustReloadCache + "?pLastChecked=" + lLastChecked);
        }

        public static int MetaReindex()
        {
            // This and the next two maintenance calls post with no body and no query and return
            // the server's int unchanged.
            return GetCommunicationWrapper().Post<int>(Methods.ApiFunctionPaths.Utils_MetaReindex);
        }

        public static int MetaUpdateSequences()
        {
            return GetCommunicationWrapper().Post<int>(Methods.ApiFunctionPaths.Utils_MetaUpdateSequences);
        }

        public static int DeleteReplication()
        {
            return GetCommunicationWrapper().Post<int>(Methods.ApiFunctionPaths.Utils_DeleteReplication);
        }
       
        public static SdlExpenseTypeModel SaveExpenseType(SdlExpenseTypeModel pModel)
        {
            // Returns the model the server sends back, which is not the object passed in.
            return GetCommunicationWrapper().Post<SdlExpenseTypeModel>(Methods.ApiFunctionPaths.DataTablesController_SaveExpenseType, pModel);
        }

        public static SdhProductTypeModel SaveProductType(SdhProductTypeModel pProductType, int pActiveUserID)
        {
            // The user ID goes in the query and the product type is the body. The caller gets the
            // server's copy, not its own object.
            return GetCommunicationWrapper().Post<SdhProductTypeModel>(
                Methods.ApiFunctionPaths.ProductTypesController_SaveProductType + "?pActiveUserID=" + pActiveUserID, pProductType);
        }

        public static SdhProductModel SaveProduct(SdhProductModel pProduct, int pActiveUserID)
        {
            // Same pattern as SaveProductType, on the product path.
            return GetCommunicationWrapper().Post<SdhProductModel>(
                 Methods.ApiFunctionPaths.ProductsController_SaveProduct + "?pActiveUserID=" + pActiveUserID, pProduct);
        }

        public static void AddContactModel(SdhReservationModel pModel, int pContactID)
        {
            // Sends the reservation as the body and the contact ID in the query through PostAsync,
            // with no result returned.
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.ReservationsController_AddContactModel + "?pContactID=" + pContactID, pModel);
        }

        public static SdlReferalModel SaveReferal(SdlReferalModel pReferal)
        {
            // Returns the referral model the server sends back after saving.
            return GetCommunicationWrapper().Post<SdlReferalModel>(Methods.ApiFunctionPaths.DataTablesController_SaveReferal, pReferal);
        }

        /// <summary>
        /// Posts to the emailed-document update path with no body and returns the server's bool.
        /// </summary>
        public static bool SetEGuestRecieved(int pReservationID)
        {
            // The contact is fixed at -1, and the document type and field are sent as enum names
            // through ToString(), i.e. Eguest and GuestRec2dField. The acting user comes from
            // Cache.ActiveVenueInterfaceUserID, not from a parameter.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.DataTablesController_UpdateEmailedHTMLDocFields + "?pContactID=-1&pReservationID=" + pReservationID +
                "&pHTMLDocType=" + HTMLDocType.Eguest.ToString() + "&pDocUpdateField=" + UpdateDocsFieldsEnums.GuestRec2dField.ToString() +
                 "&pActiveUserID=" + Cache.ActiveVenueInterfaceUserID);
        }

        public static bool ChangeGroupVals(int pResID, int pGroupResID, string pField, int pVal, bool pChange,int pActiveUserID=-1)
        {           
            // pActiveUserID defaults to -1 when omitted and is then sent as -1. pField is appended
            // as given, and pChange goes in as True or False.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.ReservationsController_ChangeGroupVals + "?pResID=" + pResID + "&pGroupResID=" + pGroupResID + "&pField=" + pField +
                "&pVal=" + pVal + "&pChange=" + pChange + "&pActiveUserID=" + pActiveUserID);
        }

        public static List<SdhTransactionModel> GetReservationGroupTransactions(int pReservationID, bool pIsGroup)
        {
            // Posts with no body; the reservation ID and the group flag are both in the query.
            return GetCommunicationWrapper().Post<List<SdhTransactionModel>>(Methods.ApiFunctionPaths.TransactionsController_getReservationGroupTransactions + "?pReservationID=" +
                pReservationID + "&pIsGroup=" + pIsGroup);
        }

        /// <summary>
        /// The server replies with an int only, and this method writes it into pTran and returns
        /// that same object.
        /// </summary>
        public static SdhTransactionModel SaveReservationTransaction(SdhTransactionModel pTran, int pActiveUserID)
        {
            int lID = GetCommunicationWrapper().Post<int>(Methods.ApiFunctionPaths.TransactionsController_SaveReservationTransaction + "?pActiveUserID=" + pActiveUserID, pTran);
            pTran.TransactionID = lID;
            // Saved is derived from the reply. A reply of 815 sets TransactionID 815 and Saved
            // true, while 0 or -1 set Saved false; TransactionID is overwritten in every case.
            pTran.Saved = lID > 0;
            return pTran;
        }

        public static List<sTransDispInfo> LoadLegacyTransactionLayout(LoadTranLayoutStruct pData)
        {
            // Posts the layout request struct and returns the rows for display as the server
            // orders them.
            return GetCommunicationWrapper().Post<List<sTransDispInfo>>(Methods.ApiFunctionPaths.TransactionsController_LoadLegacyTransactionLayout, pData);
        }

        public static void SaveLegacyRemark(DownloadStruct pRequest, int pActiveUserID)
        {
            // The user ID goes in the query and the DownloadStruct is the body. PostAsync leaves
            // the caller with no result.
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.TransactionsController_SaveLegacyRemark + "?pActiveUserID=" + pActiveUserID, pRequest);
        }
        
        public static SdhTransactionModel SaveNewTransaction(SdhTransactionModel pTran, int pAccountID, int pResID, int pProductID, int pPaymentID, bool pIsCashSale, int pActiveUserID)
        {
            // Same shape as SaveTransactionInterface, but on the SaveNewTransaction path. It uses
            // the names pAccountID, pProductID, pPaymentID and pActiveUserID and sends no expense
            // or levy ID.
            return GetCommunicationWrapper().Post<SdhTransactionModel>(Methods.ApiFunctionPaths.TransactionsController_SaveNewTransaction + "?pAccountID=" + pAccountID + "&pResID=" + pResID +
            "&pProductID=" + pProductID + "&pPaymentID=" + pPaymentID + "&pIsCashSale=" + pIsCashSale + "&pActiveUserID=" + pActiveUserID, pTran);
        }

        public static decimal GetProductPriceWeb(int pRateNameID, int pProductID)
        {
            // Returns the decimal price for the rate name and product pair as the server computes
            // it.
            return GetCommunicationWrapper().Get<decimal>(Methods.ApiFunctionPaths.ProductsController_GetProductPriceWeb + "?pRateNameID=" + pRateNameID + "&pProductID=" + pProductID);
        }

        public static SdhReservationModel SaveReservationModel(SdhReservationModel pRes, int pUserID)
        {
            // Returns the server's copy of the saved reservation; the user ID travels in the
            // query.
            return GetCommunicationWrapper().Post<SdhReservationModel>(Methods.ApiFunctionPaths.ReservationsController_SaveReservationModel + "?pUserID=" + pUserID, pRes);
        }

        public static void UpdateVenueSupport(SdlVenueInfoModel pVenueInfo, string pVenueSupport)
        {
            // pVenueSupport goes into the query as given while the venue info is the body; nothing
            // comes back.
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.VenueController_UpdateVenueSupport + "?pVenueSupport=" + pVenueSupport, pVenueInfo);
        }

        public static List<DBScriptInfo> LoadDBScripts()
        {
            // Returns the DBScriptInfo list, the same type DoMetaUpdate takes as its body.
            return GetCommunicationWrapper().Get<List<DBScriptInfo>>(Methods.ApiFunctionPaths.Utils_LoadDBScripts);
        }

        public static bool DoMetaUpdate(List<DBScriptInfo> pDBScripts)
        {
            // Posts the whole script list and returns one bool for the batch.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.Utils_DoMetaUpdate, pDBScripts);
        }

        public static SdhTerminalModel SaveTerminal(SdhTerminalModel pTerminal)
        {
            // Cache.Terminals is set to null before the post. Anything reading it next sees null
            // instead of the list from before this save, even when the post then throws.
            Cache.Terminals = null;
            return GetCommunicationWrapper().Post<SdhTerminalModel>(Methods.ApiFunctionPaths.DataTablesController_SaveTerminal, pTerminal);
        }

        public static bool SetPosTerminalInActive(int pTerminalID)
        {
            // Sends the terminal ID through Get and returns the server's bool.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.DataTablesController_SetPosTerminalInActive + "?pTerminalID=" + pTerminalID);
        }

        public static List<POSTerminalsData> GetPOSTerminalsData()
        {
            // Reads terminal data for POS with no parameters.
            return GetCommunicationWrapper().Get<List<POSTerminalsData>>(Methods.ApiFunctionPaths.DataTablesController_GetPOSTerminalsData);
        }

        public static List<POSItem> LoadPOSRevenues()
        {
            // Reads the POS revenue items with no filter.
            return GetCommunicationWrapper().Get<List<POSItem>>(Methods.ApiFunctionPaths.DataTablesController_LoadPOSRevenues);
        }

        public static POSInteraceInfoModel SavePOSInterfaceInfo(POSInteraceInfoModel pModel)
        {
            // Posts the POS interface settings and returns the model the server sends back.
            return GetCommunicationWrapper().Post<POSInteraceInfoModel>(Methods.ApiFunctionPaths.PosTab_SavePOSInterfaceInfo, pModel);
        }

        public static TelSetupFormInfo SaveTelSetup(TelSetupFormInfo pModel, int pActiveVenueID)
        {
            // The venue ID travels in the query and the setup info is the body.
            return GetCommunicationWrapper().Post<TelSetupFormInfo>(Methods.ApiFunctionPaths.PosTab_SaveTelSetup+ "?pActiveVenueID=" + pActiveVenueID, pModel);
        }

        public static List<POSRestaurant> LoadPOSRestaurants()
        {
            return GetCommunicationWrapper().Get<List<POSRestaurant>>(Methods.ApiFunctionPaths.ApiInterfaces_LoadPOSRestaurants);
        }

        public static bool GetIsPosSocket()
        {
            // Returns the server's bool for whether the POS link uses a socket; nothing is cached
            // here.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.PosTab_GetIsPosSocket);
        }

        public static string GetPOSDirectory()
        {
            // Returns the directory string as the server reports it.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.PosTab_GetPOSDirectory);
        }

        public static List<TELInterfaceStruct> GetTELInterfaceList(DateTime pFilterDate, bool pUnpostedChecked)
        {
            // The filter date keeps hours and minutes in yyyy-MM-dd HH:mm form; seconds are not
            // sent.
            return GetCommunicationWrapper().Get<List<TELInterfaceStruct>>(string.Format("{0}?pFilterDate={1}&pUnpostedChecked={2}", Methods.ApiFunctionPaths.PosTab_GetTELInterfaceList, pFilterDate.ToString("yyyy-MM-dd HH:mm"), pUnpostedChecked));
        }

        public static List<POSInterfaceStruct> GetPOSInterfaceList(DateTime pFilterDate, bool pPOSSocketInterface, bool pUnpostedChecked)
        {
            // Same date form as GetTELInterfaceList, with the socket flag added between date and
            // unposted flag.
            return GetCommunicationWrapper().Get<List<POSInterfaceStruct>>(string.Format("{0}?pFilterDate={1}&pPOSSocketInterface={2}&pUnpostedChecked={3}", Methods.ApiFunctionPaths.PosTab_GetPOSInterfaceList, pFilterDate.ToString("yyyy-MM-dd HH:mm"), pPOSSocketInterface, pUnpostedChecked));
        }

        public static List<InterfaceResersPostStruct> GetInterfacePostResersList(bool pIsTelephone, int pPosTelID)
        {
            // Shares the pIsTelephone and pPosTelID query shape with GetInterfacePostAccountList;
            // the two differ by path.
            return GetCommunicationWrapper().Get<List<InterfaceResersPostStruct>>(string.Format("{0}?pIsTelephone={1}&pPosTelID={2}", Methods.ApiFunctionPaths.PosTab_GetInterfacePostResersList, pIsTelephone, pPosTelID));
        }

        public static List<InterfaceAccountsPostStruct> GetInterfacePostAccountList(bool pIsTelephone, int pPosTelID)
        {
            return GetCommunicationWrapper().Get<List<InterfaceAccountsPostStruct>>(string.Format("{0}?pIsTelephone={1}&pPosTelID={2}", Methods.ApiFunctionPaths.PosTab_GetInterfacePostAccountList, pIsTelephone, pPosTelID));
        }

        public static bool PostInterfaceReservation(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID)
        {
            // Sends telephone flag, tag, terminal and user in the query and returns the server's
            // bool.
            return GetCommunicationWrapper().Get<bool>(string.Format("{0}?pIsTelephone={1}&pTag={2}&pPosTelID={3}&pActiveUserID={4}", Methods.ApiFunctionPaths.PosTab_PostInterfaceAccount, pIsTelephone, pTag, pPosTelID, pActiveUserID));
        }

        public static bool PostInterfaceAccount(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID)
        {
            // Same four query values as PostInterfaceReservation; the bool comes back unchanged.
            return GetCommunicationWrapper().Get<bool>(string.Format("{0}?pIsTelephone={1}&pTag={2}&pPosTelID={3}&pActiveUserID={4}", Methods.ApiFunctionPaths.PosTab_PostInterfaceAccount, pIsTelephone, pTag, pPosTelID, pActiveUserID));
        }

        public static InvoiceSaveResponseStruct SaveInvoice(SdhInvoiceModel pInvoice, int pActiveUserID)
        {
            // Returns the InvoiceSaveResponseStruct the server builds for the saved invoice.
            return GetCommunicationWrapper().Post<InvoiceSaveResponseStruct>(Methods.ApiFunctionPaths.InvoicesController_SaveInvoice + "?pActiveUserID=" + pActiveUserID, pInvoice);
        }

        public static decimal GetDebtorAgeingDebtorBalance(int pAccountID)
        {
            // Returns the debtor's balance as a decimal for the given account.
            return GetCommunicationWrapper().Get<decimal>(string.Format("{0}?pAccountID={1}", Methods.ApiFunctionPaths.PosTab_GetDebtorAgeingDebtorBalance, pAccountID));
        }

        public static string GetVenueSupplierAccountsString(bool pDoBalance)
        {
            // Returns the supplier accounts as one string; pDoBalance is sent as True or False.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Accounts_GetVenueSupplierAccountsString + "?pDoBalance=" + pDoBalance);
        }

        public static string GetReservationsGuestString(bool pInclProducts)
        {
            // Returns the guest string; whether products are included depends on pInclProducts.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Reservations_GetReservationsGuestString + "?pInclProducts=" + pInclProducts);
        }

        public static string GetResGuestsAndAccountsString()
        {
            // Reads the combined guest and account string with no parameters.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Reservations_GetResGuestsAndAccountsString);
        }

        public static SdhTransactionModel LoadTransaction1(int pTransactionID)
        {
            // Loads one transaction by ID from the reservations path.
            return GetCommunicationWrapper().Get<SdhTransactionModel>(Methods.ApiFunctionPaths.Reservations_LoadTransaction1 +
                "?pTransactionID=" + pTransactionID);
        }

        public static bool CancelTransaction(SdhTransactionModel pTran, string pReason, int pActiveUserID)
        {
            // pReason is URL-encoded, so free text such as wrong amount & qty arrives as one
            // value. The transaction is the body, and the server's bool is returned.
            return GetCommunicationWrapper().Post<bool>(
                Methods.ApiFunctionPaths.TransactionsController_cancelTransaction + "?pReason=" + System.Web.HttpUtility.UrlEncode(pReason) + "&pActiveUserID=" + pActiveUserID,
                pTran);
        }

        public static SdhTransactionModel EditTransaction3(SdhTransactionModel pModel, string pReason, int pActiveUserID, bool pUpdateStock)
        {
            // Same encoding of pReason as CancelTransaction. pUpdateStock is sent as True or
            // False, and the edited model that comes back is the server's.
            return GetCommunicationWrapper().Post<SdhTransactionModel>(string.Format("{0}?pReason={1}&pActiveUserID={2}&pUpdateStock={3}", Methods.ApiFunctionPaths.TransactionsController_EditTransaction3, System.Web.HttpUtility.UrlEncode(pReason), pActiveUserID, pUpdateStock), pModel);
        }

        public static ResponseStruct CountTerminalsInfoInDB(int pPosTerminalID, string pTerminalName, string pTerminalNo)
        {
            // Terminal name and number are placed into the query by String.Format as given, and
            // the ResponseStruct is passed back unchanged.
            return GetCommunicationWrapper().Get<ResponseStruct>(String.Format("{0}?pPosTerminalID={1}&pTerminalName={2}&pTerminalNo={3}", Methods.ApiFunctionPaths.DataTablesController_CountTerminalsInfoInDB, pPosTerminalID, pTerminalName, pTerminalNo));
        }

        public static bool CountTerminalsInDB(int pTerminalID)
        {
            // Returns the server's bool for the given terminal ID.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.DataTablesController_CountTerminalsInDB + "?pTerminalID=" + pTerminalID);
        }

        public static bool VerifyCommisions(DateTime pStartDate, DateTime pEndDate, int pActiveUser)
        {
            // Both dates are reduced to yyyy-MM-dd, so times of day in pStartDate and pEndDate are
            // not sent.
            return GetCommunicationWrapper().Get<bool>(string.Format("{0}?pStartDate={1}&pEndDate={2}&pActiveUser={3}", Methods.ApiFunctionPaths.DataTablesController_VerifyCommisions, pStartDate.ToString("yyyy-MM-dd"), pEndDate.ToString("yyyy-MM-dd"), pActiveUser));
        }

        public static List<DeviceInfo> LoadAllDevices()
        {
            // Reads every registered device with no filter.
            return GetCommunicationWrapper().Get<List<DeviceInfo>>(Methods.ApiFunctionPaths.DevicesController_LoadAllDevices);
        }
        
        public static bool RemoveDevice(string pMacAddr, int pAppType)
        {
            // pMacAddr is URL-encoded; the app type goes in as its int value.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.DevicesController_RemoveDevice + "?pMacAddr=" + System.Web.HttpUtility.UrlEncode(pMacAddr) + "&pAppType=" + pAppType);

        }

        public static bool RecalcAccountingBalances()
        {
            // Support operation sent through Get with no parameters; the bool is passed back.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.LordaliaSupportController_RecalcAccountingBalances);
        }

        public static bool InvoiceAllHistoryCancellationFees(DateTime pInvDate, int pActiveUserID)
        {
            // The invoice date is sent as yyyy-MM-dd along with the acting user.
            return GetCommunicationWrapper().Get<bool>(string.Format("{0}?pInvDate={1}&pActiveUserID={2}", Methods.ApiFunctionPaths.LordaliaSupportController_InvoiceAllHistoryCancellationFees, pInvDate.ToString("yyyy-MM-dd"), pActiveUserID));
        }

        public static bool ClearMBO()
        {
            // Parameterless support call returning the server's bool.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.LordaliaSupportController_ClearMBO);
        }

        public static ResponseStruct InvoiceAllHistoryTransactions(DateTime pInvDate, int pActiveUserID)
        {
            // Same query shape as InvoiceAllHistoryCancellationFees, but it returns a
            // ResponseStruct instead of a bool.
            return GetCommunicationWrapper().Get<ResponseStruct>(string.Format("{0}?pInvDate={1}&pActiveUserID={2}", Methods.ApiFunctionPaths.LordaliaSupportController_InvoiceAllHistoryTransactions, pInvDate.ToString("yyyy-MM-dd"), pActiveUserID));
        }

        public static int ClearLastAccountingExport()
        {
            // Sends the ReverseLastAccountingClose path and returns the server's int unchanged.
            return GetCommunicationWrapper().Get<int>(Methods.ApiFunctionPaths.LordaliaSupportController_ReverseLastAccountingClose);
        }

        public static bool CheckReasonExists(string pTableName, string pFieldName, string pReason)
        {
            // Table, field and reason are all placed into the query by string.Format as given.
            return GetCommunicationWrapper().Get<bool>(string.Format("{0}?pTableName={1}&pFieldName={2}&pReason={3}", Methods.ApiFunctionPaths.DataTablesController_CheckReasonExists, pTableName, pFieldName, pReason));
        }

        public static ResponseStruct DeleteDataTableListRow(DeleteDataTableRowStruct pData)
        {
            // Posts the row description and returns the server's ResponseStruct.
            return GetCommunicationWrapper().Post<ResponseStruct>(Methods.ApiFunctionPaths.DataTablesController_DeleteDataTableListRow, pData);
        }

        public static ResponseStruct SaveDataTableRow(SaveDataTableRowStruct pData)
        {
            // Same body-posting pattern as DeleteDataTableListRow, on the save path.
            return GetCommunicationWrapper().Post<ResponseStruct>(Methods.ApiFunctionPaths.DataTablesController_SaveDataTableRow, pData);
        }

        public static List<DataTableReturnDataStruct> LoadDataTableList(DataTableListStruct pData)
        {
            // Posts the list request and returns the rows for it.
            return GetCommunicationWrapper().Post<List<DataTableReturnDataStruct>>(Methods.ApiFunctionPaths.DataTablesController_LoadDataTableList, pData);
        }

        public static List<DownloadStruct> GOADownloadRequestList(int pVenueID)
        {
            // Returns the pending download requests for the venue.
            return GetCommunicationWrapper().Get<List<DownloadStruct>>(Methods.ApiFunctionPaths.Utils_GOADownloadRequestList + "?pVenueID=" + pVenueID);
        }

        public static bool GOARemoveRequest(int pRequestID)
        {
            // Removes one request by ID and returns the server's bool.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.Utils_GOARemoveRequest + "?pRequestID=" + pRequestID);
        }

        /// <summary>
        /// A new CommunicationWrapper is created for every call, so no wrapper instance is shared
        /// between requests. pStandalonePOS defaults to false; only HybridPOSDataBaseBackUp,
        /// RestoreHybridPOSDatabase, UpdateStandaloneDBScripts and UpdateStandaloneIsHybrid pass
        /// true.
        /// </summary>
        private static Legacy2API.CommunicationWrapper GetCommunicationWrapper(bool pStandalonePOS = false)
        {
            return new Legacy2API.CommunicationWrapper(pStandalonePOS);
        }

        public static bool UpdateDBScripts(int pVenueID)
		{
			// Passes 120000000 as the second Get argument, the largest such value used in this
			// class. The two standalone methods below pass the same value.
			return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.Utils_UpdateDBScripts + "?pVenueID=" + pVenueID, 120000000);
		}

        public static bool UpdateStandaloneDBScripts(int pVenueID)
        {
            // Same query and second argument as UpdateDBScripts, but sent through the standalone
            // POS wrapper to the POSApp path.
            return GetCommunicationWrapper(pStandalonePOS: true)
                .Get<bool>(Methods.ApiFunctionPaths.POSApp_UpdateStandaloneDBScripts + "?pVenueID=" + pVenueID, 120000000);
        }
        public static bool UpdateStandaloneIsHybrid(int pVenueID)
        {
            // Standalone POS wrapper with the same 120000000 argument; returns the server's bool.
            return GetCommunicationWrapper(pStandalonePOS: true)
                .Get<bool>(Methods.ApiFunctionPaths.POSApp_UpdateStandaloneIsHybrid + "?pVenueID=" + pVenueID, 120000000);
        }

        public static void SyncLightSpeedTabletPOS(int pVenueID)
        {
            // Uses Post<bool> rather than PostAsync, so the call returns with the server's bool,
            // which is then discarded. The method itself returns nothing.
            GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.PosTab_SyncLightSpeedTabletPOS, new List<int> { pVenueID });
        }

        public static List<SdlVenueInfoModel> LoadAllVenues()
        {
            // Reads every venue with no filter.
            return GetCommunicationWrapper().Get<List<SdlVenueInfoModel>>(Methods.ApiFunctionPaths.VenueController_LoadAllVenues);
        }

        public static SdlVenueInfoModel GetActiveVenue()
        {
            // Returns the venue the server treats as active.
            return GetCommunicationWrapper().Get<SdlVenueInfoModel>(Methods.ApiFunctionPaths.VenueController_GetActiveVenue);
        }

        public static ResponseStruct CheckSupportAgreement()
        {
            // Uses a literal path instead of a Methods.ApiFunctionPaths constant, so a route
            // change must be edited here directly.
            return GetCommunicationWrapper().Get<ResponseStruct>("/utils/CheckSupportAgreement");
        }

        /// <summary>
        /// Any exception from the call is caught and reported as false. False therefore covers both
        /// a server that answers not running and one that could not be reached.
        /// </summary>
        public static bool IsRunning(int pVenueID)
        {
            try
            {
                return GetCommunicationWrapper().Get<bool>(string.Format("{0}?pVenueID={1}", Methods.ApiFunctionPaths.Utils_IsRunning, pVenueID));
            }
            catch 
            {
                return false;
            }
        }

        public static void LoadSHD2WebCache()
        {
            // Calls Get<bool> and drops the result, so callers get no sign of the outcome.
            GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.Utils_LoadSHD2WebCache);
        }

        /// <summary>
        /// Posts with no body and the venue ID in the query. As in IsRunning, an exception becomes
        /// false, so false also covers a failed call.
        /// </summary>
        public static bool SyncVenueSigningKeyToCloud(int pVenueID)
        {
            try
            {
                return GetCommunicationWrapper().Post<bool>(string.Format("{0}?pVenueID={1}", Methods.ApiFunctionPaths.Utils_SyncVenueSigningKeyToCloud, pVenueID));

            }
            catch
            {
                return false;
            }
        }

        public static string GetDataSource()
        {
            // Returns the data source string the server reports.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Utils_GetDataSource);
        }
        public static string GetDatabaseName()
        {
            // Returns the database name the server reports.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Utils_GetDatabaseName);
        }
        public static bool MayExecuteApp(int pAppEnumID)
        {
            // Sends the app enum as an int and returns the server's decision as a bool.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.Utils_MayExecuteApp + "?pAppEnumID=" + pAppEnumID);
        }
        public static decimal CalculateReservationContactAccountBalance(int pResID, int pContactID,
           int pAccountID, bool pReturnContactBalance)
        {
            // All four values go into the query through string.Format; pReturnContactBalance is
            // sent as True or False. The decimal balance comes back unchanged.
            return GetCommunicationWrapper().Get<decimal>(string.Format("{0}?pResID={1}&pContactID={2}&pAccountID={3}&pReturnContactBalance={4}", Methods.ApiFunctionPaths.Reservations_CalculateReservationContactAccountBalance, pResID, pContactID, pAccountID, pReturnContactBalance));
        }

        public static string GetUserDisplayName(int userId)
        {
            // Builds the query as ?userId=, using this parameter name rather than the p-prefixed
            // form used elsewhere.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.User_GetUserDisplayName + "?userId=" +userId);
        }

        public static string GetLordaliaPassword()
        {
            // Returns the string the server sends for this path with no parameters.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Utils_GetLordaliaPassword);
        }

        public static bool AutoCancelReservation()
        {
            // Triggers the server's cancellation run through Get and returns its bool.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.Reservations_AutoCancelReservation);
        }

        public static SdhReservationModel GetReservation(int pReservationID)
        {
            // Loads one reservation by ID through string.Format.
            return GetCommunicationWrapper().Get<SdhReservationModel>(string.Format("{0}?pReservationID={1}", Methods.ApiFunctionPaths.Reservations_GetReservation, pReservationID));
        }

        public static SdlInterfacesModel LoadApiInterfaceDetails(int pVenueID)
        {
            // Returns the API interface settings for the venue as one model.
            return GetCommunicationWrapper().Get<SdlInterfacesModel>(Methods.ApiFunctionPaths.ApiInterfaces_LoadApiInterfaceDetails + "?pVenueID=" + pVenueID);
        }

        public static TelSetupFormInfo GetTelSetupFormInfo(int pVenueID)
        {
            // Returns the telephone setup info for the venue.
            return GetCommunicationWrapper().Get<TelSetupFormInfo>(Methods.ApiFunctionPaths.ApiInterfaces_GetTelSetupFormInfo + "?pVenueID=" + pVenueID);
        }

        public static void RemoveServerStartUpData()
        {
            // PostAsync with no body and no query; nothing is returned.
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.Utils_RemoveServerStartUpData);
        }

        public static bool SyncSRS(int pVenueID)
        {
            // This and the next three jobs post the venue as a one-item list and, unlike the
            // PostAsync jobs, return the server's bool.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.Utils_SyncSRS,new List<int>{ pVenueID });
        }

        public static bool CleanupReportCache(int pVenueID)
        {
            // Same one-item list body as SyncSRS, on the report cache path.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.Utils_CleanupReportCache,new List<int>{ pVenueID });
        }

        public static bool PollZapperPayments(int pVenueID)
        {
            // Same list body pattern, on the Zapper polling path.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.Transactions_PollZapperPayments,new List<int>{ pVenueID });
        }

        public static bool ProcessCards(int pVenueID)
        {
            // Same list body pattern, on the card processing path.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.Transactions_ProcessCards, new List<int> { pVenueID });
        }

        public static void UpdateVenueInfoPMS(bool pActivateSurveyInterface, bool pActivateMajesticInterface)
        {
            // Both flags travel in the query as True or False, with no body, and nothing is
            // returned.
            GetCommunicationWrapper().PostAsync(string.Format("{0}?pActivateSurveyInterface={1}&pActivateMajesticInterface={2}", Methods.ApiFunctionPaths.VenueController_UpdateVenueInfoPMS, pActivateSurveyInterface, pActivateMajesticInterface));
        }

        /// <summary>
        /// Builds an ActivityDetails locally and posts it without waiting for a result.
        /// </summary>
        public static void AddActivity(string pDescription, ActivityCategory pCategory, int pTag, int pActiveUserID)
        {
            // The category is stored twice, as its int value and as its enum name. A member named
            // Login with value 3 gives Category 3 and CategoryName Login. UserName is left empty,
            // AgentID is -1, and ActionDate comes from Methods.GetCurrentDate at the time of the
            // call.
            ActivityDetails lData = new ActivityDetails() { Description = pDescription, Category = (int)pCategory, Tag = pTag, UserID = pActiveUserID, ActionDate = Methods.GetCurrentDate(), UserName = "", CategoryName = pCategory.ToString(), AgentID = -1 };
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.ActivityLogController_AddActivity, lData);
        }

        public static SdhPosTabModel LoadPosTab(int pPosTabID)
        {
            // Loads one POS tab by ID.
            return GetCommunicationWrapper().Get<SdhPosTabModel>(Methods.ApiFunctionPaths.PosTab_LoadPosTab + "?pPosTabID=" + pPosTabID);
        }

        public static SdhInvoiceModel LoadInvoice1(int pInvID)
        {
            // Loads one invoice by ID.
            return GetCommunicationWrapper().Get<SdhInvoiceModel>(Methods.ApiFunctionPaths.InvoicesController_LoadInvoice1 + "?pInvID=" + pInvID);
        }

        public static POSInteraceInfoModel LoadPOSInterfaceInfo()
        {
            // Returns the stored POS interface settings, the model SavePOSInterfaceInfo writes.
            return GetCommunicationWrapper().Get<POSInteraceInfoModel>(Methods.ApiFunctionPaths.PosTab_LoadPOSInterfaceInfo);
        }

        public static void UpdateGoodsOnHandForPosOrders(int pVenueID)
        {
            // Posts the venue as a one-item list through PostAsync; no result is returned.
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.PosTab_UpdateGoodsOnHandForPosOrders, new List<int> { pVenueID });
        }

        public static void DoAutomatedCorrespondence()
        {
			// PostAsync with no body and no parameters.
			GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.AutomatedCorrespondenceController_DoAutomatedCorrespondence);
        }

        public static bool SyncAutoDocs(int pVenueID)
        {
            // One-item list body, returning the server's bool.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.AutomatedCorrespondenceController_SyncAutoDocs, new List<int> { pVenueID });
        }

        public static bool SaveApiInterfaceDetails(SdlInterfacesModel pInterfaceSettings, int pActiveUserID)
        {
            // Only the Saved flag of the model the server sends back is returned; the rest of that
            // reply is discarded.
            return GetCommunicationWrapper().Post<SdlInterfacesModel>(Methods.ApiFunctionPaths.ApiInterfacesController_SaveApiInterfaceDetails + "?pActiveUserID=" + pActiveUserID, pInterfaceSettings).Saved;
        }

        public static bool AddSurvey(Survey pSurvey)
        {
            // Posts the survey and returns the server's bool.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.ContactsController_AddSurvey, pSurvey);
        }

        public static void UpdateRecipesCostPrices(int pVenueID)
        {
            // One-item list body through PostAsync; nothing is returned.
            GetCommunicationWrapper().PostAsync(Methods.ApiFunctionPaths.ProductsController_UpdateRecipesCostPrices, new List<int> { pVenueID });
        }

        public static SdlInterfacesModel LoadInterfaces()
        {
            // Returns the interface settings with no venue parameter, unlike
            // LoadApiInterfaceDetails.
            return GetCommunicationWrapper().Get<SdlInterfacesModel>(Methods.ApiFunctionPaths.Utils_LoadInterfaces);
        }

        /// <summary>
        /// This lookup loader and the nine after it share one shape: a parameterless Get returning
        /// a list of SdlLookupElement from a fixed path, passed back as is.
        /// </summary>
        public static List<SdlLookupElement> GetLookupTitles()
        {
            return GetCommunicationWrapper().Get<List<SdlLookupElement>>(Methods.ApiFunctionPaths.DataTablesController_GetLookupTitles);
        }

        public static List<SdlLookupElement> GetLookupTitlesActive()
        {
            return GetCommunicationWrapper().Get<List<SdlLookupElement>>(Methods.ApiFunctionPaths.DataTablesController_GetLookupTitlesActive);
        }

        public static List<SdlLookupElement> GetLookupPOSRevenueIDs()
        {
            return GetCommunicationWrapper().Get<List<SdlLookupElement>>(Methods.ApiFunctionPaths.DataTablesController_GetLookupPOSRevenueIDs);
        }

        public static List<SdlLookupElement> GetLookupCCardTypes()
        {
            return GetCommunicationWrapper().Get<List<SdlLookupElement>>(Methods.ApiFunctionPaths.DataTablesController_GetLookupCCardTypes);
        }

        public static List<SdlLookupElement> GetLookupRelationshipTypes()
        {
            return GetCommunicationWrapper().Get<List<SdlLookupElement>>(Methods.ApiFunctionPaths.ContactsController_GetLookupRelationshipTypes);
        }

        public static List<SdlLookupElement> GetLookupLanguages()
        {
            return GetCommunicationWrapper().Get<List<SdlLookupElement>>(Methods.ApiFunctionPaths.ContactsController_GetLookupLanguages);
        }

        public static List<SdlLookupElement> GetLookupBankAccountTypes()
        {
            return GetCommunicationWrapper().Get<List<SdlLookupElement>>(Methods.ApiFunctionPaths.VenueController_GetLookupBankAccountTypes);
        }

        public static List<SdlLookupElement> GetLookupEthnicities()
        {
            return GetCommunicationWrapper().Get<List<SdlLookupElement>>(Methods.ApiFunctionPaths.ContactsController_GetLookupEthnicities);
        }

        public static List<SdlLookupElement> GetLookupReligions()
        {
            return GetCommunicationWrapper().Get<List<SdlLookupElement>>(Methods.ApiFunctionPaths.ContactsController_GetLookupReligions);
        }

        public static List<SdlLookupElement> GetLookupStatuses()
        {
            return GetCommunicationWrapper().Get<List<SdlLookupElement>>(Methods.ApiFunctionPaths.ContactsController_GetLookupStatuses);
        }

        public static List<SdlAccountTypeModel> GetAllAccountTypes()
        {
            // Reads every account type with no filter.
            return GetCommunicationWrapper().Get<List<SdlAccountTypeModel>>(Methods.ApiFunctionPaths.AccountsController_GetAllAccountTypes);
        }

        public static List<SdlContactTypeModel> LoadAllContactTypes()
        {
            return GetCommunicationWrapper().Get<List<SdlContactTypeModel>>(Methods.ApiFunctionPaths.ContactsController_LoadAllContactTypes);
        }

        public static List<AppSecurityInfo> LoadAllAppSecurities()
        {
            // Reads every app security entry with no filter.
            return GetCommunicationWrapper().Get<List<AppSecurityInfo>>(Methods.ApiFunctionPaths.Utils_LoadAllAppSecurities);
        }

        public static List<TaxInfo> LoadAllTaxes()
        {
            // Reads every tax entry; GetTaxInfos further down filters by product type and
            // reservation.
            return GetCommunicationWrapper().Get<List<TaxInfo>>(Methods.ApiFunctionPaths.TaxesController_LoadAllTaxes);
        }

        public static List<SdlPaymentDevicesModel> LoadAllPaymentDevices()
        {
            return GetCommunicationWrapper().Get<List<SdlPaymentDevicesModel>>(Methods.ApiFunctionPaths.TransactionsController_LoadAllPaymentDevices);
        }

        public static List<SdhProductStatusModel> LoadAllProductStatuses1()
        {
            return GetCommunicationWrapper().Get<List<SdhProductStatusModel>>(Methods.ApiFunctionPaths.DataTablesController_LoadAllProductStatuses1);
        }

        public static List<SdlReservationReasonModel> LoadAllReservationReasons()
        {
            return GetCommunicationWrapper().Get<List<SdlReservationReasonModel>>(Methods.ApiFunctionPaths.DataTablesController_LoadAllReservationReasons);
        }

        public static List<SdlMealCategoryModel> LoadAllMealCategory()
        {
            return GetCommunicationWrapper().Get<List<SdlMealCategoryModel>>(Methods.ApiFunctionPaths.DataTablesController_LoadAllMealCategory);
        }

        public static string GetSharedTableName(string pTable)
        {
            // pTable is appended as given, and the mapped table name comes back as a string.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Utils_GetSharedTableName + "?pTable=" + pTable);
        }

        public static List<SdlUserModel> LoadAllUsers()
        {
            // Reads every user with no filter.
            return GetCommunicationWrapper().Get<List<SdlUserModel>>(Methods.ApiFunctionPaths.DataTablesController_LoadAllUsers);
        }

        public static List<SdhRateNameModel> GetAllRateNames()
        {
            return GetCommunicationWrapper().Get<List<SdhRateNameModel>>(Methods.ApiFunctionPaths.RatesController_GetAllRateNames);
        }

        public static List<RoomStatusModel> LoadRoomStatuses()
        {
            return GetCommunicationWrapper().Get<List<RoomStatusModel>>(Methods.ApiFunctionPaths.RoomsController_LoadRoomStatuses);
        }

        public static List<AccountsStruct> LoadAllAccounts()
        {
            // Reads every account from the AccountsController_GetAllAccounts path as
            // AccountsStruct entries.
            return GetCommunicationWrapper().Get<List<AccountsStruct>>(Methods.ApiFunctionPaths.AccountsController_GetAllAccounts);
        }

        public static List<SdlMarketCategoryModel> LoadAllMarketCategories()
        {
            return GetCommunicationWrapper().Get<List<SdlMarketCategoryModel>>(Methods.ApiFunctionPaths.DataTablesController_LoadAllMarketCategories);
        }

        public static List<SdlReservationTextThreeModel> LoadAllReservationText3s()
        {
            return GetCommunicationWrapper().Get<List<SdlReservationTextThreeModel>>(Methods.ApiFunctionPaths.DataTablesController_LoadAllReservationText3s);
        }

        public static List<SdhProductTypeModel> LoadAllProductTypes1()
        {
            // Reads through the ProductTypesController_GetAllProductTypes path despite the name
            // ending in 1.
            return GetCommunicationWrapper().Get<List<SdhProductTypeModel>>(Methods.ApiFunctionPaths.ProductTypesController_GetAllProductTypes);
        }
        public static List<SalesProductTypeModel> LoadAllSalesProductTypes()
        {
            return GetCommunicationWrapper().Get<List<SalesProductTypeModel>>(Methods.ApiFunctionPaths.ProductTypesController_LoadAllSalesProductTypes);
        }
        public static List<SdlReservationTypeModel> LoadAllResTypes()
        {
            return GetCommunicationWrapper().Get<List<SdlReservationTypeModel>>(Methods.ApiFunctionPaths.DataTablesController_getReservationTypes);
        }

        public static List<SdhProductModel> LoadAllProducts()
        {
            return GetCommunicationWrapper().Get<List<SdhProductModel>>(Methods.ApiFunctionPaths.ProductsController_LoadAllProducts);
        }

        public static List<SdlReservationStatusModel> LoadAllReservationStatuses()
        {
            return GetCommunicationWrapper().Get<List<SdlReservationStatusModel>>(Methods.ApiFunctionPaths.DataTablesController_getReservationStatuses);
        }

        public static List<SdlContactText1Model> LoadAllContactText1s()
        {
            return GetCommunicationWrapper().Get<List<SdlContactText1Model>>(Methods.ApiFunctionPaths.ReservationsController_getContactText1s);
        }

        public static List<SdlContactText2Model> LoadAllContactText2s()
        {
            return GetCommunicationWrapper().Get<List<SdlContactText2Model>>(Methods.ApiFunctionPaths.ReservationsController_getContactText2s);
        }

        public static List<SdlReferalModel> LoadAllReferals1()
        {
            return GetCommunicationWrapper().Get<List<SdlReferalModel>>(Methods.ApiFunctionPaths.ReservationsController_getReferals);
        }

        public static List<SdlPaymentTypeModel> LoadAllPaymentTypes()
        {
            return GetCommunicationWrapper().Get<List<SdlPaymentTypeModel>>(Methods.ApiFunctionPaths.TransactionsController_LoadAllPaymentTypes);
        }

        public static List<SdlExpenseTypeModel> LoadAllExpenseTypes()
        {
            return GetCommunicationWrapper().Get<List<SdlExpenseTypeModel>>(Methods.ApiFunctionPaths.TransactionsController_LoadAllExpenseTypes);
        }

        public static List<LevyInfo> LoadAllLevies()
        {
            return GetCommunicationWrapper().Get<List<LevyInfo>>(Methods.ApiFunctionPaths.TransactionsController_LoadAllLevies);
        }

        public static List<SubCategoryModel> LoadAllSubCategories()
        {
            return GetCommunicationWrapper().Get<List<SubCategoryModel>>(Methods.ApiFunctionPaths.ProductsController_LoadAllSubCategories);
        }
        public static List<SalesSubCategoryModel> LoadAllSalesSubCategories()
        {
            return GetCommunicationWrapper().Get<List<SalesSubCategoryModel>>(Methods.ApiFunctionPaths.ProductTypesController_LoadAllSalesSubCategories);
        }

        public static List<PredefinedTableModel> LoadAllPredefinedTables()
        {
            return GetCommunicationWrapper().Get<List<PredefinedTableModel>>(Methods.ApiFunctionPaths.StockController_LoadPreDefinedTables);
        }

        public static List<StorageAreaModel> LoadAllStorageAreas()
        {
            return GetCommunicationWrapper().Get<List<StorageAreaModel>>(Methods.ApiFunctionPaths.ProductsController_LoadAllStorageAreas);
        }

        public static List<SellingOptionsModel> LoadAllSellingOptions()
        {
            return GetCommunicationWrapper().Get<List<SellingOptionsModel>>(Methods.ApiFunctionPaths.ProductsController_LoadAllSellingOptions);
        }

        public static List<string> LoadAllIssueReasons()
        {
            // Returns plain strings rather than models for the stock issue reasons.
            return GetCommunicationWrapper().Get<List<string>>(Methods.ApiFunctionPaths.StockController_GetStockIssueReasons);
        }

        public static List<SdlProductVolumeModel> LoadAllProductVolumes()
        {
            return GetCommunicationWrapper().Get<List<SdlProductVolumeModel>>(Methods.ApiFunctionPaths.ProductsController_GetProductVolumes);
        }

        public static List<SdlProductWeightModel> LoadAllProductWeights()
        {
            return GetCommunicationWrapper().Get<List<SdlProductWeightModel>>(Methods.ApiFunctionPaths.ProductsController_GetProductWeights);
        }

        public static List<AutomateEntry> LoadAutomateEntries()
        {
            // Reads the automation entries for the venue with no parameters.
            return GetCommunicationWrapper().Get<List<AutomateEntry>>(Methods.ApiFunctionPaths.VenueController_LoadAutomateEntries);
        }

        public static List<SdhBudgetModel> LoadAllBudgets()
        {
            // Reads every budget from the accounting path.
            return GetCommunicationWrapper().Get<List<SdhBudgetModel>>(Methods.ApiFunctionPaths.AccountingController_LoadAllBudgets);
        }

        public static List<SdhBudgetModel> LoadAllPOSRateRules()
        {
            // This parameterless overload reads the POSApp rate-rules path and is typed as a list
            // of SdhBudgetModel. The overload below reads a different path and returns
            // SdlPOSRateRulesModel.
            return GetCommunicationWrapper().Get<List<SdhBudgetModel>>(Methods.ApiFunctionPaths.POSApp_LoadAllPOSRateRules);
        }

        public static List<SdlPOSRateRulesModel> LoadAllPOSRateRules(bool pInclInActive, string pTerminalNo)
        {
            // pInclInActive is sent as True or False and pTerminalNo is appended as given.
            return GetCommunicationWrapper().Get<List<SdlPOSRateRulesModel>>(Methods.ApiFunctionPaths.RatesController_GetAllPOSRateRules + "?pInclInActive=" + pInclInActive + "&pTerminalNo=" + pTerminalNo);
        }

        public static List<SdlModifierRulesModel> LoadAllModifierRules(bool pInclInActive)
        {
            // Only the inactive flag is sent; the server decides which modifier rules match.
            return GetCommunicationWrapper().Get<List<SdlModifierRulesModel>>(Methods.ApiFunctionPaths.ProductsController_LoadAllModifierRules + "?pInclInActive=" + pInclInActive);
        }

        public static int GetReservationStatus(int pResID)
        {
            // Literal path rather than a Methods.ApiFunctionPaths constant, like
            // CheckSupportAgreement; the status ID comes back as an int.
            return GetCommunicationWrapper().Get<int>("/reservations/GetReservationStatusID" + "?pResID=" + pResID);
        }

        public static string GetServerComputerName()
        {
            // Returns the server machine's name as the server reports it.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.Utils_GetServerComputerName);
        }

        public static SMSModel LoadNewSMSMessage()
        {
            // Returns the next SMS message model the server has.
            return GetCommunicationWrapper().Get<SMSModel>(Methods.ApiFunctionPaths.Utils_LoadNewSMSMessage);
        }

        public static ArrivalDepartureDateStruct GetArrivalDepartureDate(int pProductID, DateTime pDate, int pResID)
        {
            // pDate is concatenated without a format string, so it is written by
            // DateTime.ToString() in the current culture. This differs from the yyyy-MM-dd form
            // the other date parameters use.
            return GetCommunicationWrapper().Get<ArrivalDepartureDateStruct>(Methods.ApiFunctionPaths.ReservationsController_GetArrivalDepartureDate  + "?pProductID=" + pProductID + "&pDate=" + pDate + "&pResID=" + pResID);
        }

        public static decimal GetProductBalanceInAllStorageAreas(int pProductID)
        {
            // Returns the product's combined balance as a decimal.
            return GetCommunicationWrapper().Get<decimal>(Methods.ApiFunctionPaths.ProductsController_GetProductBalanceInAllStorageAreas + "?pProductID=" + pProductID);
        }

        public static decimal GetProductCurrentCostPrice(SdhProductModel pProduct, decimal pQty, int pStorageArea)
        {
            // pQty is concatenated, so it is written in the current culture's number format. The
            // product model is the body.
            return GetCommunicationWrapper().Post<decimal>(Methods.ApiFunctionPaths.ProductsController_GetProductCurrentCostPrice + "?pQty=" + pQty + "&pStorageArea=" + pStorageArea, pProduct);
        }

        public static bool StorageAreaHasStock(int pStorageAreaID)
        {
            // Returns the server's bool for whether the storage area holds stock.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.StockController_StorageAreaHasStock + "?pStorageAreaID=" + pStorageAreaID);
        }

        public static decimal GetProductBalanceInStorageArea(int pProductID, int pStorageAreaID)
        {
            // Same query shape as GetCurrentBalanceInStorageAreaForSmaillerUnit, on a different
            // path.
            return GetCommunicationWrapper().Get<decimal>(Methods.ApiFunctionPaths.StockController_GetProductBalanceInStorageArea + "?pProductID=" + pProductID + "&pStorageAreaID=" + pStorageAreaID);
        }

        public static decimal GetCurrentBalanceInStorageAreaForSmaillerUnit(int pProductID, int pStorageAreaID)
        {
            // Balance in the smaller unit, returned as a decimal for the product and area.
            return GetCommunicationWrapper().Get<decimal>(Methods.ApiFunctionPaths.StockController_GetCurrentBalanceInStorageAreaForSmaillerUnit + "?pProductID=" + pProductID + "&pStorageAreaID=" + pStorageAreaID);
        }

        public static List<SdhCurrencyModel> LoadAllCurrencies()
        {
            // Reads every currency with no filter.
            return GetCommunicationWrapper().Get<List<SdhCurrencyModel>>(Methods.ApiFunctionPaths.ForexController_LoadAllCurrencies);  
        }

        public static bool SaveUser(SdlUserModel pUser)
        {
            // Literal admin path rather than a constant; posts the user and returns the server's
            // bool.
            return GetCommunicationWrapper().Post<bool>("/admin/user/SaveOnlyUser", pUser);
        }

        public static SdlContactModel LoadContact(int pContactID)
        {
            // Loads one contact by ID.
            return GetCommunicationWrapper().Get<SdlContactModel>(Methods.ApiFunctionPaths.ContactsController_GetContact + "?pContactID=" + pContactID);
        }

        public static SdhProductStatusModel LoadProductStatus()
        {
            // Reads a product status model with no parameters.
            return GetCommunicationWrapper().Get<SdhProductStatusModel>(Methods.ApiFunctionPaths.DataTablesController_LoadProductStatus);
        }

        public static SdhProductTypeModel LoadProductType()
        {
            // Reads a product type model with no parameters.
            return GetCommunicationWrapper().Get<SdhProductTypeModel>(Methods.ApiFunctionPaths.ProductTypesController_LoadProductType);
        }

        public static bool PutTaxes(int pProductTypeID, List<int> pTaxIDs)
        {
            // The product type goes in the query and the tax ID list is the body. The bool comes
            // back unchanged.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.TaxesController_PutTaxes + "?pProductTypeID=" + pProductTypeID, pTaxIDs);
        }

        public static List<int> CountReservationsOnAllProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID)
        {
            // Both dates are reduced to yyyy-MM-dd while the start and end times travel as the
            // caller's strings. pIgnoreResID names a reservation left out of the count.
            return GetCommunicationWrapper().Get<List<int>>(string.Format("{0}?pDateArrival={1}&pDateDeparture={2}&pStartTime={3}&pEndTime={4}&pIgnoreResID={5}", Methods.ApiFunctionPaths.ReservationsController_CountReservationsOnAllProducts, pDateArrival.ToString("yyyy-MM-dd"), pDateDeparture.ToString("yyyy-MM-dd"), pStartTime, pEndTime, pIgnoreResID));
        }

        public static string GetContactNameSurname(int pContactID)
        {
            // Returns the contact's name and surname as one string.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.ContactsController_GetContactNameSurname + "?pContactID=" + pContactID);
        }

        public static string GetAccountName(int pAccountID)
        {
            // Returns the account's name as a string.
            return GetCommunicationWrapper().Get<string>(Methods.ApiFunctionPaths.AccountsController_GetAccountName + "?pAccountID=" + pAccountID);
        }

        public static SdlAccountModel GetAccount(int pAccountID)
        {
            // Loads the full account model by ID.
            return GetCommunicationWrapper().Get<SdlAccountModel>(Methods.ApiFunctionPaths.AccountsController_GetAccount + "?pAccountID=" + pAccountID);
        }

        public static bool ActivateUser(int pUserID)
        {
            // Activates a user through Get and returns the server's bool.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.Utils_ActivateUser + "?pUserID=" + pUserID);
        }

        public static bool ShareContactDataBase()
        {
            // Returns the server's bool with no parameters.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.VenueController_ShareContactDataBase);
        }

        public static List<TableModel> LoadAllDatabaseTables()
        {
            // Reads the table list as TableModel entries; TableColumns reads columns per table.
            return GetCommunicationWrapper().Get<List<TableModel>>(Methods.ApiFunctionPaths.Utils_LoadAllDatabaseTables);
        }

        public static List<CurrencyCode> LoadAllCurrencyCodes()
        {
            // Reads every currency code with no filter.
            return GetCommunicationWrapper().Get<List<CurrencyCode>>(Methods.ApiFunctionPaths.ForexController_GetCurrencyCodes);
        }

        public static List<SdlCountryModel> LoadAllCountries()
        {
            // Reads every country with no filter.
            return GetCommunicationWrapper().Get<List<SdlCountryModel>>(Methods.ApiFunctionPaths.DataTablesController_GetCountries);
        }

        public static List<SdhTerminalModel> LoadAllTerminals()
        {
            // Reads every terminal, the same model type SaveTerminal posts.
            return GetCommunicationWrapper().Get<List<SdhTerminalModel>>(Methods.ApiFunctionPaths.DataTablesController_LoadAllTerminals);
        }

        public static bool UserAppSecurityExist(int pActiveUserID, int pAppSecurityID)
        {
            // Both IDs travel in the query, and the server's bool answers the check.
            return GetCommunicationWrapper().Get<bool>(string.Format("{0}?pActiveUserID={1}&pAppSecurityID={2}", Methods.ApiFunctionPaths.Utils_UserAppSecurityExist, pActiveUserID, pAppSecurityID));
        }

        public static DateTime GetForexDate()
        {
            // Get<DateTime> returns the forex date as the wrapper deserialises it.
            return GetCommunicationWrapper().Get<DateTime>(Methods.ApiFunctionPaths.ForexController_GetForexDate);
        }

        public static int GetPOSProductID(string pName)
        {
            // Reads the Utils_GetSocketPOSProductID path; pName is appended as given.
            return GetCommunicationWrapper().Get<int>(Methods.ApiFunctionPaths.Utils_GetSocketPOSProductID + "?pName=" + pName);
        }

        public static List<BillingAccountDetails> GetCheckOutBillingAccounts(int pResID, bool pEntireGroup, bool pIsConference)
        {
            // The reservation ID and both flags go into the query through string.Format.
            return GetCommunicationWrapper().Get<List<BillingAccountDetails>>(string.Format("{0}?pResID={1}&pEntireGroup={2}&pIsConference={3}", Methods.ApiFunctionPaths.Reservations_GetCheckOutBillingAccounts, pResID, pEntireGroup, pIsConference));
        }

        public static bool SendSMS(SdhReservationModel pRes, string pMessage)
        {
            // pMessage is placed in the query as given, and the user comes from
            // Cache.ActiveUserID, not a parameter. The reservation is the body.
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.Utils_SendLegacySMS + "?pMessage=" + pMessage + "&pActiveUserID=" + Cache.ActiveUserID, pRes);
        }

        public static List<ColumnModel> TableColumns(string pTableName)
        {
            // pTableName is appended as given, and the column list comes back.
            return GetCommunicationWrapper().Get<List<ColumnModel>>(Methods.ApiFunctionPaths.Utils_TableColumns + "?pTableName=" + pTableName);
        }

        public static SdhTransactionModel LoadTransaction(TransactionTypes pTranType)
        {
            // pTranType is an enum, so concatenation writes its member name rather than its
            // number.
            return GetCommunicationWrapper().Get<SdhTransactionModel>(Methods.ApiFunctionPaths.TransactionsController_LoadTransaction + "?pTranType=" + pTranType);
        }

        public static List<SdhTransactionModel> LoadTransactions(string pWhereClause)
        {
            // pWhereClause is passed to the server in the query, and the matching transactions
            // come back as a list.
            return GetCommunicationWrapper().Get<List<SdhTransactionModel>>(Methods.ApiFunctionPaths.TransactionsController_LoadTransactions + "?pWhereClause=" + pWhereClause);
        }

        public static List<TaxInfo> GetTaxInfos(int pProductTypeID, int pReservationID, bool pIsMainCategory)
        {
            // Three values go into the query through string.Format; pIsMainCategory is sent as
            // True or False.
            return GetCommunicationWrapper().Get<List<TaxInfo>>(string.Format("{0}?pProductTypeID={1}&pReservationID={2}&pIsMainCategory={3}", Methods.ApiFunctionPaths.TaxesController_GetTaxInfos, pProductTypeID, pReservationID, pIsMainCategory));
        }

        public static SdlUserModel GetUser(int pUserID)
        {
            // Loads one user by ID from the utils path.
            return GetCommunicationWrapper().Get<SdlUserModel>(Methods.ApiFunctionPaths.Utils_GetUser + "?pUserID=" + pUserID);
        }

        public static int SavePosDelivery(PosDeliveryModel pDelivery, int pActiveUserID)
        {
            // Posts the delivery with the user ID in the query and returns the server's int.
            return GetCommunicationWrapper().Post<int>(Methods.ApiFunctionPaths.PosTab_SavePosDelivery + "?pActiveUserID=" + pActiveUserID, pDelivery);
        }

        public static SdlContactModel SaveContact(SdlContactModel pContact, int pActiveUserID, int pResID=-1)
        {
            // pResID defaults to -1 when the caller omits it and is sent as -1. The saved contact
            // returned is the server's copy.
            return GetCommunicationWrapper().Post<SdlContactModel>(Methods.ApiFunctionPaths.ContactsController_SaveContact + "?pResID=" + pResID + "&pActiveUserID=" + pActiveUserID, pContact);
        }

        public static bool IsLoggedOn(int pCurrentUserID, ShAppTypes pAppType)
        {
            // ShAppTypes is written by name through concatenation, as pTranType is in
            // LoadTransaction.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.Utils_IsLoggedOn + "?pCurrentUserID=" + pCurrentUserID + "&pAppType=" + pAppType);
        }

        public static bool LogIn(int pCurrentUserID, ShAppTypes pAppType)
        {
            // Same query as IsLoggedOn, on the LogIn path; the server's bool comes back.
            return GetCommunicationWrapper().Get<bool>(Methods.ApiFunctionPaths.Utils_LogIn + "?pCurrentUserID=" + pCurrentUserID + "&pAppType=" + pAppType);
        }

        public static VenueSuspendedStruct IsVenueSuspended()
        {
            // Returns the suspension status struct with no parameters.
            return GetCommunicationWrapper().Get<VenueSuspendedStruct>(Methods.ApiFunctionPaths.Utils_IsVenueSuspended);
        }

        public static SdlContactModel GuestExists(GuestExistsParams pParams)
        {
            // Posts the search parameters and returns the matching contact model the server sends.
            return GetCommunicationWrapper().Post<SdlContactModel>(Methods.ApiFunctionPaths.ContactsController_GuestExists, pParams);
        }

        public static int GetRealTimeRateNameID(int pAccountID)
        {
            // Returns the rate name ID for the account as an int.
            return GetCommunicationWrapper().Get<int>(Methods.ApiFunctionPaths.AccountsController_GetRealTimeRateNameID + "?pAccountID=" + pAccountID);
        }

        public static SdlAccountModel SaveAccount(SdlAccountModel pAccount, int pActiveUserID)
        {
            // The user ID goes in the query and the account is the body; the server's copy comes
            // back.
            return GetCommunicationWrapper().Post<SdlAccountModel>(Methods.ApiFunctionPaths.AccountsController_SaveAccount + "?pActiveUserID=" + pActiveUserID, pAccount);
        }

        public static List<sTransDispInfo> GetESDInvoicePDFLayoutTrans(ESDInvoiceTransPostStruct pData)
        {
            // Posts the invoice request and returns the display rows for the PDF layout.
            return GetCommunicationWrapper().Post<List<sTransDispInfo>>(Methods.ApiFunctionPaths.TransactionsController_GetESDInvoicePDFLayoutTrans, pData);
        }

        public static int GetFolioFromWebRef(string pWebRes)
        {
            // pWebRes is URL-encoded, and the folio number comes back as an int.
            return GetCommunicationWrapper().Get<int>(Methods.ApiFunctionPaths.ReservationsController_GetFolioFromWebRef + "?pWebRes=" + System.Web.HttpUtility.UrlEncode(pWebRes));
        }

        /// <summary>
        /// The five values are wrapped in an IsTempStorageParams and sent as the body, so none of
        /// them is in the query. Here the dates keep their full DateTime value rather than being
        /// cut to yyyy-MM-dd.
        /// </summary>
        public static bool IsTempStorage(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pProductID)
        {
            IsTempStorageParams lParams = new IsTempStorageParams(){DateArrival = pDateArrival,
                DateDeparture = pDateDeparture,
                StartTime = pStartTime,
                EndTime = pEndTime,
                ProductID = pProductID
            };
            return GetCommunicationWrapper().Post<bool>(Methods.ApiFunctionPaths.ReservationsController_IsTempStorage, lParams);
        }

        public static List<NBIntAvailability> GetNBIntAvailability()
        {
            // Reads the availability list with no parameters and returns it as deserialised.
            return GetCommunicationWrapper().Get<List<NBIntAvailability>>(Methods.ApiFunctionPaths.ReservationsController_GetNBIntAvailability);
        }
    }
}
