using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Infrastructure.Common;
using Infrastructure.Common.Structs;
// using Infrastructure.Common.Structs.TorteBex; (no such namespace: nothing of it is used)
using static Infrastructure.Common.Structs.ChannelManagement;
// using Infrastructure.Common.Structs.Product; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Models.Webbeds; (no such namespace: nothing of it is used)
using static Infrastructure.Common.Models.SdlReportModels;
using static Infrastructure.Common.Models.SdhProductModel;
// using Infrastructure.Common.Models.WebOrders; (no such namespace: nothing of it is used)
// using Infrastructure.Common.Models.Responses; (no such namespace: nothing of it is used)

// using HotelRoomProductModel = Infrastructure.Common.Models.WebOrders.HotelRoomProductModel; (the type stands nowhere and this file does not use the alias)

// using SdlWebbeds; (no such namespace: nothing of it is used)

using BelraBex;

using TorteBex;

// using static BelraBex.ErrorHandling; (the type stands nowhere and nothing of it is used here)
using static BelraBex.SdlCache;
// using static BelraBex.HttpResponseCodes; (the type stands nowhere and nothing of it is used here)
using static BelraBex.SdhProduct;
using static BelraBex.SdhReservation;
// using static BelraBex.CreditCardCheck; (the type stands nowhere and nothing of it is used here)
// using static BelraBex.LegacyCreditCardCertification; (the type stands nowhere and nothing of it is used here)

using WEBAPI.Attributes;

// using static WEBAPI.Debug; (the type stands nowhere and nothing of it is used here)

// using WEB2.Models; (no such namespace: nothing of it is used)
using ChannelManagement;
// using DatabaseHandlers.Channel; (no such namespace: nothing of it is used)
// using DatabaseHandlers.Venue; (no such namespace: nothing of it is used)

using System.Net.Http;
using System.Net.Http.Headers;
using static ChannelManagement.Channels.Lordalia;
// using ChannelManagement.OpenDate; (no such namespace: nothing of it is used)
using CurrencyCodes;
using DatabaseHandlers;
// using DatabaseHandlers.Channels; (no such namespace: nothing of it is used)
// using DatabaseHandlers.Rates; (no such namespace: nothing of it is used)
// using DatabaseHandlers.Support; (no such namespace: nothing of it is used)
// using DatabaseHandlers.VenueBands; (no such namespace: nothing of it is used)
using Infrastructure.Common.PMS2WEB.Models;
// using Infrastructure.Common.PMS2WEB.Models.ChannelModel; (no such namespace: nothing of it is used)
using static Infrastructure.Common.PMS2WEB.Models.OnlineRoomModel;
// using Infrastructure.Common.PMS2WEB.Models.Rates; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Models.RateVerificationModel; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Models.ReservationModel; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Models.ReservationPaymentModel; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Models.ReservationsModel; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Models.RoomBandRatesModel; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Models.RoomRatesModel; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Models.RoomTypeRatesModel; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Models.RoomTypesModel; (no such namespace: nothing of it is used)
// using Infrastructure.Common.PMS2WEB.Models.TaxModels; (no such namespace: nothing of it is used)

namespace WEBAPI.Controllers
{
  public partial class GetController : Controller
  {
    /// <summary>Get revenue budget day ends</summary>
    [HttpGet("GetRevenueBudgetsDayEnds")]
    public async Task<List<RevenueBudgetsDayEnds>> GetRevenueBudgetDayEnds()
    {
      TorteBex.Revenue.DailyRevenueVSBudget lDailyRevenueVSBudget = new TorteBex.Revenue.DailyRevenueVSBudget();

      return await lDailyRevenueVSBudget.LoadDayEnds();
    }

    /// <summary>Get channel room types</summary>
    [NonAction]
    public async Task<List<RoomTypeDetails>> GetChannelRoomTypeRooms(int pVenueID,
                                                int pChannelID,
                                                bool pIncludeImages)
    {
      return await ChannelManagement.Channels.Lordalia.GetRoomTypes(pVenueID, pChannelID, pIncludeImages);
    }

    /// <summary>Get unowned rooms</summary>
    [NonAction]
    public async Task<List<UnownedRoomListResponse>> GetUncontrolledRooms()
    {
      return await GetUnownedRoomList();
    }

