/*
 * Saves one reservation to the SdReservations table: it inserts a new row when the model has no id
 * yet and updates the existing row otherwise. Before the write it fills in values the row depends
 * on, such as the 24-hour flag, the auto-cancel date, the currency fields and, for new rows, a
 * sequence-issued id. For most bookings the statement runs only if an overlap count on the product
 * comes back empty. After a one-row write it logs the creation, refreshes web availability, and
 * saves contacts and rates in the same transaction. It then snapshots the model so an unchanged
 * model skips the next save. The optional DB and pDBTran let callers enlist the save in their own
 * work; only what this method opens is committed, rolled back or disposed here.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public partial class SdhReservation
    {
        /// <summary>
        /// Returns the same model with Saved set to whether the reservation row was written. A
        /// caller-supplied DB and transaction belong to the caller, and this method never commits
        /// or disposes them. When pDoGroupFolioSave is set, a new reservation becomes its own group
        /// folio. pSkipActivityLog suppresses the creation log entry here and is also passed on to
        /// the rate save.
        /// </summary>
        private static async Task<SdhReservationModel> doSave(SdhReservationModel pModel, int pActiveUserID, bool pSkipActivityLog = false,
        bool pDoGroupFolioSave = false, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Read once, so a new reservation's DateCreated and any CurrencyDateTime taken from
            // the venue's alternate currency carry the same timestamp.
            var created = Methods.GetCurrentDate();
            // Starts as false, so any path that does not reach a one-row write, such as a missing
            // active venue or an overlap conflict, reports failure without throwing.
            pModel.Saved = false;
            var isNew = false;
            // These two flags record ownership. They decide whether this call creates, commits,
            // rolls back and disposes the handler and the transaction.
            var disposeDB = DB == null;
            var disposeDBTran = pDBTran == null;

            try
            {
                // If nothing differs from the snapshot taken after the last successful save, the
                // method reports success without touching the database. This path also skips the
                // external push at the end.
                if (SdlCache.ClassPropertiesEqual(pModel, pModel.OriginalClass))
                {
                    pModel.Saved = true;
                    return pModel;
                }

                // Recomputed from the product on every save, whatever the model held. It is
                // written to the row and selects which overlap check runs further down.
                pModel.Is24Hours = SdhProduct.Is24Hours(pModel.ProductID);

                // Worked out before the save so the decision reflects the model as it arrived. The
                // availability call itself waits until after a successful write.
                var updateWebAvailability = pModel.UpdateAvailability && willChangeAvailability(pModel);

                // Fills an unset auto-cancel date from the venue setting. With CancelDays 7, a
                // by-created setting gives DateCreated plus 7 days. Otherwise an arrival on the
                // 20th gives the 13th.
                if (pModel.IsAutoCancel && AutoCancelReservations.IsAutoCancelDateUnset(pModel.AutoCancelDate))
                {
                    // DB and pDBTran may still be null here when the caller supplied none, and
                    // they are passed on as they are.
                    var autoCancelSetting = await AutoCancelReservations.Load(DB, pDBTran);
                    pModel.AutoCancelDate = autoCancelSetting.ByCreatedDate
                        ? pModel.DateCreated.AddDays(autoCancelSetting.CancelDays)
                        : pModel.DateArrival.AddDays(autoCancelSetting.CancelDays * -1);
                }
                string SQLstr;

                // Any id of zero or below counts as not yet stored and takes the insert path.
                if (pModel.ReservationID <= 0)
                {
                    isNew = true;
                    // The id comes from the SdReservations sequence before the insert, so the
                    // statement below can embed it and dependent ids can be derived from it.
                    pModel.ReservationID = await SdlSequence.GetNextValue("SdReservations");
                    // A group-folio save makes the new reservation the head of its own group.
                    // Otherwise the existing folio is kept.
                    pModel.GroupReservationFolio = pDoGroupFolioSave ? pModel.ReservationID : pModel.GroupReservationFolio;

                    // A conference without a conference reservation id points at itself.
                    if (pModel.IsConference && pModel.ConfResID <= 0)
                    {
                        pModel.ConfResID = pModel.ReservationID;
                    }

                    if (isNew)
                    {
                        // With no currency chosen, the sentinel values -1, 0 and the minimum SQL
                        // datetime are stored. The block below may still replace them.
                        if (pModel.CurrencyNumber <= 0)
                        {
                            pModel.CurrencyNumber = -1;
                            pModel.CurrencyRate = 0;
                            pModel.CurrencyDateTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                        }
                        // Uses the venue's alternate currency only when foreign currency is
                        // enabled, the forex date falls on a later day than arrival, and no
                        // currency is set yet. The forex date is fetched only when the first
                        // condition holds.
                        if (SdlCache.ActiveVenue.ActivateForeignCurrency &&
                            (await SdlVenueInfo.GetForexDate()).Date > pModel.DateArrival.Date && pModel.CurrencyNumber <= 0)
                        {
                            // When the venue has no alternate currency, the sentinel values set
                            // above stay in place.
                            var venueSetting = SdhCurrency.GetVenueAltCurrency();
                            if (venueSetting != null)
                            {
                                pModel.CurrencyNumber = venueSetting.CurrencyNumber;
                                pModel.CurrencyRate = venueSetting.ExchangeRate;
                                pModel.CurrencyDateTime = created;
                            }
                        }
                    }

                    // Negative market categories are stored as 0 on insert. Updates write the
                    // value as given.
                    if (pModel.MarketCatID < 0)
                    {
                        pModel.MarketCatID = 0;
                    }

                    // Decided only when the row is created, from the configured device id.
                    pModel.ExcludeForeignPricePDF = SdlCache.Interfaces.ESDDeviceID == 5;

                    // The column list and the VALUES list are matched by position, so a column
                    // added or moved in one needs the same change in the other. DepositDateType is
                    // copied from the venue row by subquery, and Remarks has carriage returns
                    // stripped. Dates and currency values are bound as parameters further down,
                    // while the other values are formatted into the text. For example,
                    // DepositAmount 1234.5 becomes 1234.50.
                    SQLstr = @"INSERT INTO SdReservations
(
    ReservationID,
    ReservationTypeID,
    ReservationReasonID,
    ConferenceTypeID,
    VenueID,
    ContactID,
    Other_AccountID,
    Agent_AccountID,
    Agent2_AccountID,
    Group_ReservationID,
    Account_ContactID,
    Payment_ContactID,
    UserID,
    Responsible_UserID,
    ProductID,
    ReferalID,
    RateNameID,
    ReservationStatusID,
    Conf_ReservationID,
    DateCreated,
    DateArrival,
    DateDepart,
    DepositAmount,
    DepositPercentage,
    Adults,
    Child1,
    Child2,
    Child3,
    SpecialColor,
    TempStorage,
    ColForeR,
    ColForeG,
    ColForeB,
    ColBackR,
    ColBackG,
    ColBackB,
    WebGUIDno,
    WebGroupGUIDno,
    WebResNumber,
    Attention,
    Voucher,
    UserField1,
    UserField3,
    DepositDateType,
    GroupName,
    VATRegNo,
    ETA,
    ETD,
    Remarks,
    StartTime,
    EndTime,
    IsActive,
    IsConference,
    IsConfRoom,
    Is24Hours,
    NoMove,
    NoShow,
    AcceptPrice,
    CommissionRecalc,
    AgentAsked,
    GuestPays,
    IsConverted,
    IsTentative,
    IgnoreAuto,
    CommRecalc,
    HoldExpire,
    CancelDate,
    CancelReason,
    Cancel_UserID,
    MarketCategoryID,
    ReservationText3ID,
    DepositDate,
    ConfDepositDate,
    ConfPaymentdate,
    ConfDepositAmount,
    ConfPaymentAmount,
    ConfDepositPercentage,
    ConfPaymentPercentage,
    IntChecked,
    DepositRecalc,
    DepositNoDays,
    ChargeMaster,
    DisableMovingRooms,
    DisableADdates,
    CRSFolio,
    InternationalGroundHandler,
    LocalGroundHandler,
    PricePerdayChild1,
    PricePerdayChild2,
    PricePerdayChild3,
    PricePerdayExtraAdult,
    PricePerdaySingle,
    PricePerdayUnit,
    AccomodationTotal,
    CRS_GroupID,
    CRS_MustCancell,
    AutomateGroupCharges,
    PricePerDaySharing,
    CreatedBy,
    ChannelID,
    NoChargeChild1,
    NoChargeChild2,
    NoChargeChild3,
    NoChargeSingleAdult,
    NoChargeSharingAdult,
    NoChargeExtraAdult,
    NoChargeUnitPrice,
    DisableCancelRooms,
    DisableSplitRooms,
    DisableRemoveFromGroup,
    POSBlock,
    CustomRateID,
    RateTotal,
    IntTourOperatorID,
    FromVenueID,
    OnlineCommissionPerc,
    OnlineCommissionAmount,
    OnlineDepositTotal,
    OnlineCommissionDeducted,
    FromOwnWebsite,
    SurveyManualControl,
    CustomDeposit,
    ForceLongStayRule,
    ExcludeCommission,
    CurrencyRate,
    CurrencyDateTime,
    Split_ReservationID,
    KeyCardCreated,
    ExcludeLocalPricePDF,
    AutoCancelDate,
    IsAutoCancel,
    HasVirtualCardPayment,
    VirtualCC,
    DateChanged,
    CurrencyNumber,
    VCCCardNumber,
    VCCSeriesCode,
    VCCExpireDate,
    VCCChargeStartDate,
    VCCChargeEndDate,
    VCCMaxAmount,
    VCCChargedAmount,
    ExcludeForeignPricePDF,
    CorrespondenceSentTotal,
    CCSeriesCode,
    CardType
)
VALUES
(
    " + DBUtils.SQLSetIdStr(pModel.ReservationID) + @",
    " + DBUtils.SQLSetIdStr(pModel.ResTypeID) + @",
    " + DBUtils.SQLSetIdStr(pModel.ResReasonID) + @",
    " + DBUtils.SQLSetIdStr(pModel.ConferenceTypeID) + @",
    " + DBUtils.SQLSetIdStr(pModel.VenueID) + @",
    " + DBUtils.SQLSetIdStr(pModel.ContactID) + @",
    " + DBUtils.SQLSetIdStr(pModel.OtherAccID) + @",
    " + DBUtils.SQLSetIdStr(pModel.AgentID) + @",
    " + DBUtils.SQLSetIdStr(pModel.AgentID2) + @",
    " + DBUtils.SQLSetIdStr(pModel.GroupReservationFolio) + @",
    " + DBUtils.SQLSetIdStr(pModel.BookedByContactID) + @",
    " + DBUtils.SQLSetIdStr(pModel.PaymentContactID) + @",
    " + DBUtils.SQLSetIdStr(pModel.UserID) + @",
    " + DBUtils.SQLSetIdStr(pModel.ResponsibleUserID) + @",
    " + DBUtils.SQLSetIdStr(pModel.ProductID) + @",
    " + DBUtils.SQLSetIdStr(pModel.ReferalID) + @",
    " + DBUtils.SQLSetIdStr(pModel.RateNameID) + @",
    " + DBUtils.SQLSetIdStr(pModel.ReservationStatusID) + @",
    " + DBUtils.SQLSetIdStr(pModel.ConfResID) + @",
    @DateCreated,
    @DateArrival,
    @DateDepart,
    " + pModel.DepositAmount.ToString("0.00") + @",
    " + pModel.DepositPercentage + @",
    " + pModel.Adults + @",
    " + pModel.Child1 + @",
    " + pModel.Child2 + @",
    " + pModel.Child3 + @",
    " + DatabaseHandler.SQLBoolean(pModel.IsSpecialColor) + @",
    " + DatabaseHandler.SQLBoolean(pModel.IsTempStorage) + @",
    " + pModel.ForecolorR + @",
    " + pModel.ForecolorG + @",
    " + pModel.ForecolorB + @",
    " + pModel.BackcolorR + @",
    " + pModel.BackcolorG + @",
    " + pModel.BackcolorB + @",
    '" + pModel.WebGUID.ToString() + @"',
    '" + pModel.WebGroupGUID.ToString() + @"',
    " + await Tables.SQLString("SdReservations", "WebResNumber", pModel.WebResNumber) + @",
    " + await Tables.SQLString("SdReservations", "Attention", pModel.Attention) + @",
    " + await Tables.SQLString("SdReservations", "Voucher", pModel.Voucher) + @",
    " + await Tables.SQLString("SdReservations", "UserField1", pModel.UserText1) + @",
    " + await Tables.SQLString("SdReservations", "UserField3", pModel.UserText3) + @",
    (SELECT DepositDateType FROM SdVenues WITH (NOLOCK) WHERE VenueID = " + pModel.VenueID + @"),
    " + await Tables.SQLString("SdReservations", "GroupName", pModel.GroupName) + @",
    " + await Tables.SQLString("SdReservations", "VATRegNo", pModel.VATRegNo) + @",
    " + await Tables.SQLString("SdReservations", "ETA", pModel.ETA) + @",
    " + await Tables.SQLString("SdReservations", "ETD", pModel.ETD) + @",
    " + await Tables.SQLString("SdReservations", "Remarks", pModel.Remarks.Replace("\r", "")) + @",
    " + await Tables.SQLString("SdReservations", "StartTime", pModel.StartTime) + @",
    " + await Tables.SQLString("SdReservations", "EndTime", pModel.EndTime) + @",
    " + DatabaseHandler.SQLBoolean(pModel.IsActive) + @",
    " + DatabaseHandler.SQLBoolean(pModel.IsConference) + @",
    " + DatabaseHandler.SQLBoolean(pModel.IsConfRoom) + @",
    " + DatabaseHandler.SQLBoolean(pModel.Is24Hours) + @",
    " + DatabaseHandler.SQLBoolean(pModel.NoMove) + @",
    " + DatabaseHandler.SQLBoolean(pModel.NoShow) + @",
    " + DatabaseHandler.SQLBoolean(pModel.AcceptPrice) + @",
    " + DatabaseHandler.SQLBoolean(pModel.CommissionRecalc) + @",
    " + DatabaseHandler.SQLBoolean(pModel.AgentAsked) + @",
    " + DatabaseHandler.SQLBoolean(pModel.GuestPays) + @",
    " + DatabaseHandler.SQLBoolean(pModel.IsConverted) + @",
    " + DatabaseHandler.SQLBoolean(pModel.IsTentative) + @",
    " + DatabaseHandler.SQLBoolean(pModel.IgnoreAuto) + @",
    " + DatabaseHandler.SQLBoolean(pModel.CommRecalc) + @",
    @HoldExpire,
    @CancelDate,
    " + await Tables.SQLString("SdReservations", "CancelReason", pModel.CancelReason) + @",
    " + DBUtils.SQLSetIdStr(pModel.CancelByUserID) + @",
    " + DBUtils.SQLSetIdStr(pModel.MarketCatID) + @",
    " + DBUtils.SQLSetIdStr(pModel.ReservationText3ID) + @",
    @DepositDate,
    @ConfDepositDate,
    @ConfPaymentDate,
    " + pModel.ConfDepositAmount.ToString("0.00") + @",
    " + pModel.ConfPaymentAmount.ToString("0.00") + @",
    " + pModel.ConfDepositPercentage + @",
    " + pModel.ConfPaymentPercentage + @",
    " + DatabaseHandler.SQLBoolean(pModel.IntChecked) + @",
    " + DatabaseHandler.SQLBoolean(pModel.DepositRecalc) + @",
    " + pModel.DepositNoDays + @",
    " + DatabaseHandler.SQLBoolean(pModel.ChargeMaster) + @",
    " + DatabaseHandler.SQLBoolean(pModel.DisableMovingRooms) + @",
    " + DatabaseHandler.SQLBoolean(pModel.DisableDates) + @",
    " + DBUtils.SQLSetIdStr(pModel.CRSFolio) + @",
    " + await Tables.SQLString("SdReservations", "InternationalGroundHandler", pModel.InternationalGroundHandler) + @",
    " + await Tables.SQLString("SdReservations", "LocalGroundHandler", pModel.LocalGroundHandler) + @",
    " + pModel.PricePerDayChild1 + @",
    " + pModel.PricePerDayChild2 + @",
    " + pModel.PricePerDayChild3 + @",
    " + pModel.PricePerDayExtraAdult + @",
    " + pModel.PricePerDaySingle + @",
    " + pModel.PricePerDayUnit + @",
    " + pModel.AccommodationTotal + @",
    " + pModel.CRS_GroupID + @",
    " + DatabaseHandler.SQLBoolean(pModel.CRS_MustCancelBooking) + @",
    " + DatabaseHandler.SQLBoolean(pModel.AutomateGroupCharges) + @",
    " + pModel.PricePerDaySharing + @",
    " + await Tables.SQLString("SdReservations", "CreatedBy", pModel.CreatedBy) + @",
    " + DBUtils.SQLSetIdStr(pModel.ChannelID) + @",
    " + DatabaseHandler.SQLBoolean(pModel.NoChargeChild1) + @",
    " + DatabaseHandler.SQLBoolean(pModel.NoChargeChild2) + @",
    " + DatabaseHandler.SQLBoolean(pModel.NoChargeChild3) + @",
    " + DatabaseHandler.SQLBoolean(pModel.NoChargeSingleAdult) + @",
    " + DatabaseHandler.SQLBoolean(pModel.NoChargeSharingAdult) + @",
    " + DatabaseHandler.SQLBoolean(pModel.NoChargeExtraAdult) + @",
    " + DatabaseHandler.SQLBoolean(pModel.NoChargeUnitPrice) + @",
    " + DatabaseHandler.SQLBoolean(pModel.DisableCancelRooms) + @",
    " + DatabaseHandler.SQLBoolean(pModel.DisableSplitRooms) + @",
    " + DatabaseHandler.SQLBoolean(pModel.DisableRemoveFromGroup) + @",
    " + DatabaseHandler.SQLBoolean(pModel.POSBlock) + @",
    " + DBUtils.SQLSetIdStr(pModel.CustomRateID) + @",
    " + pModel.RateTotal + @",
    " + DBUtils.SQLSetIdStr(pModel.IntTourOperatorID) + @",
    " + DBUtils.SQLSetIdStr(pModel.FromVenueID) + @",
    " + pModel.OnlineCommissionPerc + @",
    " + pModel.OnlineCommissionAmount.ToString("0.00") + @",
    " + pModel.OnlineDepositTotal.ToString("0.00") + @",
    " + DatabaseHandler.SQLBoolean(pModel.OnlineCommissionDeducted) + @",
    " + DatabaseHandler.SQLBoolean(pModel.FromOwnWebsite) + @",
    " + DatabaseHandler.SQLBoolean(pModel.SurveyManualControl) + @",
    " + DatabaseHandler.SQLBoolean(pModel.CustomDeposit) + @",
    " + DatabaseHandler.SQLBoolean(pModel.ForceLongStayRule) + @",
    " + DatabaseHandler.SQLBoolean(pModel.ExcludeCommission) + @",
    @CurrencyRate,
    @CurrencyDateTime,
    " + DBUtils.SQLSetIdStr(pModel.Split_ReservationID) + @",
    " + DatabaseHandler.SQLBoolean(pModel.KeyCardCreated) + @",
    " + DatabaseHandler.SQLBoolean(pModel.ExcludeLocalPricePDF) + @",
    @AutoCancelDate,
    " + DatabaseHandler.SQLBoolean(pModel.IsAutoCancel) + @",
    " + DatabaseHandler.SQLBoolean(pModel.HasVirtualCardPayment) + @",
    " + DatabaseHandler.SQLBoolean(pModel.VirtualCC) + @",
    @DateChanged,
    @CurrencyNumber,
    " + await Tables.SQLString("SdReservations", "VCCCardNumber", pModel.VCCCardNumber) + @",
    " + await Tables.SQLString("SdReservations", "VCCSeriesCode", pModel.VCCSeriesCode) + @",
    " + await Tables.SQLString("SdReservations", "VCCExpireDate", pModel.VCCExpireDate) + @",
    @VCCChargeStartDate,
    @VCCChargeEndDate,
    @VCCMaxAmount,
    @VCCChargedAmount,
    " + DatabaseHandler.SQLBoolean(pModel.ExcludeForeignPricePDF) + @",
    @CorrespondenceSentTotal,
    " + await Tables.SQLString("SdReservations", "CCSeriesCode", pModel.CCSeriesCode) + @",
    " + await Tables.SQLString("SdReservations", "CardType", pModel.CardType) + @"
)";
                }
                else
                {
                    // Updates every column except DateCreated, keyed on ReservationID. Unlike the
                    // insert, DepositDateType here comes from the model. The parameter names used
                    // must match those added below, or the command fails.
                    SQLstr = "UPDATE SdReservations SET " +
                             "ReservationTypeID=" + DBUtils.SQLSetIdStr(pModel.ResTypeID) + "," +
                             "ReservationReasonID=" + DBUtils.SQLSetIdStr(pModel.ResReasonID) + "," +
                             "ConferenceTypeID=" + DBUtils.SQLSetIdStr(pModel.ConferenceTypeID) + "," +
                             "VenueID=" + DBUtils.SQLSetIdStr(pModel.VenueID) + "," +
                             "ContactID=" + DBUtils.SQLSetIdStr(pModel.ContactID) + "," +
                             "Other_AccountID=" + DBUtils.SQLSetIdStr(pModel.OtherAccID) + "," +
                             "Agent_AccountID=" + DBUtils.SQLSetIdStr(pModel.AgentID) + "," +
                             "Agent2_AccountID=" + DBUtils.SQLSetIdStr(pModel.AgentID2) + "," +
                             "Group_ReservationID=" + DBUtils.SQLSetIdStr(pModel.GroupReservationFolio) + "," +
                             "Account_ContactID=" + DBUtils.SQLSetIdStr(pModel.BookedByContactID) + "," +
                             "Payment_ContactID=" + DBUtils.SQLSetIdStr(pModel.PaymentContactID) + "," +
                             "UserID=" + DBUtils.SQLSetIdStr(pModel.UserID) + "," +
                             "Responsible_UserID=" + DBUtils.SQLSetIdStr(pModel.ResponsibleUserID) + "," +
                             "ProductID=" + DBUtils.SQLSetIdStr(pModel.ProductID) + "," +
                             "ReferalID=" + DBUtils.SQLSetIdStr(pModel.ReferalID) + "," +
                             "RateNameID=" + DBUtils.SQLSetIdStr(pModel.RateNameID) + "," +
                             "ReservationStatusID=" + DBUtils.SQLSetIdStr(pModel.ReservationStatusID) + "," +
                             "Conf_ReservationID=" + DBUtils.SQLSetIdStr(pModel.ConfResID) + "," +
                             "DateArrival=@DateArrival," +
                             "DateDepart=@DateDepart," +
                             "DepositAmount=" + pModel.DepositAmount + "," +
                             "DepositPercentage=" + pModel.DepositPercentage + "," +
                             "Adults=" + pModel.Adults + "," +
                             "Child1=" + pModel.Child1 + "," +
                             "Child2=" + pModel.Child2 + "," +
                             "Child3=" + pModel.Child3 + "," +
                             "SpecialColor=" + DatabaseHandler.SQLBoolean(pModel.IsSpecialColor) + "," +
                             "TempStorage=" + DatabaseHandler.SQLBoolean(pModel.IsTempStorage) + "," +
                             "ColForeR=" + pModel.ForecolorR + "," +
                             "ColForeG=" + pModel.ForecolorG + "," +
                             "ColForeB=" + pModel.ForecolorB + "," +
                             "ColBackR=" + pModel.BackcolorR + "," +
                             "ColBackG=" + pModel.BackcolorG + "," +
                             "ColBackB=" + pModel.BackcolorB + "," +
                             "GroupName=" + await Tables.SQLString("SdReservations", "GroupName", pModel.GroupName) + "," +
                             "VATRegNo=" + await Tables.SQLString("SdReservations", "VATRegNo", pModel.VATRegNo) + "," +
                             "WebGUIDno='" + pModel.WebGUID.ToString() + "'," +
                             "WebGroupGUIDno='" + pModel.WebGroupGUID.ToString() + "'," +
                             "WebResNumber=" + await Tables.SQLString("SdReservations", "WebResNumber", pModel.WebResNumber) + "," +
                             "Attention=" + await Tables.SQLString("SdReservations", "Attention", pModel.Attention) + "," +
                             "Voucher=" + await Tables.SQLString("SdReservations", "Voucher", pModel.Voucher) + "," +
                             "UserField1=" + await Tables.SQLString("SdReservations", "UserField1", pModel.UserText1) + "," +
                             "UserField3=" + await Tables.SQLString("SdReservations", "UserField3", pModel.UserText3) + "," +
                             "ETA=" + await Tables.SQLString("SdReservations", "ETA", pModel.ETA) + "," +
                             "ETD=" + await Tables.SQLString("SdReservations", "ETD", pModel.ETD) + "," +
                             "Remarks=" + await Tables.SQLString("SdReservations", "Remarks", pModel.Remarks) + "," +
                             "StartTime=" + await Tables.SQLString("SdReservations", "StartTime", pModel.StartTime) + "," +
                             "EndTime=" + await Tables.SQLString("SdReservations", "EndTime", pModel.EndTime) + "," +
                             "IsActive=" + DatabaseHandler.SQLBoolean(pModel.IsActive) + "," +
                             "IsConference=" + DatabaseHandler.SQLBoolean(pModel.IsConference) + "," +
                             "IsConfRoom=" + DatabaseHandler.SQLBoolean(pModel.IsConfRoom) + "," +
                             "IsTentative=" + DatabaseHandler.SQLBoolean(pModel.IsTentative) + "," +
                             "CommRecalc=" + DatabaseHandler.SQLBoolean(pModel.CommRecalc) + "," +
                             "Is24Hours=" + DatabaseHandler.SQLBoolean(pModel.Is24Hours) + "," +
                             "NoMove=" + DatabaseHandler.SQLBoolean(pModel.NoMove) + "," +
                             "NoShow=" + DatabaseHandler.SQLBoolean(pModel.NoShow) + "," +
                             "AcceptPrice=" + DatabaseHandler.SQLBoolean(pModel.AcceptPrice) + "," +
                             "CommissionRecalc=" + DatabaseHandler.SQLBoolean(pModel.CommissionRecalc) + "," +
                             "AgentAsked=" + DatabaseHandler.SQLBoolean(pModel.AgentAsked) + "," +
                             "GuestPays=" + DatabaseHandler.SQLBoolean(pModel.GuestPays) + "," +
                             "IsConverted=" + DatabaseHandler.SQLBoolean(pModel.IsConverted) + "," +
                             "IgnoreAuto=" + DatabaseHandler.SQLBoolean(pModel.IgnoreAuto) + "," +
                             "HoldExpire=@HoldExpire," +
                             "CancelDate=@CancelDate," +
                             "CancelReason=" + await Tables.SQLString("SdReservations", "CancelReason", pModel.CancelReason) + "," +
                             "Cancel_UserID=" + DBUtils.SQLSetIdStr(pModel.CancelByUserID) + "," +
                             "MarketCategoryID=" + DBUtils.SQLSetIdStr(pModel.MarketCatID) + "," +
                             "ReservationText3ID=" + DBUtils.SQLSetIdStr(pModel.ReservationText3ID) + "," +
                             "DepositDate=@DepositDate," +
                             "ConfDepositDate=@ConfDepositDate," +
                             "ConfPaymentdate=@ConfPaymentDate," +
                             "ConfDepositAmount=" + pModel.ConfDepositAmount + "," +
                             "ConfPaymentAmount=" + pModel.ConfPaymentAmount + "," +
                             "ConfDepositPercentage=" + pModel.ConfDepositPercentage + "," +
                             "ConfPaymentPercentage=" + pModel.ConfPaymentPercentage + "," +
                             "IntChecked=" + DatabaseHandler.SQLBoolean(pModel.IntChecked) + "," +
                             "DepositRecalc=" + DatabaseHandler.SQLBoolean(pModel.DepositRecalc) + "," +
                             "DepositDateType=" + pModel.DepositDateType + "," +
                             "DepositNoDays=" + pModel.DepositNoDays + "," +
                             "ChargeMaster=" + DatabaseHandler.SQLBoolean(pModel.ChargeMaster) + "," +
                             "DisableMovingRooms=" + DatabaseHandler.SQLBoolean(pModel.DisableMovingRooms) + "," +
                             "DisableADdates=" + DatabaseHandler.SQLBoolean(pModel.DisableDates) + "," +
                             "CRSFolio=" + DBUtils.SQLSetIdStr(pModel.CRSFolio) + "," +
                             "InternationalGroundHandler =" + await Tables.SQLString("SdReservations", "InternationalGroundHandler", pModel.InternationalGroundHandler) + "," +
                             "LocalGroundHandler =" + await Tables.SQLString("SdReservations", "LocalGroundHandler", pModel.LocalGroundHandler) + "," +
                             "PricePerdayChild1 =" + pModel.PricePerDayChild1 + "," +
                             "PricePerdayChild2 =" + pModel.PricePerDayChild2 + "," +
                             "PricePerdayChild3 =" + pModel.PricePerDayChild3 + "," +
                             "PricePerdayExtraAdult =" + pModel.PricePerDayExtraAdult + "," +
                             "PricePerdaySingle =" + pModel.PricePerDaySingle + "," +
                             "PricePerdayUnit =" + pModel.PricePerDayUnit + "," +
                             "AccomodationTotal =" + pModel.AccommodationTotal + "," +
                             "CRS_GroupID=" + pModel.CRS_GroupID + "," +
                             "CRS_MustCancell=" + DatabaseHandler.SQLBoolean(pModel.CRS_MustCancelBooking) + "," +
                             "AutomateGroupCharges=" + DatabaseHandler.SQLBoolean(pModel.AutomateGroupCharges) + "," +
                             "PricePerDaySharing=" + pModel.PricePerDaySharing + "," +
                             "CreatedBy=" + await Tables.SQLString("SdReservations", "CreatedBy", pModel.CreatedBy) + "," +
                             "ChannelID=" + DBUtils.SQLSetIdStr(pModel.ChannelID) + "," +
                             "NoChargeChild1=" + DatabaseHandler.SQLBoolean(pModel.NoChargeChild1) + "," +
                             "NoChargeChild2=" + DatabaseHandler.SQLBoolean(pModel.NoChargeChild2) + "," +
                             "NoChargeChild3=" + DatabaseHandler.SQLBoolean(pModel.NoChargeChild3) + "," +
                             "NoChargeSingleAdult=" + DatabaseHandler.SQLBoolean(pModel.NoChargeSingleAdult) + "," +
                             "NoChargeSharingAdult=" + DatabaseHandler.SQLBoolean(pModel.NoChargeSharingAdult) + "," +
                             "NoChargeExtraAdult=" + DatabaseHandler.SQLBoolean(pModel.NoChargeExtraAdult) + "," +
                             "NoChargeUnitPrice=" + DatabaseHandler.SQLBoolean(pModel.NoChargeUnitPrice) + "," +
                             "DisableCancelRooms=" + DatabaseHandler.SQLBoolean(pModel.DisableCancelRooms) + "," +
                             "DisableSplitRooms=" + DatabaseHandler.SQLBoolean(pModel.DisableSplitRooms) + "," +
                             "DisableRemoveFromGroup=" + DatabaseHandler.SQLBoolean(pModel.DisableRemoveFromGroup) + "," +
                             "POSBlock=" + DatabaseHandler.SQLBoolean(pModel.POSBlock) + "," +
                             "CustomRateID=" + DBUtils.SQLSetIdStr(pModel.CustomRateID) + "," +
                             "RateTotal=" + pModel.RateTotal + "," +
                             "IntTourOperatorID=" + DBUtils.SQLSetIdStr(pModel.IntTourOperatorID) + "," +
                             "FromVenueID=" + DBUtils.SQLSetIdStr(pModel.FromVenueID) + "," +
                             "OnlineCommissionPerc=" + pModel.OnlineCommissionPerc + "," +
                             "OnlineCommissionAmount=" + pModel.OnlineCommissionAmount.ToString("0.00") + "," +
                             "OnlineDepositTotal=" + pModel.OnlineDepositTotal.ToString("0.00") + "," +
                             "OnlineCommissionDeducted=" + DatabaseHandler.SQLBoolean(pModel.OnlineCommissionDeducted) + "," +
                             "FromOwnWebsite=" + DatabaseHandler.SQLBoolean(pModel.FromOwnWebsite) + "," +
                             "SurveyManualControl=" + DatabaseHandler.SQLBoolean(pModel.SurveyManualControl) + "," +
                             "CustomDeposit=" + DatabaseHandler.SQLBoolean(pModel.CustomDeposit) + "," +
                             "ForceLongStayRule=" + DatabaseHandler.SQLBoolean(pModel.ForceLongStayRule) + "," +
                             "ExcludeCommission=" + DatabaseHandler.SQLBoolean(pModel.ExcludeCommission) + "," +
                             "CurrencyRate=@CurrencyRate," +
                             "CurrencyDateTime=@CurrencyDateTime," +
                             "Split_ReservationID=" + DBUtils.SQLSetIdStr(pModel.Split_ReservationID) + "," +
                             "KeyCardCreated=" + DatabaseHandler.SQLBoolean(pModel.KeyCardCreated) + "," +
                             "ExcludeLocalPricePDF=" + DatabaseHandler.SQLBoolean(pModel.ExcludeLocalPricePDF) + "," +
                             "AutoCancelDate=@AutoCancelDate," +
                             "IsAutoCancel=" + DatabaseHandler.SQLBoolean(pModel.IsAutoCancel) + "," +
                             "HasVirtualCardPayment=" + DatabaseHandler.SQLBoolean(pModel.HasVirtualCardPayment) + "," +
                             "VirtualCC=" + DatabaseHandler.SQLBoolean(pModel.VirtualCC) + "," +
                             "DateChanged=@DateChanged," +
                             "CurrencyNumber=@CurrencyNumber," +
                             "VCCCardNumber=" + await Tables.SQLString("SdReservations", "VCCCardNumber", pModel.VCCCardNumber) + "," +
                             "VCCSeriesCode=" + await Tables.SQLString("SdReservations", "VCCSeriesCode", pModel.VCCSeriesCode) + "," +
                             "VCCExpireDate=" + await Tables.SQLString("SdReservations", "VCCExpireDate", pModel.VCCExpireDate) + "," +
                             "VCCChargeStartDate=@VCCChargeStartDate," +
                             "VCCChargeEndDate=@VCCChargeEndDate," +
                             "VCCMaxAmount=@VCCMaxAmount," +
                             "VCCChargedAmount=@VCCChargedAmount," +
                             "ExcludeForeignPricePDF=" + DatabaseHandler.SQLBoolean(pModel.ExcludeForeignPricePDF) + "," +
                             "CorrespondenceSentTotal=@CorrespondenceSentTotal," +
                             "CCSeriesCode=" + await Tables.SQLString("SdReservations", "CCSeriesCode", pModel.CCSeriesCode) + "," +
                             "CardType=" + await Tables.SQLString("SdReservations", "CardType", pModel.CardType) + " " +
                             "WHERE ReservationID=" + pModel.ReservationID;
                }

                // The handler and transaction are opened only after the SQL text is built. All
                // lookups above therefore run before this method has a connection of its own.
                if (disposeDB)
                {
                    DB = DatabaseHandler.GetDatabaseHandler();
                }

                if (disposeDBTran)
                {
                    pDBTran = await DB.BeginTransaction();
                }

                // The command must exist before parameters are added, because each AddParameter
                // call applies to the command created here.
                DB.CreateCommand(SQLstr, pDBTran);

                // DateCreated is bound only for the insert, since the update text never names it.
                // The model receives the same timestamp.
                if (isNew)
                {
                    pModel.DateCreated = created;
                    DB.AddParameter("@DateCreated", DbType.DateTime, created, ParameterDirection.Input);
                }
                // Arrival and departure are stored without their time of day.
                DB.AddParameter("@DateArrival", DbType.DateTime, pModel.DateArrival.Date, ParameterDirection.Input);
                DB.AddParameter("@DateDepart", DbType.DateTime, pModel.DateDeparture.Date, ParameterDirection.Input);
                // DateTime.MaxValue means no hold is set and is written as NULL.
                if (pModel.HoldExpireDate == DateTime.MaxValue)
                {
                    DB.AddParameter("@HoldExpire", DbType.DateTime, DBNull.Value, ParameterDirection.Input);
                }
                else
                {
                    DB.AddParameter("@HoldExpire", DbType.DateTime, pModel.HoldExpireDate, ParameterDirection.Input);
                }
                DB.AddParameter("@CancelDate", DbType.DateTime, pModel.CancelDate.Date, ParameterDirection.Input);
                DB.AddParameter("@DepositDate", DbType.DateTime, pModel.DepositDate.Date, ParameterDirection.Input);
                DB.AddParameter("@ConfDepositDate", DbType.DateTime, pModel.ConfDepositDate.Date, ParameterDirection.Input);
                DB.AddParameter("@ConfPaymentDate", DbType.DateTime, pModel.ConfPaymentDate.Date, ParameterDirection.Input);

                if (pModel.ConfDepositDate.Date > pModel.DateArrival)
                {
                    pModel.ConfDepositDate = pModel.DateArrival;
                }

                if (pModel.DepositDate.Date > pModel.DateArrival)
                {
                    pModel.DepositDate = pModel.DateArrival;
                }

                // Currency, auto-cancel and VCC values are bound here for both statements.
                // DateChanged takes a fresh current time rather than the value captured at the
                // start.
                DB.AddParameter("@CurrencyNumber", DbType.Int32, pModel.CurrencyNumber, ParameterDirection.Input);
                DB.AddParameter("@CurrencyRate", DbType.Decimal, pModel.CurrencyRate, ParameterDirection.Input);
                DB.AddParameter("@CurrencyDateTime", DbType.DateTime, pModel.CurrencyDateTime, ParameterDirection.Input);
                DB.AddParameter("@AutoCancelDate", DbType.DateTime, pModel.AutoCancelDate, ParameterDirection.Input);
                DB.AddParameter("@DateChanged", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                DB.AddParameter("@VCCChargeStartDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pModel.VCCChargeStartDate), ParameterDirection.Input);
                DB.AddParameter("@VCCChargeEndDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(pModel.VCCChargeEndDate), ParameterDirection.Input);
                DB.AddParameter("@VCCMaxAmount", DbType.Decimal, pModel.VCCMaxAmount, ParameterDirection.Input);
                DB.AddParameter("@VCCChargedAmount", DbType.Decimal, pModel.VCCChargedAmount, ParameterDirection.Input);
                DB.AddParameter("@CorrespondenceSentTotal", DbType.Int32, pModel.CorrespondenceSentTotal, ParameterDirection.Input);

                // Without an active venue, no statement runs and Saved stays false. The owned
                // transaction is still committed below.
                if (SdlCache.ActiveVenue != null)
                {
                    // No-show reservations are written without any overlap check.
                    if (pModel.NoShow)
                    {
                        // Success means exactly one row was affected, for both the insert and the
                        // update.
                        pModel.Saved = await DB.ExecuteNonQuery() == 1;
                    }
                    else
                    {
                        if (pModel.Is24Hours)
                        {
                            // Temporary-storage bookings on 24-hour products skip the overlap
                            // check.
                            if (pModel.IsTempStorage)
                            {
                                pModel.Saved = await DB.ExecuteNonQuery() == 1;
                            }
                            else
                            {
                                // 24-hour products are checked using ETA and ETD as the times, and
                                // the reservation's own id is passed along. Any count above zero
                                // leaves Saved false with no error raised.
                                if (await SdlVenueInfo.CountReservationsOnProduct(pModel.DateArrival, pModel.DateDeparture,
                                        pModel.ETA, pModel.ETD, pModel.ProductID, pModel.ReservationID) <= 0)
                                {
                                    pModel.Saved = await DB.ExecuteNonQuery() == 1;
                                }
                            }
                        }
                        else
                        {
                            // Other products are checked using the start and end times of the
                            // booking.
                            var startTime = pModel.StartTime;
                            var endTime = pModel.EndTime;

                            if (pModel.IsConfRoom)
                            {
                                // For conference rooms the checked span is narrowed by one second
                                // at each end, so 10:00 to 12:00 is checked as 10:00:01 to
                                // 11:59:59. A time string that cannot be parsed throws here, and
                                // the catch below wraps the error.
                                startTime = Convert.ToDateTime(startTime).AddSeconds(1).TimeOfDay.ToString();
                                endTime = Convert.ToDateTime(endTime).AddSeconds(-1).TimeOfDay.ToString();
                            }

                            if (await SdlVenueInfo.CountReservationsOnProduct(pModel.DateArrival, pModel.DateDeparture,
                                    startTime, endTime, pModel.ProductID, pModel.ReservationID) <= 0)
                            {
                                pModel.Saved = await DB.ExecuteNonQuery() == 1;
                            }
                        }
                    }
                }

                // The follow-up steps run only after a successful write and share the same DB and
                // transaction. An exception in any of them rolls back an owned transaction,
                // including the reservation row.
                if (pModel.Saved)
                {
                    // The non-short-circuit & still needs both conditions to hold, so only new
                    // reservations are logged, and only when logging is not skipped.
                    if (!pSkipActivityLog & isNew)
                    {
                        await SdlActivityLog.AddActivity("User created Reservation #" + pModel.ReservationID,
                        ActivityCategory.search, pModel.ReservationID,
                        pActiveUserID, DB, pDBTran);
                    }

                    if (updateWebAvailability)
                    {
                        await SRSInterface.AddAvail(pModel.ReservationID, DB, pDBTran);
                    }

                    // Contacts are saved before rates, and each step returns the model that the
                    // next one works on.
                    pModel = await saveReservationContacts(pModel, pActiveUserID, DB, pDBTran);

                    pModel = await saveReservationRates(pModel, pActiveUserID, pSkipActivityLog, DB, pDBTran);

                    // Snapshots the saved state, so an identical model passed in next time returns
                    // early at the top.
                    pModel.OriginalClass = pModel.Clone();
                }

                // Commits only a transaction this call began, and does so even when Saved is
                // false.
                if (disposeDBTran)
                {
                    pDBTran?.Commit();
                }
            }
            catch (Exception ex)
            {
                if (disposeDBTran)
                {
                    // Rolls back only an owned transaction whose Connection is still set. A
                    // transaction that has already completed reports a null Connection and is left
                    // alone.
                    if (pDBTran?.Connection != null)
                    {
                        pDBTran.Rollback();
                    }
                }
                // Every failure, including one thrown by a follow-up step or by the commit,
                // reaches the caller as this wrapper with the cause as its inner exception.
                throw new Exception("Could not save reservation", ex);
            }
            finally
            {
                // Disposal runs on every exit, including the early return and thrown errors. It
                // only touches objects this call created.
                if (disposeDBTran)
                {
                    pDBTran?.Dispose();
                }

                if (disposeDB)
                {
                    DB?.Dispose();
                }
            }

            // The external push happens only after an owned transaction has been committed and
            // disposed. When the caller supplied the transaction, it is not performed here.
            if (pModel.Saved & disposeDBTran)
            {
                await pushSavedReservationExternally(pModel, isNew);
            }

            return pModel;
        }
    }
}
