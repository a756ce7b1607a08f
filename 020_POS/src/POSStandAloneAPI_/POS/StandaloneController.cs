/*
 * Exposes the point-of-sale back end over HTTP. Each action binds its inputs from the query string
 * or the JSON body and hands them to a static method on a BelraBex controller or helper, and that
 * method's result becomes the response. The class holds no fields, so requests share no state
 * here; any ordering, locking or persistence lives in the called code. A few actions add logic of
 * their own: the version lookup, the blank-password guard, the optional payment lock, the
 * printer-queue wrapping and the remote-reservation postings that assemble a request struct. Reads
 * mostly use GET with query values, while many writes use POST with a body.
 */
using Microsoft.AspNetCore.Mvc;
using Logging;
using Infrastructure.Common.Enums;
using System;
using static BelraBex.Point_Of_Sale.Controllers.Sync_Controllers.SyncUp;
using System.Reflection;
using Infrastructure.Common.Structs;

namespace POSStandaloneAPI.Controllers
{
    /// <summary>
    /// Every action route below starts with "~/", which ASP.NET Core treats as absolute, so this
    /// "/" template is not prefixed to them and each URL is exactly the path written on its action.
    /// [ApiController] requires attribute routing and answers with a 400 when model state is
    /// invalid, before the action runs. It infers body binding for complex parameters that carry no
    /// source attribute and query binding for simple ones. An int or bool missing from the query
    /// binds as 0 or false without an error, but a value that cannot be parsed, such as
    /// pPosTabID=abc, triggers the 400.
    /// </summary>
    [Route("/")]
    [ApiController]
    public class StandaloneController : Controller
    {

        #region Sync

        /// <summary>
        /// Passes a fixed -1 as the second argument to SyncTableData, alongside the caller's API
        /// value, and reports that call's bool unchanged.
        /// </summary>
        [Route("~/POSApp/SyncTableStandaloneData")]
        [HttpGet]
        public async Task<bool> SyncTableStandaloneData(string pLordaliaAPI)
        {
            // SyncUpLocal is named without its outer class because of the static import of SyncUp
            // at the top of the file.
            bool a = await SyncUpLocal.SyncTableData(pLordaliaAPI, -1);

            return a;
        }

        /// <summary>
        /// Awaits SyncTimerData and then answers true regardless of what the sync produced; a
        /// failure reaches the caller only as an uncaught exception, never as false.
        /// </summary>
        [Route("~/POSApp/SyncTimerStandaloneData")]
        [HttpGet]
        public async Task<bool> SyncTimerStandaloneData(string pLordaliaAPI)
        {
            await SyncUpLocal.SyncTimerData(pLordaliaAPI);

            // The true here only means SyncTimerData finished without throwing.
            return true;
        }

        /// <summary>
        /// Same pattern as the timer sync: it awaits SyncCashupsTimerData and answers true once it
        /// finishes, leaving exceptions to propagate to the pipeline.
        /// </summary>
        [Route("~/POSApp/SyncCashupsStandaloneData")]
        [HttpGet]
        public async Task<bool> SyncCashupsStandaloneData(string pLordaliaAPI)
        {
            await SyncUpLocal.SyncCashupsTimerData(pLordaliaAPI);

            return true;
        }

        /// <summary>
        /// SyncDownLocal is reached by its full namespace path because only SyncUp is imported
        /// statically; its bool is returned as is.
        /// </summary>
        [Route("~/POSApp/SyncDownStandaloneData")]
        [HttpGet]
        public async Task<bool> SyncDownStandaloneData(string pLordaliaAPI)
        {
            bool a = await BelraBex.Point_Of_Sale.Controllers.Sync_Controllers.SyncDown.SyncDownLocal.SyncData(pLordaliaAPI);

            return a;
        }

        /// <summary>
        /// Takes no parameters and sits under the /utils prefix rather than /POSApp; it returns the
        /// bool from BelraBex.SyncSHD.Sync directly.
        /// </summary>
        [Route("~/utils/SyncSHD")]
        [HttpGet]
        public async Task<bool> SyncSHD()
        {
            bool a = await BelraBex.SyncSHD.Sync();

            return a;
        }

        #endregion Sync

