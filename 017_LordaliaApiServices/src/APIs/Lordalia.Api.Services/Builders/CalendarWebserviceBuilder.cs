/*
 * Serves the booking calendar from a remote web API through ICommunicationWrapper. This covers
 * rooms, room types, reservations, allocations, waitlists, availability, room statuses, user
 * calendar settings, temporary reservation storage and guest online comments. Each method builds
 * an endpoint name whose query carries IDs, flags and dates formatted as yyyy-MM-dd, sends lists
 * or models as the POST body, and returns the deserialized reply; catch blocks rethrow unchanged.
 * LoadAllCalendarRooms is the only method that alters results, turning each room's Color values
 * into "#RRGGBB" strings with ConvertColorToString.
 */
using System.Drawing;

using AutoMapper;

using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

using Lordalia.Api.Services.Communication;

namespace Lordalia.Api.Services.Builders;

public class CalendarWebserviceBuilder
{
    private IMapper _mapper;
    private ICommunicationWrapper _restClient;

    public CalendarWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
    {
        _mapper = mapper;
        _restClient = restClient;
    }

    /// <summary>
    /// Parses a comma-separated colour such as "255, 10, 20, 30"; int.Parse accepts the spaces
    /// around each number. Four or more values are read as A,R,G,B and alpha is dropped, so that
    /// example gives "#0A141E". Three values are read as R,G,B. Fewer than three values throw on
    /// indexing, and any value outside 0-255 makes FromArgb throw.
    /// </summary>
    private static string getHtmlColor(string pARGB)
    {
        int[] decimals = pARGB.Split(',').Select(int.Parse).ToArray();
        if (decimals.Length > 3)
            return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(decimals[1], decimals[2], decimals[3]));

