/*
 * Backs a guest-facing online service for one contact on one reservation: it builds an account
 * view, records remarks and check-out requests, posts payments, notes invoice choices and texts
 * the venue. LoadClientAccount gates access through allowed, then gathers venue, room, contact,
 * display transactions (getGOATransactions over getDisplayTrans) and the balance, blocking on
 * async calls through .Result. SaveServiceMessage, CheckOut and SaveInvoiceOption all go through
 * SaveRemarks, which inserts a GuestOnlineComments row and prepends a marked note to the
 * reservation's Remarks in one transaction. Only SaveServiceMessage then calls notifyVenue to send
 * an SMS.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web;
using System.Net.Http.Headers;

using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using AutoMapper;
using System.ComponentModel;

namespace BelraBex
{
  /// <summary>
  /// Holds no fields. Every method reads shared state from SdlCache and static data helpers.
  /// </summary>
  public class GuestOnlineAccountDirect
  {
    /// <summary>
    /// Returns false when access is refused or anything throws, with exceptions logged. account is
    /// never null afterwards but may be only partly filled when false is returned.
    /// </summary>
    public bool LoadClientAccount(int pResID, int pContactID, out OnlineClientAccount account)
    {
      account = new OnlineClientAccount();
      try
      {
        // .Result blocks, and a failed task surfaces as an AggregateException that the catch below
        // handles.
        SdhReservationModel res = SdhReservation.Load(pResID).Result;
        if (!allowed(res, pContactID)) return false;

        SdlVenueInfoModel venue = SdlCache.ActiveVenueFromDB;
        SdhProductModel product = SdhProduct.GetProduct(res.ProductID);
        SdlContactModel contact = SdlContact.Load(pContactID).Result;

        account.VenueID = venue.VenueID;
        account.VenueName = venue.Name;
        account.CurrencySymbol = venue.CurrencySymbol;

        account.Client = new OnlineClientInfo()
        {
          ContactID = contact.ContactID,
          Title = getContactTitle(contact.TitleID),
          Name = contact.Firstname + " " + contact.Lastname,
          Email = contact.EmailAddress,
        };

        account.Reservation = new OnlineReservationInfo()
        {
          ReservationID = res.ReservationID,
          DateArrival = res.DateArrival,
          DateDeparture = res.DateDeparture,
          Nights = (res.DateDeparture - res.DateArrival).Days,
          RoomCode = product.Name,
          RoomDescription = product.Description,
          Adults = (int)res.Adults,
          Children = res.Child1 + res.Child2 + res.Child3,
          IsCheckedOut = res.IsTentative || res.ReservationStatusID == 4 || res.ReservationStatusID == 3
        };
        account.Transactions = new List<OnlineAccountTransaction>();

        // Replaces the empty list set just above.
        account.Transactions = getGOATransactions(contact.ContactID, res).Result;

        account.AccountBalance = SdhTransaction.CalcReservationContactAccountBalance(pResID, pContactID, -1, true);
      }
      catch (Exception ex)
      {
        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "", ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Grants access only to a reservation that has contacts, a ReservationStatusID other than 3,
    /// the given contact among its contacts, and an active product. A null product would throw
    /// here, and LoadClientAccount catches that as a failure.
    /// </summary>
    private bool allowed(SdhReservationModel pRes, int pContactID)
    {
      if (pRes == null || pRes.Contacts == null || pRes.Contacts.Count <= 0) return false;      
      if (pRes.ReservationStatusID == 3) return false;
      if (pRes.Contacts.Count(c => c.ContactID == pContactID) <= 0) return false;

      SdhProductModel product = SdhProduct.GetProduct(pRes.ProductID);
      if (!product.IsActive) return false;
      return true;
    }

    /// <summary>
    /// Falls back to "Mr" when the active title list is empty. An unknown title ID yields the first
    /// listed title's name.
    /// </summary>
    private string getContactTitle(int pTitleID)
    {
      if (SdlCache.LuLookupTitlesActive.List.Count <= 0) return "Mr";

      foreach (SdlLookupElement item in SdlCache.LuLookupTitlesActive.List)
      {
        if (item.ID == pTitleID) return item.name;
      }
      return SdlCache.LuLookupTitlesActive.List.First().name;
    }

    /// <summary>
    /// Copies each display row into the online transaction shape, truncating quantity to int
    /// through the cast.
    /// </summary>
    private async Task<List<OnlineAccountTransaction>> getGOATransactions(int pContactID, SdhReservationModel pRes)
    {
      List<Infrastructure.Common.Structs.sTransDispInfo> displayTrans = await getDisplayTrans(pRes, pContactID);

      List<OnlineAccountTransaction> onlineTransactions = new List<OnlineAccountTransaction>();
      foreach (sTransDispInfo transaction in displayTrans)
      {
        onlineTransactions.Add(new OnlineAccountTransaction()
        {
          ProductID = transaction.mProductID,
          LevyID = transaction.mLevyID,
          PaymentTypeID = transaction.mPaymentTypeID,
          ExpenseTypeID = transaction.mExpenseTypeID,
          Quantity = (int)transaction.mQuantity,
          Amount = transaction.mAmount,
          Description = transaction.mDescription
        });
      }
      return onlineTransactions;
    }

    /// <summary>
    /// Loads the reservation's transactions, including the whole group when GroupReservationFolio
    /// is above 0. It keeps the contact's uncancelled rows with AccountID -1, lays them out for the
    /// guest view, then filters the layout's rows again on account, reservation and contact.
    /// </summary>
    private async Task<List<sTransDispInfo>> getDisplayTrans(SdhReservationModel pRes, int pContactID)
    {
      List<sTransDispInfo> packedTransactions = new List<sTransDispInfo>();
      if (pRes == null || pRes.Contacts.Count <= 0) return packedTransactions;

      List<SdhTransactionModel> transactions = await SdhTransaction.GetResGroupTrans(pRes.ReservationID, (pRes.GroupReservationFolio > 0), false);
      if (transactions == null || transactions.Count <= 0) return packedTransactions;

      // Relvant transactions for guests reservation and account only
      transactions = transactions.Where(T => (T.ContactID == pContactID && !T.IsCancelled && T.AccountID == -1)).ToList();
      if (transactions != null)
      {
        SdhTransactionLayout transactionLayout = new SdhTransactionLayout(TransactionViewConsts.SubView, pRes, transactions,
                                              HTMLDocType.Guest, true, false, false);
        if (transactionLayout != null && transactionLayout.Transactions != null && transactionLayout.Transactions.Count > 0)
        {
          foreach (sTransDispInfo transaction in transactionLayout.Transactions)
          {
            if (transaction.mAccountID == -1 && pRes.ReservationID == transaction.mReservationID && pContactID == transaction.mContactID)
            {
              packedTransactions.Add(transaction);
            }
          }
        }
      }      
      return packedTransactions;
    }

    /// <summary>
    /// Returns false only when the trimmed remark is empty. Otherwise it returns true even if
    /// neither write succeeded, because failures are only logged.
    /// </summary>
    private async Task<bool> SaveRemarks(int pResID, int pContactID, string pRemarks, bool pSetTentative)
    {
      string comments = pRemarks.Trim();
      if (String.IsNullOrEmpty(comments)) return false;
      bool inserted = false;
      bool updated = false;

      // On check-out with no open tabs found, the reservation's status is set to 4. If open tabs
      // exist, it is marked tentative instead.
      bool reservationCheck = pSetTentative && !(await reservationHasInHouseTables(pResID));
      // The comment ID is taken from the sequence before the transaction opens.
      int guestOnlineCommentID = await SdlSequence.GetNextValue("GuestOnlineComments");

      using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
      {
        DbTransaction dbTran = await DB.BeginTransaction();
        try
        {
          // Each write has its own catch that logs and swallows, so a failed insert does not stop
          // the remark update and Commit still runs. The outer catch mainly sees commit errors.
          try
          {
            string query = "INSERT INTO GuestOnlineComments (CommentID,IsActive, DateCreated, ContactID, ReservationID, Comments) VALUES ( " +
                            guestOnlineCommentID.ToString() + "," + DatabaseHandler.SQLBoolean(true) + ", @CurrentDate," +
                            pContactID.ToString() + "," +
                            pResID.ToString() + "," +
                            DBUtils.SQLString(comments, true) + ")";

            DB.CreateCommand(query, dbTran);
            DB.AddParameter("@CurrentDate", System.Data.DbType.DateTime, Methods.GetCurrentDate(), System.Data.ParameterDirection.Input);

            inserted = await DB.ExecuteNonQuery() > 0;
          }
          catch (Exception ex)
          {
            Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "", ex);
          }

          try
          {
            // Wraps the text as "** GOS dd/MM/yyyy HH:mm: text **", using the venue's current date
            // from Methods.
            comments = "** GOS " + Infrastructure.Common.Utilities.Methods.GetCurrentDate().ToString("dd/MM/yyyy HH:mm") + ": " + comments + " **";

            string statusUpdateSQL = reservationCheck ? " ,ReservationStatusID=4" : " ,IsTentative=" + DatabaseHandler.SQLBoolean(pSetTentative);

            string query = "UPDATE SdReservations SET ";
            // The new note goes first, followed by CR LF and the old remarks. ISNULL turns a null
            // Remarks into empty text so the concatenation does not yield NULL.
            query += " Remarks=" + DBUtils.SQLString(comments, true) + "+ CHAR(13)+CHAR(10) + ISNULL(Remarks,'')";

            query += statusUpdateSQL +
                     " WHERE ReservationID=" + pResID.ToString();
            DB.CreateCommand(query, dbTran);
            updated = await DB.ExecuteNonQuery() > 0;
          }
          catch (Exception ex)
          {
            Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "", ex);
          }
          dbTran.Commit();
        }
        catch
        {
          if (dbTran != null && dbTran.Connection != null)
          {
            dbTran.Rollback();
          }
        }
        finally
        {
          if (dbTran != null)
            dbTran.Dispose();
        }
      }

      if (!inserted)
      {
        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "Could not Save remarks to GuestOnlineComments");
      }
      if (!updated)
      {
        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "Could not Save remarks to Reservation");
      }
      return true;
    }

    public async Task<bool> SaveServiceMessage(int pResID, int pContactID, string pRemarks)
    {
      bool saved = await SaveRemarks(pResID, pContactID, pRemarks, false);
      // The venue is texted only when the remark was accepted, meaning it was not blank.
      if (saved) await notifyVenue(pResID, pContactID, pRemarks);
      return saved;
    }

    public async Task<bool> CheckOut(int pResID, int pContactID)
    {
      return await SaveRemarks(pResID, pContactID, "Guest has chosen to check out!", true);
    }

    /// <summary>
    /// A missing reservation ID counts as having tables, so a check-out in that case marks the
    /// reservation tentative. It returns true as soon as one contact with an account has an
    /// unclosed row in SdPosTabs.
    /// </summary>
    private async Task<bool> reservationHasInHouseTables(int pResID)
    {
      if (pResID <= 0) return true;
      SdhReservationModel res = await SdhReservation.Load(pResID);
      if (res != null && res.Contacts != null && res.Contacts.Count > 0)
      {
        foreach (SdlContactModel contact in res.Contacts)
        {
          if (contact.HaveAccount)
          {
            if (await DBUtils.Exists("SdPosTabs", "WHERE Closed=" + DatabaseHandler.SQLBoolean(false) + " AND ContactID=" + res.ContactID))
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Exits silently when the SMS webservice is disabled or no venue cell number is set. A missing
    /// InterfaceUserID is logged before exiting. The message lists the folio, the guest's name,
    /// cell and email when present, and the trimmed request.
    /// </summary>
    private async Task notifyVenue(int pResID, int pContactID, string pRemarks)
    {
      SdlVenueInfoModel venue = SdlCache.ActiveVenueFromDB;
      if (!venue.AllowSMSWebservice) return;

      string guestName = String.Empty;
      string venueGOSMsgCellNo = venue.GOSMsgCellNo;

      int interfaceUserID = venue.InterfaceUserID;

      if (interfaceUserID <= 0)
      {
        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, "Could not Notify Venue of ServiceMessage: The InterfaceUserID is not Set");
        return;
      }
      if (String.IsNullOrEmpty(venueGOSMsgCellNo)) return;

      SdlContactModel contact = await SdlContact.Load(pContactID);
      guestName = (contact == null) ? "Unknown" : contact.Firstname + " " + contact.Lastname;

      Infrastructure.Common.Models.SMSModel messageData = new Infrastructure.Common.Models.SMSModel();
      messageData.customerIDField = "Lordalia CRM";
      messageData.senderNameField = "Lordalia - Guest Online Service";
      messageData.senderEMailField = "notifications@sender.example";
      messageData.passwordField = "<SMS_PASSWORD>";
      messageData.senderIDField = "";
      messageData.sMSCIDField = "";

      messageData.appNameField = "Lordalia CRM";
      messageData.appVersionField = "1.0";
      messageData.appBuildField = "199";

      messageData.typeField = 0;
      messageData.dataHeaderField = "";
      messageData.dataEncodingField = "A";
      messageData.dataClassField = "1";
      messageData.tTLField = 6;
      messageData.dataField = "Folio: " + pResID.ToString() +
                              "\nGuest: " + guestName +
                              ((contact == null || String.IsNullOrEmpty(contact.TelNumberCell)) ? "" : "\nCell:" + contact.TelNumberCell) +
                              ((contact == null || String.IsNullOrEmpty(contact.EmailAddress)) ? "" : "\nEmail:" + contact.EmailAddress) +
                              "\nRequest: " + pRemarks.Trim();

      // A zero TimeSpan is added as the send-date offset.
      messageData.toSendDateField.Add(new TimeSpan(0));

      List<Infrastructure.Common.Models.SMSModel.RecipientModel> recepients = new List<Infrastructure.Common.Models.SMSModel.RecipientModel>();
      recepients.Add(new Infrastructure.Common.Models.SMSModel.RecipientModel
      {
        nameField = venue.Name,
        mobileField = System.Text.RegularExpressions.Regex.Replace(venueGOSMsgCellNo, @"\s+", ""),
        seq_NoField = 1
      });

      messageData.recipientField = recepients;
      bool sent = await GuestOnlineAccount.SendSMS(messageData, interfaceUserID, venue.Name, venueGOSMsgCellNo);
      if (sent)
      {
        // An activity entry is written only after a successful send, attributed to the venue's
        // interface user.
        await SdlActivityLog.AddActivity("Guest Online Service - Automatic SMS Message containing Guest Request Sent to " +
                                venueGOSMsgCellNo + ", Guest: " + guestName, ActivityCategory.Reservation, pResID, interfaceUserID);
      }
    }

    /// <summary>
    /// Rejects non-positive IDs, a non-positive amount or an empty reference. The payment is posted
    /// to the guest's own folio, AccountID -1, which matches the filter getDisplayTrans uses when
    /// showing transactions.
    /// </summary>
    public async Task<bool> SavePayment(int pResID, int pContactID, OnlinePaymentData pPaymentData)
    {
      if (pResID <= 0 || pContactID <= 0) return false;
      if (pPaymentData.Amount <= 0 || String.IsNullOrEmpty(pPaymentData.Reference)) return false;

      SdlVenueInfoModel venue = SdlCache.ActiveVenueFromDB;

      SdhTransactionModel transaction = new SdhTransactionModel(SdlCache.ActiveVenue.VenueID, TransactionTypes.Payment);
      transaction.PaymentTypeID = 12;
      transaction.Comments = SdlPaymentType.GetPaymentTypeDescription(12);
      transaction.CreditCardReference = pPaymentData.Reference;
      // Stored negative whatever the input sign, so 150 becomes -150.
      transaction.Amount = -Math.Abs(pPaymentData.Amount);
      transaction.ContactID = pContactID;
      transaction.ReservationID = pResID;
      transaction.DateEffective = Methods.GetCurrentDate();
      transaction.BankDate = transaction.DateEffective;
      transaction.VenueID = venue.VenueID;
      transaction.AccountID = -1;
      transaction.ProductID = -1;
      transaction.IsCashSale = false;

      SdhTransactionModel trans = await SdhTransaction.SaveNewTransaction(transaction, transaction.AccountID, transaction.ReservationID, transaction.ProductID, transaction.PaymentTypeID, transaction.IsCashSale, venue.InterfaceUserID);
      if (trans.TransactionID <= 0)
      {
        string msg = String.Format("Could not save GOS Payment: (ResID:{0},ContactID:{1},Amount:{2},Ref:{3})", pResID, pContactID, pPaymentData.Amount, pPaymentData.Reference);
        Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, msg);
      }
      // Success means SaveNewTransaction returned a transaction with a positive ID.
      return trans.TransactionID > 0;
    }

    /// <summary>
    /// An empty email records a print request and otherwise an email request, both as reservation
    /// remarks. The result of SaveRemarks is ignored, so any valid ID pair returns true.
    /// </summary>
    public async Task<bool> SaveInvoiceOption(int pResID, int pContactID, string pEmailAddress)
    {
      if (pResID <= 0 || pContactID <= 0) return false;

      string guestName = await SdlContact.GetContactDisplayNames(new List<int> { pContactID });

      if (String.IsNullOrEmpty(pEmailAddress))
      {
        string remarksPrint = "PRINT FINAL INVOICE FOR GUEST - " + guestName;
        await SaveRemarks(pResID, pContactID, remarksPrint, false);        
      }
      else
      {
        string remarksEmail = "EMAIL FINAL INVOICE TO GUEST - " + guestName + " (" + pEmailAddress + ")";
        await SaveRemarks(pResID, pContactID, remarksEmail, false);        
      }

      return true;
    }

    /// <summary>
    /// Writes two log entries: a header with the time, component name, IDs and message, then the
    /// object as indented JSON. A null object serializes to the text "null".
    /// </summary>
    public static void WriteDebugLog(int pResID, int pContactID, string pComponentName, string pMessage, object pObject)
    {
      string topMsg = String.Format("{0}\n{1} ResID:{2} ContID:{3}\n{4}", Methods.GetCurrentDate(), pComponentName, pResID, pContactID, pMessage);
      Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, topMsg);
      string Msg = JsonConvert.SerializeObject(pObject, Formatting.Indented);
      Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.GuestOnline, Msg ?? "");
    }
  }
}
