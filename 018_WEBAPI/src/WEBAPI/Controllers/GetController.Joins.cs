/*
 * Adds GET actions to the partial GetController. Each one hands its query values to a single
 * BelraBex or ChannelManagement method and returns the result, with no logic of its own. The
 * HttpGet routes are relative, and exactly one of them differs from its action's name.
 */
using BelraBex;
using Infrastructure.Common.Enums;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
    /// <summary>
    /// GET routes that the 017 builders call and that no other part of GetController declared;
    /// each one joins the logic that stands in BelraBex under the action's name.
    /// </summary>
    public partial class GetController : Controller
    {
        [HttpGet("DayEndGenTransButton")]
        public async Task<bool> DayEndGenTransButton(int pActiveUserID)
        {
            return await DayEndAnalysisClass.DayEndGenTransButton(pActiveUserID);
        }

        /// <summary>
        /// The route is GetAvailability although the method is GetAvailabilityByProductType;
        /// callers must use the route name.
        /// </summary>
        [HttpGet("GetAvailability")]
        public async Task<List<SdhReservation.Availability>> GetAvailabilityByProductType(DateTime pStartDate, DateTime pEndDate, int pProductTypeID)
        {
            return await SdhReservation.GetAvailability(pStartDate, pEndDate, pProductTypeID);
        }

        [HttpGet("AutomateCorrespondences")]
        public async Task<bool> AutomateCorrespondences()
        {
            return await BelraBex.AutomateCorrespondence.AutomateCorrespondences();
        }

        /// <summary>
        /// Wrapped in Ok, so the stock take result goes out as a 200 response whatever its type.
        /// </summary>
        [HttpGet("LoadReportStockTakes")]
        public async Task<IActionResult> LoadReportStockTakes(DateTime pStartDate, DateTime pEndDate)
        {
            return Ok(await StockTakeSchedule.LoadReportStockTakes(pStartDate, pEndDate));
        }

        [HttpGet("GetVenueChannelsRates")]
        public async Task<List<ChannelManagement.ChannelManagementStructs.RateStruct>> GetVenueChannelsRates(int pVenueID)
        {
            // Builds a Venue with ChannelID left at its default -1, so the channel manager is
            // asked with pChannelID -1.
            return await new ChannelManagement.Venue(pVenueID).GetVenueChannelsRates();
        }

        [HttpGet("GetESDPackaging")]
        public List<KeyValuePair<string, string>> GetESDPackaging()
        {
            return TimsESDInterface.GetESDPackaging();
        }

        [HttpGet("GetESDOriginCountries")]
        public List<KeyValuePair<string, string>> GetESDOriginCountries(int pActiveUserID = -1)
        {
            // pActiveUserID may be left out of the query string; -1 is then passed on.
            return TimsESDInterface.GetESDOriginCountries(pActiveUserID);
        }

        [HttpGet("LoadTableSetupList")]
        public async Task<IActionResult> LoadTableSetupList(TableType pTableType, string pTableName, string pIDFieldName, string pDisplay1FieldName, string pDisplay2FieldName,
                                                            string pFirstNameText, string pLastNameText, string pSelectedTab, string pWhereStr, bool pIsActive, int pColumns)
        {
            // Every query value, pWhereStr included, goes to TableSetup.LoadTableSetupList
            // unchanged.
            return Ok(await TableSetup.LoadTableSetupList(pTableType, pTableName, pIDFieldName, pDisplay1FieldName, pDisplay2FieldName,
                                                          pFirstNameText, pLastNameText, pSelectedTab, pWhereStr, pIsActive, pColumns));
        }
    }
}
