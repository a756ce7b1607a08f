/*
 * Merges duplicate guest contacts into one and lists guest contacts for the cleanup, merge and
 * delete screens. MergeContactInfo loads the main contact and fills each of its empty fields from
 * the other listed contacts, in list order. It then saves the main contact, and only after a
 * successful save does it call Tables.UpdateContactIDsAfterMerge. The three list methods build SQL
 * against the shared contacts table name from GarletorCache, read the rows through a
 * DatabaseHandler reader, and map each one to a row model with Selected set to false. Both Load
 * overloads forward a WHERE clause to doLoad, with an optional caller-supplied database and
 * transaction.
 */
#region Using

using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

using System.Threading.Tasks;

#endregion

namespace BelraBex
{
  public partial class SdlContact
  {
    /// <summary>
    /// Fill-only-if-empty merge. A field on the main contact is replaced only while it is still
    /// unset, so the first listed contact with a value wins and later contacts cannot overwrite it.
    /// Example: the main contact has CountryID 0 and pContactIDs is [5, 7], where contact 5 has
    /// CountryID 3 and contact 7 has 9. The merged CountryID is 3. The method returns the Saved
    /// flag of the saved model.
    /// </summary>
    public static async Task<bool> MergeContactInfo(List<int> pContactIDs, int pMainContactID, int pActiveUserID)
    {
      int tContactID = -1;
      // Loaded once and then changed in place across all iterations, so values copied from one
      // contact count as filled for every later contact.
      SdlContactModel tNewContact = await SdlContact.Load(pMainContactID);

      foreach (int tContID in pContactIDs)
      {
        tContactID = tContID;
        // Non-positive IDs and the main contact's own ID are skipped, so putting the main ID in
        // the list does not make it a donor. A repeated ID loads that contact again, but its
        // fields were already offered on the first pass.
        if (tContactID > 0 && tContactID != pMainContactID)
        {
          SdlContactModel tOldContactDetailsStruct = await SdlContact.Load(tContactID);

          // Numeric IDs of zero or less count as unset. If the donor's value is also zero or less,
          // the field stays unset and a later contact can still fill it.
          if (tNewContact.AccountID <= 0)
            tNewContact.AccountID = tOldContactDetailsStruct.AccountID;
          if (tNewContact.CountryID <= 0)
            tNewContact.CountryID = tOldContactDetailsStruct.CountryID;
          if (tNewContact.EthnicityID <= 0)
            tNewContact.EthnicityID = tOldContactDetailsStruct.EthnicityID;
          if (tNewContact.ImageID <= 0)
            tNewContact.ImageID = tOldContactDetailsStruct.ImageID;
          if (tNewContact.LanguageID <= 0)
            tNewContact.LanguageID = tOldContactDetailsStruct.LanguageID;
          if (tNewContact.SecondLanguageID <= 0)
            tNewContact.SecondLanguageID = tOldContactDetailsStruct.SecondLanguageID;
          if (tNewContact.MarketCategoryID <= 0)
            tNewContact.MarketCategoryID = tOldContactDetailsStruct.MarketCategoryID;
          if (tNewContact.ReligionID <= 0)
            tNewContact.ReligionID = tOldContactDetailsStruct.ReligionID;
          if (tNewContact.StatusID <= 0)
            tNewContact.StatusID = tOldContactDetailsStruct.StatusID;

          if (tNewContact.BankID <= 0)
            tNewContact.BankID = tOldContactDetailsStruct.BankID;
          if (tNewContact.CCardID <= 0)
            tNewContact.CCardID = tOldContactDetailsStruct.CCardID;

          // A string counts as empty when it is null or only whitespace. The donor's value is
          // copied as it is, even if it is blank, and a blank copy can still be filled by a later
          // contact.
          if (tNewContact.CarRegistration1 == null || tNewContact.CarRegistration1.Trim() == "")
            tNewContact.CarRegistration1 = tOldContactDetailsStruct.CarRegistration1;
          if (tNewContact.CarRegistration2 == null || tNewContact.CarRegistration2.Trim() == "")
            tNewContact.CarRegistration2 = tOldContactDetailsStruct.CarRegistration2;
          if (tNewContact.Comment == null || tNewContact.Comment.Trim() == "")
            tNewContact.Comment = tOldContactDetailsStruct.Comment;
          if (tNewContact.CompanyName == null || tNewContact.CompanyName.Trim() == "")
            tNewContact.CompanyName = tOldContactDetailsStruct.CompanyName;
          if (tNewContact.Firstname == null || tNewContact.Firstname.Trim() == "")
            tNewContact.Firstname = tOldContactDetailsStruct.Firstname;
          if (tNewContact.IDNo == null || tNewContact.IDNo.Trim() == "")
            tNewContact.IDNo = tOldContactDetailsStruct.IDNo;
          if (tNewContact.Lastname == null || tNewContact.Lastname.Trim() == "")
            tNewContact.Lastname = tOldContactDetailsStruct.Lastname;
          if (tNewContact.Nickname == null || tNewContact.Nickname.Trim() == "")
            tNewContact.Nickname = tOldContactDetailsStruct.Nickname;
          if (tNewContact.PassportNo == null || tNewContact.PassportNo.Trim() == "")
            tNewContact.PassportNo = tOldContactDetailsStruct.PassportNo;
          if (tNewContact.StatusComment == null || tNewContact.StatusComment.Trim() == "")
            tNewContact.StatusComment = tOldContactDetailsStruct.StatusComment;
          if (tNewContact.TelNumberCell == null || tNewContact.TelNumberCell.Trim() == "")
            tNewContact.TelNumberCell = tOldContactDetailsStruct.TelNumberCell;
          if (tNewContact.FaxNumberHome == null || tNewContact.FaxNumberHome.Trim() == "")
            tNewContact.FaxNumberHome = tOldContactDetailsStruct.FaxNumberHome;
          if (tNewContact.TelNumberHome == null || tNewContact.TelNumberHome.Trim() == "")
            tNewContact.TelNumberHome = tOldContactDetailsStruct.TelNumberHome;
          if (tNewContact.FaxNumberWork == null || tNewContact.FaxNumberWork.Trim() == "")
            tNewContact.FaxNumberWork = tOldContactDetailsStruct.FaxNumberWork;
          if (tNewContact.TelNumberWork == null || tNewContact.TelNumberWork.Trim() == "")
            tNewContact.TelNumberWork = tOldContactDetailsStruct.TelNumberWork;

          // Each address part is checked on its own, so a merged address can mix parts from
          // different contacts. For example, the city can come from contact 5 and the code from
          // contact 7 when the main contact lacked both.
          if (tNewContact.AddressHomeAddress == null || tNewContact.AddressHomeAddress.Trim() == "")
            tNewContact.AddressHomeAddress = tOldContactDetailsStruct.AddressHomeAddress;
          if (tNewContact.AddressHomeCity == null || tNewContact.AddressHomeCity.Trim() == "")
            tNewContact.AddressHomeCity = tOldContactDetailsStruct.AddressHomeCity;
          // The country IDs inside the address blocks are numeric, so they use the zero-or-less
          // test rather than the blank-string test used by the other address parts.
          if (tNewContact.AddressHomeCntryID <= 0)
            tNewContact.AddressHomeCntryID = tOldContactDetailsStruct.AddressHomeCntryID;
          if (tNewContact.AddressHomeCode == null || tNewContact.AddressHomeCode.Trim() == "")
            tNewContact.AddressHomeCode = tOldContactDetailsStruct.AddressHomeCode;
          if (tNewContact.AddressHomeProv == null || tNewContact.AddressHomeProv.Trim() == "")
            tNewContact.AddressHomeProv = tOldContactDetailsStruct.AddressHomeProv;
          if (tNewContact.AddressPostalAddress == null || tNewContact.AddressPostalAddress.Trim() == "")
            tNewContact.AddressPostalAddress = tOldContactDetailsStruct.AddressPostalAddress;
          if (tNewContact.AddressPostalCity == null || tNewContact.AddressPostalCity.Trim() == "")
            tNewContact.AddressPostalCity = tOldContactDetailsStruct.AddressPostalCity;
          if (tNewContact.AddressPostalCntryID <= 0)
            tNewContact.AddressPostalCntryID = tOldContactDetailsStruct.AddressPostalCntryID;
          if (tNewContact.AddressPostalCode == null || tNewContact.AddressPostalCode.Trim() == "")
            tNewContact.AddressPostalCode = tOldContactDetailsStruct.AddressPostalCode;
          if (tNewContact.AddressPostalProv == null || tNewContact.AddressPostalProv.Trim() == "")
            tNewContact.AddressPostalProv = tOldContactDetailsStruct.AddressPostalProv;
          if (tNewContact.AddressWorkAddress == null || tNewContact.AddressWorkAddress.Trim() == "")
            tNewContact.AddressWorkAddress = tOldContactDetailsStruct.AddressWorkAddress;
          if (tNewContact.AddressWorkCity == null || tNewContact.AddressWorkCity.Trim() == "")
            tNewContact.AddressWorkCity = tOldContactDetailsStruct.AddressWorkCity;
          if (tNewContact.AddressWorkCntryID <= 0)
            tNewContact.AddressWorkCntryID = tOldContactDetailsStruct.AddressWorkCntryID;
          if (tNewContact.AddressWorkCode == null || tNewContact.AddressWorkCode.Trim() == "")
            tNewContact.AddressWorkCode = tOldContactDetailsStruct.AddressWorkCode;
          if (tNewContact.AddressWorkProv == null || tNewContact.AddressWorkProv.Trim() == "")
            tNewContact.AddressWorkProv = tOldContactDetailsStruct.AddressWorkProv;

          if (tNewContact.EmailAddress == null || tNewContact.EmailAddress.Trim() == "")
            tNewContact.EmailAddress = tOldContactDetailsStruct.EmailAddress;
          if (tNewContact.ChannelEmailAddress == null || tNewContact.ChannelEmailAddress.Trim() == "")
            tNewContact.ChannelEmailAddress = tOldContactDetailsStruct.ChannelEmailAddress;
        }
      }
      // Copy all needed info to Main contact
      tNewContact = await SdlContact.Save(tNewContact, pActiveUserID);
      // Contact references are updated only when the save succeeds. If the save fails, nothing is
      // repointed and the method returns false.
      if (tNewContact.Saved)
      {
        // Receives the original list unchanged, including any skipped IDs and the main ID itself.
        await Tables.UpdateContactIDsAfterMerge(pContactIDs, pMainContactID);
      }
      return tNewContact.Saved;
    }

