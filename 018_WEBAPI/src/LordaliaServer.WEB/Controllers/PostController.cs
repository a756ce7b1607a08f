using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using BelraBex;
using WEBAPI.Attributes;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
// using Storage.Domain.Accounting; (no such namespace: nothing of it is used)
using ChannelManagement.Channels;
using ModelReport = Infrastructure.Common.Models.SdlReportModels;
using Logging;
using Infrastructure.Common.Constants;
using Infrastructure.Common;
// using Storage.Domain.Venues; (no such namespace: nothing of it is used)
// using Storage.Domain.Products; (no such namespace: nothing of it is used)

namespace WEBAPI.Controllers
{
    public partial class PostController : Controller
    {
        #region Load External Data
        // These API routes act as a Load External Data route. In the back end, there is a series of async tasks used to speed up server retrieval of external models
        [HttpPost("LoadReservationDetailsFormData")]
        public async Task<ReservationDetailsFormData> LoadReservationDetailsFormData(ReservationDetailsFormParamaters pParams, int pActiveUserID)
        {
            ReservationDetailsFormData resFormData = new();
            resFormData.IsHeld = false;

            // Get Reservation
            SdhReservationModel reservation = new();
            if (pParams.ReservationID <= 0)
            {
                DateTime pDate = pParams.Date;
                int pProductID = pParams.ProductID;
                int pProductTypeID = pParams.ProductTypeID;
                
                // Get sensible arrival times
                reservation = await SdhReservation.Load(
                    -1);
                reservation.DateArrival = pParams.Date;
                reservation.DateDeparture = pParams.Date.AddDays(1);
                reservation.ProductID = pParams.ProductID;
                reservation.UserID = pActiveUserID; // This will be overridden by active user in the save method

                if (pParams.Is24Hour == false)
                {
                    reservation.DateDeparture = reservation.DateArrival;
                    reservation.StartTime = pParams.StartTime;
                    reservation.EndTime = pParams.EndTime;
                    reservation.Is24Hours = false;
                }
                

                // Get Sensible Adult base
                short maxPax = (short)SdhProductType.GetMaxPax(SdhProduct.GetProductTypeID(reservation.ProductID));
                reservation.Adults = maxPax > 2 ? (short)2 : maxPax;

            }
            else
            {
                reservation = await SdhReservation.Load(pParams.ReservationID);
                // Open Reservation Checking (The FF only opens on saving. This is completely backend based, it will independently decide when to open a reservation
                int SDHUserID = await SdlOpenReservations.GetUserID(reservation.ReservationID, reservation.GroupReservationFolio, pActiveUserID);
                resFormData.UserHoldingID = SDHUserID;

                if(resFormData.UserHoldingID > 0)
                {
                    resFormData.UserHoldingName = SdlUser.GetUserFirstLastName(resFormData.UserHoldingID);
                }
                else
                {
                    bool didHold = await SdlOpenReservations.ReservationExist(reservation, SDHUserID, false, pActiveUserID);
                    resFormData.IsHeld = didHold;
                }
            }

            #region Sub Function Tasks - Threads - Parallel Processing

            // The goal of this is to reduce form loading time. Note that creationg async tasks and running them is a small time overhead, and hence only very large tasks make sense here (Querytimes & any method that uses the db). Small functions just use functions without tasks.

            // Generally speaking. Unless it's explicitly important that something should be done before the next step etc, the code below should be what we want
            List<Task> tasksList = new(16);

            // 1) Make tasks out of simple actions that we need.
            // For something to work here, we need to essentiall have 4 sections.
            /*
            1) var myTask = Task.Run(() =>
            {
                return SYNCHRONOUSMETHOD; // > Example: return MakeCallToDb() .. The return value I believe should be the PROCESS only, where returns are somehow handled down the line as this is a time when "return" refers to something else.

                // Alternatively, you can make these void; I added all void tasks added last to this part of the code. In this case, WhenAll and Result.ConfigureAwait extensions don't work like they should, so instead you can call WaitForAll & MyTask.Wait()
            });

            2) myTasklist.Add(myTask);

            3) await Task.WhenAll(tasksList);
            
            4) Get results 
                OutputVar = myTask.Result;
             */
            // 2) In case you aren't making async calls or don't need to process them in parallel, make them sync, you shouldn't need for anything to docka as a normal method will suffice.
            // 3) Once you are in the point 4, it's assumed that all the task's are completed. As such, you can just use the variables without any requirement for "await" in a hurry
        
            // Make External Data Load Tasks
            tasksList.Add(Task.Run(() =>
            {
                resFormData.IntTourOperators = new List<AccountsStruct>();
                resFormData.IntTourOperators.Add(new AccountsStruct()
                {
                    mAccountID = -1,
                    mAccountTypeID = -1,
                    mName = "<Unspecified>",
                    mTaxed = false,
                    mIsActive = false,
                    mDepositPerc = 0,
                    mBlockPos = false,
                    mExcludeGratuities = false,
                    mIsDebtor = false
                });

                foreach (AccountsStruct R in SdlCache.Accounts)
                {
                    if (R.mAccountTypeID == 10)
                    {
                        resFormData.IntTourOperators.Add(R);
                    }
                }
            }));
            tasksList.Add(Task.Run(() =>
            {
                resFormData.ActiveReservationText1Items = SdlCache.MarketCategories.Where(R => R.IsActive).ToList();
            }));
            tasksList.Add(Task.Run(() =>
           {
               resFormData.ActiveReservationText3Items = SdlCache.ReservationText3s.Where(R => R.IsActive).ToList();
           }));
            tasksList.Add(Task.Run(() =>
            {
                resFormData.RoomStatus = SdhProductStatus.LoadRoomStatus(reservation.ProductID);
            }));
            tasksList.Add(Task.Run(() =>
            {
                resFormData.CreatedByUserName = SdlUser.GetUserFirstLastName(reservation.UserID);
            }));
            tasksList.Add(Task.Run(() =>
            {
                resFormData.Refferals = SdlCache.Referals.ToList();
            }));

            tasksList.Add(Task.Run(() =>
            {
                resFormData.LookupTitles = SdlCache.LuLookupTitles.List;
            }));

            tasksList.Add(Task.Run(() =>
            {
                resFormData.ReservationReasons = SdlCache.ReservationReasons.ToList();
            }));

            tasksList.Add(Task.Run(() =>
            {
                // packed contacts. Note: Here FF's do not use(e) unpacked; all other front end interactions use unpaced e.g. frontEndReservation.ResContacts[0].Firstname
                resFormData.PackedGuests = new List<ResGuestDetails>();
                for (int i = 0; i < reservation.Contacts.Count; i++)
                {
                    resFormData.PackedGuests.Add(new ResGuestDetails()
                    {
                        ContactID = reservation.Contacts[i].ContactID,
                        IsMainAccount = (reservation.Contacts[i].ContactID == reservation.ContactID) ? true : false,
                        HaveAccount = (reservation.Contacts[i].ContactID == reservation.ContactID) || reservation.Contacts[i].HaveAccount,
                        Title = SdlCache.LuLookupTitles.List.FirstOrDefault(T => T.ID == reservation.Contacts[i].TitleID),
                        Firstname = reservation.Contacts[i].Firstname,
                        Lastname = reservation.Contacts[i].Lastname,
                        EmailAddress = reservation.Contacts[i].EmailAddress,
                        TelNumberCell = reservation.Contacts[i].TelNumberCell,
                        TelNumberHome = reservation.Contacts[i].TelNumberHome,
                        ContactReservationCount = reservation.Contacts[i].ContactReservationCount,
                        RedFlag = reservation.Contacts[i].RedFlag,
                        Country = SdlCache.Countries.FirstOrDefault(C => C.ID == reservation.Contacts[i].CountryID),
                        ContactText1 = SdlCache.ContactText1s.FirstOrDefault(CT1 => CT1.ContactText1ID == reservation.Contacts[i].ContactText1ID),
                        ContactText2 = SdlCache.ContactText2s.FirstOrDefault(CT2 => CT2.ContactText2ID == reservation.Contacts[i].ContactText2ID),
                        Consent = reservation.Contacts[i].GuestConsent
                    });
                }
            }));
            #endregion

            // Notes count & file attachements count & Amend the remarks & GetSpecialButtonText
            tasksList.Add(Task.Run(async () =>
            {
                if (reservation.ReservationID > 0)
                {
                    int notesCount = await SdlNote.CountNotes(pActiveUserID, false, false, Infrastructure.Common.Enums.NoteEntity.NotSet, reservation.ReservationID, null);
                    resFormData.NotesCount = notesCount;
                }
                else
                {
                    resFormData.NotesCount = 0;
                }
            }));

            tasksList.Add(Task.Run(async () =>
            {
                if (reservation.ReservationID > 0)
                {
                    // Note Storage.Domain.Documents.FileAttachments does not have a function for this, but its not super relvant as this will be removed.
                    int fileAttachmentCount = await DBUtils.CountRows("SdFileAttachments", " WHERE ReservationID = " + reservation.ReservationID); ;
                    // FF ^ requested count for "attachements(s)"
                    resFormData.AttachmentCount = fileAttachmentCount;
                }
                else
                {
                    resFormData.AttachmentCount = 0;
                }
            }));
            tasksList.Add(Task.Run(() =>
            {
                // Amend the frontend remarks with the comment for if they were attached to the guest (Not for bakcend, and just a useful display text; User's can enter guest comments per guest too as a way to append details to remarks without having to put )
                if (reservation.Contacts != null && reservation.Contacts.Count > 0)
                {
                    for (int i = 0; i < reservation.Contacts.Count; i++)
                    {
                        if (reservation.Contacts[i].Comment.Trim().Length > 0)
                        {
                            string GuestDetails = reservation.Contacts[i].Firstname + " " + reservation.Contacts[i].Lastname;
                            if (!reservation.Remarks.Contains(GuestDetails))
                            {
                                reservation.Remarks = reservation.Remarks + "\r\n" + GuestDetails + " " + reservation.Contacts[i].Comment;
                            }
                        }
                    }
                }
            }));
            tasksList.Add(Task.Run(async () =>
            {
                if (reservation.OtherAccID > 0)
                {
                    string specialBtnText = await GarletorAccount.GetSpecialText(reservation.OtherAccID);
                    resFormData.SpecialButtonText = specialBtnText;
                }
                else
                {
                    resFormData.SpecialButtonText = "";
                }
            }));

            tasksList.Add(Task.Run(async () =>
            {
                AllocationAccountStruct allocAccount = await Allocation.GetAllocationAccount(reservation.ProductID, reservation.DateArrival);
                resFormData.AllocAccount = allocAccount;
            }));

            tasksList.Add(Task.Run(() =>
            {
                resFormData.ContactText1s = SdlCache.ContactText1s.Where(R => R.IsActive).ToList();
            }));

            tasksList.Add(Task.Run(() =>
            {
                resFormData.ContactText2s = SdlCache.ContactText2s.Where(R => R.IsActive).ToList();
            }));

            await Task.WhenAll(tasksList);

            resFormData.backEndReservation = reservation;

            return resFormData;
        }

