/*
 * Adds actions to the partial GetController and PostController, each passing its inputs to one
 * BelraBex, TorteBex or ChannelManagement method. A few do light work of their own. CalculateTax
 * supplies the by-ref and out values that the tax method needs, and GetPOSPrintingData gathers
 * three print queues into one object. The report actions turn a ReportModel into file bytes.
 */
using BelraBex;
using BelraBex.Point_Of_Sale.Controllers.Slip_Controllers;
using Infrastructure.Common.Models;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
    /// <summary>
    /// GET routes that the 017 builders call and that no compiled part of GetController declared;
    /// each one joins the logic that stands in BelraBex under the action's name.
    /// </summary>
    public partial class GetController : Controller
    {
        [HttpGet("CalculateTax")]
        public decimal CalculateTax(bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDateEffective, int mRateNameID)
        {
            string lTaxLabel = string.Empty;
            // The out flag and the tax label that SdhTaxes.CalculateTax fills are discarded, and
            // only the amount goes back. The query key for the rate is mRateNameID, matching the
            // parameter's name.
            return SdhTaxes.CalculateTax(out bool lIsLongStay, pAmount, pTaxID, pProductID, pDateEffective, ref lTaxLabel, 1, pIsLongStay, mRateNameID);
        }

        [HttpGet("CancelTransaction1")]
        public async Task<bool> CancelTransaction1(int pTranID, int pAccountID, string pReason, int pActiveUserID, bool pReverseRefundInvoices)
        {
            // The arguments are reordered to match ReverseTransaction: the refund flag goes second
            // and the account last.
            return await ReverseTransaction(pTranID, pReverseRefundInvoices, pReason, pActiveUserID, pAccountID);
        }
    }

    /// <summary>
    /// POST routes that the 017 builders call and that no compiled part of PostController declared.
    /// </summary>
    public partial class PostController : Controller
    {
        [HttpPost("GetPOSPrintingData")]
        public async Task<Infrastructure.Common.Models.PrintingModel.PrintingData> GetPOSPrintingData([FromBody] List<string> pInstalledPrinters)
        {
            var D = new Infrastructure.Common.Models.PrintingModel.PrintingData();
            // The three queues are awaited one after another; only the slip query uses the
            // installed printers sent in the body.
            D.SlipData = await SlipQueueController.GetSlipsToPrint(pInstalledPrinters);
            D.DocketData = await SlipQueueController.GetFormattedDocketSlipsToPrint();
            D.CashDrawerData = await SlipQueueController.GetCashDrawerItemsToOpen();
            return D;
        }

        [HttpPost("UploadGalleryImages")]
        public Infrastructure.Common.Structs.ResponseStruct UploadGalleryImages([FromBody] List<ChannelManagement.ChannelManagementStructs.ImageStruct> pImages, int pVenueID, int pChannelPropertyID, int pActiveUserID, bool pUploadToChannel)
        {
            bool lResult = ChannelManagement.Channels.BookingsCom.UploadGalleryImages(pImages, pVenueID, pChannelPropertyID, pActiveUserID, pUploadToChannel, out string lMessageText);
            // The upload runs synchronously; its bool and out message become a ResponseStruct
            // whose ID is the channel property.
            return new Infrastructure.Common.Structs.ResponseStruct { ID = pChannelPropertyID, Result = lResult, MessageText = lMessageText };
        }

        [HttpPost("GetRates")]
        public async Task<List<SdhMonthRatesModel.APIRateValues>> GetRates(int pMonth, int pYear, [FromBody] List<int> pRateNameIDs)
        {
            // A missing body binds as null and is passed on as an empty list.
            return await SdhMonthRates.GetAPIRateValues(pMonth, pYear, pRateNameIDs ?? new List<int>());
        }

        [HttpPost("GetReservationRateAmount")]
        public async Task<decimal> GetReservationRateAmount([FromBody] SdhReservationModel pRes)
        {
            return await new SdhTransactionGenerate().GetReservationRateAmount(pRes);
        }

        [HttpPost("ConvertReportToPDF")]
        public byte[] ConvertReportToPDF([FromBody] ReportModel pReport)
        {
            // The bytes go out through the Newtonsoft JSON output set up at startup, which writes
            // a byte array as a base64 string.
            return TorteBex.ReportConverter.Converter.ConvertToPDF(pReport);
        }

        [HttpPost("ApplyPosStaffAmountToTable")]
        public async Task<bool> ApplyPosStaffAmountToTable([FromBody] SdhPosTabModel pPosTab, int pActiveUserID)
        {
            return await PosEmployeeAccount.ApplyStaffAmountToTable(pPosTab, pActiveUserID);
        }

        [HttpPost("GetPricelistReportExcel")]
        public async Task<byte[]> GetPricelistReportExcel(int pRateID, bool pStockOnHandOnly, bool pRecalculate)
        {
            var report = new TorteBex.POS_And_Stock.Pricelist();
            ReportModel Result = await report.PricelistReport(pRateID, pStockOnHandOnly, -1, false, pRecalculate);
            // The pricelist ReportModel is built first and then converted; the bytes returned are
            // the Excel file.
            return TorteBex.ReportConverter.Converter.ConvertToExcel(Result);
        }

        [HttpPost("GetRecipeProductReportExcel")]
        public async Task<byte[]> GetRecipeProductReportExcel(bool pRecalculate)
        {
            var report = new TorteBex.POS_And_Stock.RecipeProducts();
            ReportModel Result = await report.RecipeProductsReport(pRecalculate, -1, false);
            return TorteBex.ReportConverter.Converter.ConvertToExcel(Result);
        }

        [HttpPost("GetReservationGroupTransactions1")]
        public async Task<List<SdhTransactionModel>> GetReservationGroupTransactions1([FromBody] SdhTransactionModel pTran, int pResID, bool pIsGroup)
        {
            return await SdhTransaction.GetReservationGroupTransactions(pResID, pIsGroup);
        }
    }
}
