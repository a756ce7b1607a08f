/*
 * Loads contact rows from the shared contacts table into SdlContactModel objects, checks one
 * contact's red-flag state, and validates a model against the active venue's required-field
 * settings. LoadAll builds one SELECT that includes correlated subqueries. It runs the query on
 * either a caller-supplied database handler or one it creates, maps each row by column position,
 * and passes every model through checkContactInfo before returning the list. IsRedFlag reads a
 * single column for one contact ID on its own handler. EnforcedFieldCheck does not touch the
 * database and reports the first required field that is missing. Table names come from
 * SdlCache.GetSharedTableName, and the requirement flags come from SdlCache.ActiveVenue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    public partial class SdlContact
    {
        /// <summary>
        /// pWhere is appended verbatim after the FROM clause, so it must be a complete clause that
        /// includes its own WHERE keyword. When DB is supplied, the query runs on that handler and
        /// inside pDBTran, and the caller keeps ownership of the handler. When DB is null, the
        /// method opens and disposes its own handler.
        /// </summary>
        public static async Task<List<SdlContactModel>> LoadAll(string pWhere, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            var contacts = new List<SdlContactModel>();
            // An empty or null filter returns an empty list without opening a connection, so a
            // missing filter never loads the whole table.
            if (string.IsNullOrEmpty(pWhere))
            {
                return contacts;
            }

            // This is captured before DB is possibly replaced, so the finally block disposes only
            // a handler this method created itself.
            var doDispose = (DB == null);

            var sdcontacts = SdlCache.GetSharedTableName("SdContacts");
            var acc = SdlCache.GetSharedTableName("SdAccounts");

            try
            {
                // Every field below is read by ordinal, so the column order in this string is the
                // mapping. The ImageID text from SdlCache.GetFieldName must add exactly one column
                // for ordinals 29 onward to line up. NOLOCK reads without shared locks and can see
                // uncommitted rows. The ReservationsCount subquery counts reservation links whose
                // reservation is active and not a no-show. The two country subqueries give names
                // for the home and postal country IDs, at ordinals 74 and 75.
                string tmpSQL = "SELECT ContactID,ContactTypeID,CountryID,MarketCategoryID,CCardID,BankID,TitleID,Birthdate,Lastname,Firstname,Nickname,IDNo,PassportNo,CarRegistration1,CarRegistration2,Comment,ContactFlag,IsMale,RedFlag,VenueID,IsActive,DateCreated,AccountID,RelationshipTypeID,ReligionID,EthnicityID,AnniversaryDate,StatusID,StatusComment" +
                                SdlCache.GetFieldName(",ImageID") +
                                ",Second_LanguageID,LanguageID,(SELECT Name FROM " + acc + " WITH (NOLOCK) WHERE " + acc + ".AccountID = " + sdcontacts + ".AccountID AND " + sdcontacts + ".AccountID IS NOT NULL) AS CompanyName " +
                                ",WebGUIDno,TelNumberCell,TelNumberHome,TelNumberWork,FaxNumberHome,FaxNumberWork,AddressHomeAddress,AddressHomeProv,AddressHomeCode,AddressHomeCity,AddressHomeCntryID,AddressPostalAddress,AddressPostalProv,AddressPostalCode,AddressPostalCity,AddressPostalCntryID,AddressWorkAddress,AddressWorkProv,AddressWorkCode,AddressWorkCity,AddressWorkCntryID,ContactText1ID,ContactText2ID,IsCRSContact,CCardTypeID,CCardNumber,CCardHolderName,CCardCVVCode,CCardExpMonth,CCardExpYear,BankAccountTypeID,BankName,BankBranchName,BankBranchCode,BankAccountHolder,BankAccountNumber,BankSwiftCode,EmailAddress,BlockFromPOS,CRSContactID" +
                                ",(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID =" + sdcontacts + ".ContactID AND SxReservationContacts.ReservationID IN (SELECT ReservationID FROM SdReservations WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + ")) AS ReservationsCount" +
                                ",(SELECT Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID=" + sdcontacts + ".AddressHomeCntryID AND " + sdcontacts + ".AddressHomeCntryID IS NOT NULL)" +
                                ",(SELECT Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID=" + sdcontacts + ".AddressPostalCntryID AND " + sdcontacts + ".AddressPostalCntryID\t IS NOT NULL)" +
                                ",ResidentialStatus,PersonalAuth,GPSLatitude,GPSLongitude,GuestConsent,BuyerLPONumber,BuyerTPIN,BuyerRegName,BuyerTaxAccName,BuyerAddress,ChannelEmailAddress,BuyerType,BuyerTPINSource,BuyerInvoiceType,BuyerProjectName,BuyerCertificateNumber" +
                                " FROM " + sdcontacts + " WITH (NOLOCK) " + pWhere;

                if (doDispose)
                {
                    DB = DatabaseHandler.GetDatabaseHandler("");
                }
                // The command is bound to pDBTran, so when the caller passes a transaction, this
                // read sees that transaction's uncommitted changes.
                DB.CreateCommand(tmpSQL, pDBTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        // The model is built with the active venue's ID, and the stored VenueID
                        // column at ordinal 19 then overwrites the VenueID property.
                        var contact = new SdlContactModel(SdlCache.ActiveVenue.VenueID)
                        {
                            ContactID = await DB.SQLGetId(SQLdta, 0),
                            ContactTypeID = await DB.SQLGetId(SQLdta, 1)
                        };
                        // ContactType is resolved from the ID that was just read, so it must
                        // follow the ContactTypeID assignment in the initializer.
                        contact.ContactType = SdlContactType.GetContactType(contact.ContactTypeID);
                        contact.CountryID = await DB.SQLGetId(SQLdta, 2);
                        contact.MarketCategoryID = await DB.SQLGetId(SQLdta, 3);
                        contact.CCardID = await DB.SQLGetId(SQLdta, 4);
                        contact.BankID = await DB.SQLGetId(SQLdta, 5);
                        contact.TitleID = await DB.SQLGetId(SQLdta, 6);
                        // A NULL birth date sets BirthDateKnown to false and stores
                        // SqlDateTime.MinValue instead. Callers should test the flag rather than
                        // compare the date. The anniversary at ordinal 26 follows the same
                        // pattern.
                        contact.BirthDateKnown = !await SQLdta.IsDBNullAsync(7);
                        contact.Birthdate = !contact.BirthDateKnown ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : SQLdta.GetDateTime(7);
                        contact.Lastname = await SQLdta.IsDBNullAsync(8) ? "" : SQLdta.GetString(8);
                        contact.Firstname = await SQLdta.IsDBNullAsync(9) ? "" : SQLdta.GetString(9);
                        contact.Nickname = await SQLdta.IsDBNullAsync(10) ? "" : SQLdta.GetString(10);
                        contact.IDNo = await SQLdta.IsDBNullAsync(11) ? "" : SQLdta.GetString(11);
                        contact.PassportNo = await SQLdta.IsDBNullAsync(12) ? "" : SQLdta.GetString(12);
                        contact.CarRegistration1 = await SQLdta.IsDBNullAsync(13) ? "" : SQLdta.GetString(13);
                        contact.CarRegistration2 = await SQLdta.IsDBNullAsync(14) ? "" : SQLdta.GetString(14);
                        contact.Comment = await SQLdta.IsDBNullAsync(15) ? "" : SQLdta.GetString(15);
                        // ContactFlag falls back to 0 on NULL because it is a byte column read
                        // with GetByte.
                        contact.ContactFlag = await SQLdta.IsDBNullAsync(16) ? (byte)0 : SQLdta.GetByte(16);
                        contact.IsMale = SQLdta.GetBoolean(17);
                        contact.RedFlag = SQLdta.GetBoolean(18);
                        contact.VenueID = await DB.SQLGetId(SQLdta, 19);
                        contact.IsActive = SQLdta.GetBoolean(20);
                        contact.DateCreated = SQLdta.GetDateTime(21);
                        contact.AccountID = await DB.SQLGetId(SQLdta, 22);
                        contact.RelationshipTypeID = await DB.SQLGetId(SQLdta, 23);
                        contact.ReligionID = await DB.SQLGetId(SQLdta, 24);
                        contact.EthnicityID = await DB.SQLGetId(SQLdta, 25);
                        contact.AnniversaryKnown = !await SQLdta.IsDBNullAsync(26);
                        contact.Anniversary = !contact.AnniversaryKnown ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : SQLdta.GetDateTime(26);
                        contact.StatusID = await DB.SQLGetId(SQLdta, 27);
                        contact.StatusComment = await SQLdta.IsDBNullAsync(28) ? "" : SQLdta.GetString(28);
                        contact.ImageID = await DB.SQLGetId(SQLdta, 29);
                        contact.SecondLanguageID = await DB.SQLGetId(SQLdta, 30);
                        contact.LanguageID = await DB.SQLGetId(SQLdta, 31);
                        contact.CompanyName = await SQLdta.IsDBNullAsync(32) ? "" : SQLdta.GetString(32);
                        contact.WebGUID = await SQLdta.IsDBNullAsync(33) ? Guid.Empty : SQLdta.GetGuid(33);
                        contact.TelNumberCell = await SQLdta.IsDBNullAsync(34) ? "" : SQLdta.GetString(34);
                        contact.TelNumberHome = await SQLdta.IsDBNullAsync(35) ? "" : SQLdta.GetString(35);
                        contact.TelNumberWork = await SQLdta.IsDBNullAsync(36) ? "" : SQLdta.GetString(36);
                        contact.FaxNumberHome = await SQLdta.IsDBNullAsync(37) ? "" : SQLdta.GetString(37);
                        contact.FaxNumberWork = await SQLdta.IsDBNullAsync(38) ? "" : SQLdta.GetString(38);
                        contact.AddressHomeAddress = await SQLdta.IsDBNullAsync(39) ? "" : SQLdta.GetString(39);
                        contact.AddressHomeProv = await SQLdta.IsDBNullAsync(40) ? "" : SQLdta.GetString(40);
                        contact.AddressHomeCode = await SQLdta.IsDBNullAsync(41) ? "" : SQLdta.GetString(41);
                        contact.AddressHomeCity = await SQLdta.IsDBNullAsync(42) ? "" : SQLdta.GetString(42);
                        // A NULL country ID for the home, postal or work address becomes 223, not
                        // 0. This differs from the ID columns read through SQLGetId.
                        contact.AddressHomeCntryID = await SQLdta.IsDBNullAsync(43) ? 223 : SQLdta.GetInt32(43);
                        contact.AddressPostalAddress = await SQLdta.IsDBNullAsync(44) ? "" : SQLdta.GetString(44);
                        contact.AddressPostalProv = await SQLdta.IsDBNullAsync(45) ? "" : SQLdta.GetString(45);
                        contact.AddressPostalCode = await SQLdta.IsDBNullAsync(46) ? "" : SQLdta.GetString(46);
                        contact.AddressPostalCity = await SQLdta.IsDBNullAsync(47) ? "" : SQLdta.GetString(47);
                        contact.AddressPostalCntryID = await SQLdta.IsDBNullAsync(48) ? 223 : SQLdta.GetInt32(48);
                        contact.AddressWorkAddress = await SQLdta.IsDBNullAsync(49) ? "" : SQLdta.GetString(49);
                        contact.AddressWorkProv = await SQLdta.IsDBNullAsync(50) ? "" : SQLdta.GetString(50);
                        contact.AddressWorkCode = await SQLdta.IsDBNullAsync(51) ? "" : SQLdta.GetString(51);
                        contact.AddressWorkCity = await SQLdta.IsDBNullAsync(52) ? "" : SQLdta.GetString(52);
                        contact.AddressWorkCntryID = await SQLdta.IsDBNullAsync(53) ? 223 : SQLdta.GetInt32(53);
                        contact.ContactText1ID = await DB.SQLGetId(SQLdta, 54);
                        contact.ContactText2ID = await DB.SQLGetId(SQLdta, 55);
                        // A NULL IsCRSContact reads as false. The && short-circuits, so GetBoolean
                        // is only called on a non-null value.
                        contact.IsCRSContact = !await SQLdta.IsDBNullAsync(56) && SQLdta.GetBoolean(56);
                        contact.CCardTypeID = await DB.SQLGetId(SQLdta, 57);
                        // The card fields at ordinals 58 to 62 are only assigned when non-null. On
                        // NULL, each model property keeps the value it had after construction.
                        // Expiry month is read as a byte and expiry year as a 16-bit integer, so
                        // the column types must match.
                        if (!await SQLdta.IsDBNullAsync(58))
                        {
                            contact.CCardNumber = SQLdta.GetString(58);
                        }
                        if (!await SQLdta.IsDBNullAsync(59))
                        {
                            contact.CCardHolderName = SQLdta.GetString(59);
                        }
                        if (!await SQLdta.IsDBNullAsync(60))
                        {
                            contact.CCardCVVCode = SQLdta.GetString(60);
                        }
                        if (!await SQLdta.IsDBNullAsync(61))
                        {
                            contact.CCardExpMonth = SQLdta.GetByte(61);
                        }
                        if (!await SQLdta.IsDBNullAsync(62))
                        {
                            contact.CCardExpYear = SQLdta.GetInt16(62);
                        }
                        contact.BankAccountTypeID = await DB.SQLGetId(SQLdta, 63);
                        // From here on, several strings go through DB.SQLGetString rather than the
                        // inline IsDBNull checks used above, which keeps the handler responsible
                        // for NULL handling.
                        contact.BankName = await DB.SQLGetString(SQLdta, 64);
                        contact.BankBranchName = await DB.SQLGetString(SQLdta, 65);
                        contact.BankBranchCode = await DB.SQLGetString(SQLdta, 66);
                        contact.BankAccountHolder = await DB.SQLGetString(SQLdta, 67);
                        contact.BankAccountNumber = await DB.SQLGetString(SQLdta, 68);
                        contact.BankSwiftCode = await DB.SQLGetString(SQLdta, 69);
                        contact.EmailAddress = await DB.SQLGetString(SQLdta, 70);
                        contact.BlockFromPOS = SQLdta.GetBoolean(71);
                        contact.CRSContactID = await DB.SQLGetId(SQLdta, 72);
                        // Ordinal 73 is the ReservationsCount subquery. COUNT(*) never yields
                        // NULL, so this always carries a number, and 0 means no active,
                        // non-no-show reservations.
                        contact.ContactReservationCount = await DB.SQLGetId(SQLdta, 73);
                        // Ordinals 74 and 75 are the unnamed country-name subqueries. They are
                        // NULL when the matching country ID is NULL or has no row in SlCountries.
                        contact.AddressHomeCntry = await DB.SQLGetString(SQLdta, 74);
                        contact.AddressPostalCntry = await DB.SQLGetString(SQLdta, 75);
                        // ResidentialStatus keeps three states: NULL stays null instead of
                        // collapsing to false.
                        contact.ResidentialStatus = await SQLdta.IsDBNullAsync(76) ? (bool?)null : SQLdta.GetBoolean(76);
                        // PersonalAuth reads as false on NULL. Otherwise the value comes from the
                        // handler's SQLGetBoolean.
                        contact.PersonalAuth = !await SQLdta.IsDBNullAsync(77) && await DB.SQLGetBoolean(SQLdta, 77);
                        // The coordinates are read from the raw column object through
                        // DBUtils.SQLGetDouble, not through a typed getter.
                        contact.GPSLatitude = DBUtils.SQLGetDouble(SQLdta[78]);
                        contact.GPSLongitude = DBUtils.SQLGetDouble(SQLdta[79]);
                        contact.GuestConsent = SQLdta.GetBoolean(80);
                        contact.BuyerLPONumber = await SQLdta.IsDBNullAsync(81) ? "" : SQLdta.GetString(81);
                        contact.BuyerTPIN = await SQLdta.IsDBNullAsync(82) ? "" : SQLdta.GetString(82);
                        contact.BuyerRegName = await SQLdta.IsDBNullAsync(83) ? "" : SQLdta.GetString(83);
                        contact.BuyerTaxAccName = await SQLdta.IsDBNullAsync(84) ? "" : SQLdta.GetString(84);
                        contact.BuyerAddress = await SQLdta.IsDBNullAsync(85) ? "" : SQLdta.GetString(85);
                        contact.ChannelEmailAddress = await SQLdta.IsDBNullAsync(86) ? "" : SQLdta.GetString(86);
                        contact.BuyerType = await DB.SQLGetId(SQLdta, 87);
                        contact.BuyerTPINSource = await DB.SQLGetId(SQLdta, 88);
                        contact.BuyerInvoiceType = await DB.SQLGetId(SQLdta, 89);
                        contact.BuyerProjectName = await SQLdta.IsDBNullAsync(90) ? "" : SQLdta.GetString(90);
                        contact.BuyerCertificateNumber = await SQLdta.IsDBNullAsync(91) ? "" : SQLdta.GetString(91);

                        // A stored ImageID of 0 is normalised to -1 after all columns are read, so
                        // callers see -1 rather than 0 for this case.
                        if (contact.ImageID == 0)
                        {
                            contact.ImageID = -1;
                        }

                        // Each row's model is replaced by what checkContactInfo returns, using the
                        // same handler and transaction, before it is added. That call runs while
                        // the reader is still open on DB.
                        contact = await checkContactInfo(contact, DB, pDBTran);
                        contacts.Add(contact);
                    }
                }
            }
            catch (Exception Ex)
            {
                // The error is logged against the active venue first. It is then rethrown wrapped,
                // with pWhere in the message and the original exception as InnerException, so
                // callers still see a failure rather than a partial list.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", Ex, false);
                throw new Exception("SdlContact : Error in Contacts table, could not load Contact (" + pWhere + ")'s details...", Ex);
            }
            finally
            {
                // This runs after the catch rethrows as well. A handler this method opened is
                // therefore disposed on both success and failure, while a handler the caller
                // passed in stays open.
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return contacts;
        }

        /// <summary>
        /// This opens its own handler with no transaction, so it sees the committed row, or an
        /// uncommitted one because of NOLOCK, rather than changes pending in a caller's
        /// transaction. When no row matches pContactID, it returns false.
        /// </summary>
        public static async Task<bool> IsRedFlag(int pContactID)
        {
            var tmpSQL = "SELECT RedFlag " +
                        "FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) " +
                        "WHERE ContactID=" + pContactID;
            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand(tmpSQL, null);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    if (await SQLdta.ReadAsync())
                    {
                        // Only the first row is read. ContactID is used as the key here, so at
                        // most one row is expected.
                        return SQLdta.GetBoolean(0);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure is returned alone. MessageText
        /// holds a short code such as strErrTelNo, and Result is set to false. When every check
        /// passes, Result is true and MessageText is not set.
        /// </summary>
        public static ResponseStruct EnforcedFieldCheck(SdlContactModel pModel)
        {
            ResponseStruct tmpResult = new ResponseStruct();
            // The first-name check and the combined check below compare with "", so only an empty
            // string trips them and a null does not. For example, if EnforceFname is on and
            // Firstname is "", the result is strErrFirstName even when Lastname is filled in.
            if (SdlCache.ActiveVenue.EnforceFname && pModel.Firstname == "")
            {
                tmpResult.MessageText = "strErrFirstName";
                tmpResult.Result = false;
                return tmpResult;
            }
            // This check applies whatever the venue settings are. If EnforceFname is off and both
            // names are "", the result is strErrFirstNameLastName.
            if (pModel.Lastname == "" && pModel.Firstname == "")
            {
                tmpResult.MessageText = "strErrFirstNameLastName";
                tmpResult.Result = false;
                return tmpResult;
            }
            // The telephone and fax requirements test only the work numbers. A home telephone or
            // home fax does not satisfy them.
            if (SdlCache.ActiveVenue.EnforceTelNo && pModel.TelNumberWork == "")
            {
                tmpResult.MessageText = "strErrTelNo";
                tmpResult.Result = false;
                return tmpResult;
            }
            if (SdlCache.ActiveVenue.EnforceFax && pModel.FaxNumberWork == "")
            {
                tmpResult.MessageText = "strErrFaxNo";
                tmpResult.Result = false;
                return tmpResult;
            }
            if (SdlCache.ActiveVenue.EnforceMobile && pModel.TelNumberCell == "")
            {
                tmpResult.MessageText = "strErrMobileNo";
                tmpResult.Result = false;
                return tmpResult;
            }
            if (SdlCache.ActiveVenue.EnforceEmail && pModel.EmailAddress == "")
            {
                tmpResult.MessageText = "strErrEmailAdd";
                tmpResult.Result = false;
                return tmpResult;
            }
            // Nationality counts as missing when CountryID is zero or negative, which covers an ID
            // that was never set.
            if (SdlCache.ActiveVenue.EnforceNationality && pModel.CountryID <= 0)
            {
                tmpResult.MessageText = "strErrNationality";
                tmpResult.Result = false;
                return tmpResult;
            }
            // The province requirement looks only at the postal address province, not the home or
            // work ones. This check and the ID and passport checks below use string.IsNullOrEmpty,
            // so null also fails them.
            if (SdlCache.ActiveVenue.EnforceProvinceState && string.IsNullOrEmpty(pModel.AddressPostalProv))
            {
                tmpResult.MessageText = "strErrProvince";
                tmpResult.Result = false;
                return tmpResult;
            }
            if (SdlCache.ActiveVenue.EnforceIDNo && string.IsNullOrEmpty(pModel.IDNo))
            {
                tmpResult.MessageText = "strErrIDNo";
                tmpResult.Result = false;
                return tmpResult;
            }
            if (SdlCache.ActiveVenue.EnforcePassportNo && string.IsNullOrEmpty(pModel.PassportNo))
            {
                tmpResult.MessageText = "strErrPassportNo";
                tmpResult.Result = false;
                return tmpResult;
            }
            tmpResult.Result = true;
            return tmpResult;
        }
    }
}
