using BelraBex;
using Infrastructure.Common.Models;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
    /// <summary>
    /// POST routes that the 017 builders call and that no other part of PostController declared;
    /// each one joins the logic that stands in BelraBex (or in PostController's own private helpers) under the action's name.
    /// </summary>
    public partial class PostController : Controller
    {
        [HttpPost("GetPOSPrintingData")]
        public async Task<Infrastructure.Common.Models.PrintingModel.PrintingData> GetPOSPrintingData([FromBody] List<string> pInstalledPrinters)
        {
            return await LoadPrinterData(pInstalledPrinters);
        }

        [HttpPost("UploadGalleryImages")]
        public Infrastructure.Common.Structs.ResponseStruct UploadGalleryImages([FromBody] List<ChannelManagement.ChannelManagementStructs.ImageStruct> pImages, int pVenueID, int pChannelPropertyID, int pActiveUserID, bool pUploadToChannel)
        {
            bool lResult = ChannelManagement.Channels.BookingsCom.UploadGalleryImages(pImages, pVenueID, pChannelPropertyID, pActiveUserID, pUploadToChannel, out string lMessageText);
            return new Infrastructure.Common.Structs.ResponseStruct { ID = pChannelPropertyID, Result = lResult, MessageText = lMessageText };
        }

        [HttpPost("GetRates")]
        public async Task<List<SdhMonthRatesModel.APIRateValues>> GetRates(int pMonth, int pYear, [FromBody] List<int> pRateNameIDs)
        {
            return await SdhMonthRates.GetAPIRateValues(pMonth, pYear, pRateNameIDs ?? new List<int>());
        }

        [HttpPost("GetReservationRateAmount")]
        public async Task<decimal> GetReservationRateAmount([FromBody] SdhReservationModel pRes)
        {
            return await new SdhTransactionGenerate().GetReservationRateAmount(pRes);
        }
    }
}