        return System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(decimals[0], decimals[1], decimals[2]));
    }

    public static string ConvertColorToString(System.Drawing.Color color)
    {
        // Formats the colour as '#' plus two uppercase hex digits per channel, ignoring alpha:
        // Color.FromArgb(128, 255, 0, 16) gives "#FF0010".
        return $"#{color.R:X2}{color.G:X2}{color.B:X2}";
    }

    public async Task<List<ConferenceCalenderReservation>> GetConfDayCalReservations(DateTime pDate, int pConfTypeID, int pLocationID, int pView)
    {
        List<ConferenceCalenderReservation> ret = new List<ConferenceCalenderReservation>();
        try
        {
            // Only the date part is sent; the yyyy-MM-dd format drops the time of pDate.
            return await _restClient.WebApiCall<List<ConferenceCalenderReservation>>($"GetConfDayCalReservations?pDate={pDate.ToString("yyyy-MM-dd")}&pConfTypeID={pConfTypeID}&pLocationID={pLocationID}&pView={pView}", RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }
    public async Task<List<CalendarRoom>> LoadAllCalendarRooms(bool pIsConf)
    {
        try
        {
            List<CalendarRoom> ret=await _restClient.WebApiCall<List<CalendarRoom>>($"LoadAllCalendarRooms?pIsConf={pIsConf}", RestSharp.Method.Get);
            // A null reply throws at ret.Count; an empty list is returned as is.
            for(int i=0;i<ret.Count;i++)
            {
                CalendarRoom resRoom = ret[i];
                // The exact text "1, 1, 1, 1" marks a room without a status colour and becomes an
                // empty string. Any other value is replaced by the hex form of StatusColorC rather
                // than parsed from the text.
                if (resRoom.StatusColor=="1, 1, 1, 1")
                {
                    resRoom.StatusColor = string.Empty;
                }
                else 
                {
                    resRoom.StatusColor = ConvertColorToString(resRoom.StatusColorC);
                }
                // The status fore, fore and back colours are always rewritten from their Color
                // fields.
                resRoom.StatusForeColor = ConvertColorToString(resRoom.StatusForeColorC);
                resRoom.ForeColor= ConvertColorToString(resRoom.ForeColorC);
                resRoom.BackColor = ConvertColorToString(resRoom.BackColorC);
                // Storing the local back keeps the changes even if CalendarRoom is a value type,
                // where the local would be a copy.
                ret[i] = resRoom;
            }
            return ret;
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<ConferenceRoomTypeStruct>> GetConferenceRoomTypes()
    {
        try
        {
            return await _restClient.WebApiCall<List<ConferenceRoomTypeStruct>>("GetConferenceRoomTypes", RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }
    public async Task<List<TypeStruct>> LoadAllCalendarRoomTypes()
    {
        try
        {
            var p = await _restClient.WebApiCall<List<TypeStruct>>("LoadAllCalendarRoomTypes", RestSharp.Method.Get);
            return p;
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<CalendarRoomTypeAvailability>> GetAvailability(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            // The endpoint name differs from the method name: GetAvailability calls
            // GetCalendarRoomTypeAvailability, with both dates cut to yyyy-MM-dd.
            return await _restClient.WebApiCall<List<CalendarRoomTypeAvailability>>(
                $"GetCalendarRoomTypeAvailability?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}",
                RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<CalendarReservation>> LoadAllReservations(DateTime pStartDate, DateTime pEndDate,
        CalendarType pCalendarType, List<int> pProductIDs)
    {
        try
        {
            // The calendar type enum is written into the query by name, and the product IDs form
            // the POST body.
            return await _restClient.WebApiCall<List<CalendarReservation>>(
                $"LoadAllCalendarReservations?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pCalendarType={pCalendarType}",
                pProductIDs, RestSharp.Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<AllocationModel>> LoadAllAllocations(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<List<AllocationModel>>(
                $"LoadAllCalendarAllocations?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}",
                RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<CalendarWaitlist>> LoadAllWaitlists(DateTime pStartDate, DateTime pEndDate)
    {
        try
        {
            return await _restClient.WebApiCall<List<CalendarWaitlist>>(
                $"LoadAllCalendarWaitlists?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}",
                RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<CalendarRoomStatus>> LoadRoomStatuses()
    {
        try
        {
            // The endpoint called is GetCalendarRoomStatuses, not the method name.
            return await _restClient.WebApiCall<List<CalendarRoomStatus>>("GetCalendarRoomStatuses", RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<CalendarProperties> GetUserCalendarSettings(int pUserID)
    {
        try
        {
            // The user ID selects whose saved calendar properties come back.
            return await _restClient.WebApiCall<CalendarProperties>($"GetUserCalendarProperties?pUserID={pUserID}", RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> UpdateRoomStatus(int pProductID, int pProductStatusID)
    {
        try
        {
            // Both IDs travel in the query, so the POST body is null.
            return await _restClient.WebApiCall<bool>(
                $"UpdateRoomStatus?pProductID={pProductID}&pProductStatusID={pProductStatusID}", null,
                RestSharp.Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }
    public async Task<bool> UpdateUsersCalendarSettings(CalendarProperties pCalendarSettings)
    {
        try
        {
            // The whole settings object is posted as the body.
            return await _restClient.WebApiCall<bool>("UpdateUsersCalendarProperties", pCalendarSettings, RestSharp.Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<ResponseStruct> MoveReservationsToTempStorage(List<int> pReservationIDs, int pActiveUserID)
    {
        try
        {
            // The reservation IDs are the POST body, and the acting user ID goes in the query.
            return await _restClient.WebApiCall<ResponseStruct>(
    $"MoveReservationToTempStorage?pActiveUserID={pActiveUserID}", pReservationIDs,
                RestSharp.Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> TempStorageHasReservations(int pVenueID)
    {
        try
        {
            return await _restClient.WebApiCall<bool>(
                $"TempStorageHasReservations?pVenueID={pVenueID}", RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<CalendarTempStorageReservation>> GetTempStorageReservations(int pVenueID)
    {
        try
        {
            return await _restClient.WebApiCall<List<CalendarTempStorageReservation>>(
                $"GetTempStorageReservations?pVenueID={pVenueID}", RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> HasGuestOnlineComments()
    {
        try
        {
            return await _restClient.WebApiCall<bool>("HasGuestOnlineComments", RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<GuestOnlineMessage>> GetGuestOnlineComments(bool pViewHistoric, DateTime pStartDate,
        DateTime pEndDate)
    {
        try
        {
            // String interpolation writes pViewHistoric as "True" or "False", and both dates lose
            // their time part.
            return await _restClient.WebApiCall<List<GuestOnlineMessage>>(
                $"GetGuestOnlineComments?pViewHistoric={pViewHistoric}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}",
                RestSharp.Method.Get);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<List<RoomDisplayRate>> GetCalendarRoomDisplayRate(DateTime pDate, int pProductTypeID)
    {
        try
        {
            var p = await _restClient.WebApiCall<List<RoomDisplayRate>>($"GetCalendarRoomDisplayRate?pDate={pDate.ToString("yyyy-MM-dd")}&pProductTypeID={pProductTypeID}", RestSharp.Method.Get);
            return p;
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<bool> ActionRemoveGuestOnlineComments(List<int> pCommentIDs, int pActiveUserID)
    {
        try
        {
            // The comment IDs to remove are the POST body, with the acting user ID in the query.
            return await _restClient.WebApiCall<bool>($"ActionRemoveGuestOnlineComments?pActiveUserID={pActiveUserID}",
                pCommentIDs, RestSharp.Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task<ResponseStruct> ConvertGuestOnlineComment(GuestOnlineMessage pMessage, int pActiveUserID)
    {
        try
        {
            // The full message is the POST body, and the reply is deserialized into a
            // ResponseStruct.
            return await _restClient.WebApiCall<ResponseStruct>(
                $"ConvertGuestOnlineComment?pActiveUserID={pActiveUserID}", pMessage, RestSharp.Method.Post);
        }
        catch (Exception)
        {
            throw;
        }
    }
}