        [HttpPost("LoadAddPaymentFormData")]
        public async Task<AddPaymentFormData> LoadAddPaymentFormData(AddPaymentFormParams pParams)
        {
            AddPaymentFormData formData = new AddPaymentFormData();

            // Get the main reservation
            SdhReservationModel res = await SdhReservation.Load(pParams.ReservationID);
            formData.BackEndReservation = res;

            // fill the rest of the data using parallel tasks
            List<Task> tasks = new List<Task>(5);

            tasks.Add(Task.Run(() => {
                formData.IncomeTran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.TransactionTypes.NotYetSet);
            }));

            tasks.Add(Task.Run(() => {
                formData.PaymentTypes = SdlCache.PaymentTypes;
            }));

            tasks.Add(Task.Run(async () => {
                formData.ForexDate = await SdlVenueInfo.GetForexDate();
            }));

            tasks.Add(Task.Run(() => {
                formData.PaymentDevices = SdlCache.PaymentDevices;
            }));

            tasks.Add(Task.Run(() => {
                formData.Currencies = SdlCache.Currencies;
            }));

            await Task.WhenAll(tasks);
            return formData;
        }
        #endregion

        [HttpPost("ProcessCards")]
        public bool ProcessCards(List<int> pVenueIDs)
        {
            if (!SdlCache.ListIsNullOrEmpty(pVenueIDs))
            {
                foreach(int VenueID in pVenueIDs)
                {
                    SdhTransaction.ProcessCards(true);
                }
            }

            return true;
        }

