using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using RestSharp;
using Lordalia.Api.Services.Communication;
using Lordalia.Domain.DTOs.Other;

namespace Lordalia.Api.Services.Builders
{
    public class UserWebserviceBuilder
    {
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;

        public UserWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

		public async Task<IList<EmployeeSdlUser>> GetEmployees(bool? pActive)
        {
            try
            {
                var vMethod = Method.Get;
                var vFullURL = pActive == null ? "LoadAllUsers" : "LoadAllUsersByActive?pIsActive=" + pActive;

                var vUsers = await _restClient.WebApiCall<List<SdlUserModel>>(vFullURL, vMethod);
                return _mapper.Map<List<SdlUserModel>, List<EmployeeSdlUser>>(vUsers);

            }
            catch (System.Exception ex)
            {
                throw;
            }
        }


        /// <summary>
        /// Get all employees to populate dropdown
        /// </summary>
        /// <param name="pIsActive"></param>
        /// <returns></returns>
		public async Task<IList<EmployeeUsers>> GetUsersListForDisplay(bool pIsActive)
        {
            try
            {
                var vMethod = Method.Get;

                var vFullURL = "LoadEmployeesDropDown?pIsActive=" + pIsActive;

                var vUsers = await _restClient.WebApiCall<List<EmployeeUsers>>(vFullURL, vMethod);
                return vUsers;
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the employee that matches the userId
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<EmployeeSdlUser> GetEmployee(int userId)
        {
            try
            {
                var vMethod = Method.Get;
                var vFullURL = "LoadUser?pUserID=" + userId;

                var vUser = await _restClient.WebApiCall<SdlUserModel>(vFullURL, vMethod);
                var user = _mapper.Map<EmployeeSdlUser>(vUser);

                if (user == null)
                {
                    throw new System.EntryPointNotFoundException("Connection Refused");
                }

                if (user.User.LoginName == "LordaliaSupport")
                {
                    user.User.LoginPassword = "";
                }

                return user;
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        public async Task<string> GetUserDisplayName(int pUserID)
        {
            try
            {
                var vMethod = Method.Get;
                var vFullURL = "GetUserDisplayName?pUserID=" + pUserID;
                return await _restClient.WebApiCall<string>(vFullURL, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }


        public async Task<List<RecentFolioInfo>> GetRecentFolios(int pUserID, ShAppTypes pCurrentApp)
        {
            try
            {
                var vMethod = Method.Get;
                var vFullURL = "GetRecentFolios?pUserID=" + pUserID + "&pCurrentApp=" + pCurrentApp;
                return await _restClient.WebApiCall<List<RecentFolioInfo>>(vFullURL, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Used to save changes to users
        /// Will map the employee group to a sdlUserModel
        /// Will pass that to the WebApiCall
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public async Task Save(EmployeeSdlUser user, int pActiveUserID)
        {
            try
            {
                //get the user from the db here
                //Load the sdluser to allow for mapping
                var vMapMethod = Method.Get;
                var vGetUserURL = "LoadUser?pUserID=" + user.User.UserID;

                //load the sdl model for the user from the db
                var vUserModel = await _restClient.WebApiCall<SdlUserModel>(vGetUserURL, vMapMethod);
                var vMappedUser = _mapper.Map<SdlUserModel>(vUserModel);

                if (vMappedUser == null)
                {
                    throw new System.EntryPointNotFoundException("Connection Refused, Could not load User");
                }

                //Then map the updated employee group to the user from the db
                vMappedUser = _mapper.Map(user, vMappedUser);

                var vUrl = "SaveUser?pActiveUserID=" + pActiveUserID;
                await _restClient.WebApiCall<SdlUserModel>(vUrl, vMappedUser, Method.Post);

            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        public async Task<SdlUserModel> SaveOnlyUser(SdlUserModel pUser)
        {
            try
            {
                var vUrl = "SaveUser";
                return await _restClient.WebApiCall<SdlUserModel>(vUrl, pUser, Method.Post);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Will api to determine if a user exists
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        public async Task<int> UserExist(UserDetails pData)
        {
            var vUrl = "UserExist";
            int vResult = await _restClient.WebApiCall<int>(vUrl, pData, Method.Post);

            return vResult;
        }

        /// <summary>
        /// Will call a url to determine if a user is authorised to do anything
        /// </summary>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public async Task<bool> UserIsAuthorisedForAny(int pUserID)
        {
            var vUrl = "UserIsAuthorisedForAny?pUserID=" + pUserID;
            var vResult = await _restClient.WebApiCall<bool>(vUrl, Method.Get);
            return vResult;

        }

        /// <summary>
        /// Will make a call to the webapi to deactivate users that match the user ids
        /// </summary>
        /// <param name="pUserIDs"></param>
        /// <returns></returns>
        public async Task<bool> Deactivate(List<int> pUserIDs)
        {
            var vUrl = "DeactivateUsers";
            var vResult = await _restClient.WebApiCall<bool>(vUrl, pUserIDs, Method.Post);
            return vResult;
        }

        /// <summary>
        /// Will make a call to the webapi to activate users that match the user ids
        /// </summary>
        /// <param name="pUserIDs"></param>
        /// <returns></returns>
        public async Task<bool> Activate(List<int> pUserIDs)
        {
            var vUrl = "ActivateUsers";
            var vResult = await _restClient.WebApiCall<bool>(vUrl, pUserIDs, Method.Post);
            return vResult;
        }

        public async Task<bool> AddRecentFolio(int pReservationID, int pUserID, ShAppTypes pCurrentApp, bool pIsConference)
        {
            try
            {
                var vMethod = Method.Post;
                var vFullURL = "AddRecentFolio?pReservationID=" + pReservationID + "&pUserID=" + pUserID + "&pCurrentApp=" + pCurrentApp + "&pIsConference=" + Convert.ToBoolean(pIsConference);
                return await _restClient.WebApiCall<bool>(vFullURL, null, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        public async Task<bool> PutUserSecurityValues(int pUserID, List<int> pSecurities)
        {
            try
            {
                var vMethod = Method.Post;
                var vFullURL = "PutUserSecurityIDValues?pUserID=" + pUserID;
                return await _restClient.WebApiCall<bool>(vFullURL, pSecurities, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        public async Task<bool> PutUsersSecurityBoolValues(int pUserID, List<bool> pSecurities)
        {
            try
            {
                var vMethod = Method.Post;
                var vFullURL = "PutUsersSecurityBoolValues?pUserID=" + pUserID;
                return await _restClient.WebApiCall<bool>(vFullURL, pSecurities, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Save the time and attendance information for the user.  
        /// if it is an update then the end date will never be null
        /// </summary>
        /// <param name="pUserInfo"></param>
        /// <returns></returns>
        public async Task<List<TimeAndAttendanceModel>> SaveUserTimeAndAttendance(List<TimeAndAttendanceModel> pUserInfo, bool pUpdate, int pActiveUserID)
        {
            try
            {
                var vMethod = Method.Post;
                //If pUpdate == true, we are updating to get the end time
                var vFullURL = "SaveUserTimeAndAttendance?pUpdate=" + pUpdate + "&pActiveUserID=" + pActiveUserID;
                return await _restClient.WebApiCall<List<TimeAndAttendanceModel>>(vFullURL, pUserInfo, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }


        /// <summary>
        /// Will call the webApi to update the temporary password for the non-native
        /// only accessible if the non native password was set and of a certain age
        /// </summary>
        /// <returns></returns>
        public async Task<ESDMessageResponseStruct> ESDUserSave(int pActiveUserID)
        {
            try
            {
                var vMethod = Method.Post;
                var vFullURL = $"ESDUserSave?pActiveUserID={pActiveUserID}";
                return await _restClient.WebApiCall<ESDMessageResponseStruct>(vFullURL, null, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        public async Task<List<int>> GetUsersSecurityIDValues(int pUserID)
        {
            var vUrl = "GetUsersSecurityIDValues?pUserID=" + pUserID;
            var vSecurities = await _restClient.WebApiCall<List<int>>(vUrl, Method.Get);

            return vSecurities;
        }

        public async Task<List<bool>> GetUserSecurityBoolValues(int pUserID)
        {
            var vUrl = "GetUserSecurityBoolValues?pUserID=" + pUserID;
            return await _restClient.WebApiCall<List<bool>>(vUrl, Method.Get);
        }

        public async Task<bool> CopyUsersSecurity(int pFromUserID, int pToUserID)
        {
            var vResult = "CopyUsersSecurity?pFromUserID=" + pFromUserID + "&pToUserID=" + pToUserID;
            return await _restClient.WebApiCall<bool>(vResult, Method.Get);
        }

        public async Task<bool> SetSuperUser(object pData, int pActiveUserID)
        {
            try
            {
                pData = JsonConvert.DeserializeObject(pData.ToString());

                bool vRet = await _restClient.WebApiCall<bool>($"SetSuperUser?pActiveUserID={pActiveUserID}", pData, Method.Post);

                return vRet;
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Will call the API method to get all employee groups both active and inactive
        /// </summary>
        /// <returns></returns>
        public async Task<IList<SdlEmployeeGroupModel>> LoadAllEmployeeGroups(bool pOnlyActive)
        {
            try
            {
                var vMethod = Method.Get;
                var vFullURL = "LoadAllEmployeeGroups?pOnlyActive=" + pOnlyActive;
                return await _restClient.WebApiCall<List<SdlEmployeeGroupModel>>(vFullURL, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        public async Task<IList<SdlEmployeeGroupModel>> LoadEmployeeGroups(bool pIsActive)
        {
            try
            {
                var vMethod = Method.Get;
                var url = "LoadEmployeeGroups?pIsActive=" + pIsActive;
                return await _restClient.WebApiCall<List<SdlEmployeeGroupModel>>(url, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        public async Task<SdlEmployeeGroupModel> LoadEmployeeGroup(int pEmployeeGroupID)
        {
            try
            {
                var vMethod = Method.Get;
                var url = "LoadEmployeeGroup?pEmployeeGroupID=" + pEmployeeGroupID;
                return await _restClient.WebApiCall<SdlEmployeeGroupModel>(url, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Will deactivate an employee groupbased on the employee group id passed.
        /// will return true if successful false if  not
        /// </summary>
        /// <param name="pEmployeeGroupID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> DeactivateEmployeeGroup(int pEmployeeGroupID, int pActiveUserID)
        {
            try
            {
                var vMethod = Method.Get;
                var url = "DeactivateEmployeeGroup?pActiveUserID=" + pActiveUserID + "&pEmployeeGroupID=" + pEmployeeGroupID;
                return await _restClient.WebApiCall<bool>(url, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Will return true if the user has a guid setup false if not
        /// </summary>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public async Task<bool> HasGuidSetup(int pUserID)
        {
            try
            {
                var vMethod = Method.Get;
                var url = "HasGuidSetup?pUserID=" + pUserID;
                return await _restClient.WebApiCall<bool>(url, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Will return the user that had the 2fa removed
        /// </summary>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public async Task<SdlUserModel> RemoveMFA(int pUserID)
        {
            try
            {
                var vMethod = Method.Get;
                var url = "RemoveMFA?pUserID=" + pUserID;
                return await _restClient.WebApiCall<SdlUserModel>(url, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Get the clock in data for the user that matches the id passed in
        /// </summary>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public async Task<TimeAndAttendanceModel?> GetClockInOutPerUser(int pUserID)
        {
            try
            {
                var vMethod = Method.Get;
                var url = "GetClockInOutPerUser?pUserID=" + pUserID;
                return await _restClient.WebApiCall<TimeAndAttendanceModel>(url, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the clocked in users between the dates passed in
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <returns></returns>
        public async Task<List<TimeAndAttendanceModel>> LoadAllClockedInUsers(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                var vMethod = Method.Get;
                var url = "LoadAllClockedInUsers?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd");
                return await _restClient.WebApiCall<List<TimeAndAttendanceModel>>(url, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Will call the a db method to load the data for the
        /// clocked in app and time & attendance screen based on filters
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <param name="pIsActive"></param>
        /// <returns></returns>
        public async Task<TimeAndAttendanceScreenDataResponse> LoadTimeAndAttendanceScreenData(DateTime pStartDate, DateTime pEndDate, bool? pIsActive)
        {
            try
            {

                var vUrl = $"LoadTimeAndAttendanceScreenData?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pIsActive={pIsActive}";

                return await _restClient.WebApiCall<TimeAndAttendanceScreenDataResponse>(vUrl, Method.Get);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Will call the a db method to load the data for the
        /// clocked in app and time & attendance screen based on filters
        /// The only difference between this load and the screen one is the date
        /// format and which method gets called in the webapi
        /// Time and Attendance App
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <param name="pIsActive"></param>
        /// <returns></returns>
        public async Task<List<TimeAndAttendanceHistoryData>> LoadTimeAndAttendanceAppData(DateTime pStartDate, DateTime pEndDate, bool? pIsActive)
        {
            try
            {
                var vUrl = $"LoadTimeAndAttendanceAppData?pStartDate={pStartDate.ToString("yyyy-MM-dd HH:mm:ss")}&pEndDate={pEndDate.ToString("yyyy-MM-dd HH:mm:ss")}&pIsActive={pIsActive}";

                return await _restClient.WebApiCall<List<TimeAndAttendanceHistoryData>>(vUrl, Method.Get);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Save the new employee group to the database
        /// and then return it back to the editor so we can see the database id
        /// </summary>
        /// <param name="pGroup"></param>
        /// <returns></returns>
        public async Task<SdlEmployeeGroupModel> SaveEmployeeGroup(SdlEmployeeGroupModel pGroup, int pActiveUserID)
        {
            try
            {
                var vMethod = Method.Post;
                var vUrl = "SaveEmployeeGroup?pActiveUserID=" + pActiveUserID;

                //Then save to db
                return await _restClient.WebApiCall<SdlEmployeeGroupModel>(vUrl, pGroup, vMethod);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        public async Task<bool> PasswordExists(object pData)
        {
            try
            {
                pData = JsonConvert.DeserializeObject(pData.ToString());

                bool vRet = await _restClient.WebApiCall<bool>($"PasswordExists", pData, Method.Post);

                return vRet;
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }

        public async Task<bool> UsernameExists(object pData)
        {
            try
            {
                pData = JsonConvert.DeserializeObject(pData.ToString());

                bool vRet = await _restClient.WebApiCall<bool>($"UsernameExists", pData, Method.Post);

                return vRet;
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }


        public async Task<bool> CheckNotesExistOnGroupID(int pEmployeeGroupID)
        {
            try
            {
                var vUrl = "CheckNotesExistOnGroupID?pEmployeeGroupID=" + pEmployeeGroupID;

                return await _restClient.WebApiCall<bool>(vUrl, Method.Get);
            }
            catch (System.Exception ex)
            {
                throw;
            }
        }


    }
}
