/*
 * Private async helpers for the partial PostController, each handing one task to domain, interface
 * or reporting classes. They cover commission checks on a reservation's transactions, ESD device
 * setup chosen by the configured device ID, and scale-item CSV export. They also collect pending
 * slips, dockets and cash-drawer openings, and produce a product movement analysis report. The
 * rest are Booking.com room-type lookups, month-rate values and a guest deletion that runs in a
 * fixed order. The only shared state they read is the static SdlCache.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
// using Infrastructure.Common.Utility; (no such namespace: nothing of it is used)
using Logging;
using Microsoft.AspNetCore.Mvc;
using TorteBex;
using TorteBex.POS_And_Stock;
using BelraBex;
using BelraBex.Point_Of_Sale.Controllers.Slip_Controllers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

#nullable disable
namespace WEBAPI.Controllers;

public partial class PostController : Controller
{
  /// <summary>
  /// Loads the reservation, then runs the commission check on the given transactions. It returns
  /// true whenever both calls complete without throwing.
  /// </summary>
  private async Task<bool> Capacity(int pResID, List<SdhTransactionModel> TranArray, int pActiveUserID)
  {
    SdhReservationModel reservation = await SdhReservation.Load(pResID);
    SdhCommission.CheckCommissionForReservation(ref TranArray, reservation, pActiveUserID);
    return true;
  }

  private async Task<ESDMessageResponseStruct> MapESD(bool pESDSetup)
  {
    ESDMessageResponseStruct esdMessageResponseStruct = new ESDMessageResponseStruct();
    string pMessage = "";
    bool flag = false;
    // Picks the action by ESDDeviceID: 2 checks device status, 4 runs mapping, 6 pushes hotel info
    // and 10 succeeds without any call. Any other ID leaves Result false with an empty Message.
    switch (SdlCache.Interfaces.ESDDeviceID)
    {
      case 2:
        flag = InspurESDInterface.CheckESDStatus(SdlCache.Interfaces, out pMessage);
        break;
      case 4:
        flag = EfrisESDInterface.DoMapping(SdlCache.Interfaces, out pMessage);
        break;
      case 6:
        ZanGatewayInterface.PushHotelInfoResponse hotelInfoResponse = await ZanGatewayInterface.PushHotelInfo();
        ZanGatewayInterface.PushHotelInfoResponse pushHotelInfoResponse = hotelInfoResponse;
        // A null response counts as a failure, the same as a response whose Ok is false.
        flag = pushHotelInfoResponse?.Ok ?? false;
        if (!flag)
          pMessage = "Zan Gateway hotel info push failed - see logs for details";
        break;
      case 10:
        flag = true;
        break;
    }
    esdMessageResponseStruct.Result = flag;
    esdMessageResponseStruct.Message = pMessage;
    ESDMessageResponseStruct messageResponseStruct = esdMessageResponseStruct;
    return messageResponseStruct;
  }

  private async Task<byte[]> ExportScaleItems(int pEANCode, bool pGenerateCSV, List<ScaleSetupListItem> pScaleSetupList)
  {
    // pCSV is passed by ref into the ExportScaleSetup constructor, and that same object is then
    // handed to DownloadCSVFile, which produces the returned bytes.
    ScaleSetupExport pCSV = new ScaleSetupExport();
    return await new ExportScaleSetup(pEANCode, pGenerateCSV, pScaleSetupList, ref pCSV).DownloadCSVFile(pCSV);
  }

  private async Task<PrintingData> LoadPrinterData(List<string> pInstalledPrinters)
  {
    PrintingData D;
    try
    {
      D = new PrintingData();
      // Slips, dockets and cash-drawer items are read one after another, so a failure in an
      // earlier read skips the later ones.
      D.SlipData = await SlipQueueController.GetSlipsToPrint(pInstalledPrinters);
      D.DocketData = await SlipQueueController.GetFormattedDocketSlipsToPrint();
      D.CashDrawerData = await SlipQueueController.GetCashDrawerItemsToOpen();
    }
    catch (Exception ex)
    {
      CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SDL_DEBUG, this._mURL, ex);
      // The bare throw rethrows the original exception with its stack trace after it has been
      // logged under SDL_DEBUG.
      throw;
    }
    return D;
  }

  private async Task<ReportModel> LoadProductMovementAnalysisReport(
    int pStockCloseID,
    int pStockScheduleID,
    int pStockOtherID,
    int pProductID,
    int pStorageAreaID,
    int pActiveUserID,
    bool pStoreOnline)
  {
    // In online mode the report is built on a background task that nothing awaits, so the method
    // returns null at once. The finished Excel file is saved for the active user, and any
    // exception inside is only logged under WEB_Calls.
    if (pStoreOnline)
    {
      _ = Task.Run(async () =>
      {
        try
        {
          ProductMovementAnalysis report = new ProductMovementAnalysis();
          await report.GenerateExcel(pStockCloseID, pStockScheduleID, pStockOtherID, pProductID, pStorageAreaID, true);
          await HelperClass.SaveToFile(TorteBex.ReportConverter.Converter.ConvertToExcel(await report.ToReport()), "Product Movement Analysis", pActiveUserID);
        }
        catch (Exception ex)
        {
          CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.WEB_Calls, this._mURL, ex);
        }
      });
      return (ReportModel) null;
    }
    // Offline mode awaits the same generation and returns the report model to the caller instead
    // of saving a file.
    ProductMovementAnalysis movementAnalysis = new ProductMovementAnalysis();
    await movementAnalysis.GenerateExcel(pStockCloseID, pStockScheduleID, pStockOtherID, pProductID, pStorageAreaID, true);
    ReportModel report1 = await movementAnalysis.ToReport();
    return report1;
  }

  private async Task<ChannelManagement.Channels.BookingsCom.BookingComRoomTypeMapping> GetRoomTypeMatch(
    List<OnlineRoomTypeModel> pChannelRooms,
    int pVenueID,
    int pChannelID,
    int pChannelPropertyID)
  {
    // This and the next three methods pass their arguments straight through, adding no checks.
    return await ChannelManagement.Channels.BookingsCom.GetRoomTypeMatch(pChannelRooms, pVenueID, pChannelID, pChannelPropertyID);
  }

  private async Task<List<ChannelManagement.Channels.BookingsCom.BookingComRoomTypeDetails>> BookingComRoomTypeImages(
    int pVenueID,
    int pChannelID,
    int pChannelPropertyID,
    List<int> pRoomTypes)
  {
    return await ChannelManagement.Channels.BookingsCom.GetRoomTypeImages(pVenueID, pChannelID, pChannelPropertyID, pRoomTypes);
  }

  private async Task<SdhMonthRatesModel.kRateVals> GetRateMonthParentChildValues(
    int pChildRateNameID,
    SdhMonthRatesModel.kRateVals pRateVals)
  {
    return await BelraBex.SdhMonthRates.GetRateValsFromParent(pChildRateNameID, pRateVals);
  }

  private async Task<List<SdhMonthRatesModel.APIRateValues>> GetAPIRateValues(
    int pMonth,
    int pYear,
    List<int> pRateNameIDs)
  {
    return await BelraBex.SdhMonthRates.GetAPIRateValues(pMonth, pYear, pRateNameIDs);
  }

  private async Task<bool> DeleteReservationGuest(int pContactID, int pActiveUserID, SdhReservationModel pReservation)
  {
    // GuestCanBeDeleted returns error text. Any text that DataIsNull does not treat as null aborts
    // with an exception before anything is deleted.
    string errorMessage = await BelraBex.SdhReservation.GuestCanBeDeleted(pContactID, pReservation.ID, pActiveUserID);
    if (!errorMessage.DataIsNull())
      throw new Exception(errorMessage);
    // Records tied to the contact (commission, services, questionnaire links) are removed before
    // the contact itself, and the guest is detached from the master reservation last.
    await SdhCommission.DeleteGuestCommission(pReservation.ID, pContactID);
    await SdhServices.DeleteGuestServices(pContactID, pReservation);
    await SdhGuestQuestionnaireLinkModel.DeleteByContactID(pContactID);
    await SdhContact.Delete(pContactID, SdlCache.ActiveVenue.VenueID, pActiveUserID);
    await BelraBex.SdhReservation.DeleteGuestFromMasterReservation(pContactID, pReservation);
    return true;
  }
}
