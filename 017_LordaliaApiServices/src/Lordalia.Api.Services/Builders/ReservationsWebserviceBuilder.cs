/*
 * Exposes the reservation endpoints of a remote web API as typed async methods. Each public method
 * builds a relative endpoint string with a query string and passes it to the shared
 * ICommunicationWrapper, along with an optional request body and an HTTP verb, then returns the
 * deserialised reply. Free text goes through encodeQueryValue, dates through fixed format strings,
 * and numbers and bools through their default string conversion. Callers work with
 * StructuredReservationModel while the API takes SdhReservationModel, and the injected AutoMapper
 * instance converts between the two; many methods first fetch the stored reservation and overlay
 * the caller's copy onto it. Only GetOnlinePortalReservation combines several calls into one
 * result and keeps exceptions from reaching its caller.
 */
using ResponseStruct = Infrastructure.Common.Structs.ResponseStruct;
using DownloadStruct = Infrastructure.Common.Structs.DownloadStruct;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.OnlinePortal.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Http;
using RestSharp;
using Lordalia.Api.Services.Communication;
using Lordalia.Domain.DTOs.ChannelManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// The class keeps no per-call state. Its two dependencies are set once in the constructor and
    /// only read after that, so successive calls don't depend on one another's order.
    /// </summary>
    public class ReservationsWebserviceBuilder
    {
        /// <summary>
        /// Converts between StructuredReservationModel and SdhReservationModel, including lists of
        /// them. It is used in two ways: Map&lt;TSource, TDest&gt;(x) builds a fresh destination,
        /// and Map(source, existing) fills an object that was already loaded from the API.
        /// </summary>
        private AutoMapper.IMapper _mapper;
        /// <summary>
        /// Carries every HTTP exchange in this class. The endpoint strings passed to it hold only a
        /// name and a query, with no host, so the wrapper has to supply the address.
        /// </summary>
        private ICommunicationWrapper _restClient;


        /// <summary>
        /// Neither argument is checked for null. A null mapper or client only shows up as a
        /// NullReferenceException in the first method that uses it.
        /// </summary>
        public ReservationsWebserviceBuilder(AutoMapper.IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;
            _restClient = restClient;
        }


        /// <summary>
        /// builder call for RemoveAllocations
        /// </summary>
        /// <param name="pAllocations"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> RemoveAllocations(List<AllocationModel> pAllocations, int pActiveUserID)
        {
            try
            {
                // Sends a POST such as RemoveAllocations?pActiveUserID=7 for user 7, with the
                // allocation list as the request body. The bool in the reply is returned
                // unchanged.
                return await _restClient.WebApiCall<bool>("RemoveAllocations?pActiveUserID=" + pActiveUserID,
                                pAllocations, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                // A bare throw rethrows the caught exception with its original stack trace. This
                // catch, like the identical ones in the methods below, leaves failures exactly as
                // the wrapper raised them, so callers have to handle transport and deserialisation
                // errors themselves.
                throw;
            }

        }


        /// <summary>
        /// builder call for SaveAllocations
        /// </summary>
        /// <param name="pAllocations"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> SaveAllocations(List<AllocationModel> pAllocations, int pActiveUserID)
        {
            try
            {
                // Same shape as RemoveAllocations: the user ID is the only query value and the
                // allocations go in the POST body. An empty list is still sent, and what happens
                // to it is up to the API.
                return await _restClient.WebApiCall<bool>("SaveAllocations?pActiveUserID=" + pActiveUserID,
                                 pAllocations, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// builder call for GetAllAllocations
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public async Task<IList<AllocationModel>> GetAllAllocations(int pVenueID)
        {
            try
            {
                // A GET whose only filter is the venue ID, for example
                // GetAllAllocations?pVenueID=3. The reply is read as List<AllocationModel> and
                // returned through IList, so list-only members need a cast.
                return await _restClient.WebApiCall<List<AllocationModel>>("GetAllAllocations?pVenueID=" + pVenueID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// builder call for SetConfirmationDocumentSent
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pSent"></param>
        /// <returns></returns>
        public async Task<bool> SetConfirmationDocumentSent(int pReservationID, bool pSent)
        {
            try
            {
                // Concatenating a bool into a string gives True or False. Reservation 42 with
                // pSent true therefore becomes
                // SetConfirmationDocumentSent?pReservationID=42&pSent=True.
                return await _restClient.WebApiCall<bool>("SetConfirmationDocumentSent?pReservationID=" + pReservationID + "&pSent=" + pSent,
                                   RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// builder call for GetAllocatableRooms
        /// </summary>
        /// <param name="pFromDate"></param>
        /// <param name="pToDate"></param>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public async Task<IList<AllocatableRoom>> GetAllocatableRooms(DateTime pFromDate, DateTime pToDate, int pVenueID)
        {
            try
            {
                // Both dates are formatted as yyyy-MM-dd, which drops the time of day. Any two
                // DateTime values on the same calendar days produce the same request, and the
                // venue ID leads the query.
                return await _restClient.WebApiCall<List<AllocatableRoom>>("GetAllocatableRooms?pVenueID=" + pVenueID +
                                "&pFromDate=" + pFromDate.ToString("yyyy-MM-dd") + "&pToDate=" + pToDate.ToString("yyyy-MM-dd"),
                                    RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// builder call for GetOtherReservations
        /// </summary>
        /// <param name="pGroupResID"></param>
        /// <param name="pGroupOnly"></param>
        /// <returns></returns>
        public async Task<List<ResInfo>> GetOtherReservations(int pGroupResID, Boolean pGroupOnly)
        {
            try
            {
                // The group reservation ID goes as an integer and pGroupOnly as True or False
                // text. The ResInfo list is returned in the order the API gives it.
                return await _restClient.WebApiCall<List<ResInfo>>("GetOtherReservations?pGroupResID=" + pGroupResID + "&pGroupOnly=" + pGroupOnly,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetAllocatableResContactsInfo
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pIsGroup"></param>
        /// <param name="pIsConf"></param>
        /// <returns></returns>
        public async Task<List<ResInfo>> GetAllocatableResContactsInfo(int pResID, Boolean pIsGroup, Boolean pIsConf)
        {
            try
            {
                // Puts three values in the query, for example
                // pResID=42&pIsGroup=True&pIsConf=False. No body is sent.
                return await _restClient.WebApiCall<List<ResInfo>>("GetAllocatableResContactsInfo?pResID=" + pResID +
                            "&pIsGroup=" + pIsGroup + "&pIsConf=" + pIsConf,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetAvailableProductTypes
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <param name="pIs24Hours"></param>
        /// <returns></returns>
        public async Task<List<AvailableProductType>> GetAvailableProductTypes(DateTime pStartDate, DateTime pEndDate, bool pIs24Hours)
        {
            try
            {
                // Sends the range as date only (yyyy-MM-dd). GetAvailableRooms below uses the same
                // parameter names but adds a time of day, so the two calls can send different
                // values for the same DateTime arguments.
                return await _restClient.WebApiCall<List<AvailableProductType>>("GetAvailableProductTypes?pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + 
                                    "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd") + "&pIs24Hours=" + pIs24Hours,
                                        RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// builder call for IsRedFlagAccount
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public async Task<Boolean> IsRedFlagAccount(int pAccountID)
        {
            try
            {

                // A GET with the account ID as its only input. The bool verdict comes from the
                // API, and no check is made here before the call.
                return await _restClient.WebApiCall<Boolean>("IsRedFlagAccount?pAccountID=" + pAccountID,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// builder call for GetAvailableRooms
        /// </summary>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <param name="pIs24Hours"></param>
        /// <returns></returns>
        public async Task<List<AllAvailableWizardRooms>> GetAvailableRooms(DateTime pStartDate, DateTime pEndDate, bool pIs24Hours)
        {
            try
            {

                // Both dates keep their time as yyyy-MM-dd HH:mm:ss, so two start times on the
                // same day are sent as different requests. In a .NET custom format, the colons
                // stand for the current culture's time separator.
                return await _restClient.WebApiCall<List<AllAvailableWizardRooms>>("GetAvailableRooms?pStartDate=" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + 
                                "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pIs24Hours=" + pIs24Hours,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// builder call for GetReservation
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        public async Task<ReservationSummary> GetReservationSummary(int pReservationID)
        {
            try
            {
                // Calls the same GetReservation endpoint as GetReservation and
                // GetStructuredReservation. Here the reply is read directly into a
                // ReservationSummary, with no mapper step.
                return await _restClient.WebApiCall<ReservationSummary>("GetReservation?pReservationID=" + pReservationID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for SetVirtualCreditCardAsProcessed
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        public async Task<bool> SetVirtualCreditCardAsProcessed(int pReservationID)
        {
            try
            {
                // A GET carrying only the reservation ID. The bool is the API's answer, returned
                // as is.
                return await _restClient.WebApiCall<bool>("SetVirtualCreditCardAsProcessed?pReservationID=" + pReservationID,
                                 RestSharp.Method.Get);
            }
            catch
            {
                // A catch without an exception type acts the same as catch (Exception) here: the
                // exception is rethrown unchanged.
                throw;
            }
        }

        /// <summary>
        /// builder call for GetReservation
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        public async Task<StructuredReservationModel> GetStructuredReservation(int pReservationID)
        {
            try
            {
                // First loads the stored reservation in the API's SdhReservationModel shape, using
                // the same endpoint GetReservation calls.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservationID,
                                        RestSharp.Method.Get);
                // Converts the loaded reservation into a new StructuredReservationModel through
                // the mapper. No field is changed by hand.
                return _mapper.Map<SdhReservationModel, StructuredReservationModel>(lReservation);
            }
            catch (Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// builder call for GetReservation
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        public async Task<SdhReservationModel> GetReservation(int pReservationID)
        {
            try
            {
                // Returns the API shape as it arrives, with no mapping. GetStructuredReservation
                // sends the same request and maps the reply.
                return await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservationID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetReservation
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        public async Task<ReservationModel> GetOnlinePortalReservation(int pReservationID)
        {
            // Starts as an empty model so that the early return and the catch always have
            // something to return. Every exit of this method returns a non-null ReservationModel.
            ReservationModel onlinePortalRes = new ReservationModel();

            try
            {
                // Loads the title lookup list first. It is only used later to turn each contact's
                // TitleID into a name, but if this call fails the catch returns the empty model.
                List<SdlLookupElement> titles = await _restClient.WebApiCall<List<SdlLookupElement>>("GetLookupTitles",
                                                RestSharp.Method.Get);

                // The second call fetches the reservation itself. If it returns null, reading
                // ReservationID in the next check throws, and the catch hands back the empty
                // model.
                SdhReservationModel pmsRes = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservationID,
                                                RestSharp.Method.Get);

                // A negative ReservationID from the API counts as "not found". The untouched empty
                // model is returned and no further calls are made.
                if (pmsRes.ReservationID < 0)
                {
                    // Returns the model with every property at its default, the same result the
                    // catch gives for a failure before the copy step.
                    return onlinePortalRes;
                }

                // Replaces the empty model with one copied from the stored reservation. Fields the
                // reservation can't supply get placeholders: empty strings, 0, or -1 for row IDs.
                // Nights truncates the day span, so an arrival at 14:00 with departure two days
                // later at 10:00 is 1.83 days, cast to 1. Contacts stays null when the stored list
                // is null. Otherwise each Title is the name of the lookup entry whose ID equals
                // TitleID, or null when none matches.
                onlinePortalRes = new ReservationModel()
                {
                    Adults = pmsRes.Adults,
                    Child1 = pmsRes.Child1,
                    Child2 = pmsRes.Child2,
                    Child3 = pmsRes.Child3,
                    DateArrival = pmsRes.DateArrival,
                    DateDepart = pmsRes.DateDeparture,
                    DateCreated = pmsRes.DateCreated,
                    GroupName = pmsRes.GroupName,
                    Nights = (int)(pmsRes.DateDeparture - pmsRes.DateArrival).TotalDays,
                    RateNameID = pmsRes.RateNameID,
                    ReservationID = pmsRes.ReservationID,
                    ReferenceWeb = pmsRes.WebResNumber,
                    VenueID = pmsRes.VenueID,
                    ChannelID = pmsRes.ChannelID,
                    Status = pmsRes.ReservationStatusID,
                    GroupFolio = pmsRes.GroupReservationFolio,
                    AgentName = "",
                    AgentID = 0,
                    CurrencySymbol = "",
                    CreatedBy = "",
                    VenueName = "",
                    HasOutstandingNote = false,
                    RowReservationID = -1,
                    GuestName = "",
                    CreatedByOnlinePortalUserID = -1,
                    GlobalGroupFolio = -1,
                    RoomTypeName = "",
                    ProductTypeID = 0,
                    RateName = "",
                    ExtrasAmount = 0.00M,
                    Amount = 0.00M,
                    Contacts = pmsRes.Contacts?.Select(c => new ContactModel()
                    {
                        Email = c.EmailAddress,
                        FirstName = c.Firstname, 
                        LastName = c.Lastname,
                        RowContactID = -1,
                        Cell = c.TelNumberCell,
                        Title = titles.Find(t => t.ID == c.TitleID)?.name
                    })?.ToList()
                };

                // Requests the reservation's transactions with a POST and a null body, so every
                // value is in the query; pIsGroup is always sent as false here.
                List<SdhTransactionModel> transactions = await _restClient.WebApiCall<List<SdhTransactionModel>>("GetReservationGroupTransactions?pReservationID=" + pReservationID + "&pIsGroup=false",
                                                        null, RestSharp.Method.Post);

                // If the API returns a null list, the foreach throws. The catch then returns the
                // copied model with Amount and ExtrasAmount both still 0.
                foreach (var transaction in transactions)
                {
                    // Payment, levy and expense lines are skipped before the type switch. Only
                    // lines with none of those three IDs above zero can add to the totals.
                    if (transaction.PaymentTypeID > 0 || transaction.LevyID > 0 || transaction.ExpenseTypeID > 0)
                    {
                        continue;
                    }

                    // Each counted line adds AmountInclLevies when that value is positive and its
                    // plain Amount otherwise. A line of 1000 with 1050 including levies adds 1050,
                    // and a line with 0 including levies adds 1000.
                    switch(transaction.ProductTypeType)
                    {
                        // Accommodation lines, with or without breakfast, always go to the main
                        // Amount, whatever package they belong to.
                        case ProductTypeTypes.Accommodation:
                        case ProductTypeTypes.AccommodationBreakfast:
                            // Applies the same incl-levies-first rule as the meal and venue
                            // branches, so all three sums are built on the same basis.
                            onlinePortalRes.Amount += transaction.AmountInclLevies > 0.00M ? transaction.AmountInclLevies : transaction.Amount;
                            break;
                        // Meals and venue lines are split by package. With RateNameID 12, a meal
                        // whose PackageID or PackageGroupID is 12 adds to Amount, while one with
                        // PackageID 0 and PackageGroupID 5 adds to ExtrasAmount.
                        case ProductTypeTypes.Meals:
                        case ProductTypeTypes.Venue:
                            // Either ID matching the rate is enough, so a line tied to the rate
                            // only through its package group still counts as part of the rate.
                            if (transaction.PackageID == pmsRes.RateNameID ||
                                transaction.PackageGroupID == pmsRes.RateNameID)
                            {
                                onlinePortalRes.Amount += transaction.AmountInclLevies > 0.00M ? transaction.AmountInclLevies : transaction.Amount;
                            }
                            else
                            {
                                // Meals and venue lines outside the reservation's rate package are
                                // totalled apart as extras, not in Amount.
                                onlinePortalRes.ExtrasAmount += transaction.AmountInclLevies > 0.00M ? transaction.AmountInclLevies : transaction.Amount;
                            }
                            break;
                        // Other product types add nothing. A continue here has the same effect as
                        // break, because the switch is the last statement in the loop body.
                        default: continue;
                    }

                }

                // The rate name is looked up by RateNameID after the totals are done, and replaces
                // the empty placeholder with whatever string the API returns.
                onlinePortalRes.RateName = await _restClient.WebApiCall<String>("GetRateName?pRateNameID=" + pmsRes.RateNameID,
                                                    RestSharp.Method.Get);

                // Looks up the product by the reservation's ProductID. This is needed only to
                // reach its ProductTypeID for the room type name.
                var product = await _restClient.WebApiCall<SdhProductModel>("GetProduct?pProductID=" + pmsRes.ProductID,
                                                RestSharp.Method.Get);

                // A null product leaves RoomTypeName as the empty string set during the copy step,
                // and the method goes on to return normally.
                if (product != null)
                {
                    // A third lookup turns the product's type ID into its display name.
                    onlinePortalRes.RoomTypeName = await _restClient.WebApiCall<String>("GetProductTypeName?pProductTypeID=" + product.ProductTypeID,
                                                    RestSharp.Method.Get);
                }

                return onlinePortalRes;
            }
            catch (Exception)
            {
                // Every exception from the calls above ends here and returns the model as it
                // stands. That is the empty model if the failure came before the copy step,
                // otherwise the copied one with whatever totals and names were filled in before
                // the failure. Unlike every other method in the class, nothing is rethrown.
                return onlinePortalRes;
            }
        }


        /// <summary>
        /// builder call for GetArrivalDepartureDate
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pDate"></param>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public async Task<ArrivalDepartureDateStruct> GetArrivalDepartureDate(int pProductID, DateTime pDate, int pResID)
        {
            try
            {
                // Sends the product, a single day as yyyy-MM-dd and the reservation ID in the
                // query. The reply is read as one ArrivalDepartureDateStruct.
                return await _restClient.WebApiCall<ArrivalDepartureDateStruct>("GetArrivalDepartureDate?pProductID=" + pProductID +
                                    "&pDate=" + pDate.ToString("yyyy-MM-dd") + "&pResID=" + pResID,
                                      RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// builder call for GetCheckOutBillingAccounts
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pEntireGroup"></param>
        /// <param name="pIsConference"></param>
        /// <returns></returns>
        public async Task<List<BillingAccountDetails>> GetCheckOutBillingAccounts(int pResID, bool pEntireGroup, bool pIsConference)
        {
            try
            {
                // Sends the reservation ID and two flags as text, for example
                // pResID=42&pEntireGroup=True&pIsConference=False. The reply is read as a list of
                // BillingAccountDetails.
                return await _restClient.WebApiCall<List<BillingAccountDetails>>("GetCheckOutBillingAccounts?pResID=" + pResID +
                                     "&pEntireGroup=" + pEntireGroup + "&pIsConference=" + pIsConference,
                                        RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetReservation
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public async Task<StructuredReservationModel> GetPayGeniusReservation(int pReservationID, int pVenueID)
        {
            try
            {
                // Sends the same request as GetStructuredReservation and applies the same mapping.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservationID,
                                RestSharp.Method.Get);
                // Maps the loaded SdhReservationModel into a new StructuredReservationModel,
                // exactly as GetStructuredReservation does.
                return _mapper.Map<SdhReservationModel, StructuredReservationModel>(lReservation);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for LoadGroups
        /// </summary>
        /// <param name="pDateArrive"></param>
        /// <returns></returns>
        public async Task<List<GroupInfo>> LoadGroups(DateTime pDateArrive)
        {
            try
            {
                // Looks up groups by arrival day only; the yyyy-MM-dd format drops any time of day
                // in pDateArrive.
                return await _restClient.WebApiCall<List<GroupInfo>>("LoadGroups?pDateArrive=" + pDateArrive.ToString("yyyy-MM-dd"),
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for AddToGroup
        /// </summary>
        /// <param name="pResGroupFolio"></param>
        /// <param name="pActiveTerminalNo"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pRes"></param>
        /// <returns></returns>
        public async Task<bool> addToGroup(int pResGroupFolio, string pActiveTerminalNo, int pActiveUserID, StructuredReservationModel pRes)
        {
            // Loads the stored reservation before the try block. Because the catch only rethrows,
            // this makes no difference to callers. Only pRes.ReservationID is read from the
            // caller's model, and a null pRes throws here.
            SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pRes.ReservationID,
                                RestSharp.Method.Get);
            try
            {

                // The terminal number is escaped, so a space becomes %20, while the folio and user
                // ID go as plain integers. The body is the reservation as the API stored it, not
                // the caller's copy.
                return await _restClient.WebApiCall<bool>("AddToGroup?pResGroupFolio=" + pResGroupFolio +
                                    "&pActiveTerminalNo=" + encodeQueryValue(pActiveTerminalNo) + "&pActiveUserID=" + pActiveUserID,
                                        lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// builder call for DoAllocation
        /// </summary>
        /// <param name="pCancelInvoices"></param>
        /// <param name="pCancelReason"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pRes"></param>
        /// <returns></returns>
        public async Task<bool> doAllocation(bool pCancelInvoices, string pCancelReason, int pActiveUserID, StructuredReservationModel pRes)
        {
            try
            {
                // As in addToGroup, the caller's model supplies only the reservation ID, and the
                // body is the stored reservation fetched here.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pRes.ReservationID,
                                                           RestSharp.Method.Get);

                // The cancel reason is free text, so it is escaped: "No show & late" is sent as
                // No%20show%20%26%20late. A null reason becomes an empty value.
                return await _restClient.WebApiCall<bool>("DoAllocation?pCancelInvoices=" + pCancelInvoices + "&pCancelReason=" + encodeQueryValue(pCancelReason) +
                            "&pActiveUserID=" + pActiveUserID, lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetAllContactText1s
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlContactText1Model>> GetContactText1s()
        {
            try
            {
                // A parameterless lookup. The endpoint is named GetAllContactText1s, which differs
                // from the method name.
                return await _restClient.WebApiCall<List<SdlContactText1Model>>("GetAllContactText1s",
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetAllContactText2s
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlContactText2Model>> GetContactText2s()
        {
            try
            {
                // The parameterless counterpart for the second text list, calling
                // GetAllContactText2s.
                return await _restClient.WebApiCall<List<SdlContactText2Model>>("GetAllContactText2s",
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetReferals
        /// </summary>
        /// <returns></returns>
        public async Task<List<SdlReferalModel>> GetReferals()
        {
            try
            {
                // A parameterless GET returning the SdlReferalModel list as the API supplies it.
                return await _restClient.WebApiCall<List<SdlReferalModel>>("GetReferals",
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetReservationContactAccountBalance
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pContactID"></param>
        /// <param name="pAccountID"></param>
        /// <param name="pReturnContactBalance"></param>
        /// <returns></returns>
        public async Task<Decimal> GetReservationContactAccountBalance(int pReservationID, int pContactID, int pAccountID, bool pReturnContactBalance)
        {
            try
            {
                // Sends three IDs plus pReturnContactBalance as True or False text. The decimal in
                // the reply is returned without rounding.
                return await _restClient.WebApiCall<Decimal>("GetReservationContactAccountBalance?pReservationID=" + pReservationID +
                                    "&pContactID=" + pContactID + "&pAccountID=" + pAccountID + "&pReturnContactBalance=" + pReturnContactBalance,
                                        RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CheckIfGOAGuestActive
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pContactID"></param>
        /// <returns></returns>
        public async Task<Boolean> CheckIfGOAGuestActive(int pReservationID, int pContactID)
        {
            try
            {
                // Sends reservation and contact IDs as the only inputs and returns the API's bool
                // as is.
                return await _restClient.WebApiCall<Boolean>("CheckIfGOAGuestActive?pReservationID=" + pReservationID + "&pContactID=" + pContactID,
                                RestSharp.Method.Get);

            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetBookedByPayByAccounts
        /// </summary>
        /// <param name="pAccountName"></param>
        /// <returns></returns>
        public async Task<List<AccountsStruct>> GetBookedByPayByAccounts(String pAccountName)
        {
            try
            {
                // The account name is escaped, so names containing &, = or spaces stay a single
                // query value. A null name is sent as empty.
                return await _restClient.WebApiCall<List<AccountsStruct>>("GetBookedByPayByAccounts?pAccountName=" + encodeQueryValue(pAccountName),
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetGroupResPax
        /// </summary>
        /// <param name="pGroupReservationFolio"></param>
        /// <returns></returns>
        public async Task<int> GetGroupResPax(int pGroupReservationFolio)
        {
            try
            {
                // Returns the int from the API for the given group folio, with no further
                // processing.
                return await _restClient.WebApiCall<int>("GetGroupResPax?pGroupReservationFolio=" + pGroupReservationFolio,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ChangeAllocationDates
        /// </summary>
        /// <param name="pAllocations"></param>
        /// <param name="pFromDate"></param>
        /// <param name="pToDate"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> ChangeAllocationDates(List<AllocationModel> pAllocations, DateTime pFromDate, DateTime pToDate, int pActiveUserID)
        {
            try
            {
                // Both dates keep their time of day (yyyy-MM-dd HH:mm:ss), and the allocations to
                // change go in the POST body together with the user ID in the query.
                return await _restClient.WebApiCall<bool>("ChangeAllocationDates?pFromDate=" + pFromDate.ToString("yyyy-MM-dd HH:mm:ss") + 
                        "&pToDate=" + pToDate.ToString("yyyy-MM-dd HH:mm:ss") + "&pActiveUserID=" + pActiveUserID,
                            pAllocations, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetAllocationAccount
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pArrivalDate"></param>
        /// <returns></returns>
        public async Task<AllocationAccountStruct> GetAllocationAccount(int pProductID, DateTime pArrivalDate)
        {
            try
            {
                // Sends the arrival date as day only and returns a single AllocationAccountStruct.
                return await _restClient.WebApiCall<AllocationAccountStruct>("GetAllocationAccount?pProductID=" + pProductID +
                        "&pArrivalDate=" + pArrivalDate.ToString("yyyy-MM-dd"),
                            RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ConvertToWaitlist
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pEntireGroup"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> ConvertToWaitlist(int pReservationID, bool pEntireGroup, int pActiveUserID)
        {
            try
            {
                // A GET with the reservation ID, the entire-group flag as True or False, and the
                // user ID.
                return await _restClient.WebApiCall<bool>("ConvertToWaitlist?pReservationID=" + pReservationID + "&pEntireGroup=" + pEntireGroup +
                            "&pActiveUserID=" + pActiveUserID,
                              RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for LoadOnlineReservations
        /// </summary>
        /// <param name="pFilterData"></param>
        /// <returns></returns>
        public async Task<List<ReservationManagementStruct>> LoadOnlineReservations(ReservationManagementFilterStruct pFilterData)
        {
            try
            {
                // Every filter value travels inside the posted struct, so the endpoint string has
                // no query at all.
                return await _restClient.WebApiCall<List<ReservationManagementStruct>>("LoadOnlineReservations",
                           pFilterData, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for loadReadyForCheckInReservations
        /// </summary>
        /// <param name="pArrivalDate"></param>
        /// <param name="pCheckAllGuests"></param>
        /// <returns></returns>
        public async Task<List<ReadyForCheckInReservations>> loadReadyForCheckInReservations(DateTime pArrivalDate, bool pCheckAllGuests)
        {
            try
            {
                // The endpoint name starts with a lower-case letter, like the method. The arrival
                // date is day only and pCheckAllGuests is sent as True or False.
                return await _restClient.WebApiCall<List<ReadyForCheckInReservations>>("loadReadyForCheckInReservations?pArrivalDate=" + pArrivalDate.ToString("yyyy-MM-dd") +
                            "&pCheckAllGuests=" + pCheckAllGuests,
                             RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetCancelledReservationStruct
        /// </summary>
        /// <param name="pFutureChecked"></param>
        /// <returns></returns>
        public async Task<List<CancelledReservations>> GetCancelledReservationStruct(bool pFutureChecked)
        {
            try
            {
                // Sends only pFutureChecked as True or False and returns the cancelled reservation
                // list.
                return await _restClient.WebApiCall<List<CancelledReservations>>("GetCancelledReservationStruct?pFutureChecked=" + pFutureChecked,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetCancelledConferenceStruct
        /// </summary>
        /// <param name="pFutureChecked"></param>
        /// <returns></returns>
        public async Task<List<CancelledConference>> GetCancelledConferenceStruct(bool pFutureChecked)
        {
            try
            {
                // The conference counterpart of GetCancelledReservationStruct, with the same
                // single flag.
                return await _restClient.WebApiCall<List<CancelledConference>>("GetCancelledConferenceStruct?pFutureChecked=" + pFutureChecked,
                                     RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetRefundReservations
        /// </summary>
        /// <param name="pShowProcessed"></param>
        /// <returns></returns>
        public async Task<List<RefundReservations>> GetRefundReservations(Boolean pShowProcessed)
        {
            try
            {
                // Sends only pShowProcessed as True or False and returns the list as it arrives.
                return await _restClient.WebApiCall<List<RefundReservations>>("GetRefundReservations?pShowProcessed=" + pShowProcessed,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CheckRefund
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public async Task<Boolean> CheckRefund(int pResID)
        {
            try
            {
                // A GET with the reservation ID under the query name pResID, returning the API's
                // bool.
                return await _restClient.WebApiCall<Boolean>("CheckRefund?pResID=" + pResID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for loadReadyForCheckOutReservations
        /// </summary>
        /// <param name="pDepartureDate"></param>
        /// <param name="pZeroBalanceIsActive"></param>
        /// <returns></returns>
        public async Task<List<ReadyForCheckOutReservations>> loadReadyForCheckOutReservations(DateTime pDepartureDate, Boolean pZeroBalanceIsActive)
        {
            try
            {
                // Sends the departure day without time and pZeroBalanceIsActive as True or False.
                return await _restClient.WebApiCall<List<ReadyForCheckOutReservations>>("loadReadyForCheckOutReservations?pDepartureDate=" + pDepartureDate.ToString("yyyy-MM-dd") +
                                "&pZeroBalanceIsActive=" + pZeroBalanceIsActive,
                                    RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for LoadNoShowReservations
        /// </summary>
        /// <param name="pByArrivalDate"></param>
        /// <param name="pByBalance"></param>
        /// <param name="pArrivalDate"></param>
        /// <returns></returns>
        public async Task<List<NoShowReservations>> LoadNoShowReservations(bool pByArrivalDate, bool pByBalance, DateTime pArrivalDate)
        {
            try
            {
                // pArrivalDate is always sent, as day only, even when pByArrivalDate is false. The
                // API decides which of the filters to apply.
                return await _restClient.WebApiCall<List<NoShowReservations>>("LoadNoShowReservations?pByArrivalDate=" + pByArrivalDate +
                            "&pByBalance=" + pByBalance + "&pArrivalDate=" + pArrivalDate.ToString("yyyy-MM-dd"),
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for CountReservationsOnAllProducts
        /// </summary>
        /// <param name="pDateArrival"></param>
        /// <param name="pDateDeparture"></param>
        /// <param name="pStartTime"></param>
        /// <param name="pEndTime"></param>
        /// <param name="pIgnoreResID"></param>
        /// <returns></returns>
        public async Task<List<int>> CountReservationsOnAllProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID)
        {
            try
            {
                // The start and end times are strings and get escaped, so 14:00 is sent as
                // 14%3A00. The dates are day only, and pIgnoreResID goes as a plain integer.
                return await _restClient.WebApiCall<List<int>>("CountReservationsOnAllProducts?pDateArrival=" + pDateArrival.ToString("yyyy-MM-dd") +
                            "&pDateDeparture=" + pDateDeparture.ToString("yyyy-MM-dd") + "&pStartTime=" + encodeQueryValue(pStartTime) + "&pEndTime=" + encodeQueryValue(pEndTime) +
                            "&pIgnoreResID=" + pIgnoreResID,
                             RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for CountReservationsOnProduct1
        /// </summary>
        /// <param name="pDateArrival"></param>
        /// <param name="pDateDeparture"></param>
        /// <param name="pStartTime"></param>
        /// <param name="pEndTime"></param>
        /// <param name="pProductID"></param>
        /// <param name="pIgnoreResID"></param>
        /// <returns></returns>
        public async Task<int> CountReservationsOnProduct1(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pProductID, int pIgnoreResID)
        {
            try
            {
                // The single-product form of CountReservationsOnAllProducts: the same query plus
                // pProductID, with one int back instead of a list.
                return await _restClient.WebApiCall<Int32>("CountReservationsOnProduct1?pDateArrival=" + pDateArrival.ToString("yyyy-MM-dd") +
                            "&pDateDeparture=" + pDateDeparture.ToString("yyyy-MM-dd") + "&pStartTime=" + encodeQueryValue(pStartTime) + "&pEndTime=" + encodeQueryValue(pEndTime) +
                            "&pProductID=" + pProductID + "&pIgnoreResID=" + pIgnoreResID,
                             RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for UpdateRestoredID
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pRestoredID"></param>
        /// <returns></returns>
        public async Task<bool> UpdateRestoredID(int pResID, int pRestoredID)
        {
            try
            {
                // Sends both IDs in a GET and returns the API's bool.
                return await _restClient.WebApiCall<bool>("UpdateRestoredID?pResID=" + pResID + "&pRestoredID=" + pRestoredID, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for UploadBookingComReports
        /// </summary>
        /// <param name="pNewDateDepart"></param>
        /// <param name="pNewTotal"></param>
        /// <param name="pWebResNum"></param>
        /// <param name="pResID"></param>
        /// <param name="pVenueID"></param>
        /// <param name="pReportType"></param>
        /// <returns></returns>
        public async Task<Boolean> UploadBookingComReports(DateTime pNewDateDepart, decimal pNewTotal, string pWebResNum, int pResID, int pVenueID, int pReportType)
        {
            try
            {
                // The web reservation number is escaped, and the departure date is day only.
                // pNewTotal is turned into text by decimal.ToString(), which uses the current
                // culture, so its decimal separator follows the running thread's culture.
                return await _restClient.WebApiCall<bool>("UploadBookingComReports?pNewDateDepart=" + pNewDateDepart.ToString("yyyy-MM-dd") + "&pNewTotal=" + pNewTotal +
                            "&pWebResNum=" + encodeQueryValue(pWebResNum) + "&pResID=" + pResID + "&pVenueID=" + pVenueID + "&pReportType=" + pReportType,
                             RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for SetCCReported
        /// </summary>
        /// <param name="pWebresNumber"></param>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public async Task<bool> SetCCReported(string pWebresNumber, int pVenueID)
        {
            try
            {
                // The web reservation number is escaped before it joins the query, so any reserved
                // characters in it stay part of one value.
                return await _restClient.WebApiCall<bool>("SetCCReported?pWebresNumber=" + encodeQueryValue(pWebresNumber) + "&pVenueID=" + pVenueID,
                                     RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CheckCCReported
        /// </summary>
        /// <param name="pWebresNumber"></param>
        /// <returns></returns>
        public async Task<bool> CheckCCReported(string pWebresNumber)
        {
            try
            {
                // Sends only the escaped web reservation number, without a venue ID, unlike
                // SetCCReported.
                return await _restClient.WebApiCall<bool>("CheckCCReported?pWebresNumber=" + encodeQueryValue(pWebresNumber),
                                     RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetAccountContactsDetails
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public async Task<List<AccountContactDetails>> GetAccountContactsDetails(int pAccountID)
        {
            try
            {
                // A GET with the account ID, returning every AccountContactDetails entry the API
                // gives.
                return await _restClient.WebApiCall<List<AccountContactDetails>>("GetAccountContactsDetails?pAccountID=" + pAccountID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetAccountContactDetails
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <param name="pContactID"></param>
        /// <param name="pStrictlyLoad"></param>
        /// <returns></returns>
        public async Task<AccountContactDetails> GetAccountContactDetails(int pAccountID, int pContactID, Boolean pStrictlyLoad)
        {
            try
            {
                // Returns one AccountContactDetails. pStrictlyLoad is sent as True or False beside
                // the two IDs.
                return await _restClient.WebApiCall<AccountContactDetails>("GetAccountContactDetails?pAccountID=" + pAccountID +
                            "&pContactID=" + pContactID + "&pStrictlyLoad=" + pStrictlyLoad,
                              RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for AddContact1
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pContactID"></param>
        /// <param name="pHaveAccount"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> AddContact1(int pResID, int pContactID, Boolean pHaveAccount, int pActiveUserID)
        {
            try
            {
                // Sends four values in a GET, for example
                // pResID=42&pContactID=9&pHaveAccount=True&pActiveUserID=7.
                return await _restClient.WebApiCall<bool>("AddContact1?pResID=" + pResID + "&pContactID=" + pContactID +
                        "&pHaveAccount=" + pHaveAccount + "&pActiveUserID=" + pActiveUserID,
                            RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for TransferContactTransactionsToReservation
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pNewResID"></param>
        /// <param name="pContactID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task TransferContactTransactionsToReservation(int pResID, int pNewResID, int pContactID, int pActiveUserID)
        {
            try
            {
                // Uses the wrapper overload with neither a type argument nor an HTTP verb, so no
                // reply is read. The task only completes or throws.
                await _restClient.WebApiCall("TransferContactTransactionsToReservation?pResID=" + pResID + "&pNewResID=" + pNewResID +
                                        "&pContactID=" + pContactID + "&pActiveUserID=" + pActiveUserID);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for PostLordaliaWebAttachmentFile
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <param name="pContactID"></param>
        /// <param name="pReservationID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pFile"></param>
        /// <returns></returns>
        public async Task<Boolean> PostLordaliaWebAttachmentFile(int pAccountID, int pContactID, int pReservationID, int pActiveUserID, IFormFile pFile)
        {
            try
            {

                // Copies the upload into a PostedFile so it can be sent as a plain body object.
                // Data is allocated at the file's full Length, so the whole file is held in memory
                // for the length of the call.
                var postedFile = new PostedFile
                {
                    ContentLength = (int)pFile.Length,
                    ContentType = pFile.ContentType,
                    FileName = pFile.FileName,
                    Data = new byte[pFile.Length],
                };
                // The using block disposes the upload stream as soon as the copy is done, before
                // any network call starts.
                using (var stream = pFile.OpenReadStream())
                {
                    // Copies into Data starting at offset 0, for ContentLength bytes, the int form
                    // of the file length.
                    stream.Read(postedFile.Data, 0, postedFile.ContentLength);
                }

                // The IDs and the user go in the query and the file in the POST body. The bool
                // reply is returned as is.
                return await _restClient.WebApiCall<bool>("PostLordaliaWebAttachmentFile?pAccountID=" + pAccountID +
                                          "&pContactID=" + pContactID + "&pReservationID=" + pReservationID + 
                                          "&pActiveUserID=" + pActiveUserID,
                                           postedFile, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for AddContactToRes
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pContactID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<Boolean> AddContact(int pResID, int pContactID, int pActiveUserID)
        {
            try
            {
                // Calls the AddContactToRes endpoint and puts pContactID before pResID. Named
                // query values don't depend on their order.
                return await _restClient.WebApiCall<Boolean>("AddContactToRes?pContactID=" + pContactID + "&pResID=" + pResID +
                        "&pActiveUserID=" + pActiveUserID,
                         RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CheckEnforcedFieldsText
        /// </summary>
        /// <param name="pContact"></param>
        /// <returns></returns>
        public async Task<String> CheckEnforcedFieldsText(SdlContactModel pContact)
        {
            try
            {
                // Posts the contact model and returns the string reply from
                // CheckEnforcedFieldsText unchanged.
                return await _restClient.WebApiCall<String>("CheckEnforcedFieldsText",
                                pContact, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for LoadLordaliaWebAttachments
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pAccountID"></param>
        /// <param name="pContactID"></param>
        /// <param name="pAttachmentIsNull"></param>
        /// <param name="pAtt"></param>
        /// <returns></returns>
        public async Task<List<ResAttachmentsDatatableView>> LoadLordaliaWebAttachments(int pResID, int pAccountID, int pContactID,
                                                                            bool pAttachmentIsNull, SdlAttachmentModel pAtt)
        {
            try
            {
                // Splits the inputs between query and body: the IDs and the null flag go in the
                // query, and the attachment model is the POST body.
                return await _restClient.WebApiCall<List<ResAttachmentsDatatableView>>("LoadLordaliaWebAttachments?pResID=" + pResID +
                            "&pAccountID=" + pAccountID + "&pContactID=" + pContactID + "&pAttachmentIsNull=" + pAttachmentIsNull,
                                pAtt, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for NoShowRemoveFromGroup
        /// </summary>
        /// <param name="pReservation"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> NoShowRemoveFromGroup(StructuredReservationModel pReservation, int pActiveUserID)
        {
            try
            {
                // Only the ID is read from pReservation. The body sent next is the reservation as
                // the API stored it.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservation.ReservationID,
                                     RestSharp.Method.Get);
                // Posts the stored reservation with the user ID in the query and returns the
                // ResponseStruct from the API.
                return await _restClient.WebApiCall<ResponseStruct>("NoShowRemoveFromGroup?pActiveUserID=" + pActiveUserID,
                                lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for NoShowUploadBookingComReports
        /// </summary>
        /// <param name="pReservation"></param>
        /// <param name="pWaiveNoShowFees"></param>
        /// <returns></returns>
        public async Task<Boolean> NoShowUploadBookingComReports(StructuredReservationModel pReservation, bool pWaiveNoShowFees)
        {
            try
            {
                // As in NoShowRemoveFromGroup, only the caller's reservation ID is used, to load
                // the stored copy.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservation.ReservationID,
                                     RestSharp.Method.Get);
                // Posts the stored reservation, with the waive flag as True or False in the query.
                return await _restClient.WebApiCall<bool>("NoShowUploadBookingComReports?pWaiveNoShowFees=" + pWaiveNoShowFees,
                                lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CanReportToBookingCom
        /// </summary>
        /// <param name="pReservation"></param>
        /// <param name="pReportType"></param>
        /// <param name="pOrigDateDeparture"></param>
        /// <returns></returns>
        public async Task<Boolean> CanReportToBookingCom(StructuredReservationModel pReservation, Int32 pReportType, DateTime pOrigDateDeparture)
        {
            try
            {
                // Unlike the methods that fetch first, this one starts from a brand-new
                // SdhReservationModel.
                SdhReservationModel lReservation = new SdhReservationModel();
                // Maps the caller's model onto that blank object. Any field the mapping doesn't
                // set keeps its constructor default, not the stored value.
                lReservation = _mapper.Map(pReservation, lReservation);

                // Sends the report type and the original departure day, as yyyy-MM-dd, in the
                // query; the mapped reservation is the body.
                return await _restClient.WebApiCall<bool>("CanReportToBookingCom?pReportType=" + pReportType +
                                    "&pOrigDateDeparture=" + pOrigDateDeparture.ToString("yyyy-MM-dd"),
                                    lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for SetWebChecked2
        /// </summary>
        /// <param name="pActiveUserID"></param>
        /// <param name="pResIDs"></param>
        /// <returns></returns>
        public async Task<Boolean> SetWebChecked2(int pActiveUserID, List<int> pResIDs)
        {
            try
            {
                // The reservation IDs travel as the POST body list, and the user ID goes in the
                // query.
                return await _restClient.WebApiCall<bool>("SetWebChecked2?pActiveUserID=" + pActiveUserID,
                                pResIDs, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for NoShowGroupResult
        /// </summary>
        /// <param name="pReservation"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> NoShowGroupResult(StructuredReservationModel pReservation, int pActiveUserID)
        {
            try
            {
                // This is the fetch-then-overlay pattern used by several methods below. First the
                // stored reservation is loaded by the caller's ReservationID.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservation.ReservationID,
                                           RestSharp.Method.Get);

                // The caller's model is then mapped onto the loaded object. Fields the mapping
                // covers take the caller's values, and the rest keep what the API stored.
                lReservation = _mapper.Map(pReservation, lReservation);

                // Posts the merged reservation with the user ID and returns the API's
                // ResponseStruct.
                return await _restClient.WebApiCall<ResponseStruct>("NoShowGroupResult?pActiveUserID=" + pActiveUserID,
                                 lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ReservationMoveContactDetails
        /// </summary>
        /// <param name="pRes"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<List<ReservationMoveDetail>> ReservationMoveContactDetails(StructuredReservationModel pRes, int pActiveUserID)
        {
            try
            {
                // Maps into a new SdhReservationModel without fetching first, so the body holds
                // only what the mapping produces from the caller's model.
                SdhReservationModel pReservation = _mapper.Map<StructuredReservationModel, SdhReservationModel>(pRes);

                // Returns the list of move details computed by the API for the posted reservation.
                return await _restClient.WebApiCall<List<ReservationMoveDetail>>("ReservationMoveContactDetails?pActiveUserID=" + pActiveUserID,
                               pReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for MoveReservation
        /// </summary>
        /// <param name="pMoveResDetails"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> MoveReservation(MoveReservationStruct pMoveResDetails, int pActiveUserID)
        {
            try
            {
                // Posts the move struct as it was given, with the user ID in the query.
                return await _restClient.WebApiCall<ResponseStruct>("MoveReservation?pActiveUserID=" + pActiveUserID,
                                 pMoveResDetails, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ReservationCopyMultiple
        /// </summary>
        /// <param name="pData"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pAddResToGroup"></param>
        /// <param name="pActiveTerminalID"></param>
        /// <returns></returns>
        public async Task<ReserCopyResponseStruct> ReservationCopyMultiple(ReservationCopySaveParams pData, int pActiveUserID, bool pAddResToGroup, String pActiveTerminalID)
        {
            try
            {
                // The terminal ID is escaped and the bool flag is sent as True or False; the copy
                // parameters travel in the body.
                return await _restClient.WebApiCall<ReserCopyResponseStruct>("ReservationCopyMultiple?pActiveUserID=" + pActiveUserID +
                            "&pAddResToGroup=" + pAddResToGroup + "&pActiveTerminalID=" + encodeQueryValue(pActiveTerminalID),
            pData, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// builder call for ReservationCopyLoadRoomsMultiple
        /// </summary>
        /// <param name="pDate"></param>
        /// <param name="pRoomTypeID"></param>
        /// <returns></returns>
        public async Task<List<LoadSelectedReservationsRoomsModel>> ReservationCopyLoadRoomsMultiple(ReservationCopyloadParams pDate, int pRoomTypeID)
        {
            try
            {
                // The room type ID goes in the query and the load parameters are the POST body.
                return await _restClient.WebApiCall<List<LoadSelectedReservationsRoomsModel>>("ReservationCopyLoadRoomsMultiple?pRoomTypeID=" + pRoomTypeID,
                                     pDate, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for ReservationCopyLoadRooms
        /// </summary>
        /// <param name="pDate"></param>
        /// <returns></returns>
        public async Task<List<LoadRoomsDataTable>> ReservationCopyLoadRooms(ReservationCopyloadParams pDate)
        {
            try
            {
                // The load parameters are the only input and are posted as the body.
                return await _restClient.WebApiCall<List<LoadRoomsDataTable>>("ReservationCopyLoadRooms",
                                 pDate, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CopyReservation
        /// </summary>
        /// <param name="pRes"></param>
        /// <param name="pArrivalDate"></param>
        /// <param name="pDepartureDate"></param>
        /// <param name="pProdID"></param>
        /// <param name="pAddResToGroup"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> CopyReservation(StructuredReservationModel pRes, string pArrivalDate, string pDepartureDate, int pProdID, bool pAddResToGroup, int pActiveUserID)
        {
            try
            {

                // Loads the stored reservation for the caller's ID, the first step of the overlay.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pRes.ReservationID,
                             RestSharp.Method.Get);

                // Overlays the caller's model, so edits the mapping carries are included in the
                // copy request.
                lReservation = _mapper.Map(pRes, lReservation);

                // The arrival and departure dates come in as strings and are escaped as given.
                // Their format is whatever the caller used, not the fixed date formats used
                // elsewhere in the class.
                return await _restClient.WebApiCall<ResponseStruct>("CopyReservation?pArrivalDate=" + encodeQueryValue(pArrivalDate) +
                                "&pDepartureDate=" + encodeQueryValue(pDepartureDate) + "&pProdID=" + pProdID + "&pAddResToGroup=" + pAddResToGroup
                                + "&pActiveUserID=" + pActiveUserID,
                                lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetDepositPercFromRes
        /// </summary>
        /// <param name="pOtherAccID"></param>
        /// <param name="pIsConference"></param>
        /// <returns></returns>
        public async Task<float> GetDepositPercFromRes(int pOtherAccID, bool pIsConference)
        {
            try
            {
                // A POST with a null body, so both values are in the query. GetDepositPerc sends
                // the same two values to a different endpoint with GET.
                return await _restClient.WebApiCall<float>("GetDepositPercFromRes?pOtherAccID=" + pOtherAccID + "&pIsConference=" + pIsConference ,
                               null, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// builder call for SaveCancelledReservation
        /// </summary>
        /// <param name="pReservation"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> SaveCancelledReservation(StructuredReservationModel pReservation, int pActiveUserID)
        {
            try
            {
                // Loads the stored reservation before overlaying the caller's cancelled copy.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservation.ReservationID,
                              RestSharp.Method.Get);

                // Maps the caller's fields onto the loaded reservation, using the same overlay
                // rule as NoShowGroupResult.
                lReservation = _mapper.Map(pReservation, lReservation);

                // Posts the merged reservation with the user ID and returns the API's
                // ResponseStruct.
                return await _restClient.WebApiCall<ResponseStruct>("SaveCancelledReservation?pActiveUserID=" + pActiveUserID,
                                    lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for CancelResAndTrans
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> CancelResAndTrans(ProcCancelStruct pData)
        {

            // There is no try/catch here. Failures in the shared cancellation builder or in the
            // post reach the caller directly, which is the same outcome the rethrowing methods
            // give.
            var lProcCancelStruct = await buildProcessCancellation(pData);

            // Posts the assembled cancellation struct as the body, with no query values.
            return await _restClient.WebApiCall<ResponseStruct>("CancelResAndTrans",
                                lProcCancelStruct, RestSharp.Method.Post);
        }

        /// <summary>
        /// builder call for CancelOnlineResAndTrans
        /// </summary>
        /// <param name="pData"></param>
        /// <param name="pCommissionDeducted"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> CancelOnlineResAndTrans(ProcCancelStruct pData, bool pCommissionDeducted)
        {
            // Builds the same cancellation struct as CancelResAndTrans through the shared helper.
            var lProcCancelStruct = await buildProcessCancellation(pData);

            // Differs from CancelResAndTrans only in the endpoint and in pCommissionDeducted, sent
            // as True or False.
            return await _restClient.WebApiCall<ResponseStruct>("CancelOnlineResAndTrans?pCommissionDeducted=" + pCommissionDeducted,
                    lProcCancelStruct, RestSharp.Method.Post);
        }


        /// <summary>
        /// builder call for CancelChannelRes
        /// </summary>
        /// <param name="pCancelChannelRes"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> CancelChannelRes(Lordalia.Domain.DTOs.ChannelManagement.CancelChannelRes pCancelChannelRes)
        {
            try
            {
                // The channel-management DTO, named with its full namespace in the signature, is
                // posted as it was given.
                return await _restClient.WebApiCall<ResponseStruct>("CancelChannelRes",
                                pCancelChannelRes, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for SaveReservation
        /// </summary>
        /// <param name="pReservation"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pDoChecks"></param>
        /// <param name="pDoAutomatedEntries"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> SaveReservation(StructuredReservationModel pReservation, int pActiveUserID, bool pDoChecks, bool pDoAutomatedEntries)
        {
            try
            {
                // Maps into a new SdhReservationModel without loading the stored one, so the saved
                // body is exactly what the mapping produces.
                SdhReservationModel lReservation = _mapper.Map<StructuredReservationModel, SdhReservationModel>(pReservation);

                // Sends three values in the query, for example
                // pActiveUserID=7&pDoChecks=True&pDoAutomatedEntries=False.
                return await _restClient.WebApiCall<ResponseStruct>("SaveReservation?pActiveUserID=" + pActiveUserID +
                        "&pDoChecks=" + pDoChecks + "&pDoAutomatedEntries=" + pDoAutomatedEntries, lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for CheckAvail
        /// </summary>
        /// <param name="pCalcFromDatabase"></param>
        /// <param name="pGroupResID"></param>
        /// <param name="pTable"></param>
        /// <returns></returns>
        public async Task<MoveGroupResModel> CheckAvail(Boolean pCalcFromDatabase, int pGroupResID, List<MoveGroupResTable> pTable)
        {
            try
            {
                // The group table rows go in the body, and pCalcFromDatabase (as True or False)
                // and the group ID go in the query.
                return await _restClient.WebApiCall<MoveGroupResModel>("CheckAvail?pCalcFromDatabase=" + pCalcFromDatabase + "&pGroupResID=" + pGroupResID,
                                    pTable, RestSharp.Method.Post);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for MovingGroupRes
        /// </summary>
        /// <param name="pMoveGroupAvailData"></param>
        /// <param name="pCount"></param>
        /// <param name="pGroupReservationFolio"></param>
        /// <param name="pApplyTargetRate"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<moveGroupResResponse> MovingGroupRes(List<MoveGroupResTable> pMoveGroupAvailData, int pCount, int pGroupReservationFolio, Boolean pApplyTargetRate, int pActiveUserID)
        {
            try
            {
                // Sends the count, folio, rate flag and user in the query, for example
                // pCount=3&pGroupReservationFolio=88&pApplyTargetRate=True&pActiveUserID=7, with
                // the rows as the body.
                return await _restClient.WebApiCall<moveGroupResResponse>("MovingGroupRes?pCount=" + pCount + "&pGroupReservationFolio=" + pGroupReservationFolio +
                            "&pApplyTargetRate=" + pApplyTargetRate + "&pActiveUserID=" + pActiveUserID,
                                        pMoveGroupAvailData, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for AutoCancelReservation
        /// </summary>
        /// <returns></returns>
        public async Task<Boolean> AutoCancelReservation()
        {
            try
            {
                // A parameterless GET. The bool returned is the API's own result.
                return await _restClient.WebApiCall<bool>("AutoCancelReservation",
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for LordaliaWebLoginRemindersCheck
        /// </summary>
        /// <returns></returns>
        public async Task<Boolean> LordaliaWebLoginRemindersCheck()
        {
            try
            {
                // A parameterless GET returning the API's bool as is.
                return await _restClient.WebApiCall<Boolean>("LordaliaWebLoginRemindersCheck",
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for DoAllChecks
        /// </summary>
        /// <param name="pReservation"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> DoAllChecks(StructuredReservationModel pReservation)
        {
            try
            {
                // Loads the stored reservation so that the caller's model can be overlaid before
                // the checks run.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservation.ReservationID,
                           RestSharp.Method.Get);

                // Overlays the caller's edits, so the checks see the caller's values for every
                // mapped field and stored values elsewhere.
                lReservation = _mapper.Map(pReservation, lReservation);

                // The endpoint is called ReservationDoAllChecks, which differs from the method
                // name.
                return await _restClient.WebApiCall<ResponseStruct>("ReservationDoAllChecks",
                                lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CheckEnforcedFields
        /// </summary>
        /// <param name="pReservation"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> CheckEnforcedFields(StructuredReservationModel pReservation)
        {
            try
            {
                // Follows the same fetch-then-overlay steps as DoAllChecks.
                // CheckEnforcedFieldsText, by contrast, posts a contact model.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservation.ReservationID,
                          RestSharp.Method.Get);

                // Merges the caller's fields onto the loaded reservation before posting.
                lReservation = _mapper.Map(pReservation, lReservation);

                // Posts the merged reservation and returns the API's ResponseStruct.
                return await _restClient.WebApiCall<ResponseStruct>("CheckEnforcedFields",
                                lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for RemoveContactFromReservation
        /// </summary>
        /// <param name="pReservation"></param>
        /// <param name="pContactID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> RemoveContactFromReservation(StructuredReservationModel pReservation, int pContactID, int pActiveUserID)
        {
            try
            {
                // Loads the stored reservation by the caller's ID.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservation.ReservationID,
                           RestSharp.Method.Get);

                // Overlays the caller's model so the removal request carries the caller's current
                // values.
                lReservation = _mapper.Map(pReservation, lReservation);

                // The user ID and the contact to remove go in the query, and the merged
                // reservation is the body.
                return await _restClient.WebApiCall<bool>("RemoveContactFromReservation?pActiveUserID=" + pActiveUserID + "&pContactID=" + pContactID,
                               lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for SaveWizardReservation
        /// </summary>
        /// <param name="pData"></param>
        /// <param name="pMasterProductID"></param>
        /// <param name="pActiveTerminalID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> SaveWizardReservation(NewReservationDetails pData, Int32 pMasterProductID, String pActiveTerminalID)
        {
            try
            {
                // The terminal ID is escaped and the master product ID goes as a plain integer;
                // the wizard details are the body.
                return await _restClient.WebApiCall<ResponseStruct>("SaveWizardReservation?pActiveTerminalID=" + encodeQueryValue(pActiveTerminalID) +
                                    "&pMasterProductID=" + pMasterProductID,
                                        pData, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for SaveWizardReservationTrans
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pActiveTerminalID"></param>
        /// <param name="pResDetails"></param>
        /// <returns></returns>
        public async Task<bool> SaveWizardReservationTrans(int pResID, string pActiveTerminalID, NewReservationDetails pResDetails)
        {
            try
            {
                // The reservation ID and escaped terminal ID go in the query, and the wizard
                // details are posted as the body.
                return await _restClient.WebApiCall<bool>("SaveWizardReservationTrans?pResID=" + pResID + "&pActiveTerminalID=" + encodeQueryValue(pActiveTerminalID),
                                     pResDetails, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        ///  builder call for AddGroupMember
        /// </summary>
        /// <param name="pData"></param>
        /// <param name="pActiveTerminalID"></param>
        /// <returns></returns>
        public async Task<bool> AddGroupMember(NewReservationDetails pData, String pActiveTerminalID)
        {
            try
            {
                // Only the escaped terminal ID is in the query; the member details are the body.
                return await _restClient.WebApiCall<bool>("AddGroupMember?pActiveTerminalID=" + encodeQueryValue(pActiveTerminalID),
                                  pData, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for ProcessDeductDepositReservationCancelation
        /// </summary>
        /// <param name="pReservation"></param>
        /// <param name="pReason"></param>
        /// <param name="pProcessGuestPayment"></param>
        /// <param name="pReverseAll"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<Boolean> ProcessDeductDepositCancelation(StructuredReservationModel pReservation, string pReason,
                        Boolean pProcessGuestPayment, Boolean pReverseAll, Int32 pActiveUserID)
        {
            try
            {
                // Loads the stored reservation so it can be overlaid with the caller's model.
                SdhReservationModel lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservation.ReservationID,
                                                   RestSharp.Method.Get);

                // Overlays the caller's fields onto the loaded reservation before the post.
                lReservation = _mapper.Map(pReservation, lReservation);

                // The endpoint name ProcessDeductDepositReservationCancelation is longer than the
                // method name. The reason is escaped and the two flags are sent as True or False.
                return await _restClient.WebApiCall<Boolean>("ProcessDeductDepositReservationCancelation?pActiveUserID=" + pActiveUserID + 
                        "&pReason=" + encodeQueryValue(pReason) + "&pProcessGuestPayment=" + pProcessGuestPayment + "&pReverseAll=" + pReverseAll + "&pActiveUserID=" + pActiveUserID,
                                     lReservation, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CalculateReservationBalance
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public async Task<decimal> CalculateReservationBalance(int pResID)
        {
            try
            {
                // A GET with the reservation ID, returning the decimal balance as the API computed
                // it.
                return await _restClient.WebApiCall<decimal>("CalculateReservationBalance?pResID=" + pResID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for CalculateBalanceOnGroup
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        public async Task<decimal> CalculateBalanceOnGroup(int pReservationID)
        {
            try
            {
                // The argument pReservationID is sent under the query name pResID.
                return await _restClient.WebApiCall<decimal>("CalculateBalanceOnGroup?pResID=" + pReservationID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        ///  builder call for GetBillingAccounts
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        public async Task<List<BillAccount>> GetBillingAccounts(int pReservationID)
        {
            try
            {
                // A GET with the reservation ID, returning the BillAccount list unchanged.
                return await _restClient.WebApiCall<List<BillAccount>>("GetBillingAccounts?pReservationID=" + pReservationID,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        ///  builder call for IsGroupBooking
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public async Task<int> IsGroupBooking(int pResID)
        {
            try
            {
                // Returns an int, not a bool; its values come from the API.
                return await _restClient.WebApiCall<int>("IsGroupBooking?pResID=" + pResID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CanCancelBooking
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pGroupFolio"></param>
        /// <param name="pConfResID"></param>
        /// <returns></returns>
        public async Task<Boolean> CanCancelBooking(int pReservationID, int pGroupFolio, int pConfResID)
        {
            try
            {
                // Sends three IDs, for example pReservationID=42&pGroupFolio=88&pConfResID=0, and
                // returns the API's bool.
                return await _restClient.WebApiCall<bool>("CanCancelBooking?pReservationID=" + pReservationID +
                       "&pGroupFolio=" + pGroupFolio + "&pConfResID=" + pConfResID,
                        RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        ///  builder call for GetDefaultReservationRateNameID
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public async Task<int> GetDefaultReservationRateNameID(int pAccountID)
        {
            try
            {
                // A GET with the account ID, returning the int as is.
                return await _restClient.WebApiCall<int>("GetDefaultReservationRateNameID?pAccountID=" + pAccountID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for IsDisableCancelRooms
        /// </summary>
        /// <param name="pConfResID"></param>
        /// <returns></returns>
        public async Task<bool> IsDisableCancelRooms(int pConfResID)
        {
            try
            {
                // The argument pConfResID is sent under the query name pConfID.
                return await _restClient.WebApiCall<bool>("IsDisableCancelRooms?pConfID=" + pConfResID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        ///  builder call for CancelAutoCancelDate
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pIsAutoCancel"></param>
        /// <returns></returns>
        public async Task<bool> CancelAutoCancelDate(int pResID, bool pIsAutoCancel)
        {
            try
            {
                // Sends the reservation ID and pIsAutoCancel as True or False.
                return await _restClient.WebApiCall<bool>("CancelAutoCancelDate?pResID=" + pResID + "&pIsAutoCancel=" + pIsAutoCancel,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetUserID
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pGroupResID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<int> GetUserID(int pReservationID, int pGroupResID, int pActiveUserID)
        {
            try
            {
                // Sends three IDs and returns the int the API answers.
                return await _restClient.WebApiCall<Int32>("GetUserID?pReservationID=" + pReservationID +
                        "&pGroupResID=" + pGroupResID + "&pActiveUserID=" + pActiveUserID,
                            RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ReservationExist
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pUserID"></param>
        /// <param name="pResetToActive"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<Boolean> ReservationExist(int pReservationID, int pUserID, bool pResetToActive, int pActiveUserID)
        {
            try
            {
                // Sends two IDs, the reset flag as True or False and the acting user, and returns
                // the API's bool.
                return await _restClient.WebApiCall<bool>("ReservationExist?pReservationID=" + pReservationID + "&pUserID=" + pUserID
                                   + "&pResetToActive=" + pResetToActive + "&pActiveUserID=" + pActiveUserID,
                                   RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for IsConferenceReservation
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public async Task<Boolean> IsConferenceReservation(int pResID)
        {
            try
            {
                // A GET with the reservation ID under pResID, returning the bool as is.
                return await _restClient.WebApiCall<bool>("IsConferenceReservation?pResID=" + pResID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for RemoveReservation
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public async Task<bool> RemoveReservation(int pReservationID, int pUserID)
        {
            try
            {
                // Sends the reservation and user IDs in a GET and returns the API's bool.
                return await _restClient.WebApiCall<bool>("RemoveReservation?pReservationID=" + pReservationID + "&pUserID=" + pUserID, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        ///  builder call for ChangeGroupTentative
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pGroupResID"></param>
        /// <param name="pIsTentative"></param>
        /// <param name="pStatusChanged"></param>
        /// <returns></returns>
        public async Task<bool> ChangeGroupTentative(int pResID, int pGroupResID, bool pIsTentative, bool pStatusChanged)
        {
            try
            {
                // Sends both IDs and the two flags as True or False.
                return await _restClient.WebApiCall<bool>("ChangeGroupTentative?pResID=" + pResID + "&pGroupResID=" + pGroupResID
                                  + "&pIsTentative=" + pIsTentative + "&pStatusChanged=" + pStatusChanged,
                                    RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ChangeGroupVals
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pGroupResID"></param>
        /// <param name="pField"></param>
        /// <param name="pVal"></param>
        /// <param name="pChange"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> ChangeGroupVals(int pResID, int pGroupResID, string pField, int pVal, bool pChange, int pActiveUserID)
        {
            try
            {
                // The field name is escaped text, while pVal is an int and pChange a True or False
                // flag.
                return await _restClient.WebApiCall<bool>("ChangeGroupVals?pResID=" + pResID + "&pGroupResID=" + pGroupResID
                        + "&pField=" + encodeQueryValue(pField) + "&pVal=" + pVal + "&pChange=" + pChange + "&pActiveUserID=" + pActiveUserID,
                                    RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetConferenceReservations
        /// </summary>
        /// <param name="pConfID"></param>
        /// <returns></returns>
        public async Task<List<StructuredReservationModel>> GetConferenceReservations(int pConfID)
        {
            try
            {
                // Reads the conference's reservations in the API shape.
                var lReservationModels = await _restClient.WebApiCall<List<SdhReservationModel>>("GetConferenceReservations?pConfID=" + pConfID,
                            RestSharp.Method.Get);
                // Maps each element with the single-reservation map, keeping order. An empty list
                // maps to an empty list.
                return _mapper.Map<List<SdhReservationModel>, List<StructuredReservationModel>>(lReservationModels);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetGroupReservations
        /// </summary>
        /// <param name="pGroupReservationFolio"></param>
        /// <returns></returns>
        public async Task<List<StructuredReservationModel>> GetGroupReservations(int pGroupReservationFolio)
        {
            try
            {
                // Uses POST with a null body and the folio in the query, where
                // GetConferenceReservations uses GET.
                var lReservationModels = await _restClient.WebApiCall<List<SdhReservationModel>>("GetGroupReservations?pGroupReservationFolio=" + pGroupReservationFolio,
                                                    null, RestSharp.Method.Post);
                // Converts the list into caller-facing models in the same way as
                // GetConferenceReservations.
                return _mapper.Map<List<SdhReservationModel>, List<StructuredReservationModel>>(lReservationModels);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        ///  builder call for GetCommissionDeducted
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <param name="pRateNameID"></param>
        /// <returns></returns>
        public async Task<bool> GetCommissionDeducted(int pAccountID, int pRateNameID)
        {
            try
            {
                // A GET with the account and rate IDs, returning the API's bool.
                return await _restClient.WebApiCall<bool>("GetCommissionDeducted?pAccountID=" + pAccountID + "&pRateNameID=" + pRateNameID,
                                RestSharp.Method.Get);
            }
            catch (ApplicationException)
            {
                // Only ApplicationException is caught and rethrown. Other exception types are not
                // caught, so both kinds reach the caller in the same way.
                throw;
            }
        }

        /// <summary>
        /// builder call for ReservationHasInHouseTables
        /// </summary>
        /// <param name="pReservation"></param>
        /// <returns></returns>
        public async Task<bool> ReservationHasInHouseTables(StructuredReservationModel pReservation)
        {
            try
            {
                // Loads the stored reservation into a local that is reused to hold the merged
                // result.
                SdhReservationModel pRes = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pReservation.ReservationID,
                                  RestSharp.Method.Get);

                // Overlays the caller's model onto the loaded reservation.
                pRes = _mapper.Map(pReservation, pRes);

                // Posts the merged reservation and returns the API's bool.
                return await _restClient.WebApiCall<bool>("ReservationHasInHouseTables",
                                 pRes, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CheckForConfVenueCharge
        /// </summary>
        /// <param name="pOriginalResIDs"></param>
        /// <returns></returns>
        public async Task<Boolean> CheckForConfVenueCharge(List<int> pOriginalResIDs)
        {
            try
            {
                // Posts the list of reservation IDs as the body; there is no query.
                return await _restClient.WebApiCall<bool>("CheckForConfVenueCharge",
                                 pOriginalResIDs, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GroupReservationsAllHavePax
        /// </summary>
        /// <param name="pGroupReservationFolio"></param>
        /// <returns></returns>
        public async Task<bool> GroupReservationsAllHavePax(int pGroupReservationFolio)
        {
            try
            {
                // A GET with the group folio, returning the API's bool.
                return await _restClient.WebApiCall<bool>("GroupReservationsAllHavePax?pGroupReservationFolio=" + pGroupReservationFolio,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetAllowCheckOutMsg
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pEntireGroup"></param>
        /// <param name="pIsConference"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> GetAllowCheckOutMsg(int pResID, bool pEntireGroup, bool pIsConference)
        {
            try
            {
                // Sends the reservation ID and two flags, and returns the API's ResponseStruct.
                return await _restClient.WebApiCall<ResponseStruct>("GetAllowCheckOutMsg?pResID=" + pResID + "&pEntireGroup=" + pEntireGroup + 
                                "&pIsConference=" + pIsConference,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ChangeReservationStatus
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        public async Task<ChangeResStatusWebResponse> ChangeReservationStatus(ChangeResStatusData pData)
        {

            try
            {
                // Starts from new SdhReservationModel(VenueID) and lets the mapper fill it from
                // the caller's reservation. A null pData or pData.Reservation throws here, before
                // any call is made.
                var modelReservation = _mapper.Map(pData.Reservation, new SdhReservationModel(pData.Reservation.VenueID));

                // Six values from pData go in the query as their ToString text, with bools as True
                // or False. The mapped reservation is the body.
                var lRes = await _restClient.WebApiCall<ChangeResStatusResponse>("ChangeReservationStatus?pChangeToStatus=" + pData.ChangeToStatus +
                                      "&pCheckGroup=" + pData.CheckGroup + "&pActiveUserMayCheckout=" + pData.ActiveUserMayCheckout
                                      + "&pEntireGroup=" + pData.EntireGroup + "&pAllowedStatus=" + pData.AllowedStatus +
                                      "&pActiveUserID=" + pData.ActiveUserID,
                                        modelReservation, RestSharp.Method.Post);

                // Maps the reservation in the reply back onto a fresh StructuredReservationModel.
                // A null reply throws when lRes.Reservation is read.
                var reservationModel = _mapper.Map(lRes.Reservation, new StructuredReservationModel());

                // Copies Result and ErrMessage from the reply unchanged into the web-facing
                // response.
                return new ChangeResStatusWebResponse { Reservation = reservationModel, Result = lRes.Result, ErrMessage = lRes.ErrMessage };
            }

            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetMaxPaxPerProductType
        /// </summary>
        /// <returns></returns>
        public async Task<List<RoomTypeMaxPax>> GetMaxPaxPerProductType()
        {
            try
            {
                // A parameterless GET returning the RoomTypeMaxPax list as it arrives.
                return await _restClient.WebApiCall<List<RoomTypeMaxPax>>("GetMaxPaxPerProductType",
                                   RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// builder call for GetProductMaxPax
        /// </summary>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        public async Task<Int32> GetProductMaxPax(int pProductID)
        {
            try
            {
                // A GET with the product ID, returning the int as is.
                return await _restClient.WebApiCall<Int32>("GetProductMaxPax?pProductID=" + pProductID,
                                    RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// builder call for HasPackageExtras
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pUseOriginal"></param>
        /// <returns></returns>
        public async Task<Boolean> HasPackageExtras(int pResID, bool pUseOriginal)
        {
            try
            {
                // Sends the reservation ID and pUseOriginal as True or False.
                return await _restClient.WebApiCall<bool>("HasPackageExtras?pResID=" + pResID + "&pUseOriginal=" + pUseOriginal,
                                   RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for AddSRSAvailability
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pForEntireGroup"></param>
        /// <returns></returns>
        public async Task AddSRSAvailability(int pReservationID, bool pForEntireGroup)
        {
            try
            {
                // The bool in the reply is awaited and then discarded, so callers only learn of
                // success from the absence of an exception.
                await _restClient.WebApiCall<Boolean>("AddSRSAvailability?pReservationID=" + pReservationID + "&pForEntireGroup=" + pForEntireGroup,RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetCreditNoteReservations
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        public async Task<List<CreditNoteReservations>> GetCreditNoteReservations(int pAccountID)
        {
            try
            {
                 // A GET with the account ID, returning the CreditNoteReservations list.
                 return await _restClient.WebApiCall<List<CreditNoteReservations>>("GetCreditNoteReservations?pAccountID=" + pAccountID,
                                     RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ChangeGroupName
        /// </summary>
        /// <param name="pGroupResID"></param>
        /// <param name="pGroupName"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<Boolean> ChangeGroupName(int pGroupResID, string pGroupName, int pActiveUserID)
        {
            try
            {
                // The group name is escaped, so spaces and & in it stay within the single
                // pGroupName value.
                return await _restClient.WebApiCall<bool>("ChangeGroupName?pGroupResID=" + pGroupResID + "&pGroupName=" + encodeQueryValue(pGroupName) + "&pActiveUserID=" + pActiveUserID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ChangeGroupVoucher
        /// </summary>
        /// <param name="pGroupResID"></param>
        /// <param name="pVoucher"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<Boolean> ChangeGroupVoucher(int pGroupResID, string pVoucher, int pActiveUserID)
        {
            try
            {
                // The voucher text is escaped in the same way as the group name in
                // ChangeGroupName.
                return await _restClient.WebApiCall<bool>("ChangeGroupVoucher?pGroupResID=" + pGroupResID + "&pVoucher=" + encodeQueryValue(pVoucher) + "&pActiveUserID=" + pActiveUserID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for UpdateGroupContactNationalities
        /// </summary>
        /// <param name="pResGroupFolio"></param>
        /// <param name="pCountryID"></param>
        /// <returns></returns>
        public async Task<Boolean> UpdateGroupContactNationalities(int pResGroupFolio, int pCountryID)
        {
            try
            {
                // Sends both IDs as plain integers and returns the API's bool.
                return await _restClient.WebApiCall<bool>("UpdateGroupContactNationalities?pResGroupFolio=" + pResGroupFolio + "&pCountryID=" + pCountryID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ChangeGroupRemarks
        /// </summary>
        /// <param name="pGroupResID"></param>
        /// <param name="pRemarks"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<Boolean> ChangeGroupRemarks(int pGroupResID, string pRemarks, int pActiveUserID)
        {
            try
            {
                // The remarks are free text and are escaped, and a null remark is sent as empty.
                return await _restClient.WebApiCall<bool>("ChangeGroupRemarks?pGroupResID=" + pGroupResID + "&pRemarks=" + encodeQueryValue(pRemarks) + "&pActiveUserID=" + pActiveUserID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for UpdateGroupRateAmounts.
        /// </summary>
        /// <param name="pGroupResID"></param>
        /// <param name="pActiveTerminalID"></param>
        /// <returns></returns>
        public async Task<Boolean> UpdateGroupRateAmounts(int pGroupResID, String pActiveTerminalID)
        {
            try
            {
                // The group ID goes as an integer and the terminal ID is escaped.
                return await _restClient.WebApiCall<bool>("UpdateGroupRateAmounts?pGroupResID=" + pGroupResID + "&pActiveTerminalID=" + encodeQueryValue(pActiveTerminalID),
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetReservationsCountOnProduct
        /// </summary>
        /// <param name="pProductIDs"></param>
        /// <param name="pDateArrival"></param>
        /// <param name="pDateDeparture"></param>
        /// <returns></returns>
        public async Task<Dictionary<int, int>> GetReservationsCountOnProduct(List<int> pProductIDs, DateTime pDateArrival, DateTime pDateDeparture)
        {
            try
            {
                // Calls the CountReservationsOnProduct endpoint. The dates keep hours and minutes
                // but not seconds (yyyy-MM-dd HH:mm), the product IDs are the body, and the reply
                // is read as an int-to-int dictionary.
                return await _restClient.WebApiCall<Dictionary<int, int>>("CountReservationsOnProduct?pDateArrival=" + pDateArrival.ToString("yyyy-MM-dd HH:mm") + "&pDateDeparture=" + pDateDeparture.ToString("yyyy-MM-dd HH:mm"),
                                  pProductIDs, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ChangeGroupColor.
        /// </summary>
        /// <param name="pGroupResID"></param>
        /// <param name="pSpecialColor"></param>
        /// <param name="pRGBForeColor"></param>
        /// <param name="pRGBBackColor"></param>
        /// <returns></returns>
        public async Task<Boolean> ChangeGroupColor(int pGroupResID, bool pSpecialColor, String pRGBForeColor, String pRGBBackColor)
        {
            try
            {
                // Both colours are parsed before any network call, so a malformed colour string
                // throws here and nothing is sent.
                System.Drawing.Color pForeColor = getColor(pRGBForeColor);
                System.Drawing.Color pBackColor = getColor(pRGBBackColor);
                // ToArgb packs alpha, red, green and blue into one signed int. rgb(255, 0, 128)
                // with alpha 255 is 0xFFFF0080, which is sent as -65408.
                return await _restClient.WebApiCall<bool>("ChangeGroupColor?pGroupResID=" + pGroupResID + "&pSpecialColor=" + pSpecialColor +
                            "&pForeColor=" + pForeColor.ToArgb().ToString() + "&pBackColor=" + pBackColor.ToArgb().ToString(),
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Method to convert RGB color string to color object
        /// </summary>
        /// <param name="pRGBStr"></param>
        /// <returns></returns>
        private System.Drawing.Color getColor(String pRGBStr)
        {
            // Removes the letters rgb and the parentheses, splits on commas and parses each part,
            // so "rgb(255, 0, 128)" becomes [255, 0, 128]. int.Parse accepts the spaces left after
            // the commas. A null string or a non-integer part throws.
            var arr = pRGBStr.Replace("rgb", "").Replace("(", "").Replace(")", "").Split(',').Select(item => int.Parse(item)).ToArray();
            // Fewer than three parts throws IndexOutOfRangeException, and any extra parts are
            // ignored. The three-argument FromArgb sets alpha to 255 and throws ArgumentException
            // for a value outside 0 to 255.
            return System.Drawing.Color.FromArgb(arr[0], arr[1], arr[2]);
        }

        /// <summary>
        /// Method to escape a text value for use in a query string
        /// </summary>
        /// <param name="pValue"></param>
        /// <returns></returns>
        private static String encodeQueryValue(String pValue)
        {
            // Turns null into an empty value instead of an exception. Uri.EscapeDataString
            // percent-encodes every reserved character, so "A&B C" becomes A%26B%20C and a value
            // can't split into a second query parameter.
            return Uri.EscapeDataString(pValue ?? String.Empty);
        }

        /// <summary>
        /// builder call for GetReservationStatus.
        /// </summary>
        /// <param name="pReservationStatusID"></param>
        /// <returns></returns>
        public async Task<SdlReservationStatusModel> GetReservationStatus(int pReservationStatusID)
        {
            try
            {
                // A GET with the status ID, returning one SdlReservationStatusModel.
                return await _restClient.WebApiCall<SdlReservationStatusModel>("GetReservationStatus?pReservationStatusID=" + pReservationStatusID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetReservationStatusID.
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public async Task<int> GetReservationStatusID(int pResID)
        {
            try
            {
                // Returns the int status ID the API reports for the reservation.
                return await _restClient.WebApiCall<int>("GetReservationStatusID?pResID=" + pResID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for IsDatesLockedFromConferences.
        /// </summary>
        /// <param name="pConfID"></param>
        /// <returns></returns>
        public async Task<bool> IsDatesLockedFromConferences(int pConfID)
        {
            try
            {
                // A GET with the conference ID, returning the API's bool.
                return await _restClient.WebApiCall<Boolean>("IsDatesLockedFromConferences?pConfID=" + pConfID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetRoomingListData.
        /// </summary>
        /// <param name="pGroupReservationFolio"></param>
        /// <returns></returns>
        public async Task<List<RoomingListDataStruct>> GetRoomingListData(int pGroupReservationFolio)
        {
            try
            {
                // A GET with the group folio, returning the rooming list rows.
                return await _restClient.WebApiCall<List<RoomingListDataStruct>>("GetRoomingListData?pGroupReservationFolio=" + pGroupReservationFolio, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for ChangeContact.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pOldContactID"></param>
        /// <param name="pNewContactID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> ChangeContact(int pReservationID, int pOldContactID, int pNewContactID, int pActiveUserID)
        {
            try
            {
                // Sends the reservation ID, the old and new contact IDs and the user, all as plain
                // integers.
                return await _restClient.WebApiCall<Boolean>("ChangeContact?pReservationID=" + pReservationID + "&pOldContactID=" + pOldContactID
                                    + "&pNewContactID=" + pNewContactID + "&pActiveUserID=" + pActiveUserID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetInvoiceBetweenDates.
        /// </summary>
        /// <param name="pConfResID"></param>
        /// <param name="pReservationID"></param>
        /// <param name="pArrivalDate"></param>
        /// <param name="pDepartDate"></param>
        /// <returns></returns>
        public async Task<bool> GetInvoiceBetweenDates(int pConfResID, int pReservationID, DateTime pArrivalDate, DateTime pDepartDate)
        {
            try
            {
                // Both dates are sent as day only beside the conference and reservation IDs.
                return await _restClient.WebApiCall<Boolean>("GetInvoiceBetweenDates?pConfResID=" + pConfResID
                                    + "&pReservationID=" + pReservationID + "&pArrivalDate=" + pArrivalDate.ToString("yyyy-MM-dd") + "&pDepartDate=" + pDepartDate.ToString("yyyy-MM-dd"),
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for SaveGroupDetailsToMembers.
        /// </summary>
        /// <param name="pGroupResID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pGroupDetails"></param>
        /// <returns></returns>
        public async Task<bool> SaveGroupDetailsToMembers(int pGroupResID, int pActiveUserID, GroupDetailsSaveData pGroupDetails)
        {
            try
            {
                // The group ID and user go in the query, and the details to copy to members are
                // the body.
                return await _restClient.WebApiCall<Boolean>("SaveGroupDetailsToMembers?pGroupResID=" + pGroupResID + "&pActiveUserID=" + pActiveUserID,
                                   pGroupDetails, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        ///  builder call for IsRoomLocked.
        /// </summary>
        /// <param name="pConfID"></param>
        /// <returns></returns>
        public async Task<bool> IsRoomLocked(int pConfID)
        {
            try
            {
                // Conference IDs of zero or below return false without calling the API: pConfID 0
                // gives false, while 15 asks the API.
                if (pConfID <= 0)
                    return false;
                // Only reached for positive IDs; the API's bool is returned as is.
                return await _restClient.WebApiCall<Boolean>("IsRoomLocked?pConfID=" + pConfID,
                                   RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Method to build an object to be used for cancellation processing.
        /// </summary>
        /// <param name="pData"></param>
        /// <returns></returns>
        private async Task<ProcessCancellationStruct> buildProcessCancellation(ProcCancelStruct pData)
        {
            // Shared by CancelResAndTrans and CancelOnlineResAndTrans. It loads the stored
            // reservation for pData.Res.ReservationID, and a null pData or pData.Res throws here.
            var lReservation = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pData.Res.ReservationID,
                                         RestSharp.Method.Get);

            // Overlays the caller's reservation, so mapped fields carry the caller's values and
            // the rest stay as stored.
            lReservation = _mapper.Map(pData.Res, lReservation);

            // Wraps the merged reservation with the user, reason and terminal taken from pData.
            // pData itself is not sent.
            return new ProcessCancellationStruct
            {
                Res = lReservation,
                ActiveUserID = pData.ActiveUserID,
                CancelReason = pData.CancelReason,
                TerminalID = pData.TerminalID
            };
        }

        /// <summary>
        /// builder call for GetAvailableProducts.
        /// </summary>
        /// <param name="pDateArrival"></param>
        /// <param name="pDateDeparture"></param>
        /// <param name="pStartTime"></param>
        /// <param name="pEndTime"></param>
        /// <param name="pIgnoreResID"></param>
        /// <param name="pConference"></param>
        /// <returns></returns>
        public async Task<List<AvailableProductsStruct>> GetAvailableProducts(DateTime pDateArrival, DateTime pDateDeparture, String pStartTime, String pEndTime, Int32 pIgnoreResID, bool pConference)
        {
            try
            {
                // The same query as CountReservationsOnAllProducts, with escaped times and
                // day-only dates, plus pConference as True or False.
                return await _restClient.WebApiCall<List<AvailableProductsStruct>>("GetAvailableProducts?pDateArrival=" + pDateArrival.ToString("yyyy-MM-dd")
                            + "&pDateDeparture=" + pDateDeparture.ToString("yyyy-MM-dd") + "&pStartTime=" + encodeQueryValue(pStartTime) + "&pEndTime=" + encodeQueryValue(pEndTime)
                            + "&pIgnoreResID=" + pIgnoreResID + "&pConference=" + pConference,

                                   RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for MoveReservationTo.
        /// </summary>
        /// <param name="pMoveRes"></param>
        /// <param name="pProductID"></param>
        /// <param name="pDoRate"></param>
        /// <param name="pApplyTargetRate"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> MoveReservationTo(StructuredReservationModel pMoveRes, int pProductID, bool pDoRate, bool pApplyTargetRate, int pActiveUserID)
        {
            try
            {
                // Loads the stored reservation for the reservation being moved.
                var lRes = await _restClient.WebApiCall<SdhReservationModel>("GetReservation?pReservationID=" + pMoveRes.ReservationID,
                              RestSharp.Method.Get);

                // Overlays the caller's model onto the loaded reservation before the move.
                lRes = _mapper.Map(pMoveRes, lRes);

                // Sends the target product, the two rate flags and the user in the query, with the
                // merged reservation as the body.
                return await _restClient.WebApiCall<ResponseStruct>("MoveReservationTo?pProductID=" + pProductID + "&pDoRate=" + pDoRate
                                    + "&pApplyTargetRate=" + pApplyTargetRate + "&pActiveUserID=" + pActiveUserID,
                                    lRes, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for RemoveFromGroup.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> RemoveFromGroup(int pReservationID, int pActiveUserID)
        {
            try
            {
                // Sends both IDs in a GET and returns the API's ResponseStruct.
                return await _restClient.WebApiCall<ResponseStruct>("RemoveFromGroup?pReservationID=" + pReservationID + "&pActiveUserID=" + pActiveUserID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for MakeMasterRoom.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pCancelInvoices"></param>
        /// <param name="pCancelReason"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> MakeMasterRoom(int pReservationID, bool pCancelInvoices, String pCancelReason, Int32 pActiveUserID)
        {
            try
            {
                // The cancel reason is escaped, while the flag is sent as True or False.
                return await _restClient.WebApiCall<ResponseStruct>("MakeMasterRoom?pReservationID=" + pReservationID
                    + "&pCancelInvoices=" + pCancelInvoices + "&pCancelReason=" + encodeQueryValue(pCancelReason)
                    + "&pActiveUserID=" + pActiveUserID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for SaveRoomingListData.
        /// </summary>
        /// <param name="pRoomingListData"></param>
        /// <returns></returns>
        public async Task<MessagesResponseStruct> SaveRoomingListData(RoomingListSaveDataStruct pRoomingListData)
        {
            try
            {
                // Posts the rooming list data with no query and returns the messages struct.
                return await _restClient.WebApiCall<MessagesResponseStruct>("SaveRoomingListData",
                                pRoomingListData, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// builder call for GetActiveConferences.
        /// </summary>
        /// <returns></returns>
        public async Task<List<ConfListStruct>> GetActiveConferences()
        {
            try
            {
                // A parameterless GET returning the ConfListStruct list.
                return await _restClient.WebApiCall<List<ConfListStruct>>("GetActiveConferences",
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for AddGroupToConference.
        /// </summary>
        /// <param name="pConfResID"></param>
        /// <param name="pGroupResID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> AddGroupToConference(int pConfResID, int pGroupResID, int pActiveUserID)
        {
            try
            {
                // Sends the three IDs as plain integers and returns the API's bool.
                return await _restClient.WebApiCall<Boolean>("AddGroupToConference?pConfResID=" + pConfResID + "&pGroupResID=" + pGroupResID
                                    + "&pActiveUserID=" + pActiveUserID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for DoResDayRates.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pDayRates"></param>
        /// <param name="pActiveTerminalNo"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> DoResDayRates(int pReservationID, List<ReservationRatesModel> pDayRates, String pActiveTerminalNo, int pActiveUserID)
        {
            try
            {
                // The terminal number is escaped, and the day rates list is the POST body.
                return await _restClient.WebApiCall<ResponseStruct>("DoResDayRates?pReservationID="
                       + pReservationID + "&pActiveTerminalNo=" + encodeQueryValue(pActiveTerminalNo) + "&pActiveUserID=" + pActiveUserID,
                                 pDayRates, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetGuestName.
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public async Task<string> GetGuestName(int pResID)
        {
            try
            {
                // A GET with the reservation ID, returning the guest name string as the API gives
                // it.
                return await _restClient.WebApiCall<String>("GetGuestName?pResID=" + pResID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CalculateDepositAmount.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pAccomOnly"></param>
        /// <param name="pIncludeCommission"></param>
        /// <returns></returns>
        public async Task<CalculatedDepositAmount> CalculateDepositAmount(int pReservationID, Boolean pAccomOnly, Boolean pIncludeCommission)
        {
            try
            {
                // Sends the reservation ID and two flags, for example
                // pAccomOnly=True&pIncludeCommission=False.
                return await _restClient.WebApiCall<CalculatedDepositAmount>("CalculateDepositAmount?pReservationID=" + pReservationID
                        + "&pAccomOnly=" + pAccomOnly + "&pIncludeCommission=" + pIncludeCommission,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetDepositPerc.
        /// </summary>
        /// <param name="pOtherAccID"></param>
        /// <param name="pIsConference"></param>
        /// <returns></returns>
        public async Task<float> GetDepositPerc(int pOtherAccID, Boolean pIsConference)
        {
            try
            {
                // A GET counterpart to GetDepositPercFromRes, sending the same two values to the
                // GetDepositPerc endpoint.
                return await _restClient.WebApiCall<float>("GetDepositPerc?pOtherAccID=" + pOtherAccID
                        + "&pIsConference=" + pIsConference,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for SaveReservationDepositValues.
        /// </summary>
        /// <param name="pResDepositVals"></param>
        /// <returns></returns>
        public async Task<bool> SaveReservationDepositValues(ReservationDepositValues pResDepositVals)
        {
            try
            {
                // Posts the deposit values as the body with no query.
                return await _restClient.WebApiCall<Boolean>("SaveReservationDepositValues", pResDepositVals,
                                  RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetSplitRoomsList.
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pDateArrival"></param>
        /// <param name="pDateDeparture"></param>
        /// <returns></returns>
        public async Task<List<ResSplitRoomItem>> GetSplitRoomsList(int pResID, DateTime pDateArrival, DateTime pDateDeparture)
        {
            try
            {
                // Both dates are day only, sent beside the reservation ID.
                return await _restClient.WebApiCall<List<ResSplitRoomItem>>("GetSplitRoomsList?pResID=" + pResID
                                    + "&pDateArrival=" + pDateArrival.ToString("yyyy-MM-dd") + "&pDateDeparture=" + pDateDeparture.ToString("yyyy-MM-dd"),
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for SplitReservation.
        /// </summary>
        /// <param name="pSelectedRoom"></param>
        /// <param name="pReservationID"></param>
        /// <param name="pApplyTargetRate"></param>
        /// <param name="pUseLongStay"></param>
        /// <param name="pSplitInvoiced"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pActiveTerminalNo"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> SplitReservation(ResSplitRoomItem pSelectedRoom, int pReservationID, Boolean pApplyTargetRate, Boolean pUseLongStay, Boolean pSplitInvoiced, Int32 pActiveUserID, String pActiveTerminalNo)
        {
            try
            {
                // The selected room is the body; the flags go as True or False and the terminal
                // number is escaped.
                return await _restClient.WebApiCall<ResponseStruct>("SplitReservation?pReservationID="
                            + pReservationID + "&pApplyTargetRate=" + pApplyTargetRate + "&pUseLongStay=" + pUseLongStay +
                            "&pSplitInvoiced=" + pSplitInvoiced + "&pActiveUserID=" + pActiveUserID + "&pActiveTerminalNo=" + encodeQueryValue(pActiveTerminalNo) ,
                                 pSelectedRoom, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for IsDisableSplitRooms.
        /// </summary>
        /// <param name="pConfResID"></param>
        /// <returns></returns>
        public async Task<bool> IsDisableSplitRooms(int pConfResID)
        {
            try
            {
                // A GET with the conference reservation ID, returning the API's bool.
                return await _restClient.WebApiCall<Boolean>("IsDisableSplitRooms?pConfResID=" + pConfResID,
                                  RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetOverrideRatesList.
        /// </summary>
        /// <param name="pRateNameID"></param>
        /// <param name="pDateArrival"></param>
        /// <param name="pProductID"></param>
        /// <param name="pAdults"></param>
        /// <param name="pResID"></param>
        /// <param name="pConfResID"></param>
        /// <returns></returns>
        public async Task<List<OverrideItem>> GetOverrideRatesList(int pRateNameID, DateTime pDateArrival, int pProductID, int pAdults, int pResID, int pConfResID)
        {
            try
            {
                // Sends six values, with the arrival date as day only and the IDs and adult count
                // as plain integers.
                return await _restClient.WebApiCall<List<OverrideItem>>("GetOverrideRatesList?pRateNameID=" + pRateNameID
                                   + "&pDateArrival=" + pDateArrival.ToString("yyyy-MM-dd") + "&pProductID=" + pProductID + "&pAdults=" + pAdults + "&pResID=" + pResID
                                   + "&pConfResID=" + pConfResID,
                                   RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for OverrideRates.
        /// </summary>
        /// <param name="pGenerateInfo"></param>
        /// <returns></returns>
        public async Task<bool> OverrideRates(GenerateTempInfo pGenerateInfo)
        {
            try
            {
                // Copies the non-reservation fields across as they are. Res and Group start as an
                // empty model and an empty list, so the body has no nulls for them.
                GenerateInfo pGenerateInfoModel = new GenerateInfo
                {
                    IsQuote = pGenerateInfo.IsQuote,
                    Quote = pGenerateInfo.Quote,
                    IsGroup = pGenerateInfo.IsGroup,
                    ChargeMaster = pGenerateInfo.ChargeMaster,
                    Group = new List<SdhReservationModel>(),
                    Res = new SdhReservationModel(),
                    UseCustomTax = pGenerateInfo.UseCustomTax,
                    CustomTaxAmount = pGenerateInfo.CustomTaxAmount,
                    RateNameID = pGenerateInfo.RateNameID,
                    ActiveUserID = pGenerateInfo.ActiveUserID,
                    DataTableItems = pGenerateInfo.DataTableItems,
                    IsConference = pGenerateInfo.IsConference
                };

                // A null Res keeps the blank SdhReservationModel from the initializer.
                if (pGenerateInfo.Res != null)
                {
                    // Replaces the blank model with the mapped version of the caller's
                    // reservation.
                    pGenerateInfoModel.Res = _mapper.Map<StructuredReservationModel, SdhReservationModel>(pGenerateInfo.Res);
                }

                // A null Group leaves the list empty.
                if (pGenerateInfo.Group != null)
                {
                    // Maps each member into the pre-created list one at a time, so the order
                    // matches the caller's list.
                    foreach (var item in pGenerateInfo.Group)
                        pGenerateInfoModel.Group.Add(_mapper.Map<StructuredReservationModel, SdhReservationModel>(item));
                }


                // Posts the assembled GenerateInfo as the body and returns the API's bool.
                return await _restClient.WebApiCall<bool>("OverrideRates",
                               pGenerateInfoModel, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetReservationProductID.
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public async Task<int> GetReservationProductID(int pResID)
        {
            try
            {
                // A GET with the reservation ID, returning the product ID int.
                return await _restClient.WebApiCall<Int32>("GetReservationProductID?pResID=" + pResID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetActiveInHouseResIDForTelProductID.
        /// </summary>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        public async Task<int> GetActiveInHouseResIDForTelProductID(int pProductID)
        {
            try
            {
                // A GET with the product ID, returning the int reservation ID from the API.
                return await _restClient.WebApiCall<Int32>("GetActiveInHouseResIDForTelProductID?pProductID=" + pProductID,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// builder call for GetManageGroups.
        /// </summary>
        /// <param name="pDateArrival"></param>
        /// <param name="pSearchStr"></param>
        /// <returns></returns>
        public async Task<List<ManageGroupRow>> GetManageGroups(DateTime pDateArrival, string pSearchStr)
        {
            try
            {
                // The arrival date is day only, and the search text is escaped; a null search is
                // sent as empty.
                return await _restClient.WebApiCall<List<ManageGroupRow>>("GetManageGroups?pDateArrival=" + pDateArrival.ToString("yyyy-MM-dd") + "&pSearchStr=" + encodeQueryValue(pSearchStr),
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for DeleteAttachment.
        /// </summary>
        /// <param name="pAttachmentID"></param>
        /// <param name="pReservationID"></param>
        /// <param name="pFileName"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> DeleteAttachment(int pAttachmentID, int pReservationID, string pFileName, int pActiveUserID)
        {
            try
            {
                // The file name goes straight through Uri.EscapeDataString instead of
                // encodeQueryValue, so a null pFileName throws ArgumentNullException before any
                // request is made.
                return await _restClient.WebApiCall<Boolean>("DeleteAttachment?pAttachmentID=" + pAttachmentID + "&pReservationID=" + pReservationID
                                       + "&pFileName=" + Uri.EscapeDataString(pFileName) + "&pActiveUserID=" + pActiveUserID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for LoadResFormData.
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pResUserID"></param>
        /// <returns></returns>
        public async Task<ResFormData> LoadResFormData(Int32 pProductID, Int32 pResUserID)
        {
            try
            {
                // Sends the product and user IDs, and returns the ResFormData as the API builds
                // it.
                return await _restClient.WebApiCall<ResFormData>("LoadResFormData?pProductID=" + pProductID
                        + "&pResUserID=" + pResUserID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for LoadConferenceFormData.
        /// </summary>
        /// <param name="pResUserID"></param>
        /// <returns></returns>
        public async Task<ConferenceFormData> LoadConferenceFormData(Int32 pResUserID)
        {
            try
            {
                // A GET with the user ID, returning the ConferenceFormData.
                return await _restClient.WebApiCall<ConferenceFormData>("LoadConferenceFormData?pResUserID=" + pResUserID,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for UpdateResFromMotoPayment.
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pAmount"></param>
        /// <returns></returns>
        public async Task<bool> UpdateResFromMotoPayment(int pResID, decimal pAmount)
        {
            try
            {
                // pAmount is turned into text by decimal.ToString(), which uses the current
                // culture's decimal separator.
                return await _restClient.WebApiCall<Boolean>("UpdateResFromMotoPayment?pResID=" + pResID
                            + "&pAmount=" + pAmount,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetPaymentResponsibilityName.
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public async Task<string> GetPaymentResponsibilityName(int pResID)
        {
            try
            {
                // A GET with the reservation ID, returning the name string as the API gives it.
                return await _restClient.WebApiCall<String>("GetPaymentResponsibilityName?pResID=" + pResID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetConferenceName.
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        public async Task<string> GetConferenceName(int pResID)
        {
            try
            {
                // A GET with the reservation ID, returning the conference name string.
                return await _restClient.WebApiCall<String>("GetConferenceName?pResID=" + pResID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for UpdateWebReference.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pWebReference"></param>
        /// <param name="pChannelID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<bool> UpdateWebReference(int pReservationID, string pWebReference, int pChannelID, int pActiveUserID)
        {
            try
            {
                // The web reference is escaped, and the channel and user IDs go as plain integers.
                return await _restClient.WebApiCall<Boolean>("UpdateWebReference?pReservationID=" + pReservationID
                           + "&pWebReference=" + encodeQueryValue(pWebReference) + "&pChannelID=" + pChannelID + "&pActiveUserID=" + pActiveUserID,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for UpdatePastVCC.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdatePastVCC()
        {
            // A parameterless GET with no try/catch; exceptions reach the caller just as they do
            // from the rethrowing methods.
            return await _restClient.WebApiCall<Boolean>("UpdatePastVCC",
                           RestSharp.Method.Get);
        }

        /// <summary>
        /// builder call for CheckProdExistOnRate.
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pRateNameID"></param>
        /// <param name="pArrivalDate"></param>
        /// <returns></returns>
        public async Task<ResponseStruct> CheckProdExistOnRate(int pProductID, int pRateNameID, DateTime pArrivalDate)
        {
            try
            {
                // Sends the product and rate IDs with the arrival date as day only.
                return await _restClient.WebApiCall<ResponseStruct>("CheckProdExistOnRate?pProductID=" + pProductID + "&pRateNameID=" + pRateNameID
                              + "&pArrivalDate=" + pArrivalDate.ToString("yyyy-MM-dd"),
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GroupMemberHasCheckedOut.
        /// </summary>
        /// <param name="pGroupResID"></param>
        /// <returns></returns>
        public async Task<bool> GroupMemberHasCheckedOut(int pGroupResID)
        {
            try
            {
                // A GET with the group ID, returning the API's bool.
                return await _restClient.WebApiCall<Boolean>("GroupMemberHasCheckedOut?pGroupResID=" + pGroupResID,
                                    RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for CheckInvoiceDates1.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pNewArrivalDate"></param>
        /// <param name="pNewDepartureDate"></param>
        /// <param name="pOldArrivalDate"></param>
        /// <param name="pOldDepartDate"></param>
        /// <returns></returns>
        public async Task<bool> CheckInvoiceDates1(int pReservationID, DateTime pNewArrivalDate, DateTime pNewDepartureDate, DateTime pOldArrivalDate, DateTime pOldDepartDate)
        {
            try
            {
                // Sends all four dates, new and old, as day only, so changes in time of day alone
                // do not alter the request.
                return await _restClient.WebApiCall<Boolean>("CheckInvoiceDates1?pReservationID=" + pReservationID + 
                    "&pNewArrivalDate=" + pNewArrivalDate.ToString("yyyy-MM-dd") + 
                    "&pNewDepartureDate=" + pNewDepartureDate.ToString("yyyy-MM-dd") + 
                    "&pOldArrivalDate=" + pOldArrivalDate.ToString("yyyy-MM-dd") + 
                    "&pOldDepartDate=" + pOldDepartDate.ToString("yyyy-MM-dd"),
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }



        /// <summary>
        /// builder call for GetPosFileReservationData.
        /// </summary>
        /// <param name="pResStatus"></param>
        /// <param name="pActiveOutsInPos"></param>
        /// <returns></returns>
        public async Task<List<POSFileReservationData>> GetPosFileReservationData(Int32 pResStatus, Boolean pActiveOutsInPos)
        {
            try
            {
                // Sends the status as an integer and the flag as True or False.
                return await _restClient.WebApiCall<List<POSFileReservationData>>("GetPosFileReservationData?pResStatus=" + pResStatus
                        + "&pActiveOutsInPos=" + pActiveOutsInPos,
                              RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetInHouseConfResDataForAllocate.
        /// </summary>
        /// <param name="pConfID"></param>
        /// <returns></returns>
        public async Task<List<InHouseConfResDataForAllocate>> GetInHouseConfResDataForAllocate(Int32 pConfID)
        {
            try
            {
                // A GET with the conference ID, returning the allocation rows.
                return await _restClient.WebApiCall<List<InHouseConfResDataForAllocate>>("GetInHouseConfResDataForAllocate?pConfID=" + pConfID,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetConfDateForProd.
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pArrivalDate"></param>
        /// <param name="pDepartDate"></param>
        /// <returns></returns>
        public async Task<List<ConfDateForProd>> GetConfDateForProd(Int32 pProductID, DateTime pArrivalDate, DateTime pDepartDate)
        {
            try
            {
                // Sends the product ID and both dates as day only.
                return await _restClient.WebApiCall<List<ConfDateForProd>>("GetConfDateForProd?pProductID=" + pProductID
                        + "&pArrivalDate=" + pArrivalDate.ToString("yyyy-MM-dd") + "&pDepartDate=" + pDepartDate.ToString("yyyy-MM-dd"),
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetConfResIDProdID.
        /// </summary>
        /// <param name="pConfResID"></param>
        /// <returns></returns>
        public async Task<List<ConfResIDProdID>> GetConfResIDProdID(Int32 pConfResID)
        {
            try
            {
                // A GET with the conference reservation ID, returning the list of ID pairs.
                return await _restClient.WebApiCall<List<ConfResIDProdID>>("GetConfResIDProdID?pConfResID=" + pConfResID,
                                RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetSHAPIInHouseGuests.
        /// </summary>
        /// <returns></returns>
        public async Task<String> GetSHAPIInHouseGuests()
        {
            try
            {
                // A parameterless GET returning a single string from the API.
                return await _restClient.WebApiCall<String>("GetSHAPIInHouseGuests",
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for SetResersUpdated.
        /// </summary>
        /// <param name="pResers"></param>
        /// <param name="pReservationStatusID"></param>
        /// <param name="pChannelID"></param>
        /// <returns></returns>
        public async Task<bool> SetResersUpdated(List<Int32> pResers, int pReservationStatusID, int pChannelID)
        {
            try
            {
                // The reservation IDs are the body, and the status and channel IDs go in the
                // query.
                return await _restClient.WebApiCall<Boolean>("SetResersUpdated?pReservationStatusID=" + pReservationStatusID + "&pChannelID=" + pChannelID,
                              pResers, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetPMSAPIInhouseGuests.
        /// </summary>
        /// <param name="pActiveOutStatus"></param>
        /// <returns></returns>
        public async Task<String> GetPMSAPIInhouseGuests(Boolean pActiveOutStatus)
        {
            try
            {
                // Sends pActiveOutStatus as True or False and returns the string reply.
                return await _restClient.WebApiCall<String>("GetPMSAPIInhouseGuests?pActiveOutStatus=" + pActiveOutStatus,
                                 RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for AddContactModel.
        /// </summary>
        /// <param name="pModel"></param>
        /// <param name="pContactID"></param>
        public async Task AddContactModel(SdhReservationModel pModel, int pContactID)
        {
            try
            {
                // Uses the wrapper overload with a body but no type argument or verb, so the reply
                // isn't read.
                await _restClient.WebApiCall("AddContactModel?pContactID=" + pContactID, pModel);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for SaveLegacyRemark.
        /// </summary>
        /// <param name="pRequest"></param>
        /// <param name="pActiveUserID"></param>
        public async Task SaveLegacyRemark(DownloadStruct pRequest, int pActiveUserID)
        {
            try
            {
                // Like AddContactModel, this sends a body through the overload that returns
                // nothing.
                await _restClient.WebApiCall("SaveLegacyRemark?pActiveUserID=" + pActiveUserID, pRequest);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for SaveReservationModel.
        /// </summary>
        /// <param name="pRes"></param>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        public async Task<SdhReservationModel> SaveReservationModel(SdhReservationModel pRes, Int32 pUserID)
        {
            try
            {
                // Takes and returns the API shape directly, with no mapping on either side.
                return await _restClient.WebApiCall<SdhReservationModel>("SaveReservationModel?pUserID=" + pUserID, pRes, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for SetConfSetupTypeDispSequence.
        /// </summary>
        /// <param name="pConfSetupTypes"></param>
        /// <param name="seqNo"></param>
        /// <param name="pID"></param>
        /// <returns></returns>
        public async Task<Boolean> SetConfSetupTypeDispSequence(List<TypeStruct> pConfSetupTypes, Int32 seqNo, Int32 pID)
        {
            try
            {
                // The query name seqNo keeps the parameter's lower-case spelling; the setup types
                // are the body.
                return await _restClient.WebApiCall<bool>("SetConfSetupTypeDispSequence?seqNo=" + seqNo + "&pID=" + pID, pConfSetupTypes, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// builder call for CheckReserExistsWithProductID.
        /// </summary>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        public async Task<bool> CheckReserExistsWithProductID(Int32 pProductID)
        {
            try
            {
                // A GET with the product ID, returning the API's bool.
                return await _restClient.WebApiCall<Boolean>("CheckReserExistsWithProductID?pProductID=" + pProductID,RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for GetReservationsGuestString.
        /// </summary>
        /// <param name="pInclProducts"></param>
        /// <returns></returns>
        public async Task<String> GetReservationsGuestString(Boolean pInclProducts)
        {
            try
            {
                // Sends pInclProducts as True or False and returns the string reply.
                return await _restClient.WebApiCall<String>("GetReservationsGuestString?pInclProducts=" + pInclProducts,RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetResGuestsAndAccountsString.
        /// </summary>
        /// <returns></returns>
        public async Task<String> GetResGuestsAndAccountsString()
        {
            try
            {
                // A parameterless GET returning a single string.
                return await _restClient.WebApiCall<String>("GetResGuestsAndAccountsString",RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetRemotePOSGuestsAndAccounts.
        /// </summary>
        /// <returns></returns>
        public async Task<List<POSRemoteResInHouseGuests>> GetRemotePOSGuestsAndAccounts()
        {
            try
            {
                // A parameterless GET returning the list of remote POS guests.
                return await _restClient.WebApiCall<List<POSRemoteResInHouseGuests>>("GetRemotePOSGuestsAndAccounts", RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for CheckIfRateLinkedToReser.
        /// </summary>
        /// <param name="pRemoveID"></param>
        /// <param name="pOtherAccID"></param>
        /// <returns></returns>
        public async Task<bool> CheckIfRateLinkedToReser(Int32 pRemoveID, Int32 pOtherAccID)
        {
            try
            {
                // Sends both IDs and returns the API's bool.
                return await _restClient.WebApiCall<bool>("CheckIfRateLinkedToReser?pRemoveID=" + pRemoveID + "&pOtherAccID=" + pOtherAccID, RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }




        /// <summary>
        /// builder call for CheckOutPastReservations.
        /// </summary>
        /// <param name="pDateDepart"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<CheckedOutPastReservationsModel> CheckOutPastReservations(DateTime pDateDepart, int pActiveUserID)
        {
            // The third argument, 1800000, is 30 × 60 × 1000, so the existing comment reads it as
            // milliseconds. No other call in the class passes such a value.
            try
            {
                // 30 Minutes
                return await _restClient.WebApiCall<CheckedOutPastReservationsModel>("CheckOutPastReservations?pDateDepart=" + pDateDepart.ToString("yyyy-MM-dd") +
                               "&pActiveUserID=" + pActiveUserID, RestSharp.Method.Get, 1800000);
            }
            catch (Exception)
            {
                throw;
            }
        }




        /// <summary>
        /// builder call for LoadReservationSummaryFormData.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        public async Task<ReservationSummaryFormData> LoadReservationSummaryFormData(int pReservationID)
        {
            try
            {
                // A GET with the reservation ID, returning the form data without any mapping.
                return await _restClient.WebApiCall<ReservationSummaryFormData>("LoadReservationSummaryFormData?pReservationID=" + pReservationID,
                              RestSharp.Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for LoadReservationDetailsFormData.
        /// </summary>
        /// <returns></returns>
        public async Task<ReservationDetailsFormData> LoadReservationDetailsFormData(ReservationDetailsFormParamaters pParams, int pActiveUserID)
        {
            try
            {
                // The form parameters are the body and the user goes in the query.
                var reservationDetailsData = await _restClient.WebApiCall<ReservationDetailsFormData>("LoadReservationDetailsFormData?pActiveUserID=" + pActiveUserID,
                              pParams, RestSharp.Method.Post);

                // Converts the API-shaped reservation into the caller-facing one. A null reply
                // throws at this step.
                reservationDetailsData.Reservation = _mapper.Map<SdhReservationModel, StructuredReservationModel>(reservationDetailsData.backEndReservation);
                // Clearing the API-shaped copy leaves the returned object holding the reservation
                // only in its structured form.
                reservationDetailsData.backEndReservation = null;
                // Returns the same object the API sent, changed only in its two reservation
                // properties.
                return reservationDetailsData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for IsTempStorage.
        /// </summary>
        /// <param name="pParams"></param>
        /// <returns></returns>
        public async Task<bool> IsTempStorage(IsTempStorageParams pParams)
        {
            try
            {
                // Posts the parameters and returns the API's bool.
                return await _restClient.WebApiCall<bool>("IsTempStorage", pParams, RestSharp.Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for LoadReservationTransFormData.
        /// </summary>
        /// <returns></returns>
        public async Task<ReservationTransFormData> LoadReservationTransFormData(int pReservationID, int pActiveUserID)
        {
            try
            {
                // Sends the reservation and user IDs in a GET.
                var reservationTransData = await _restClient.WebApiCall<ReservationTransFormData>("LoadReservationTransFormData?pReservationID=" + pReservationID + "&pActiveUserID=" + pActiveUserID,
                              RestSharp.Method.Get);

                // Maps BackEndReservation into Reservation, and a null reply throws here.
                reservationTransData.Reservation = _mapper.Map<SdhReservationModel, StructuredReservationModel>(reservationTransData.BackEndReservation);
                // Clears the API-shaped copy, as in LoadReservationDetailsFormData.
                reservationTransData.BackEndReservation = null;
                // Returns the form data with only the structured reservation filled.
                return reservationTransData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for LoadReservationGroupDetailsFormData.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        public async Task<ReservationGroupDetailsFormData> LoadReservationGroupDetailsFormData(int pReservationID)
        {
            try
            {
                // A GET with the reservation ID; the reply carries both the reservation and its
                // group's master reservation in API shape.
                var reservationGroupDetailsData = await _restClient.WebApiCall<ReservationGroupDetailsFormData>("LoadReservationGroupDetailsFormData?pReservationID=" + pReservationID,
                              RestSharp.Method.Get);
                // Converts the reservation itself.
                reservationGroupDetailsData.Reservation = _mapper.Map<SdhReservationModel, StructuredReservationModel>(reservationGroupDetailsData.BackEndReservation);
                // Clears the API-shaped reservation after mapping.
                reservationGroupDetailsData.BackEndReservation = null;
                // Converts the master reservation with the same map.
                reservationGroupDetailsData.MasterReservation = _mapper.Map<SdhReservationModel, StructuredReservationModel>(reservationGroupDetailsData.BackEndMasterReservation);
                // Clears the API-shaped master so only the structured pair is returned.
                reservationGroupDetailsData.BackEndMasterReservation = null;
                // Returns the form data with both structured reservations filled.
                return reservationGroupDetailsData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for LoadReservationGroupRoomingFormData.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<ReservationGroupRoomingFormData> LoadReservationGroupRoomingFormData(int pReservationID, int pActiveUserID)
        {
            try
            {
                // Sends the reservation and user IDs; the reply holds the reservation and the
                // master in API shape.
                var reservationGroupRoomingData = await _restClient.WebApiCall<ReservationGroupRoomingFormData>("LoadReservationGroupRoomingFormData?pReservationID=" + pReservationID + "&pActiveUserID=" + pActiveUserID,
                              RestSharp.Method.Get);
                // Converts the reservation, and a null reply throws here.
                reservationGroupRoomingData.Reservation = _mapper.Map<SdhReservationModel, StructuredReservationModel>(reservationGroupRoomingData.BackEndReservation);
                // Clears the API-shaped copy after mapping.
                reservationGroupRoomingData.BackEndReservation = null;
                // Converts the master reservation in the same way.
                reservationGroupRoomingData.MasterReservation = _mapper.Map<SdhReservationModel, StructuredReservationModel>(reservationGroupRoomingData.BackEndMasterReservation);
                // Clears the API-shaped master as well.
                reservationGroupRoomingData.BackEndMasterReservation = null;
                // Returns the form data with only the structured reservations filled.
                return reservationGroupRoomingData;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// builder call for GetFolioFromWebRef.
        /// </summary>
        /// <param name="pWebRes"></param>
        /// <returns></returns>
        public async Task<int> GetFolioFromWebRef(string pWebRes)
        {
            // Uses HttpUtility.UrlEncode instead of encodeQueryValue, so spaces become + rather
            // than %20. A null pWebRes comes back as null and concatenates as an empty value.
            return await _restClient.WebApiCall<int>("GetFolioFromWebRef?pWebRes=" + System.Web.HttpUtility.UrlEncode(pWebRes), RestSharp.Method.Get);
        }

        /// <summary>
        /// builder call for GetNBIntAvailability.
        /// </summary>
        /// <returns></returns>
        public async Task<List<NBIntAvailability>> GetNBIntAvailability()
        {
            // A parameterless GET with no try/catch, returning the list as it arrives.
            return await _restClient.WebApiCall<List<NBIntAvailability>>("GetNBIntAvailability", RestSharp.Method.Get);
        }


        /// <summary>
        /// builder call for RestoreConference.
        /// </summary>
        /// <param name="pConfID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public async Task<string> RestoreConference(int pConfID, int pActiveUserID)
        {
            try
            {

                // A POST with a null body, with both IDs in the query. Method is the same
                // RestSharp enum written elsewhere as RestSharp.Method.
                return await _restClient.WebApiCall<String>("RestoreConference?pConfID=" + pConfID + "&pActiveUserID=" + pActiveUserID,
                        null, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// builder call for SaveOnlinePortalReservations.
        /// </summary>
        /// <param name="pReservations"></param>
        /// <returns></returns>
        public async Task<Boolean> SaveOnlinePortalReservations(List<DownloadInfo> pReservations)
        {
            // Posts the whole list in one call with no try/catch and returns the API's bool.
            return await _restClient.WebApiCall<bool>("SaveOnlinePortalReservations", pReservations, Method.Post);
        }

        /// <summary>
        /// This method is a CommunicationBuilder to get group pre-check-in guests from the API service.
        /// The method calls the GetGroupPreCheckInGuests endpoint of the API service with the reservation ID as a query parameter.
        /// The result is a list of GroupPreCheckInGuest objects.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>

        public async Task<List<GroupPreCheckInGuest>> GetGroupPreCheckInGuests(int pReservationID)
        {
            // Has no try/rethrow wrapper, which gives callers the same outcome: exceptions reach
            // them unchanged.
            return await _restClient.WebApiCall<List<GroupPreCheckInGuest>>(
                "GetGroupPreCheckInGuests?pReservationID=" + pReservationID,
                Method.Get);
        }


        /// <summary>
        /// This method is a CommunicationBuilder to save a group pre-check-in guest to the API service.
        /// The method calls the SaveGroupPreCheckInGuest endpoint of the API service with a GroupPreCheckInContactUpdateDto object as a request body.
        /// The result is a GroupPreCheckInContactUpdateDto object.
        /// </summary>
        /// <param name="pDto"></param>
        /// <returns></returns>
        public async Task<GroupPreCheckInContactUpdateDto> SaveGroupPreCheckInGuest(GroupPreCheckInContactUpdateDto pDto)
        {
            // The request and the reply use the same DTO type, and the reply is returned as a new
            // object from the API.
            return await _restClient.WebApiCall<GroupPreCheckInContactUpdateDto>(
                "SaveGroupPreCheckInGuest",
                pDto,
                Method.Post);
        }

        /// <summary>
        /// This method is a CommunicationBuilder to send group pre-check-in links to the API service.
        /// The method calls the SendGroupPreCheckInLinks endpoint of the API service with a list of GroupPreCheckInSendDto objects as a request body.
        /// The result is a list of GroupPreCheckInSendStatusDto objects.
        /// </summary>
        /// <param name="pDtos"></param>
        /// <returns></returns>
        public async Task<List<GroupPreCheckInSendStatusDto>> SendGroupPreCheckInLinks(List<GroupPreCheckInSendDto> pDtos)
        {
            // Sends every DTO in a single POST and returns the status list in the order the API
            // gives it.
            return await _restClient.WebApiCall<List<GroupPreCheckInSendStatusDto>>(
                "SendGroupPreCheckInLinks",
                pDtos,
                Method.Post);
        }


    }
}