        [HttpPost("RestoreConference")]
        public async Task<string> RestoreConference(int pConfID, int pActiveUserID)
        {
            string result = await SdhReservation.RestoreConference(pConfID, pActiveUserID);
            return result;
        }

        [HttpPost("SetProductsOwner")]
        public async Task<bool> SetProductsOwner(int pOwner, int pActiveUserID, List<int> pProductIDs)
        {
            bool result = await SdhProduct.SetProductsOwner(pProductIDs, pOwner, pActiveUserID);
            return result;
        }

        [HttpPost("UpdateProductAdminContacts")]
        public async Task<bool> UpdateProductAdminContacts(List<SdhProductModel.ProductAdminContactUpdateInput> pProducts)
        {
            bool result = await SdhProduct.UpdateProductAdminContacts(pProducts);
            return result;
        }

        [HttpPost("SaveVenueThemeBackgroundImage")]
        public async Task<VenueThemeBackgroundImageStruct> SaveVenueThemeBackgroundImage(VenueThemeBackgroundImageStruct pImage)
        {
            SdlVenueInfoModel venue = SdlCache.ActiveVenue!;

            if (venue == null)
                throw new Exception("Expected active venue.");

            if (venue.ThemeBackgroundImageID > 0)
                await SdlImage.Delete((int)venue.ThemeBackgroundImageID);

            SdlImageModel image = new()
            {
                ImageID = pImage.ImageID,
                Image = Convert.FromBase64String(pImage.Base64String)
            };
            SdlImageModel savedImage = await SdlImage.Save(image);

            SdlVenueInfoModel dbVenue = await SdlVenueInfo.Load(venue.VenueID);
            dbVenue.ThemeBackgroundImageID = savedImage.ImageID;
            await SdlVenueInfo.Save(dbVenue);
            venue.ThemeBackgroundImageID = savedImage.ImageID;

            return new VenueThemeBackgroundImageStruct()
            {
                ImageID = savedImage.ImageID,
                Base64String = Convert.ToBase64String(savedImage.Image)
            };
        }

