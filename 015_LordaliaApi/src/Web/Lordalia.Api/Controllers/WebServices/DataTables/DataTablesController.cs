/*
 * Exposes HTTP endpoints under "dataTables" for lookup lists, setup tables, POS terminals, HTML
 * documents and related venue records, and hands each one to a DataTablesWebserviceBuilder. For
 * each request, getWebService looks up the database configuration of the session's venue, takes
 * the ApiPath of the first entry, gets a communication wrapper from the injected factory delegate,
 * and wraps it in a new builder. Nothing built this way is kept between calls, so every action
 * works against a fresh builder for the current venue. Actions return what the builder yields
 * without changing it, so result shapes and errors come from the builder and the remote API. Every
 * action except GetDecryptedReportData carries LordaliaAuthorize. That action is anonymous and
 * takes its venue from the query instead of the session.
 */
using System.Net.Http;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using Lordalia.Api.Attributes;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using Lordalia.Domain.Interfaces;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using AutoMapper;
using System;
using Microsoft.AspNetCore.Authorization;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Builders;
using System.Data;
using Lordalia.Api.Services.Interfaces;
using TableSetup = Infrastructure.Common.Structs.TableSetupStruct; // the rows 018 LoadTableSetupList/DoDataTablesSetup return, as the 017 builder names them

namespace Lordalia.Api.Controllers.WebServices.DataTables
{
    /// <summary>
    /// Each action's Route is appended to this prefix, for example
    /// "dataTables/getMarketCategories". Because of ApiController, complex parameters bind from the
    /// request body and simple ones (ints, bools, strings, enums) from the query string.
    /// </summary>
    [Route("dataTables")]
    [ApiController]
    public class DataTablesController : _BaseController
    {
        /// <summary>
        /// AutoMapper instance handed to every builder this controller creates, so the builder can
        /// map between remote and local models.
        /// </summary>
        private IMapper _mapper;
        /// <summary>
        /// Factory delegate that takes the HTTP client factory, an API base path and a venue ID and
        /// returns a communication wrapper. It is invoked once per builder, never cached.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        /// <summary>
        /// Passed into every _restClientFactory call so wrappers get their HttpClient from the
        /// shared factory rather than creating one themselves.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Data access used only to build a DatabaseConfigManagerBuilder, which resolves the remote
        /// API URLs of a venue.
        /// </summary>
        private IDataFactory _context;

        /// <summary>
        /// All four dependencies come from dependency injection and are stored unchanged. The
        /// constructor makes no calls, so a bad configuration only shows up when an action runs.
        /// </summary>
        public DataTablesController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Builds a builder for the venue in Session.SessionLordaliaVenueID. Every authorized
        /// action calls this exactly once, so a request resolves the venue configuration and
        /// creates one wrapper.
        /// </summary>
        private DataTablesWebserviceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder dbConfigManager;
            dbConfigManager = new DatabaseConfigManagerBuilder(_context);
            // GetUrls returns a list and only element [0] is used, so the first configuration wins
            // when a venue has several. An empty list makes the indexer throw
            // ArgumentOutOfRangeException, which leaves the action unhandled.
            var dbConfig = dbConfigManager.GetUrls(Session.SessionLordaliaVenueID)[0];

            // The same venue ID used for the lookup goes to the factory together with the resolved
            // ApiPath, so the wrapper and the configuration always refer to one venue.
            var c = _restClientFactory.Invoke(_httpClientFactory, dbConfig.ApiPath, Session.SessionLordaliaVenueID);

            // The builder gets the controller's mapper and the new wrapper, and the controller
            // keeps no reference to it after the action returns.
            return new DataTablesWebserviceBuilder(_mapper, c);
        }

