/*
 * Relays automated correspondence work to a remote web API through ICommunicationWrapper: listing,
 * reading, saving and deleting entries, triggering runs and syncing documents for venues. Each
 * method builds the endpoint name, puts any IDs in the query string and any payload in the POST
 * body, and returns the deserialized reply. Only DoWebsiteAutomatedCorrespondence reshapes its
 * input, using AutoMapper before sending. The catch blocks rethrow without change.
 */
using AutoMapper;

using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

using Lordalia.Api.Services.Communication;

namespace Lordalia.Api.Services.Builders;

public class AutomatedCorrespondencegWebserviceBuilder
{
    private IMapper _mapper;
    private ICommunicationWrapper _restClient;

    public AutomatedCorrespondencegWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
    {
        _mapper = mapper;
        _restClient = restClient;
    }

    public async Task<List<AutomateWebCorrespondenceModel>> GetAutomatedCorrespondenceList()
    {
        try
        {
            List<AutomateWebCorrespondenceModel> entries =
                await _restClient.WebApiCall<List<AutomateWebCorrespondenceModel>>("GetAutomatedCorrespondenceList",
                    RestSharp.Method.Get);

            return entries;
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> DeleteAutomateCorrespondenceEntry(int pEntryID)
    {
        try
        {
            // Deletion is sent as GET, with the entry ID in the query.
            return await _restClient.WebApiCall<bool>($"DeleteAutomateCorrespondenceEntry?pEntryID={pEntryID}",
                RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<EntryDetails> GetAutomatedEntryDetails(int pEntryID)
    {
        try
        {
            return await _restClient.WebApiCall<EntryDetails>($"GetAutomatedEntryDetails?pEntryID={pEntryID}",
                RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<AutomateWebCorrespondenceModel> SaveAutomatedCorrespondenceEntry(
        AutomateWebCorrespondenceModel pEntry)
    {
        try
        {
            // The entry is the POST body, and the saved entry comes back as the reply.
            return await _restClient.WebApiCall<AutomateWebCorrespondenceModel>("SaveAutomatedCorrespondenceEntry", pEntry,
                RestSharp.Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> DoWebsiteAutomatedCorrespondence(IBackEndAutoamtedCorrespondenceStruct pData)
    {
        try
        {
            // The interface value is copied into the concrete struct. OldRes is always sent as
            // null. NewRes needs an AutoMapper map from StructuredReservationModel to
            // SdhReservationModel, or Map throws.
            BackEndAutoamtedCorrespondenceStruct data = new()
            {
                AutomatedType = pData.AutomatedType, OldRes = null,
                NewRes = _mapper.Map<StructuredReservationModel, SdhReservationModel>(pData.NewRes),
                Trans = pData.Trans
            };
            return await _restClient.WebApiCall<bool>("DoWebsiteAutomatedCorrespondence", data, RestSharp.Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task DoAutomatedCorrespondence()
    {
        try
        {
            // The non-generic call returns no value, so callers get nothing back to check.
            await _restClient.WebApiCall("DoAutomatedCorrespondence", RestSharp.Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> SyncAutoDocs(List<int> pVenueIDs)
    {
        try
        {
            // The venue ID list is the POST body. Only ApplicationException is caught and
            // rethrown; other exceptions propagate as well.
            return await _restClient.WebApiCall<bool>("SyncAutoDocs", pVenueIDs, RestSharp.Method.Post);
        }
        catch (ApplicationException)
        {
            throw;
        }
    }
}