    /// <summary>
    /// Returns guest contacts for cleanup, leaving out the 'Out of Service' last name and the
    /// out-of-service logged-in user contact, sorted by last name, first name and then ID. The
    /// company name comes from the cached account list, not from the database.
    /// </summary>
    public static async Task<List<CleanableContacts>> GetCleanableContacts()
    {
      List<CleanableContacts> contacts = new List<CleanableContacts>();
      // WITH (NOLOCK) reads without shared locks, so rows still being written by other
      // transactions can appear in the result.
      string tSQL = "SELECT ContactID,Firstname,Lastname,AccountID FROM " +
                              GarletorCache.GetSharedTableName("SdContacts") +
                              " WITH (NOLOCK)  WHERE ContactTypeID=" +
                              ((int)ContactTypeENUM.GUEST).ToString() +
                              " AND Lastname != 'Out of Service' AND ContactID != " +
                              ((int)ContactIDENUM.OUTOFSERVICE_LOGGED_IN_USER).ToString() +
                              " ORDER BY Lastname,Firstname,ContactID";
      using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
      {
        DB.CreateCommand(tSQL);
        using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
        {
          while (await SQLdta.ReadAsync())
          {
            CleanableContacts contact = new CleanableContacts();
            int tID = await DB.SQLGetId(SQLdta, 0);
            contact.ContactID = tID;
            contact.Firstname = await DB.SQLGetString(SQLdta, 1);
            contact.Lastname = await DB.SQLGetString(SQLdta, 2);
            int tAccId = await DB.SQLGetId(SQLdta, 3);
            contact.AccountID = tAccId;
            int tAccountID = tAccId;
            string tAccountName = "";
            // An AccountID of zero or less, or one not found in GarletorCache.Accounts, leaves the
            // company name empty. The cache scan is linear and stops at the first match.
            if (tAccountID > 0)
            {
              foreach (AccountsStruct tAccDetail in GarletorCache.Accounts)
              {
                if (tAccDetail.mAccountID == tAccountID)
                {
                  tAccountName = tAccDetail.mName;
                  break;
                }
              }
            }

            // Trimmed here, so a name with padding in the cache appears without it.
            contact.CompanyName = tAccountName.Trim();
            contact.Selected = false;
            contacts.Add(contact);
          }
        }
      }

      return contacts;
    }