        /// <summary>
        /// pIsActive is read from the query string. If it is absent, binding gives false, so a
        /// request without it asks for the inactive set rather than all rows.
        /// </summary>
        [Route("getMarketCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlMarketCategoryModel>> GetMarketCategories(bool pIsActive)
        {
            var marketCategory = await getWebService().GetMarketCategories(pIsActive);
            return marketCategory;
        }

        /// <summary>
        /// Takes no flag, unlike getMarketCategories, and forwards to a separate builder method.
        /// </summary>
        [Route("LoadAllMarketCategories")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlMarketCategoryModel>> LoadAllMarketCategories()
        {
            var marketCategory = await getWebService().LoadAllMarketCategories();
            return marketCategory;
        }

        /// <summary>
        /// Same active-flag pattern as getMarketCategories, for reservation text three entries.
        /// </summary>
        [Route("getReservationText3s")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlReservationTextThreeModel>> GetReservationText3s(bool pIsActive)
        {
            var reservationText3 = await getWebService().GetReservationText3s(pIsActive);
            return reservationText3;
        }

        [Route("LoadAllReservationText3s")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlReservationTextThreeModel>> LoadAllReservationText3s()
        {
            var reservationText3 = await getWebService().LoadAllReservationText3s();
            return reservationText3;
        }

        /// <summary>
        /// The bool filter follows the same binding rule: a missing value is false.
        /// </summary>
        [Route("getReservationReasons")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlReservationReasonModel>> GetReservationReasons(bool pIsActive)
        {
            var reservationReason = await getWebService().GetReservationReasons(pIsActive);
            return reservationReason;
        }

        [Route("LoadAllReservationReasons")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlReservationReasonModel>> LoadAllReservationReasons()
        {
            var reservationReason = await getWebService().LoadAllReservationReasons();
            return reservationReason;
        }

        /// <summary>
        /// Forwards to a builder method with no filter. The WithHistoryAndIsActive variant below is
        /// a separate remote call.
        /// </summary>
        [Route("getReservationTypes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlReservationTypeModel>> GetReservationTypes()
        {
            var resTypes = await getWebService().GetReservationTypes();
            return resTypes;
        }

        [Route("getReservationTypesWithHistoryAndIsActive")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlReservationTypeModel>> GetReservationTypesWithHistoryAndIsActive()
        {
            var resTypes = await getWebService().GetReservationTypesWithHistoryAndIsActive();
            return resTypes;
        }


        /// <summary>
        /// Returns plain names rather than models, so callers get strings only.
        /// </summary>
        [Route("LoadAllPOSVoidReasonsNames")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<string>> LoadAllPOSVoidReasonsNames()
        {
            var voidReasons = await getWebService().LoadAllPOSVoidReasonsNames();
            return voidReasons;
        }

        /// <summary>
        /// pReservationReasonID comes from the query. A missing value binds to 0 and is passed on
        /// unchanged.
        /// </summary>
        [Route("LoadReservationReason")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlReservationReasonModel> LoadReservationReason(int pReservationReasonID)
        {
            var reservationReason = await getWebService().LoadReservationReason(pReservationReasonID);
            return reservationReason;
        }

        [Route("getReservationStatuses")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlReservationStatusModel>> GetReservationStatuses()
        {
            var reservationStatus = await getWebService().GetReservationStatuses();
            return reservationStatus;
        }

        /// <summary>
        /// The public route is "GetProductStatuses" while the method is LoadAllProductStatuses.
        /// Clients must call the route string.
        /// </summary>
        [Route("GetProductStatuses")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductStatusModel>> LoadAllProductStatuses()
        {
            var productStatus = await getWebService().LoadAllProductStatuses();
            return productStatus;
        }

        [Route("LoadAllTerminals")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhTerminalModel>> LoadAllTerminals()
        {
            var terminals = await getWebService().LoadAllTerminals();
            return terminals;
        }

        /// <summary>
        /// The ReportAccountingType enum binds from the query, by name or by numeric value, and is
        /// forwarded with the recon ID.
        /// </summary>
        [Route("TerminalsHasRevenueCentre")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> TerminalsHasRevenueCentre(ReportAccountingType pReportType, int pReconID)
        {
            var result = await getWebService().TerminalsHasRevenueCentre(pReportType, pReconID);
            return result;
        }

        /// <summary>
        /// The route and method keep the lowercase name that the builder method also uses.
        /// </summary>
        [Route("loadTerminalPrinters")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<string>> loadTerminalPrinters()
        {
            var result = await getWebService().loadTerminalPrinters();
            return result;
        }

        [Route("LoadPOSRevenues")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<POSItem>> LoadPOSRevenues()
        {
            var result = await getWebService().LoadPOSRevenues();
            return result;
        }

        /// <summary>
        /// Returns the builder's bool for the given terminal ID. The controller does no counting
        /// itself.
        /// </summary>
        [Route("CountTerminalsInDB")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CountTerminalsInDB(int pTerminalID)
        {
            var result = await getWebService().CountTerminalsInDB(pTerminalID);
            return result;
        }

        /// <summary>
        /// Forwards the POS terminal ID, name and number together, so the builder can check them as
        /// one set and answer with a ResponseStruct.
        /// </summary>
        [Route("CountTerminalsInfoInDB")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> CountTerminalsInfoInDB(int pPosTerminalID, string pTerminalName, string pTerminalNo)
        {
            var result = await getWebService().CountTerminalsInfoInDB(pPosTerminalID, pTerminalName, pTerminalNo);
            return result;
        }

        /// <summary>
        /// A separate route and builder method from GetProductStatuses, and both return the same
        /// model type.
        /// </summary>
        [Route("LoadAllProductStatuses1")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhProductStatusModel>> LoadAllProductStatuses1()
        {
            var productStatus = await getWebService().LoadAllProductStatuses1();
            return productStatus;
        }

        /// <summary>
        /// Although mapped to GET, this passes a product ID with new and previous status IDs to the
        /// builder and returns its bool result.
        /// </summary>
        [Route("DoProductStatus")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DoProductStatus(int pProductID, int pResStatus, int pPrevResStatusID)
        {
            var result = await getWebService().DoProductStatus(pProductID, pResStatus, pPrevResStatusID);
            return result;
        }

        /// <summary>
        /// Declared as IList while most list actions here use List, matching what the builder
        /// returns.
        /// </summary>
        [Route("LoadAllUsers")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<SdlUserModel>> LoadAllUsers()
        {
            var users = await getWebService().LoadAllUsers();
            return users;
        }

        /// <summary>
        /// Returns SdlLookupElement items, whereas GetLookupTitlesActive below returns
        /// SdlLookupListModel. The two are not interchangeable for clients.
        /// </summary>
        [Route("GetLookupTitles")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlLookupElement>> GetLookupTitles()
        {
            var titles = await getWebService().GetLookupTitles();
            return titles;
        }

        [Route("GetLookupTitlesActive")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlLookupListModel>> GetLookupTitlesActive()
        {
            var titles = await getWebService().GetLookupTitlesActive();
            return titles;
        }

        /// <summary>
        /// Like the title and card-type lookups, this returns SdlLookupListModel entries from its
        /// own builder method.
        /// </summary>
        [Route("GetLookupPOSRevenueIDs")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlLookupListModel>> GetLookupPOSRevenueIDs()
        {
            var revIds = await getWebService().GetLookupPOSRevenueIDs();
            return revIds;
        }

        [Route("GetLookupCCardTypes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlLookupListModel>> GetLookupCCardTypes()
        {
            var ccardTypes = await getWebService().GetLookupCCardTypes();
            return ccardTypes;
        }

        /// <summary>
        /// Loads a single HTML document by numeric ID, unlike the GUID-based
        /// LoadHTMLDocWithVariables.
        /// </summary>
        [Route("LoadHTMLDoc")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhHTMLDocModel> LoadHTMLDoc(int pHTMLDocID)
        {
            var htmlDocModel = await getWebService().LoadHTMLDoc(pHTMLDocID);
            return htmlDocModel;
        }

        /// <summary>
        /// The body is bound to the IUpdateDoc parameter and passed to the builder unchanged.
        /// </summary>
        [Route("UpdateCustomDocText")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> UpdateCustomDocText(IUpdateDoc pData)
        {
            var result = await getWebService().UpdateCustomDocText(pData);
            return result;
        }

        /// <summary>
        /// AllowAnonymous lets this run without the LordaliaAuthorize check and without session
        /// context, so the venue has to arrive as pVenueID instead of coming from Session.
        /// </summary>
        [Route("GetDecryptedReportData")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<SdhHTMLDocModel> GetDecryptedReportData(string pData, int pVenueID)
        {
            try
            {
                // Repeats getWebService's configuration lookup for an explicit venue, adding null,
                // empty and missing-path checks.
                IDatabaseConfigManagerBuilder dbConfigManager;
                dbConfigManager = new DatabaseConfigManagerBuilder(_context);
                var dbResConfigList = dbConfigManager.GetUrls(pVenueID);
                // A null or empty configuration list ends the action with a null result, which
                // ASP.NET Core by default sends as 204 No Content.
                if (dbResConfigList is null || dbResConfigList.Count <= 0)
                    return null;

                var dbResConfig = dbResConfigList[0];

                // An empty ApiPath skips the whole block and reaches the null return at the end of
                // the method.
                if (!string.IsNullOrEmpty(dbResConfig.ApiPath))
                {
                    // The wrapper is created for the caller-supplied venue, not the session venue.
                    var r = _restClientFactory.Invoke(_httpClientFactory, dbResConfig.ApiPath, pVenueID);
                    var dt = new DataTablesWebserviceBuilder(_mapper, r);

                    // The builder's GetDecryptedReportData is called without await and returns the
                    // CustomDocsData decoded from pData.
                    var customDocData = dt.GetDecryptedReportData(pData);
                    // The assignment happens before the branch, so the value reaches the remote
                    // side only through the save below. The else branch sends the GUID alone.
                    customDocData.ActiveUserID = -1; //This just indicate that this request is done by web client, a valid user
                    Guid vCustomDocData;
                    // An empty GUID means the decoded data has no stored record yet. It is saved
                    // first so that a GUID exists to load the document by.
                    if (customDocData.CustomDocGUIDno == Guid.Empty)
                    {
                        // Wraps the item in a one-element list, blocks on the save with .Result,
                        // and takes element [0], the GUID of that single item. For example, saving
                        // [data] returning [g] gives g.
                        vCustomDocData = dt.SaveCustomDocData(new List<CustomDocsData> { customDocData }).Result[0];
                        // A new wrapper and builder are requested for the load instead of reusing
                        // dt from the save.
                        r = _restClientFactory.Invoke(_httpClientFactory, dbResConfig.ApiPath, pVenueID);
                        dt = new DataTablesWebserviceBuilder(_mapper, r);
                        // false is passed for pShowAccountInfo on both paths of this anonymous
                        // action.
                        var data = await dt.LoadHTMLDocWithVariables(new List<Guid> { vCustomDocData }, false);
                        // One GUID was requested, so the first element of the result is returned
                        // as the document.
                        return data[0];
                    }
                    else
                    {
                        // An existing GUID is loaded directly, with no save.
                        var data = await dt.LoadHTMLDocWithVariables(new List<Guid> { customDocData.CustomDocGUIDno }, false);
                        return data[0];
                    }
                }
            }
            catch { throw; }
            // Reached only when ApiPath is null or empty.
            return null;
        }

        /// <summary>
        /// The GUID comes from the query string and must parse as a Guid. The stored data is
        /// returned without rendering.
        /// </summary>
        [Route("GetCustomDocData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<CustomDocsData> GetCustomDocData(Guid pCustomDocDataID)
        {
            var customDocData = await getWebService().GetCustomDocData(pCustomDocDataID);
            return customDocData;
        }

        /// <summary>
        /// The GUID list binds from the JSON body and pShowAccountInfo from the query. The result
        /// is a list of rendered documents.
        /// </summary>
        [Route("LoadHTMLDocWithVariables")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<SdhHTMLDocModel>> LoadHTMLDocWithVariables(List<Guid> pCustomDocGUIDno, bool pShowAccountInfo)
        {
            var htmlDocModel = await getWebService().LoadHTMLDocWithVariables(pCustomDocGUIDno, pShowAccountInfo);
            return htmlDocModel;
        }

        /// <summary>
        /// pEnvironment is written as Infrastructure.Common.Enums.Environment because the System
        /// namespace is also imported and System.Environment would conflict. All twelve values bind
        /// from the query string.
        /// </summary>
        [Route("AddQuoteVariables")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhHTMLDocModel> AddQuoteVariables(int pHTMLDocID, int pQuoteID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID, HTMLDocType pHTMLDocType, InvoiceType pInvoiceType, bool pUseGroupPax, bool pEmail, Infrastructure.Common.Enums.Environment pEnvironment, bool pIsConf)
        {
            var htmlDocModel = await getWebService().AddQuoteVariables(pHTMLDocID, pQuoteID, pContactID, pAccountID, pInvoiceID, pActiveUserID, pHTMLDocType, pInvoiceType, pUseGroupPax, pEmail, pEnvironment, pIsConf);
            return htmlDocModel;
        }

        /// <summary>
        /// Both LoadHTMLDocs and LoadDocumentViewerList take the same active flag but call
        /// different builder methods.
        /// </summary>
        [Route("LoadHTMLDocs")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhHTMLDocModel>> LoadHTMLDocs(bool pIsActive)
        {
            var htmlDocModels = await getWebService().LoadHTMLDocs(pIsActive);
            return htmlDocModels;
        }

        [Route("LoadDocumentViewerList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdhHTMLDocModel>> LoadDocumentViewerList(bool pIsActive)
        {
            var htmlDocModels = await getWebService().LoadDocumentViewerList(pIsActive);
            return htmlDocModels;
        }

        /// <summary>
        /// Resolves a document ID from an HTMLDocType enum value supplied in the query.
        /// </summary>
        [Route("GetHTMLDocID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> GetHTMLDocID(HTMLDocType pHTMLDocType)
        {
            var htmlDocId = await getWebService().GetHTMLDocID(pHTMLDocType);
            return htmlDocId;
        }

        /// <summary>
        /// Returns the correspondence log for one reservation ID, and
        /// AddReservatonCorrespondenceLog further down adds entries to it.
        /// </summary>
        [Route("GetReservationCorrespondenceLogs")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ReservationsCorrespondenceLogModel>> GetReservationCorrespondenceLogs(int pReservationID)
        {
            var logs = await getWebService().GetReservationCorrespondenceLogs(pReservationID);
            return logs;
        }

        [Route("GetCountries")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlCountryModel>> GetCountries()
        {
            var countries = await getWebService().GetCountries();
            return countries;
        }

        /// <summary>
        /// The eleven query values, including the table and field names and pWhereStr, are
        /// forwarded unchanged to the builder, which builds the setup list from them.
        /// </summary>
        [Route("LoadTableSetupList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TableSetup>> LoadTableSetupList(TableType pTableType, string pTableName, string pIDFieldName, string pDisplay1FieldName,
            string pDisplay2FieldName, string pFirstNameText, string pLastNameText, string pSelectedTab, string pWhereStr, bool pIsActive, int pColumns)
        {
            var data = await getWebService().LoadTableSetupList(pTableType, pTableName, pIDFieldName, pDisplay1FieldName, pDisplay2FieldName,
                pFirstNameText, pLastNameText, pSelectedTab, pWhereStr, pIsActive, pColumns);
            return data;
        }

        /// <summary>
        /// The DeleteDataTableRowStruct binds from the JSON body. The builder's ResponseStruct is
        /// returned as-is.
        /// </summary>
        [Route("DeleteDataTableListRow")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> DeleteDataTableListRow(DeleteDataTableRowStruct pData)
        {
            var deleteResp = await getWebService().DeleteDataTableListRow(pData);
            return deleteResp;
        }

        /// <summary>
        /// Takes the row structure from the body and forwards it, as DeleteDataTableListRow does.
        /// </summary>
        [Route("SaveDataTableRow")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> SaveDataTableRow(SaveDataTableRowStruct pData)
        {
            var response = await getWebService().SaveDataTableRow(pData);
            return response;
        }

        /// <summary>
        /// Returns the builder's string answer for the table type, option IDs, item ID and
        /// candidate value.
        /// </summary>
        [Route("CheckDataTableForDuplicates")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> CheckDataTableForDuplicates(TableType pTableType, int pSelectedOptionID, int pSecondarySelectedOptionID, int pItemID, string pValue)
        {
            var res = await getWebService().CheckDataTableForDuplicates(pTableType, pSelectedOptionID, pSecondarySelectedOptionID, pItemID, pValue);
            return res;
        }

        /// <summary>
        /// Mapped to GET, yet forwards delete parameters including the acting user ID taken from
        /// the query.
        /// </summary>
        [Route("DoDataTablesDelete")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> DoDataTablesDelete(TableType pTableType, int pSelectedOptionID, int pRowItemID, int pActiveUserID, bool pIsActive)
        {
            var result = await getWebService().DoDataTablesDelete(pTableType, pSelectedOptionID, pRowItemID, pActiveUserID, pIsActive);
            return result;
        }

        /// <summary>
        /// Returns the same TableSetup rows as LoadTableSetupList, but chosen by option IDs and
        /// column count rather than by table and field names.
        /// </summary>
        [Route("DoDataTablesSetup")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TableSetup>> DoDataTablesSetup(TableType pTableType, int pSelectedOptionID, bool pIsActive, int pColumns, string pFirstNameText, string pLastNameText, int pSecondaryOptionID)
        {
            var data = await getWebService().DoDataTablesSetup(pTableType, pSelectedOptionID, pIsActive, pColumns, pFirstNameText, pLastNameText, pSecondaryOptionID);
            return data;
        }

        /// <summary>
        /// typeType is an enum bound from the query. The two bools pick description inclusion and
        /// exclusion of all-conference entries in the builder.
        /// </summary>
        [Route("LoadDataTableRoomTypes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TypeStruct>> LoadDataTableRoomTypes(typeType pType, bool pIncludeDesc, bool pExcludeAllConf)
        {
            var types = await getWebService().LoadDataTableRoomTypes(pType, pIncludeDesc, pExcludeAllConf);
            return types;
        }

        /// <summary>
        /// pOrderByDisplaySeq is forwarded to let the builder decide the order of the setup types.
        /// </summary>
        [Route("LoadDataTableConferenceSetupTypes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TypeStruct>> LoadDataTableConferenceSetupTypes(bool pOrderByDisplaySeq)
        {
            var setupList = await getWebService().LoadDataTableConferenceSetupTypes(pOrderByDisplaySeq);
            return setupList;
        }

        [Route("LoadConferenceMenuItems")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ComboStruct>> LoadConferenceMenuItems()
        {
            var res = await getWebService().LoadConferenceMenuItems();
            return res;
        }

        /// <summary>
        /// Three IDs from the query are forwarded together, and an omitted one binds to 0.
        /// </summary>
        [Route("LoadAllConferenceSetups")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ConferenceSetupData>> LoadAllConferenceSetups(int pConferenceID, int pProductID, int pReservationID)
        {
            var data = await getWebService().LoadAllConferenceSetups(pConferenceID, pProductID, pReservationID);
            return data;
        }

        /// <summary>
        /// Although this is a save, it uses GET, so pValueStr travels in the query string.
        /// </summary>
        [Route("SaveDataTableEntry")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> SaveDataTableEntry(TableType pTableType, int pSelectedOptionID, int pItemID, string pValueStr)
        {
            var res = await getWebService().SaveDataTableEntry(pTableType, pSelectedOptionID, pItemID, pValueStr);
            return res;
        }

        /// <summary>
        /// LoadProductStatus, LoadNewReservationType, LoadPaymentType and LoadMealCategory take no
        /// ID and return a single model each from the builder.
        /// </summary>
        [Route("LoadProductStatus")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdhProductStatusModel> LoadProductStatus()
        {
            var productStatus = await getWebService().LoadProductStatus();
            return productStatus;
        }

        [Route("LoadNewReservationType")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlReservationTypeModel> LoadNewReservationType()
        {
            var resType = await getWebService().LoadNewReservationType();
            return resType;
        }

        [Route("LoadPaymentType")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlPaymentTypeModel> LoadPaymentType()
        {
            var paymentType = await getWebService().LoadPaymentType();
            return paymentType;
        }

        [Route("LoadMealCategory")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlMealCategoryModel> LoadMealCategory()
        {
            var mealCategory = await getWebService().LoadMealCategory();
            return mealCategory;
        }

        [Route("LoadAllMealCategory")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<SdlMealCategoryModel>> LoadAllMealCategory()
        {
            var mealCategory = await getWebService().LoadAllMealCategory();
            return mealCategory;
        }

        /// <summary>
        /// Unlike the parameterless loaders above, this one loads a specific device by ID.
        /// </summary>
        [Route("LoadPaymentDevice")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlPaymentDevicesModel> LoadPaymentDevice(int pPaymentDeviceID)
        {
            var paymentDevice = await getWebService().LoadPaymentDevice(pPaymentDeviceID);
            return paymentDevice;
        }

        /// <summary>
        /// pProvider is an int code forwarded unchanged. The builder's string answer goes back to
        /// the caller.
        /// </summary>
        [Route("CheckDeviceDetailExists")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> CheckDeviceDetailExists(string pID, string pName, int pProvider)
        {
            var res = await getWebService().CheckDeviceDetailExists(pID, pName, pProvider);
            return res;
        }

        /// <summary>
        /// The route "GetProductDisplaySequences" differs from the method name
        /// GetAllProductDisplaySequences.
        /// </summary>
        [Route("GetProductDisplaySequences")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<ProductDisplaySequence>> GetAllProductDisplaySequences()
        {
            var data = await getWebService().GetAllProductDisplaySequences();
            return data;
        }

        /// <summary>
        /// Returns the builder's yes or no for deactivating the given product status ID.
        /// </summary>
        [Route("MayDeactivateProductStatus")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> MayDeactivateProductStatus(int pProductStatusID)
        {
            var res = await getWebService().MayDeactivateProductStatus(pProductStatusID);
            return res;
        }

        /// <summary>
        /// The RevenueDetails loaded here is the same type that SaveRevenueDetails accepts, so
        /// clients can round-trip it.
        /// </summary>
        [Route("GetRevenueDetails")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<RevenueDetails> GetRevenueDetails(int pRevenueID)
        {
            var data = await getWebService().GetRevenueDetails(pRevenueID);
            return data;
        }

        /// <summary>
        /// Together with LoadNewReferral, this returns a new model instance from the builder for a
        /// create form.
        /// </summary>
        [Route("LoadNewReservationReason")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlReservationReasonModel> LoadNewReservationReason()
        {
            var reason = await getWebService().LoadNewReservationReason();
            return reason;
        }

        [Route("LoadNewReferral")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlReferalModel> LoadNewReferral()
        {
            var referal = await getWebService().LoadNewReferral();
            return referal;
        }

        /// <summary>
        /// Returns the online guest registration setup that SaveGuestRegistrationSetupInfo writes
        /// back.
        /// </summary>
        [Route("GetGuestRegistrationSetupInfo")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<OnlineGuestRegistrationSetupModel> GetGuestRegistrationSetupInfo()
        {
            var setupModel = await getWebService().GetGuestRegistrationSetupInfo();
            return setupModel;
        }

        [Route("LoadReferal")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlReferalModel> LoadReferal(int pReferalID)
        {
            var referal = await getWebService().LoadReferal(pReferalID);
            return referal;
        }

        /// <summary>
        /// Takes a single doc ID and returns whether the builder reports success.
        /// </summary>
        [Route("RemoveDesignatedDocFromBundles")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> RemoveDesignatedDocFromBundles(int pDocID)
        {
            var res = await getWebService().RemoveDesignatedDocFromBundles(pDocID);
            return res;
        }

        /// <summary>
        /// pInclGhostRoom is forwarded to let the builder include or leave out ghost rooms.
        /// </summary>
        [Route("LoadRoomTypesExclHourlyConf")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TypeStruct>> LoadRoomTypesExclHourlyConf(bool pInclGhostRoom)
        {
            var data = await getWebService().LoadRoomTypesExclHourlyConf(pInclGhostRoom);
            return data;
        }

        /// <summary>
        /// The table and column names and the ID to remove are passed through as strings and an
        /// int. The int result is the builder's.
        /// </summary>
        [Route("DeleteIDFromColumn")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> DeleteIDFromColumn(string pTableName, string pColumnName, int pDelID)
        {
            var data = await getWebService().DeleteIDFromColumn(pTableName, pColumnName, pDelID);
            return data;
        }

        /// <summary>
        /// Same pass-through as DeleteIDFromColumn, with both the new and the old ID.
        /// </summary>
        [Route("ChangeIDForColumn")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<int> ChangeIDForColumn(string pTableName, string pColumnName, int pNewID, int pOldID)
        {
            var data = await getWebService().ChangeIDForColumn(pTableName, pColumnName, pNewID, pOldID);
            return data;
        }

        /// <summary>
        /// Returns merge candidates relative to pDefaultContactID.
        /// </summary>
        [Route("GetMergeContactsData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<MergeContactsData>> GetMergeContactsData(int pDefaultContactID)
        {
            var data = await getWebService().GetMergeContactsData(pDefaultContactID);
            return data;
        }

        /// <summary>
        /// Mapped to GET, forwards the terminal ID and returns the builder's bool.
        /// </summary>
        [Route("SetPosTerminalInActive")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> SetPosTerminalInActive(int pTerminalID)
        {
            var res = await getWebService().SetPosTerminalInActive(pTerminalID);
            return res;
        }

        [Route("GetPOSTerminalsData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<POSTerminalsData>> GetPOSTerminalsData()
        {
            var data = await getWebService().GetPOSTerminalsData();
            return data;
        }

        /// <summary>
        /// Returns a System.Data.DataTable, which the configured output formatter must serialize.
        /// Table, field and filter names come from the query.
        /// </summary>
        [Route("GetHashedComboData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<DataTable> GetHashedComboData(string pLuIDField, string pLuDisplayField, string pLuTable, string pLuFilter)
        {
            var data = await getWebService().GetHashedComboData(pLuIDField, pLuDisplayField, pLuTable, pLuFilter);
            return data;
        }

        [Route("CheckReasonExists")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckReasonExists(string pTableName, string pFieldName, string pReason)
        {
            var res = await getWebService().CheckReasonExists(pTableName, pFieldName, pReason);
            return res;
        }

        /// <summary>
        /// The ActivateDataTableItem body is forwarded, and the bool reports the builder's result.
        /// </summary>
        [Route("SetIsActive")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SetIsActive(ActivateDataTableItem pObject)
        {
            var result = await getWebService().SetIsActive(pObject);
            return result;
        }

        /// <summary>
        /// The saved model as returned by the builder replaces the caller's copy, so any values set
        /// by the remote side come back.
        /// </summary>
        [Route("SaveProductStatus")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdhProductStatusModel> SaveProductStatus(SdhProductStatusModel pProductStatus)
        {
            var productStatus = await getWebService().SaveProductStatus(pProductStatus);
            return productStatus;
        }

        /// <summary>
        /// Like SaveProductStatus, this returns the terminal as saved by the builder.
        /// </summary>
        [Route("SaveTerminal")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdhTerminalModel> SaveTerminal(SdhTerminalModel pTerminal)
        {
            var terminal = await getWebService().SaveTerminal(pTerminal);
            return terminal;
        }

        /// <summary>
        /// The same builder method that GetDecryptedReportData calls internally. It returns one
        /// GUID per saved item.
        /// </summary>
        [Route("SaveCustomDocData")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<Guid>> SaveCustomDocData(List<CustomDocsData> pData)
        {
            var result = await getWebService().SaveCustomDocData(pData);
            return result;
        }

        [Route("SaveVenueDocuments")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveVenueDocuments(List<SdhHTMLDocModel> pHTMLDocs)
        {
            var result = await getWebService().SaveVenueDocuments(pHTMLDocs);
            return result;
        }

        /// <summary>
        /// Only the acting user ID is sent, as a simple parameter, so it binds from the query
        /// string despite being a POST.
        /// </summary>
        [Route("ESDCustomerSave")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ResponseStruct> ESDCustomerSave(int pActiveUserID)
        {
            var result = await getWebService().ESDCustomerSave(pActiveUserID);
            return result;
        }

        /// <summary>
        /// The DataTableListStruct body is forwarded and the builder's list of
        /// DataTableReturnDataStruct is returned.
        /// </summary>
        [Route("LoadDataTableList")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<DataTableReturnDataStruct>> LoadDataTableList(DataTableListStruct pData)
        {
            var data = await getWebService().LoadDataTableList(pData);
            return data;
        }

        [Route("SaveHTMLDoc")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveHTMLDoc(SdhHTMLDocModel pHTMLDoc)
        {
            var res = await getWebService().SaveHTMLDoc(pHTMLDoc);

            return res;
        }

        /// <summary>
        /// The document binds from the body. The contact and reservation IDs, the two enums and the
        /// user ID bind from the query.
        /// </summary>
        [Route("UpdateEmailedHTMLDocFields")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> UpdateEmailedHTMLDocFields(int pContactID, int pReservationID, HTMLDocType pHTMLDocType,
            UpdateDocsFieldsEnums pDocUpdateField, int pActiveUserID, SdhHTMLDocModel pHTMLDoc)
        {
            var res = await getWebService().UpdateEmailedHTMLDocFields(pContactID, pReservationID, pHTMLDocType, pDocUpdateField, pActiveUserID, pHTMLDoc);

            return res;
        }

        /// <summary>
        /// The route keeps the spelling "AddReservatonCorrespondenceLog", so clients must use it
        /// exactly.
        /// </summary>
        [Route("AddReservatonCorrespondenceLog")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AddReservatonCorrespondenceLog(ReservationsCorrespondenceLogModel pLog)
        {
            var res = await getWebService().AddReservatonCorrespondenceLog(pLog);
            return res;
        }

        [Route("SaveReservationReason")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlReservationReasonModel> SaveReservationReason(SdlReservationReasonModel pReservationReason)
        {
            var data = await getWebService().SaveReservationReason(pReservationReason);
            return data;
        }

        /// <summary>
        /// pActiveUserID defaults to -1 when the query omits it, and -1 is forwarded to the
        /// builder.
        /// </summary>
        [Route("SaveExpenseType")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlExpenseTypeModel> SaveExpenseType(SdlExpenseTypeModel pExpenseType, int pActiveUserID = -1)
        {
            var data = await getWebService().SaveExpenseType(pExpenseType, pActiveUserID);
            return data;
        }

        /// <summary>
        /// pTaxIDs is a single string forwarded unchanged, so its format is whatever the builder
        /// expects.
        /// </summary>
        [Route("SaveLevies")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<int> SaveLevies(LevyInfo pLevyInfo, int pActiveUserID, string pTaxIDs)
        {
            var data = await getWebService().SaveLevies(pLevyInfo, pActiveUserID, pTaxIDs);
            return data;
        }

        /// <summary>
        /// The revenue centre comes from the body and pAllocateID from the query.
        /// </summary>
        [Route("SaveRevenueDetails")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SaveRevenueDetails(RevenueDetails pRevenueCentre, int pAllocateID)
        {
            var data = await getWebService().SaveRevenueDetails(pRevenueCentre, pAllocateID);
            return data;
        }

        /// <summary>
        /// The projection list binds from the body and pRevID from the query string.
        /// </summary>
        [Route("ImportRevenueProjections")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> ImportRevenueProjections(List<RevenueStruct> pRevenueList, int pRevID)
        {
            var data = await getWebService().ImportRevenueProjections(pRevenueList, pRevID);
            return data;
        }

        /// <summary>
        /// The whole sequence list is forwarded in one call.
        /// </summary>
        [Route("SetProductSequence")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SetProductSequence(List<MultiSelectSequenceModel> pParam)
        {
            var data = await getWebService().SetProductSequence(pParam);
            return data;
        }

        [Route("SaveReservationStatus")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlReservationStatusModel> SaveReservationStatus(SdlReservationStatusModel pResStatus)
        {
            var data = await getWebService().SaveReservationStatus(pResStatus);
            return data;
        }

        [Route("SaveMealCategory")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlMealCategoryModel> SaveMealCategory(SdlMealCategoryModel pMealCategory)
        {
            var data = await getWebService().SaveMealCategory(pMealCategory);
            return data;
        }

        [Route("SaveReservationType")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlReservationTypeModel> SaveReservationType(SdlReservationTypeModel pResType)
        {
            var data = await getWebService().SaveReservationType(pResType);
            return data;
        }

        /// <summary>
        /// Like SaveExpenseType, an omitted user ID becomes -1.
        /// </summary>
        [Route("SavePaymentType")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlPaymentTypeModel> SavePaymentType(SdlPaymentTypeModel pPayType, int pActiveUserID = -1)
        {
            var data = await getWebService().SavePaymentType(pPayType, pActiveUserID);
            return data;
        }

        [Route("SavePaymentDevice")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlPaymentDevicesModel> SavePaymentDevice(SdlPaymentDevicesModel pPaymentDevice)
        {
            var data = await getWebService().SavePaymentDevice(pPaymentDevice);
            return data;
        }

        [Route("SaveGuestRegistrationSetupInfo")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<OnlineGuestRegistrationSetupModel> SaveGuestRegistrationSetupInfo(OnlineGuestRegistrationSetupModel pSetupInfo)
        {
            var modelInfo = await getWebService().SaveGuestRegistrationSetupInfo(pSetupInfo);
            return modelInfo;
        }

        [Route("SaveReferal")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlReferalModel> SaveReferal(SdlReferalModel pReferal)
        {
            var data = await getWebService().SaveReferal(pReferal);
            return data;
        }

        /// <summary>
        /// The route "DownloadAsPDFDocument" is what clients call. The method name DownloadDocument
        /// is not part of the URL.
        /// </summary>
        [Route("DownloadAsPDFDocument")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<IActionResult> DownloadDocument(SdhHTMLDocModel pHtmlDoc)
        {
            var data = await getWebService().ConvertHtmlToPDF(pHtmlDoc);
            // Sends the converted bytes as an attachment named "FileName" with the generic binary
            // content type, whatever the document is.
            return File(data, "application/octet-stream", "FileName");
        }

        /// <summary>
        /// The bundle list binds from the body, and the reservation, contact and account IDs from
        /// the query.
        /// </summary>
        [Route("CheckBundleIDs")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<EmailBundleInvoiceData> CheckBundleIDs(List<PDFHTMLDoc> pBundleIDs, int pResID, int pContactID, int pAccountID)
        {
            var data = await getWebService().CheckBundleIDs(pBundleIDs, pResID, pContactID, pAccountID);
            return data;
        }
    }
}
