using AutoMapper;
// using Infrastructure.Common.Interfaces; (no such namespace: nothing of it is used)
using Infrastructure.Common.Structs;
using RestSharp;

namespace Lordalia.Api.Services.Builders;

public class SurveysWebServiceBuilder
{
    private IMapper _mapper;
    private Communication.ICommunicationWrapper _restClient;

    public SurveysWebServiceBuilder(IMapper mapper, Communication.ICommunicationWrapper restClient)
    {
        _mapper = mapper;
        _restClient = restClient;
    }

    /// <summary>
    /// Load a Survey
    /// </summary>
    /// <param name="pBDCReviewID">Booking.com review ID</param>
    /// <returns>A survey info object</returns>
    public async Task<Survey> GetSurvey(string pBDCReviewID)
    {
        try
        {
            return await _restClient.WebApiCall<Survey>($"GetSurvey?pBDCReviewID={pBDCReviewID}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    /// <summary>
    /// Load a Survey
    /// </summary>
    /// <param name="pSurveyID">The ID of the survey</param>
    /// <returns>A survey info object</returns>
    public async Task<Survey> GetSurvey1(int pSurveyID)
    {
        try
        {
            return await _restClient.WebApiCall<Survey>($"GetSurvey1?pSurveyID={pSurveyID}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    /// <summary>
    /// Get the reservations for surveys
    /// </summary>
    /// <param name="pActiveVenue">Active venue</param>
    /// <param name="pGuestSurvInterface">Send on if interested in guest survey</param>
    /// <param name="pActivateTorqueInterface">Get or not the torque interface reservation</param>
    /// <param name="pActiveCampaign">True if Guest Survey Campaign</param>
    /// <returns>List of reservations</returns>
    public async Task<List<SurveyInfo>> LoadSurveyReservations(int pActiveVenue, bool pGuestSurvInterface, bool pActivateTorqueInterface, bool pActiveCampaign)
    {
        try
        {
            return await _restClient.WebApiCall<List<SurveyInfo>>($"LoadSurveyReservations?pActiveVenue={pActiveVenue}&pGuestSurvInterface={pGuestSurvInterface}&pActivateTorqueInterface={pActivateTorqueInterface}&pActiveCampaign={pActiveCampaign}", Method.Get);
        }
        catch (Exception)
        {

            throw;
        }
    }

    /// <summary>
    /// Update contacts uploaded
    /// </summary>
    /// <param name="pData">Uploaded contacts</param>
    public async Task UpdateContactsActiveCamp(List<ContactsActiveCamp> pData)
    {
        try
        {
            await _restClient.WebApiCall("UpdateContactsActiveCamp", pData);
        }
        catch (Exception)
        {

            throw;
        }
    }

    /// <summary>
    /// Update Survey Uploaded
    /// </summary>
    /// <param name="pData">query.SelectNodes("/MDB/query")</param>
    public async Task UpdateReserSurveyUploaded(System.Xml.XmlNodeList pData)
    {
        try
        {
            await _restClient.WebApiCall("UpdateReserSurveyUploaded", pData);
        }
        catch (Exception)
        {

            throw;
        }
    }

    /// <summary>
    /// Update Survey Uploaded 2
    /// </summary>
    /// <param name="pActivateTorqueInterface">Torque interface active</param>
    public async Task UpdateReserSurveyUploaded2(Boolean pActivateTorqueInterface)
    {
        try
        {
            await _restClient.WebApiCall($"UpdateReserSurveyUploaded2?pActivateTorqueInterface={pActivateTorqueInterface}");
        }
        catch (Exception)
        {

            throw;
        }
    }

    /// <summary>
    /// Answer to BDC
    /// </summary>
    /// <param name="pSurvey">Survey dto</param>
    /// <param name="pActiveUserID">Active User ID</param>
    /// <returns>A <see cref="Infrastructure.Common.Structs.ResponseStruct"/></returns>
    public async Task<ResponseStruct> ReplyToBDCReview(Survey pSurvey, int pActiveUserID)
    {
        try
        {
            return await _restClient.WebApiCall<ResponseStruct>($"ReplyToBDCReview?pActiveUserID={pActiveUserID}", pSurvey, Method.Post);
        }
        catch (Exception)
        {

            throw;
        }
    }

}
