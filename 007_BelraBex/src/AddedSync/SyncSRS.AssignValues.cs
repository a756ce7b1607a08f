/*
 * Copies a reservation between the PMS model and the CRS model in either direction. Uploading
 * copies the PMS fields across and turns account, contact and reason IDs into names; downloading
 * copies the CRS fields back and turns those names into IDs again, finding or creating accounts
 * through getCRSAccountID, then resolves the tour operator, rate, custom rate, market code and
 * commission. getCRSAccountID returns -1 for no name and -2 when a new account cannot be saved; -2
 * makes the download return false. Any exception is logged and also gives false, leaving pPMSRes
 * partly assigned.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SyncSRS
    {
        /// <summary>
        /// Maps a reservation between the PMS and the CRS: pToCRS copies the PMS reservation onto the CRS model for the upload,
        /// else the downloaded CRS reservation onto the PMS one (booked by / pay by accounts, custom rate, market code, commission).
        /// The contacts are mapped by the callers.
        /// </summary>
        /// <returns>False if a value could not be assigned (the download is tried again later)</returns>
        private async Task<bool> assignValues(bool pToCRS, OnlineReservationModel pCRSRes, SdhReservationModel pPMSRes, int pRateNameID, SdlVenueInfoModel pActiveVenue)
        {
            try
            {
                // Upload: only pCRSRes is changed; pPMSRes is only read.
                if (pToCRS)
                {
                    pCRSRes.ReservationID = pPMSRes.ReservationID;
                    // CRSFolio and Row_ReservationID are the paired folio fields; the download
                    // copies them back the other way.
                    pCRSRes.Row_ReservationID = pPMSRes.CRSFolio;
                    pCRSRes.VenueID = pPMSRes.VenueID;
                    pCRSRes.ProductID = pPMSRes.ProductID;
                    pCRSRes.ReservationStatusID = pPMSRes.ReservationStatusID;
                    pCRSRes.GroupFolio = pPMSRes.GroupReservationFolio;
                    pCRSRes.CRS_GroupID = pPMSRes.CRS_GroupID;
                    pCRSRes.GroupName = pPMSRes.GroupName;
                    pCRSRes.ChargeMasterRoom = pPMSRes.ChargeMaster;
                    pCRSRes.DateArrival = pPMSRes.DateArrival;
                    pCRSRes.DateDeparture = pPMSRes.DateDeparture;
                    pCRSRes.TimeArive = pPMSRes.ETA;
                    pCRSRes.TimeDepart = pPMSRes.ETD;
                    pCRSRes.Adults = pPMSRes.Adults;
                    pCRSRes.Child1 = pPMSRes.Child1;
                    pCRSRes.Child2 = pPMSRes.Child2;
                    pCRSRes.Child3 = pPMSRes.Child3;
                    pCRSRes.Remarks = pPMSRes.Remarks;
                    pCRSRes.Voucher = pPMSRes.Voucher;
                    pCRSRes.WebResNumber = pPMSRes.WebResNumber;
                    pCRSRes.ReservationText1 = pPMSRes.UserText1;
                    pCRSRes.ReservationText3 = pPMSRes.UserText3;
                    pCRSRes.ChannelID = pPMSRes.ChannelID;
                    pCRSRes.FromVenueID = pPMSRes.FromVenueID;
                    pCRSRes.FromOwnWebsite = pPMSRes.FromOwnWebsite;
                    pCRSRes.RateNameID = pPMSRes.RateNameID;
                    // The CRS receives the rate name looked up from the ID as well as the ID.
                    pCRSRes.RateName = SdhRateName.GetRateName(pPMSRes.RateNameID);
                    pCRSRes.PricePerDaySingle = pPMSRes.PricePerDaySingle;
                    pCRSRes.PricePerDaySharing = pPMSRes.PricePerDaySharing;
                    pCRSRes.PricePerDayExtraAdult = pPMSRes.PricePerDayExtraAdult;
                    pCRSRes.PricePerDayChild1 = pPMSRes.PricePerDayChild1;
                    pCRSRes.PricePerDayChild2 = pPMSRes.PricePerDayChild2;
                    pCRSRes.PricePerDayChild3 = pPMSRes.PricePerDayChild3;
                    pCRSRes.PricePerDayUnit = pPMSRes.PricePerDayUnit;
                    pCRSRes.NoChargeSingleAdult = pPMSRes.NoChargeSingleAdult;
                    pCRSRes.NoChargeSharingAdult = pPMSRes.NoChargeSharingAdult;
                    pCRSRes.NoChargeExtraAdult = pPMSRes.NoChargeExtraAdult;
                    pCRSRes.NoChargeUnitPrice = pPMSRes.NoChargeUnitPrice;
                    pCRSRes.NoChargeChild1 = pPMSRes.NoChargeChild1;
                    pCRSRes.NoChargeChild2 = pPMSRes.NoChargeChild2;
                    pCRSRes.NoChargeChild3 = pPMSRes.NoChargeChild3;
                    pCRSRes.AccommodationTotal = pPMSRes.AccommodationTotal;
                    // The commission and deposit fields change names between the models;
                    // DepositDue, DepositPerc and both balances are only sent up and are not
                    // copied back on download.
                    pCRSRes.CommissionPerc = pPMSRes.OnlineCommissionPerc;
                    pCRSRes.CommissionAmount = pPMSRes.OnlineCommissionAmount;
                    pCRSRes.CommissionDeducted = pPMSRes.OnlineCommissionDeducted;
                    pCRSRes.DepositTotal = pPMSRes.OnlineDepositTotal;
                    pCRSRes.DepositDue = pPMSRes.DepositAmount;
                    pCRSRes.DepositPerc = pPMSRes.DepositPercentage;
                    pCRSRes.BalanceGuest = pPMSRes.BalanceGuest;
                    pCRSRes.BalanceCompany = pPMSRes.BalanceCompany;
                    // The tour operator account's name is sent when an ID is set, otherwise the
                    // free-text handler.
                    pCRSRes.InternationalGroundHandler = pPMSRes.IntTourOperatorID > 0 ? await GarletorAccount.GetName(pPMSRes.IntTourOperatorID)
                                                                                     : pPMSRes.InternationalGroundHandler;
                    pCRSRes.LocalGroundHandler = pPMSRes.LocalGroundHandler;
                    // Booked by comes from OtherAccID and pay by from AgentID, as names; the
                    // download turns these names back into those IDs through getCRSAccountID.
                    pCRSRes.BookedByName = pPMSRes.OtherAccID > 0 ? await GarletorAccount.GetName(pPMSRes.OtherAccID) : string.Empty;
                    pCRSRes.PayByName = pPMSRes.AgentID > 0 ? await GarletorAccount.GetName(pPMSRes.AgentID) : string.Empty;
                    pCRSRes.BookedByContactPerson = pPMSRes.BookedByContactID > 0 ? await SdlContact.GetNameSurname(pPMSRes.BookedByContactID) : string.Empty;
                    // The reason ID travels as its description; the download maps the description
                    // back with getResReasonID.
                    pCRSRes.BookingComMarketCode = await getResReasonDescription(pPMSRes.ResReasonID);
                    pCRSRes.PMSContactID = pPMSRes.ContactID;

                    // The CRS contact ID is only set when the main contact is in Contacts and
                    // already known to the CRS; otherwise pCRSRes keeps whatever it held.
                    var master = pPMSRes.Contacts?.FirstOrDefault(C => C.ContactID == pPMSRes.ContactID);
                    if (master != null && master.CRSContactID > 0)
                        pCRSRes.CRSContactID = master.CRSContactID;

                    pCRSRes.IsActive = pPMSRes.IsActive;
                    pCRSRes.IsTempStorage = pPMSRes.IsTempStorage;
                    pCRSRes.NoShow = pPMSRes.NoShow;
                    pCRSRes.NoMove = pPMSRes.NoMove;
                    pCRSRes.CRS_MustBeCanceled = pPMSRes.CRS_MustCancelBooking;
                    pCRSRes.CancelReason = pPMSRes.CancelReason;
                    // CancelByUserID is sent up but not copied back on download.
                    pCRSRes.CancelAmendedDate = pPMSRes.CancelDate;
                    pCRSRes.CancelAmendedUserID = pPMSRes.CancelByUserID;
                    pCRSRes.IsAutoCancel = pPMSRes.IsAutoCancel;
                    pCRSRes.AutoCancelDate = pPMSRes.AutoCancelDate;
                    pCRSRes.SurveyManualControl = pPMSRes.SurveyManualControl;
                    pCRSRes.SurveyUploaded = pPMSRes.SurveyUploaded;
                    pCRSRes.HasVirtualCardPayment = pPMSRes.HasVirtualCardPayment;
                    pCRSRes.VirtualCC = pPMSRes.VirtualCC;
                    pCRSRes.VCCCardNumber = pPMSRes.VCCCardNumber;
                    pCRSRes.VCCSeriesCode = pPMSRes.VCCSeriesCode;
                    pCRSRes.CCSeriesCode = pPMSRes.CCSeriesCode;
                    pCRSRes.VCCExpireDate = pPMSRes.VCCExpireDate;
                    pCRSRes.VCCChargeStartDate = pPMSRes.VCCChargeStartDate;
                    pCRSRes.VCCChargeEndDate = pPMSRes.VCCChargeEndDate;
                    pCRSRes.VCCMaxAmount = pPMSRes.VCCMaxAmount;
                    pCRSRes.VCCChargedAmount = pPMSRes.VCCChargedAmount;
                    pCRSRes.CardType = pPMSRes.CardType;
                    pCRSRes.CreatedBy = pPMSRes.CreatedBy;
                    pCRSRes.CreatedOn = pPMSRes.DateCreated;

                    return true;
                }

                // Taken before any field changes; the download never sets ReservationID, so this
                // says whether the PMS reservation already exists.
                bool isNew = pPMSRes.ReservationID <= 0;

                // The venue is always the active venue, not the one the CRS sends.
                pPMSRes.VenueID = pActiveVenue.VenueID;
                pPMSRes.CRSFolio = pCRSRes.Row_ReservationID;
                pPMSRes.CRS_GroupID = pCRSRes.CRS_GroupID;
                pPMSRes.ProductID = pCRSRes.ProductID;

                // A status of 0 or less from the CRS leaves the PMS status as it was.
                if (pCRSRes.ReservationStatusID > 0)
                    pPMSRes.ReservationStatusID = pCRSRes.ReservationStatusID;

                // the group is linked by the caller when the PMS does not know the group folio yet (GroupReservationFolio < 0)
                if (pCRSRes.GroupFolio > 0)
                    pPMSRes.GroupReservationFolio = pCRSRes.GroupFolio;
                else if (pPMSRes.GroupReservationFolio <= 0)
                    pPMSRes.GroupReservationFolio = -1;

                // From here the fields are copied over unconditionally, so empty CRS values also
                // replace PMS values.
                pPMSRes.GroupName = pCRSRes.GroupName;
                pPMSRes.ChargeMaster = pCRSRes.ChargeMasterRoom;
                pPMSRes.DateArrival = pCRSRes.DateArrival;
                pPMSRes.DateDeparture = pCRSRes.DateDeparture;
                pPMSRes.ETA = pCRSRes.TimeArive;
                pPMSRes.ETD = pCRSRes.TimeDepart;
                pPMSRes.Adults = pCRSRes.Adults;
                pPMSRes.Child1 = pCRSRes.Child1;
                pPMSRes.Child2 = pCRSRes.Child2;
                pPMSRes.Child3 = pCRSRes.Child3;
                pPMSRes.Remarks = pCRSRes.Remarks;
                pPMSRes.Voucher = pCRSRes.Voucher;
                pPMSRes.WebResNumber = pCRSRes.WebResNumber;
                pPMSRes.UserText1 = pCRSRes.ReservationText1;
                pPMSRes.UserText3 = pCRSRes.ReservationText3;
                pPMSRes.ChannelID = pCRSRes.ChannelID;
                pPMSRes.FromVenueID = pCRSRes.FromVenueID;
                pPMSRes.FromOwnWebsite = pCRSRes.FromOwnWebsite;
                pPMSRes.PricePerDaySingle = pCRSRes.PricePerDaySingle;
                pPMSRes.PricePerDaySharing = pCRSRes.PricePerDaySharing;
                pPMSRes.PricePerDayExtraAdult = pCRSRes.PricePerDayExtraAdult;
                pPMSRes.PricePerDayChild1 = pCRSRes.PricePerDayChild1;
                pPMSRes.PricePerDayChild2 = pCRSRes.PricePerDayChild2;
                pPMSRes.PricePerDayChild3 = pCRSRes.PricePerDayChild3;
                pPMSRes.PricePerDayUnit = pCRSRes.PricePerDayUnit;
                pPMSRes.NoChargeSingleAdult = pCRSRes.NoChargeSingleAdult;
                pPMSRes.NoChargeSharingAdult = pCRSRes.NoChargeSharingAdult;
                pPMSRes.NoChargeExtraAdult = pCRSRes.NoChargeExtraAdult;
                pPMSRes.NoChargeUnitPrice = pCRSRes.NoChargeUnitPrice;
                pPMSRes.NoChargeChild1 = pCRSRes.NoChargeChild1;
                pPMSRes.NoChargeChild2 = pCRSRes.NoChargeChild2;
                pPMSRes.NoChargeChild3 = pCRSRes.NoChargeChild3;
                pPMSRes.AccommodationTotal = pCRSRes.AccommodationTotal;
                pPMSRes.OnlineCommissionPerc = pCRSRes.CommissionPerc;
                pPMSRes.OnlineCommissionAmount = pCRSRes.CommissionAmount;
                pPMSRes.OnlineCommissionDeducted = pCRSRes.CommissionDeducted;
                pPMSRes.OnlineDepositTotal = pCRSRes.DepositTotal;
                pPMSRes.InternationalGroundHandler = pCRSRes.InternationalGroundHandler;
                pPMSRes.LocalGroundHandler = pCRSRes.LocalGroundHandler;
                pPMSRes.IsActive = pCRSRes.IsActive;
                pPMSRes.NoShow = pCRSRes.NoShow;
                pPMSRes.NoMove = pCRSRes.NoMove;
                pPMSRes.CRS_MustCancelBooking = pCRSRes.CRS_MustBeCanceled;

                // Cancel reason and date are only taken from an inactive CRS reservation; an
                // active one keeps the PMS values.
                if (!pCRSRes.IsActive)
                {
                    pPMSRes.CancelReason = pCRSRes.CancelReason;
                    pPMSRes.CancelDate = pCRSRes.CancelAmendedDate;
                }

                pPMSRes.IsAutoCancel = pCRSRes.IsAutoCancel;
                // IsAutoCancel is always copied, but the date only when the CRS sends one later
                // than DateTime.MinValue.
                if (pCRSRes.AutoCancelDate > DateTime.MinValue)
                    pPMSRes.AutoCancelDate = pCRSRes.AutoCancelDate;

                pPMSRes.SurveyManualControl = pCRSRes.SurveyManualControl;
                pPMSRes.SurveyUploaded = pCRSRes.SurveyUploaded;
                pPMSRes.HasVirtualCardPayment = pCRSRes.HasVirtualCardPayment;
                pPMSRes.VirtualCC = pCRSRes.VirtualCC;
                pPMSRes.VCCCardNumber = pCRSRes.VCCCardNumber;
                pPMSRes.VCCSeriesCode = pCRSRes.VCCSeriesCode;
                pPMSRes.CCSeriesCode = pCRSRes.CCSeriesCode;
                pPMSRes.VCCExpireDate = pCRSRes.VCCExpireDate;
                pPMSRes.VCCChargeStartDate = pCRSRes.VCCChargeStartDate;
                pPMSRes.VCCChargeEndDate = pCRSRes.VCCChargeEndDate;
                pPMSRes.VCCMaxAmount = pCRSRes.VCCMaxAmount;
                pPMSRes.VCCChargedAmount = pCRSRes.VCCChargedAmount;
                pPMSRes.CardType = pCRSRes.CardType;

                // Only a new reservation gets the venue's interface user and the CRS creator, so
                // existing reservations keep theirs.
                if (isNew)
                {
                    pPMSRes.UserID = pActiveVenue.InterfaceUserID;
                    pPMSRes.CreatedBy = pCRSRes.CreatedBy;
                }

                // Booked by and pay by accounts, found by name or created; eRes (channel 12) sends the company registration number
                bool applyCompanyRegNumber = pCRSRes.ChannelID == 12;

                // -2 stops the mapping with false; the fields assigned above stay on pPMSRes. -1
                // means no booked-by name was sent.
                pPMSRes.OtherAccID = await getCRSAccountID(pCRSRes, pCRSRes.BookedByName, applyCompanyRegNumber, pActiveVenue);
                if (pPMSRes.OtherAccID == -2) return false;

                pPMSRes.AgentID = await getCRSAccountID(pCRSRes, pCRSRes.PayByName, applyCompanyRegNumber, pActiveVenue);
                if (pPMSRes.AgentID == -2) return false;

                // Reset on every download; a contact is only looked up when there is a booked-by
                // account and a contact person name.
                pPMSRes.BookedByContactID = -1;
                if (pPMSRes.OtherAccID > 0 && !string.IsNullOrWhiteSpace(pCRSRes.BookedByContactPerson))
                {
                    var bookedBy = await GarletorAccount.GetAccountContact(pPMSRes.OtherAccID, pCRSRes.BookedByContactPerson);
                    pPMSRes.BookedByContactID = bookedBy.ContactID;
                }

                // Searched by name within the international tour operator account type; -1 when no
                // account is found.
                var intTourOperator = findAccountByName(pCRSRes.InternationalGroundHandler, (int)AccountTypeConsts.IntTourOperator);
                pPMSRes.IntTourOperatorID = intTourOperator.mAccountID > 0 ? intTourOperator.mAccountID : -1;

                // Rate: the PMS rate mapped to the channel rate, else the one the CRS sends
                if (pRateNameID > 0)
                    pPMSRes.RateNameID = pRateNameID;
                else if (pCRSRes.RateNameID > 0)
                    pPMSRes.RateNameID = pCRSRes.RateNameID;

                // For a custom rate the stored one is loaded when the reservation has one, else a
                // new one is made; handleCustomRate fills it from the CRS values before it is
                // saved.
                if (pPMSRes.RateNameID == (int)mGuestRateConst.Custom)
                {
                    SdhCustomRateModel customRate = pPMSRes.CustomRateID > 0 ? await SdhCustomRate.Load(pPMSRes.CustomRateID) : new SdhCustomRateModel();

                    handleCustomRate(ref pCRSRes, ref pPMSRes, ref customRate);

                    customRate = await SdhCustomRate.Save(customRate);
                    // A custom rate that does not save fails the mapping, logged with the CRS
                    // folio.
                    if (!customRate.Saved)
                    {
                        writeLog("Could not save custom rate for Reservation - (" + pCRSRes.Row_ReservationID + ")", null);
                        return false;
                    }

                    // Keeping the saved ID means the next download loads and updates this custom
                    // rate instead of starting a new one.
                    pPMSRes.CustomRateID = customRate.CustomRateID;
                }

                // Without a market code the PMS reason ID keeps its value.
                if (!string.IsNullOrEmpty(pCRSRes.BookingComMarketCode))
                    pPMSRes.ResReasonID = await getResReasonID(pCRSRes.BookingComMarketCode);

                // The commission goes to the booked-by account's rate, which is -1 when no
                // booked-by name was sent.
                if (pCRSRes.CommissionPerc > 0)
                    await addCommToRate(pPMSRes.OtherAccID, pCRSRes.CommissionPerc, pPMSRes.RateNameID, pCRSRes.CommissionDeducted);

                return true;
            }
            catch (Exception Ex)
            {
                // Logged with an empty message and the exception; false lets the download be tried
                // again.
                writeLog("", Ex);
                return false;
            }
        }

        /// <summary>
        /// The PMS account of a booked by / pay by name sent by the CRS: the account of that name (its details updated from the
        /// CRS account infos), else a new account. -1 when no name is sent, -2 when a new account could not be saved.
        /// </summary>
        private static async Task<int> getCRSAccountID(OnlineReservationModel pCRSRes, string pAccountName, bool pApplyCompanyRegNumber, SdlVenueInfoModel pActiveVenue)
        {
            // An empty or whitespace name gives -1 without touching any account.
            if (string.IsNullOrWhiteSpace(pAccountName)) return -1;

            // Looked up by name without an account type, unlike the tour operator lookup.
            var account = findAccountByName(pAccountName);

            if (account.mAccountID <= 0)
            {
                // A new account is a portal channel account when the CRS reservation has a
                // channel, else a company account, with the trimmed name as both name and company
                // name.
                var newAccount = new SdlAccountModel()
                {
                    Name = pAccountName.Trim(),
                    CompanyName = pAccountName.Trim(),
                    AccountTypeID = pCRSRes.ChannelID > 0 ? (int)AccountTypeConsts.Portal_Channel : (int)AccountTypeConsts.Company,
                    VenueID = pActiveVenue.VenueID,
                    IsActive = true
                };

                // Phone and email are only set when this name equals the booked-by name, so a
                // pay-by name equal to it gets them too.
                if (pAccountName == pCRSRes.BookedByName)
                {
                    newAccount.TelNo = pCRSRes.BookedByTell ?? string.Empty;
                    newAccount.EmailAddress = pCRSRes.BookedByEmail ?? string.Empty;
                }

                newAccount = await GarletorAccount.Save(newAccount, pActiveVenue.InterfaceUserID);
                // -2 tells assignValues the download must fail.
                if (!newAccount.Saved) return -2;

                account = new AccountsStruct()
                {
                    mAccountID = newAccount.AccountID,
                    mAccountTypeID = newAccount.AccountTypeID,
                    mName = newAccount.Name,
                    mTaxed = newAccount.Taxed,
                    mIsActive = true,
                    mIsDebtor = newAccount.IsDebtor
                };

                // The new account is added to the cached account list.
                SdlCache.Accounts.Add(account);
            }

            // Runs for both a found and a new account, with the CRS account infos and the company
            // registration flag.
            await reuseChannelAccount(account, pCRSRes.AccountInfos, pAccountName, true, pApplyCompanyRegNumber, pActiveVenue.InterfaceUserID);

            return account.mAccountID;
        }
    }
}
