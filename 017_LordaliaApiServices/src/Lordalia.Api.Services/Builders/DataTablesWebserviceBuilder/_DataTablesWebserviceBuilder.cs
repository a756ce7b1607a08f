using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Resources;
using Infrastructure.Common.Structs;
// using Infrastructure.Common.Utilities.ExceptionGenerator; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Utilities.Iterators; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Utilities.TypeParsers; (no such namespace: nothing of it is used)
using TableSetup = Infrastructure.Common.Structs.TableSetupStruct; // the rows 018 LoadTableSetupList/DoDataTablesSetup return
using RestSharp;
using Lordalia.Api.Services.Communication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    public class DataTablesWebserviceBuilder
    {
        private readonly IMapper _mapper;
        private readonly ICommunicationWrapper _restClient;

        public DataTablesWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        /// <summary>
        /// Set Is Active on user selection
        /// </summary>
        /// <param name="pObject"></param>
        /// <returns></returns>
        public async Task<bool> SetIsActive(dynamic pObject)
        {
            return await _restClient.WebApiCall<bool>("SetIsActive", pObject, Method.Post);
        }

        /// <summary>
        /// Get list of Active and In-Active market categories
        /// </summary>
        /// <param name="pIsActive">
        /// bool flag to return Active or In-Active list/>
        /// </param>
        /// <returns>
        /// List of MarketCategories
        /// </returns>
        public async Task<List<SdlMarketCategoryModel>> GetMarketCategories(bool pIsActive)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlMarketCategoryModel>>
                    (string.Format("GetAllMarketCategories?pIsActive={0}", pIsActive));
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Loads list of Market Categories
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlMarketCategoryModel>> LoadAllMarketCategories()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlMarketCategoryModel>>("LoadAllMarketCategories");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get list of Reservation Text 3s
        /// </summary>
        /// <param name="pIsActive">
        /// bool flag to return Active or In-Active list/>
        /// </param>
        /// <returns>
        /// List of Reservation Text 3s
        /// </returns>
        public async Task<List<SdlReservationTextThreeModel>> GetReservationText3s(bool pIsActive)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlReservationTextThreeModel>>
                    (string.Format("GetAllReservationText3s?pIsActive={0}", pIsActive));
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Loads a list of Reservation Text 3s
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlReservationTextThreeModel>> LoadAllReservationText3s()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlReservationTextThreeModel>>("LoadAllReservationText3s");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get list of Active and In-Active reservation reasons
        /// </summary>
        /// <param name="pIsActive">
        /// bool flag to return Active or In-Active list/>
        /// </param>
        /// <returns>
        /// List of Reservation Reasons
        /// </returns>
        public async Task<List<SdlReservationReasonModel>> GetReservationReasons(bool pIsActive)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlReservationReasonModel>>
                    (string.Format("GetReservationReasons?pIsActive={0}", pIsActive));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads list of Reservation Reasons
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlReservationReasonModel>> LoadAllReservationReasons()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlReservationReasonModel>>("LoadAllReservationReasons");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load Reservation Type list
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlReservationTypeModel>> GetReservationTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlReservationTypeModel>>
                    ("GetReservationTypes");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get Reservation Types with History and IsActive list
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlReservationTypeModel>> GetReservationTypesWithHistoryAndIsActive()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlReservationTypeModel>>
                    ("GetReservationTypesWithHistoryAndIsActive");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads a list of POS Void Reason names
        /// </summary>
        /// <returns></returns>
        public async Task<List<string>> LoadAllPOSVoidReasonsNames()
        {
            try
            {
                return await _restClient.WebApiCall<List<string>>("LoadAllPOSVoidReasonsNames");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load reservation reason
        /// </summary>
        /// <param name="pReservationReasonID">
        /// int - Identifies the reservation reason the user selected
        /// </param>
        /// <returns>
        /// Reservation Reason object
        /// </returns>
        public async Task<SdlReservationReasonModel> LoadReservationReason(int pReservationReasonID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlReservationReasonModel>
                   (string.Format("LoadReservationReason?pReservationReasonID={0}",
                   Convert.ToInt32(pReservationReasonID)));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads a list of Reservation Statuses
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlReservationStatusModel>> GetReservationStatuses()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlReservationStatusModel>>("GetReservationStatuses");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads list of Product Statuses
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdhProductStatusModel>> LoadAllProductStatuses()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductStatusModel>>("LoadAllProductStatuses");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load Terminal list
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdhTerminalModel>> LoadAllTerminals()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhTerminalModel>>
                    ("LoadAllTerminals");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Check if terminals has a No RevenueCentre
        /// </summary>
        /// <param name="pReportType">
        /// Report Type
        /// </param>
        /// <param name="pReconID">
        /// Reconciliation ID
        /// </param>
        /// <returns></returns>
        public async Task<ResponseStruct> TerminalsHasRevenueCentre(ReportAccountingType pReportType, int pReconID)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>
                    (string.Format("TerminalsHasRevenueCentre?pReportType={0}&pReconID={1}", 
                    pReportType, pReconID));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load Terminal Printers
        /// </summary>
        /// <returns></returns>
        public async Task<List<string>> loadTerminalPrinters()
        {
            try
            {
                return await _restClient.WebApiCall<List<string>>("loadTerminalPrinters");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the POS Revenues (RevenueID, RevenueDesc)
        /// </summary>
        /// <returns></returns>
        public async Task<List<POSItem>> LoadPOSRevenues()
        {
            try
            {
                return await _restClient.WebApiCall<List<POSItem>>("LoadPOSRevenues");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Count Terminals In DB
        /// </summary>
        /// <param name="pTerminalID"></param>
        /// <returns></returns>
        public async Task<bool> CountTerminalsInDB(int pTerminalID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>
                    (string.Format("CountTerminalsInDB?pTerminalID={0}", pTerminalID));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Count Terminals Info In DB
        /// </summary>
        /// <param name="pPosTerminalID"></param>
        /// <param name="pTerminalName"></param>
        /// <param name="pTerminalNo"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> CountTerminalsInfoInDB(int pPosTerminalID, string pTerminalName, string pTerminalNo)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>("CountTerminalsInfoInDB?pPosTerminalID=" + pPosTerminalID.ToString()
                    + "&pTerminalName=" + pTerminalName
                    + "&pTerminalNo=" + pTerminalNo);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Loads list of Product Statuses
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdhProductStatusModel>> LoadAllProductStatuses1()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhProductStatusModel>>("LoadAllProductStatuses");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Save Productstatus
        /// </summary>
        /// <param name="pProductStatus"></param>
        /// <returns></returns>
        public async Task<SdhProductStatusModel> SaveProductStatus(SdhProductStatusModel pProductStatus)
        {
            try
            {
                return await _restClient.WebApiCall<SdhProductStatusModel>("SaveProductStatus", pProductStatus, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Save Terminal
        /// </summary>
        /// <param name="pTerminal"></param>
        /// <returns></returns>
        public async Task<SdhTerminalModel> SaveTerminal(SdhTerminalModel pTerminal)
        {
            try
            {
                return await _restClient.WebApiCall<SdhTerminalModel>("SaveTerminal", pTerminal, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load user list
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlUserModel>> LoadAllUsers()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlUserModel>>("LoadAllUsers");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load a list of Title Lookup -- TitleList is a list of NAMES
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlLookupElement>> GetLookupTitles()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlLookupElement>>("GetLookupTitles");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load a list of Title Lookup -- TitleList is a list of IDs
        /// </summary>
        /// <returns>Collection keyed by  TitleID </returns>
        public async Task<List<SdlLookupListModel>> GetLookupTitlesActive()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlLookupListModel>>("GetLookupTitlesActive");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads list of POS Revenue IDs
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlLookupListModel>> GetLookupPOSRevenueIDs()
        {
            return await _restClient.WebApiCall<List<SdlLookupListModel>>("GetLookupPOSRevenueIDs");
        }

        /// <summary>
        /// Loads a list of credit card types
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlLookupListModel>> GetLookupCCardTypes()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlLookupListModel>>("GetLookupCCardTypes");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load HTML Doc
        /// </summary>
        /// <param name="pHTMLDocID">
        /// HTMLDoc ID
        /// </param>
        /// <returns></returns>
        public async Task<SdhHTMLDocModel> LoadHTMLDoc(int pHTMLDocID)
        {
            try
            {
                return await _restClient.WebApiCall<SdhHTMLDocModel>
                        (string.Format("LoadHTMLDoc?pHTMLDocID={0}", Convert.ToInt32(pHTMLDocID)));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Update Custom Doc text from Dataviewer
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        public async Task<bool> UpdateCustomDocText(IUpdateDoc pData)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("UpdateCustomDocText", pData, Method.Post);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Get the decrypted report data
        /// </summary>
        /// <param name="pData"></param>
        /// <returns>The decrypted data</returns>
        public CustomDocsData GetDecryptedReportData(string pData)
        {
            if (!string.IsNullOrEmpty(pData) && pData.Length > 0)
            {
                try
                {
                    byte[] decodedBytes = Convert.FromBase64String(pData);
                    string decodedStr = Encoding.UTF8.GetString(decodedBytes);
                    String[] split = decodedStr.Split(Convert.ToChar("|"));
                    CustomDocsData ret = new CustomDocsData();
                    if (split.Length == 1)
                    {
                        ret = new CustomDocsData
                        {
                            CustomDocGUIDno = Guid.Parse(split[0].ToString())
                        };
                    }
                    else
                    {
                        ret.HTMLDocID = Convert.ToInt32(split[0]);
                        ret.ReservationID = Convert.ToInt32(split[1]);
                        ret.ContactID = Convert.ToInt32(split[2]);
                        ret.AccountID = Convert.ToInt32(split[3]);
                        ret.InvoiceID = Convert.ToInt32(split[4]);
                        ret.HTMLDocType = (HTMLDocType)Enum.Parse(typeof(HTMLDocType), split[5]);
                        ret.InvoiceType = string.IsNullOrEmpty(split[6]) ? InvoiceType.None : (InvoiceType)Enum.Parse(typeof(InvoiceType), split[6]);
                        ret.UseGroupPax = Convert.ToBoolean(split[7]);
                        ret.TranID = Convert.ToInt32(split[8]);
                        ret.StatementType = (StatementType)Enum.Parse(typeof(StatementType), split[10]);
                        long longDate;
                        if (long.TryParse(split[11], out longDate))
                        {
                            try
                            {
                                ret.EndDate = new DateTime(longDate);
                            }
                            catch { }
                        }
                        else
                        {
                            DateTime dt;
                            if (DateTime.TryParse(split[11], out dt))
                            {
                                ret.EndDate = dt;
                            }
                        }
                        ret.StatementFromRes = Convert.ToBoolean(split[12]);
                        ret.Email = Convert.ToBoolean(split[13]);
                        ret.CustomTranIDs = split[14];

                        if (long.TryParse(split[15], out longDate))
                        {
                            try
                            {
                                ret.StartDate = new DateTime(longDate);
                            }
                            catch { }
                        }
                        else
                        {
                            DateTime dt;
                            if (DateTime.TryParse(split[15], out dt))
                            {
                                ret.StartDate = dt;
                            }
                        }
                        ret.OrderNumber = split[16];

                        ret.QuoteID = Convert.ToInt32(split[17]);
                        Guid guidParse;
                        if (Guid.TryParse(split[18].ToString(), out guidParse))
                        {
                            ret.CustomDocGUIDno = guidParse;
                        }
                    }

                    return ret;
                }
                catch
                {
                    throw;
                }
            }
            else
            {
                return new CustomDocsData();
            }
        }

        /// <summary>
        /// Get Custom doc data from guid
        /// </summary>
        /// <param name="pCustomDocDataID"></param>
        /// <returns></returns>
        public async Task<CustomDocsData> GetCustomDocData(Guid pCustomDocDataID)
        {
            try
            {
                return await _restClient.WebApiCall<CustomDocsData>(string.Format("GetCustomDocData?pCustomDocDataID={0}", pCustomDocDataID));
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Save Custom doc data
        /// </summary>
        /// <param name="pData">CustomDocsData to be saved</param>
        /// <returns></returns>
        public async Task<List<Guid>> SaveCustomDocData(List<CustomDocsData> pData)
        {
            try
            {
                return await _restClient.WebApiCall<List<Guid>>("SaveCustomDocData", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load HTML docs data with replaced variables
        /// </summary>
        /// <param name="pCustomDocGUIDno"></param>
        /// <param name="pShowAccountInfo"></param>
        /// <returns></returns>
        public async Task<List<SdhHTMLDocModel>> LoadHTMLDocWithVariables(List<Guid> pCustomDocGUIDno,
            bool pShowAccountInfo)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhHTMLDocModel>>
                    (string.Format("LoadHTMLDocWithVariables?pShowAccountInfo={0}",
                    pShowAccountInfo), pCustomDocGUIDno, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves the html variables and replaces their placeholders with actual values.
        /// </summary>
        /// <param name="pHTMLDocID">Current HTML doc id in the form</param>
        /// <param name="pQuoteID"></param>
        /// <param name="pContactID">Current Contact ID</param>
        /// <param name="pAccountID">Current account id in the form</param>
        /// <param name="pInvoiceID"></param>
        /// <param name="pActiveUserID">Current active user's Person ID</param>
        /// <param name="pHTMLDocType">Current HTML doc type in the form</param>
        /// <param name="pInvoiceType"></param>
        /// <param name="pUseGroupPax"></param>
        /// <param name="pEmail"></param>
        /// <param name="pEnvironment"></param>
        /// <param name="pIsConf"></param>
        /// <returns>HTMLDoc Model with html values replaced</returns>
        public async Task<SdhHTMLDocModel> AddQuoteVariables(int pHTMLDocID, int pQuoteID, int pContactID,
            int pAccountID, int pInvoiceID, int pActiveUserID, HTMLDocType pHTMLDocType, InvoiceType pInvoiceType,
            bool pUseGroupPax, bool pEmail, Infrastructure.Common.Enums.Environment pEnvironment, bool pIsConf)
        {
            try
            {
                return await _restClient.WebApiCall<SdhHTMLDocModel>
                    (string.Format("AddQuoteVariables?pHTMLDocID={0}&pQuoteID={1}&pContactID={2}&pAccountID={3}" +
                    "&pInvoiceID={4}&pActiveUserID={5}&pHTMLDocType={6}&pInvoiceType={7}&pUseGroupPax={8}" +
                    "&pEmail={9}&pIsConf={10}", pHTMLDocID, pQuoteID, pContactID, pAccountID, pInvoiceID, 
                    pActiveUserID, pHTMLDocType, pInvoiceType, pUseGroupPax, pEmail, pIsConf));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load Html Documents filtered by active status
        /// </summary>
        /// <param name="pIsActive">Active status</param>
        /// <returns>List of HTML documents</returns>
        public async Task<List<SdhHTMLDocModel>> LoadHTMLDocs(bool pIsActive)
        {
            return await _restClient.WebApiCall<List<SdhHTMLDocModel>>
                (string.Format("LoadHTMLDocs?pIsActive={0}", pIsActive));
        }

        /// <summary>
        /// Load Html Documents in dataviewer page filtered by active status
        /// </summary>
        /// <param name="pIsActive">Active status</param>
        /// <returns>List of HTML documents</returns>
        public async Task<List<SdhHTMLDocModel>> LoadDocumentViewerList(bool pIsActive)
        {
            return await _restClient.WebApiCall<List<SdhHTMLDocModel>>
                (string.Format("LoadDocumentViewerList?pIsActive={0}", pIsActive));
        }

        /// <summary>
        /// Update Product status
        /// </summary>
        /// <param name="pProductID">
        /// int - Product ID being updated
        /// </param>
        /// <returns>
        /// bool - indicates if update was successful
        /// </returns>
        public async Task<bool> DoProductStatus(int pProductID, int pResStatus, int pPrevResStatusID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>(string.Format("DoProductStatus?pProductID={0}&pResStatus={1}" +
                    "&pPrevResStatusID={2}", Convert.ToInt32(pProductID), Convert.ToInt32(pResStatus), pPrevResStatusID));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the Document ID for the given Document Type
        /// </summary>
        /// <param name="pHTMLDocType">
        /// Document Type
        /// </param>
        /// <returns></returns>
        public async Task<int> GetHTMLDocID(HTMLDocType pHTMLDocType)
        {
            try
            {
                return await _restClient.WebApiCall<int>
                    (string.Format("GetHTMLDocID?pHTMLDocType={0}", pHTMLDocType));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Save venue documents in Docs Repository for the given reservation
        /// </summary>
        /// <param name="pHTMLDoc"></param>
        /// <returns></returns>
        public async Task<bool> SaveVenueDocuments(List<SdhHTMLDocModel> pHTMLDoc)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SaveVenueDocuments", pHTMLDoc, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Customer Save from Contact Screen
        /// </summary>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> ESDCustomerSave(int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>
                    (string.Format("ESDCustomerSave?pActiveUserID={0}", Convert.ToInt32(pActiveUserID)),
                    null, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Load Data Table list
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        public async Task<List<DataTableReturnDataStruct>> LoadDataTableList(DataTableListStruct pData)
        {
            try
            {
                return await _restClient.WebApiCall<List<DataTableReturnDataStruct>>("LoadDataTableList", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<bool> SaveHTMLDoc(SdhHTMLDocModel pHTMLDoc)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SaveHTMLDoc", pHTMLDoc, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Save last date field for a letter where the update field corresponds to *Date on the respective database table
        /// </summary>
        /// <param name="pContactID"></param>
        /// <param name="pReservationID"></param>
        /// <param name="pHTMLDocType"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pDocUpdateField"></param>
        /// <param name="pHTMLDoc"></param>
        /// <returns></returns>
        public async Task<bool> UpdateEmailedHTMLDocFields(int pContactID, int pReservationID, HTMLDocType pHTMLDocType,
            UpdateDocsFieldsEnums pDocUpdateField, int pActiveUserID, SdhHTMLDocModel pHTMLDoc)
        {
            try
            {
                return await _restClient.WebApiCall<bool>
                    (string.Format("UpdateEmailedHTMLDocFields?pContactID={0}&pReservationID={1}" +
                    "&pHTMLDocType={2}&pDocUpdateField={3}&pActiveUserID={4}",
                    Convert.ToInt32(pContactID), Convert.ToInt32(pReservationID), pHTMLDocType,
                    pDocUpdateField, Convert.ToInt32(pActiveUserID)), pHTMLDoc, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Add Correspondence log for reservation
        /// </summary>
        /// <param name="pLog"></param>
        /// <returns></returns>
        public async Task<bool> AddReservatonCorrespondenceLog(ReservationsCorrespondenceLogModel pLog)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AddReservatonCorrespondenceLog", pLog, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Get Correspondence log for reservation
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        public async Task<List<ReservationsCorrespondenceLogModel>> GetReservationCorrespondenceLogs(int pReservationID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ReservationsCorrespondenceLogModel>>
                    (string.Format("GetReservationCorrespondenceLogs?pReservationID={0}", pReservationID), Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Save a reservation reason
        /// </summary>
        /// <param name="pReservationReason">prepopulated Reservation Reason object</param>
        /// <returns>
        /// Reservation Reason saved to DB
        /// </returns>
        public async Task<SdlReservationReasonModel> SaveReservationReason(
            SdlReservationReasonModel pReservationReason)
        {
            try
            {
                return await _restClient.WebApiCall<SdlReservationReasonModel>
                    ("SaveReservationReason", pReservationReason, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads a list of countries
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlCountryModel>> GetCountries()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlCountryModel>>("GetCountries");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads Table Setup List
        /// </summary>
        /// <returns>
        ///  List of TableSetup to populate the cbo_FormDisplay1
        /// </returns>
        public async Task<List<TableSetup>> LoadTableSetupList(TableType pTableType, string pTableName,
            string pIDFieldName, string pDisplay1FieldName, string pDisplay2FieldName,
            string pFirstNameText, string pLastNameText, string pSelectedTab, string pWhereStr,
            bool pIsActive, int pColumns)
        {
            try
            {
                return await _restClient.WebApiCall<List<TableSetup>>
                (string.Format("LoadTableSetupList?pTableType={0}&pTableName={1}&pIDFieldName={2}&pDisplay1FieldName={3}" +
                "&pDisplay2FieldName={4}&pFirstNameText={5}&pLastNameText={6}&pSelectedTab={7}" +
                "&pWhereStr={8}&pIsActive={9}&pColumns={10}",
                pTableType, pTableName, pIDFieldName, pDisplay1FieldName, pDisplay2FieldName,
                pFirstNameText, pLastNameText, pSelectedTab, pWhereStr, pIsActive, pColumns));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Create an empty Product Status object
        /// </summary>
        /// <returns>Empty Product status object</returns>
        public async Task<SdhProductStatusModel> LoadProductStatus()
        {
            return await _restClient.WebApiCall<SdhProductStatusModel>("LoadProductStatus");
        }

        /// <summary>
        /// Save Datatable entry
        /// </summary>
        /// <param name="pTableType"></param>
        /// <param name="pSelectedOptionID"></param>
        /// <param name="pItemID"></param>
        /// <param name="pValueStr"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> SaveDataTableEntry(TableType pTableType, int pSelectedOptionID,
            int pItemID, string pValueStr)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>
                    (string.Format("SaveDataTableEntry?pTableType={0}" +
                "&pSelectedOptionID={1}&pItemID={2}&pValueStr={3}",
                pTableType, pSelectedOptionID, pItemID, WebUtility.UrlEncode(pValueStr)));
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Do datatables setup
        /// </summary>
        /// <param name="pTableType"></param>
        /// <param name="pSelectedOptionID"></param>
        /// <param name="pIsActive"></param>
        /// <param name="pColumns"></param>
        /// <param name="pFirstNameText"></param>
        /// <param name="pLastNameText"></param>
        /// <param name="pSecondaryOptionID"></param>
        /// <returns></returns>
        public async Task<List<TableSetup>> DoDataTablesSetup(TableType pTableType, int pSelectedOptionID,
            bool pIsActive, int pColumns, string pFirstNameText, string pLastNameText, int pSecondaryOptionID)
        {
            try
            {
                return await _restClient.WebApiCall<List<TableSetup>>
                (string.Format("DoDataTablesSetup?pTableType={0}" +
                "&pSelectedOptionID={1}&pIsActive={2}&pColumns={3}" +
                "&pFirstNameText={4}&pLastNameText={5}&pSecondaryOptionID={6}",
                pTableType, pSelectedOptionID, pIsActive, pColumns,
                pFirstNameText, pLastNameText, pSecondaryOptionID));
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Loads a list of UpgradeTypes or DowngradeTypes
        /// </summary>
        /// <param name="pType">
        /// Type to load either upgrade or downgrade
        /// </param>
        /// <param name="pIncludeDesc">
        /// Indicate to load types only with include description
        /// </param>
        /// <param name="pExcludeAllConf">
        /// Indicate to exclude all conference types when bringing list/>
        /// </param>
        /// <returns></returns>
        public async Task<List<TypeStruct>> LoadDataTableRoomTypes(typeType pType, bool pIncludeDesc, bool pExcludeAllConf)
        {
            try
            {
                return await _restClient.WebApiCall<List<TypeStruct>>
                    (string.Format("LoadDataTableRoomTypes?pType={0}&pIncludeDesc={1}" +
                    "&pExcludeAllConf={2}", pType, pIncludeDesc, pExcludeAllConf));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads a list of all Conference setup types
        /// </summary>
        /// <param name="pOrderByDisplaySeq">
        /// bool flag to ordering by display seq /> 
        /// </param>
        /// <returns></returns>
        public async Task<List<TypeStruct>> LoadDataTableConferenceSetupTypes(bool pOrderByDisplaySeq)
        {
            try
            {
                return await _restClient.WebApiCall<List<TypeStruct>>
                    (string.Format("LoadDataTableConferenceSetupTypes?pOrderByDisplaySeq={0}", pOrderByDisplaySeq));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get Conference combo items for Setup
        /// </summary>
        /// <returns>
        /// List of ComboStruct
        /// </returns>
        public async Task<List<ComboStruct>> LoadConferenceMenuItems()
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>("LoadConferenceMenuItems");
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Loads all the Conference Setup items for the given conference, product and reservation
        /// </summary>
        /// <param name="pConferenceID">
        /// int - the conference chosen in cboMenuItems
        /// </param>
        /// <param name="pProductID">
        /// int - the core product (selected in tab selector cbo) associated with the conference
        /// </param>
        /// <param name="pReservationID">
        /// int - the reservation associated with the conference
        /// </param>
        /// <returns></returns>
        public async Task<List<ConferenceSetupData>> LoadAllConferenceSetups(int pConferenceID, int pProductID, int pReservationID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ConferenceSetupData>>
                    (string.Format("LoadAllConferenceSetups?pConferenceID={0}&pProductID={1}" +
                    "&pReservationID={2}", pConferenceID, pProductID, pReservationID));
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// In the combox cell, Save the row that is selected in the RadGrid
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> SaveDataTableRow(SaveDataTableRowStruct pData)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>("SaveDataTableRow", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Check the data table for a duplicate value
        /// </summary>
        /// <param name="pTableType"></param>
        /// <param name="pSelectedOptionID"></param>
        /// <param name="pSecondarySelectedOptionID"></param>
        /// <param name="pItemID"></param>
        /// <param name="pValue"></param>
        /// <returns></returns>
        public async Task<string> CheckDataTableForDuplicates(TableType pTableType,
            int pSelectedOptionID, int pSecondarySelectedOptionID, int pItemID, string pValue)
        {
            try
            {
                return await _restClient.WebApiCall<string>
                    (string.Format("CheckDataTableForDuplicates?pTableType={0}" +
                    "&pSelectedOptionID={1}&pSecondarySelectedOptionID={2}&pItemID={3}&pValue={4}",
                    pTableType, pSelectedOptionID, pSecondarySelectedOptionID, pItemID, pValue));
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Delete row 
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> DeleteDataTableListRow(DeleteDataTableRowStruct pData)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>("DeleteDataTableListRow", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// delete the selected item
        /// </summary>
        /// <param name="pTableType"></param>
        /// <param name="pSelectedOptionID"></param>
        /// <param name="pRowItemID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pIsActive"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> DoDataTablesDelete(TableType pTableType, int pSelectedOptionID,
            int pRowItemID, int pActiveUserID, bool pIsActive)
        {
            try
            {
                return await _restClient.WebApiCall<ResponseStruct>
                    (string.Format("DoDataTablesDelete?pTableType={0}&pSelectedOptionID={1}" +
                    "&pRowItemID={2}&pActiveUserID={3}&pIsActive={4}", pTableType, Convert.ToInt32(pSelectedOptionID),
                    Convert.ToInt32(pRowItemID), Convert.ToInt32(pActiveUserID), pIsActive));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Create an empty Division object
        /// </summary>
        /// <returns></returns>
        public async Task<SdlDivisionModel> LoadDivision()
        {
            try
            {
                return await _restClient.WebApiCall<SdlDivisionModel>
                    ("LoadDivision");
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Create an empty Reservation Type object
        /// </summary>
        /// <returns>Empty Reservation Type Object</returns>
        public async Task<SdlReservationTypeModel> LoadNewReservationType()
        {
            try
            {
                return await _restClient.WebApiCall<SdlReservationTypeModel>
                    ("LoadReservationType");
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Create an empty Payment Type object
        /// </summary>
        /// <returns>Empty Payment Type Object</returns>
        public async Task<SdlPaymentTypeModel> LoadPaymentType()
        {
            try
            {
                return await _restClient.WebApiCall<SdlPaymentTypeModel>
                    ("LoadPaymentType");
            }
            catch (ApplicationException)
            {
                throw;
            }


        }

        /// <summary>
        /// Create an empty Meal Category object
        /// </summary>
        /// <returns>Empty Meal Category Object</returns>
        public async Task<SdlMealCategoryModel> LoadMealCategory()
        {
            try
            {
                return await _restClient.WebApiCall<SdlMealCategoryModel>
                    ("LoadMealCategory");
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// Loads a list of Meal Categories
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlMealCategoryModel>> LoadAllMealCategory()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlMealCategoryModel>>
                    ("LoadAllMealCategory");
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// Load Payment Device
        /// </summary>
        /// <param name="pPaymentDeviceID">
        /// The payment device configured for this PMS2WEB instance
        /// </param>
        /// <returns></returns>
        public async Task<SdlPaymentDevicesModel> LoadPaymentDevice(int pPaymentDeviceID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlPaymentDevicesModel>
                    (string.Format("LoadPaymentDevice?pPaymentDeviceID={0}",
                    pPaymentDeviceID));
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Save Payment Device
        /// </summary>
        /// <param name="pPaymentDevice"></param>
        /// <returns></returns>
        public async Task<SdlPaymentDevicesModel> SavePaymentDevice(SdlPaymentDevicesModel pPaymentDevice)
        {
            try
            {
                return await _restClient.WebApiCall<SdlPaymentDevicesModel>
                    ("SavePaymentDevice", pPaymentDevice, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// Gets all ProductDisplaySequences for joining to NamesList items.
        /// </summary>
        /// <returns>
        /// A list of ProductDisplaySequence objects
        /// </returns>
        public async Task<List<ProductDisplaySequence>> GetAllProductDisplaySequences()
        {
            try
            {
                return await _restClient.WebApiCall<List<ProductDisplaySequence>>
                    ("GetAllProductDisplaySequences");
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Save Payment Type
        /// </summary>
        /// <param name="pPayType">
        /// Payment Type object
        /// </param>
        /// <param name="pActiveUserID">
        /// int - The person_id of the active user
        /// </param>
        /// <returns></returns>
        public async Task<SdlPaymentTypeModel> SavePaymentType(SdlPaymentTypeModel pPayType, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlPaymentTypeModel>
                    (string.Format("SavePaymentType?pActiveUserID={0}", pActiveUserID), pPayType, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// Save Reservation Type
        /// </summary>
        /// <param name="pResType"></param>
        /// <returns></returns>
        public async Task<SdlReservationTypeModel> SaveReservationType(SdlReservationTypeModel pResType)
        {
            try
            {
                return await _restClient.WebApiCall<SdlReservationTypeModel>
                    ("SaveReservationType", pResType, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// Create an empty Reservation Reason object
        /// </summary>
        /// <returns></returns>
        public async Task<SdlReservationReasonModel> LoadNewReservationReason()
        {
            try
            {
                return await _restClient.WebApiCall<SdlReservationReasonModel>
                    ("LoadNewReservationReason");
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Create an empty Referral object
        /// </summary>
        /// <returns></returns>
        public async Task<SdlReferalModel> LoadNewReferral()
        {
            try
            {
                return await _restClient.WebApiCall<SdlReferalModel>
                    ("LoadNewReferral");
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Save a Referral Setup
        /// </summary>
        /// <param name="pReferal"></param>
        /// <returns></returns>
        public async Task<SdlReferalModel> SaveReferal(SdlReferalModel pReferal)
        {
            try
            {
                return await _restClient.WebApiCall<SdlReferalModel>
                    ("SaveReferal", pReferal, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// Save Expense Type
        /// </summary>
        /// <param name="pExpenseType"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<SdlExpenseTypeModel> SaveExpenseType(SdlExpenseTypeModel pExpenseType, int pActiveUserID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlExpenseTypeModel>
                    (string.Format("SaveExpenseType?pActiveUserID={0}", Convert.ToInt32(pActiveUserID)),
                    pExpenseType, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Check and save LevyInfo object
        /// </summary>
        /// <param name="pLevyInfo"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pTaxIDs"></param>
        /// <returns></returns>
        public async Task<int> SaveLevies(LevyInfo pLevyInfo, int pActiveUserID, string pTaxIDs)
        {
            try
            {
                return await _restClient.WebApiCall<int>
                    (string.Format("SaveLevies?pActiveUserID={0}&pTaxIDs={1}",
                    pActiveUserID, pTaxIDs), pLevyInfo, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// updates the SDL_Allocate table, and linked tables
        /// </summary>
        /// <param name="pRevenueCentre"></param>
        /// <param name="pAllocateID"></param>
        /// <returns></returns>
        public async Task<bool> SaveRevenueDetails(RevenueDetails pRevenueCentre, int pAllocateID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>
                    (string.Format("SaveRevenueDetails?pAllocateID={0}", pAllocateID), pRevenueCentre, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Imports a list of Room Revenue projections for a build up
        /// </summary>
        /// <param name="pRevenueList">
        /// List of shared structure RevenueStruct objects
        /// </param>
        /// <param name="pRevID">
        /// int - the id of the build up selected to add the projections to
        /// </param>
        /// <returns></returns>
        public async Task<bool> ImportRevenueProjections(List<RevenueStruct> pRevenueList, int pRevID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>
                    (string.Format("ImportRevenueProjections?pRevID={0}", pRevID), pRevenueList, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// Set the product display sequence
        /// </summary>
        /// <param name="pParam">
        /// List of MultiSelectSequenceModel - list of individual ids and new sequence order
        /// </param>
        /// <returns>
        /// bool - True if the updates have succeeded
        /// </returns>
        public async Task<bool> SetProductSequence(List<MultiSelectSequenceModel> pParam)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("SetProductSequence", pParam, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Check if Product Status in use or not
        /// </summary>
        /// <param name="pProductStatusID"></param>
        /// <returns></returns>
        public async Task<bool> MayDeactivateProductStatus(int pProductStatusID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>(
                    string.Format("MayDeactivateProductStatus?pProductStatusID={0}", Convert.ToInt32(pProductStatusID)));
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Save ReservationStatus
        /// </summary>
        /// <param name="pResStatus"></param>
        /// <returns></returns>
        public async Task<SdlReservationStatusModel> SaveReservationStatus(SdlReservationStatusModel pResStatus)
        {
            try
            {
                return await _restClient.WebApiCall<SdlReservationStatusModel>
                    ("SaveReservationStatus", pResStatus, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// load revenue
        /// </summary>
        /// <param name="pRevenueID"></param>
        /// <returns></returns>
        public async Task<RevenueDetails> GetRevenueDetails(int pRevenueID)
        {
            try
            {
                return await _restClient.WebApiCall<RevenueDetails>
                    (string.Format("GetRevenueDetails?pRevenueID={0}", pRevenueID));
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// Save Meal Category
        /// </summary>
        /// <param name="pMealCategory">
        /// Meal Category object
        /// </param>
        /// <returns>
        /// Meal Category saved to DB
        /// </returns>
        public async Task<SdlMealCategoryModel> SaveMealCategory(SdlMealCategoryModel pMealCategory)
        {
            try
            {
                return await _restClient.WebApiCall<SdlMealCategoryModel>
                    ("SaveMealCategory", pMealCategory, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Get information about online guest registration
        /// </summary>
        /// <returns></returns>
        public async Task<OnlineGuestRegistrationSetupModel> GetGuestRegistrationSetupInfo()
        {
            try
            {
                return await _restClient.WebApiCall<OnlineGuestRegistrationSetupModel>("GetGuestRegistrationSetupInfo");
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Saves information about the online guest registration
        /// </summary>
        /// <param name="pSetupInfo"></param>
        /// <returns></returns>
        public async Task<OnlineGuestRegistrationSetupModel> SaveGuestRegistrationSetupInfo(OnlineGuestRegistrationSetupModel pSetupInfo)
        {
            try
            {
                return await _restClient.WebApiCall<OnlineGuestRegistrationSetupModel>("SaveGuestRegistrationSetupInfo", pSetupInfo, Method.Post);
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Load Referral object
        /// </summary>
        /// <param name="pReferalID"></param>
        /// <returns></returns>
        public async Task<SdlReferalModel> LoadReferal(int pReferalID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlReferalModel>
                    (string.Format("LoadReferal?pReferalID={0}", pReferalID));
            }
            catch (ApplicationException)
            {
                throw;
            }

        }

        /// <summary>
        /// Removes designated docs from the bundles 
        /// </summary>
        /// <param name="pDocID">
        /// The HTMLDocid of the doc that will no longer be designated for bundle housing
        /// </param>
        /// <returns></returns>
        public async Task<bool> RemoveDesignatedDocFromBundles(int pDocID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>
                    (string.Format("RemoveDesignatedDocFromBundles?pDocID={0}", pDocID));
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads a list of room types without inlcuding Hourly Confrece types/> and optionally include ghost room type
        /// </summary>
        /// <param name="pInclGhostRoom">
        /// flag to optionally include ghost room type.
        /// </param>
        /// <returns>
        /// List of room types
        /// </returns>
        public async Task<List<TypeStruct>> LoadRoomTypesExclHourlyConf(bool pInclGhostRoom)
        {
            try
            {
                return await _restClient.WebApiCall<List<TypeStruct>>("LoadRoomTypesExclHourlyConf?pInclGhostRoom="
                    + pInclGhostRoom.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// convert HTML to PDF
        /// </summary>
        /// <param name="pHtmlDoc"></param>
        /// <returns></returns>
        public async Task<byte[]> ConvertHtmlToPDF(SdhHTMLDocModel pHtmlDoc)
        {
            try
            {
                var byteData = await _restClient.WebApiCall<byte[]>
                            ("ConvertHTMLDocumentToPDF", pHtmlDoc, Method.Post);

                if (byteData == null || byteData.Length == 0)
                {
                    throw new Exception("File not found");
                }
                return byteData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// delete From column
        /// </summary>
        /// <param name="pTableName"></param>
        /// <param name="pColumnName"></param>
        /// <param name="pDelID"></param>
        /// <returns></returns>
        public async Task<int> DeleteIDFromColumn(string pTableName, string pColumnName, int pDelID)
        {
            try
            {
                return await _restClient.WebApiCall<int>
                    (string.Format("DeleteIDFromColumn?pTableName={0}&pColumnName={1}&pDelID={2}",
                    pTableName, pColumnName, pDelID));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// change ID for a Column
        /// </summary>
        /// <param name="pTableName"></param>
        /// <param name="pColumnName"></param>
        /// <param name="pNewID"></param>
        /// <param name="pOldID"></param>
        /// <returns></returns>
        public async Task<int> ChangeIDForColumn(string pTableName, string pColumnName, int pNewID, int pOldID)
        {
            try
            {
                return await _restClient.WebApiCall<int>
                    (string.Format("ChangeIDForColumn?pTableName={0}&pColumnName={1}&pNewID={2}&pOldID={3}",
                    pTableName, pColumnName, pNewID, pOldID));
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Get Data for MergeContact Screen
        /// </summary>
        /// <param name="pDefaultContactID">
        /// Contact ID that will remain in the Merge
        /// </param>
        /// <returns></returns>
        public async Task<List<MergeContactsData>> GetMergeContactsData(int pDefaultContactID)
        {
            try
            {
                return await _restClient.WebApiCall<List<MergeContactsData>>
                    (string.Format("GetMergeContactsData?pDefaultContactID={0}", pDefaultContactID));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Set a POS terminal as inactive
        /// </summary>
        /// <param name="pTerminalID"></param>
        /// <returns></returns>
        public async Task<bool> SetPosTerminalInActive(int pTerminalID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>
                    (string.Format("SetPosTerminalInActive?pTerminalID={0}", pTerminalID));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get Data for PosTerminals Screen
        /// </summary>
        /// <returns></returns>
        public async Task<List<POSTerminalsData>> GetPOSTerminalsData()
        {
            try
            {
                return await _restClient.WebApiCall<List<POSTerminalsData>>("GetPOSTerminalsData");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieve and combine DB ID and display values into a single value for use in combo lists.
        /// </summary>
        /// <param name="pLuIDField">
        /// Name of database table column to retrieve the id.
        /// </param>
        /// <param name="pLuDisplayField">
        /// Name of database table column(s) to use as display value.
        /// </param>
        /// <param name="pLuTable">
        /// Name of database table to pull from.
        /// </param>
        /// <param name="pLuFilter">
        /// Additional filter criteria in sql format to limit results.
        /// </param>
        /// <returns>
        /// PMS2Lookup object table with 'display' and 'id' columns.  Not suited for comboboxes with multi-level order-by.
        /// </returns>
        public async Task<System.Data.DataTable> GetHashedComboData(string pLuIDField, string pLuDisplayField, string pLuTable, string pLuFilter)
        {
            try
            {
                return await _restClient.WebApiCall<System.Data.DataTable>
                    (string.Format("GetHashedComboData?pLuIDField={0}&pLuDisplayField={1}&pLuTable={2}&pLuFilter={3}",
                    pLuIDField, pLuDisplayField, pLuTable, pLuFilter));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks if a reason is being referenced else where.
        /// </summary>
        /// <param name="pTableName">
        /// Name of table to draw reasons from.
        /// </param>
        /// <param name="pFieldName">
        /// Name of field to draw reasons from.
        /// </param>
        /// <param name="pReason">
        /// Reason to verify
        /// </param>
        /// <returns>
        /// True if SQL has Reason in the specified table
        /// </returns>
        public async Task<bool> CheckReasonExists(string pTableName, string pFieldName, string pReason)
        {
            try
            {
                return await _restClient.WebApiCall<bool>(
                    string.Format("CheckReasonExists?pTableName={0}&pFieldName={1}&pReason={2}",
                    pTableName, pFieldName, pReason));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks if the combination of device id, device name, and provider
        /// are represented in the SQL table to avoid duplication of device
        /// configurations.
        /// </summary>
        /// <param name="pID">
        /// Device ID to check on.
        /// </param>
        /// <param name="pName">
        /// Device Name to check on.
        /// </param>
        /// <param name="pProvider">
        /// Payment Provider to check on.
        /// </param>
        /// <returns>
        /// Result of the check as returned by the service.
        /// </returns>
        public async Task<string> CheckDeviceDetailExists(string pID, string pName, int pProvider)
        {
            try
            {
                return await _restClient.WebApiCall<string>(
                    string.Format("CheckDeviceDetailExists?pID={0}&pName={1}&pProvider={2}",
                    pID, pName, pProvider));
            }
            catch (ApplicationException)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks if the Bundle ID being emailed exists in the available bundles
        /// for that reservation. Supports emailing multiple bundles. It joins
        /// HouseBundleMaster to SdhHTMLDoc by the ID; Guests are grouped by the AccountID
        /// </summary>
        /// <param name="pBundleIDs">
        /// List of PDFHTMLDoc containing: ID of main HTML document to email (will be a house bundle).
        /// and all of the associated ActualIDs of PDFs to attach to the main email. May be more than one.
        /// </param>
        /// <param name="pResID">
        /// Reservation ID to limit the search to so that IDs being emailed are only against
        /// which ever bundle was selected in the UI
        /// </param>
        /// <param name="pContactID">
        /// ContactID of contact to email for given reservation
        /// </param>
        /// <param name="pAccountID">
        /// AccountId of contact (taken together with any bundle w/HasDisclaimer==true) that will
        /// need a disclaimer.  Used for single guest reservations that emailing to their
        /// account address.
        /// </param>
        /// <returns>
        /// Bundle and invoice data for the email
        /// </returns>
        public async Task<EmailBundleInvoiceData> CheckBundleIDs(List<PDFHTMLDoc> pBundleIDs, int pResID,
            int pContactID, int pAccountID)
        {
            try
            {
                var data = await _restClient.WebApiCall<EmailBundleInvoiceData>("CheckBundleIDs?pResID="
                        + pResID + "&pContactID=" + pContactID + "&pAccountID=" + pAccountID,
                        pBundleIDs, Method.Post);

                return data;
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
