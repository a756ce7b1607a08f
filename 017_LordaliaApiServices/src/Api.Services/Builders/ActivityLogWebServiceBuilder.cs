using System;
using Infrastructure.Common.Helpers;
using Infrastructure.Common.Structs;
using System.Collections.Generic;
using Lordalia.Api.Services.Communication;
using AutoMapper;
using System.Threading.Tasks;
using RestSharp;
using Infrastructure.Common.Enums;

namespace Lordalia.Api.Services.Builders
{
    public class ActivityLogWebServiceBuilder
    {
        #region Fields and Properties


        private IMapper _mapper;
        private ICommunicationWrapper _restClient;

        #endregion

        #region Constructor

        public ActivityLogWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the categories for a specific app type
        /// </summary>
        /// <param name="pCurrentApp">The current app to load the categories for</param>
        /// <returns>The list of categories</returns>
        public async Task<List<Categories>> LoadCategories(ShAppTypes pCurrentApp)
        {
            try
            {
                return await _restClient.WebApiCall<List<Categories>>("LoadCategories?pCurrentApp=" + pCurrentApp.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Loads all the Activities for the selected dates
        /// </summary>
        /// <param name="pStartDate">The start date of the search</param>
        /// <param name="pEndDate">The end date of the search</param>
        /// <param name="pResID">The reservation that the activity is for</param>
        /// <param name="pTableName">Table name that the Activity is linked to</param>
        /// <param name="pSearchDates">Search the dates</param>
        /// <returns>THe list of activities for the dates selected</returns>
        public async Task<List<ActivityDetails>> GetActivities(DateTime pStartDate, DateTime pEndDate, int pResID, string pTableName, bool pSearchDates)
        {
            try
            {
                return await _restClient.WebApiCall<List<ActivityDetails>>("GetActivities?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd") + "&pResID=" + pResID.ToString() + "&pTableName=" + pTableName +
                                                                          "&pSearchDates=" + pSearchDates.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Loads all the activities for the selected dates and categories
        /// </summary>
        /// <param name="pStartDate">The start date of the search</param>
        /// <param name="pEndDate">The end date of the search</param>
        /// <param name="pResID">The reservation that the activity is for</param>
        /// <param name="pCategoryID">The category filter</param>
        /// <param name="pTableName">Table name that the Activity is linked to</param>
        /// <param name="pSearchDates">Search the dates</param>
        /// <param name="pUserID">The User ID (used for the memo)</param>
        /// <param name="pOnReservation">Is this loaded on the reservation or not (used for the memo)</param>
        /// <returns>THe list of activities for the dates selected</returns>
        public async Task<List<ActivityDatatableView>> GetActivitiesWithCategories(DateTime pStartDate, DateTime pEndDate, int pResID, string pTableName, bool pSearchDates, int pCategoryID, int pUserID, bool pOnReservation)
        {
            try
            {
                return await _restClient.WebApiCall<List<ActivityDatatableView>>("GetActivitiesWithCategories?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd") + "&pResID=" + pResID.ToString() + "&pTableName=" + pTableName +
                                                                                 "&pSearchDates=" + pSearchDates.ToString() + "&pCategoryID=" + pCategoryID.ToString() + "&pUserID=" + pUserID.ToString() + "&pOnReservation=" + pOnReservation.ToString(), Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the activities for online portal selected from Razor front end
        /// </summary>
        /// <param name="pActivities"></param>
        /// <param name="pCategoryID"></param>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public async Task<List<ActivityDatatableView>> ActivitiesLoadWeb(List<ActivityDetails> pActivities, int pCategoryID, int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ActivityDatatableView>>("ActivitiesLoadWeb?pCategoryID=" + pCategoryID.ToString() + "&pUserID=" + pUserID.ToString(), pActivities, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adding book activites from LordaliaOP Reservation form, /Reservation/AddActivity/
        /// Online booking a single activity
        /// Or Lordalia Admin.dll if only booking one activity /ShortTermBookingItemControl/
        /// </summary>
        /// <param name="pActivityData"></param>
        /// <param name="pIsGroup"> pIsGroup = false(send email saying booked individually), pIsGroup = true(dont send email) </param>
        /// <returns></returns>
        public async Task<bool> AddActivity(ActivityDetails pActivityData, bool pIsGroup)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("AddActivity?pIsGroup=" + pIsGroup.ToString(), pActivityData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
