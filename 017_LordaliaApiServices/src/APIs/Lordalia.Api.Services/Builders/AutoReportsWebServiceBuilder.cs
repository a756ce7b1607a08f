/*
 * Forwards automated-report requests to a remote web API through ICommunicationWrapper. Each
 * method builds the endpoint name with its query string and returns the deserialized result. Reads
 * and deletes use GET, while running and saving use POST. The catch blocks rethrow, so errors
 * reach the caller unchanged.
 */
using AutoMapper;

using Infrastructure.Common.Models;

using Lordalia.Api.Services.Communication;

namespace Lordalia.Api.Services.Builders;

public class AutoReportsWebServiceBuilder
{
    private IMapper _mapper;
    private ICommunicationWrapper _restClient;

    public AutoReportsWebServiceBuilder(IMapper mapper, ICommunicationWrapper restClient)
    {
        _mapper = mapper;
        _restClient = restClient;
    }

    public async Task<bool> DeleteAutomaticReport(int pAutoReportID, int pUserID)
    {
        try
        {
            // Deletion goes over GET, with both IDs in the query string.
            return await _restClient.WebApiCall<bool>(
                $"DeleteAutomatedReport?pAutoReportID={pAutoReportID}&pUserID={pUserID}",
                RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<AutomatedReportsModel>> GetAutomaticReports()
    {
        try
        {
            return await _restClient.WebApiCall<List<AutomatedReportsModel>>("GetAutomatedReports",
                RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task DoAutomatedReports(int pReconID, int pAutoReportType)
    {
        // The bool the call returns is awaited and then discarded.
        await _restClient.WebApiCall<bool>($"DoAutomatedReports?pReconID={pReconID}&pAutoReportType={pAutoReportType}",
            RestSharp.Method.Post);
    }

    public async Task<AutomatedReportsModel> SaveAutomaticReport(AutomatedReportsModel pAutoReport, int pUserID)
    {
        try
        {
            // The report travels as the POST body; only the user ID is in the query.
            return await _restClient.WebApiCall<AutomatedReportsModel>($"SaveAutomatedReport?pUserID={pUserID}",
                pAutoReport,
                RestSharp.Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }
}