    /// <summary>
    /// Returns guest contacts as merge candidates, with the same filters and ordering as the
    /// cleanup list, plus ID number, home phone and a combined home address.
    /// </summary>
    public static async Task<List<MergableContacts>> GetMergableContacts()
    {
      List<MergableContacts> contacts = new List<MergableContacts>();
      string tSQL = "SELECT C.ContactID,C.Firstname,C.Lastname,C.IDNo,C.TelNumberHome,C.AddressHomeProv,C.AddressHomeCode,C.AddressHomeAddress FROM " +
                              GarletorCache.GetSharedTableName("SdContacts") +
                              " C WITH (NOLOCK) " +
                              "WHERE ContactTypeID=" +
                              ((int)ContactTypeENUM.GUEST).ToString() +
                              " AND C.Lastname != 'Out of Service' AND C.ContactID != " +
                              ((int)ContactIDENUM.OUTOFSERVICE_LOGGED_IN_USER).ToString() +
                              " ORDER BY C.Lastname,C.Firstname,C.ContactID";
      using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
      {
        DB.CreateCommand(tSQL);
        using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
        {
          // Tracks the previous row's ContactID, so that a row repeating the ID of the row just
          // before it is dropped. Only adjacent repeats are caught, which depends on the ORDER BY
          // ending in ContactID.
          int lastID = -1;
          while (await SQLdta.ReadAsync())
          {
            MergableContacts contact = new MergableContacts();
            int tID = await DB.SQLGetId(SQLdta, 0);
            if (lastID != tID)
            {
              lastID = tID;
              contact.ContactID = tID;
              contact.Firstname = await DB.SQLGetString(SQLdta, 1);
              contact.Lastname = await DB.SQLGetString(SQLdta, 2);
              contact.IDNumber = await DB.SQLGetString(SQLdta, 3);
              contact.TelNumber = await DB.SQLGetString(SQLdta, 4);
              // Home province, code and address are joined with no separator and in that order.
              // For example, "ProvA", "1234" and "1 Main Rd" give "ProvA12341 Main Rd".
              contact.Address = await DB.SQLGetString(SQLdta, 5) + await DB.SQLGetString(SQLdta, 6) + await DB.SQLGetString(SQLdta, 7);
              contact.Selected = false;
              contacts.Add(contact);
            }
          }
        }
      }

      return contacts;
    }

