/*
 * Exposes admin user routes for employee lookups and saves, recent folios, security settings,
 * employee groups, MFA and guid checks, and time and attendance data. Every action calls
 * getWebService, which builds a UserWebserviceBuilder for the session's venue from the first
 * configured API path. The action then awaits one builder method and returns its result unchanged.
 * The controller keeps no state between requests beyond its injected services. The GET and POST
 * regions group actions by HTTP verb, and every action requires LordaliaAuthorize.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Domain.DTOs.Other;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Api.Controllers.WebServices.Admin
{
    [ApiController]
    [Route("admin/user")]
    public class UserController : _BaseController
    {
        private IMapper _mapper;
        /// <summary>
        /// Delegate that takes the HTTP client factory, an API base path and a venue ID, and
        /// returns the client each builder sends its requests through.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public UserController(IMapper mapper, Func<IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, IHttpClientFactory httpClientFactory, IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Builds a new builder per action for the session's venue. Only element 0 of the GetUrls
        /// result is read, so an empty list throws before any request is made.
        /// </summary>
        private UserWebserviceBuilder getWebService()
        {
            IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            DatabaseConfigManager config = builder.GetUrls(Session.SessionLordaliaVenueID)[0];
            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, config.ApiPath, Session.SessionLordaliaVenueID);
            return new UserWebserviceBuilder(_mapper, client);
        }

        /// <summary>
        /// Variant for an explicit venue ID that returns null instead of a builder when no
        /// configuration exists or when the first entry has a null or empty ApiPath.
        /// </summary>
        private UserWebserviceBuilder getAnonWebService(int pVenueID)
        {
            IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            List<DatabaseConfigManager> configs = builder.GetUrls(pVenueID);

            if (configs == null || configs.Count <= 0)
                return null;

            var config = configs[0];
            if (string.IsNullOrEmpty(config.ApiPath))
                return null;

            ICommunicationWrapper client = _restClientFactory(_httpClientFactory, config.ApiPath, pVenueID);
            return new UserWebserviceBuilder(_mapper, client);
        }

        #region --- GET ---

        /// <summary>
        /// Passes null as the GetEmployees argument, whereas the list route sends the caller's
        /// pIsActive flag through the same builder call.
        /// </summary>
        [Route("listAll")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<EmployeeSdlUser>> GetUsers()
        {
            var employees = await getWebService().GetEmployees(null);
            return employees;
        }

        [Route("list")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<EmployeeSdlUser>> GetUsersList(bool pIsActive)
        {
            var employees = await getWebService().GetEmployees(pIsActive);
            return employees;
        }

        /// <summary>
        /// Returns EmployeeUsers items rather than EmployeeSdlUser items, filtered by the active
        /// flag, for drop-down display.
        /// </summary>
        [Route("DisplayEmployeeDropDownList")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<EmployeeUsers>> GetUsersListForDisplay(bool pIsActive)
        {
            var employees = await getWebService().GetUsersListForDisplay(pIsActive);
            return employees;
        }

        [Route("getEmployee")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<EmployeeSdlUser> GetEmployee(int userId)
        {
            var user = await getWebService().GetEmployee(userId);
            return user;
        }

        [Route("getUserDisplayName")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<string> GetUserDisplayName(int userId)
        {
            var name = await getWebService().GetUserDisplayName(userId);
            return name;
        }

        /// <summary>
        /// Recent folios are requested per user and per application type, the same user and
        /// application pair that the addRecentFolio route receives.
        /// </summary>
        [Route("getRecentFolios")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<RecentFolioInfo>> GetRecentFolios(int pUserID, ShAppTypes pCurrentApp)
        {
            var info = await getWebService().GetRecentFolios(pUserID, pCurrentApp);
            return info;
        }

        /// <summary>
        /// Security settings come in two parallel forms: a list of integer IDs here, and a list of
        /// booleans from GetUserSecurityBoolValues. PutUserSecurityValues and
        /// PutUsersSecurityBoolValues send each form back.
        /// </summary>
        [Route("GetUsersSecurityIDValues")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<int>> GetUsersSecurityIDValues(int pUserID)
        {
            var data = await getWebService().GetUsersSecurityIDValues(pUserID);
            return data;
        }

        [Route("GetUserSecurityBoolValues")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<bool>> GetUserSecurityBoolValues(int pUserID)
        {
            var data = await getWebService().GetUserSecurityBoolValues(pUserID);
            return data;
        }

        /// <summary>
        /// Copies security from pFromUserID to pToUserID through the builder and returns its
        /// success flag. The order of the two IDs sets the direction of the copy.
        /// </summary>
        [Route("CopyUsersSecurity")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CopyUsersSecurity(int pFromUserID, int pToUserID)
        {
            bool success = await getWebService().CopyUsersSecurity(pFromUserID, pToUserID);
            return success;
        }

        /// <summary>
        /// LoadAllEmployeeGroups takes pOnlyActive and LoadEmployeeGroups takes pIsActive. Each
        /// makes its own builder call and returns a list of group models.
        /// </summary>
        [Route("LoadAllEmployeeGroups")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<SdlEmployeeGroupModel>> LoadAllEmployeeGroups(bool pOnlyActive)
        {
            var data = await getWebService().LoadAllEmployeeGroups(pOnlyActive);
            return data;
        }

        [Route("LoadEmployeeGroups")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<IList<SdlEmployeeGroupModel>> LoadEmployeeGroups(bool pIsActive)
        {
            var data = await getWebService().LoadEmployeeGroups(pIsActive);
            return data;
        }

        [Route("LoadEmployeeGroup")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlEmployeeGroupModel> LoadEmployeeGroup(int pEmployeeGroupID)
        {
            var data = await getWebService().LoadEmployeeGroup(pEmployeeGroupID);
            return data;
        }

        /// <summary>
        /// Takes the acting user ID alongside the group ID and returns the builder's boolean
        /// result.
        /// </summary>
        [Route("DeactivateEmployeeGroup")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> DeactivateEmployeeGroup(int pEmployeeGroupID, int pActiveUserID)
        {
            bool data = await getWebService().DeactivateEmployeeGroup(pEmployeeGroupID, pActiveUserID);
            return data;
        }

        [Route("HasGuidSetup")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> HasGuidSetup(int pUserID)
        {
            bool data = await getWebService().HasGuidSetup(pUserID);
            return data;
        }

        /// <summary>
        /// Returns the user model the builder produces after the removal, rather than a success
        /// flag.
        /// </summary>
        [Route("RemoveMFA")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<SdlUserModel> RemoveMFA(int pUserID)
        {
            SdlUserModel data = await getWebService().RemoveMFA(pUserID);
            return data;
        }

        [Route("GetClockInOutPerUser")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<TimeAndAttendanceModel> GetClockInOutPerUser(int pUserID)
        {
            var data = await getWebService().GetClockInOutPerUser(pUserID);
            return data;
        }

        [Route("LoadAllClockedInUsers")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TimeAndAttendanceModel>> LoadAllClockedInUsers(DateTime pStartDate, DateTime pEndDate)
        {
            var data = await getWebService().LoadAllClockedInUsers(pStartDate, pEndDate);
            return data;
        }

        /// <summary>
        /// pIsActive is nullable here and in LoadTimeAndAttendanceAppData, and its value, including
        /// null, is passed to the builder as given.
        /// </summary>
        [Route("LoadTimeAndAttendanceScreenData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<TimeAndAttendanceScreenDataResponse> LoadTimeAndAttendanceScreenData(DateTime pStartDate, DateTime pEndDate, bool? pIsActive)
        {
            var data = await getWebService().LoadTimeAndAttendanceScreenData(pStartDate, pEndDate, pIsActive);
            return data;
        }

        [Route("LoadTimeAndAttendanceAppData")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<List<TimeAndAttendanceHistoryData>> LoadTimeAndAttendanceAppData(DateTime pStartDate, DateTime pEndDate, bool? pIsActive)
        {
            var data = await getWebService().LoadTimeAndAttendanceAppData(pStartDate, pEndDate, pIsActive);
            return data;
        }

        [Route("CheckNotesExistOnGroupID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async Task<bool> CheckNotesExistOnGroupID(int pEmployeeGroupID)
        {
            bool data = await getWebService().CheckNotesExistOnGroupID(pEmployeeGroupID);
            return data;
        }

        #endregion

        #region --- POST ---

        /// <summary>
        /// Nothing is returned to the caller; the builder's Save is only awaited.
        /// </summary>
        [Route("post")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task SaveUser(EmployeeSdlUser employeeUser, int pActiveUserID)
        {
            await getWebService().Save(employeeUser, pActiveUserID);
        }

        /// <summary>
        /// Sends only the SdlUserModel, unlike the post route, which also carries employee data and
        /// the acting user. Returns the model the builder gives back.
        /// </summary>
        [Route("SaveOnlyUser")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlUserModel> SaveOnlyUser(SdlUserModel pUser)
        {
            var data = await getWebService().SaveOnlyUser(pUser);
            return data;
        }

        /// <summary>
        /// Records a reservation as a recent folio for the user and application. pIsConference is
        /// passed through unchanged.
        /// </summary>
        [Route("addRecentFolio")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> AddRecentFolio(int pReservationID, int pUserID, ShAppTypes pCurrentApp, bool pIsConference)
        {
            bool data = await getWebService().AddRecentFolio(pReservationID, pUserID, pCurrentApp, pIsConference);
            return data;
        }

        [Route("PutUserSecurityValues")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> PutUserSecurityValues(int pUserID, List<int> pSecurities)
        {
            bool success = await getWebService().PutUserSecurityValues(pUserID, pSecurities);
            return success;
        }

        [Route("PutUsersSecurityBoolValues")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> PutUsersSecurityBoolValues(int pUserID, List<bool> pSecurities)
        {
            bool success = await getWebService().PutUsersSecurityBoolValues(pUserID, pSecurities);
            return success;
        }

        /// <summary>
        /// Sends only the acting user ID and returns the ESDMessageResponseStruct from the builder.
        /// </summary>
        [Route("ESDUserSave")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<ESDMessageResponseStruct> ESDUserSave(int pActiveUserID)
        {
            var data = await getWebService().ESDUserSave(pActiveUserID);
            return data;
        }

        /// <summary>
        /// When the request omits pActiveUserID, it defaults to -1 and is forwarded to the builder
        /// as is. pUpdate and the list of models are also passed straight through.
        /// </summary>
        [Route("SaveUserTimeAndAttendance")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<List<TimeAndAttendanceModel>> SaveUserTimeAndAttendance(List<TimeAndAttendanceModel> pUserInfo, bool pUpdate, int pActiveUserID = -1)
        {
            var data = await getWebService().SaveUserTimeAndAttendance(pUserInfo, pUpdate, pActiveUserID);
            return data;
        }

        /// <summary>
        /// pData is typed object, so its shape is defined by the builder and its client rather than
        /// by this action. PasswordExists and UsernameExists take the same kind of payload.
        /// </summary>
        [Route("SetSuperUser")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> SetSuperUser(object pData, int pActiveUserID)
        {
            var data = await getWebService().SetSuperUser(pData, pActiveUserID);
            return data;
        }

        [Route("SaveEmployeeGroup")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<SdlEmployeeGroupModel> SaveEmployeeGroup(SdlEmployeeGroupModel pGroup, int pActiveUserID)
        {
            var data = await getWebService().SaveEmployeeGroup(pGroup, pActiveUserID);
            return data;
        }

        [Route("PasswordExists")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> PasswordExists(object pData)
        {
            var data = await getWebService().PasswordExists(pData);
            return data;
        }

        [Route("UsernameExists")]
        [HttpPost]
        [LordaliaAuthorize]
        public async Task<bool> UsernameExists(object pData)
        {
            var data = await getWebService().UsernameExists(pData);
            return data;
        }

        #endregion
    }
}