        [HttpPost("AddICalendarFeed")]
        public async Task<ICalendarFeedDtoStruct> AddICalendarFeed([FromBody] ICalendarFeedDtoStruct pICalendarFeed)
        {
            ICalendarFeedDtoStruct result = await ICalendar.AddFeed(pICalendarFeed);
            return result;
        }

        [HttpPost("UpdateICalendarFeed")]
        public async Task<ICalendarFeedDtoStruct> UpdateICalendarFeed([FromBody] ICalendarFeedDtoStruct pICalendarFeed)
        {
            ICalendarFeedDtoStruct result = await ICalendar.UpdateFeed(pICalendarFeed);
            return result;
        }

        [HttpPost("UpdateRoomICalendarExportFeature")]
        public async Task<ICalenderRoomDtoStruct> UpdateRoomICalendarExportFeature(ICalendarRoomExportICalendarDto pDto)
        {
            var updatedProduct = await ICalendar.UpdateRoomICalendarExportFeature(pDto.ProductID, pDto.IsActive);
            return updatedProduct;
        }

        [HttpPost("SaveGroupPreCheckInGuest")]
        public async Task<IActionResult> SaveGroupPreCheckInGuest([FromBody]GroupPreCheckInContactUpdateDto pDto)
        {
            try
            {
                var results = await SelfService.SaveGroupPreCheckInGuestAsync(pDto);
                return Ok(results);
            }
            catch (InvalidOperationException ex)
            {
                return Ok(new ResponseStruct()
                {
                    Result = false,
                    MessageText = ex.Message
                });
            }
        }

