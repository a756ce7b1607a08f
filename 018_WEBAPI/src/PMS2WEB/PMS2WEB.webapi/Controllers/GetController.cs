// using Infrastructure.Common.MDL; (no such namespace: nothing of it is used)
using Infrastructure.Common.Models;
// using Infrastructure.Common.PMS2WEB.Models.AvailableRoomModel; (no such namespace: nothing of it is used)
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using BelraBex;
// using static BelraBex.SdlStockTake.StockTakeListCreation; (the type stands nowhere and nothing of it is used here)
// using static BelraBex.UserRoleList; (the type stands nowhere and nothing of it is used here)
using System.Reflection.Metadata;
// using SDLProperties; (no such namespace: nothing of it is used)

// using BelraBex.Properties; (the namespace stands nowhere and nothing of it is used here)
using BelraBex;
using System.Runtime.CompilerServices;
using System.Data;
// using static BelraBex.SdlMonthEnd; (the type stands nowhere and nothing of it is used here)
// using TagEditorControls; (no such namespace: nothing of it is used)
using System.Security.Cryptography;
using ChannelManagement;
using static Infrastructure.Common.PMS2WEB.Models.OnlineRoomModel;
using re = BelraBex.SdhReservation;
// using RateModel = Infrastructure.Common.PMS2WEB.Models.OnlineRoomModel.RateModel; (the type stands nowhere and this file does not use the alias)
// using EventType = Infrastructure.Common.Enums.EventType; (the type stands nowhere and this file does not use the alias)
using WEBAPI.Attributes;
// using ChannelModel = Infrastructure.Common.PMS2WEB.Models.WebsiteBooking.ChannelModel; (the type stands nowhere and this file does not use the alias)
using static Infrastructure.Common.Structs.ChannelManagement;
using Microsoft.AspNetCore.Diagnostics;

namespace WEBAPI.Controllers
{
    [Route("LordaliaServer/WEB")]
    [ApiController]

    [ReloadCache]

    public partial class GetController : Controller
    {

        [HttpGet]

        [Route("GetReservations")]

        public async Task<List<BelraBex.SdhReservation.ReservationModel>> GetReservations(DateTime pStartDate, DateTime pEndDate, int pChannelID)
        {
            List<BelraBex.SdhReservation.ReservationModel> Result = await re.ListReservations(pStartDate, pEndDate);

            if (pChannelID > 0)
            {
                ChannelManagement.Rooms Room = new(SdlCache.ActiveVenue.VenueID, pChannelID, -1);
                var channelRooms = await Room.GetChannelRoomsLinkedToChannel();

                var uploadedProductIDs = channelRooms.Select(R => R.ProductID).ToList();

                return Result.Where(R => R.Status == Infrastructure.Common.Enums.ReservationStatusConsts.New.ToString() || R.Status == Infrastructure.Common.Enums.ReservationStatusConsts.Due.ToString()).ToList(); // Status is the status text (SdhReservation.GetResStatusText): booked = new, confirmed = due
            }

            return Result;
        }

        [HttpGet]
        [Route("GetReservationRates")]
        public async Task<SdhMonthRatesModel> GetReservationRates(int pRateNameID, int pMonth, int pYear)
        {
            SdhMonthRatesModel Result = await SdhMonthRates.Load(pRateNameID, pMonth, pYear);

            SdhMonthRates.CheckForEmptyRates(ref Result, pRateNameID, pMonth, pYear);

            return Result;
        }

        [HttpGet]
        [Route("GetStockVariance")]
        public async Task<List<StockVarianceReportParams>> GetStockVariance(DateTime pStartDate, DateTime pEndDate)
        {
            return await StockTakeSchedule.LoadReportStockTakes(pStartDate, pEndDate);
        }

        [HttpGet]
        [Route("GetReversableReservations")]
        public async Task<List<string>> GetReversableReservations(int pGroupReservationFolio, string pReason, int pActiveUserID)
        {
            List<SdhReservationModel> collection = await SdhGroupReservation.GetGroupResers(pGroupReservationFolio);

            List<string> warnings = new();

            foreach (SdhReservationModel sdhReservationModel in collection)
            {
                SdhTransaction.ReverseAccom(sdhReservationModel, out warnings, pReason, pActiveUserID, false);

            }

            List<string> listString = new List<string>();
            if (warnings != null && warnings.Count > 0)
                listString.AddRange(warnings);

            return listString;
        }

        [HttpGet]
        [Route("DoMonthEnd")]
        public async Task<bool> DoMonthEnd(int pMonthEndID, DateTime pMonthEndDate, bool pDetailedRadioButton, Infrastructure.Common.Enums.MonthEndFilter pMonthEndFilter, bool pAccountSummaryButton, int pActiveUserID)
        {
            bool viewDetailed = pMonthEndID <= 0;
            bool monthEndRan = BelraBex.MonthEndAnalysisClass.doMonthEnd(ref pMonthEndID, pMonthEndDate, pDetailedRadioButton, pMonthEndFilter, pAccountSummaryButton, pActiveUserID);

            if (pDetailedRadioButton)
            {
                TorteBex.Month_End.ViewSelected viewSelected = new();

                await viewSelected.ViewSelectedReport(pMonthEndID, false, false, (int)pMonthEndFilter, viewDetailed);
            }
            else
            {
                TorteBex.Month_End.ViewSelected viewSelected = new();

                await viewSelected.ViewSelectedReport(pMonthEndID, true, pAccountSummaryButton, 0, viewDetailed);
            }

            await TorteBex.AutomatedReports.DoAutomatedReports(pMonthEndID, Infrastructure.Common.Enums.AutoReportType.MonthEnd);


            return monthEndRan;
        }


    }
}