    /// <summary>
    /// Returns guest contacts that are safe to remove in the query's terms: no AccountID, no
    /// SdReservations row with their ContactID, and not the ContactID of any account. The same name
    /// and ID exclusions apply as in the other lists. Results use the MergableContacts shape.
    /// </summary>
    public static async Task<List<MergableContacts>> GetDeletableContacts()
    {
      List<MergableContacts> contacts = new List<MergableContacts>();
      // Every column is qualified with the shared contacts table name so that the correlated NOT
      // EXISTS subqueries compare against the outer row. SdReservations is named directly, while
      // SdContacts and SdAccounts go through GetSharedTableName.
      string tSQL = "SELECT " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID," + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname," + GarletorCache.GetSharedTableName("SdContacts") +
                              ".Lastname," + GarletorCache.GetSharedTableName("SdContacts") + ".IDNo," + GarletorCache.GetSharedTableName("SdContacts") + ".TelNumberHome," + GarletorCache.GetSharedTableName("SdContacts") +
                              ".AddressHomeProv," + GarletorCache.GetSharedTableName("SdContacts") + ".AddressHomeCode," + GarletorCache.GetSharedTableName("SdContacts") + ".AddressHomeAddress FROM " +
                              GarletorCache.GetSharedTableName("SdContacts") +
                              " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".AccountID IS NULL AND NOT EXISTS(SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE ContactID=" + GarletorCache.GetSharedTableName("SdContacts") +
                              ".ContactID) AND NOT EXISTS(SELECT ContactID FROM  " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE ContactID=" + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID) AND ContactTypeID=" +
                              ((int)ContactTypeENUM.GUEST).ToString() + " AND " +
                              GarletorCache.GetSharedTableName("SdContacts") + ".Lastname != 'Out of Service' AND " +
                              GarletorCache.GetSharedTableName("SdContacts") + ".ContactID != " +
                              ((int)ContactIDENUM.OUTOFSERVICE_LOGGED_IN_USER).ToString() + " ORDER BY " +
                              GarletorCache.GetSharedTableName("SdContacts") +
                              ".Lastname," + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname," + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID";
      using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
      {
        DB.CreateCommand(tSQL);
        using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
        {
          // The same adjacent-duplicate skip as in GetMergableContacts, relying on the trailing
          // ContactID sort.
          int lastID = -1;
          while (await SQLdta.ReadAsync())
          {
            MergableContacts contact = new MergableContacts();
            int tID = await DB.SQLGetId(SQLdta, 0);
            if (lastID != tID)
            {
              lastID = tID;
              contact.ContactID = tID;
              contact.Firstname = await DB.SQLGetString(SQLdta, 1);
              contact.Lastname = await DB.SQLGetString(SQLdta, 2);
              contact.IDNumber = await DB.SQLGetString(SQLdta, 3);
              contact.TelNumber = await DB.SQLGetString(SQLdta, 4);
              contact.Address = await DB.SQLGetString(SQLdta, 5) + await DB.SQLGetString(SQLdta, 6) + await DB.SQLGetString(SQLdta, 7);
              contact.Selected = false;
              contacts.Add(contact);
            }
          }
        }
      }

      return contacts;
    }
      
    /// <summary>
    /// Builds "WHERE ContactID=&lt;id&gt;" for doLoad. DB and pDBTran default to null and are
    /// passed through, so a caller already inside a transaction can load on the same connection.
    /// </summary>
    public static async Task<SdlContactModel> Load(int pContID, DatabaseHandlers.DatabaseInterface.IDatabase DB = null,
                                     System.Data.Common.DbTransaction pDBTran = null)
    {
      return await doLoad("WHERE ContactID=" + pContID.ToString(), DB, pDBTran);
    }

    /// <summary>
    /// Passes pWhere unchanged to doLoad, so it must be a complete clause that starts with WHERE,
    /// in the same form the ID overload builds.
    /// </summary>
    public static async Task<SdlContactModel> Load(string pWhere, DatabaseHandlers.DatabaseInterface.IDatabase DB = null,
                                     System.Data.Common.DbTransaction pDBTran = null)
    {
        return await doLoad(pWhere, DB, pDBTran);
    }
  }
}
