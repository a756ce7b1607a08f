/*
 * Loads one contact record for the active venue into a SdlContactModel, using a SQL filter that
 * the caller supplies. doLoad builds one SELECT over the shared contacts table name. Correlated
 * subqueries in it add the linked account name, a count of active reservations that are not
 * no-shows, and the home and postal country names. It then copies each column onto the model by
 * ordinal, putting empty strings, defaults or venue fallbacks in place of NULLs. A row that is
 * found is marked Saved and then passed to checkContactInfo on the same database handle and
 * transaction.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Data.SqlTypes;
using System.Data.Common;

using Logging;
using Infrastructure.Common.Enums;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class SdlContact
    {
        /// <summary>
        /// Returns either a filled model or the freshly built one. When pWhere is empty, or no row
        /// matches, the model comes back exactly as constructed: VenueID is set from the active
        /// venue and Saved is not set here. The DB and pDBTran parameters let a caller run the load
        /// inside its own connection and transaction.
        /// </summary>
        private static async Task<SdlContactModel> doLoad(string pWhere, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            SdlContactModel contact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);

            // An empty filter returns before any table names are resolved or any database handle
            // is created, so nothing needs to be disposed on this path.
            if (string.IsNullOrEmpty(pWhere))
            {
                return contact;
            }

            // Decides ownership of the handle. Only a handle created in this method is disposed in
            // the finally block. A handle passed in by the caller stays open for the caller's
            // later commands.
            bool doDispose = DB == null;

            // Both names come from SdlCache rather than being literal. They must be the same
            // strings that appear in the correlated subqueries and the FROM clause, so that the
            // column references such as ContactViewAlias + ".AccountID" point to the outer row.
            string ContactViewAlias = SdlCache.GetSharedTableName("SdContacts");
            string AccountViewAlias = SdlCache.GetSharedTableName("SdAccounts");

            try
            {

                // Every later read uses a fixed ordinal, so the order of this column list is part
                // of the contract. Adding, removing or reordering a column shifts every index
                // after it. The reads assume SdlCache.GetFieldName(",ImageID") yields exactly one
                // column, at ordinal 29. WITH (NOLOCK) reads without taking shared locks. pWhere
                // is appended verbatim after the table hint, so it must carry its own WHERE
                // keyword and any ordering.
                string sqlcommand = "SELECT ContactID,ContactTypeID,CountryID,MarketCategoryID,CCardID,BankID,TitleID,Birthdate,Lastname,Firstname,Nickname,IDNo,PassportNo,CarRegistration1,CarRegistration2,Comment,ContactFlag,IsMale,RedFlag,VenueID,IsActive,DateCreated,AccountID,RelationshipTypeID,ReligionID,EthnicityID,AnniversaryDate,StatusID,StatusComment"
                + SdlCache.GetFieldName(",ImageID")
                + ",Second_LanguageID,LanguageID,(SELECT Name FROM " + AccountViewAlias + " WITH (NOLOCK) WHERE " + AccountViewAlias + ".AccountID = " + ContactViewAlias + ".AccountID AND " + ContactViewAlias + ".AccountID IS NOT NULL) AS CompanyName "
                + ",WebGUIDno,TelNumberCell,TelNumberHome,TelNumberWork,FaxNumberHome,FaxNumberWork"
                + ",AddressHomeAddress,AddressHomeProv,AddressHomeCode,AddressHomeCity,AddressHomeCntryID"
                + ",AddressPostalAddress,AddressPostalProv,AddressPostalCode,AddressPostalCity,AddressPostalCntryID"
                + ",AddressWorkAddress,AddressWorkProv,AddressWorkCode,AddressWorkCity,AddressWorkCntryID"
                + ",ContactText1ID,ContactText2ID,IsCRSContact"
                + ",CCardTypeID,CCardNumber,CCardHolderName,CCardCVVCode,CCardExpMonth,CCardExpYear"
                + ",BankAccountTypeID,BankName,BankBranchName,BankBranchCode,BankAccountHolder,BankAccountNumber,BankSwiftCode"
                + ",EmailAddress,BlockFromPOS,CRSContactID"
                + ",(SELECT COUNT(*)"
                + " FROM SxReservationContacts WITH (NOLOCK)"
                + " WHERE SxReservationContacts.ContactID =" + ContactViewAlias + ".ContactID"
                + " AND SxReservationContacts.ReservationID IN"
                + " (SELECT ReservationID FROM SdReservations WITH (NOLOCK)"
                + " WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + ")) AS ReservationsCount"
                + ",(SELECT Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID=" + ContactViewAlias + ".AddressHomeCntryID AND " + ContactViewAlias + ".AddressHomeCntryID IS NOT NULL)"
                + ",(SELECT Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID=" + ContactViewAlias + ".AddressPostalCntryID AND " + ContactViewAlias + ".AddressPostalCntryID\t IS NOT NULL)"
                + ",ResidentialStatus"
                + ",PersonalAuth"
                + ",GPSLatitude"
                + ",GPSLongitude"
                + ",GuestConsent"
                + ",BuyerLPONumber"
                + ",BuyerTPIN"
                + ",BuyerRegName"
                + ",BuyerTaxAccName"
                + ",BuyerAddress"
                + ",ChannelEmailAddress"
                + ",BuyerType"
                + ",BuyerTPINSource"
                + ",BuyerInvoiceType"
                + ",BuyerProjectName"
                + ",BuyerCertificateNumber"
                + " FROM " + ContactViewAlias + " WITH (NOLOCK) " + pWhere;

                // The handle is created only after the command text is built. Any exception from
                // this point on still reaches the finally block, which disposes it.
                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler("");
                }

                DB.CreateCommand(sqlcommand, pDBTran);

                // Only the first row is read. If pWhere matches several contacts, the rest are
                // ignored, so callers should filter by a unique key when they need a specific
                // record.
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        contact.ContactID = await DB.SQLGetId(SQLdta, 0);
                        contact.ContactTypeID = await DB.SQLGetId(SQLdta, 1);
                        // The type object is looked up from the ID just read. For that reason
                        // ContactTypeID must be assigned before this line.
                        contact.ContactType = SdlContactType.GetContactType(contact.ContactTypeID);
                        contact.CountryID = await DB.SQLGetId(SQLdta, 2);
                        contact.MarketCategoryID = await DB.SQLGetId(SQLdta, 3);
                        contact.CCardID = await DB.SQLGetId(SQLdta, 4);
                        contact.BankID = await DB.SQLGetId(SQLdta, 5);
                        contact.TitleID = await DB.SQLGetId(SQLdta, 6);
                        // A NULL birthdate is not kept as null. Birthdate is set to
                        // SqlDateTime.MinValue, and BirthDateKnown records whether a real value
                        // existed. Consumers should test the flag rather than the date.
                        contact.BirthDateKnown = !(await SQLdta.IsDBNullAsync(7));
                        contact.Birthdate = contact.BirthDateKnown ? (SQLdta.GetDateTime(7)) : (DateTime?)SqlDateTime.MinValue.Value;
                        contact.Lastname = (await SQLdta.IsDBNullAsync(8)) == true ? "" : SQLdta.GetString(8);
                        contact.Firstname = (await SQLdta.IsDBNullAsync(9)) == true ? "" : SQLdta.GetString(9);
                        contact.Nickname = (await SQLdta.IsDBNullAsync(10)) == true ? "" : SQLdta.GetString(10);
                        contact.IDNo = (await SQLdta.IsDBNullAsync(11)) == true ? "" : SQLdta.GetString(11);
                        contact.PassportNo = (await SQLdta.IsDBNullAsync(12)) == true ? "" : SQLdta.GetString(12);
                        contact.CarRegistration1 = (await SQLdta.IsDBNullAsync(13)) == true ? "" : SQLdta.GetString(13);
                        contact.CarRegistration2 = (await SQLdta.IsDBNullAsync(14)) == true ? "" : SQLdta.GetString(14);
                        contact.Comment = (await SQLdta.IsDBNullAsync(15)) == true ? "" : SQLdta.GetString(15);
                        // A NULL flag becomes 0.
                        contact.ContactFlag = (await SQLdta.IsDBNullAsync(16)) == true ? (byte)0 : SQLdta.GetByte(16);
                        // IsMale, RedFlag, IsActive and DateCreated are read with no NULL check,
                        // so these columns are expected to be non-null. A NULL here throws and
                        // ends up in the catch block.
                        contact.IsMale = SQLdta.GetBoolean(17);
                        contact.RedFlag = SQLdta.GetBoolean(18);
                        contact.VenueID = await DB.SQLGetId(SQLdta, 19);
                        contact.IsActive = SQLdta.GetBoolean(20);
                        contact.DateCreated = SQLdta.GetDateTime(21);
                        contact.AccountID = await DB.SQLGetId(SQLdta, 22);
                        contact.RelationshipTypeID = await DB.SQLGetId(SQLdta, 23);
                        contact.ReligionID = await DB.SQLGetId(SQLdta, 24);
                        contact.EthnicityID = await DB.SQLGetId(SQLdta, 25);
                        contact.AnniversaryKnown = !(await SQLdta.IsDBNullAsync(26));
                        // Same convention as the birthdate: AnniversaryKnown carries presence, and
                        // the date falls back to SqlDateTime.MinValue.
                        contact.Anniversary = contact.AnniversaryKnown ? (SQLdta.GetDateTime(26)) : (DateTime?)SqlDateTime.MinValue.Value;
                        contact.StatusID = await DB.SQLGetId(SQLdta, 27);
                        contact.StatusComment = (await SQLdta.IsDBNullAsync(28)) == true ? "" : SQLdta.GetString(28);
                        contact.ImageID = await DB.SQLGetId(SQLdta, 29);
                        contact.SecondLanguageID = await DB.SQLGetId(SQLdta, 30);
                        contact.LanguageID = await DB.SQLGetId(SQLdta, 31);
                        // CompanyName comes from the account subquery. It is NULL, and so becomes
                        // an empty string, when the contact has no AccountID or no matching
                        // account row.
                        contact.CompanyName = (await SQLdta.IsDBNullAsync(32)) == true ? "" : SQLdta.GetString(32);
                        // A missing web identifier maps to Guid.Empty rather than null.
                        contact.WebGUID = (await SQLdta.IsDBNullAsync(33)) == true ? Guid.Empty : SQLdta.GetGuid(33);
                        contact.TelNumberCell = (await SQLdta.IsDBNullAsync(34)) == true ? "" : SQLdta.GetString(34);
                        contact.TelNumberHome = (await SQLdta.IsDBNullAsync(35)) == true ? "" : SQLdta.GetString(35);
                        contact.TelNumberWork = (await SQLdta.IsDBNullAsync(36)) == true ? "" : SQLdta.GetString(36);
                        contact.FaxNumberHome = (await SQLdta.IsDBNullAsync(37)) == true ? "" : SQLdta.GetString(37);
                        contact.FaxNumberWork = (await SQLdta.IsDBNullAsync(38)) == true ? "" : SQLdta.GetString(38);
                        contact.AddressHomeAddress = (await SQLdta.IsDBNullAsync(39)) == true ? "" : SQLdta.GetString(39);
                        contact.AddressHomeProv = (await SQLdta.IsDBNullAsync(40)) == true ? "" : SQLdta.GetString(40);
                        contact.AddressHomeCode = (await SQLdta.IsDBNullAsync(41)) == true ? "" : SQLdta.GetString(41);
                        contact.AddressHomeCity = (await SQLdta.IsDBNullAsync(42)) == true ? "" : SQLdta.GetString(42);
                        // A NULL country ID falls back to the venue's DefaultCountryID when that
                        // is positive, otherwise to 223. For example, with DefaultCountryID 5 a
                        // NULL column gives 5, and with DefaultCountryID 0 it gives 223. The
                        // postal and work country columns use the same rule.
                        contact.AddressHomeCntryID = (await SQLdta.IsDBNullAsync(43)) == true ? (SdlCache.ActiveVenue.DefaultCountryID > 0 ? SdlCache.ActiveVenue.DefaultCountryID : 223) : SQLdta.GetInt32(43);
                        contact.AddressPostalAddress = (await SQLdta.IsDBNullAsync(44)) == true ? "" : SQLdta.GetString(44);
                        contact.AddressPostalProv = (await SQLdta.IsDBNullAsync(45)) == true ? "" : SQLdta.GetString(45);
                        contact.AddressPostalCode = (await SQLdta.IsDBNullAsync(46)) == true ? "" : SQLdta.GetString(46);
                        contact.AddressPostalCity = (await SQLdta.IsDBNullAsync(47)) == true ? "" : SQLdta.GetString(47);
                        contact.AddressPostalCntryID = (await SQLdta.IsDBNullAsync(48)) == true ? (SdlCache.ActiveVenue.DefaultCountryID > 0 ? SdlCache.ActiveVenue.DefaultCountryID : 223) : SQLdta.GetInt32(48);
                        contact.AddressWorkAddress = (await SQLdta.IsDBNullAsync(49)) == true ? "" : SQLdta.GetString(49);
                        contact.AddressWorkProv = (await SQLdta.IsDBNullAsync(50)) == true ? "" : SQLdta.GetString(50);
                        contact.AddressWorkCode = (await SQLdta.IsDBNullAsync(51)) == true ? "" : SQLdta.GetString(51);
                        contact.AddressWorkCity = (await SQLdta.IsDBNullAsync(52)) == true ? "" : SQLdta.GetString(52);
                        contact.AddressWorkCntryID = (await SQLdta.IsDBNullAsync(53)) == true ? (SdlCache.ActiveVenue.DefaultCountryID > 0 ? SdlCache.ActiveVenue.DefaultCountryID : 223) : SQLdta.GetInt32(53);
                        contact.ContactText1ID = await DB.SQLGetId(SQLdta, 54);
                        contact.ContactText2ID = await DB.SQLGetId(SQLdta, 55);
                        // A NULL flag reads as false, because the && skips GetBoolean when the
                        // value is NULL.
                        contact.IsCRSContact = (await SQLdta.IsDBNullAsync(56) == false) && SQLdta.GetBoolean(56);
                        contact.CCardTypeID = await DB.SQLGetId(SQLdta, 57);

                        // Unlike the text columns above, NULL card fields are not replaced with
                        // "". They keep whatever default the model gives them.
                        if (await SQLdta.IsDBNullAsync(58) == false) { contact.CCardNumber = SQLdta.GetString(58); }
                        if (await SQLdta.IsDBNullAsync(59) == false) { contact.CCardHolderName = SQLdta.GetString(59); }
                        if (await SQLdta.IsDBNullAsync(60) == false) { contact.CCardCVVCode = SQLdta.GetString(60); }
                        if (await SQLdta.IsDBNullAsync(61) == false) { contact.CCardExpMonth = SQLdta.GetByte(61); }
                        if (await SQLdta.IsDBNullAsync(62) == false) { contact.CCardExpYear = SQLdta.GetInt16(62); }

                        contact.BankAccountTypeID = await DB.SQLGetId(SQLdta, 63);
                        // These columns go through DB.SQLGetString instead of the inline
                        // IsDBNullAsync pattern. The NULL handling is whatever that helper
                        // provides.
                        contact.BankName = await DB.SQLGetString(SQLdta, 64);
                        contact.BankBranchName = await DB.SQLGetString(SQLdta, 65);
                        contact.BankBranchCode = await DB.SQLGetString(SQLdta, 66);
                        contact.BankAccountHolder = await DB.SQLGetString(SQLdta, 67);
                        contact.BankAccountNumber = await DB.SQLGetString(SQLdta, 68);
                        contact.BankSwiftCode = await DB.SQLGetString(SQLdta, 69);
                        contact.EmailAddress = await DB.SQLGetString(SQLdta, 70);
                        contact.BlockFromPOS = SQLdta.GetBoolean(71);
                        contact.CRSContactID = await DB.SQLGetId(SQLdta, 72);
                        // Ordinal 73 is the ReservationsCount subquery. It counts reservation
                        // links for this contact where the reservation is active and NoShow is
                        // false.
                        contact.ContactReservationCount = await DB.SQLGetId(SQLdta, 73);
                        // Ordinals 74 and 75 are the unnamed country-name subqueries for the home
                        // and postal country IDs. The work country has no name column in the
                        // select.
                        contact.AddressHomeCntry = await DB.SQLGetString(SQLdta, 74);
                        contact.AddressPostalCntry = await DB.SQLGetString(SQLdta, 75);
                        // ResidentialStatus is the only tri-state field here. NULL stays null, so
                        // callers can tell "not recorded" from false.
                        contact.ResidentialStatus = (await SQLdta.IsDBNullAsync(76) == false) ? (bool?)SQLdta.GetBoolean(76) : (bool?)null;
                        contact.PersonalAuth = (await SQLdta.IsDBNullAsync(77) == false) && await DB.SQLGetBoolean(SQLdta, 77);
                        // The GPS columns are passed as raw values through SQLdta[...] to
                        // DBUtils.SQLGetDouble, rather than through the typed getters.
                        contact.GPSLatitude = DBUtils.SQLGetDouble(SQLdta[78]);
                        contact.GPSLongitude = DBUtils.SQLGetDouble(SQLdta[79]);
                        // GuestConsent is also read without a NULL check, so the column is
                        // expected to be non-null.
                        contact.GuestConsent = SQLdta.GetBoolean(80);
                        contact.BuyerLPONumber = (await SQLdta.IsDBNullAsync(81)) == true ? "" : SQLdta.GetString(81);
                        contact.BuyerTPIN = (await SQLdta.IsDBNullAsync(82)) == true ? "" : SQLdta.GetString(82);
                        contact.BuyerRegName = (await SQLdta.IsDBNullAsync(83)) == true ? "" : SQLdta.GetString(83);
                        contact.BuyerTaxAccName = (await SQLdta.IsDBNullAsync(84)) == true ? "" : SQLdta.GetString(84);
                        contact.BuyerAddress = (await SQLdta.IsDBNullAsync(85)) == true ? "" : SQLdta.GetString(85);
                        contact.ChannelEmailAddress = (await SQLdta.IsDBNullAsync(86)) == true ? "" : SQLdta.GetString(86);
                        contact.BuyerType = await DB.SQLGetId(SQLdta, 87);
                        contact.BuyerTPINSource = await DB.SQLGetId(SQLdta, 88);
                        contact.BuyerInvoiceType = await DB.SQLGetId(SQLdta, 89);
                        contact.BuyerProjectName = (await SQLdta.IsDBNullAsync(90)) == true ? "" : SQLdta.GetString(90);
                        contact.BuyerCertificateNumber = (await SQLdta.IsDBNullAsync(91)) == true ? "" : SQLdta.GetString(91);

                        // An ImageID of 0, whether from a NULL or a stored zero as mapped by
                        // SQLGetId, is normalised to -1. Code that tests for "no image" should
                        // therefore compare with -1.
                        if (contact.ImageID == 0)
                        {
                            contact.ImageID = -1;
                        }

                        // Saved is set only after every field has been read. A failure partway
                        // through throws before the model is marked as loaded.
                        contact.Saved = true;
                    }
                }

                // checkContactInfo runs only for a contact that was actually found. It uses the
                // same handle and transaction, so it sees the same transactional view. It is
                // inside the try block, so its failures are logged and wrapped as well.
                if (contact.Saved)
                {
                    contact = await checkContactInfo(contact, DB, pDBTran);
                }
            }
            catch (Exception ex)
            {
                // Every failure, from building the command, reading or checkContactInfo, is logged
                // against the active venue before it is rethrown. pWhere cannot be null here
                // because the empty check has already returned.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
                // The original exception is kept as the inner exception. The message includes the
                // filter text, which shows which lookup failed.
                throw new Exception("SdlContact : Error in Contacts table, could not load Contact (" + pWhere.ToString() + ")'s details...", ex);
            }
            finally
            {
                if (doDispose)
                {
                    // Runs on success and on failure, but only for a handle this method created.
                    // The null-conditional call covers an exception thrown before
                    // GetDatabaseHandler assigned DB.
                    DB?.Dispose();
                }
            }

            return contact;
        }
    }
}