    private async Task<List<ExtraProductDetails>> GetExtraProductRoomType(int pVenueID)
    {
      return await GetExtraProducts(pVenueID);
    }

    [NonAction]
    public async Task<List<Infrastructure.Common.Structs.ChannelManagement.RoomsSetup>> GetChannelRooms(int pVenueID,
                                                int pChannelID,
                                                int pChannelPropertyID)
    {
      Rooms lRooms = new Rooms(pVenueID, pChannelID, pChannelPropertyID, true);

      return await lRooms.GetVenueChannelRooms();
    }

    /// <summary>Get channel room type images</summary>
    [NonAction]
    public async Task<LordaliaChannelImages> GetRoomTypeImages(int pVenueID,
                                                int pChannelID)
    {
      return await ChannelManagement.Channels.Lordalia.GetImages(pVenueID, pChannelID);
    }

    /// <summary>Get venue channel rates</summary>
    [Route("Rates")]
    [HttpPost]
    public async Task<List<ChannelManagement.ChannelManagementStructs.RateStruct>> GetRates(int pVenueID)
    {
      Venue lVenue = new Venue(pVenueID, -1);

      return await lVenue.GetVenueChannelsRates();
    }

#if false // declared twice; the route is kept once, in DotnetPMSCalendar/WEBAPI/Controllers/GetController.cs
    /// <summary>Uploaded Rate Rule</summary>
    public async Task<List<ChannelManagement.Rates.UploadedRateRule>> GetUploadedRateRules(int pProductTypeID,
                                                    int pPublicRateID,
                                                    int pVenueID,
                                                    int pChannelID,
                                                    int pChannelPropertyID)
    {
      return await ChannelManagement.Rates.GetUploadedRateRules(pProductTypeID,
                                                                pPublicRateID,
                                                                pVenueID,
                                                                pChannelID,
                                                                pChannelPropertyID);
    }
#endif

    [Route("ReservationList")]
    [HttpPost]
    public async Task<List<BelraBex.SdhReservation.ReservationModel>> ReservationList(DateTime pStartDate,
                                                DateTime pEndDate,
                                                int pChannelID)
    {
      List<BelraBex.SdhReservation.ReservationModel> lResult;

      List<BelraBex.SdhReservation.ReservationModel> lReservationList = await BelraBex.SdhReservation.ListReservations(pStartDate, pEndDate, true, true, false, false);

      if (pChannelID > 0)
      {
        Rooms lRooms = new Rooms(SdlCache.ActiveVenue.VenueID, pChannelID, -1, true);

        List<ChannelRooms> lLinkedRooms = await lRooms.GetChannelRoomsLinkedToChannel();

        List<int> lUploadedProductIDs = lLinkedRooms.Select(R => R.ProductID).ToList();

        lResult = lReservationList.Where(R => lUploadedProductIDs.IndexOf(R.ProductID) >= 0 ).ToList();
      }
      else
        lResult = lReservationList;

      return lResult;
    }

    [Route("ReservationListForCentralRes")]
    [HttpPost]
    public async Task<List<BelraBex.SdhReservation.ReservationModel>> ReservationListForCentralRes(DateTime pStartDate,
                                                DateTime pEndDate,
                                                int pChannelID)
    {
      List<BelraBex.SdhReservation.ReservationModel> lResult;

      List<BelraBex.SdhReservation.ReservationModel> lReservationList = await BelraBex.SdhReservation.ListReservations(pStartDate, pEndDate, false, null, null, true);

      if (pChannelID > 0)
      {
        Rooms lRooms = new Rooms(SdlCache.ActiveVenue.VenueID, pChannelID, -1, true);

        List<ChannelRooms> lLinkedRooms = await lRooms.GetChannelRoomsLinkedToChannel();

        List<int> lUploadedProductIDs = lLinkedRooms.Select(R => R.ProductID).ToList();

        lResult = lReservationList.Where(R => lUploadedProductIDs.IndexOf(R.ProductID) >= 0 ).ToList();
      }
      else
        lResult = lReservationList;

      return lResult;
    }
  } // Class GetController
} // Namespace
