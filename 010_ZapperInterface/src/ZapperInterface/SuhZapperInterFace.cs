/*
 * Polls Zapper's merchant API for payments made against POS tabs and records each new one as a
 * local payment transaction. PollActiveZapperSites gathers the venue and terminal Zapper site IDs
 * and runs GetZapperPayments for every site at once. For each open tab, GetZapperPayments builds a
 * reference from the tab name, fetches matching payments through getPaymentsByReference, and saves
 * any payment not already stored, along with its tip and vouchers. When the tab's balance then
 * reaches zero, closeTableWithInvoice closes it, closeBasket deletes the Zapper invoice, and
 * PrintDocket prints a docket. All calls read venue settings and Zapper credentials from
 * SdlCache.ActiveVenue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Zapper.QRCode.Enums;
using Currency = Zapper.QRCode.Enums.Currency;
using Zapper;
using Zapper.QRCode.Configuration;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Net;
using System.Data.SqlTypes;
using Logging;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using static Infrastructure.Common.Models.PrintingModel;
using Infrastructure.Common.Utilities;
using System.Data.Common;
using BelraBex.Point_Of_Sale.Controllers;
using BelraBex;
using static BelraBex.Utils;

namespace ZapperInterface
{
    /// <summary>
    /// Static helpers with no instance state; everything is read from SdlCache and the database on
    /// each call.
    /// </summary>
    public class SuhZapperInterFace
       
    {
       
        /// <summary>
        /// Says whether a ZapperReference.ID is a POS tab ID or a reservation ID, which decides how
        /// the Zapper reference string and the transaction's links are built.
        /// </summary>
        enum ReferenceType
        {
            POS = 1,
            RES = 2
        }

        /// <summary>
        /// One item to look up on Zapper: a POS tab ID (POS) or a reservation ID (RES), as set by
        /// ReferenceType.
        /// </summary>
        struct ZapperReference
        {
            public int ID;
            public ReferenceType ReferenceType;
        }

        /// <summary>
        /// One payment row parsed from Zapper's payments JSON; PaidAmount, InvoicedAmount,
        /// TipAmount and voucher amounts are already divided by 100 into major currency units.
        /// </summary>
        struct Payment
        {
            public string siteReference;
            public string ZapperID;
            public string MerchantOrderID;
            public string invoiceExternalReference;
            /// <summary>
            /// Parsed from paymentUTCDate; set to SqlDateTime.MinValue when the field is absent.
            /// </summary>
            public DateTime PaymentDate;
            public decimal PaidAmount;
            public decimal InvoicedAmount;
            public decimal TipAmount;
            public string CurrencyIso;
            /// <summary>
            /// Kept as the raw status string; GetZapperPayments records only payments whose status
            /// is "1".
            /// </summary>
            public string PaymentStatus;
            public List<Voucher> Vouchers;
            public Customer customer;
        }

        struct Customer
        {
            public string FirstName;
            public string LastName;
        }

        /// <summary>
        /// A voucher applied to a payment; Amount is in major units and each one becomes its own
        /// voucher transaction in addZapperVoucher.
        /// </summary>
        struct Voucher
        {
            public bool MerchantLiable;
            public decimal Amount;
        }



    
     
        /// <summary>
        /// Entry point for periodic polling; does nothing until the venue has a Zapper merchant ID,
        /// token and key.
        /// </summary>
        public static async Task PollActiveZapperSites()
        {
            if (!isZapperSetUp())
                return;

            List<long> siteIDs = await getActiveZapperSiteIDs();
            // Sites are polled concurrently, and each GetZapperPayments call walks every open tab
            // on its own site in sequence.
            await Task.WhenAll(siteIDs.Select(pSiteID => GetZapperPayments(pSiteID)));
        }

        /// <summary>
        /// Returns whether the venue has a Zapper merchant ID, token and key configured.
        /// </summary>
        private static bool isZapperSetUp()
        {
            // Token and key are GUIDs, so an empty GUID counts as unset just like a missing value.
            return SdlCache.ActiveVenue.ZapperMerchantID > 0 && !SdlCache.GuidIsNullOrEmpty(SdlCache.ActiveVenue.ZapperToken) && !SdlCache.GuidIsNullOrEmpty(SdlCache.ActiveVenue.ZapperKey);
        }

        /// <summary>
        /// Collects every Zapper site ID for the venue - the venue default site plus any POS terminal-specific site IDs -
        /// deduplicated so the periodic poll doesn't fetch the same Zapper payments twice when a terminal shares the venue site.
        /// </summary>
        /// <returns>The Zapper site IDs to poll on the next periodic tick.</returns>
        private static async Task<List<long>> getActiveZapperSiteIDs()
        {
            List<long> siteIDs = new List<long>();
            // The venue's default site comes first; a site ID of 0 or below means none is
            // configured.
            if (SdlCache.ActiveVenue.ZapperSiteID > 0)
                siteIDs.Add(SdlCache.ActiveVenue.ZapperSiteID);

            List<SdhTerminalModel> _terminalModels = await SdhTerminal.LoadAll();
            if (!SdlCache.ListIsNullOrEmpty<SdhTerminalModel>(_terminalModels))
            {
                foreach (SdhTerminalModel terminalModel in _terminalModels)
                {
                    // Example: venue site 100 and terminals with 100, 200 and 200 give [100, 200],
                    // so each site is polled only once.
                    if (terminalModel.PosZapperSiteID > 0 && !siteIDs.Contains(terminalModel.PosZapperSiteID))
                        siteIDs.Add(terminalModel.PosZapperSiteID);
                }
            }
            return siteIDs;
        }
    

        /// <summary>
        /// Fetches Zapper payments for one site and records each unrecorded payment with status "1"
        /// as a transaction. With pPosTabID above 0, only that tab is checked and the first saved
        /// POS transaction is returned at once; otherwise every open tab is checked. The result is
        /// the transaction from the last reference handled, or null. Errors for one reference are
        /// logged and the loop moves on.
        /// </summary>
        public static async Task<SdhTransactionModel> GetZapperPayments(long pSiteID, int pPosTabID = -1, CancellationToken pCancellationToken = default(CancellationToken))
        {
            SdhTransactionModel _tran = null;
            List<ZapperReference> references = await getZapperReferences(pPosTabID);
            if (!SdlCache.ListIsNullOrEmpty<ZapperReference>(references))
            {
                foreach (ZapperReference zapRef in references)
                {
                    Methods.GetCurrentDate();
                    // Reset for each reference, so the final return reflects only the last
                    // reference processed.
                    _tran = null;
                    try
                    {
                      
                        string reference = string.Empty;
                        // POS references use the tab name with spaces turned into underscores,
                        // e.g. "Table 12" becomes "Table_12"; a reservation 45 would become
                        // "RES_45". Tabs without a name are skipped.
                        if (zapRef.ReferenceType == ReferenceType.POS)
                        {
                            reference = await SdhPosTab.GetName(zapRef.ID);
                            if (string.IsNullOrEmpty(reference))
                                continue;
                            reference = reference.Replace(' ', '_');
                        }
                        else
                            reference = "RES_" + zapRef.ID;

                        // Waits one second before each Zapper request. If the token is cancelled,
                        // the delay throws; the catch below logs it, and each remaining reference
                        // fails the same way.
                        await Task.Delay(1000,pCancellationToken);

                        // Returns an empty list on any request or parse error, so a failed lookup
                        // just records nothing for this reference.
                        List<Payment> _payments = getPaymentsByReference(reference, pSiteID);
                        if (!SdlCache.ListIsNullOrEmpty<Payment>(_payments))
                        {
                            foreach (Payment payment in _payments)
                            {
                                if (payment.PaymentStatus == "1")
                                {

                                    // Skips payments already stored in a transaction that has not
                                    // been cancelled, matched by ZapperID. Quotes are doubled to
                                    // keep the SQL literal intact. Repeat polls therefore record
                                    // each Zapper payment only once.
                                    if (!await BelraBex.DBUtils.Exists("SdTransactions", " WHERE Cancel_TransactionID IS NULL AND ZapperID='" + payment.ZapperID.Replace("'", "''") + "'"))
                                    {
                                        SdhPosTabModel posTable = await SdhPosTab.Load(zapRef.ID);
                                        SdhReservationModel reservation = await SdhReservation.Load(zapRef.ID);
                                        // Records the payment only if the referenced tab or
                                        // reservation could be loaded, as shown by its Saved flag.
                                        if (zapRef.ReferenceType == ReferenceType.POS && posTable.Saved || zapRef.ReferenceType == ReferenceType.RES && reservation.Saved)
                                        {
                                            // Payments are stored as negative amounts. Example:
                                            // PaidAmount 50.00 with TipAmount 5.00 gives Amount
                                            // -55.00, and the 5.00 is then added as a gratuity
                                            // after saving.
                                            _tran = new SdhTransactionModel(BelraBex.SdlCache.ActiveVenue.VenueID)
                                            {
                                                PaymentTypeID = 22,
                                                Amount = -1 * payment.PaidAmount,
                                                DateCreated = payment.PaymentDate,
                                                BankDate = payment.PaymentDate,
                                                DateEffective = payment.PaymentDate,
                                                IsPOSPrinted = true
                                            };
                                            if (payment.TipAmount > 0)
                                                _tran.Amount -= payment.TipAmount;

                                            if (zapRef.ReferenceType == ReferenceType.POS)
                                            {
                                                _tran.PosTabID = posTable.PosTabID;
                                                _tran.AccountID = posTable.AccountID;
                                                _tran.ContactID = posTable.ContactID;
                                                // If the tab has rooms, the transaction links to the
                                                // first one. A positive ExternalReservationID
                                                // overrides it because it is assigned afterwards.
                                                if (!BelraBex.SdlCache.ListIsNullOrEmpty<int>(posTable.Rooms))
                                                    _tran.ReservationID = posTable.Rooms[0];
                                                if (posTable.ExternalReservationID > 0)
                                                    _tran.ReservationID = posTable.ExternalReservationID;
                                            }
                                            if (zapRef.ReferenceType == ReferenceType.RES)
                                            {
                                                // Reservation payments are charged to the agent's
                                                // account. The contact is the agent's main contact
                                                // when an agent is set, otherwise the reservation's
                                                // own contact.
                                                _tran.AccountID = reservation.AgentID;
                                                if (reservation.AgentID > 0)
                                                {
                                                    SdlContactModel agentMainContact = await GarletorAccount.GetMainContact(reservation.AgentID);
                                                    _tran.ContactID = agentMainContact.ContactID;
                                                }
                                                else
                                                    _tran.ContactID = reservation.ContactID;
                                                _tran.ReservationID = zapRef.ID;

                                            }
                                            _tran.ZapperID = payment.ZapperID;
                                                                                       


                                            int _transactingUserID = await SdhPosTab.GetUserIDForPosTab(zapRef.ID);
                                            // The cash-sale flag is true only when there is no
                                            // account (AccountID <= 0) and no reservation. For
                                            // example, AccountID 0 with ReservationID 0 passes
                                            // true.
                                            _tran = await SdhTransaction.SaveNew(_tran, _tran.AccountID, _tran.ReservationID, -1, _tran.PaymentTypeID, _tran.AccountID <= 0 && !(_tran.ReservationID > 0), _transactingUserID);

                                            // Gratuity, vouchers, closing and printing happen only
                                            // after the payment transaction has been saved.
                                            if (_tran.Saved)
                                            {
                                            
                                            
                                                if (payment.TipAmount > 0)
                                                    await SdhTransaction.AddGratuity(_tran, payment.TipAmount);

                                                // Each voucher becomes a separate transaction.
                                                // addZapperVoucher overwrites fields on the same
                                                // _tran object, so after this loop _tran holds the
                                                // last voucher's values.
                                                if (!SdlCache.ListIsNullOrEmpty(payment.Vouchers))
                                                {
                                                    for (int x = 0; x < payment.Vouchers.Count; x++)
                                                        await addZapperVoucher(_tran, payment.Vouchers[x].Amount);
                                                }

                                                if (zapRef.ReferenceType == ReferenceType.POS)
                                                {

                                                    int invoiceID = -1;

                                                    // The tab is closed and the Zapper invoice deleted
                                                    // only when the tab's balance, after this payment,
                                                    // truncates to zero cents.
                                                    if (await isTabSettled(zapRef.ID))
                                                    {
                                                        invoiceID = await closeTableWithInvoice(zapRef.ID);
                                                        // Sent only after the close attempt. invoiceID stays
                                                        // -1 when closing was refused or needs ESD
                                                        // attention.
                                                        closeBasket(payment, pSiteID);
                                                    }
                                                    // A docket is printed for every POS payment, even
                                                    // when the tab stays open; in that case it goes out
                                                    // with invoice -1.
                                                    if (!await PrintDocket(posTable, invoiceID))
                                                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ZAPPER, "Zapper docket for PosTab " + posTable.PosTabID + " (invoice " + invoiceID + ") was not queued or printed.");

                                                    // Single-tab callers get the first recorded POS
                                                    // transaction, and any later payments for that tab
                                                    // are left to a later poll.
                                                    if (pPosTabID > 0)
                                                        return _tran;
                                                }
                                            }
                                        }
                                    }


                                }

                            }
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged per reference so that one bad tab does not stop
                        // polling of the others.
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ZAPPER, "", ex);
                    }

                }
            }


            return _tran;
        }

        /// <summary>
        /// Sends a docket for the tab to its opening terminal. Hosted setups go through the slip
        /// controller and standalone setups through the standalone printer. Returns false if the
        /// terminal cannot be loaded or the controller reports it did not process the docket.
        /// </summary>
        public static async Task<bool> PrintDocket(SdhPosTabModel pPostab, int pInvoiceID = -1)
        {


            SdhTerminalModel _terminalModel = await SdhTerminal.Load(pPostab.OpenTerminalID);
            if (_terminalModel == null || _terminalModel.PosTerminalID <= 0)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ZAPPER, "Zapper docket not printed for PosTab " + pPostab.PosTabID + ": terminal '" + pPostab.OpenTerminalID + "' not found.");
                return false;
            }
            int resID = -1;

            string roomName = String.Empty;
            // Room details are filled in only for terminals that do not exclude the reservation
            // system.
            if (!_terminalModel.ExcludeResSystem)
            {
                // With linked rooms, the first room's reservation supplies the room name.
                // Otherwise an external reservation is shown as text, e.g. "Reservation #812", and
                // ReservationID stays -1.
                if (!SdlCache.ListIsNullOrEmpty(pPostab.Rooms))
                    resID = pPostab.Rooms[0];
                else if (pPostab.ExternalReservationID > 0)
                    roomName = string.Format("Reservation #{0}", pPostab.ExternalReservationID);

                if (resID > 0)
                    roomName = await SdhReservation.GetRoomName(resID);
            }

            // Falls back to the venue's interface user when the tab's user is not in the cached
            // user list.
            int _userID = SdlCache.Users.Exists(U => U.UserID == pPostab.UserID) ? pPostab.UserID : SdlCache.ActiveVenue.InterfaceUserID;
            DocketModel model = new DocketModel()
            {
                PosTabID = pPostab.PosTabID,
                POSTerminalID = _terminalModel.PosTerminalID,
                UserID = _userID,
                SupervisorID = -1,
                ShowDeletedTables = false,
                InvoiceID = pInvoiceID,
                ReservationID = resID,
                RoomName = roomName,
                AccountName = String.Empty,
                PrintRaw = _terminalModel.PrintRaw,
                InvoiceFooter = _terminalModel.FooterInvoice ?? string.Empty
            };


            bool processed;
            if (Methods.IsHosted() || Methods.IsHostedByClient())
                processed = await BelraBex.Point_Of_Sale.Controllers.Slip_Controllers.SlipDocketController.Process(model, false);
            else
                processed = await BelraBex.Point_Of_Sale.Controllers.Slip_Controllers.StandalonePrintingController.ProcessStandaloneDockets(model);
            return processed;

        }

        /// <summary>
        /// Returns whether the POS tab is fully covered by the transactions recorded against it - i.e. the Zapper payment(s)
        /// just saved mean the guest owes nothing more on this tab, so closing it (issuing a final invoice) is appropriate.
        /// </summary>
        private static async Task<bool> isTabSettled(int pPosTabID)
        {
            decimal tabBalance = await GetTabBalanceFromDatabase(pPosTabID);
            // Truncation is toward zero, so any balance under one cent either way counts as
            // settled. Example: 0.004 gives 0.4, truncated to 0, so the tab is settled; -0.009 is
            // also settled; 0.01 gives 1 and is not.
            return Math.Truncate(tabBalance * 100) / 100 == 0;
        }

        /// <summary>
        /// Closes a POS tab paid in full via Zapper on the interface user's behalf, issuing an invoice when the tab may be invoiced.
        /// </summary>
        /// <param name="pPosTabID">The POS tab to close.</param>
        /// <returns>The ID of the invoice issued for the tab, or -1 when the tab was not closed or the invoice needs ESD attention.</returns>
        private static async Task<int> closeTableWithInvoice(int pPosTabID)
        {
            // The tab is reloaded from the database rather than reusing the caller's copy, so a
            // tab already closed elsewhere is left untouched.
            SdhPosTabModel posTable = await SdhPosTab.Load(pPosTabID);
            if (!posTable.Saved || posTable.Closed)
                return -1;

            int activeUserID = SdlCache.ActiveVenue.InterfaceUserID;
            // When invoicing is not allowed, the tab is still closed, but CloseTable is told not
            // to invoice.
            bool mayInvoiceTable = await canCloseWithInvoice(posTable);
            if (!mayInvoiceTable)
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ZAPPER, "Zapper payment closing PosTab " + pPosTabID + " without a POS invoice (room/reservation charges belong on the folio).");

            // Closing is done as the venue's interface user, not as the tab's own user.
            TableSaveStruct closeResult = await TablesController.CloseTable(posTable, activeUserID, "Closed by Zapper payment", string.Empty, mayInvoiceTable);
            if (!closeResult.Saved)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ZAPPER, "Zapper payment settled PosTab " + posTable.PosTabID + " but the table could not be closed: " + closeResult.Message);
                return -1;
            }

            // Any ESD error, authentication-code request or empty invoice makes this return -1, so
            // the docket is printed without an invoice ID.
            if (!string.IsNullOrEmpty(closeResult.ESDErrorMessage) || closeResult.ESDRequireAuthenticationCode || closeResult.ESDHasNoLineItems)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ZAPPER, "Zapper payment closed PosTab " + posTable.PosTabID + " but invoice " + closeResult.InvoiceID + " needs ESD attention on Lordalia Web: " + closeResult.ESDErrorMessage);
                return -1;
            }

            return closeResult.InvoiceID;
        }

        /// <summary>
        /// Returns whether the tab may be closed with a POS invoice: not when it is linked to a room and the venue enforces
        /// in-house table posting, otherwise as the tables controller decides.
        /// </summary>
        private static async Task<bool> canCloseWithInvoice(SdhPosTabModel pPosTable)
        {
            // Room-linked tabs are never invoiced at the POS when the venue enforces in-house
            // table posting.
            if (!BelraBex.SdlCache.ListIsNullOrEmpty(pPosTable.Rooms) && BelraBex.SdlCache.ActiveVenue.EnforceInHouseTablePosting)
                return false;

            return await BelraBex.Point_Of_Sale.Controllers.TablesController.MayCloseTable(pPosTable.PosTabID);
        }
        /// <summary>
        /// Turns one Zapper voucher into an invoice-type transaction by overwriting fields on the
        /// model it is given and saving it. Returns whether the save succeeded. The caller's object
        /// keeps these changes.
        /// </summary>
        private static async Task<bool> addZapperVoucher(SdhTransactionModel pTran,decimal pAmount)
        {

            
            
            pTran.TransactionType = TransactionTypes.INVOICE;
            pTran.Comments = "Zapper Voucher";
            // Clears the IDs copied from the payment so that the voucher is saved as its own
            // record instead of reusing the payment's identifiers.
            pTran.TransactionID = -1;

            pTran.LevyID = pTran.PaymentTypeID = pTran.ProductID = -1;
            pTran.ExpenseTypeID = 5;
            pTran.AmountInclLevies = 0;

            // A voucher of 20.00 is stored as -20.00, matching the sign used for the payment.
            pTran.Amount = -1 * pAmount;

            pTran.Quantity = 1;
            pTran.DateEffective = Methods.GetCurrentDate();
            pTran.Tip_UserID = pTran.UserID;
            pTran.IsPOSPrinted = true;
          
           
            bool islongstay = false;
            string vatlable;
            // Only the first entry of the expense type's tax list is applied, and only when it is
            // active; any later entries are skipped.
            List<TaxInfo> _taxInfos = SdhTaxes.GetExpenseTaxInfos(pTran.ExpenseTypeID);
            if (_taxInfos != null)
            {
                for (int i = 0; i < _taxInfos.Count; i++)
                {
                    if (i == 0)
                    {

                        if (_taxInfos[0].mIsActive == true)
                        {
                            pTran.Tax1ID = _taxInfos[0].mTaxID;
                            vatlable = pTran.TaxLabel;
                            // CalculateTax returns the tax amount for the voucher amount, updates
                            // the label through vatlable and reports whether long-stay rules
                            // applied.
                            pTran.Tax1 = SdhTaxes.CalculateTax(out islongstay, pTran.Amount, _taxInfos[0].mTaxID, pTran.ProductID, Methods.GetCurrentDate().Date, ref vatlable, pTran.Quantity, false, pTran.RateNameID);
                            pTran.TaxLabel = vatlable;
                            pTran.Tax1Perc = _taxInfos[0].mPercentage;
                            pTran.IsLongStay = islongstay;
                        }


                    }
                }
            }



            // Saved with the account, reservation, user and cash-sale flag copied over from the
            // payment transaction.
            pTran = await SdhTransaction.SaveNew(pTran, pTran.AccountID, pTran.ReservationID, pTran.ProductID, pTran.PaymentTypeID, pTran.IsCashSale, pTran.UserID);

           

          
                return pTran.Saved;
        }


        /// <summary>
        /// Builds POS references only: one for the given tab when pPosTabID is above 0, otherwise
        /// one per open tab. Returns an empty list when there are no tabs or the lookup throws.
        /// </summary>
        private static async Task<List<ZapperReference>> getZapperReferences(int pPosTabID)
        {
            List<ZapperReference> references = new List<ZapperReference>();
            try
            {
                List<int> posTabIDs;

                if (pPosTabID > 0)
                    posTabIDs = new List<int>() { pPosTabID };
                else
                    posTabIDs = await BelraBex.SdhPosTab.GetOpenPostabIDs();

                if (!SdlCache.ListIsNullOrEmpty<int>(posTabIDs))
                {
                    foreach (int id in posTabIDs)
                        references.Add(new ZapperReference() { ID = id, ReferenceType = ReferenceType.POS });

                    return references;
                }
                

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ZAPPER, "", ex);
            }

           


            return references;
        }



        /// <summary>
        /// Sums amounts of transactions on the tab that are not cancelled and not posted to a
        /// reservation or account, which gives what the tab still owes. Returns 0 for a tab ID of 0
        /// or below, when no row is read, or after a logged read error.
        /// </summary>
        public static async Task<decimal> GetTabBalanceFromDatabase(int pTag)
        {
            decimal tabBalance = 0;

            try
            {

                if (pTag > 0)
                {
                    string sqlStatament = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE PosTabID=" + pTag + " AND Cancel_TransactionID IS NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL";
                    // The reader and handler are disposed by the using blocks, even when the query
                    // throws.
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sqlStatament);
                        using (DbDataReader sqlDTA = await DB.ExecuteReader(true))
                        {

                            if (await sqlDTA.ReadAsync())
                                tabBalance = await DB.SQLGetDecimal(sqlDTA, 0);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.DB_READS, "", ex);
                // An error also yields 0, which isTabSettled treats as a settled tab.
                tabBalance = 0;
            }

            return tabBalance;
        }

        /// <summary>
        /// Deletes the Zapper invoice whose external reference matches the payment, using a Bearer
        /// token made from the venue key without hyphens. The response is not checked.
        /// </summary>
        private static void closeBasket(Payment pPayment,long pSiteID)
        {


            List<WebRequests.ExtraHeader> extraHeaders = new List<WebRequests.ExtraHeader>();
            WebRequests.ExtraHeader h = new WebRequests.ExtraHeader();
            h.Name = "Authorization";
            h.Value = "Bearer " + SdlCache.ActiveVenue.ZapperKey.ToString().Replace("-", "");
            extraHeaders.Add(h);

            

            string closeUrl = string.Format(ZapperConfiguration.ApiUrl + @"/business/api/v1/merchants/{0}/sites/{1}/invoices?externalReference={2}", SdlCache.ActiveVenue.ZapperMerchantID, pSiteID,pPayment.invoiceExternalReference);
            WebRequests.DoWebRequest(new WebRequests.RequestStruct { AuthorizeHeader = false, ContentType = "application/json", Method = "DELETE", LogType = LordaliaLogType.ZAPPER, ExtraHeaders = extraHeaders, URL = closeUrl }, true);

        }


        /// <summary>
        /// Fetches the site's payments for one external reference and maps each JSON object to a
        /// Payment. Only a response starting with "[" is parsed; any other response gives an empty
        /// list, and so does any exception.
        /// </summary>
        private static List<Payment> getPaymentsByReference(string reference, long pSiteID)
        {


            string Zapper_IP = SdlCache.ActiveVenue.ZapperIP;
            
            if (SdlCache.ActiveVenue.ZapperPort > 0)
                Zapper_IP += SdlCache.ActiveVenue.ZapperPort;
            List<Payment> payments = new List<Payment>();
            // A single struct is reused for every row. Each Add stores a copy, and Vouchers gets a
            // new list for each row.
            Payment payment = new Payment() { PaymentStatus = string.Empty };

            try
            {

                List<WebRequests.ExtraHeader> extraHeaders = new List<WebRequests.ExtraHeader>();
                WebRequests.ExtraHeader h = new WebRequests.ExtraHeader();
                h.Name = "x-api-key";
                // The GET request sends the venue key, with hyphens removed, in an x-api-key
                // header; closeBasket uses a Bearer header instead.
                h.Value = SdlCache.ActiveVenue.ZapperKey.ToString().Replace("-", "");
                extraHeaders.Add(h);

                string json = WebRequests.DoWebRequest(new WebRequests.RequestStruct { AuthorizeHeader = false, Accept = "application/json", Method = "GET", LogType = LordaliaLogType.ZAPPER, URL = string.Format(ZapperConfiguration.ApiUrl + @"/business/api/v1/merchants/{0}/sites/{1}/payments?externalReference={2}", SdlCache.ActiveVenue.ZapperMerchantID,pSiteID, reference), ExtraHeaders = extraHeaders }, true);
                if (json != null && !string.IsNullOrEmpty(json.ToString()) && json.ToString().StartsWith("["))
                {
                    JArray localTransactions = JArray.Parse(json.ToString());
                    foreach (JToken token in localTransactions)
                    {

                        JObject o = (JObject)token;
                        payment.siteReference = o["siteReference"] == null ? string.Empty : o["siteReference"].ToString();
                        payment.ZapperID = o["paymentReference"] == null ? string.Empty : o["paymentReference"].ToString();
                        payment.MerchantOrderID = (o["invoiceReference"] == null ? string.Empty : o["invoiceReference"].ToString());
                        payment.invoiceExternalReference = (o["invoiceExternalReference"] == null ? string.Empty : o["invoiceExternalReference"].ToString());
                        payment.PaymentDate = o["paymentUTCDate"] != null ? DateTime.Parse(o["paymentUTCDate"].ToString()) : System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                        
                        // Zapper amounts are in cents and are parsed with the "en" culture.
                        // Example: tenderedAmount 12550 becomes 125.50.
                        payment.PaidAmount = o["tenderedAmount"] == null ? 0 : Convert.ToDecimal(o["tenderedAmount"], CultureInfo.GetCultureInfo("en")) / 100;

                        payment.Vouchers = new List<Voucher>();
                        if (o["vouchers"] != null)
                        {
                            foreach (JToken voucherToken in (JArray)o["vouchers"])
                            {
                                JObject vo = (JObject)voucherToken;
                                Voucher voucher = new Voucher();
                                voucher.Amount = vo["amount"] == null ? 0 : Convert.ToDecimal(vo["amount"], CultureInfo.GetCultureInfo("en")) / 100;
                                
                                // An absent merchantLiable counts as false.
                                voucher.MerchantLiable = vo["merchantLiable"] != null && Convert.ToBoolean(vo["merchantLiable"]);
                                payment.Vouchers.Add(voucher);
                            }
                        }

                        if (o["customer"] != null)
                        {
                            JObject cu = (JObject)o["customer"];
                            payment.customer = new Customer();
                            payment.customer.FirstName = cu["firstName"] == null ? string.Empty : cu["firstName"].ToString();
                            payment.customer.LastName = cu["lastName"] == null ? string.Empty : cu["lastName"].ToString();



                        }

                        // Tip amounts are also divided by 100; GetZapperPayments adds this tip to
                        // the payment amount and then books it as a gratuity.
                        payment.InvoicedAmount = o["invoicedAmount"] == null ? 0 : Convert.ToDecimal(o["invoicedAmount"], CultureInfo.GetCultureInfo("en")) / 100;
                        payment.TipAmount = o["tipAmount"] == null ? 0 : Convert.ToDecimal(o["tipAmount"], CultureInfo.GetCultureInfo("en")) / 100;
                        payment.CurrencyIso = o["currencyISOCode"] == null ? string.Empty : o["currencyISOCode"].ToString();
                        payment.PaymentStatus = o["status"] == null ? string.Empty : o["status"].ToString();
                        payments.Add(payment);
                    }


                }



            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ZAPPER, "", ex);
                return new List<Payment>();

            }


            return payments;


        }
 

        

        /// <summary>
        /// Calls the Zapper library's Uninitialize to shut down its setup.
        /// </summary>
        public static void StopListener()
        {
            Zapper.Setup.Uninitialize();
        }

        /// <summary>
        /// Lists every Zapper Currency enum value for a combo box: Text is the enum name and ID is
        /// its numeric value.
        /// </summary>
        public static List<ComboStruct> getZapperCurrencies()
        {

			Currency[] currency = (Currency[])Enum.GetValues(typeof(Currency)).Cast<Currency>();
            List<ComboStruct> zapCurrencies = new List<ComboStruct>();

            for (int i = 0; i < currency.Length; i++)
            {
                zapCurrencies.Add(new ComboStruct() { Text = currency[i].ToString(), ID = (int)currency[i] });

            }
            return zapCurrencies;
        }

    }
}
