/*
 * Reads day-end and arrival data from a remote web API through ICommunicationWrapper with GET
 * calls, and returns the deserialized lists. The aliases bind DayEndModel and
 * DayEndTransactionModel to the Structs namespace, so those names resolve there rather than to any
 * same-named type in the other imported namespaces.
 */
using DayEndTransactionModel = Infrastructure.Common.Structs.DayEndTransactionModel;
using DayEndModel = Infrastructure.Common.Structs.DayEndModel;
using AutoMapper;

using Infrastructure.Common.IntegrationsAPI.Models;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

using Lordalia.Api.Services.Communication;

namespace Lordalia.Api.Services.Builders;

public class BookingTrustWebserviceBuilder
{
    private IMapper _mapper;
    private ICommunicationWrapper _restClient;

    public BookingTrustWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
    {
        _mapper = mapper;
        _restClient = restClient;
    }

    public async Task<List<DayEndModel>> ListDayEnds()
    {
        return await _restClient.WebApiCall<List<DayEndModel>>("ListDayEnds", RestSharp.Method.Get);
    }

    public async Task<List<ReservationArrivalModel>> ListReservationsArriving(string pStartDate, string pEndDate)
    {
        // The date strings go into the query exactly as passed, with no formatting or escaping.
        return await _restClient.WebApiCall<List<ReservationArrivalModel>>(
            $"ListReservationsArriving?pStartDate={pStartDate}&pEndDate={pEndDate}", RestSharp.Method.Get);
    }

    public async Task<List<DayEndTransactionModel>> ListDayEndTransactions(int pDayEndNo)
    {
        return await _restClient.WebApiCall<List<DayEndTransactionModel>>(
            $"ListDayEndTransactions?pDayEndNo={pDayEndNo}", RestSharp.Method.Get);
    }
}