        /// <summary>
        /// Builds a VersionStruct from the version of the assembly that contains this controller,
        /// not the calling client's. Each of the four components of that Version is copied into the
        /// field of the same position, Major to _Major through Revision to _Revision.
        /// </summary>
        [Route("~/POSApp/GetPOSServerVersion")]
        [HttpGet]
        public Infrastructure.Common.Structs.VersionStruct GetPOSServerVersion()
        {
            try
            {
                VersionStruct x = new VersionStruct();
                // GetExecutingAssembly returns the assembly whose code is running here, so the
                // reported numbers follow this API's own build.
                Version a = Assembly.GetExecutingAssembly().GetName().Version;

                x._Major = a.Major;
                x._Minor = a.Minor;
                x._Build = a.Build;
                x._Revision = a.Revision;
                return x;
            }
            catch (Exception ex)
            {
                // The failure is logged with -1 as the first argument and then rethrown with a
                // bare throw. This keeps the original stack trace and still lets the error reach
                // the caller instead of returning a half-filled struct.
                CustomLogger.CreateLog(-1, LordaliaLogType.UnExpectedError, ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Synchronous pass-through: the authorisation check runs on the request thread and its
        /// bool is returned directly.
        /// </summary>
        [Route("~/POSApp/IsVenueAuthorised")]
        [HttpGet]
        public bool IsVenueAuthorised()
        {
            return BelraBex.Point_Of_Sale.Controllers.AuthController.IsVenueAuthorised();
        }
        
        /// <summary>
        /// Credentials arrive as query values on a GET. pVenueID binds from the query and arrives
        /// as 0 when absent.
        /// </summary>
        [Route("~/POSApp/StandaloneAuth")]
        [HttpGet]
        public async Task<BelraBex.Point_Of_Sale.Models.POSLoginSessionModel> Login(int pVenueID,string pPassword)
        {
            // A null or empty password short-circuits: the caller gets a freshly constructed
            // POSLoginSessionModel and GetStandaloneLogin is never called, so blank input never
            // reaches the login lookup.
            if (string.IsNullOrEmpty(pPassword))
            { return new BelraBex.Point_Of_Sale.Models.POSLoginSessionModel(); }

            return await BelraBex.Point_Of_Sale.Controllers.AuthController.GetStandaloneLogin(pVenueID, pPassword);
            
        }

        /// <summary>
        /// pAppEnumID is a plain int here; the mapping from that number to an application is left
        /// to AuthController.MayExecuteApp.
        /// </summary>
        [Route("~/POSApp/MayExecuteApp")]
        [HttpGet]
        public async Task<bool> MayExecuteApp(int pAppEnumID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.AuthController.MayExecuteApp(pAppEnumID);
        }

        /// <summary>
        /// Only the Success flag of the DBScripts response reaches the client; any other members of
        /// that Response object are dropped at this point.
        /// </summary>
        [Route("~/POSApp/UpdateStandaloneDBScripts")]
        [HttpGet]
        public async Task<bool> UpdateStandaloneDBScripts(int pVenueID)
        {
            BelraBex.DBScripts.Response objStatus = await BelraBex.DBScripts.UpdateDBScripts(pVenueID);

            return objStatus.Success;
        }

        /// <summary>
        /// pVenueID is forwarded unchanged, and the bool from VenueController becomes the response
        /// body.
        /// </summary>
        [Route("~/POSApp/UpdateStandaloneIsHybrid")]
        [HttpGet]
        public async Task<bool> UpdateStandaloneIsHybrid(int pVenueID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.VenueController.UpdateStandaloneIsHybrid(pVenueID);
        }

        /// <summary>
        /// Sits at the site root (/GetAccountName) rather than under /POSApp and reads the name
        /// through GarletorAccount.GetName. The GetPOSAccountName action further down uses
        /// AccountsController instead.
        /// </summary>
        [Route("~/GetAccountName")]
        [HttpGet]
        public async Task<string> GetAccountName(int pAccountID)
        {
            return await BelraBex.GarletorAccount.GetName(pAccountID);
        }

        /// <summary>
        /// pActiveOnly binds from the query as true or false; when omitted it is false and is
        /// passed on that way.
        /// </summary>
        [Route("~/POSApp/GetUsers")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Models.SdlUserModel> GetUsers(bool pActiveOnly)
        {
            return BelraBex.Point_Of_Sale.Controllers.UsersController.LoadAll(pActiveOnly);
        }

        /// <summary>
        /// Another /utils route; the user model comes synchronously from UsersController.GetUser
        /// for the given pUserID.
        /// </summary>
        [Route("~/utils/GetUser")]
        [HttpGet]
        public Infrastructure.Common.Models.SdlUserModel GetUser(int pUserID)
        {
            return BelraBex.Point_Of_Sale.Controllers.UsersController.GetUser(pUserID);
        }

        /// <summary>
        /// pType is an enum bound from the query, which ASP.NET Core accepts either as a member
        /// name or as a defined member's numeric value. Input that matches neither fails binding
        /// and produces a 400 from [ApiController].
        /// </summary>
        [Route("~/POSApp/GetTables")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdhPosTabModel>> GetTables(int pActiveUserID, Infrastructure.Common.Enums.PosTableType pType)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.LoadAll(pActiveUserID, pType);
        }

        /// <summary>
        /// No parameters: open tables are requested for all users, with no filter by the caller's
        /// identity at this layer.
        /// </summary>
        [Route("~/POSApp/LoadOpenTablesForAllUsers")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdhPosTabModel>> LoadOpenTablesForAllUsers()
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.LoadOpenTablesForAllUsers();
        }

        /// <summary>
        /// Returns the ESD device ID as a plain int, taken synchronously from VenueController.
        /// </summary>
        [Route("~/POSApp/GetESDDeviceID")]
        [HttpGet]
        public int GetESDDeviceID()
        {
            return BelraBex.Point_Of_Sale.Controllers.VenueController.GetESDDeviceID();
        }

        /// <summary>
        /// A write exposed as GET: the new name, the tab ID and the acting user all travel in the
        /// query string. The table name should therefore be URL-encoded by the client.
        /// </summary>
        [Route("~/POSApp/UpdateTableName")]
        [HttpGet]
        public async Task<bool> UpdateTableName(string pTableName, int pPOSTabID, int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.UpdateTableName(pTableName, pPOSTabID, pActiveUserID);
        }

        /// <summary>
        /// Query names decide binding, so the order of values in the URL does not matter. The
        /// forwarded call takes them in a different order from this signature: table name first,
        /// then the duplicates flag, then the user.
        /// </summary>
        [Route("~/POSApp/TableNameExists")]
        [HttpGet]
        public async Task<bool> TableNameExists(bool pPermitDuplicates, int pActiveUserID, string pTableName)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.TableNameExists(pTableName, pPermitDuplicates, pActiveUserID);
        }

        /// <summary>
        /// Only pUserID is sent; the bool comes straight from TablesController.UserOpenTableExists.
        /// </summary>
        [Route("~/POSApp/UserOpenTableExists")]
        [HttpGet]
        public async Task<bool> UserOpenTableExists(int pUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.UserOpenTableExists(pUserID);
        }

        /// <summary>
        /// Returns the tab balance as a decimal from TablesController, with no rounding or
        /// conversion applied at this layer.
        /// </summary>
        [Route("~/POSApp/GetTabBalanceFromDatabase")]
        [HttpGet]
        public async Task<decimal> GetTabBalanceFromDatabase(int pPosTabID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.GetTabBalanceFromDatabase(pPosTabID);
        }

        /// <summary>
        /// MayReinstateTable and ReinstateClosedTable are separate endpoints. This controller does
        /// not chain them, so a client that wants the check has to call this one first.
        /// </summary>
        [Route("~/POSApp/MayReinstateTable")]
        [HttpGet]
        public async Task<bool> MayReinstateTable(int pPosTabID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.MayReinstateTable(pPosTabID);
        }

        /// <summary>
        /// Returns the POSResponseStruct from TablesController unchanged, so both the Result flag
        /// and the ResponseMessage come from there.
        /// </summary>
        [Route("~/POSApp/ReinstateClosedTable")]
        [HttpGet]
        public async Task<POSResponseStruct> ReinstateClosedTable(int pPosTabID, int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.ReinstateClosedTable(pPosTabID, pActiveUserID);
        }

        /// <summary>
        /// A change to an existing payment transaction exposed as GET. Any of the four IDs left out
        /// of the query binds as 0 and is forwarded as such.
        /// </summary>
        [Route("~/POSApp/EditPosPaymentTransaction")]
        [HttpGet]
        public async Task<bool> EditPosPaymentTransaction(int pTranID, int pPaymentTypeID, int pPosTabID, int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.EditPosPaymentTransaction(pTranID, pPaymentTypeID, pPosTabID, pActiveUserID);
        }

        /// <summary>
        /// The reservation, account and contact IDs are forwarded in the order they are declared;
        /// the bool is whatever ReservationsController decides for that combination.
        /// </summary>
        [Route("~/POSApp/CheckIfReservationProductsExist")]
        [HttpGet]
        public async Task<bool> CheckIfReservationProductsExist(int pResID, int pAccountID, int pContactID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ReservationsController.CheckIfReservationProductsExist(pResID, pAccountID, pContactID);
        }

        /// <summary>
        /// pFilterResID is passed through as is; what any particular value selects is decided
        /// inside LoadPOSPostReservations.
        /// </summary>
        [Route("~/POSApp/LoadPOSPostReservations")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<ReserTagInfo>> LoadPOSPostReservations(int pFilterResID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ReservationsController.LoadPOSPostReservations(pFilterResID);
        }

        /// <summary>
        /// Synchronous; returns the modifier options list from ModifiersController without any
        /// parameters.
        /// </summary>
        [Route("~/POSApp/GetModifierOptions")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Models.SellingOptionsModel> GetModifierOptions()
        {
            return BelraBex.Point_Of_Sale.Controllers.ModifiersController.GetModifierOptions();
        }

        /// <summary>
        /// pInclInActive is forwarded as given and is false when omitted; pProductID picks the
        /// product whose rules are loaded.
        /// </summary>
        [Route("~/POSApp/GetValidModifierRules")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdlModifierRulesModel>> GetValidModifierRules(int pProductID, bool pInclInActive)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ModifiersRulesController.GetValidModifierRules(pProductID, pInclInActive);
        }

        /// <summary>
        /// This action is not marked async: the Task from TransferPOSTransDirectlyToRoom is
        /// returned as it is, and ASP.NET Core awaits it, so no extra state machine is built here.
        /// TransferPOSTransToRoom further down instead receives the reservation in a POST body.
        /// </summary>
        [Route("~/POSApp/TransferPOSTransDirectlyToRoom")]
        [HttpGet]
        public Task<bool> TransferPOSTransDirectlyToRoom(int pPosTabID, int pActiveUserID, string pLordaliaAPI)
        {
            return BelraBex.Point_Of_Sale.Controllers.TransactionsController.TransferPOSTransDirectlyToRoom(pPosTabID, pActiveUserID, pLordaliaAPI);
        }

        /// <summary>
        /// Takes the target reservation only as an ID from the query, unlike
        /// TransferPOSTransToRoom, which needs the full reservation object in its body.
        /// </summary>
        [Route("~/POSApp/AllocateTransDirectlyToRoom")]
        [HttpGet]
        public async Task<bool> AllocateTransDirectlyToRoom(int pResID, int pPosTabID, int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.AllocateTransDirectlyToRoom(pResID, pPosTabID, pActiveUserID);
        }

        /// <summary>
        /// Both the pOnlyUnProcessed flag and the tab ID are forwarded; any filtering of the list
        /// happens in TransactionsController, not here.
        /// </summary>
        [Route("~/POSApp/GetPosUnprocessedTransactions")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdhTransactionModel>> GetPosUnprocessedTransactions(bool pOnlyUnProcessed, int pPosTabID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.GetPosUnprocessedTransactions(pOnlyUnProcessed, pPosTabID);
        }

        /// <summary>
        /// Keyed only by pPosTabID; the bool comes straight from
        /// TransactionsController.AllPOSTransactionsAllocated.
        /// </summary>
        [Route("~/POSApp/AllPOSTransactionsAllocated")]
        [HttpGet]
        public async Task<bool> AllPOSTransactionsAllocated(int pPosTabID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.AllPOSTransactionsAllocated(pPosTabID);
        }

        /// <summary>
        /// pTotal is a decimal read from the query string, which ASP.NET Core parses with the
        /// invariant culture. The separator must therefore be a dot: pTotal=99.95 binds as 99.95,
        /// while 99,95 fails binding and yields a 400.
        /// </summary>
        [Route("~/POSApp/GetAccountCreditLimit")]
        [HttpGet]
        public async Task<bool> GetAccountCreditLimit(int pAccountID, decimal pTotal)
        {
            return await BelraBex.Point_Of_Sale.Controllers.AccountsController.GetAccountCreditLimit(pAccountID, pTotal);
        }

        /// <summary>
        /// Returns the int produced by CreateDebtorInvoice; this layer does not interpret or check
        /// it.
        /// </summary>
        [Route("~/POSApp/CreateDebtorInvoice")]
        [HttpGet]
        public async Task<int> CreateDebtorInvoice(int pPosTabID, int pActiveUserID, int pAccountID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.InvoicesController.CreateDebtorInvoice(pPosTabID, pActiveUserID, pAccountID);
        }

        /// <summary>
        /// Here the terminal is identified by the string pTerminalNo, unlike the int pTerminalID
        /// used by the category and product endpoints further down.
        /// </summary>
        [Route("~/POSApp/LoadAllPOSRateRules")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdlPOSRateRulesModel>> LoadAllPOSRateRules(bool pInclInActive, string pTerminalNo)
        {
            return await BelraBex.Point_Of_Sale.Controllers.RateRulesController.LoadAllPOSRateRules(pInclInActive, pTerminalNo);
        }

        /// <summary>
        /// Uses the same invariant-culture decimal parsing as the credit-limit check, so
        /// pFloatAmount=150.5 binds as 150.5. UpdatePOSFloatAmount further down takes the same two
        /// values but routes through CashupController instead of UsersController.
        /// </summary>
        [Route("~/POSApp/UpdateUserFloat")]
        [HttpGet]
        public async Task<bool> UpdateUserFloat(decimal pFloatAmount, int pUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.UsersController.UpdateUserFloat(pFloatAmount, pUserID);
        }

        /// <summary>
        /// The route's pTableID is what TablesController.Load receives; the single tab model it
        /// returns is the response.
        /// </summary>
        [Route("~/POSApp/GetTable")]
        [HttpGet]
        public async Task<Infrastructure.Common.Models.SdhPosTabModel> GetTable(int pTableID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.Load(pTableID);
        }

        /// <summary>
        /// pEANCode is an int that travels beside the string barcode; both are forwarded
        /// synchronously to ProductsController.
        /// </summary>
        [Route("~/POSApp/GetProductFromBarCode")]
        [HttpGet]
        public Infrastructure.Common.Models.SdhProductModel GetProductFromBarCode(string pBarCode, int pEANCode)
        {
            return BelraBex.Point_Of_Sale.Controllers.ProductsController.GetProductFromBarCode(pBarCode, pEANCode);
        }

        /// <summary>
        /// Returns the bool from TablesController.IsTableClosed for pTableID.
        /// </summary>
        [Route("~/POSApp/IsTableClosed")]
        [HttpGet]
        public async Task<bool> IsTableClosed(int pTableID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.IsTableClosed(pTableID);
        }

        /// <summary>
        /// Returns the denominations list from CashDenominationsController synchronously, with no
        /// parameters.
        /// </summary>
        [Route("~/POSApp/GetAllCashDenominations")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Models.SdlCashDenominationsModel> GetAllCashDenominations()
        {
            return BelraBex.Point_Of_Sale.Controllers.CashDenominationsController.GetAllCashDenominations();
        }

        /// <summary>
        /// Declared as IList rather than List; the serialized JSON array looks the same either way.
        /// </summary>
        [Route("~/POSApp/GetTipUsersAccounts")]
        [HttpGet]
        public System.Collections.Generic.IList<Infrastructure.Common.Structs.POSTipUserAccountsModel> GetTipUsersAccounts()
        {
            return BelraBex.Point_Of_Sale.Controllers.TipUsersAccountsController.GetTipUsersAccounts();
        }

        /// <summary>
        /// Forwards the tab ID to UpdateNonProductPOSPrinted. UpdatePOSPrinted further down takes
        /// the same tab ID but calls a separate method.
        /// </summary>
        [Route("~/POSApp/UpdateNonProductPOSPrinted")]
        [HttpGet]
        public async Task<bool> UpdateNonProductPOSPrinted(int pPosTabID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.UpdateNonProductPOSPrinted(pPosTabID);
        }
        
        /// <summary>
        /// Both the tab ID and the user ID are query values; the list of CombineTableListStruct
        /// entries is built entirely by TablesController.
        /// </summary>
        [Route("~/POSApp/GetCombineTableList")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.CombineTableListStruct>> GetCombineTableList(int pPosTabID, int pUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.GetCombineTableList(pPosTabID, pUserID);
        }

        /// <summary>
        /// Carries two user IDs, the active user and a supervisor, and both are passed on together
        /// with the old and new tab IDs and the table name.
        /// </summary>
        [Route("~/POSApp/CombineTables")]
        [HttpGet]
        public async Task<bool> CombineTables(int pOldTabID, int pNewTabID, string pTableName, int pActiveUserID, int pSupervisorUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.CombineTables(pOldTabID, pNewTabID, pTableName, pActiveUserID, pSupervisorUserID);
        }

        /// <summary>
        /// All three query values, including the separator text, go to
        /// TransactionsController.GetTransactions; the callee's name differs from the route's
        /// GetTableTransactions.
        /// </summary>
        [Route("~/POSApp/GetTableTransactions")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.POSTransactionDisplay>> GetTableTransactions(int pTableID, bool pClosedTable, string pSeparatorText)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.GetTransactions(pTableID, pClosedTable, pSeparatorText);
        }
        
        /// <summary>
        /// Returns the callee's bool for the single transaction identified by pTranID.
        /// </summary>
        [Route("~/POSApp/IsPOSDouble")]
        [HttpGet]
        public async Task<bool> IsPOSDouble(int pTranID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.IsPOSDouble(pTranID);
        }

        /// <summary>
        /// Calls RatesController.LoadAll with no arguments, so no filter is applied at this layer.
        /// </summary>
        [Route("~/POSApp/GetPOSRates")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdhRateNameModel>> GetPOSRates()
        {
            return await BelraBex.Point_Of_Sale.Controllers.RatesController.LoadAll();
        }

        /// <summary>
        /// Categories are requested per terminal through pTerminalID; an omitted value arrives as
        /// 0.
        /// </summary>
        [Route("~/POSApp/GetPOSCategories")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.POSCategoryModel>> GetPOSCategories(int pTerminalID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.CategoriesController.GetCategories(pTerminalID);
        }

        /// <summary>
        /// Forwards both the terminal and the category ID, in that order, to
        /// SubCategoriesController.
        /// </summary>
        [Route("~/POSApp/GetPOSSubCategories")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SalesSubCategoryModel>> GetPOSSubCategories(int pTerminalID, int pCategoryID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.SubCategoriesController.GetSubCategories(pTerminalID, pCategoryID);
        }

        /// <summary>
        /// pRateNameID and pIncludeSubCategories are forwarded along with pTerminalID to
        /// ProductsController.GetProducts, which builds the list.
        /// </summary>
        [Route("~/POSApp/GetPOSProducts")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.POSProductModel>> GetPOSProducts(int pTerminalID, int pRateNameID, bool pIncludeSubCategories)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ProductsController.GetProducts(pTerminalID, pRateNameID, pIncludeSubCategories);
        }
        
        /// <summary>
        /// Synchronous; the payment types list comes from PaymentTypesController with no inputs.
        /// </summary>
        [Route("~/POSApp/GetPOSPaymentTypes")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Models.SdlPaymentTypeModel> GetPOSPaymentTypes()
        {
            return BelraBex.Point_Of_Sale.Controllers.PaymentTypesController.GetPOSPaymentTypes();
        }

        /// <summary>
        /// Returns the reasons list from ReasonsController.GetReasons with no parameters.
        /// </summary>
        [Route("~/POSApp/GetPOSReasons")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.POSReasonModel>> GetPOSReasons()
        {
            return await BelraBex.Point_Of_Sale.Controllers.ReasonsController.GetReasons();
        }

        /// <summary>
        /// Synchronous; the venue info model comes straight from VenueController.
        /// </summary>
        [Route("~/POSApp/GetPOSVenueInfo")]
        [HttpGet]
        public Infrastructure.Common.Models.SdlVenueInfoModel GetPOSVenueInfo()
        {
            return BelraBex.Point_Of_Sale.Controllers.VenueController.GetPOSVenueInfo();
        }

        /// <summary>
        /// Synchronous list of terminal models from TerminalsController; SaveTerminalInfo further
        /// down writes the same model type.
        /// </summary>
        [Route("~/POSApp/GetTerminals")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Models.SdhTerminalModel> GetTerminals()
        {
            return BelraBex.Point_Of_Sale.Controllers.TerminalsController.GetTerminals();
        }

        /// <summary>
        /// The route says GetPOSPaymentDevices but the callee is GetActivePaymentDevices; this
        /// layer applies no filter of its own.
        /// </summary>
        [Route("~/POSApp/GetPOSPaymentDevices")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Models.SdlPaymentDevicesModel> GetPOSPaymentDevices()
        {
            return BelraBex.Point_Of_Sale.Controllers.PaymentDevicesController.GetActivePaymentDevices();
        }

        /// <summary>
        /// The covers count is an int query value; the route's ChangeTableCovers maps to
        /// TablesController.ChangeCovers.
        /// </summary>
        [Route("~/POSApp/ChangeTableCovers")]
        [HttpGet]
        public async Task<bool> ChangeTableCovers(int pPosTabID, int pCovers, int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.ChangeCovers(pPosTabID, pCovers, pActiveUserID);
        }

        /// <summary>
        /// Returns a string from CheckHeldByUserID, whose content is decided there and passed
        /// through untouched.
        /// </summary>
        [Route("~/POSApp/CheckHeldByUserID")]
        [HttpGet]
        public async Task<string> CheckHeldByUserID(int pPosTabID, int pActiveUserID, string pTerminalNo)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.CheckHeldByUserID(pPosTabID, pActiveUserID, pTerminalNo);
        }

        /// <summary>
        /// Takes the same three inputs as CheckHeldByUserID, but the result is a
        /// TableCloseStatusStruct.
        /// </summary>
        [Route("~/POSApp/GetTableCloseStatus")]
        [HttpGet]
        public async Task<Infrastructure.Common.Structs.TableCloseStatusStruct> GetTableCloseStatus(int pPosTabID, int pActiveUserID, string pTerminalNo)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.GetTableCloseStatus(pPosTabID, pActiveUserID, pTerminalNo);
        }

        /// <summary>
        /// Synchronous. pSupervisorID has a C# default of -1, which ASP.NET Core uses when the
        /// query omits it, so a call without a supervisor forwards -1 rather than 0.
        /// </summary>
        [Route("~/POSApp/ChangeHeldByUserID")]
        [HttpGet]
        public bool ChangeHeldByUserID(int pPosTabID, bool pTakeHold, int pActiveUserID, int pSupervisorID = -1)
        {
            return BelraBex.Point_Of_Sale.Controllers.TablesController.ChangeHeldByUserID(pPosTabID, pTakeHold, pActiveUserID, pSupervisorID);
        }

        /// <summary>
        /// Synchronous; the predefined tables list comes from PreDefinedTablesController with no
        /// inputs.
        /// </summary>
        [Route("~/POSApp/GetPredefinedTables")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Models.PredefinedTableModel> GetPredefinedTables()
        {
            return BelraBex.Point_Of_Sale.Controllers.PreDefinedTablesController.GetPredefinedTables();
        }

        /// <summary>
        /// Loads the delivery model for pPosTabID from DeliveryController.
        /// </summary>
        [Route("~/POSApp/GetDelivery")]
        [HttpGet]
        public async Task<Infrastructure.Common.Models.PosDeliveryModel> GetDelivery(int pPosTabID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.DeliveryController.GetDelivery(pPosTabID);
        }

        /// <summary>
        /// Returns the DeliveryContact for pContactID; DeliveryPersonSearch further down finds
        /// contacts by criteria instead.
        /// </summary>
        [Route("~/POSApp/GetDeliveryContact")]
        [HttpGet]
        public async Task<Infrastructure.Common.Models.DeliveryContact> GetDeliveryContact(int pContactID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.DeliveryController.GetDeliveryContact(pContactID);
        }

        /// <summary>
        /// Forwards a fixed 4 as the second argument to GetDeliveriesForContact; the client has no
        /// way to change it.
        /// </summary>
        [Route("~/POSApp/GetDeliveriesForContact")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.PosDeliveryModel>> GetDeliveriesForContact(int pContactID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.DeliveryController.GetDeliveriesForContact(pContactID, 4);
        }

        /// <summary>
        /// The list of strings comes from DeliveryController for the given pDeliveryID.
        /// </summary>
        [Route("~/POSApp/GetPreviousDeliveryTexts")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<string>> GetPreviousDeliveryTexts(int pDeliveryID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.DeliveryController.GetPreviousDeliveryTexts(pDeliveryID);
        }

        /// <summary>
        /// Takes both a contact ID and an online order ID; either one arrives as 0 if omitted from
        /// the query.
        /// </summary>
        [Route("~/POSApp/GetTakeOutContact")]
        [HttpGet]
        public async Task<Infrastructure.Common.Structs.POSTakeoutContactModel> GetTakeOutContact(int pContactID, int pOnlineOrderID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TakeoutContactController.GetTakeOutContact(pContactID, pOnlineOrderID);
        }

        /// <summary>
        /// The route's TableHasTransactions maps to TablesController.HasTransactions.
        /// </summary>
        [Route("~/POSApp/TableHasTransactions")]
        [HttpGet]
        public async Task<bool> TableHasTransactions(int pPOSTabID)    
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.HasTransactions(pPOSTabID);
        }

        /// <summary>
        /// Returns the callee's bool only; the closing itself is done by ClosePOSTable further
        /// down, which this endpoint does not call.
        /// </summary>
        [Route("~/POSApp/MayCloseTable")]
        [HttpGet]
        public async Task<bool> MayCloseTable(int pPOSTabID)     
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.MayCloseTable(pPOSTabID);
        }

        /// <summary>
        /// Returns the exclusions list for pRecipeID; CreateRecipeExclusions further down takes a
        /// list of the same struct in its body.
        /// </summary>
        [Route("~/POSApp/LoadRecipeExclusionsList")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.RecipeExclusionsStruct>> LoadRecipeExclusionsList(int pRecipeID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ProductsController.LoadRecipeExclusionsList(pRecipeID);
        }

        /// <summary>
        /// The route's GetInHouseReservations maps to
        /// ReservationsController.LoadInHouseReservationsForPOS.
        /// </summary>
        [Route("~/POSApp/GetInHouseReservations")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<ReserTagInfo>> GetInHouseReservations()
        {
            return await BelraBex.Point_Of_Sale.Controllers.ReservationsController.LoadInHouseReservationsForPOS();
        }

        /// <summary>
        /// Returns the room name string that ReservationsController.GetRoomName gives for
        /// pReservationID.
        /// </summary>
        [Route("~/POSApp/GetTableRoomName")]
        [HttpGet]
        public async Task<string> GetTableRoomName(int pReservationID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ReservationsController.GetRoomName(pReservationID);
        }

        /// <summary>
        /// Although the inputs are reservation, account and contact IDs, the call goes to
        /// ProductsController rather than ReservationsController.
        /// </summary>
        [Route("~/POSApp/GetUnProcessedProducts")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.ReservationProductDetails>> GetUnProcessedProducts(int pReservationID, int pAccountID, int pContactID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ProductsController.GetReservationsUnProcessedProducts(pReservationID, pAccountID, pContactID);
        }

        /// <summary>
        /// Both dates bind from the query using the invariant culture, so the same text parses the
        /// same way whatever the server's locale.
        /// </summary>
        [Route("~/POSApp/GetPayouts")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.POSPayoutModel>> GetPayouts(DateTime pStartDate, DateTime pEndDate)
        {
            return await BelraBex.Point_Of_Sale.Controllers.PayoutsController.GetPayouts(pStartDate, pEndDate);
        }

        /// <summary>
        /// Returns the payout reasons from PayoutReasonsController; SavePayout further down records
        /// payouts.
        /// </summary>
        [Route("~/POSApp/GetPayoutReasons")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdlPayoutReasonModel>> GetPayoutReasons()
        {
            return await BelraBex.Point_Of_Sale.Controllers.PayoutReasonsController.GetPayoutReasons();
        }

        /// <summary>
        /// Forwards the tab ID to TransactionsController.UpdatePOSPrinted and returns its bool.
        /// </summary>
        [Route("~/POSApp/UpdatePOSPrinted")]
        [HttpGet]
        public async Task<bool> UpdatePOSPrinted(int pPOSTabID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.UpdatePOSPrinted(pPOSTabID);
        }

        /// <summary>
        /// Returns a single POSProductModel, the same type that GetPOSProducts lists.
        /// </summary>
        [Route("~/POSApp/GetPOSProduct")]
        [HttpGet]
        public async Task<Infrastructure.Common.Structs.POSProductModel> GetPOSProduct(int pProductID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ProductsController.GetPOSProduct(pProductID);
        }

        /// <summary>
        /// Returns the int product ID that TransactionsController finds for pTranID.
        /// </summary>
        [Route("~/POSApp/GetProductIDFromPOSTransaction")]
        [HttpGet]
        public async Task<int> GetProductIDFromPOSTransaction(int pTranID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.GetProductIDFromPOSTransaction(pTranID);
        }
        
        /// <summary>
        /// pForDate binds from the query in the invariant culture like the payout dates and is
        /// passed on together with the recipe ID.
        /// </summary>
        [Route("~/POSApp/GetPOSRecipeProductIDs")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<int>> GetPOSRecipeProductIDs(int pRecipeID, DateTime pForDate)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ProductsController.GetPOSRecipeProductIDs(pRecipeID, pForDate);
        }

        /// <summary>
        /// The parameter is named pRoomName yet is passed as is to the product-description lookup
        /// in ProductsController.
        /// </summary>
        [Route("~/POSApp/GetPOSProductDescriptionByName")]
        [HttpGet]
        public string GetPOSProductDescriptionByName(string pRoomName)
        {
            return BelraBex.Point_Of_Sale.Controllers.ProductsController.GetPOSProductDescriptionByName(pRoomName);
        }

        /// <summary>
        /// The acting user comes from the query and the list of users from the JSON body. An empty
        /// JSON array binds to an empty list and is forwarded, while a request with no body at all
        /// is rejected with a 400 before the action runs.
        /// </summary>
        [Route("~/POSApp/PerformPOSCashup")]
        [HttpPost]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.CashupResponseStruct>> PerformPOSCashup([FromQuery] int pActiveUserID, [FromBody] System.Collections.Generic.List<Infrastructure.Common.Structs.UsersModel> pUsers)
        {
            return await BelraBex.Point_Of_Sale.Controllers.CashupController.PerformPOSCashup(pActiveUserID, pUsers);
        }

        /// <summary>
        /// Returns the UsersModel list that CashupController gives for pUserID; this is the same
        /// type PerformPOSCashup accepts in its body.
        /// </summary>
        [Route("~/POSApp/LoadCashUpUsers")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.UsersModel>> LoadCashUpUsers(int pUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.CashupController.LoadCashUpUsers(pUserID);
        }

        /// <summary>
        /// pFloatAmount binds as a decimal from the query in the invariant culture, so a dot is the
        /// decimal separator.
        /// </summary>
        [Route("~/POSApp/UpdatePOSFloatAmount")]
        [HttpGet]
        public async Task<bool> UpdatePOSFloatAmount(decimal pFloatAmount, int pUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.CashupController.UpdatePOSFloatAmount(pFloatAmount, pUserID);
        }

        /// <summary>
        /// Uses POST so the list of terminal numbers can travel in the body; pUserID stays a query
        /// value.
        /// </summary>
        [Route("~/POSApp/LoadPOSTurnOverAmounts")]
        [HttpPost]
        public async Task<Infrastructure.Common.Structs.CashUpTurnoverModel> LoadPOSTurnOverAmounts([FromQuery] int pUserID, [FromBody] System.Collections.Generic.List<string> pTerminalNos)
        {
            return await BelraBex.Point_Of_Sale.Controllers.CashupController.LoadPOSTurnOverAmounts(pUserID, pTerminalNos);
        }

        /// <summary>
        /// Synchronous with no inputs; the cash-on-hand list comes straight from CashupController.
        /// </summary>
        [Route("~/POSApp/PopulatePOSCashOnHand")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Structs.CashOnHandModel> PopulatePOSCashOnHand()
        {
            return BelraBex.Point_Of_Sale.Controllers.CashupController.PopulatePOSCashOnHand();
        }

        /// <summary>
        /// Returns the bool from CashupController.AnyOutstandingPOSCashups for pUserID.
        /// </summary>
        [Route("~/POSApp/AnyOutstandingPOSCashups")]
        [HttpGet]
        public async Task<bool> AnyOutstandingPOSCashups(int pUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.CashupController.AnyOutstandingPOSCashups(pUserID);
        }

        /// <summary>
        /// Both the revenue ID and the user ID are forwarded, in that order, to CashupController.
        /// </summary>
        [Route("~/POSApp/UserHasCashupForDifferentRevenue")]
        [HttpGet]
        public async Task<bool> UserHasCashupForDifferentRevenue(int pRevenueID, int pUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.CashupController.UserHasCashupForDifferentRevenue(pRevenueID, pUserID); ;
        }

        /// <summary>
        /// The account number and account name are separate calls to AccountsController, each keyed
        /// by pAccountID.
        /// </summary>
        [Route("~/POSApp/GetPOSAccountNumber")]
        [HttpGet]
        public async Task<string> GetPOSAccountNumber(int pAccountID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.AccountsController.GetPOSAccountNumber(pAccountID);
        }

        /// <summary>
        /// Returns the name string from AccountsController.GetPOSAccountName; GetAccountName near
        /// the top reads a name through GarletorAccount instead.
        /// </summary>
        [Route("~/POSApp/GetPOSAccountName")]
        [HttpGet]
        public async Task<string> GetPOSAccountName(int pAccountID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.AccountsController.GetPOSAccountName(pAccountID);
        }

        [Route("~/POSApp/GetPOSCountries")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Models.SdlCountryModel> GetPOSCountries()
        {
            // ToList builds a new List from whatever sequence GetPOSCountries returns, to match
            // the declared return type.
            return BelraBex.Point_Of_Sale.Controllers.CountriesController.GetPOSCountries().ToList();
        }

        [Route("~/POSApp/GetPOSLookupTitles")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Models.SdlLookupElement> GetPOSLookupTitles()
        {
            // The same ToList conversion is applied to the title lookup elements.
            return BelraBex.Point_Of_Sale.Controllers.TitlesController.GetPOSLookupTitles().ToList();
        }

        /// <summary>
        /// A /utils route; the synchronous bool comes from InterfaceController.IsESDConnected.
        /// </summary>
        [Route("~/utils/IsESDConnected")]
        [HttpGet]
        public bool IsESDConnected()
        {
            return BelraBex.Point_Of_Sale.Controllers.InterfaceController.IsESDConnected();
        }

        /// <summary>
        /// Synchronous list of storage areas with no inputs.
        /// </summary>
        [Route("~/POSApp/GetPOSStorageAreas")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Models.StorageAreaModel> GetPOSStorageAreas()
        {
            return BelraBex.Point_Of_Sale.Controllers.StorageAreasController.GetPOSStorageAreas();
        }

        /// <summary>
        /// Returns the product type model for pTypeID synchronously.
        /// </summary>
        [Route("~/POSApp/GetPOSProductType")]
        [HttpGet]
        public Infrastructure.Common.Models.SdhProductTypeModel GetPOSProductType(int pTypeID)
        {
            return BelraBex.Point_Of_Sale.Controllers.ProductsController.GetPOSProductType(pTypeID);
        }

        /// <summary>
        /// Returns the string that ContactsController builds for pContactID.
        /// </summary>
        [Route("~/POSApp/GetPOSContactNameSurname")]
        [HttpGet]
        public async Task<string> GetPOSContactNameSurname(int pContactID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ContactsController.GetPOSContactNameSurname(pContactID);
        }

        /// <summary>
        /// Synchronous; returns the rate name string for pRateNameID from RatesController.
        /// </summary>
        [Route("~/POSApp/GetPOSRateName")]
        [HttpGet]
        public string GetPOSRateName(int pRateNameID)
        {
            return BelraBex.Point_Of_Sale.Controllers.RatesController.GetPOSRateName(pRateNameID);
        }

        /// <summary>
        /// Both the route and the method carry a trailing 1, matching
        /// TransactionsController.LoadPOSTransaction1, which a client must use in the URL.
        /// </summary>
        [Route("~/POSApp/LoadPOSTransaction1")]
        [HttpGet]
        public async Task<Infrastructure.Common.Models.SdhTransactionModel> LoadPOSTransaction1(int pTransactionID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.LoadPOSTransaction1(pTransactionID);
        }

        /// <summary>
        /// pAppSecurityID names which security entry is tested for pActiveUserID; the bool is the
        /// callee's.
        /// </summary>
        [Route("~/POSApp/UserPOSAppSecurityExist")]
        [HttpGet]
        public async Task<bool> UserPOSAppSecurityExist(int pActiveUserID, int pAppSecurityID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.AppSecuritiesController.UserPOSAppSecurityExist(pActiveUserID, pAppSecurityID);
        }

        /// <summary>
        /// Returns a RefundPreCheck for pTransID. AddPOSRefund further down is a separate call that
        /// this check does not trigger.
        /// </summary>
        [Route("~/POSApp/DoRefundCheck")]
        [HttpGet]
        public async Task<Infrastructure.Common.Structs.RefundPreCheck> DoRefundCheck(int pTransID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.DoRefundCheck(pTransID);
        }

        /// <summary>
        /// Reads the lock state through the same BelraBex.SdhPosTab type that AddPOSPayment uses to
        /// lock and unlock, keyed by the same tab ID.
        /// </summary>
        [Route("~/POSApp/IsLockedByPaymentProcess")]
        [HttpGet]
        public async Task<bool> IsLockedByPaymentProcess(int pPOSTabID)
        {
            return await BelraBex.SdhPosTab.IsLockedByPaymentProcess(pPOSTabID);
        }

        /// <summary>
        /// The table model comes from the body while the duplicates flag and user come from the
        /// query. ASP.NET Core allows only one body parameter per action, which is why the rest are
        /// explicit query values.
        /// </summary>
        [Route("~/POSApp/CreateTable")]
        [HttpPost]
        public async Task<Infrastructure.Common.Structs.CreateTableStruct> CreateTable([FromBody] Infrastructure.Common.Models.SdhPosTabModel pTable, [FromQuery] bool pPermitDuplicates, [FromQuery] int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.CreateTable(pTable, pPermitDuplicates, pActiveUserID);
        }

        /// <summary>
        /// The only input is the PriceParamsStruct in the body; the returned transaction list comes
        /// from TransactionsController.GetPOSPerPersonPrice.
        /// </summary>
        [Route("~/POSApp/GetPOSPerPersonPrice")]
        [HttpPost]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdhTransactionModel>> GetPOSPerPersonPrice([FromBody] Infrastructure.Common.Structs.PriceParamsStruct pParams)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.GetPOSPerPersonPrice(pParams);
        }

        /// <summary>
        /// The route GetClosedTables differs from the method name GetPOSClosedTables. The search
        /// criteria arrive in the body and the user in the query, and the callee is LoadAllClosed.
        /// </summary>
        [Route("~/POSApp/GetClosedTables")]
        [HttpPost]
        public async Task<System.Collections.Generic.IList<Infrastructure.Common.Models.SdhPosTabModel>> GetPOSClosedTables([FromQuery] int pActiveUserID, [FromBody] Infrastructure.Common.Structs.ClosedSearchStruct pSearchInfo)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.LoadAllClosed(pActiveUserID, pSearchInfo);
        }

        /// <summary>
        /// Unlike TransferPOSTransDirectlyToRoom, this variant receives the full ReserTagInfo in
        /// the JSON body, while the tab, user and API value come from the query.
        /// </summary>
        [Route("~/POSApp/TransferPOSTransToRoom")]
        [HttpPost]
        public async Task<bool> TransferPOSTransToRoom([FromQuery] int pPosTabID, [FromQuery] int pActiveUserID, [FromQuery] string pLordaliaAPI, [FromBody] ReserTagInfo pReserTag)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.TransferPOSTransToRoom(pPosTabID, pActiveUserID, pLordaliaAPI, pReserTag);
        }

        /// <summary>
        /// The reservation IDs come as a JSON array in the body; an empty array is still forwarded.
        /// </summary>
        [Route("~/POSApp/IsTableReservationsTentative")]
        [HttpPost]
        public async Task<bool> IsTableReservationsTentative([FromBody] System.Collections.Generic.List<int> pResIDs)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ReservationsController.IsTableReservationsTentative(pResIDs);
        }

        /// <summary>
        /// When the posted payment asks for table locking, the tab is locked, the payment added and
        /// the lock released, in that order. Each step is awaited before the next, so the payment
        /// never starts before the lock is in place. Without that flag, the payment call's own
        /// POSResponseStruct is returned unchanged.
        /// </summary>
        [Route("~/POSApp/AddPOSPayment")]
        [HttpPost]
        public async Task<POSResponseStruct> AddPOSPayment([FromBody] Infrastructure.Common.Structs.POSPaymentStruct pPayment, [FromQuery] int pActiveUserID)
        {
            // LockTableForPaymentProcess and PosTabID are both read from the posted payment body.
            if (pPayment.LockTableForPaymentProcess)
            {
                await BelraBex.SdhPosTab.LockForPaymentProcess(pPayment.PosTabID);

                // In the locking branch, the POSResponseStruct returned here is not read.
                await BelraBex.Point_Of_Sale.Controllers.TransactionsController.AddPOSPayment(pPayment, pActiveUserID);

                await BelraBex.SdhPosTab.UnLockFromPaymentProcess(pPayment.PosTabID);

                // Once the three awaited calls return, the caller receives Result true with an
                // empty message.
                return new POSResponseStruct() { Result = true, ResponseMessage = "" };
            }
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.AddPOSPayment(pPayment, pActiveUserID);
        }
        
        /// <summary>
        /// The tendered values come in the body; the tab, terminal number and user come from the
        /// query.
        /// </summary>
        [Route("~/POSApp/AddPOSGratuity")]
        [HttpPost]
        public async Task<bool> AddPOSGratuity([FromBody] POSTenderedStruct pTendered, [FromQuery] int pPosTabID, [FromQuery] string pPosTerminalNo, [FromQuery] int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.AddPOSGratuity(pTendered, pPosTabID, pPosTerminalNo, pActiveUserID);
        }

        /// <summary>
        /// Adds a string reason and a super user ID to the gratuity-style inputs. Because pReason
        /// travels in the query, clients need to URL-encode it.
        /// </summary>
        [Route("~/POSApp/AddPOSDiscount")]
        [HttpPost]
        public async Task<bool> AddPOSDiscount([FromBody] POSTenderedStruct pTendered, [FromQuery] int pPosTabID, [FromQuery] string pPosTerminalNo, [FromQuery] int pActiveUserID, [FromQuery] string pReason, [FromQuery] int pSuperUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.AddPOSDiscount(pTendered, pPosTabID, pPosTerminalNo, pActiveUserID, pReason, pSuperUserID);
        }

        /// <summary>
        /// pUpdateStock is forwarded unchanged along with the edit struct from the body and the
        /// acting user.
        /// </summary>
        [Route("~/POSApp/EditPOSTransactions")]
        [HttpPost]
        public async Task<bool> EditPOSTransactions([FromBody] Infrastructure.Common.Structs.POSEditTransStruct pTendered, [FromQuery] bool pUpdateStock, [FromQuery] int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.EditPOSTransactions(pTendered, pUpdateStock, pActiveUserID);
        }

        /// <summary>
        /// The whole split description arrives as one SplitTableStruct in the body and is forwarded
        /// without changes.
        /// </summary>
        [Route("~/POSApp/SplitPosTable")]
        [HttpPost]
        public async Task<bool> SplitPosTable([FromBody] Infrastructure.Common.Structs.SplitTableStruct pSplitStruct)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.SplitPosTable(pSplitStruct);
        }

        /// <summary>
        /// The transaction IDs come as a body array and the acting user comes from the query.
        /// </summary>
        [Route("~/POSApp/MarkTransactionsAsReturns")]
        [HttpPost]
        public async Task<bool> MarkTransactionsAsReturns([FromBody] System.Collections.Generic.List<int> pTransIDs, [FromQuery] int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.MarkTransactionsAsReturns(pTransIDs, pActiveUserID);
        }

        /// <summary>
        /// The tab model is in the body and the pActivity text in the query; the callee is
        /// TablesController.ChangeStaff.
        /// </summary>
        [Route("~/POSApp/ChangeTableStaff")]
        [HttpPost]
        public async Task<bool> ChangeTableStaff([FromBody] Infrastructure.Common.Models.SdhPosTabModel pPosTab, [FromQuery] string pActivity, [FromQuery] int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.ChangeStaff(pPosTab, pActivity, pActiveUserID);
        }

        /// <summary>
        /// The terminal model from the body is handed to TerminalsController.SaveTerminalInfo;
        /// GetTerminals above reads the same type.
        /// </summary>
        [Route("~/POSApp/SaveTerminalInfo")]
        [HttpPost]
        public async Task<bool> SaveTerminalInfo([FromBody] Infrastructure.Common.Models.SdhTerminalModel pTerminal)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TerminalsController.SaveTerminalInfo(pTerminal);
        }

        /// <summary>
        /// The route and the callee share the spelling UpdatePosSeperatorIndexes, which clients
        /// must match; route matching ignores letter case but not spelling.
        /// </summary>
        [Route("~/POSApp/UpdatePosSeperatorIndexes")]
        [HttpPost]
        public async Task<bool> UpdatePosSeperatorIndexes([FromBody] Infrastructure.Common.Models.SdhPosTabModel pTable)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TablesController.UpdatePosSeperatorIndexes(pTable);
        }

        /// <summary>
        /// Uses POST so the list of reservation IDs can travel as a JSON array in the body.
        /// </summary>
        [Route("~/POSApp/GetPOSReservationProducts")]
        [HttpPost]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.ReservationProductDetails>> GetPOSReservationProducts([FromBody] System.Collections.Generic.List<int> pResIDs)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ReservationsController.GetPOSReservationProducts(pResIDs);
        }

        /// <summary>
        /// Synchronous. It returns PosSwopDetails entries, the same type SwopPosProducts below
        /// accepts in its body.
        /// </summary>
        [Route("~/POSApp/LoadPosSwopProducts")]
        [HttpPost]
        public System.Collections.Generic.List<Infrastructure.Common.Structs.PosSwopDetails> LoadPosSwopProducts([FromBody] System.Collections.Generic.List<Infrastructure.Common.Models.SdhTransactionModel> pTrans)
        {
            return BelraBex.Point_Of_Sale.Controllers.ProductsController.LoadPosSwopProducts(pTrans);
        }

        /// <summary>
        /// The swap list is in the body; the reservation transaction ID, auto-adjust flag and user
        /// come from the query.
        /// </summary>
        [Route("~/POSApp/SwopPosProducts")]
        [HttpPost]
        public async Task<bool> SwopPosProducts([FromBody] System.Collections.Generic.List<Infrastructure.Common.Structs.PosSwopDetails> pPosProducts, [FromQuery] int pResTransactionsID, [FromQuery] bool pDoAutoAdjust, [FromQuery] int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ProductsController.SwopPosProducts(pPosProducts, pResTransactionsID, pDoAutoAdjust, pActiveUserID);
        }

        /// <summary>
        /// The payments list comes from the body and the cashup ID from the query.
        /// </summary>
        [Route("~/POSApp/SavePOSCashupPayments")]
        [HttpPost]
        public async Task<bool> SavePOSCashupPayments([FromBody] System.Collections.Generic.List<Infrastructure.Common.Structs.UserCashupPayments> pCashupUserPayments, [FromQuery] int pCashupID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.CashupController.SavePOSCashupPayments(pCashupUserPayments, pCashupID);
        }

        /// <summary>
        /// The ActivityDetails body goes unchanged to ActivityLogsController.AddAppActivity.
        /// </summary>
        [Route("~/POSApp/AddAppActivity")]
        [HttpPost]
        public async Task<bool> AddAppActivity([FromBody] Infrastructure.Common.Structs.ActivityDetails pActivityData)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ActivityLogsController.AddAppActivity(pActivityData);
        }

        /// <summary>
        /// Uses POST so the IDs of the transactions to load can be sent as a body array.
        /// </summary>
        [Route("~/POSApp/GetPOSTransactions")]
        [HttpPost]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdhTransactionModel>> GetPOSTransactions([FromBody] System.Collections.Generic.List<int> pTranIDs)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.GetPOSTransactions(pTranIDs);
        }

        /// <summary>
        /// Not marked async: the Task from TablesController.CloseTable is returned directly. The
        /// route ClosePOSTable maps to CloseTable, which receives the table model, user, activity
        /// text, API value and invoice flag.
        /// </summary>
        [Route("~/POSApp/ClosePOSTable")]
        [HttpPost]
        public Task<Infrastructure.Common.Structs.TableSaveStruct> ClosePOSTable([FromBody] Infrastructure.Common.Models.SdhPosTabModel pTable, [FromQuery] int pActiveUserID, [FromQuery] string pActivityStr, [FromQuery] string pLordaliaAPI, [FromQuery] bool pSaveInvoice)
        {
            return BelraBex.Point_Of_Sale.Controllers.TablesController.CloseTable(pTable, pActiveUserID, pActivityStr, pLordaliaAPI, pSaveInvoice);
        }

        /// <summary>
        /// The transactions to void come in the body; the tab, active user and supervisor IDs come
        /// from the query.
        /// </summary>
        [Route("~/POSApp/VoidPOSUnprocessed")]
        [HttpPost]
        public async Task<Infrastructure.Common.Structs.POSVoidResponseStruct> VoidPOSUnprocessed([FromBody] System.Collections.Generic.List<Infrastructure.Common.Models.SdhTransactionModel> pTrans, [FromQuery] int pPosTabID, [FromQuery] int pActiveUserID, [FromQuery] int pSuperVisorUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.VoidPOSUnprocessed(pTrans, pPosTabID, pActiveUserID, pSuperVisorUserID);
        }

        /// <summary>
        /// Takes nine inputs: one body list and eight query values, including the free-text
        /// pTransLog and pReason, which need URL encoding.
        /// </summary>
        [Route("~/POSApp/VoidPOSTransactions")]
        [HttpPost]
        public async Task<Infrastructure.Common.Structs.POSVoidResponseStruct> VoidPOSTransactions([FromBody] System.Collections.Generic.List<Infrastructure.Common.Models.SdhTransactionModel> pTransList, [FromQuery] string pTransLog, [FromQuery] string pReason, [FromQuery] bool pUpdateStock, [FromQuery] int pPosTabID, [FromQuery] int pPosTabUserID, [FromQuery] int pPosTerminalID, [FromQuery] int pActiveUserID, [FromQuery] int pSuperVisorUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.VoidPOSTransactions(pTransList, pTransLog, pReason, pUpdateStock, pPosTabID, pPosTabUserID, pPosTerminalID, pActiveUserID, pSuperVisorUserID);
        }

        /// <summary>
        /// Synchronous. The transaction list from the body goes to
        /// TransactionsController.ReEnterIntoStock.
        /// </summary>
        [Route("~/POSApp/ReEnterIntoStock")]
        [HttpPost]
        public bool ReEnterIntoStock([FromBody] System.Collections.Generic.List<Infrastructure.Common.Models.SdhTransactionModel> pTransList)
        {
            return BelraBex.Point_Of_Sale.Controllers.TransactionsController.ReEnterIntoStock(pTransList);
        }

        /// <summary>
        /// The search criteria come in the body; the matching DeliveryContact list is built by
        /// DeliveryController.
        /// </summary>
        [Route("~/POSApp/DeliveryPersonSearch")]
        [HttpPost]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.DeliveryContact>> DeliveryPersonSearch([FromBody] Infrastructure.Common.Structs.ContactSearchCriteria pCriteria)
        {
            return await BelraBex.Point_Of_Sale.Controllers.DeliveryController.DeliveryPersonSearch(pCriteria);
        }

        /// <summary>
        /// Returns the int produced by DeliveryController.SaveDelivery for the posted delivery.
        /// </summary>
        [Route("~/POSApp/SaveDelivery")]
        [HttpPost]
        public async Task<int> SaveDelivery([FromBody] Infrastructure.Common.Models.PosDeliveryModel pDelivery, [FromQuery] int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.DeliveryController.SaveDelivery(pDelivery, pActiveUserID);
        }

        /// <summary>
        /// The query parameters are declared before the body parameter; declaration order has no
        /// effect on binding sources.
        /// </summary>
        [Route("~/POSApp/SaveTakeOutContact")]
        [HttpPost]
        public async Task<bool> SaveTakeOutContact([FromQuery] int pPosTabID, [FromQuery] int pActiveUserID, [FromBody] Infrastructure.Common.Structs.POSTakeoutContactModel pContact)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TakeoutContactController.SaveTakeOutContact(pPosTabID, pActiveUserID, pContact);
        }
        
        /// <summary>
        /// The search values come as a body array and pAccTypeFilter and pStaffOnly from the query.
        /// RemoteResLordaliaAccounts further down takes the same three inputs.
        /// </summary>
        [Route("~/POSApp/GetAccounts")]
        [HttpPost]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.POSAccountsListStruct>> GetAccounts([FromBody] System.Collections.Generic.List<string> pSearchVals, [FromQuery] int pAccTypeFilter, [FromQuery] bool pStaffOnly)
        {
            return await BelraBex.Point_Of_Sale.Controllers.AccountsController.GetAccounts(pSearchVals, pAccTypeFilter, pStaffOnly);
        }

        /// <summary>
        /// A single transaction model arrives in the body; the bool is the callee's answer.
        /// </summary>
        [Route("~/POSApp/TransactionHasModifiers")]
        [HttpPost]
        public async Task<bool> TransactionHasModifiers([FromBody] Infrastructure.Common.Models.SdhTransactionModel pTran)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.TransactionHasModifiers(pTran);
        }

        /// <summary>
        /// The whole refund description comes in the body as a POSRefundStruct; no query values are
        /// used.
        /// </summary>
        [Route("~/POSApp/AddPOSRefund")]
        [HttpPost]
        public async Task<bool> AddPOSRefund([FromBody] Infrastructure.Common.Structs.POSRefundStruct pRefund)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.AddPOSRefund(pRefund);
        }

        /// <summary>
        /// Reservation IDs come from the body and the RoomTag list is built by
        /// ReservationsController.
        /// </summary>
        [Route("~/POSApp/GetPosTabRoomsList")]
        [HttpPost]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.RoomTag>> GetPosTabRoomsList([FromBody] System.Collections.Generic.List<int> pResIDs)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ReservationsController.GetPosTabRoomsList(pResIDs);
        }

        /// <summary>
        /// Returns the POSChargeResponse from ChargePOSTransactionProduct unchanged.
        /// </summary>
        [Route("~/POSApp/ChargePOSTransactionProduct")]
        [HttpPost]
        public async Task<Infrastructure.Common.Structs.POSChargeResponse> ChargePOSTransactionProduct([FromBody] Infrastructure.Common.Structs.POSProductChargeStruct pProductChargeStruct)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.ChargePOSTransactionProduct(pProductChargeStruct);
        }

        /// <summary>
        /// The rules list is the body, and the product, rate name, tab, terminal number and user
        /// are five query values.
        /// </summary>
        [Route("~/POSApp/ChargeRateRuleDiscount")]
        [HttpPost]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdhTransactionModel>> ChargeRateRuleDiscount([FromBody] System.Collections.Generic.List<Infrastructure.Common.Models.SdlModifierRulesModel> pRules, [FromQuery] int pProductID, [FromQuery] int pRateNameID, [FromQuery] int pPosTabID, [FromQuery] string pTerminalNo, [FromQuery] int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.ChargeRateRuleDiscount(pRules, pProductID, pRateNameID, pPosTabID, pTerminalNo, pActiveUserID);
        }

        /// <summary>
        /// Carries both the active user and a super user ID in the query alongside the transaction
        /// body.
        /// </summary>
        [Route("~/POSApp/EditRepeatTransaction")]
        [HttpPost]
        public async Task<bool> EditRepeatTransaction([FromBody] Infrastructure.Common.Models.SdhTransactionModel pTran, [FromQuery] int pPosTabID, [FromQuery] int pActiveUserID, [FromQuery] int pSuperUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.EditRepeatTransaction(pTran, pPosTabID, pActiveUserID, pSuperUserID);
        }

        /// <summary>
        /// pProductCharged is a DateTime from the query, parsed in the invariant culture like the
        /// other date inputs.
        /// </summary>
        [Route("~/POSApp/PosRateRuleValid")]
        [HttpPost]
        public async Task<bool> PosRateRuleValid([FromBody] Infrastructure.Common.Models.SdlPOSRateRulesModel pPOSRateRule, [FromQuery] string pTerminalNo, [FromQuery] DateTime pProductCharged, [FromQuery] int pPosTabID, [FromQuery] int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.RateRulesController.PosRateRuleValid(pPOSRateRule, pTerminalNo, pProductCharged, pPosTabID, pActiveUserID);
        }

        /// <summary>
        /// The exclusions list is the body, and the product, transaction, user and terminal number
        /// come from the query.
        /// </summary>
        [Route("~/POSApp/CreateRecipeExclusions")]
        [HttpPost]
        public async Task<bool> CreateRecipeExclusions([FromBody] System.Collections.Generic.List<Infrastructure.Common.Structs.RecipeExclusionsStruct> pRecipeList, [FromQuery] int pProductID, [FromQuery] int pTranID, [FromQuery] int pActiveUserID, [FromQuery] string pTerminalNo)
        {
            return await BelraBex.Point_Of_Sale.Controllers.ProductsController.CreateRecipeExclusions(pRecipeList, pProductID, pTranID, pActiveUserID, pTerminalNo);
        }

        /// <summary>
        /// Synchronous. It takes the same PosRateRulesStruct that ChargePosRateRules below accepts.
        /// </summary>
        [Route("~/POSApp/GetValidPOSRateRules")]
        [HttpPost]
        public System.Collections.Generic.List<Infrastructure.Common.Models.SdlPOSRateRulesModel> GetValidPOSRateRules([FromBody] Infrastructure.Common.Structs.PosRateRulesStruct pPosRateRulesStruct)
        {
            return BelraBex.Point_Of_Sale.Controllers.RateRulesController.GetValidPOSRateRules(pPosRateRulesStruct);
        }

        /// <summary>
        /// The whole PosRateRulesStruct from the body is forwarded to
        /// RateRulesController.ChargePosRateRules.
        /// </summary>
        [Route("~/POSApp/ChargePosRateRules")]
        [HttpPost]
        public async Task<bool> ChargePosRateRules([FromBody] Infrastructure.Common.Structs.PosRateRulesStruct pChargePosRateRulesStruct)
        {
            return await BelraBex.Point_Of_Sale.Controllers.RateRulesController.ChargePosRateRules(pChargePosRateRulesStruct);
        }

        /// <summary>
        /// pVoidRateRule carries no source attribute, so [ApiController] inference binds this
        /// complex type from the body; the other six inputs are explicit query values.
        /// </summary>
        [Route("~/POSApp/VoidRateRulesSpecial")]
        [HttpPost]
        public async Task<bool> VoidRateRulesSpecial(Infrastructure.Common.Structs.VoidRateRuleStruct pVoidRateRule, [FromQuery] int pQty, [FromQuery] bool pUpdateStock, [FromQuery] int pPosTabID, [FromQuery] int pSuperVisorUserID, [FromQuery] int pActiveUserID, [FromQuery] int pPosTerminalID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.RateRulesController.VoidRateRulesSpecial(pVoidRateRule, pQty, pUpdateStock, pPosTabID, pSuperVisorUserID, pActiveUserID, pPosTerminalID);
        }

        /// <summary>
        /// Returns the int produced by PayoutsController.SavePayout for the posted payout.
        /// </summary>
        [Route("~/POSApp/SavePayout")]
        [HttpPost]
        public async Task<int> SavePayout([FromBody] Infrastructure.Common.Structs.CreatePayoutModel pData)
        {
            return await BelraBex.Point_Of_Sale.Controllers.PayoutsController.SavePayout(pData);
        }

        /// <summary>
        /// The route and the callee both spell UpdatePOSTransProcessMessage, while the list element
        /// type uses the spelling POSProccessMessageStruct.
        /// </summary>
        [Route("~/POSApp/UpdatePOSTransProcessMessage")]
        [HttpPost]
        public async Task<bool> UpdatePOSTransProcessMessage([FromBody] System.Collections.Generic.List<Infrastructure.Common.Structs.POSProccessMessageStruct> pProccessList)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.UpdatePOSTransProcessMessage(pProccessList);
        }

        /// <summary>
        /// The tab ID comes from the query and the transaction IDs from the body array.
        /// </summary>
        [Route("~/POSApp/TransactionRateRuleApplied")]
        [HttpPost]
        public async Task<bool> TransactionRateRuleApplied([FromQuery] int pPosTabID, [FromBody] System.Collections.Generic.List<int> pTransIDs)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.TransactionRateRuleApplied(pPosTabID, pTransIDs);
        }

        /// <summary>
        /// The payout transaction IDs come from the body and the acting user from the query.
        /// </summary>
        [Route("~/POSApp/ReversePayouts")]
        [HttpPost]
        public async Task<bool> ReversePayouts([FromBody] System.Collections.Generic.List<int> pTransactionsIDs, [FromQuery] int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.PayoutsController.ReversePayouts(pTransactionsIDs, pActiveUserID);
        }

        /// <summary>
        /// A synchronous GET that returns the MessagesResponseStruct from
        /// VenueController.HybridPOSDataBaseBackUp as is.
        /// </summary>
        [Route("~/POSApp/HybridPOSDataBaseBackUp")]
        [HttpGet]
        public MessagesResponseStruct HybridPOSDataBaseBackUp(int pVenueID)
        {
            return BelraBex.Point_Of_Sale.Controllers.VenueController.HybridPOSDataBaseBackUp(pVenueID);
        }

        /// <summary>
        /// pFile travels in the query string, so the client must URL-encode characters such as
        /// spaces or backslashes.
        /// </summary>
        [Route("~/POSApp/RestoreHybridPOSDatabase")]
        [HttpGet]
        public MessagesResponseStruct RestoreHybridPOSDatabase(string pFile)
        {
            return BelraBex.Point_Of_Sale.Controllers.VenueController.RestoreHybridPOSDatabase(pFile);
        }


        /// <summary>
        /// A GET with a complex parameter and no source attribute: under [ApiController] inference,
        /// DevicePaymentData binds from the request body, not from the query.
        /// </summary>
        [Route("~/POSApp/AddPOSDeviceRefund")]
        [HttpGet]
        public async Task<Infrastructure.Common.Structs.POSResponseStruct> AddPOSDeviceRefund(Infrastructure.Common.Structs.DevicePaymentData pRefund)
        {
            return await BelraBex.Point_Of_Sale.Controllers.TransactionsController.AddPOSDeviceRefund(pRefund);
        }

        #region Employee Account
        /// <summary>
        /// Returns the bool from EmployeeAccountsController.AllowEmployeeAccount for pUserID.
        /// </summary>
        [Route("~/POSApp/EmployeeAccount/Allow")]
        [HttpGet]
        public async Task<bool> AllowEmployeeAccount(int pUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.EmployeeAccountsController.AllowEmployeeAccount(pUserID);
        }

        /// <summary>
        /// The route segment IsStaffAccount maps to EmployeeAccountsController.IsStaffAcc.
        /// </summary>
        [Route("~/POSApp/EmployeeAccount/IsStaffAccount")]
        [HttpGet]
        public async Task<bool> IsStaffAcc(int pAccountID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.EmployeeAccountsController.IsStaffAcc(pAccountID);
        }

        /// <summary>
        /// The tab and acting user are forwarded to ApplyStaffAmountToTable; no amount is sent by
        /// the client.
        /// </summary>
        [Route("~/POSApp/EmployeeAccount/ApplyAmountToTable")]
        [HttpGet]
        public async Task<bool> ApplyStaffAmountToTable(int pPOSTabID, int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.EmployeeAccountsController.ApplyStaffAmountToTable(pPOSTabID, pActiveUserID);
        }

        /// <summary>
        /// The string pName travels in the query beside the tab, account and user IDs.
        /// </summary>
        [Route("~/POSApp/EmployeeAccount/Allocate")]
        [HttpGet]
        public async Task<bool> AllocateTableToAccount(int pPOSTabID, int pAccountID, string pName, int pActiveUserID)
        {
            return await BelraBex.Point_Of_Sale.Controllers.EmployeeAccountsController.AllocateTableToAccount(pPOSTabID, pAccountID, pName, pActiveUserID);
        }

        #endregion Employee Account

        #region RemoteReservations

        /// <summary>
        /// Synchronous; the enum comes from RemoteReservationsWrapper.GetResTypeEnum.
        /// </summary>
        [Route("~/POSApp/RemoteRes/SystemType")]
        [HttpGet]
        public Infrastructure.Common.Enums.RemoteResTypeEnum RemoteResGetSystemType()
        {
            return BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.RemoteReservationsWrapper.GetResTypeEnum();
        }

        /// <summary>
        /// Synchronous bool from RemoteReservationsWrapper.GetResIsActive.
        /// </summary>
        [Route("~/POSApp/RemoteRes/IsActive")]
        [HttpGet]
        public bool RemoteResIsActive()
        {
            return BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.RemoteReservationsWrapper.GetResIsActive();
        }

        /// <summary>
        /// The setup comes from VenueController, not from the remote reservation wrapper used by
        /// the two actions above.
        /// </summary>
        [Route("~/POSApp/RemoteRes/Setup")]
        [HttpGet]
        public POSRemoteRes GetRemoteReservationsSetup()
        {
            return BelraBex.Point_Of_Sale.Controllers.VenueController.GetPOSRemoteResSetup();
        }

        [Route("~/POSApp/RemoteRes/GetLordaliaInHouseGuests")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Structs.POSRemoteResInHouseGuests> RemoteResLordaliaInHouseGuests()
        {
            // A new LordaliaRemoteReservationsController is created for each request, so no
            // instance is shared between calls through this action.
            BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.LordaliaRemoteReservationsController _LordaliaRes = new BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.LordaliaRemoteReservationsController();

            return _LordaliaRes.GetInHouseGuests();
        }

        [Route("~/POSApp/RemoteRes/GetNightsBridgeInHouseGuests")]
        [HttpGet]
        public System.Collections.Generic.List<Infrastructure.Common.Structs.POSNightsBridgeInHouseRoom> RemoteResNightsBridgeInHouseGuests()
        {
            // The generic argument POSNightsBridgeInHouseRoom is the element type the action
            // declares for its returned list.
            BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.NightsBridgeRemoteReservationsController _NBRes = new BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.NightsBridgeRemoteReservationsController();

            return _NBRes.GetInHouseGuests<Infrastructure.Common.Structs.POSNightsBridgeInHouseRoom>();
        }

        /// <summary>
        /// A POST with no source attributes: inference binds the list from the body and the int and
        /// bool from the query. This matches the split used by GetAccounts above.
        /// </summary>
        [Route("~/POSApp/RemoteRes/GetLordaliaAccounts")]
        [HttpPost]
        public System.Collections.Generic.List<Infrastructure.Common.Structs.POSAccountsListStruct> RemoteResLordaliaAccounts(int pAccTypeFilter, bool pStaffOnly, System.Collections.Generic.List<string> pSearchVals)
        {
            BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.LordaliaRemoteReservationsController _LordaliaRes = new BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.LordaliaRemoteReservationsController();

            return _LordaliaRes.GetRemoteAccounts(pAccTypeFilter, pStaffOnly, pSearchVals);
        }
        
        [Route("~/POSApp/RemoteRes/GetAccountBalance")]
        [HttpGet]
        public decimal RemoteResAccountBalance(int pAccID)
        {
            // As in the other remote actions, a fresh controller instance serves only this one
            // call.
            BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.LordaliaRemoteReservationsController _LordaliaRes = new BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.LordaliaRemoteReservationsController();

            return _LordaliaRes.GetRemoteAccountBalance(pAccID);
        }

        /// <summary>
        /// Eleven parameters with no attributes. The ten simple values come from the query, and the
        /// dictionary is inferred from the JSON body: a body of {"12": 34} binds to one entry
        /// mapping 12 to 34.
        /// </summary>
        [Route("~/POSApp/RemoteRes/PostLordaliaTable")]
        [HttpPost]
        public async Task<object> RemoteResPostLordaliaTable(int pPosTabID,
                                                     int pExternalReservationID,
                                                     string pName,
                                                     int pReservationID,
                                                     string pAccNumber,
                                                     int pRemoteResContID,
                                                     int pRemoteResAccID,
                                                     int pActiveUserID,
                                                     string pLordaliaAPI,
                                                     bool pDoInvoice,
                                                     System.Collections.Generic.Dictionary<int, int> pSwappedTransactions)
        {
            BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.LordaliaRemoteReservationsController _LordaliaRes = new BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.LordaliaRemoteReservationsController();
            // Two values are renamed on the way in: pRemoteResAccID fills ExternalResAccID and
            // pRemoteResContID fills ExternalResContID. pActiveUserID and pLordaliaAPI are not put
            // in the struct but passed to PostTable alongside it.
            Infrastructure.Common.Structs.LordaliaPostingsStruct pData = new Infrastructure.Common.Structs.LordaliaPostingsStruct()
            {
                PosTabID = pPosTabID,
                ExternalReservationID = pExternalReservationID,
                Name = pName,
                ReservationID = pReservationID,
                AccNumber = pAccNumber,
                ExternalResAccID = pRemoteResAccID,
                ExternalResContID = pRemoteResContID,
                DoInvoice = pDoInvoice,
                SwappedTransactions = pSwappedTransactions
            };
            Infrastructure.Common.Structs.RemotePostingResponse _Resp = await _LordaliaRes.PostTable(pData, pActiveUserID, pLordaliaAPI);

            // The declared return type is object, so the response is serialized from the
            // RemotePostingResponse instance.
            return _Resp;
        }

        /// <summary>
        /// Runs synchronously. The three simple values come from the query and the room struct from
        /// the body by inference.
        /// </summary>
        [Route("~/POSApp/RemoteRes/PostNightsbridgeTable")]
        [HttpPost]
        public object RemoteResPostNightsBridgeTable(int pPosTabID,
                                                     int pExternalReservationID,
                                                     string pName,
                                                     int pActiveUserID,
                                                     string pLordaliaAPI,
                                                     Infrastructure.Common.Structs.POSNightsBridgeInHouseRoom pNightsBridgeInHouseRoom)
        {
            POSResponseStruct fResult = new POSResponseStruct() { Result = false, ResponseMessage = "Client could not connect to Remote System!" };

            // Only the tab ID and the room struct go into the postings struct; the user and API
            // value are passed to PostTable as separate arguments.
            Infrastructure.Common.Structs.NightsBridgePostingsStruct pData = new Infrastructure.Common.Structs.NightsBridgePostingsStruct()
            {
                PosTabID = pPosTabID,
                NightsBridgeRes = pNightsBridgeInHouseRoom
            };

            BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.NightsBridgeRemoteReservationsController _NBRes = new BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers.NightsBridgeRemoteReservationsController();

            // PostTable's bool becomes Result and its out string becomes ResponseMessage, so the
            // client sees whatever text PostTable wrote, on success as well as failure.
            fResult.Result=_NBRes.PostTable(pData, pActiveUserID, pLordaliaAPI, out string pErrorResponse);

            fResult.ResponseMessage = pErrorResponse;

            return fResult;
        }
        #endregion RemoteReservations

        #region Printing

        /// <summary>
        /// Returns the display list of the slip queue from SlipQueueDisplayController with no
        /// inputs.
        /// </summary>
        [Route("~/POSApp/Slips/Queue")]
        [HttpGet]
        public async Task<System.Collections.Generic.List<Infrastructure.Common.Structs.POSSlipQueueDisplayModel>> GetPrintingQueueDisplay()
        {
            return await BelraBex.Point_Of_Sale.Controllers.Slip_Controllers.SlipQueueDisplayController.GetPrintingQueueDisplay();
        }

        /// <summary>
        /// The print details from the body are handed to
        /// StandalonePrintingController.ProcessStandaloneSlips.
        /// </summary>
        [Route("~/POSApp/Slips/ProcessStandaloneSlips")]
        [HttpPost]
        public async Task<bool> ProcessStandaloneSlips([FromBody] Infrastructure.Common.Structs.POSPrintDetails pPrintDetails)
        {
            return await BelraBex.Point_Of_Sale.Controllers.Slip_Controllers.StandalonePrintingController.ProcessStandaloneSlips(pPrintDetails);
        }

        /// <summary>
        /// The cashup printing model from the body is forwarded unchanged.
        /// </summary>
        [Route("~/POSApp/Slips/ProcessStandaloneCashups")]
        [HttpPost]
        public async Task<bool> ProcessStandaloneCashups([FromBody] Infrastructure.Common.Models.PrintingModel.CashupPrintingModel pData)
        {
            return await BelraBex.Point_Of_Sale.Controllers.Slip_Controllers.StandalonePrintingController.ProcessStandaloneCashups(pData);
        }

        /// <summary>
        /// The docket model from the body goes to
        /// StandalonePrintingController.ProcessStandaloneDockets.
        /// </summary>
        [Route("~/POSApp/Slips/ProcessStandaloneDockets")]
        [HttpPost]
        public async Task<bool> ProcessStandaloneDockets([FromBody] Infrastructure.Common.Models.PrintingModel.DocketModel pData)
        {
            return await BelraBex.Point_Of_Sale.Controllers.Slip_Controllers.StandalonePrintingController.ProcessStandaloneDockets(pData);
        }

        [Route("~/POSApp/Slips/ProcessStandaloneCashDrawers")]
        [HttpGet]
        public async Task<bool> ProcessStandaloneCashDrawers(int pUserID,int pPosTerminalID)
        {
            // pStandalone is passed by name and fixed to true for this route; the user and
            // terminal come from the query.
            return await BelraBex.Point_Of_Sale.Controllers.Slip_Controllers.StandalonePrintingController.ProcessStandaloneCashDrawers(pUserID, pPosTerminalID,pStandalone:true);
        }

        [Route("~/POSApp/Slips/ProcessStandalonePayouts")]
        [HttpPost]
        public async Task<bool> ProcessStandalonePayouts([FromBody] Infrastructure.Common.Models.PrintingModel.PayoutPrintModel pData)
        {
            // The payout print model from the body is forwarded unchanged.
            return await BelraBex.Point_Of_Sale.Controllers.Slip_Controllers.StandalonePrintingController.ProcessStandalonePayouts(pData);
        }


        [Route("~/POSApp/Slips/UpdatePrinterQueue")]
        [HttpPost]
        public async Task<bool> UpdatePOSPrinterQueue([FromQuery] int pVenueID, [FromBody] Infrastructure.Common.Models.PrintingModel.UpdateQueueModel pData)
        {
            // The single queue update from the body is wrapped in a one-element list, because
            // SlipQueueController.UpdatePOSPrinterQueue takes a list.
            var _Data = new System.Collections.Generic.List<Infrastructure.Common.Models.PrintingModel.UpdateQueueModel>() { pData };
            var a = await BelraBex.Point_Of_Sale.Controllers.Slip_Controllers.SlipQueueController.UpdatePOSPrinterQueue(_Data);

            return a;
        }

        [Route("~/POSApp/Slips/ReprintSlipFromQueue")]
        [HttpGet]
        public async Task<bool> ReprintSlipFromQueue(int pQueueID)
        {
            // Forwards the queue ID to StandalonePrintingController.ReprintSlipFromQueue and
            // returns its bool.
            return await BelraBex.Point_Of_Sale.Controllers.Slip_Controllers.StandalonePrintingController.ReprintSlipFromQueue(pQueueID);
        }

        #endregion Printing
    }
}
