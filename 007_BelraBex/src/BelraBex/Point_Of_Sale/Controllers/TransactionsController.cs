/*
 * Serves the point-of-sale tab screens. It reads a tab's transaction lines for display and records
 * payments, gratuities, discounts, refunds, returns, product charges, quantity and price edits,
 * voids, and transfers of a tab to rooms or accounts. Most methods build an SdhTransactionModel,
 * fill in amounts, taxes and user fields, then pass it to SaveNewTransaction or to the
 * SdhTransaction edit and cancel helpers, and record the action through ActivityLogsController.
 * Display lists mix stored rows with marker rows: TransactionID -1 marks an allocation to a room
 * or account, and -2 marks a comment or separator line. A payment saved after its table closed is
 * undone through ReverseTransactionsAfterTableClosed, which splits the late rows into unprocessed
 * and processed rows and voids each group by its own path.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using PaymentDevices.Common.Enums;
//using BelraBex.Coordinator;
using BelraBex.ESD.Malawi;
//using BelraBex.ESD.Zimbabwe;
//using BelraBex.Hosted;
using BelraBex.Point_Of_Sale.Controllers.Remote_Reservation_Controllers;
using BelraBex.Point_Of_Sale.Controllers.Slip_Controllers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
//using System.Runtime.Remoting.Channels;
using System.Security.Policy;
using System.Threading.Tasks;
//using BelraBex.Properties;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// Holds no instance state; every member is static, and anything shared between calls lives in
    /// SdlCache or the database rather than in fields of this class.
    /// </summary>
    public class TransactionsController
    {
        /// <summary>
        /// Internal Payment Reason to tell calling party, Table Was already closed
        /// </summary>
        public const string TableAlreadyClosedChangeReason = "Table was already closed";

        /// <summary>
        /// Get all POSTransactions for view, and load all pending
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <returns></returns>
        public static async Task<List<POSTransactionDisplay>> GetTransactions(
            int pPosTabID, bool pClosedTable, string pSeparatorText)
        {
            // Rows are appended in display order. Each stored line comes first, then its comment
            // lines, then an optional separator. Allocation rows from the second and third result
            // sets follow after all line items.
            var trans = new List<POSTransactionDisplay>();
            SdhPosTabModel posTab = null;
            // The tab is loaded only when the configured device ID equals 10. Otherwise posTab
            // stays null and every line is treated as the Citizen buyer invoice type when its
            // levies are added.
            if (SdlCache.Interfaces.ESDDeviceID == 10)
            {
                posTab = await SdhPosTab.Load(pPosTabID);
            }

            // The account table name comes from the cache and is spliced into the SQL text,
            // because a table name cannot be passed as a parameter. The same name is reused in all
            // three statements below.
            var pendingTableName = SdlCache.GetSharedTableName("SdAccounts");
            // Result set one holds the tab's own lines, excluding levy rows and cancelled rows.
            // The reader reads by ordinal, so the select list order is fixed: 2 Quantity, 4
            // Amount, 5 TransactionID, 6 IsPOSPrinted, 7 POSComment, 8 DateCreated, 9
            // SellingOptions, 13 HasBeenPlated, 14 Modifier_TransactionID, 15 PlateControlled, 16
            // PosRateRuleID, 18 PaymentTypeID, 19 ExpenseTypeID, 20 ProcessMessage, 21
            // ReturnedType, 22 POSRateRuleTransactionID. Levy amounts are added back to each line
            // later through addLevyAmountToTotal.
            var sql = " SELECT Comments " 
                      + " ,(SELECT ProductID FROM SdReservations WITH (NOLOCK) WHERE ReservationId = Room_ProductID) AS ProductID " 
                      + " ,Quantity "
                      + " ,UnitPrice " 
                      + " ,Amount " 
                      + " ,TransactionID " 
                      + " ,IsPOSPrinted "
                      + " ,POSComment "
                      + " ,DateCreated "
                      + " ,(SELECT SellingOptions FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=SdTransactions.ProductID) " 
                      + "  AS SellingOptions "
                      + " ,ReservationID "
                      + " ,LevyID "
                      + " ,CategoryID "
                      + " ,HasBeenPlated "
                      + " ,Modifier_TransactionID "
                      + " ,(SELECT PT.PlateControl FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID=SdTransactions.CategoryID) "
                      + " AS PlateControlled "
                      + " ,PosRateRuleID "
                      + " ,ProcessMessage "
                      + " ,PaymentTypeID"
                      + " ,ExpenseTypeID"
                      + " ,ProcessMessage"
                      + " ,ReturnedType "
                      + " ,POSRateRuleTransactionID " 
                      + " FROM SdTransactions WITH (NOLOCK)"
                      + " WHERE PosTabID=@PosTabID"
                      + " AND Cancel_TransactionID IS NULL"
                      + " AND LevyID IS NULL "
                      + " ORDER BY DateCreated";

            // Result set two lists untransferred, uncancelled amounts allocated to reservations,
            // as one row per reservation, account and rate-rule link. For a closed table, a
            // tab-level external reservation also qualifies, and the account name also resolves
            // through the tab's external account. The tab name is added as column 5, which moves
            // the rate-rule link to column 6.
            if (pClosedTable)
            {
                sql += " SELECT AccountID "
                      + " ,ReservationID " 
                      + " ,SUM(UnitPrice) "
                      + " ,SUM(Amount) "
                      + " ,(CASE WHEN SdTransactions.AccountID IS NOT NULL OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) " 
                      + " WHERE SdPosTabs.PosTabID=@PosTabID) IS NOT NULL)) THEN (SELECT A.Name FROM " + pendingTableName + " A WITH (NOLOCK) WHERE A.AccountID=SdTransactions.AccountID OR ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs " 
                      + " WHERE SdPosTabs.PosTabID=@PosTabID) IS NOT NULL)) END) AS AccountName " 
                      + " ,(SELECT Name FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID=@PosTabID) "
                      + " AS PosTabName "
                      + " ,POSRateRuleTransactionID " 
                      + " FROM SdTransactions WITH (NOLOCK)" 
                      + " WHERE (ReservationID IS NOT NULL OR ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) " 
                      + " WHERE SdPosTabs.PosTabID=@PosTabID) IS NOT NULL)) AND PosTabID=@PosTabID" 
                      + " AND IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND Cancel_TransactionID IS NULL" 
                      + " GROUP BY ReservationID,AccountID,POSRateRuleTransactionID";
            }
            else
            {
                // Open-table variant: only rows with their own ReservationID qualify, and column 5
                // is the rate-rule link. This is why the reader picks a different ordinal for that
                // link in each branch.
                sql += " SELECT AccountID "
                      + " ,ReservationID "
                      + " ,SUM(UnitPrice) "
                      + " ,SUM(Amount) "
                      + " ,(CASE WHEN SdTransactions.AccountID IS NOT NULL THEN (SELECT A.Name FROM " + pendingTableName + " A WITH (NOLOCK) WHERE A.AccountID=SdTransactions.AccountID) END) AS AccountName "
                      + " ,POSRateRuleTransactionID "
                      + " FROM SdTransactions WITH (NOLOCK)"
                      + " WHERE ReservationID IS NOT NULL AND PosTabID=@PosTabID"
                      + " AND IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND Cancel_TransactionID IS NULL"
                      + " GROUP BY ReservationID,AccountID,POSRateRuleTransactionID";
            }

            // Result set three lists account allocations that are not tied to any reservation,
            // grouped per account and rate-rule link. It yields nothing for a credit-note tab,
            // because CNOrigPosTabID must be NULL. Columns: 0 account name, 1 and 2 the sums, 3
            // tab name, 4 the tab's external account ID, 5 rate-rule link.
            sql += " SELECT (SELECT A.Name FROM " + pendingTableName + " A WITH (NOLOCK) WHERE A.AccountID=SdTransactions.AccountID) " 
                      + " ,SUM(UnitPrice) "
                      + " ,SUM(Amount) "
                      + " ,(SELECT Name FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID=@PosTabID) AS PosTabName " 
                      + " ,(SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID=@PosTabID) " 
                      + " ,POSRateRuleTransactionID " 
                      + " FROM SdTransactions WITH (NOLOCK)" 
                      + " WHERE (ReservationID IS NULL AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID=@PosTabID) IS NULL)) AND (AccountID IS NOT NULL OR ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) " 
                      + " WHERE SdPosTabs.PosTabID=@PosTabID) IS NOT NULL))" 
                      + " AND PosTabID=@PosTabID AND IsTransferred=" + DatabaseHandler.SQLBoolean(false) 
                      + " AND Cancel_TransactionID IS NULL AND ((SELECT SdPosTabs.CNOrigPosTabID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID=@PosTabID) IS NULL)" 
                      + " GROUP BY AccountID,POSRateRuleTransactionID";


            // One command carries all three SELECT statements. The single @PosTabID parameter
            // serves every reference to it, and NextResultAsync below steps from one statement's
            // rows to the next.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {

                DB.CreateCommand(sql);
                DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        var tran = new POSTransactionDisplay();

                        tran.Description = await DB.SQLGetString(SQLdta, 0);
                        // GetInt16 expects Quantity to come back as a 16-bit integer; a different
                        // column type throws at this read.
                        tran.Quantity = SQLdta.GetInt16(2);
                        // The buyer type comes from the tab loaded above when there is one, and is
                        // Citizen otherwise. It only decides whether addLevyAmountToTotal
                        // suppresses levies for this line.
                        var invoiceType = posTab != null && posTab.PosTabID > 0
                            ? posTab.BuyerInvoiceType
                            : (int) BuyerInvoiceType.Citizen;
                        var buyerinvoiceType = (BuyerInvoiceType) invoiceType;

                        tran.TransactionID = await DB.SQLGetId(SQLdta, 5);
                        // The displayed total is the line amount plus its levy rows. Those rows
                        // were filtered out of the query, so this is where they count again. For
                        // example, 100 with a levy row of 15 shows 115.
                        var levyTotal = await addLevyAmountToTotal(tran.TransactionID, await DB.SQLGetDecimal(SQLdta, 4),
                            buyerinvoiceType);
                        tran.Total = levyTotal;

                        // The unit price is derived from the levy-inclusive total rather than the
                        // stored UnitPrice column. Quantity 3 with total 45 gives 15; quantity 1
                        // or less shows the total itself.
                        tran.UnitPrice = tran.Quantity > 1 ? tran.Total / tran.Quantity : tran.Total;
                        tran.DateCreated = await DB.SQLGetDateTime(SQLdta, 8);
                        tran.IsPOSPrinted = await DB.SQLGetBoolean(SQLdta, 6);
                        tran.PosRateRuleID = await DB.SQLGetId(SQLdta, 16);
                        tran.SellingOptions = await DB.SQLGetString(SQLdta, 9);
                        // -1 marks line items in the display model as having no levy, since levy
                        // rows never reach this list as their own lines.
                        tran.LevyID = -1;
                        tran.Modifier_TransactionID = await DB.SQLGetId(SQLdta, 14);
                        tran.PlateControlled = await DB.SQLGetBoolean(SQLdta, 15);
                        tran.HasBeenPlated = await DB.SQLGetBoolean(SQLdta, 13);
                        tran.PaymentTypeID = await DB.SQLGetId(SQLdta, 18);
                        tran.ExpenseTypeID = await DB.SQLGetId(SQLdta, 19);
                        tran.ProcessMessage = await DB.SQLGetString(SQLdta, 20);
                        // GetByte expects ReturnedType as a single byte, and the value is cast
                        // straight to ReturnedTypes without a range check.
                        tran.ReturnedType = (ReturnedTypes)SQLdta.GetByte(21);
                        tran.POSRateRuleTransactionID = await DB.SQLGetId(SQLdta, 22);
                        trans.Add(tran);

                        //add description
                        foreach (string i in (await DB.SQLGetString(SQLdta, 7)).Split('\n'))
                        {
                            // Each non-empty line of POSComment becomes its own display row with
                            // ID -2 and the parent's date, so comments stay under their item.
                            // Empty pieces, such as the one after a trailing newline, are skipped.
                            if (!string.IsNullOrEmpty(i))
                            {
                                var newTran = new POSTransactionDisplay();
                                newTran.TransactionID = -2;
                                newTran.Description = i;
                                newTran.DateCreated = tran.DateCreated;
                                trans.Add(newTran);
                            }
                        }

                        // When separator text is given, the tab is reloaded for every item row,
                        // and a separator row is added when the current list length matches one of
                        // SeparatorIndexes. Comment rows count toward that length. For indexes {3}
                        // and rows item, comment, item, the separator lands after the third row.
                        if (!string.IsNullOrEmpty(pSeparatorText))
                        {
                            var posTabModel = new SdhPosTabModel();
                            posTabModel = await SdhPosTab.Load(pPosTabID);
                            if (posTabModel.SeparatorIndexes.Contains(trans.Count))
                            {
                                var separatorTran = new POSTransactionDisplay();
                                separatorTran.TransactionID = -2;
                                separatorTran.Description = pSeparatorText;
                                trans.Add(separatorTran);
                            }

                        }
                    }

                    //check if there are transactions to another room or account
                    if (await SQLdta.NextResultAsync())
                    {
                        // Each allocation row is shown as a negative amount, so it offsets the
                        // charges that were moved. 120 allocated to a room appears as -120, and
                        // the allocated part then nets to zero in a summed balance.
                        while (await SQLdta.ReadAsync())
                        {
                            var tran = new POSTransactionDisplay();
                            var accountID = await DB.SQLGetId(SQLdta, 0);
                            var reservationID = await DB.SQLGetId(SQLdta, 1);
                            // The rate-rule link sits at ordinal 6 in the closed-table query and
                            // at 5 in the open one. Closed tables also skip groups whose tab name
                            // ends with (CN).
                            if (pClosedTable)
                            {
                                tran.POSRateRuleTransactionID = await DB.SQLGetId(SQLdta, 6);
                                if ((await DB.SQLGetString(SQLdta, 5)).EndsWith("(CN)"))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                tran.POSRateRuleTransactionID = await DB.SQLGetId(SQLdta, 5);
                            }

                            // The label prefers the account name from column 4, then the guest
                            // name looked up for the reservation, and falls back to column 5 read
                            // as text.
                            string tmpStr = "Allocated To : ";
                            if (accountID > 0)
                            {
                                tmpStr += await DB.SQLGetString(SQLdta, 4);
                            }
                            else if (reservationID > 0)
                            {
                                tmpStr += await SdhReservation.GetGuestName(reservationID);
                            }
                            else
                            {
                                tmpStr += await DB.SQLGetString(SQLdta, 5);
                            }

                            // -1 marks a synthetic allocation row, not a stored transaction. Its
                            // quantity is 1, so its unit price and total are both the negated
                            // sums.
                            tran.TransactionID = -1;
                            tran.Description = tmpStr;
                            tran.Quantity = 1;
                            tran.UnitPrice = (await DB.SQLGetDecimal(SQLdta, 2)) * -1;
                            tran.Total = (await DB.SQLGetDecimal(SQLdta, 3)) * -1;
                            tran.IsPOSPrinted = true;
                            trans.Add(tran);
                        }
                    }
                    //check if there are transactions to another external account
                    if (await SQLdta.NextResultAsync())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // A positive external account ID on the tab switches the label to the
                            // remote-account wording. Otherwise the label is built from the
                            // account name in column 0.
                            var externalAccountID = await DB.SQLGetId(SQLdta, 4);
                            var isExternalAccount = externalAccountID > 0;
                            var description = await DB.SQLGetString(SQLdta, 0);

                            string tmpStr = "Allocated To : ";
                            if (isExternalAccount)
                            {
                                tmpStr = "Allocated To Remote Account";
                                IRemoteReservations remoteRes = RemoteReservationsWrapper.GetRemoteReservations();

                                // The remote lookup runs only when the remote reservations system
                                // reports the type tested here and is active. Accounts are fetched
                                // from the remote controller and matched on AccountNumber against
                                // the external account ID as text.
                                if (remoteRes.SystemType == RemoteResTypeEnum.Lordalia && remoteRes.IsActive())
                                {
                                    List<POSAccountsListStruct> remoteAccounts = new List<POSAccountsListStruct>();
                                    if (remoteAccounts.Count <= 0)
                                    {
                                        LordaliaRemoteReservationsController cntrler =
                                            new LordaliaRemoteReservationsController();
                                        remoteAccounts = cntrler.GetRemoteAccounts(-1, false, null);
                                    }

                                    if (remoteAccounts != null && remoteAccounts.Count > 0)
                                    {
                                        // When nothing matches, FirstOrDefault over this struct
                                        // list yields a default value. The null-conditional on
                                        // AccountNumber and the empty check then leave the generic
                                        // remote label in place.
                                        POSAccountsListStruct account = remoteAccounts.FirstOrDefault(A => A.AccountNumber == externalAccountID.ToString());
                                        if(!string.IsNullOrEmpty(account.AccountNumber?.Trim()))
                                            tmpStr = $"Allocated To : {account.Name}";
                                    }
                                }
                            }
                            else
                            {
                                // Accounts whose name ends with (CN) are left out of the display.
                                // Otherwise the name is appended to the label prefix.
                                if (description.EndsWith("(CN)"))
                                    continue;
                                else
                                    tmpStr += description;
                            }

                            // Third-set rows are shaped like the second set: ID -1, quantity 1,
                            // negated sums and the rate-rule link from column 5.
                            var tran = new POSTransactionDisplay();
                            tran.TransactionID = -1;
                            tran.Description = tmpStr;
                            tran.Quantity = 1;
                            tran.UnitPrice = (await DB.SQLGetDecimal(SQLdta, 1)) * -1;
                            tran.Total = (await DB.SQLGetDecimal(SQLdta, 2)) * -1;
                            tran.IsPOSPrinted = true;
                            tran.POSRateRuleTransactionID = await DB.SQLGetId(SQLdta, 5);
                            trans.Add(tran);
                        }
                    }
                }
            }

            return trans;
        }

        /// <summary>
        /// Sums Total over every display row from GetTransactions, so allocation rows subtract what
        /// was moved off the tab. Any error is logged and reported as a balance of 0, which callers
        /// cannot tell apart from a settled tab.
        /// </summary>
        public static async Task<decimal> GetTableTransactionsBalance(int pPosTabID, bool pClosedTable, string pSeparatorText)
        {
            decimal total = 0;

            try
            {
                List<POSTransactionDisplay> trans = await GetTransactions(pPosTabID, pClosedTable, pSeparatorText);

                if (trans != null && trans.Count > 0)
                {
                    total = trans.Sum(T => T.Total);
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not get table balance: ", e);
            }

            return total;
        }

        /// <summary>
        /// Add POS Payment Transaction to POSTab
        /// </summary>
        /// <param name="pPayment"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<POSResponseStruct> AddPOSPayment(POSPaymentStruct pPayment, int pActiveUserID)
        {
            // Records a payment on an open tab. The steps are: reject a closed table, build an
            // income transaction holding the net amount as a negative value, apply any foreign
            // currency, then either hand a card payment with a known device provider to the
            // payment device layer and return, or save directly. After a direct save it adds
            // gratuities and reverses the payment if the table closed in the meantime.
            var response = new POSResponseStruct { Result = true, ResponseMessage = "" };

            //check if the table is already closed before proceeding
            if (await TablesController.IsTableClosed(pPayment.PosTabID))
            {
                response.Result = false;
                response.ResponseMessage = "This table has already been closed.";
                return response;
            }

            SdhTransactionModel tran;
            //Used to balance an account
            decimal amount = pPayment.Tendered - pPayment.Change;

            // The payment description becomes the transaction comment, which GetTransactions later
            // shows as the line text.
            tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Income)
            {
                Comments = pPayment.Description,
                PaymentTypeID = pPayment.PaymentTypeID
            };
            // The net of tendered minus change is stored as a negative income amount. Tendered 100
            // with change 20 gives 80, saved as -80. A zero or negative net is kept unchanged.
            if (amount > 0)
            {
                tran.Amount = amount * -1;
            }
            else
            {
                tran.Amount = amount;
            }

            // The change is stored on its own field, next to an Amount that already has it
            // subtracted.
            tran.CashChangeAmount = pPayment.Change;
            tran.PosTabID = pPayment.PosTabID;
            tran.DateEffective = Methods.GetCurrentDate();
            tran.IsPOSPrinted = true;
            tran.POSTerminalID = pPayment.PosTerminalID;

            // A positive currency number means a currency was chosen. The venue's own currency
            // only updates the tab's currency fields. Any other currency also fills the forex
            // fields and replaces the amount with a converted value.
            if (pPayment.CurrencyNumber > 0)
            {
                if (pPayment.CurrencyNumber == SdlCache.ActiveVenue.CurrencyNumber)
                {
                    await TablesController.UpdateTableForeignPaymentFields(pPayment.PosTabID, pPayment.CurrencyNumber,
                        pPayment.CurrencyRate, pPayment.CurrencyDate, true);
                }
                else
                {
                    await TablesController.UpdateTableForeignPaymentFields(pPayment.PosTabID, pPayment.CurrencyNumber,
                        pPayment.CurrencyRate, pPayment.CurrencyDate, false);
                    tran.ForexCurrencyID = SdlCache.Currencies
                        .FirstOrDefault(C => C.CurrencyNumber == pPayment.CurrencyNumber).CurrencyID;
                    tran.ForexAmount = pPayment.Tendered;
                    tran.ForexExchangeRate = pPayment.CurrencyRate;
                    tran.ForexSymbol = pPayment.CurrencySymbol;
                    // Converts the tendered foreign amount to venue currency, rounds it to two
                    // decimals away from zero, negates it and adds the change. Tendered 50 at rate
                    // 2 with change 5 gives -25 + 5 = -20.
                    tran.Amount = ((-Math.Round(pPayment.Tendered / pPayment.CurrencyRate, 2, MidpointRounding.AwayFromZero) +
                                    pPayment.Change));
                }
            }

            // Payment type 2 with a selected device goes to the device provider. When the provider
            // lookup returns a value above 0, this block returns before the direct save further
            // down.
            if (pPayment.PaymentTypeID == 2 && pPayment.PaymentDeviceID > 0)
            {
                // The amount is reset to the full tendered value, so change is not deducted from
                // what the device is asked to charge.
                int deviceProvider = await GarletorPaymentDevices.GetPaymentDeviceProvider(pPayment.PaymentDeviceID);
                //Whether it is debt,away, paidout whatsoever
                amount = pPayment.Tendered;
                string transactionReference = "";
                if (deviceProvider > 0)
                {
                    DevicePaymentData deviceData = new DevicePaymentData();
                    // Providers 1, 3 and 4 get a reference made of the venue ID, -T, the tab ID, a
                    // dash and a yyMMddHHmmss timestamp. Providers 2 and 3 send the amount in
                    // hundredths, so 12.50 becomes 1250. Any other provider value fails the
                    // payment without saving anything.
                    switch (deviceProvider)
                    {
                        case 1: //Miura
                            transactionReference = SdlCache.ActiveVenue.VenueID + "-T" + pPayment.PosTabID + "-" +
                                                   Methods.GetCurrentDate().ToString("yyMMddHHmmss");
                            break;
                        case 2: //Gateway
                            amount = amount * 100;
                            break;
                        case 3: //Tiqfly
                            amount = amount * 100;
                            transactionReference = SdlCache.ActiveVenue.VenueID + "-T" + pPayment.PosTabID + "-" +
                                                   Methods.GetCurrentDate().ToString("yyMMddHHmmss");
                            break;
                        case 4: //Elavon
                            transactionReference = SdlCache.ActiveVenue.VenueID + "-T" + pPayment.PosTabID + "-" +
                                                   Methods.GetCurrentDate().ToString("yyMMddHHmmss");
                            break;
                        default:
                            response.Result = false;
                            response.ResponseMessage = "Unable to determine Card Device Provider";
                            return response;
                    }

                    // This path does not call SaveNewTransaction. The prepared, unsaved model is
                    // handed to the device layer as TransactionData along with the request.
                    deviceData.Amount = amount;
                    deviceData.DeviceTransactionType = (int)PDTxnType.Purchase;
                    deviceData.PaymentDeviceID = pPayment.PaymentDeviceID;
                    // The terminal is matched by TermNo against the payment's terminal number, and
                    // its PosTerminalID is what the device request carries.
                    deviceData.PosTerminalID =
                        SdlCache.Terminals.FirstOrDefault(t => t.TermNo == pPayment.PosTerminalID).PosTerminalID;
                    deviceData.TransactionReference = transactionReference;
                    deviceData.UserID = pActiveUserID;
                    deviceData.ReservationID = -1;
                    deviceData.PosTabID = pPayment.PosTabID;
                    deviceData.AccountID = -1;
                    deviceData.TransactionData = tran;
                    deviceData.RefundTransactionReference = "";
                    // Waits for the device outcome. Its success flag and result message become the
                    // response as they are.
                    DevicePaymentResponse paymentResponse =
                        await PaymentDevices.Entry.WaitedDevicePayment(deviceData);
                    response.Result = paymentResponse.Successful;
                    response.ResponseMessage = paymentResponse.TransactionResultMessage;
                    // A gratuity is added only after a successful device payment. This path then
                    // returns without the closed-table re-check that the direct save path runs.
                    if (paymentResponse.Successful && pPayment.Gratuity > 0)
                    {
                        addPaymentGratuity(tran, pPayment.Gratuity, pPayment.PosTabUserID, pPayment.BuyerLPONumber,
                            pPayment.TipUserID, pPayment.TipAccountID);
                    }

                    return response;
                }
            }

            // Reached when the payment is not a type 2 device payment, or when the provider lookup
            // returned 0 or less. The device ID is copied only for type 2 with a device; otherwise
            // it keeps the PaymentDevice default.
            var pd = new PaymentDevice();
            if (pPayment.PaymentTypeID == 2 && pPayment.PaymentDeviceID > 0) //Credit Card
                pd.DeviceID = pPayment.PaymentDeviceID;
            tran.PaymentDeviceID = pd.DeviceID;
            decimal newGratuity = 0;

            // For a card-type device, the card interface starts a sale for amount and returns a
            // reference. The amount is the net value, or the full tendered value if the device
            // branch reset it. An empty reference fails the payment before any save.
            if (PayBayInterface.GetPaymentDeviceType(tran.PaymentDeviceID) == (int)PayBayTypes.CreditCard)
            {
                var creditCardRef =
                    PayBayInterface.StartTransaction(tran.PaymentDeviceID, PayBayTransactionType.Sale, amount,
                        pActiveUserID);

                if (!string.IsNullOrEmpty(creditCardRef))
                {
                    // If the card amount is below the stored amount, the negated difference
                    // becomes a gratuity and the stored amount is kept. With card amount -100 and
                    // stored -80, the gratuity is (-100 - -80) * -1 = 20. Otherwise the stored
                    // amount is replaced by the card amount.
                    if (amount < tran.Amount) //if a mistake was picked, reverse the amount
                    {
                        newGratuity = (amount - tran.Amount) * -1;

                    }
                    else
                    {
                        tran.Amount = amount;
                    }

                    tran.CreditCardReference = creditCardRef;
                }
                else
                {
                    response.Result = false;
                    response.ResponseMessage= "Could not process credit card transaction !";
                    return response;
                }

            }

            // The payment is charged to the tab's waiter when the venue allocates supervisor
            // payments to waiters, and to the user taking the payment otherwise.
            var chargedByUserID  = SdlCache.ActiveVenue.AllocateSupervisorPaymentsToWaiter ? pPayment.PosTabUserID : pActiveUserID;
            // A failed save returns a card-specific message when a device ID was set, and a
            // general one otherwise. No gratuity is added after a failed save.
            if (!SaveNewTransaction(ref tran, -1, -1, -1, tran.PaymentTypeID, true, chargedByUserID))
            {
                if(tran.PaymentDeviceID > 0)
                {
                    response.Result= false;
                    response.ResponseMessage = "Could not process credit card transaction !";
                }                 
                else
                {
                    response.Result = false;
                    response.ResponseMessage = "Could not add a payment !";
                }
                    
            }
            else
            {
                // The ID is read before the gratuity calls, because addPaymentGratuity works on
                // this same model object and sets its TransactionID to -1 along with other fields.
                var tranID = tran.TransactionID;
                if (newGratuity > 0)
                {
                    addPaymentGratuity(tran, newGratuity, pPayment.PosTabUserID, pPayment.BuyerLPONumber, pPayment.TipUserID, pPayment.TipAccountID);
                }
                // The requested gratuity is converted to venue currency for foreign payments: 10
                // at rate 2 becomes 5. It is added separately from the card difference above, so
                // both can produce a gratuity row.
                var payTranGratuity = pPayment.CurrencyNumber > 0 && pPayment.CurrencyNumber != SdlCache.ActiveVenue.CurrencyNumber 
                    ? pPayment.Gratuity / pPayment.CurrencyRate : pPayment.Gratuity;
                if (payTranGratuity > 0)
                {
                    addPaymentGratuity(tran, payTranGratuity, pPayment.PosTabUserID, pPayment.BuyerLPONumber,
                        pPayment.TipUserID, pPayment.TipAccountID);
                }

                // The closure is checked again after saving. If the table closed in the meantime,
                // late rows are reversed, and the response fails only when this payment itself got
                // a cancel link.
                if (await isPaymentReversedBecauseTableClosed(pPayment.PosTabID, tranID, pActiveUserID))
                {
                    response.Result = false;
                    response.ResponseMessage =
                        "This table has already been closed. Any unprocessed charges will be reversed.";
                }
            }

            return response;
        }

        /// <summary>
        /// Returns false at once for an open table. For a closed one it reverses every late
        /// transaction on the tab, reloads this payment, and reports true when the payment now has
        /// a cancel transaction ID. Other rows being reversed does not by itself fail the payment.
        /// </summary>
        private static async Task<bool> isPaymentReversedBecauseTableClosed(int pPosTabID, int pPaymentTranID, int pActiveUserID)
        {
            // If the table is closed then reverse unprocessed transactions? which would include the one just added above
            if (!await TablesController.IsTableClosed(pPosTabID))
            {
                return false;
            }

            await ReverseTransactionsAfterTableClosed(pPosTabID, pActiveUserID);
            var paymentTran = await SdhTransaction.Load(pPaymentTranID);
            return paymentTran != null && paymentTran.CancelTransactionID > 0;
        }

        /// <summary>
        /// add actual gratuity amount to payment
        /// </summary>
        /// <param name="pTran"></param>
        /// <param name="pAmount"></param>
        /// <param name="pPosTabUserID"></param>
        private static bool addPaymentGratuity(SdhTransactionModel pTran, decimal pAmount, int pPosTabUserID, string pBuyerLPONumber, int pTipUserID, int pTipAccountID)
        {
            // gratuityTran refers to the same object as pTran, so every assignment below also
            // changes the caller's payment model. AddPOSPayment reads the payment ID before
            // calling for this reason.
            SdhTransactionModel gratuityTran = pTran;
            gratuityTran.Tip_UserID = -1;
            gratuityTran.Tip_AccountID = -1;

            // Tip recipient: a tip user wins over a tip account, and with neither the tab's user
            // receives the tip. Both fields start at -1, so only one of them is set.
            if (pTipUserID > 0 || pTipAccountID > 0)
            {
                if (pTipUserID > 0)
                {
                    gratuityTran.Tip_UserID = pTipUserID;
                }
                else if (pTipAccountID > 0)
                {
                    gratuityTran.Tip_AccountID = Convert.ToInt32(pTipAccountID);
                }
            }
            else
            {
                gratuityTran.Tip_UserID = pPosTabUserID;
            }

            // The model becomes an expense of the taxable gratuity type. TransactionID is -1 so it
            // saves as a new row, and the levy, payment and product IDs are cleared to -1 so it
            // does not repeat the payment's links.
            gratuityTran.TransactionType = TransactionTypes.Expense;

            gratuityTran.Comments =
                SdlExpenseType.GetExpenseTypeDescription((int) ExpenseTypeEnum.GratuityTaxable);

            gratuityTran.TransactionID = -1;

            gratuityTran.LevyID = gratuityTran.PaymentTypeID = gratuityTran.ProductID = -1;

            gratuityTran.ExpenseTypeID = (int) ExpenseTypeEnum.GratuityTaxable;

            gratuityTran.AmountInclLevies = 0;
            gratuityTran.Amount = pAmount;
            gratuityTran.Quantity = 1;
            gratuityTran.DateEffective = Methods.GetCurrentDate();
            gratuityTran.IsPOSPrinted = true;
            // Only the first tax entry is used, and only when it is active. Later entries are
            // looped over but skipped by the i == 0 check.
            var taxes = SdhTaxes.GetExpenseTaxInfos((int) ExpenseTypeEnum.GratuityTaxable);
            if (taxes != null)
            {
                for (var i = 0; i < taxes.Count; i++)
                {
                    if (i == 0)
                    {
                        if (taxes[i].mIsActive)
                        {
                            gratuityTran.Tax1ID = taxes[i].mTaxID;

                            var isLongStay = false;
                            var taxLabel = gratuityTran.TaxLabel;
                            gratuityTran.Tax1 = SdhTaxes.CalculateTax(out isLongStay, gratuityTran.Amount, taxes[i].mTaxID,
                                gratuityTran.ProductID, Methods.GetCurrentDate().Date, ref taxLabel,
                                gratuityTran.Quantity, false,-1);
                            gratuityTran.Tax1Perc = taxes[i].mPercentage;
                            gratuityTran.IsLongStay = isLongStay;
                            gratuityTran.TaxLabel = taxLabel;
                            // With a buyer LPO number and configured device ID 2, the tax is taken
                            // out of the amount and zeroed, and the label is set to C. Amount 115
                            // with tax 15 becomes 100 with no tax.
                            if (!string.IsNullOrEmpty(pBuyerLPONumber) && SdlCache.Interfaces.ESDDeviceID == 2)
                            {
                                gratuityTran.Amount -= gratuityTran.Tax1;
                                gratuityTran.Tax1 = 0;
                                gratuityTran.Tax1Perc = 0;
                                gratuityTran.TaxLabel = TaxLabels.C.ToString();
                            }
                        }
                    }
                }
            }

            // Saved with the tip user as the charging user, or with the tip account ID when no tip
            // user is set.
            return SaveNewTransaction(ref gratuityTran, -1, -1, -1, -1, true, gratuityTran.Tip_UserID != -1 ? gratuityTran.Tip_UserID : gratuityTran.Tip_AccountID);
        }

        /// <summary>
        /// Add POS Gratuity transaction to POSTab
        /// </summary>
        /// <param name="pTendered"></param>
        /// <param name="pPosTabID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<bool> AddPOSGratuity(POSTenderedStruct pTendered, int pPosTabID, string pPosTerminalNo, int pActiveUserID)
        {
            // Adds a standalone taxable gratuity expense to a tab. A positive fixed amount wins;
            // otherwise a percentage of the tab's stored balance is used. The result is rounded to
            // two decimals before tax.
            try
            {
                var tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Expense);
                tran.Comments = SdlExpenseType.GetExpenseTypeDescription((int)ExpenseTypeEnum.GratuityTaxable);
                tran.ExpenseTypeID = (int)ExpenseTypeEnum.GratuityTaxable;
                if (pTendered.Amount > 0)
                {
                    tran.Amount = pTendered.Amount;
                }
                else
                {
                    // Percentage path example: 10 percent of a stored balance of 245.55 gives
                    // 24.555, which rounds away from zero to 24.56 on the next line.
                    tran.Amount = await getPercentageBalance(pTendered.Percentage, pPosTabID);
                }
                tran.Amount = Math.Round(tran.Amount, 2, MidpointRounding.AwayFromZero);
                tran.PosTabID = pPosTabID;
                tran.DateEffective = Methods.GetCurrentDate();

                // The same first-entry-only tax rule as addPaymentGratuity applies, passing this
                // model's RateNameID to the tax calculation.
                var taxes = SdhTaxes.GetExpenseTaxInfos((int)ExpenseTypeEnum.GratuityTaxable);
                if (taxes != null)
                {
                    for (int i = 0; i < taxes.Count; i++)
                    {
                        if (i == 0)
                        {
                            if (taxes[i].mIsActive)
                            {
                                tran.Tax1ID = taxes[i].mTaxID;

                                bool isLongStay = false;
                                var taxLabel = tran.TaxLabel;
                                tran.Tax1 = SdhTaxes.CalculateTax(out isLongStay, tran.Amount, taxes[i].mTaxID, tran.ProductID, Methods.GetCurrentDate().Date, ref taxLabel, tran.Quantity, false,tran.RateNameID);
                                tran.Tax1Perc = taxes[i].mPercentage;
                                tran.IsLongStay = isLongStay;
                                tran.TaxLabel = taxLabel;
                            }
                        }
                    }
                }

                // SetChargedByUserID reads the tab's user and may set ChargedByUserID. Its return
                // value is that tab user, used as the default tip recipient below.
                var posTabUserID = SetChargedByUserID(ref tran, pPosTabID, pActiveUserID);
                tran.IsPOSPrinted = true;
                tran.Tip_UserID = -1;
                tran.Tip_AccountID = -1;
                if (pTendered.TipUserID > 0)
                {
                    tran.Tip_UserID = pTendered.TipUserID;
                }
                else if (pTendered.TipAccountID > 0)
                {
                    tran.Tip_AccountID = pTendered.TipAccountID;
                }
                else
                {
                    tran.Tip_UserID = posTabUserID;
                }
                tran.POSTerminalID = pPosTerminalNo;
                // The active user is passed as the saving user, whoever ends up receiving the tip.
                return SaveNewTransaction(ref tran, -1, -1, -1, -1, true, pActiveUserID);
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown wrapped, so callers see an exception rather
                // than a false result.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Could not add POS gratuity: ", ex);
                throw new Exception("Could not add POS gratuity", ex);
            }
        }

        /// <summary>
        /// Update Process messages for Transactions
        /// </summary>
        /// <param name="pProccessList"></param>
        /// <returns></returns>
        public static async Task<bool> UpdatePOSTransProcessMessage(
            List<POSProccessMessageStruct> pProccessList)
        {
            // Writes each message with its own command, in list order, and stops at the first
            // update that changes no row. The result is true only when the count of updated rows
            // equals the list length, so an empty list returns true.
            int saved = 0;
            try
            {
                string SQLstr = "UPDATE SdTransactions SET ProcessMessage=@ProcessMessage WHERE TransactionID=@TransactionID";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    if (pProccessList != null && pProccessList.Count > 0)
                    {
                        for (int i = 0; i < pProccessList.Count; i++)
                        {
                            DB.CreateCommand(SQLstr, null);
                            DB.AddParameter("@ProcessMessage", DbType.String,
                                DBUtils.SQLStringPar(
                                     pProccessList[i].Message, true),
                                ParameterDirection.Input);
                            DB.AddParameter("@TransactionID", DbType.String,
                                pProccessList[i].TransactionID, ParameterDirection.Input);
                            // A zero row count ends the loop at once, and the rest of the list is
                            // left unwritten.
                            if (await DB.ExecuteNonQuery() > 0)
                            {
                                saved++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Could not update pos trans process messages: ", ex);
                throw new Exception("Could not update pos trans process messages", ex);
            }

            return (saved == pProccessList.Count);
        }

        //add POS discount transaction
        public static async Task<bool> AddPOSDiscount(
            POSTenderedStruct pTendered, int pPosTabID, string pPosTerminalNo, int pActiveUserID, string pReason, int pSuperUserID)
        {
            // Adds a discount expense. The comment is the reason, or the discount type's
            // description when the reason is empty. The amount comes from a fixed value or a
            // percentage of the tab balance, is forced negative and rounded to two decimals.
            var saved = false;
            try
            {
                SdhTransactionModel tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Expense);
                tran.Comments = string.IsNullOrEmpty(pReason) ? SdlExpenseType.GetExpenseTypeDescription((int)ExpenseTypeEnum.Discount) : pReason;
                tran.ExpenseTypeID = (int)ExpenseTypeEnum.Discount;
                tran.Amount = pTendered.Amount*-1;
                // A positive fixed amount wins; otherwise the percentage of the stored balance is
                // used. Either way it is made negative below: 10 becomes -10, and 15 percent of
                // 200 becomes -30.
                if (pTendered.Amount > 0)
                {
                    tran.Amount = pTendered.Amount;
                }
                else
                {
                    tran.Amount = await getPercentageBalance(pTendered.Percentage, pPosTabID);
                }
                if (tran.Amount > 0)
                {
                    tran.Amount = tran.Amount * -1;
                }
                tran.Amount = Math.Round(tran.Amount, 2, MidpointRounding.AwayFromZero);
                tran.PosTabID = pPosTabID;
                tran.DateEffective = Methods.GetCurrentDate();

                // Tax is applied only when the discount expense type is found in the cache and
                // marked taxable. The loop stops after the first matching type, and only the
                // active tax entry at index 0 is used.
                if (tran.Amount != 0 && SdlCache.ExpenseTypes != null)
                {
                    foreach (
                        SdlExpenseTypeModel A in
                            SdlCache.ExpenseTypes.Where(a => a.ExpenseTypeID == tran.ExpenseTypeID).ToList())
                    {
                        if (A.IsTaxable)
                        {
                            var taxes = SdhTaxes.GetExpenseTaxInfos(tran.ExpenseTypeID);
                            if (taxes != null)
                            {
                                for (int i = 0; i < taxes.Count; i++)
                                {
                                    if (taxes[i].mIsActive)
                                    {
                                        if (i == 0)
                                        {
                                            tran.Tax1ID = taxes[i].mTaxID;
                                            // This uses the two-argument CalculateTax overload,
                                            // without the date, label and long-stay inputs that
                                            // the gratuity and product paths pass.
                                            tran.Tax1 = SdhTaxes.CalculateTax(tran.Amount, taxes[i].mTaxID);
                                            tran.Tax1Perc = taxes[i].mPercentage;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                }

                tran.POSTerminalID = pPosTerminalNo;
                // The returned tab user becomes the saving user for the discount.
                var posTabUserID = SetChargedByUserID(ref tran, pPosTabID, pActiveUserID);

                if (SaveNewTransaction(ref tran, -1, -1, -1, tran.PaymentTypeID, true, posTabUserID))
                {
                    // After a successful save, the method's result comes from
                    // UpdateNonProductPOSPrinted for the tab. A failed save returns false and
                    // writes no activity entry.
                    saved = await UpdateNonProductPOSPrinted(pPosTabID);
                    // The activity entry names the supervisor when an override was used, and the
                    // active user otherwise.
                    if (pSuperUserID > 0)
                    {
                        var supervisorName = SdlUser.GetUserFirstLastName(pSuperUserID);
                        await ActivityLogsController.AddPosActivity($"Discount added. Supervisor Override by {supervisorName}", pPosTabID, pActiveUserID, null);
                    }
                    else
                    {
                        var userName = SdlUser.GetUserFirstLastName(pActiveUserID);
                        await ActivityLogsController.AddPosActivity($"Discount added by {userName}", pPosTabID, pActiveUserID, null);
                    }
                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not add POS discount: ", ex);
                throw new Exception("Could not add POS discount", ex);
            }

            return saved;
        }
        /// <summary>
        /// Get ProductID from Transaction
        /// </summary>
        /// <param name="pTranID"></param>
        /// <returns></returns>
        public static async Task<int> GetProductIDFromPOSTransaction(int pTranID)
        {
            return await SdhTransaction.GetProductID(pTranID);
        }

        /// <summary>
        /// Get POS transaction from DB
        /// </summary>
        /// <param name="pTransactionID"></param>
        /// <returns></returns>
        public static async Task<SdhTransactionModel> LoadPOSTransaction1(int pTransactionID)
        {
            return await SdhTransaction.Load(pTransactionID);
        }

        /// <summary>
        /// Get (if exists) per person price and return as a list
        /// </summary>
        /// <param name="pParams"></param>
        /// <returns></returns>
        public static async Task<List<SdhTransactionModel>> GetPOSPerPersonPrice(PriceParamsStruct pParams)
        {
            // The generator fills its mChargeTransactions list as a side effect of
            // GetPerPersonPrice, so the list is read only after the await finishes.
            SdhTransactionGenerate tranGenerate = new SdhTransactionGenerate(pParams.ActiveTerminalID);
            await tranGenerate.GetPerPersonPrice(pParams.RateNameID, pParams.ProductID,
                pParams.EffectiveDate, pParams.Adults, pParams.Child1, pParams.Child2,
                pParams.Child3, pParams.ReservationID, pParams.CustomRateID, pParams.IsFromCasualSaleWizard,
                pParams.CategoryID, pParams.IsMainCategory);
            return tranGenerate.mChargeTransactions;
        }

        /// <summary>
        /// load a list of transactions
        /// </summary>
        /// <param name="pTranIDs"></param>
        /// <returns></returns>
        public static async Task<List<SdhTransactionModel>> GetPOSTransactions(List<int> pTranIDs)
        {
            return await SdhTransaction.GetTransactions(pTranIDs);
        }

        /// <summary>
        /// Get the discounted amount as suppose to total amount
        /// </summary>
        /// <param name="pPercentage"></param>
        /// <param name="pPosTabID"></param>
        /// <returns></returns>
        private static async Task<decimal> getPercentageBalance(decimal pPercentage, int pPosTabID)
        {
            // Uses the balance stored in the database for the tab, not the display list. A balance
            // of 200 at 15 percent gives 30. The result is not rounded here; the callers round it.
            var total =  await TablesController.GetTabBalanceFromDatabase(pPosTabID);
            total = total * pPercentage / 100;

            return total;
        }

        /// <summary>
        /// get current transactions applied to check which POSrate to apply only if not already applied from productselection
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <param name="pTransIDs"></param>
        /// <returns></returns>
        public static async Task<bool> TransactionRateRuleApplied(int pPosTabID, List<int> pTransIDs)
        {
            // Returns true as soon as any listed transaction on the tab has PosRateRuleApplied
            // set. It returns false for a non-positive tab ID, an empty list or no matching rows.
            bool rateApplied = false;

            // pTransIDs must not be null, because its Count is read before anything else.
            if (pPosTabID <= 0 || pTransIDs.Count <= 0)
            {
                return rateApplied;
            }

            try
            {
                // The IDs are joined into an IN list as text: IDs 4, 9 and 12 give TransactionID
                // IN(4,9,12).
                string SQLstr =
                    $"SELECT PosRateRuleApplied FROM SdTransactions WITH (NOLOCK) WHERE PosTabID={pPosTabID} AND TransactionID IN({string.Join(",", pTransIDs.Select(x => x.ToString()).ToArray())})";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            rateApplied = await DB.SQLGetBoolean(SQLdta, 0);

                            if (rateApplied)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not check if transaction Rate Applied: ", ex);
                throw new Exception("Could not check if transaction Rate Applied", ex);
            }

            return rateApplied;
        }

        /// <summary>
        /// Reads the tab's owner synchronously by blocking on the async reader, falling back to the
        /// active user when the tab has no owner. When owner and active user differ,
        /// ChargedByUserID becomes the owner for cancellations and edits and the active user
        /// otherwise. When they match the model is left as it was. Returns the owner ID.
        /// </summary>
        public static int SetChargedByUserID(
            ref SdhTransactionModel refTran, int pPosTabID, int pActiveUserID, bool pIsCancelling = false)
        {
            int posTabUserID = -1;
            try
            {
                string SQLstr = "SELECT UserID FROM SdPosTabs WITH (NOLOCK) WHERE PosTabID=" + pPosTabID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
                    {
                        if (SQLdta.Read())
                        {
                            posTabUserID = DB.SQLGetId(SQLdta, 0).Result;
                        }

                        if (posTabUserID <= 0)
                        {
                            posTabUserID = pActiveUserID;
                        }
                    }
                }

                if (pActiveUserID != posTabUserID)
                {
                    if (pIsCancelling)
                    {
                        refTran.ChargedByUserID = posTabUserID;
                    }
                    else
                    {
                        //Using active user here, since reprints are prodeced by the servers screen.
                        refTran.ChargedByUserID = pActiveUserID;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not set charged by user: ",  ex);
                throw new Exception("Could not set charged by user", ex);
            }

            return posTabUserID;
        }

        /// <summary>
        /// Set all transaction ID to printed
        /// </summary>
        /// <param name="pPOSTabID"></param>
        /// <returns></returns>
        public static async Task<bool> UpdatePOSPrinted(int pPOSTabID)
        {
            // Passes false as the second flag, where UpdateNonProductPOSPrinted passes true. The
            // result is true whenever the call returns without throwing.
            await SdhTransaction.UpdatePOSPrinted(pPOSTabID, false);

            return true;
        }

        /// <summary>
        /// Update POS transaction - QTY / PRICE
        /// </summary>
        /// <param name="pTendered"></param> Price , percentage, QTY
        /// <param name="pUpdateStock"></param>
        /// <returns></returns>
        public static async Task<bool> EditPOSTransactions(POSEditTransStruct pTendered, bool pUpdateStock, int pActiveUserID)
        {
            // Applies one edit (price, quantity, both, or repeat) to each positive transaction ID
            // in turn. The reason text is chosen from the edit flags and goes to EditTransaction
            // and the activity log. The returned flag is updated row by row rather than combined
            // across all rows.
            var reason = "";
            bool saved = false;
            try
            {
                if (pTendered.TranIDs != null)
                {
                    if (pTendered.TranIDs.Count > 0)
                    {
                        foreach (int I in pTendered.TranIDs)
                        {
                            if (I > 0)
                            {
                                decimal amount = pTendered.Tendered.Amount;
                                decimal percQty = pTendered.Tendered.Percentage;
                                //as this is the funciton used to change QTY as well. So set the POSPrinted back
                                if (pTendered.IsQty && pTendered.NewVal <= 0)
                                {
                                    if (await IsPOSDouble(I))
                                        continue;
                                }

                                SdhTransactionModel tran = await SdhTransaction.Load(I);
                                // For normal sales, a tendered amount and percentage both below
                                // zero end the whole loop, not just this row. Returned and
                                // exchanged lines have the amount negated, because they hold
                                // negative amounts.
                                if (tran.ReturnedType == ReturnedTypes.NormalSale)
                                {
                                    if (pTendered.Tendered.Amount < 0 && pTendered.Tendered.Percentage < 0)
                                        break;
                                }
                                else
                                {
                                    //we need to invert the price because this is a returned sale and the price is a negative quantity product
                                    amount = -amount;
                                }

                                int prevQty = tran.Quantity;
                                // The unit price is the levy-inclusive amount per unit when
                                // AmountInclLevies is positive, and UnitPrice otherwise.
                                // AmountInclLevies 23 over quantity 2 gives 11.5.
                                var unitPrice = tran.AmountInclLevies <= 0 ? tran.UnitPrice : tran.AmountInclLevies / tran.Quantity;
                                var origPriceWasNegative = unitPrice < 0 ? true : false;
                                // Price edits replace the unit price with the tendered amount. A
                                // pure quantity edit keeps the existing unit price.
                                if (!pTendered.IsQty || pTendered.IsQtyAndPrice)
                                    unitPrice = amount;
                                // The percentage field carries the new quantity, cast to short, so
                                // 3.7 becomes 3. A value that casts to zero leaves the quantity
                                // unchanged.
                                if (((short)percQty) != 0)
                                {
                                    tran.Quantity = (short)percQty;
                                }
                                //if it was a negative price originally and the new price to set is positive, then make the number negative
                                if (origPriceWasNegative && unitPrice > 0)
                                {
                                    unitPrice *= -1;
                                }
                                //if the price wasn't a negative price and its a normal sale then make it a positive number
                                if (!origPriceWasNegative && unitPrice < 0 && tran.ReturnedType == ReturnedTypes.NormalSale)
                                {
                                    unitPrice *= -1;
                                }
                                // The amount is rebuilt from quantity and the sign-corrected unit
                                // price, and tax is recalculated on it. Quantity 2 at 7.50 gives
                                // 15.00.
                                tran.Amount = tran.Quantity * unitPrice;
                                tran.UnitPrice = unitPrice;
                                tran.Tax1 = SdhTaxes.CalculateTax(tran.Amount, tran.Tax1ID);
                                //if it is a return set the cost price too
                                if (tran.ReturnedType == ReturnedTypes.Exchange)
                                    tran.CostPrice = unitPrice * -1;

                                // The reason text takes the first matching flag in this order:
                                // quantity and price, repeat, quantity, otherwise price override.
                                if (pTendered.IsQtyAndPrice)
                                    reason = " - Price and Qty changed";
                                else if (pTendered.IsRepeat)
                                    reason = " - Product ";
                                else if (pTendered.IsQty)
                                    reason = " - Qty changed";
                                else
                                    reason = " - Price Override";

                                // Both branches set the charging user with the cancelling flag,
                                // which makes ChargedByUserID the tab owner when the active user
                                // differs, then save through EditTransaction. Only printed rows go
                                // on to adjust stock.
                                if (!tran.IsPOSPrinted)
                                {
                                    //if it has been charged, update the charged by user ID for each transaction
                                    SetChargedByUserID(ref tran, pTendered.PosTabID, pActiveUserID, true);
                                    tran = await
                                        SdhTransaction.EditTransaction(tran, reason, pActiveUserID, false,
                                            pTendered.SupervisorUserID);
                                    saved = tran.Saved;
                                }
                                else
                                {
                                    //if it has been charged, update the charged by user ID for each transaction
                                    SetChargedByUserID(ref tran, pTendered.PosTabID, pActiveUserID, true);
                                    tran = await
                                        SdhTransaction.EditTransaction(tran, reason, pActiveUserID, false,
                                            pTendered.SupervisorUserID);
                                    if (tran.Saved)
                                    {
                                        saved = true;
                                        // Stock changes only for quantity edits on product rows.
                                        // With pUpdateStock, prevQty minus the new quantity goes
                                        // back to stock, so going from 3 to 1 returns 2. Without
                                        // it, a stock-loss record for the new quantity is written
                                        // instead.
                                        if (tran.IsPOSPrinted)
                                        {
                                            if (pTendered.IsQtyAndPrice || pTendered.IsQty)
                                            {
                                                if (tran.ProductID > 0)
                                                {
                                                    if (pUpdateStock)
                                                    {
                                                        SdhProduct.UpdateStockOnHand(tran.ProductID,tran.StorageAreaID, prevQty - tran.Quantity,
                                                            prevQty - tran.Quantity, false, pActiveUserID);
                                                    }
                                                    else
                                                    {
                                                        var stockLoss = new StockLossModel()
                                                        {
                                                            TransactionID = tran.TransactionID,
                                                            ProductID = tran.ProductID,
                                                            StorageAreaID = tran.StorageAreaID,
                                                            SalesDepartmentID = tran.SalesDepartmentID,
                                                            PosTabID = tran.PosTabID,
                                                            Quantity = tran.Quantity,
                                                            Reason = reason
                                                        };
                                                        await StockLoss.Save(stockLoss, null, null);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Activity entries mention the product name only under a
                                // supervisor override. Otherwise the bare reason text is logged.
                                if (saved)
                                {
                                    if (pTendered.SupervisorUserID > 0)
                                    {
                                        var superName = SdlUser.GetUserFirstLastName(pTendered.SupervisorUserID);
                                        if (pTendered.IsRepeat)
                                        {
                                            var productName = SdhProduct.GetProduct(tran.ProductID).Name;
                                            await ActivityLogsController.AddPosActivity($" - Product {productName} repeated. Supervisor Override by {superName}.", pTendered.PosTabID, pActiveUserID, null);
                                        }
                                        else
                                        {
                                            var productName = SdhProduct.GetProduct(tran.ProductID).Name;
                                            await ActivityLogsController.AddPosActivity($"{reason} on product {productName}. Supervisor Override by {superName}", pTendered.PosTabID, pActiveUserID, null);
                                        }
                                    }
                                    else
                                    {
                                        await ActivityLogsController.AddPosActivity(reason, pTendered.PosTabID, pActiveUserID, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "Could not edit POS transactions: ", ex);
                throw new Exception("Could not edit POS transactions", ex);
            }
            return saved;
        }

        /// <summary>
        /// check if the transaction is a POS double
        /// </summary>
        /// <param name="pTranID"></param>
        /// <returns></returns>
        public static async Task<bool> IsPOSDouble(int pTranID)
        {
            // Returns the IsPOSDouble flag of one transaction, and false when no row is found.
            // Errors are logged and rethrown.
            bool isPosDouble = false;

            try
            {
                string SQLstr = "SELECT IsPOSDouble FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=" + pTranID;
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            isPosDouble = await DB.SQLGetBoolean(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not check pos double: ", ex);
                throw new Exception("Could not check pos double", ex);
            }

            return isPosDouble;
        }

        /// <summary>
        /// Close POSTab and transfer transactions to room / account
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pLordaliaAPI"></param>
        /// <param name="pReserTag"></param>
        /// <returns></returns>
        public static async Task<bool> TransferPOSTransToRoom(
            int pPosTabID, int pActiveUserID, string pLordaliaAPI, ReserTagInfo pReserTag)
        {
            // Closes a tab onto a reservation or account. It loads the tab's non-prepaid rows that
            // have no reservation, in ID order, transfers them, stamps the tab with the target
            // account and reservation, then closes it with a narration naming the folio or
            // account.
            try
            {
                var DBFilter =
                    " WITH (NOLOCK) WHERE SdTransactions.PosTabID=" + pPosTabID +
                    " AND IsPrePaid=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NULL ORDER BY SdTransactions.TransactionID ASC";
                List<SdhTransactionModel> trans = await SdhTransaction.LoadTransactions(DBFilter);
                string conferenceAccountLabel = string.Empty;
                // The label passed as the terminal argument of the transfer calls is Conf or Acc.
                // With a reservation it comes from the tag. Without one it is Conf only when the
                // first app check allows and the second denies.
                if (pReserTag.ResID > 0)
                {
                    if (pReserTag.IsConference)
                    {
                        conferenceAccountLabel = "Conf";
                    }
                    else
                    {
                        conferenceAccountLabel = "Acc";
                    }
                }
                else
                {
                    var isConferenceRoute = await Devices.MayExecuteApp(
                        (int)EAppsController.attachdocumentstoemailfrompostab);
                    if (isConferenceRoute)
                    {
                        isConferenceRoute = !(await Devices.MayExecuteApp((int)EAppsController.transactionreport));
                    }

                    conferenceAccountLabel = isConferenceRoute ? "Conf" : "Acc";
                }

                if (trans != null && trans.Count > 0)
                {
                    // With a reservation, an account ID on the tag sends the rows to that account
                    // on the reservation; otherwise they go to the tag's contact. Without a
                    // reservation they go to the account through TransferToAccount.
                    if (pReserTag.ResID > 0)
                    {
                        if (pReserTag.AccountID > 0)
                        {
                            await SdhTransaction.TransferPOSTrans(new List<int>(),
                                -1, pReserTag.AccountID, pReserTag.ResID, pActiveUserID, false, -1, conferenceAccountLabel, trans);
                        }
                        else
                        {
                            await SdhTransaction.TransferPOSTrans(new List<int>(),
                                pReserTag.ContactID, -1, pReserTag.ResID, pActiveUserID, false, -1, conferenceAccountLabel, trans);
                        }
                    }
                    else
                    {
                        await SdhTransaction.TransferToAccount(new List<int>(), pReserTag.AccountID, pActiveUserID, false, pExcludeLevies: false, pTermno: conferenceAccountLabel, pLoadedTrans: trans);
                    }
                }

                // The tab is closed even when there were no rows to transfer, so a tab with
                // nothing outstanding still ends up closed to the target.
                SdhPosTabModel posTab = await SdhPosTab.Load(pPosTabID);
                posTab.AccountID = pReserTag.AccountID;
                posTab.ExternalReservationID = pReserTag.ResID;

                var narration = "Closed to reservation";
                if(pReserTag.ResID > 0)
                {
                    narration = "Closed to reservation : folio# " + pReserTag.ResID;
                }
                else
                {
                    // For account closes, the tag's Name must be set, because it is trimmed into
                    // the narration.
                    narration = "Closed to account : " + pReserTag.Name.Trim();
                }
                var result = await TablesController.CloseTable(posTab, pActiveUserID, narration, pLordaliaAPI, false);

                return result.Saved;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not close to reservation: ", ex);
                throw new Exception("Could not close to reservation", ex);
            }
        }

        #region TransferMultipleRoomsWithPostab


        /// <summary>
        /// Get transaction ID and product ID from POSTab
        /// </summary>
        /// <param name="pTag"></param>
        /// <returns></returns>
        private static async Task<List<TranTag>> getTranIDs(int pTag, bool ExludePrePaid)
        {
            // Reads every uncancelled row on the tab as a TranTag. Column 1, Room_ProductID,
            // becomes ResID (the allocated reservation); column 2, ReservationID, becomes
            // AlreadyLinkResID. A tab ID of 0 or less returns an empty list, and errors are
            // rethrown without logging.
            List<TranTag> IDs = new List<TranTag>();

            try
            {
                if (pTag > 0)
                {
                    string SQLstr =
                            "SELECT TransactionID,Room_ProductID,ReservationID FROM SdTransactions WITH (NOLOCK)  WHERE PosTabID=" + pTag +
                            " AND Cancel_TransactionID IS NULL";
                    if (ExludePrePaid)
                    {
                        SQLstr += " AND IsPrePaid=" + DatabaseHandler.SQLBoolean(false);
                    }
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {

                        DB.CreateCommand(SQLstr, null);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                TranTag tag = new TranTag();

                                var id = await DB.SQLGetId(SQLdta, 0);
                                tag.TranID = id;
                                id = await DB.SQLGetId(SQLdta, 1);
                                tag.ResID = id;
                                id = await DB.SQLGetId(SQLdta,2);
                                tag.AlreadyLinkResID = id;
                                IDs.Add(tag);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the transactions", ex);
            }

            return IDs;
        }
        #endregion

        /// <summary>
        /// Update transactions to mark POS Returns
        /// </summary>
        /// <param name="pTransIDs"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<bool> MarkTransactionsAsReturns(List<int> pTransIDs, int pActiveUserID)
        {
            // Marks each listed non-recipe product row as returned. Levies are folded into Amount
            // and AmountInclLevies is cleared, the comment gets (R), the row goes back to
            // unprinted, and the cost price is refreshed from the product's last price. Returns
            // true if at least one row saved.
            bool marked = false;

            if (pTransIDs == null || pTransIDs.Count <= 0)
            {
                return marked;
            }

            try
            {
                foreach (int transID in pTransIDs)
                {
                    SdhTransactionModel tran = await SdhTransaction.Load(transID);
                    SdhProductModel product = SdhProduct.GetProduct(tran.ProductID);

                    // Rows whose product is not in the cache, and recipe products, are skipped
                    // without any message.
                    if (product != null && !product.IsRecipe)
                    {
                        BuyerInvoiceType buyerinvoiceType;

                        // When the device ID equals the ESDDevice.MRA_EIS value, MalawiESD
                        // resolves the buyer type from the row's account, contact, reservation and
                        // tab. Otherwise Citizen is used, which decides whether levies are added.
                        if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.MRA_EIS)
                        {
                            //this operation utilizes the original invoice details to resolve the buyer type, not this sale then!
                            buyerinvoiceType = await MalawiESD.ResolveBuyerInvoiceType(tran.AccountID ,tran.ContactID, tran.ReservationID, tran.PosTabID);
                        }
                        else
                        {
                            buyerinvoiceType = BuyerInvoiceType.Citizen;
                        }
                        tran.Amount = await addLevyAmountToTotal(tran.TransactionID, tran.Amount, buyerinvoiceType);
                        tran.AmountInclLevies = 0;
                        tran.ReturnedType = ReturnedTypes.Returned;
                        tran.ReturnedDate = Methods.GetCurrentDate();
                        tran.IsPOSPrinted = false;
                        tran.ReturnedReason = "";
                        tran.Comments += " (R)";
                        tran.CostPrice = await SdhProduct.GetProductLastPrice(tran.ProductID);
                        tran = await SdhTransaction.EditTransaction(tran, " - Marked as Returned", pActiveUserID, false, true);
                        if (tran.Saved)
                        {
                            marked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not mark return transactions", ex);
            }

            return marked;
        }

        /// <summary>
        /// transfer POS trans to room immediately
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pLordaliaAPI"></param>
        /// <returns></returns>
        public static async Task<bool> TransferPOSTransDirectlyToRoom(
            int pPosTabID, int pActiveUserID, string pLordaliaAPI)
        {
            // Moves rows that were given a reservation in Room_ProductID but are not yet linked to
            // one onto that reservation, leaving prepaid rows out, then closes the tab if it is
            // still open. Returns true only when that close saved; an already closed tab returns
            // false even after rows were moved.
            if (pPosTabID <= 0)
            {
                return false;
            }

            try
            {
                var posTab = await SdhPosTab.Load(pPosTabID);
                List<TranTag> tranIDS = await getTranIDs(pPosTabID, true);

                foreach (TranTag T in tranIDS)
                {
                    if (T.TranID > 0 && T.ResID > 0 && T.AlreadyLinkResID <= 0)
                    {
                        await SdhTransaction.TransferToReservation(T.TranID, T.ResID, pActiveUserID);
                    }
                }

                if (!posTab.Closed)
                {
                    var result = await TablesController.CloseTable(posTab, pActiveUserID,
                        "Closed to multiple reservations", pLordaliaAPI, false);
                    if (result.Saved)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not transfer transactions to multiple reservations: ", ex);
                throw new Exception("Could not transfer transactions to multiple reservations", ex);
            }

            return false;
        }


        /// <summary>
        /// Get unprocessed transactions for POSTab
        /// </summary>
        /// <param name="pOnlyUnProcessed"></param>
        /// <param name="pPosTabID"></param>
        /// <returns></returns>
        public static async Task<List<SdhTransactionModel>> GetPosUnprocessedTransactions(
            bool pOnlyUnProcessed, int pPosTabID)
        {
            // Returns uncancelled rows on the tab, limited to unprinted rows when asked. A
            // non-positive tab ID or a null load result gives an empty list.
            var transactions = new List<SdhTransactionModel>();
            if (pPosTabID <= 0)
            {
                return transactions;
            }

            try
            {
                string filter = "WHERE PosTabID=" + pPosTabID + " AND Cancel_TransactionID IS NULL";
                if (pOnlyUnProcessed)
                {
                    filter += " AND IsPOSPrinted=" + DatabaseHandler.SQLBoolean(false);
                }

                transactions = await SdhTransaction.LoadTransactions(filter);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not get pos unprecessed transactions: ", ex);
                throw new Exception("Could not get pos unprecessed transactions", ex);
            }

            return transactions ?? new List<SdhTransactionModel>();
        }

        /// <summary>
        /// Check if all POSTab transactions have been allocated a folio
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <returns></returns>
        public static async Task<bool> AllPOSTransactionsAllocated(int pPosTabID)
        {
            // True when no uncancelled row on the tab lacks a Room_ProductID, which includes a tab
            // with no rows at all. A non-positive tab ID returns false.
            if (pPosTabID <= 0)
            {
                return false;
            }

            try
            {
                string filter = "WHERE PosTabID=" + pPosTabID + " AND Cancel_TransactionID IS NULL AND Room_ProductID IS NULL";
                return (!await DBUtils.Exists("SdTransactions", filter));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not check if pos transactions were allocated: ", ex);
                throw new Exception("Could not check if pos transactions were allocated", ex);
            }
        }

        /// <summary>
        /// Allocate all transactions a reservation number
        /// </summary>
        /// <param name="pResID"></param>
        /// <param name="pPosTabID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<bool> AllocateTransDirectlyToRoom(int pResID, int pPosTabID, int pActiveUserID)
        {
            // Writes the reservation ID into Room_ProductID on every unallocated, uncancelled row,
            // saving each through EditTransaction. After the loop it returns true, whatever each
            // save reported.
            if (pResID <= 0)
            {
                return false;
            }

            try
            {
                List<int> transIDs = new List<int>();
                transIDs.Add(pResID);
                if (pPosTabID <= 0)
                {
                    return false;
                }

                var transList = await SdhTransaction.LoadTransactions("WHERE PosTabID=" + pPosTabID + " AND Cancel_TransactionID IS NULL AND Room_ProductID IS NULL");
                foreach (var T in transList)
                {
                    // Room_ProductID is the field that AllPOSTransactionsAllocated and getTranIDs
                    // read back as the allocated reservation.
                    T.Room_ProductID = pResID;
                    await SdhTransaction.EditTransaction(T, "Allocated to room", pActiveUserID);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not allocate pos transactions to room: ", ex);
                throw new Exception("Could not allocate pos transactions to room", ex);
            }

            return true;
        }

        /// <summary>
        /// Check whether first char is * to determin if modiffier or not
        /// </summary>
        /// <param name="pTran"></param>
        /// <returns></returns>
        public static async Task<bool> TransactionHasModifiers(SdhTransactionModel pTran)
        {
            // A POSComment starting with * counts as having modifiers without a query. Otherwise
            // it checks for any uncancelled row whose Modifier_TransactionID points at this one.
            // POSComment must not be null.
            if (pTran.POSComment.StartsWith("*"))
            {
                return true;
            }

            bool temp =
                await
                    DBUtils.Exists("SdTransactions",
                        "WHERE Cancel_TransactionID IS NULL AND Modifier_TransactionID=" +
                        DBUtils.SQLSetIdStr(pTran.TransactionID));

            return temp;
        }

        /// <summary>
        /// Edit Repeat Transaction
        /// </summary>
        /// <param name="pTran"></param>
        /// <param name="pPosTabID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pSuperUserID"></param>
        /// <returns></returns>
        public static async Task<bool> EditRepeatTransaction(
            SdhTransactionModel pTran, int pPosTabID, int pActiveUserID, int pSuperUserID)
        {
            // Saves an edited quantity on a repeated item, setting the charging user with the
            // cancellation rules. It then logs the repeat with the product name, or the comment
            // when the product is not found, and names the supervisor for overrides.
            bool saved = false;
            try
            {
                //if it has been charged, update the charged by user ID for each transaction
                SetChargedByUserID(ref pTran, pPosTabID, pActiveUserID, true);
                pTran = await SdhTransaction.EditTransaction(pTran, "Qty changed", pActiveUserID);
                saved = pTran.Saved;
                if (saved)
                {
                    var pro = SdhProduct.GetProduct(pTran.ProductID);
                    string logReason = "";
                    if (pSuperUserID > 0)
                    {
                        var superName = SdlUser.GetUserFirstLastName(pSuperUserID);
                        if (pro != null)
                        {
                            logReason = $" - Product {pro.Name} Repeated. Supervisor Override by {superName}.";
                        }
                        else
                        {
                            logReason = $" - {pTran.Comments} Repeated. Supervisor Override by {superName}.";
                        }
                        await ActivityLogsController.AddPosActivity(logReason, pPosTabID, pActiveUserID, null);
                    }
                    else
                    {
                        var userName = SdlUser.GetUserFirstLastName(pActiveUserID);
                        if (pro != null)
                        {
                            logReason = $" - Product {pro.Name} Repeated.";
                        }
                        else
                        {
                            logReason = $" - {pTran.Comments} Repeated.";
                        }
                        await ActivityLogsController.AddPosActivity(logReason, pPosTabID, pActiveUserID, null);
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not edit a repeat transaction: ", e);
                throw new Exception("Could not edit a repeat transaction", e);
            }

            return saved;
        }

        /// <summary>
        /// do POS returns
        /// </summary>
        /// <param name="pReturns"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pPosTerminalID"></param>
        /// <returns></returns>
        public static async Task<bool> DoPOSReturns(
            List<POSReturnStock> pReturns, int pActiveUserID,int pPosTerminalID)
        {
            // For each return, either puts stock back or records a stock loss. Stock goes back for
            // recipe components through UpdateRecipeStockOnHand, and for plain products directly
            // with the row's cost price, and the return reason is stored. In both cases the row is
            // then flagged StockUpdated and IsStockProcessed with a direct update.
            bool saved = false;
            if (pReturns == null || pReturns.Count <= 0)
            {
                return saved;
            }

            try
            {
                foreach (POSReturnStock R in pReturns)
                {
                    SdhTransactionModel tran = await SdhTransaction.Load(R.TransID);

                    // When BringBack is set but the product is not in the cache, both the stock
                    // update and the reason update are skipped; the row is still flagged
                    // afterwards.
                    if (R.BringBack)
                    {
                        SdhProductModel product = SdhProduct.GetProduct(tran.ProductID);
                        if (product != null)
                        {
                            if (product.IsRecipe)
                            {
                                await
                                    UpdateRecipeStockOnHand(tran.StorageAreaID, tran.Quantity,
                                        product.ProductID, false, pActiveUserID, pPosTerminalID, tran.TransactionID);
                            }
                            else
                            {
                                SdhProduct.UpdateStockOnHand(tran.ProductID, tran.StorageAreaID, tran.Quantity,
                                    tran.Quantity, false, pActiveUserID, tran.CostPrice, "", "", tran.TransactionID);
                            }

                            await updateTransactionReturnReason(tran.TransactionID, R.ReturnReason);
                        }
                    }
                    else
                    {
                        var stockLoss = new StockLossModel()
                        {
                            TransactionID = tran.TransactionID,
                            ProductID = tran.ProductID,
                            StorageAreaID = tran.StorageAreaID,
                            SalesDepartmentID = tran.SalesDepartmentID,
                            PosTabID = tran.PosTabID,
                            Quantity = tran.Quantity,
                            Reason = "Returned"
                        };

                        await StockLoss.Save(stockLoss, null, null);
                    }

                    //Set trans stocks updated and processed

                    await
                        SdlCache.GetDataSet(
                            "UPDATE SdTransactions SET StockUpdated=" + DatabaseHandler.SQLBoolean(true) +
                            ", IsStockProcessed=" + DatabaseHandler.SQLBoolean(true) + " WHERE TransactionID=" +
                            tran.TransactionID);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not do returns: ", ex);
                throw new Exception("Could not do returns", ex);
            }

            return saved;
        }

        /// <summary>
        /// Update transaction with value that user provided stating reason for return
        /// </summary>
        /// <param name="pTranID"></param>
        /// <param name="pReason"></param>
        /// <returns></returns>
        private static async Task<bool> updateTransactionReturnReason(int pTranID, string pReason)
        {
            // The reason is bound as a parameter, and null is stored as an empty string. Returns
            // true when a row changed.
            bool updated = false;

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQLstr = "UPDATE SdTransactions SET ReturnedReason = @ReturnedReason" +
                                    " WHERE TransactionID = " + pTranID;
                    DB.CreateCommand(SQLstr, null);
                    DB.AddParameter("@ReturnedReason", DbType.String, pReason ?? "", ParameterDirection.Input);
                    if (await DB.ExecuteNonQuery() > 0)
                    {
                        updated = true;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not update transaction returned description: ", ex);
                throw new Exception("Could not update transaction returned description", ex);
            }

            return updated;
        }

        /// <summary>
        /// Generate POS credit note
        /// </summary>
        /// <param name="pTranIDs"></param>
        /// <param name="pPosTabID"></param>
        /// <param name="pReason"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<POSResponseStruct> GeneratePOSCreditNote(
            List<int> pTranIDs, int pPosTabID, string pReason, int pPOSTerminalID, int pActiveUserID)
        {
            // Starts as a failure response. If the credit note fails, the credit-note tab created
            // for it is deleted and the error heading returned. On success the invoice docket is
            // printed through the standalone path when not hosted, and the slip path when hosted.
            // Exceptions are logged, not rethrown; if printing throws after success, Result stays
            // true.
            var response = new POSResponseStruct()
                               {
                Result = false,
                ResponseMessage = "Failed to generate POS credit note."
            };
            try
            {
                var posTab = await SdhPosTab.Load(pPosTabID);
                SdhInvoiceModel invoice;

                string errHead;

                response.Result = SdhPosTab.GeneratePOSCreditNote(
                                posTab, pTranIDs, pActiveUserID, pReason, out invoice, out errHead);

                if (!response.Result)
                {
                    response.ResponseMessage = errHead;
                    await SdhPosTab.DeleteCreditNotePosTab(posTab.PosTabID);
                    return response;
                }


                response.ResponseMessage = "POS credit note generated successfully.";

                DocketModel docketModel = new DocketModel
                {
                    InvoiceID = invoice.InvoiceID,
                    PosTabID = pPosTabID,
                    UserID = pActiveUserID,
                    POSTerminalID = pPOSTerminalID,
                    ShowDeletedTables = true,
                    AccountName = ""
                    , RoomName = "",
                };

                if (!Methods.IsHosted())
                    await Point_Of_Sale.Controllers.Slip_Controllers.StandalonePrintingController
                        .ProcessStandaloneDockets(docketModel);
                else
                    await Point_Of_Sale.Controllers.Slip_Controllers.SlipDocketController
                        .Process(docketModel, false);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not generate POS creditNote: ", ex);
            }

            return response;
        }

        /// <summary>
        /// Add POS Refund
        /// </summary>
        /// <param name="pRefund"></param>
        /// <returns></returns>
        public static async Task<bool> AddPOSRefund(POSRefundStruct pRefund)
        {
            // A zero amount saves nothing and returns false. Otherwise an expense row described by
            // its payment type is saved through SaveNewRefund, with the amount used exactly as
            // given.
            bool saved = false;
            try
            {
                if (pRefund.Amount != 0)
                {
                    SdhTransactionModel tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID,
                        TransactionTypes.Expense)
                    {
                        Amount = pRefund.Amount,
                        PosTabID = pRefund.PosTabID,
                        POSTerminalID = pRefund.PosTerminalID,
                        IsPOSPrinted = true,
                        PaymentTypeID = pRefund.PaymentTypeID,
                        DateEffective = Methods.GetCurrentDate(),
                        DateCreated = Methods.GetCurrentDate(),
                        TerminalID = pRefund.TerminalID,
                        IsExpense = true,
                        Comments = SdlPaymentType.GetPaymentTypeDescription(pRefund.PaymentTypeID)
                    };
                    saved = (await SdhTransaction.SaveNewRefund(tran, -1, -1, -1, pRefund.PaymentTypeID, true, pRefund.ActiveUserID)).Saved;
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not do returns: ", ex);
                throw new Exception("Could not do returns", ex);
            }

            return saved;
        }

        /// <summary>
        /// Charge any rate rule modifiers found
        /// </summary>
        /// <param name="pRules"></param>
        /// <param name="pProductID"></param>
        /// <param name="pRateNameID"></param>
        /// <param name="pPosTabID"></param>
        /// <param name="pTerminalNo"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<List<SdhTransactionModel>> ChargeRateRuleDiscount(
            List<SdlModifierRulesModel> pRules, int pProductID, int pRateNameID, int pPosTabID,
            string pTerminalNo, int pActiveUserID)
        {
            // Builds one discount expense per modifier rule and returns them without saving. A
            // flat-rate rule uses ReplaceValueY as a fixed amount. Any other rule treats it as a
            // percentage of today's product price at the rate name, or at the venue default when
            // none is given: price 80 at 25 gives -20.
            List<SdhTransactionModel> trans = new List<SdhTransactionModel>();

            try
            {
                int rateNameID = pRateNameID > 0 ? pRateNameID : SdlCache.ActiveVenue.DefaultRateNameID;

                for (int i = 0; i < pRules.Count; i++)
                {
                    SdhTransactionModel tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID,
                        TransactionTypes.Expense);
                    tran.ExpenseTypeID = (int)ExpenseTypeEnum.Discount;
                    tran.DateEffective = Methods.GetCurrentDate();
                    tran.Comments = "Discount on modifiers";
                    tran.ModifierRuleID = pRules[i].ModifierRuleID;
                    tran.PosTabID = pPosTabID;
                    tran.POSTerminalID = pTerminalNo;
                    tran.IsPOSPrinted = true;
                    tran.Quantity = 1;
                    if (pRules[i].ModifierRuleID
                        == (int)ModifierS.ModifierRule.FlatRateDiscountApply)
                    {
                        tran.Amount = -1 * Convert.ToDecimal(pRules[i].ReplaceValueY);
                    }
                    else
                    {
                        decimal productPrice = await getProductPrice(pProductID, rateNameID);
                        tran.Amount = -1 * productPrice *
                                      Convert.ToDecimal(pRules[i].ReplaceValueY) / 100;
                    }

                    // Tax is zeroed on these discount rows instead of being calculated.
                    tran.Tax1 = 0;
                    tran.Tax1Perc = 0;
                    // The charging user is set per rule, which means one tab query for each rule.
                    SetChargedByUserID(ref tran, pPosTabID, pActiveUserID);
                    trans.Add(tran);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not charge rate rule discounts: ", ex);
                throw new Exception("Could not charge rate rule discounts", ex);
            }

            return trans;
        }

        /// <summary>
        /// CHarge POS Transaction product
        /// </summary>
        /// <param name="pProductChargeStruct"></param>
        /// <returns></returns>
        public static async Task<POSChargeResponse> ChargePOSTransactionProduct(
            POSProductChargeStruct pProductChargeStruct)
        {
            // Charges one product to a tab and returns display rows: the product line, its comment
            // lines, and any modifier expense rows saved after it. The steps are: quantity and
            // doubling, staff pricing or modifier price zeroing, the sign for returns, a barcode
            // category override, the rate-rule price, the comment, first-entry tax, rate or
            // package, then save and map.
            POSChargeResponse response = new POSChargeResponse(){ModifierList = new List<ModifierDetailsStruct>(), 
                TransID = -1, Transactions = new List<POSTransactionDisplay>(), Saved = false};

            SdhTransactionModel tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Income);

            try
            {
                int rateNameID = pProductChargeStruct.Terminal.RateNameID <= 0
                    ? SdlCache.ActiveVenue.DefaultRateNameID
                    : pProductChargeStruct.Terminal.RateNameID;

                tran.POSComment = pProductChargeStruct.TranComment;
                // Quantity defaults to 1 for zero or negative input and is cast to short.
                tran.Quantity =
                    (short) (pProductChargeStruct.Qty <= 0 ? 1 : pProductChargeStruct.Qty);
                // Safeguard in case the following proof is false
                tran.SubCategoryID = pProductChargeStruct.SubCategoryID;

                // Doubling doubles both quantity and price. With rate rule 2 and quantity above 1,
                // the quantity is first halved by integer division, so 4 becomes 2 then 4, and 3
                // becomes 1 then 2. Without that rule, 3 becomes 6.
                if (pProductChargeStruct.ChargeAsDouble) //FE_34
                {
                    if (pProductChargeStruct.PosRateRuleID == 2 && pProductChargeStruct.Qty > 1)
                    {
                        tran.Quantity = (short) (tran.Quantity / 2);
                    }

                    tran.Quantity = (short) (tran.Quantity * 2);
                    tran.IsPOSDouble = true;
                    pProductChargeStruct.Price *= 2;
                }
                //Service accounts i.e: Caddys can have their own rateNameID
                if (pProductChargeStruct.Price != 0)
                {
                    //This should never happen, Except someone changed a Global Rate or configured someone
                    //To have a price of 0 as opposedd to have a max of rate
                    if (pProductChargeStruct.TableAccountID > 0)
                    {
                        // For a tab account of type 7, the rate name switches to the staff POS
                        // account's rate name, and EmployeeAccountsController recalculates the
                        // price for the quantity.
                        var account =
                            await GarletorAccount.Load(pProductChargeStruct.TableAccountID);
                        if (account.AccountTypeID == 7) //Staff
                        {
                            var posAccount = account.StaffPosAccount;
                            rateNameID = posAccount.RateNameID;
                            var staffAmount = await EmployeeAccountsController.GetStaffAmount(
                                pProductChargeStruct.ProductID, pProductChargeStruct.Price,
                                tran.Quantity, pProductChargeStruct.PosTabID, tran.StorageAreaID, account);
                            pProductChargeStruct.Price = staffAmount;
                        }
                    }
                }
                else if (pProductChargeStruct.ModifierList != null && pProductChargeStruct.ModifierList.Count > 0
                ) //if Modifiers price is not 0, then Prod. Price should be 0
                {
                    // With a zero product price, any positive modifier price in the request is set
                    // to 0 and written back into the list, so the modifiers carry no price either.
                    for (int i = 0; i < pProductChargeStruct.ModifierList.Count; i++)
                    {
                        ModifierDetailsStruct mod = pProductChargeStruct.ModifierList[i];
                        if (mod.Price > 0)
                        {
                            mod.Price = 0;
                            pProductChargeStruct.ModifierList[i] = mod;
                        }
                    }
                }
               
                // Returned and exchanged items are charged at the negated price. ReturnedDate is
                // the SQL minimum date for normal sales and the current date otherwise.
                tran.Amount = pProductChargeStruct.ReturnedType != ReturnedTypes.NormalSale
                    ? -pProductChargeStruct.Price
                    : pProductChargeStruct.Price;
                tran.ReturnedDate = pProductChargeStruct.ReturnedType == ReturnedTypes.NormalSale
                    ? SqlDateTime.MinValue.Value
                    : Methods.GetCurrentDate();
                tran.ReturnedType = pProductChargeStruct.ReturnedType;
                tran.ProductID = pProductChargeStruct.ProductID;
                tran.CategoryID = pProductChargeStruct.CategoryID;
                tran.Barcode = pProductChargeStruct.Barcode;
                // FE_113 CategoryID could be overriden by a Barcode, in that case assign it
                // FE_128 Barcode is now refractored to be called "SecondaryID" and works in 4 different ways depending of the MODE
                if (!string.IsNullOrEmpty(pProductChargeStruct.Barcode))
                {
                    // A non-empty barcode can replace the category with the barcode's sales
                    // category for this terminal, when one above 0 is found. Product must be set
                    // on the request for this lookup.
                    var barcodeSalesCat = await SdhProduct.GetBarcodeSalesCategory(pProductChargeStruct.Product.ProductID, pProductChargeStruct.Terminal.PosterminalID);
                    if (barcodeSalesCat > 0)
                    {
                        tran.CategoryID = barcodeSalesCat;
                    }
                }

                tran.POSRateRuleID = pProductChargeStruct.PosRateRuleID;
                tran.POSRateRuleLinkID = pProductChargeStruct.POSRateRuleLinkID;
                //if product is part of rateRule, get Price of last POSRateRule to replace 
                if (tran.POSRateRuleID > 0)
                {
                    // For rate-rule items, PromotionalValue takes the unit price of the latest
                    // uncancelled non-rule charge of the same product on the tab. With no such
                    // charge it stays unset.
                    string SQLstr =
                        "SELECT TOP 1 UnitPrice FROM SdTransactions WITH (NOLOCK) WHERE PosTabID=" +
                        pProductChargeStruct.PosTabID +
                        " AND Cancel_TransactionID IS NULL AND ProductID=" + pProductChargeStruct.ProductID +
                        " AND POSRateRuleID IS NULL ORDER BY DateCreated DESC";

                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQLstr, null);
                        using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                tran.PromotionalValue = Convert.ToDecimal(await DB.SQLGetDecimal(SQLdta, 0));
                            }
                        }
                    }
                }
                SellingOptionsModel fIndex = new SellingOptionsModel();

                try
                {
                    // A modifier product gets a comment built by buildModifierStr from the selling
                    // option's text, or else from the product description, for example "*No ice"
                    // plus a newline. The amount becomes the option's price, or 0 when no option
                    // text is found, replacing the price set above.
                    if (pProductChargeStruct.ModifierProdID > 0)
                    {
                        fIndex =
                            SdlCache.SellingOptions.FirstOrDefault(
                                a => a.CommentID == pProductChargeStruct.ModifierID);
                        SdhProductModel mProduct = SdhProduct.GetProduct(pProductChargeStruct.ModifierProdID);
                        tran.Comments = buildModifierStr(0,
                            fIndex != null && !string.IsNullOrEmpty(fIndex.Comment)
                                ? fIndex.Comment
                                : pProductChargeStruct.Product != null &&
                                  !string.IsNullOrEmpty(pProductChargeStruct.Product.Description)
                                    ? pProductChargeStruct.Product.Description
                                    : "",
                            mProduct != null && mProduct.ProductID > -1 && !string.IsNullOrEmpty(mProduct.Name)
                                ? mProduct.Name
                                : "", true);
                        tran.Amount = fIndex!=null && !string.IsNullOrEmpty(fIndex.Comment) ?  fIndex.Price : 0;
                    }
                    else
                    {
                        tran.Comments = pProductChargeStruct.Product.Description;
                    }

                    tran.Modifier_TransactionID = pProductChargeStruct.ModifierTranID;
                }
                catch (Exception ex)
                {
                    // Errors while building the comment are logged but do not stop the charge.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not charge modifier with productID", ex);
                }

                //Add trancation added comment 
                if (!string.IsNullOrEmpty(pProductChargeStruct.AddedComment))
                {
                    tran.Comments += pProductChargeStruct.AddedComment;
                }

                //Add trancation exchange comment 
                if (pProductChargeStruct.ReturnedType == ReturnedTypes.Exchange)
                {
                    // Exchanges get (E) appended to the comment, and their cost price is set to
                    // the request price.
                    tran.Comments += " (E)";
                    tran.CostPrice = pProductChargeStruct.Price;
                }

                // Tax uses the first active entry for the final category, calculated on the final
                // amount, including any modifier price that replaced it.
                var taxes = await SdhTaxes.GetTaxInfos(tran.CategoryID, -1);
                if (taxes != null)
                {
                    for (int i = 0; i < taxes.Count; i++)
                    {
                        if (i == 0)
                        {
                            if (taxes[i].mIsActive)
                            {
                                tran.Tax1ID = taxes[i].mTaxID;

                                bool isLongStay = false;
                                var taxLabel = tran.TaxLabel;
                                tran.Tax1 = SdhTaxes.CalculateTax(out isLongStay, tran.Amount, taxes[i].mTaxID, tran.ProductID,  Methods.GetCurrentDate().Date, ref taxLabel, tran.Quantity, false,tran.RateNameID);
                                tran.Tax1Perc = taxes[i].mPercentage;
                                tran.IsLongStay = isLongStay;
                                tran.TaxLabel = taxLabel;
                            }
                        }
                    }
                }

                tran.PosTabID = pProductChargeStruct.PosTabID;
                tran.DateEffective = Methods.GetCurrentDate();
                tran.IsPOSPrinted = false;

                // The rate name is stored as PackageID when it is a package, and as RateNameID
                // otherwise.
                if (await SdhRateName.IsPackageFromDB(rateNameID))
                {
                    tran.PackageID = rateNameID;
                }
                else
                {
                    tran.RateNameID = rateNameID;
                }

                tran.POSTerminalID = pProductChargeStruct.Terminal.TerminalNo;

                tran.StorageAreaID = pProductChargeStruct.StorageAreaID;
                tran.StockUpdated = false;
                tran.StockExcluded = true;
                tran.Room_ProductID = pProductChargeStruct.RoomProductID;

                // The request's active user is the saving user here; this path does not call
                // SetChargedByUserID.
                var posTabUserID = pProductChargeStruct.ActiveUserID;

                // After the save, the amounts on the returned model and its levy rows are rounded
                // to two decimals for display. 12.345 shows as 12.35.
                if (SaveNewTransaction(ref tran, -1, -1, pProductChargeStruct.ProductID, -1, true, posTabUserID))
                {
                    tran.Amount = decimal.Round(tran.Amount, 2, MidpointRounding.AwayFromZero);
                    if (!SdlCache.ListIsNullOrEmpty<SdhTransactionModel>(tran.LevyTrans))
                    {
                        for (int i = 0; i < tran.LevyTrans.Count; i++)
                        {
                            tran.LevyTrans[i].Amount = decimal.Round(tran.LevyTrans[i].Amount, 2,
                                MidpointRounding.AwayFromZero);
                        }
                    }

                    response.Saved = true;
                    response.TransID = tran.TransactionID;
                    var transactionModel = await mapChargeTransaction(tran);
                    if (transactionModel != null)
                    {
                        response.Transactions.Add(transactionModel);
                    }
                    //add formatted comments
                    foreach (string j in tran.POSComment.Split('\n'))
                    {
                        if (!string.IsNullOrEmpty(j))
                        {
                            POSTransactionDisplay newTran = new POSTransactionDisplay();
                            newTran.TransactionID = -2;
                            newTran.Description = j;
                            newTran.UnitPrice = pProductChargeStruct.ModifierPrice;
                            newTran.Total = pProductChargeStruct.ModifierPrice;
                            newTran.DateCreated = tran.DateCreated;
                            response.Transactions.Add(newTran);
                        }
                    }

                    //charge modifier bits here
                    if (pProductChargeStruct.ModifierList != null && pProductChargeStruct.ModifierList.Count > 0)
                    {
                        response.ModifierList = pProductChargeStruct.ModifierList;
                    }

                    //add modifier expense bits to the transaction display
                    if (pProductChargeStruct.Trans != null && pProductChargeStruct.Trans.Count > 0)
                    {
                        // Modifier expense rows from the request are linked to the new product row
                        // through ModifierExpenseTranID before saving. VoidModifierTransactions
                        // uses that link to find and cancel them.
                        for (int i = 0; i < pProductChargeStruct.Trans.Count; i++)
                        {
                            SdhTransactionModel expenseTran = pProductChargeStruct.Trans[i];
                            expenseTran.ModifierExpenseTranID = tran.TransactionID;
                            if (SaveNewTransaction(ref expenseTran, -1, -1, -1, -1, true, posTabUserID))
                            {
                                expenseTran.Amount = decimal.Round(expenseTran.Amount, 2,
                                    MidpointRounding.AwayFromZero);
                                if (!SdlCache.ListIsNullOrEmpty<SdhTransactionModel>(expenseTran.LevyTrans))
                                {
                                    for (int j = 0; j < expenseTran.LevyTrans.Count; j++)
                                    {
                                        expenseTran.LevyTrans[j].Amount = decimal.Round(
                                            expenseTran.LevyTrans[j].Amount, 2,
                                            MidpointRounding.AwayFromZero);
                                    }
                                }

                                var transactionModel1 = await mapChargeTransaction(expenseTran);
                                if (transactionModel1 != null)
                                {
                                    response.Transactions.Add(transactionModel1);
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not charge product transactions", ex);
                throw new Exception("Could not charge product transactions", ex);
            }

            return response;
        }

        /// <summary>
        /// Just map a transaction from the DB to a POSTransactionDisplay
        /// This is so that all charge functions  can use the same code and no need to reload from DB
        /// </summary>
        /// <param name="pTran"></param>
        private static async Task<POSTransactionDisplay> mapChargeTransaction(SdhTransactionModel pTran)
        {
            // Builds the display row from the in-memory model, with levies added, mirroring the
            // fields GetTransactions fills so callers need not reload. A null model returns null.
            // PlateControlled is set to false rather than looked up.
            try
            {
                if (pTran != null)
                {
                    BuyerInvoiceType buyerinvoiceType;

                    if (SdlCache.Interfaces.ESDDeviceID == (int)ESDDevice.MRA_EIS)
                    {
                        buyerinvoiceType = await MalawiESD.ResolveBuyerInvoiceType(pTran.AccountID, pTran.ContactID, pTran.ReservationID, pTran.PosTabID);
                    }
                    else
                    {
                        buyerinvoiceType = BuyerInvoiceType.Citizen;
                    }
                    decimal levyTotal = await addLevyAmountToTotal(pTran.TransactionID, pTran.Amount, buyerinvoiceType);
                    return new POSTransactionDisplay()
                    {
                        Description = pTran.Comments,
                        Quantity = pTran.Quantity,
                        Total = levyTotal,
                        UnitPrice = pTran.Quantity > 1 ? levyTotal / pTran.Quantity : levyTotal,
                        TransactionID = pTran.TransactionID,
                        DateCreated = pTran.DateCreated,
                        IsPOSPrinted = pTran.IsPOSPrinted,
                        LevyID = pTran.LevyID,
                        Modifier_TransactionID = pTran.Modifier_TransactionID,
                        PlateControlled = false, //dont bother always false
                        HasBeenPlated = pTran.HasBeenPlated,
                        PaymentTypeID = pTran.PaymentTypeID,
                        ReturnedType = pTran.ReturnedType,
                        ExpenseTypeID = pTran.ExpenseTypeID,
                        POSRateRuleTransactionID = pTran.POSRateRuleTransactionID
                    };
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not map POS Transaction Class: ", ex);
                throw new Exception("Could not map POS Transaction Class", ex);
            }

            return null;
        }

        /// <summary>
        /// Get all associated levies and add them to total <paramref name="pAmount" /> value
        /// </summary>
        /// <param name="pAmount"></param>
        /// <returns></returns>
        private static async Task<decimal> addLevyAmountToTotal(int pTranID, decimal pAmount, BuyerInvoiceType pBuyerInvoiceType)
        {
            // Adds the amounts of every uncancelled levy row whose LevySource_TransactionID is
            // this row: 100 with levies of 10 and 5 gives 115. An unsaved ID (0 or less), or a
            // buyer type for which MalawiESD suppresses levies, returns the amount unchanged.
            if (pTranID <= 0 || MalawiESD.ShouldSuppressLevies(pBuyerInvoiceType) )
            {
                return pAmount;
            }

            try
            {
                string SQLstr =
                    "SELECT Amount FROM SdTransactions WITH (NOLOCK) WHERE LevySource_TransactionID=" + pTranID +
                    " AND Cancel_TransactionID IS NULL";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            decimal amount = await DB.SQLGetDecimal(SQLdta, 0);
                            pAmount += amount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not add POS levy amount to total: ", ex);
                throw new Exception("Could not add POS levy amount to total", ex);
            }

            return pAmount;
        }

        /// <summary>
        /// Build a transaction comment modifier string
        /// </summary>
        /// <param name="pQty"></param>
        /// <param name="pModifierText"></param>
        /// <param name="pProductName"></param>
        /// <param name="pModifierHasProductID"></param>
        /// <returns></returns>
        private static string buildModifierStr(
            decimal pQty, string pModifierText, string pProductName, bool pModifierHasProductID = false)
        {
            // The prefix is * when the modifier has its own product and ** otherwise, then the
            // quantity and " X " when above 0, then the text and a newline. (2, "Extra cheese",
            // name, false) gives "**2 X Extra cheese" followed by a newline.
            return "" + (pModifierHasProductID ? "*" : "**") + (pQty > 0 ? pQty + " X " : "")
                + pModifierText + "\n";
        }

        /// <summary>
        /// Get product price
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pRateNameID"></param>
        /// <returns></returns>
        private static async Task<decimal> getProductPrice(int pProductID, int pRateNameID)
        {
            // Loads this month's rates for the rate name and reads today's value for the product.
            // Day arrays are indexed with Day - 1, so the 15th reads index 14. Matching entries
            // are summed, and missing rate data gives 0.
            var price = (decimal)0;

            SdhMonthRatesModel monthRate =
                await
                    SdhMonthRates.Load(pRateNameID, Methods.GetCurrentDate().Month, Methods.GetCurrentDate().Year);

            var rateType = getRateType(monthRate, pProductID);

            if (monthRate != null && monthRate.mRateVals != null)
            {
                var today = Methods.GetCurrentDate();
                foreach (SdhMonthRatesModel.kRateVals v in monthRate.mRateVals)
                {
                    if (v.mProductID == pProductID)
                    {
                        // Per-person rates take the first positive value among adult, child 1,
                        // child 2 and child 3. Other rate types take the unit value for the day.
                        if (rateType == RateTypeConsts.pp) 
                        {
                            if (v.mAdultpp[today.Day - 1] > 0)
                            {
                                price += v.mAdultpp[today.Day - 1];
                            }
                            else if (v.mChild1pp[today.Day - 1] > 0)
                            {
                                price += v.mChild1pp[today.Day - 1];
                            }
                            else if (v.mChild2pp[today.Day - 1] > 0)
                            {
                                price += v.mChild2pp[today.Day - 1];
                            }
                            else if (v.mChild3pp[today.Day - 1] > 0)
                            {
                                price += v.mChild3pp[today.Day - 1];
                            }
                        }
                        else
                        {
                            price += v.mUnit[today.Day - 1];
                        }
                    }
                }
            }

            return price;
        }

        /// <summary>
        /// Get product price for that day when it was last achieved
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pRateNameID"></param>
        /// <returns></returns>
        private static decimal GetProductPriceForDate(int pProductID, int pRateNameID)
        {
            return 0;
        }

        /// <summary>
        /// Get Rate Type
        /// </summary>
        /// <param name="pMonthRate"></param>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        private static RateTypeConsts getRateType(SdhMonthRatesModel pMonthRate, int pProductID)
        {
            // Starts as @int. Accommodation products take the rate type of the first entry with
            // their product type. Non-accommodation products default to unit and take the rate
            // type of the first entry with their product ID.
            var rateType = RateTypeConsts.@int;
            if (pMonthRate.mRateVals != null && pMonthRate.mRateVals.Count > 0)
            {
                var isAccommodation = !SdhProduct.IsNonAccommodation(pProductID);
                for (var i = 0; i < pMonthRate.mRateVals.Count; i++)
                {
                    if (isAccommodation)
                    {
                        if (pMonthRate.mRateVals[i].mProductTypeID > 0 && pMonthRate.mRateVals[i].mProductTypeID == SdhProduct.GetProductTypeID(pProductID))
                        {
                            rateType = (RateTypeConsts)pMonthRate.mRateVals[i].mRateType;
                            break;
                        }
                    }
                    else
                    {
                        rateType = RateTypeConsts.unit;
                        if (pMonthRate.mRateVals[i].mProductID > 0 && pMonthRate.mRateVals[i].mProductID == pProductID)
                        {
                            rateType = (RateTypeConsts)pMonthRate.mRateVals[i].mRateType;
                            break;
                        }
                    }
                }
            }

            return rateType;
        }

        /// <summary>
        /// Method to void POS Transactions that are not printed
        /// </summary>
        /// <param name="pTrans"></param>
        /// <param name="pPosTabID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pSupervisorUserID"></param>
        /// <returns></returns>
        public static async Task<POSVoidResponseStruct> VoidPOSUnprocessed(
            List<SdhTransactionModel> pTrans, int pPosTabID, int pActiveUserID, int pSupervisorUserID)
        {
            // Cancels unprinted rows together with their rate-rule rows and modifiers. Printed
            // rows are left alone and returned in response.Trans for the processed void path. The
            // activity entry is written only when no printed rows were among the input.
            POSVoidResponseStruct response = new POSVoidResponseStruct() { VoidLog = "", Trans = new List<SdhTransactionModel>() };
            List<SdhTransactionModel> voidedModifiers = new List<SdhTransactionModel>();

            if (pTrans == null || pTrans.Count <= 0)
            {
                return response;
            }

            foreach (SdhTransactionModel T in pTrans)
            {
                if (T.TransactionID > 0)
                {
                    if (!T.IsPOSPrinted)
                    {
                        response.VoidLog += T.Comments + " ,";

                        // A row linked to a different rate-rule row first resets that rule's
                        // charged products, then cancels the rule row itself.
                        if (T.POSRateRuleTransactionID > 0 && T.POSRateRuleTransactionID != T.TransactionID)
                        {
                            await SdlPOSRateRules.ResetChargedRateRuleProducts(T.POSRateRuleTransactionID);
                            await SdhTransaction.CancelTransaction(await SdhTransaction.Load(T.POSRateRuleTransactionID), "Cancelled Rate Rule (Unprocessed)", pActiveUserID);
                        }

                        await SdhTransaction.CancelTransaction(T, "Cancelled (Unprocessed)", pActiveUserID);

                        // A modifier row cancels the modifier expense rows of its parent. A parent
                        // row cancels its own modifier rows through VoidModifierTransactions,
                        // which adds them to voidedModifiers for the log.
                        if (T.Modifier_TransactionID > 0)
                        {
                            var modifierCancelled = await SdhTransaction.CancelModifierExpenseTransaction(T.Modifier_TransactionID, "Cancelled (Unprocessed)", pActiveUserID);
                            if (modifierCancelled != null && modifierCancelled.Count > 0)
                            {
                                voidedModifiers.AddRange(modifierCancelled.ToArray());
                            }
                        }
                        else
                        {
                            VoidModifierTransactions(T.TransactionID, "Cancelled (Unprocessed)", ref voidedModifiers, pActiveUserID, pSupervisorUserID);
                        }
                    }
                    else
                    {
                        response.Trans.Add(T);
                    }
                }
            }

            if (response.Trans.Count <= 0)
            {
                if (voidedModifiers != null && voidedModifiers.Count > 0)
                {
                    foreach (SdhTransactionModel M in voidedModifiers)
                    {
                        response.VoidLog += M.Comments + ", ";
                    }
                }

                // VoidLog entries end in " ," or ", ", and Remove trims the last two characters:
                // "Soda ,Chips ," logs as "Soda ,Chips".
                await ActivityLogsController.AddPosActivity("- Void Unprocessed Transaction(s)" + (response.VoidLog.Length > 2 ? ": " + response.VoidLog.Remove(response.VoidLog.Length - 2) : ""), pPosTabID, pActiveUserID, null);
                return response;
            }

            return response;
        }

        /// <summary>
        /// Recursively browse through all possible modifiers and cancel them (have to do this, as an item can have other items,having other ones..)
        /// </summary>
        /// <param name="pTranID"></param>
        /// <param name="pReason"></param>
        /// <param name="pModefiers"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pSupervisorUserID"></param>
        public static void VoidModifierTransactions(int pTranID, string pReason,
            ref List<SdhTransactionModel> pModefiers, int pActiveUserID, int pSupervisorUserID)
        {
            // Loads each uncancelled row whose Modifier_TransactionID or ModifierExpenseTranID
            // equals pTranID, adds it to the caller's list and cancels it, under the supervisor
            // when one is given. It blocks on the async calls, so it runs synchronously inside
            // async callers. The query covers rows pointing directly at pTranID.
            try
            {
                string SQLstr =
                    "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND (Modifier_TransactionID=" + DBUtils.SQLSetIdStr(pTranID) + " OR ModifierExpenseTranID = " + DBUtils.SQLSetIdStr(pTranID) + ")";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    using (DbDataReader SQLdta = DB.ExecuteReader(true).Result)
                    {
                        while (SQLdta.Read())
                        {
                            var tranID = DB.SQLGetId(SQLdta, 0).Result;
                            SdhTransactionModel tran = SdhTransaction.Load(tranID).Result;
                            pModefiers.Add(tran);
                            SdhTransaction.CancelTransaction(tran, pReason,
                                pSupervisorUserID > 0 ? pSupervisorUserID : pActiveUserID).Wait();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not void modifiers transactions: ", ex);
                throw new Exception("Could not void modifiers transactions", ex);
            }
        }

        public static bool ReEnterIntoStock(List<SdhTransactionModel> pTransList)
        {
            // True if any row's product should go back to stock. Any stops at the first true, and
            // each check blocks on the async helper.
            if (pTransList == null || pTransList.Count <= 0) return false;

            if (pTransList.Any(T => reEnterStock(T.TransactionID, T.ProductID).Result))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if stock is to be entered back in stock for the product during void
        /// </summary>
        /// <param name="pTransactionID"></param>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        private static async Task<bool> reEnterStock(int pTransactionID, int pProductID)
        {
            // Only stock items, recipes or small products qualify. A row that another row names as
            // its RecipeCredit_TransactionID returns false, as do rows with no product or no
            // cached product.
            if (pProductID <= 0)
            {
                return false;
            }

            var product = SdhProduct.GetProduct(pProductID);
            if (product == null) return false;
            if (await isRecipeExclusionCreditTran(pTransactionID))
            {
                return false;
            }

            return (product.IsStockItem || product.IsRecipe || product.IsSmallProduct);
        }

        /// <summary>
        /// Check whether transaction is one of not stocked items - used during void
        /// </summary>
        /// <param name="pTransactionID"></param>
        /// <returns></returns>
        private static async Task<bool> isRecipeExclusionCreditTran(int pTransactionID)
        {
            return await DBUtils.Exists("SdTransactions", "WHERE RecipeCredit_TransactionID=" + pTransactionID);
        }

        /// <summary>
        /// Void POS Processed Transactions
        /// </summary>
        /// <param name="pTransList"></param>
        /// <param name="pTransLog"></param>
        /// <param name="pReason"></param>
        /// <param name="pUpdateStock"></param>
        /// <param name="pPosTabID"></param>
        /// <param name="pPosTabUserID"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pSuperVisorUserID"></param>
        /// <returns></returns>
        public static async
        Task<POSVoidResponseStruct> VoidPOSTransactions(List<SdhTransactionModel> pTransList, string pTransLog,
                                                        string pReason, bool pUpdateStock, int pPosTabID,
                                                        int pPosTabUserID, int pPosTerminalID, int pActiveUserID,
                                                        int pSuperVisorUserID)
        {
            // Voids printed rows. Rows already cancelled as modifiers of an earlier row in the
            // list are skipped. Each remaining row is charged back to the tab owner if needed, its
            // rate-rule row and modifiers are cancelled, and stock is either returned or written
            // off. Then the tab currency may be reset, product rows plus voided modifiers are
            // returned, and the log is written.
            POSVoidResponseStruct response = new POSVoidResponseStruct() { VoidLog = "", Trans = new List<SdhTransactionModel>() };
            if (pTransList == null || pTransList.Count <= 0) return response;

            //Modifier Quantity was already charged for the quantity of the product, so no need to charge it again
            List<SdhTransactionModel> voidedModifiers = new List<SdhTransactionModel>();

            try
            {
                foreach (SdhTransactionModel tran in pTransList)
                {
                    if (!voidedModifiers.Any(T => T.TransactionID == tran.TransactionID))
                    {
                        tran.StockUpdated = true;
                        tran.StockExcluded = true;

                        pTransLog = pTransLog + tran.Comments + ", ";

                        // When someone other than the tab owner voids, the cancellation is charged
                        // to the owner.
                        if (pActiveUserID != pPosTabUserID)
                        {
                            //Update all charges against the User who was on that bill, and not the waiter
                            tran.ChargedByUserID = pPosTabUserID;
                        }

                        if (tran.POSRateRuleTransactionID > 0 && tran.POSRateRuleTransactionID != tran.TransactionID)
                        {
                            await SdlPOSRateRules.ResetChargedRateRuleProducts(tran.POSRateRuleTransactionID);
                            await SdhTransaction.CancelTransaction(await SdhTransaction.Load(tran.POSRateRuleTransactionID), "Cancelled Rate Rule (processed)", pActiveUserID);
                        }

                        // Modifier cancelling and stock handling happen only when
                        // CancelTransaction reports success for this row.
                        if (await SdhTransaction.CancelTransaction(tran, pReason, pActiveUserID, pSuperVisorUserID))
                        {
                            if (tran.Modifier_TransactionID > 0)
                            {
                                var modifierCancelled = await SdhTransaction.CancelModifierExpenseTransaction(tran.Modifier_TransactionID, "Cancelled (Unprocessed)", pActiveUserID);
                                if (modifierCancelled != null && modifierCancelled.Count > 0)
                                {
                                    voidedModifiers.AddRange(modifierCancelled.ToArray());
                                }
                            }
                            else
                            {
                                VoidModifierTransactions(tran.TransactionID, pReason, ref voidedModifiers, pActiveUserID,
                                    pSuperVisorUserID);
                            }

                            // Stock work applies to product rows other than product 2 and taxable
                            // gratuities. With pUpdateStock, stock is put back, recipe products
                            // component by component. Without it, a stock-loss record with the
                            // void reason is written.
                            if (tran.ProductID > 0 && tran.ProductID != 2
                                && tran.ExpenseTypeID != (int)ExpenseTypeEnum.GratuityTaxable)
                            {
                                if (pUpdateStock)
                                {
                                    SdhProductModel product = SdhProduct.GetProduct(tran.ProductID);
                                    if (product != null)
                                    {
                                        if (product.IsRecipe)
                                        {
                                            await
                                                UpdateRecipeStockOnHand(tran.StorageAreaID, tran.Quantity,
                                                    product.ProductID, false, pActiveUserID, pPosTerminalID,
                                                    tran.TransactionID);
                                        }
                                        else
                                        {
                                            SdhProduct.UpdateStockOnHand(tran.ProductID, tran.StorageAreaID,
                                                tran.Quantity, tran.Quantity, false, pActiveUserID, tran.CostPrice);
                                        }
                                    }
                                }
                                else
                                {
                                    var stockLoss = new StockLossModel()
                                    {
                                        TransactionID = tran.TransactionID,
                                        ProductID = tran.ProductID,
                                        StorageAreaID = tran.StorageAreaID,
                                        SalesDepartmentID = tran.SalesDepartmentID,
                                        PosTabID = tran.PosTabID,
                                        Quantity = tran.Quantity,
                                        Reason = pReason
                                    };
                                    await StockLoss.Save(stockLoss, null, null);
                                }
                            }
                        }
                    }
                }

                // Runs after all cancels, so only the foreign payments still live on the tab
                // decide whether its currency stays.
                await resetTableCurrency(pPosTabID);

                // The returned rows are those without an expense or payment type, taken before the
                // modifiers are appended.
                response.Trans =
                    pTransList.Where(T => T.ExpenseTypeID <= 0 && T.PaymentTypeID <= 0).ToList();

                //Add any modifiers that were void too
                //mark any stocked items as returned
                //option to return stock exists if a transaction is processed
                if (voidedModifiers != null && voidedModifiers.Count > 0)
                {
                    // Voided modifiers get the same stock rules as the main rows.
                    foreach (SdhTransactionModel M in voidedModifiers)
                    {
                        if (M.ProductID > 0 && M.ProductID != 2
                            && M.ExpenseTypeID != (int)ExpenseTypeEnum.GratuityTaxable)
                        {
                            if (pUpdateStock)
                            {
                                SdhProductModel product = SdhProduct.GetProduct(M.ProductID);
                                if (product != null)
                                {
                                    if (product.IsRecipe)
                                    {
                                        await
                                            UpdateRecipeStockOnHand(M.StorageAreaID, M.Quantity,
                                                product.ProductID, false, pActiveUserID, pPosTerminalID,
                                                M.TransactionID);
                                    }
                                    else
                                    {
                                        SdhProduct.UpdateStockOnHand(M.ProductID, M.StorageAreaID,
                                            M.Quantity, M.Quantity, false, pActiveUserID);
                                    }
                                }
                            }
                            else
                            {
                                var stockLoss = new StockLossModel()
                                {
                                    TransactionID = M.TransactionID,
                                    ProductID = M.ProductID,
                                    StorageAreaID = M.StorageAreaID,
                                    SalesDepartmentID = M.SalesDepartmentID,
                                    PosTabID = M.PosTabID,
                                    Quantity = M.Quantity,
                                    Reason = pReason
                                };
                                await StockLoss.Save(stockLoss, null, null);
                            }
                        }
                    }
                }

                // Modifiers are added to the log text, and added to the result once each, matched
                // by ID.
                if (voidedModifiers != null && voidedModifiers.Count > 0)
                {
                    foreach (SdhTransactionModel M in voidedModifiers)
                    {
                        pTransLog = pTransLog + M.Comments + ", ";
                        if (!response.Trans.Any(T => T.TransactionID == M.TransactionID))
                        {
                            response.Trans.Add(M);
                        }
                    }
                }

                string log = "";
                //log activity
                if (pSuperVisorUserID > 0)
                {
                    var superName = SdlUser.GetUserFirstLastName(pSuperVisorUserID);
                    // The trailing ", " is removed from pTransLog. Text of two characters or fewer
                    // is dropped, so an empty void logs just the heading.
                    log = "- Void Transaction(s)" + (pTransLog.Length <= 2 ? "" : " : " + pTransLog.Remove(pTransLog.Length - 2)) + ". Supervisor Override by " + superName;
                }
                else
                {
                    log = "- Void Transaction(s)" + (pTransLog.Length <= 2 ? "" : " : " + pTransLog.Remove(pTransLog.Length - 2));
                }

                await ActivityLogsController.AddPosActivity(log, pPosTabID, pActiveUserID, null);

                response.VoidLog = log;

                return response;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not void pos app transactions: ", ex);
                throw new Exception("Could not void pos app transactions", ex);
            }
        }

        /// <summary>
        /// Reverse all unprocessed, and unprocessed transactions that that were charged after the table was already closed
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <param name="pActiveUserID"></param>
        public static async Task<POSReverseLateTransResponseStruct> ReverseTransactionsAfterTableClosed(int pPosTabID, int pActiveUserID)
        {
            // Finds rows created after the tab's close date that are not on a live invoice. Device
            // rows (with a card reference or zapper ID) are only reported back, not reversed. The
            // other rows are voided: unprinted ones through VoidPOSUnprocessed, printed ones
            // through VoidPOSTransactions. ReversedCount counts the non-device rows.
            var response = new POSReverseLateTransResponseStruct() { ReversedCount = 0, DeviceTransactions = new List<SdhTransactionModel>() };
            if (pPosTabID <= 0)
            {
                return response;
            }

            try
            {
                var reversibleTrans = await loadTransactionsAfterTableClosed(pPosTabID, false);
                response.DeviceTransactions = await loadTransactionsAfterTableClosed(pPosTabID, true);

                if (reversibleTrans.Count <= 0)
                {
                    return response;
                }

                var unProcessedTrans = reversibleTrans.Where(T => T.IsPOSPrinted == false).ToList();
                var processedTrans = reversibleTrans.Where(T => T.IsPOSPrinted).ToList();

                if (unProcessedTrans.Count > 0)
                {
                    await VoidPOSUnprocessed(unProcessedTrans, pPosTabID, pActiveUserID, -1);
                }

                if (processedTrans.Count > 0)
                {
                    // Processed rows are voided with the closed-table reason and without
                    // restocking, so stock-loss records are written instead. The active user is
                    // passed as the tab user, so ChargedByUserID is left as it was.
                    await VoidPOSTransactions(processedTrans, "", TableAlreadyClosedChangeReason, false, pPosTabID, pActiveUserID, -1, pActiveUserID, -1);
                }

                response.ReversedCount = reversibleTrans.Count;
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not reverse transactions added after table was closed: ", e);
                throw new Exception("Could not reverse transactions added after table was closed", e);
            }

            return response;
        }

        /// <summary>
        /// Transaction that are final (not invoiced or cancelled), after the table was closed for this posTab
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <returns></returns>
        private static async Task<List<SdhTransactionModel>> loadTransactionsAfterTableClosed(int pPosTabID, bool pDeviceTransactions)
        {
            // The subquery gives the close date only when Closed is true. For an open tab it
            // yields NULL, and the date comparison then matches no row. Rows on a non-cancelled
            // invoice line are excluded. The flag selects either rows with a card reference or
            // zapper ID, or rows with neither.
            string filter = " WITH (NOLOCK) WHERE SdTransactions.PosTabID=@PosTabID AND SdTransactions.Cancel_TransactionID IS NULL " +
                            "AND SdTransactions.DateCreated > (SELECT P.Closed_Date FROM SdPosTabs P WITH (NOLOCK) WHERE P.PosTabID=@PosTabID " +
                            "AND P.Closed=" + DatabaseHandler.SQLBoolean(true) + ") AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=SdTransactions.TransactionID " +
                            "AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")" +
            (pDeviceTransactions ? " AND (ISNULL(SdTransactions.CreditCardReference,'') <> '' OR ISNULL(SdTransactions.ZapperID,'') <> '')" : " AND ISNULL(SdTransactions.CreditCardReference,'') = '' AND ISNULL(SdTransactions.ZapperID,'') = ''") + " ORDER BY SdTransactions.TransactionID ASC";

            List<DBParam> SQLparam = new List<DBParam>();
            SQLparam.Add(new DBParam() { Name = "@PosTabID", DBType = DbType.Int32, Value = pPosTabID });
            var result = await SdhTransaction.LoadTransactions(filter, 0, SQLparam);

            return result ?? new List<SdhTransactionModel>();
        }

        /// <summary>
        /// Reset the tables currency, should it change after all transactions have been voided
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <returns></returns>
        private static async Task resetTableCurrency(int pPosTabID)
        {
            // Leaves the tab's currency fields in place while any uncancelled payment on it uses a
            // payment type whose currency differs from the venue's. Otherwise it clears them.
            // Errors are logged and not rethrown.
            try
            {
                if (await DBUtils.Exists("SdTransactions T",
                    " INNER JOIN SdlPaymentTypes P ON T.PaymentTypeID = P.PaymentTypeID WHERE PosTabID=" +
                    pPosTabID + " AND Cancel_TransactionID IS NULL " +
                    "AND (T.PaymentTypeID IS NOT NULL AND (P.CurrencyNumber IS NOT NULL AND P.CurrencyNumber > 0 AND P.CurrencyNumber != " + SdlCache.ActiveVenue.CurrencyNumber + "))"))
                {
                    return;
                }

                string SQLstr =
                            "UPDATE SdPosTabs SET CurrencyNumber = NULL, CurrencyRate = NULL, CurrencyDateTime = NULL" +
                            " WHERE PosTabID=@PosTabID";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);

                    DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not reset table currency: ", ex);
            }

        }

        /// <summary>
        /// Update Recipes On-Hand Stock bassed on Qty, deduct or add back to stock
        /// Use this function with care as it gets into pretty deep recursion going through child recipes and basing off quantity
        /// Its kind of an issue for returns, to get it right atm. The Stock Update screens only handle Quantity, not cost price , or any external
        /// Control to which quantity exactly to set to.
        /// </summary>
        /// <param name="pStorageAreaID"></param>
        /// <param name="pQty"></param>
        /// <param name="pRecipeProductID"></param>
        /// <param name="pIsDeductStock"></param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pPosTerminalID"></param>
        /// <param name="pRecipeTransactionID"></param>
        /// <returns></returns>
        public static async Task UpdateRecipeStockOnHand(int pStorageAreaID, int pQty,
            int pRecipeProductID, bool pIsDeductStock, int pActiveUserID, int pPosTerminalID, int pRecipeTransactionID)
        {
            // Walks the recipe's component IDs and adjusts each component's stock by quantity sold
            // times the quantity per recipe, deducting when pIsDeductStock is set and adding back
            // otherwise. Nested recipes are expanded by inserting their children into the list
            // right after the parent, so the loop reaches them later with quantities scaled
            // through the parent.
            var storageAreaID = pStorageAreaID;

            List<int> recipeIDs = await Recipes.GetRecipeProductIDs(pRecipeProductID, Methods.GetCurrentDate());

            List<RecipeProductStockStruct> recipeWithinARecipeList = new List<RecipeProductStockStruct>();

            for (int i = 0; i < recipeIDs.Count; i++)
            {
                decimal qty = pQty;
                int id = recipeIDs[i];
                // The component's cost comes from what was charged for it on the recipe
                // transaction, and is divided by the component quantity further down.
                decimal costPrice = await Recipes.GetChargedRecipeProductTransactionCostPrice(pRecipeTransactionID, id);

                SdhProductModel recipeProduct = SdhProduct.GetProduct(id);

                var recipeWithinRecipe = recipeWithinARecipeList.FirstOrDefault(x => x.ProductID.Equals(recipeProduct.ProductID));
                decimal recipeProductQty = 0;

                // For a child of a nested recipe, qty becomes the nested recipe's quantity in the
                // top recipe times pQty, and the child quantity comes from the nested recipe. With
                // 2 sold, 3 of the sub-recipe each and 0.5 of the child, the change is 6 times
                // 0.5, which is 3.
                if (recipeWithinRecipe.RecipeID > 0)
                {
                    qty = await Recipes.GetRecipeProductQty(pRecipeProductID, recipeWithinRecipe.RecipeID, Methods.GetCurrentDate()) * pQty;
                    recipeProductQty = await Recipes.GetRecipeProductQty(recipeWithinRecipe.RecipeID, id, Methods.GetCurrentDate());
                }
                else
                {
                    recipeProductQty = await Recipes.GetRecipeProductQty(pRecipeProductID, id, Methods.GetCurrentDate());
                }

                storageAreaID = pStorageAreaID;
                // Quantities are converted to stock units. They are divided by SalesQuantity when
                // it is set; otherwise, for bulk products, grams are divided by 1000 (250 becomes
                // 0.25) and millilitres by 1000000.
                if (recipeProduct.SalesQuantity > 0)
                {
                    recipeProductQty = recipeProductQty / recipeProduct.SalesQuantity;
                }
                else if (recipeProduct.IsBulkProduct)
                {
                    if (recipeProduct.MeasurementTypeID == (int)SdhProduct.MeasurementType.GramsToKilograms)
                    {
                        recipeProductQty = recipeProductQty / 1000;
                    }
                    else if (recipeProduct.MeasurementTypeID == (int)SdhProduct.MeasurementType.MilliLitretoLitre)
                    {
                        recipeProductQty = recipeProductQty / 1000000;
                    }
                }

                // The cost is per stock unit: a cost of 5 over a quantity of 0.25 gives 20.
                costPrice = costPrice / recipeProductQty;

                if (recipeProduct != null)
                {
                    // The storage area is replaced by the terminal's category printer mapping for
                    // the component's product type. With several matches the last one wins; with
                    // none, the passed storage area stays.
                    List<CategoryStoragePrinter> storageAreaStoragePrinters = (await SdhTerminal.Load(pPosTerminalID)).CategoryStoragePrinterList.Where(a => a.CategoryID == recipeProduct.ProductTypeID).ToList();

                    foreach (CategoryStoragePrinter S in storageAreaStoragePrinters)
                    {
                        storageAreaID = S.StorageAreaID;
                    }

                    // The sign is negative when deducting and positive when returning stock, for
                    // both the quantity arguments.
                    SdhProduct.UpdateStockOnHand(recipeProduct.ProductID, storageAreaID, qty * recipeProductQty * (pIsDeductStock ? -1 : 1), qty * recipeProductQty * (pIsDeductStock ? -1 : 1), false, pActiveUserID, costPrice);
                }

                // Children not already in the list are inserted at consecutive positions after the
                // current index. insertListIndex advances for every child, including ones skipped
                // as duplicates.
                if (recipeProduct.IsRecipe)
                {
                    var childrenRecipes = await Recipes.GetRecipeProductIDs(recipeProduct.ProductID, Methods.GetCurrentDate());
                    var newRecipeIDList = new List<int>();
                    newRecipeIDList.AddRange(recipeIDs);
                    var insertListIndex = i;
                    foreach (var childRecipeID in childrenRecipes)
                    {
                        insertListIndex++;
                        if (!recipeIDs.Contains(childRecipeID))
                        {
                            var recipeProductIDPair = new RecipeProductStockStruct();
                            recipeProductIDPair.RecipeID = recipeProduct.ProductID;
                            recipeProductIDPair.ProductID = childRecipeID;
                            newRecipeIDList.Insert(insertListIndex, childRecipeID);
                            recipeWithinARecipeList.Add(recipeProductIDPair);
                        }
                    }
                    recipeIDs = newRecipeIDList;
                }
            }
        }

        /// <summary>
        /// Update POS payment type
        /// </summary>
        /// <param name="pTranID"></param>
        /// <param name="pPaymentTypeID"></param>
        /// <param name="pPosTabID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static async Task<bool> EditPosPaymentTransaction(
            int pTranID, int pPaymentTypeID, int pPosTabID, int pActiveUserID)
        {
            // Changes a payment's type. The comment becomes the new type's description, the
            // payment type ID is written through UpdateID, and the activity log records the old
            // and new descriptions.
            bool updated = false;
            try
            {
                SdhTransactionModel tran = (await SdhTransaction.Load(pTranID));
                string prevPay = tran.Comments;
                tran.Comments =
                    SdlCache.PaymentTypes.Find(PT => PT.PaymentTypeID == pPaymentTypeID).Description;

                string reason = "User changed payment type from " + prevPay + " to " + tran.Comments;

                tran.PaymentTypeID = pPaymentTypeID;
                updated = await SdhTransaction.UpdateID(SdhTransaction.UpdateType.PaymentType,
                    tran.TransactionID, tran.PaymentTypeID, tran.OriginalReservationID);
                await ActivityLogsController.AddPosActivity(reason, pPosTabID, pActiveUserID, null);
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not update pos payment type: ", ex);
                throw new Exception("Could not update pos payment type", ex);
            }

            return updated;
        }

        /// <summary>
        /// save new transaction
        /// </summary>
        /// <param name="pTran"></param>
        /// <param name="pAccountID"></param>
        /// <param name="pResID"></param>
        /// <param name="pProductID"></param>
        /// <param name="pPaymentID"></param>
        /// <param name="pIsCashSale"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static bool SaveNewTransaction(
            ref SdhTransactionModel pTran, int pAccountID, int pResID, int pProductID,
            int pPaymentID, bool pIsCashSale, int pActiveUserID)
        {
            // Blanks CreditCardReference and sets the meal category before every save through this
            // helper, whatever the caller set. It then blocks on SdhTransaction.SaveNew and
            // replaces the caller's model with the returned one through ref. The result is that
            // model's Saved flag.
            pTran.CreditCardReference = string.Empty;
            pTran.MealCategoryTimeID = SdhTransaction.GetMealCategoryEnum();

            pTran = SdhTransaction.SaveNew(pTran, pAccountID, pResID, pProductID,
                                  pPaymentID, pIsCashSale, pActiveUserID).Result;

            return pTran.Saved;
        }

        /// <summary>
        /// Update all unprocessed POSTab transactions as printed
        /// </summary>
        /// <param name="pPosTabID"></param>
        /// <returns></returns>
        public static async Task<bool> UpdateNonProductPOSPrinted(int pPosTabID)
        {
            bool saved = false;

            try
            {
                // Passes true to UpdatePOSPrinted, where UpdatePOSPrinted above passes false. Any
                // failure is logged and rethrown.
                await SdhTransaction.UpdatePOSPrinted(pPosTabID, true);
                saved = true;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not update POS Table Name: ", ex);
                throw new Exception("Could not update POS Table Name", ex);
            }

            return saved;
        }

        public static async Task<RefundPreCheck> DoRefundCheck(int pTransID)
        {
            // Works out how much of a card payment can still be refunded. With nothing or only
            // part refunded, it looks up the original device by card reference and, when that
            // device is in the cache, allows a refund of the remainder: 100 paid and 40 refunded
            // leaves 60. Fully or over-refunded payments get CanRefund false. If the device is
            // unknown, the result keeps its defaults.
            DevicePaymentInfo paymentDevice = new DevicePaymentInfo();
            RefundPreCheck result = new RefundPreCheck();
            try
            {
                var transToRefund = await SdhTransaction.Load(pTransID);
                decimal amountRefunded = Math.Abs(await SdhTransaction.GetAmountRefunded(pTransID));
                decimal originalAmount = Math.Abs(transToRefund.Amount);


                if (amountRefunded == 0 || (originalAmount - amountRefunded) > 0) //if amount refunded is 0 , or amount refunded is less than amount originally charged
                {
                    paymentDevice = await PaymentDevices.Entry.GetDevicePaymentInfo(transToRefund.CreditCardReference);

                    var paymentDeviceInfo = SdlCache.PaymentDevices.FirstOrDefault(pd => pd.PaymentDeviceID == paymentDevice.PaymentDeviceID);
                    if(paymentDeviceInfo != null)
                    {
                        result.CanRefund = true;
                        result.AvailableToRefund = Math.Abs(amountRefunded == 0 ? transToRefund.Amount: originalAmount - amountRefunded);
                        result.RefundDeviceName = paymentDeviceInfo.Name;
                        result.RefundDeviceID = paymentDevice.PaymentDeviceID;
                        result.RefundCCReference = transToRefund.CreditCardReference;
                    }

                }
                else if (originalAmount == amountRefunded || (originalAmount - amountRefunded) < 0) //cannot refund (already refunded or refunded more amount than original amount)
                {
                    result.CanRefund = false;
                    result.AvailableToRefund = 0;
                    result.RefundDeviceName = "";
                    result.RefundDeviceID = -1;
                    result.RefundCCReference = "";
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Error in DoRefundCheck: ", ex);
                throw new Exception("Error in DoRefundCheck", ex);
            }
            return result;
        }

        public static async Task<POSResponseStruct> AddPOSDeviceRefund(DevicePaymentData pRefund)
        {
            // Refunds through the original payment device. It rejects closed tables, disabled
            // providers and amounts above the original total, sends the refund request, and on
            // success logs it and saves a DeviceRefund expense row linked to the original income
            // row through RefundID.
            var response = new POSResponseStruct { Result = false, ResponseMessage = "Unable to Perform Refund" };

            //check if the table is already closed before proceeding
            if (await TablesController.IsTableClosed(pRefund.PosTabID))
            {
                response.ResponseMessage = "This table has already been closed.";
                return response;
            }

            DevicePaymentData deviceRefundData = new DevicePaymentData();
            decimal refundAmount = new decimal();
            int deviceTransactionType = 0;
            string transactionRef = "";
            try
            {
                DevicePaymentInfo originalPayment = await PaymentDevices.Entry.GetDevicePaymentInfo(pRefund.RefundTransactionReference);
                List<DBParam> SQLparam = new List<DBParam>();
                SQLparam.Add(new DBParam() { Name = "@CreditCardReference", DBType = DbType.String, Value = pRefund.RefundTransactionReference ?? "" });
                // The original income row is found by its card reference; indexing [0] needs at
                // least one matching row.
                SdhTransactionModel originalTransaction =
                    (await SdhTransaction.LoadTransactions("WHERE SdTransactions.CreditCardReference = @CreditCardReference AND SdTransactions.IsIncome = " + DatabaseHandler.SQLBoolean(true) + ";", 0, SQLparam))[0];

                if (originalPayment.DeviceProvider == (int)DeviceProviders.Disabled)
                {
                    response.ResponseMessage = "Payment type not supported for this action";
                    return response;
                }

                // Both sides are compared as absolute values, so a refund passed as -30 against an
                // original of 25 is rejected.
                if (Math.Abs(pRefund.Amount) > (decimal)Math.Abs(originalPayment.AmountTotal))
                {
                    response.ResponseMessage = "Cannot Refund more than original payment";
                    return response;
                }

                // The first provider case sends the absolute amount as a refund with a new
                // reference. The second sends hundredths as a return with no new reference, so
                // 25.40 becomes 2540. Any other provider leaves amount 0 and transaction type 0.
                switch (originalPayment.DeviceProvider)
                {
                    case (int)DeviceProviders.Miura:
                        transactionRef = SdlCache.ActiveVenue.VenueID + "-T" + pRefund.PosTabID + "-" + Methods.GetCurrentDate().ToString("yyMMddHHmmss");
                        refundAmount = Math.Abs(pRefund.Amount);
                        deviceTransactionType = (int)PDTxnType.Refund;
                        break;
                    case (int)DeviceProviders.Gateway:
                        refundAmount = Math.Abs(pRefund.Amount) * 100;
                        deviceTransactionType = (int)PDTxnType.Return;
                        break;
                }

                deviceRefundData.Amount = refundAmount;
                deviceRefundData.DeviceTransactionType = deviceTransactionType;
                deviceRefundData.PaymentDeviceID = pRefund.PaymentDeviceID;
                deviceRefundData.PosTerminalID = pRefund.PosTerminalID;
                deviceRefundData.TransactionReference = transactionRef;
                deviceRefundData.UserID = pRefund.UserID;
                deviceRefundData.ReservationID = -1;
                deviceRefundData.PosTabID = pRefund.PosTabID;
                deviceRefundData.AccountID = -1;
                deviceRefundData.TransactionData = null;
                // RefundTransactionReference carries the original payment's TR value for the
                // device request.
                deviceRefundData.RefundTransactionReference = originalPayment.TR;

                DevicePaymentResponse deviceRefundResponse = await PaymentDevices.Entry.WaitedDevicePayment(deviceRefundData);

                if (!deviceRefundResponse.Successful)
                {
                    response.ResponseMessage = deviceRefundResponse.TransactionResultMessage;
                    return response;
                }

                var userName = SdlUser.GetUserFirstLastName(pRefund.UserID);
                await ActivityLogsController.AddPosActivity($"Device Refund performed by {userName}", pRefund.PosTabID, pRefund.UserID, null);

                // The saved amount keeps the sign given in the request, and the device's comment
                // and reference are stored on the row.
                SdhTransactionModel tran = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Expense)
                {
                    Amount = pRefund.Amount,
                    PosTabID = pRefund.PosTabID,
                    POSTerminalID = pRefund.PosTerminalID.ToString(),
                    IsPOSPrinted = true,
                    PaymentTypeID = (int)PaymentTypes.DeviceRefund,
                    DateEffective = Methods.GetCurrentDate(),
                    DateCreated = Methods.GetCurrentDate(),
                    TerminalID = (await SdhTerminal.Load(pRefund.PosTerminalID)).TermNo,
                    IsExpense = true,
                    Comments = SdlPaymentType.GetPaymentTypeDescription((int)PaymentTypes.DeviceRefund) + deviceRefundResponse.TransactionComment,
                    CreditCardReference = deviceRefundResponse.TransactionReference,
                    RefundID = originalTransaction.TransactionID
                };

                tran = await SdhTransaction.SaveNewRefund(tran, -1, -1, -1, (int)PaymentTypes.DeviceRefund, true, pRefund.UserID);

                response.Result = tran.Saved;
                if (tran.Saved)
                {
                    response.ResponseMessage = "Refund Successful";
                }
                else
                {
                    response.ResponseMessage = "Unable to Save Refund to POSTab";
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, $"Could not perform POS Device Refund: ", ex);
                throw new Exception("Could not perform POS Device Refund", ex);
            }
            return response;
        }



        public static async Task<POSResponseStruct> UpdatePOSTransactionsForMalawiESDTax(List<SdhTransactionModel> pTransactions, bool pIsRelief, bool pIsExport, int pActiveUserID)
        {
            // Delegates to MalawiESD and turns any exception into a failed response carrying its
            // message, without logging.
            try
            {
                await MalawiESD.UpdateTransactionsForInvoiceType(pTransactions, pIsRelief, pIsExport, pActiveUserID);
                return new POSResponseStruct() { Result = true };
            }
            catch (Exception ex)
            {
                return new POSResponseStruct() { Result = false, ResponseMessage = ex.Message };
            }
        }



        public static List<TaxInfo> LoadAllPOSTaxes()
        {
            // Returns the tax list held in SdlCache, without querying the database.
            return SdlCache.Taxes;
        }

        /// <summary>
        /// Pairs a nested recipe (RecipeID) with one of its components (ProductID), so
        /// UpdateRecipeStockOnHand can scale the component's quantity through its parent. A default
        /// value has RecipeID 0, which that method treats as a top-level component.
        /// </summary>
        public struct RecipeProductStockStruct
        {
            public int RecipeID;
            public int ProductID;
        }

    }
}