        [HttpPost("SendGroupPreCheckInLinks")]
        public async Task<List<GroupPreCheckInSendStatusDto>> SendGroupPreCheckInLinks(List<GroupPreCheckInSendDto> pDtos)
        {
            var results = await SelfService.SendGroupCheckInLinks(pDtos);
            return results;
        }

        [HttpPost("CheckProductsESDInfo")]
        public string CheckProductsESDInfo(List<int> pProductIDs)
        {
            string ret = SdhProduct.CheckProductsESDInfo(pProductIDs);
            return ret;
        }

        [HttpPost("GetICalendarFeedsByReservationIDs")]
        public async Task<List<ICalendarFeedToReservationMapping>> GetICalendarFeedsByReservationIDs(List<int> pReservationIDs)
        {
            var feedToResIDMapping = await ICalendar.GetICalendarFeedsByReservationIDs(pReservationIDs);
            return feedToResIDMapping;
        }

        [HttpPost("IsSuperUserPassword")]
        public async Task<bool> IsSuperUserPassword([FromBody] string pPassword)
        {
            var lordaliaPassword = await BelraBex.Utils.GetLordaliaPassword(SdlCache.ActiveVenue.VenueID);
            return !string.IsNullOrEmpty(lordaliaPassword) && lordaliaPassword.Equals(pPassword);
        }   

        [HttpPost("UpdateRecipesCostPrices")]
        public async Task UpdateRecipesCostPrices(List<int> pVenueIDs)
        {
            if (!SdlCache.ListIsNullOrEmpty(pVenueIDs))
            {
                foreach(int R in pVenueIDs)
                {
                    await Recipes.UpdateRecipesCostPrices(-1);
                }
            }
        }

        [HttpPost("GOSUpdateLastOpened")]
        public async Task<bool> GOSUpdateLastOpened(int pReservationID, int pContactID)
        {
            bool result = await GuestOnlineAccount.UpdateLastOpened(pReservationID, pContactID);
            return result;
        }

        [HttpPost("SyncLightSpeedTabletPOS")]
        public async Task SyncLightSpeedTabletPOS(List<int> pVenueIDs)
        {
            if (!SdlCache.ListIsNullOrEmpty(pVenueIDs))
            {
                foreach(int R in pVenueIDs)
                {
                    LightSpeedTabletPOS LightSpeedTabletPOS = new LightSpeedTabletPOS();
                    await LightSpeedTabletPOS.LightSpeedTabletPOSSync();
                }
            }
        }

        [HttpPost("UpdateTransactionsForMalawiESDTax")]
        public async Task<TypedResponseStruct<List<SdhTransactionModel>>> UpdateTransactionsForMalawiESDTax(List<SdhTransactionModel> pTransactions, bool pIsRelief, bool pIsExport, int pActiveUserID)
        {
            try
            {
                var updatedTransactions = await BelraBex.ESD.Malawi.MalawiESD.UpdateTransactionsForInvoiceType(pTransactions, pIsRelief, pIsExport, pActiveUserID);
                return new TypedResponseStruct<List<SdhTransactionModel>>
                {
                    Result = true,
                    Data = updatedTransactions
                };
            }
            catch (Exception ex)
            {
                return new TypedResponseStruct<List<SdhTransactionModel>>
                {
                    Result = false,
                    Message = ex.Message
                };
            }
        }

        [HttpPost("UpdatePOSTransactionsForMalawiESDTax")]
        public async Task<POSResponseStruct> UpdatePOSTransactionsForMalawiESDTax(List<SdhTransactionModel> pTransactions, bool pIsRelief, bool pIsExport, int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.UpdatePOSTransactionsForMalawiESDTax(pTransactions, pIsRelief, pIsExport, pActiveUserID);
        }
    }
}
