/*
 * Writes one contact record to the shared SdContacts table. When the model has no positive
 * ContactID it runs an INSERT; otherwise it runs an UPDATE keyed on ContactID. Save first applies
 * guard rules and fills defaults on the model, then builds the SQL text, then binds every column
 * as a named parameter. The handler is either supplied by the caller, optionally with a
 * transaction, or created and disposed locally. Text values pass through Tables.SQLStringParm and
 * ID values through DBUtils.SQLSetIdParm before binding. After a successful update, activity
 * logging runs on the same handler and transaction. Any failure is logged and rethrown with the
 * contact ID. The model passed in is changed in place and returned, and its Saved flag reports
 * whether a row was written.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;

namespace BelraBex
{
    public partial class SdlContact
    {
        /// <summary>
        /// Persists pModel and returns the same instance, so every change made here (ContactType,
        /// ContactID, TitleID, ImageID, work phone and fax, Saved) is visible to the caller.
        /// pActiveUserID is only used for activity logging after an update. When DB is supplied,
        /// the caller keeps ownership: it is never disposed here, and pDBTran lets the command run
        /// inside the caller's transaction. When DB is null, a handler is created and disposed
        /// inside this call.
        /// </summary>
        public static async Task<SdlContactModel> Save(SdlContactModel pModel, int pActiveUserID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Saved starts true so that the protected-contact return just below reports success
            // even though nothing is written.
            pModel.Saved = true;

            //Do not allow changes to the system contact.
            if (pModel.ContactID == 1)
            {
                // Returns with Saved still true and every other field unchanged. Callers therefore
                // cannot tell this case from a real save by the flag alone; they see success
                // although no SQL ran.
                return pModel;
            }
            // From here on, Saved stays false unless ExecuteNonQuery reports an affected row, so
            // each later exit without a write reports failure.
            pModel.Saved = false;
            // A contact needs at least one of Lastname or Firstname. When both are null or empty,
            // nothing is written and Saved stays false. A name made only of spaces passes this
            // check, because IsNullOrEmpty does not trim.
            if (string.IsNullOrEmpty(pModel.Lastname) && string.IsNullOrEmpty(pModel.Firstname))
            {
                return pModel;
            }
            // insert decides later whether @DateCreated is bound and whether activity logging
            // runs. It is set only in the new-contact branch below.
            bool insert = false;
            // Records whether this call owns the handler. The finally block uses it so that a
            // handler passed in by the caller is never disposed here.
            bool doDispose = DB == null;

            // Refreshes ContactType from ContactTypeID, so the returned model carries the type
            // object that matches the ID being saved.
            pModel.ContactType = SdlContactType.GetContactType(pModel.ContactTypeID);

            // Built with the active venue's ID and passed to doActivityLogs together with the
            // saved model after a successful update. It is not used anywhere else in this method.
            SdlContactModel oldContact = new SdlContactModel(GarletorCache.ActiveVenue.VenueID);

            var sql = "";

            // Contacts linked to an account can take missing work contact details from that
            // account. An AccountID of zero or below skips this step.
            if (pModel.AccountID > 0)
            {
                // The account is loaded when the work phone is blank, the work fax is blank, or
                // the email is present but blank after trimming. Trim is called on TelNumberWork
                // and FaxNumberWork with no null check, so both must be non-null whenever
                // AccountID is positive.
                if (pModel.TelNumberWork.Trim().Length <= 0 || pModel.FaxNumberWork.Trim().Length <= 0 || (pModel.EmailAddress != null && pModel.EmailAddress.Trim().Length <= 0))
                {
                    // Uses the DB and pDBTran exactly as passed in. When the caller gave no
                    // handler, DB is still null here, because the local handler is only created
                    // inside the try block.
                    SdlAccountModel garletorAccount = await GarletorAccount.Load(pModel.AccountID, DB: DB, pDBTran: pDBTran);
                    if (pModel.TelNumberWork.Trim().Length <= 0)
                    {
                        // Only a blank work phone is replaced. Example: with phone "555" and fax
                        // "", the phone stays "555" and only the fax takes the account's FaxNo.
                        pModel.TelNumberWork = garletorAccount.TelNo;
                    }
                    if (pModel.FaxNumberWork.Trim().Length <= 0)
                    {
                        // The fax is replaced independently of the phone. The email condition can
                        // trigger the account load, but only TelNo and FaxNo are copied from the
                        // account.
                        pModel.FaxNumberWork = garletorAccount.FaxNo;
                    }
                }
            }

            // A ContactID of zero or below means a new contact. Example: ContactID 0 takes the
            // next SdContacts sequence value, insert becomes true and the INSERT text is chosen.
            // ContactID 42 keeps its ID and the UPDATE text targets row 42.
            if (pModel.ContactID <= 0)
            {
                // The new ID is stored on the model before the command runs. A failed insert
                // therefore still leaves the model holding the new ID, and the wrapped exception
                // message reports that ID.
                pModel.ContactID = await SdlSequence.GetNextValue("SdContacts");
                insert = true;

                // The column list and the VALUES list must keep the same order and count, and each
                // @name needs a matching AddParameter call below. Unlike the UPDATE, this
                // statement also writes ContactID, DateCreated and ESDExported. The text returned
                // by GarletorCache.GetFieldName(",ImageID") must supply the comma after
                // AnniversaryDate, because neither neighbouring fragment has one.
                sql = "INSERT INTO " + GarletorCache.GetSharedTableName("SdContacts") +
                        " ( ContactTypeID," +
                        "CountryID," +
                        "MarketCategoryID," +
                        "CCardID," +
                        "BankID," +
                        "TitleID," +
                        "ContactFlag," +
                        "Birthdate," +
                        "Lastname," +
                        "Firstname," +
                        "Nickname," +
                        "IDNo," +
                        "PassportNo," +
                        "CarRegistration1," +
                        "CarRegistration2," +
                        "Comment," +
                        "IsMale," +
                        "RedFlag," +
                        "VenueID," +
                        "IsCRSContact," +
                        "IsActive," +
                        "AccountID," +
                        "RelationshipTypeID," +
                        "ReligionID," +
                        "StatusID," +
                        "StatusComment," +
                        "EthnicityID," +
                        "AnniversaryDate" +
                        GarletorCache.GetFieldName(",ImageID") +
                        ",Second_LanguageID," +
                        "LanguageID," +
                        "CompanyName," +
                        "WebGUIDno," +
                        "TelNumberCell," +
                        "TelNumberHome," +
                        "TelNumberWork," +
                        "FaxNumberHome," +
                        "FaxNumberWork," +
                        "AddressHomeAddress," +
                        "AddressHomeProv," +
                        "AddressHomeCode," +
                        "AddressHomeCity," +
                        "AddressHomeCntryID," +
                        "AddressPostalAddress," +
                        "AddressPostalProv," +
                        "AddressPostalCode," +
                        "AddressPostalCity," +
                        "AddressPostalCntryID," +
                        "AddressWorkAddress," +
                        "AddressWorkProv," +
                        "AddressWorkCode," +
                        "AddressWorkCity," +
                        "AddressWorkCntryID," +
                        "ContactText1ID," +
                        "ContactText2ID," +
                        "DateCreated," +
                        "CCardTypeID," +
                        "CCardNumber," +
                        "CCardHolderName," +
                        "CCardCVVCode," +
                        "CCardExpMonth," +
                        "CCardExpYear," +
                        "BankAccountTypeID," +
                        "BankName," +
                        "BankBranchName," +
                        "BankBranchCode," +
                        "BankAccountHolder," +
                        "BankAccountNumber," +
                        "BankSwiftCode," +
                        "EmailAddress," +
                        "ContactID," +
                        "BlockFromPOS," +
                        "CRSContactID," +
                        "ResidentialStatus," +
                        "PersonalAuth," +
                        "GPSLatitude," +
                        "GPSLongitude," +
                        "GuestConsent," +
                        "BuyerLPONumber," +
                        "BuyerTPIN," +
                        "BuyerRegName," +
                        "BuyerTaxAccName," +
                        "BuyerAddress," +
                        "ChannelEmailAddress," +
                        "BuyerType," +
                        "ESDExported," +
                        "BuyerTPINSource," +
                        "BuyerInvoiceType," +
                        "BuyerProjectName," +
                        "BuyerCertificateNumber)" +
                        " VALUES ( " +
                        "@ContactTypeID," +
                        "@CountryID," +
                        "@MarketCategoryID," +
                        "@CCardID," +
                        "@BankID," +
                        "@TitleID," +
                        "@ContactFlag," +
                        "@Birthdate," +
                        "@Lastname," +
                        "@Firstname," +
                        "@Nickname," +
                        "@IDNo," +
                        "@PassportNo," +
                        "@CarRegistration1," +
                        "@CarRegistration2," +
                        "@Comment," +
                        "@IsMale," +
                        "@RedFlag," +
                        "@VenueID," +
                        "@IsCRSContact," +
                        "@IsActive," +
                        "@AccountID," +
                        "@RelationshipTypeID," +
                        "@ReligionID," +
                        "@StatusID," +
                        "@StatusComment," +
                        "@EthnicityID," +
                        "@AnniversaryDate" +
                        ",@ImageID" +
                        ",@Second_LanguageID," +
                        "@LanguageID," +
                        "@CompanyName," +
                        "@WebGUIDno," +
                        "@TelNumberCell," +
                        "@TelNumberHome," +
                        "@TelNumberWork," +
                        "@FaxNumberHome," +
                        "@FaxNumberWork," +
                        "@AddressHomeAddress," +
                        "@AddressHomeProv," +
                        "@AddressHomeCode," +
                        "@AddressHomeCity," +
                        "@AddressHomeCntryID," +
                        "@AddressPostalAddress," +
                        "@AddressPostalProv," +
                        "@AddressPostalCode," +
                        "@AddressPostalCity," +
                        "@AddressPostalCntryID," +
                        "@AddressWorkAddress," +
                        "@AddressWorkProv," +
                        "@AddressWorkCode," +
                        "@AddressWorkCity," +
                        "@AddressWorkCntryID," +
                        "@ContactText1ID," +
                        "@ContactText2ID," +
                        "@DateCreated," +
                        "@CCardTypeID," +
                        "@CCardNumber," +
                        "@CCardHolderName," +
                        "@CCardCVVCode," +
                        "@CCardExpMonth," +
                        "@CCardExpYear," +
                        "@BankAccountTypeID," +
                        "@BankName," +
                        "@BankBranchName," +
                        "@BankBranchCode," +
                        "@BankAccountHolder," +
                        "@BankAccountNumber," +
                        "@BankSwiftCode," +
                        "@EmailAddress," +
                        "@ContactID," +
                        "@BlockFromPOS," +
                        "@CRSContactID," +
                        "@ResidentialStatus," +
                        "@PersonalAuth," +
                        "@GPSLatitude," +
                        "@GPSLongitude," +
                        "@GuestConsent," +
                        "@BuyerLPONumber," +
                        "@BuyerTPIN," +
                        "@BuyerRegName," +
                        "@BuyerTaxAccName," +
                        "@BuyerAddress," +
                        "@ChannelEmailAddress," +
                        "@BuyerType," +
                        "@ESDExported," +
                        "@BuyerTPINSource," +
                        "@BuyerInvoiceType," +
                        "@BuyerProjectName," +
                        "@BuyerCertificateNumber)";
            }
            else
            {
                // Sets every column except DateCreated and ESDExported, so those keep their stored
                // values on an update. ContactID appears only in the WHERE clause. Here the
                // GetFieldName result is followed directly by =@ImageID, so its text must end with
                // the column name.
                sql = "UPDATE " + GarletorCache.GetSharedTableName("SdContacts") +
                        " SET ContactTypeID=@ContactTypeID," +
                        "CountryID=@CountryID," +
                        "MarketCategoryID=@MarketCategoryID," +
                        "CCardID=@CCardID," +
                        "BankID=@BankID," +
                        "TitleID=@TitleID," +
                        "ContactFlag=@ContactFlag," +
                        "Birthdate=@Birthdate," +
                        "Lastname=@Lastname," +
                        "Firstname=@Firstname," +
                        "Nickname=@Nickname," +
                        "IDNo=@IDNo," +
                        "PassportNo=@PassportNo," +
                        "CarRegistration1=@CarRegistration1," +
                        "CarRegistration2=@CarRegistration2," +
                        "Comment=@Comment," +
                        "IsMale=@IsMale," +
                        "RedFlag=@RedFlag," +
                        "VenueID=@VenueID," +
                        "IsCRSContact=@IsCRSContact," +
                        "IsActive=@IsActive," +
                        "AccountID=@AccountID," +
                        "RelationshipTypeID=@RelationshipTypeID," +
                        "ReligionID=@ReligionID," +
                        "StatusID=@StatusID," +
                        "StatusComment=@StatusComment," +
                        "EthnicityID=@EthnicityID," +
                        "AnniversaryDate=@AnniversaryDate" +
                        GarletorCache.GetFieldName(",ImageID") + "=@ImageID," +
                        "Second_LanguageID=@Second_LanguageID," +
                        "LanguageID=@LanguageID," +
                        "CompanyName=@CompanyName," +
                        "WebGUIDno=@WebGUIDno," +
                        "TelNumberCell=@TelNumberCell," +
                        "TelNumberHome=@TelNumberHome," +
                        "TelNumberWork=@TelNumberWork," +
                        "FaxNumberHome=@FaxNumberHome," +
                        "FaxNumberWork=@FaxNumberWork," +
                        "AddressHomeAddress=@AddressHomeAddress," +
                        "AddressHomeProv=@AddressHomeProv," +
                        "AddressHomeCode=@AddressHomeCode," +
                        "AddressHomeCity=@AddressHomeCity," +
                        "AddressHomeCntryID=@AddressHomeCntryID," +
                        "AddressPostalAddress=@AddressPostalAddress," +
                        "AddressPostalProv=@AddressPostalProv," +
                        "AddressPostalCode=@AddressPostalCode," +
                        "AddressPostalCity=@AddressPostalCity," +
                        "AddressPostalCntryID=@AddressPostalCntryID," +
                        "AddressWorkAddress=@AddressWorkAddress," +
                        "AddressWorkProv=@AddressWorkProv," +
                        "AddressWorkCode=@AddressWorkCode," +
                        "AddressWorkCity=@AddressWorkCity," +
                        "AddressWorkCntryID=@AddressWorkCntryID," +
                        "ContactText1ID=@ContactText1ID," +
                        "ContactText2ID=@ContactText2ID," +
                        "CCardTypeID=@CCardTypeID," +
                        "CCardNumber=@CCardNumber," +
                        "CCardHolderName=@CCardHolderName," +
                        "CCardCVVCode=@CCardCVVCode," +
                        "CCardExpMonth=@CCardExpMonth," +
                        "CCardExpYear=@CCardExpYear," +
                        "BankAccountTypeID=@BankAccountTypeID," +
                        "BankName=@BankName," +
                        "BankBranchName=@BankBranchName," +
                        "BankBranchCode=@BankBranchCode," +
                        "BankAccountHolder=@BankAccountHolder," +
                        "BankAccountNumber=@BankAccountNumber," +
                        "BankSwiftCode=@BankSwiftCode," +
                        "EmailAddress=@EmailAddress," +
                        "BlockFromPOS=@BlockFromPOS," +
                        "CRSContactID=@CRSContactID," +
                        "ResidentialStatus=@ResidentialStatus," +
                        "PersonalAuth=@PersonalAuth," +
                        "GPSLatitude=@GPSLatitude," +
                        "GPSLongitude=@GPSLongitude," +
                        "GuestConsent=@GuestConsent," +
                        "BuyerLPONumber=@BuyerLPONumber," +
                        "BuyerTPIN=@BuyerTPIN," +
                        "BuyerRegName=@BuyerRegName," +
                        "BuyerTaxAccName=@BuyerTaxAccName," +
                        "BuyerAddress=@BuyerAddress," +
                        "ChannelEmailAddress=@ChannelEmailAddress," +
                        "BuyerType=@BuyerType," +
                        "BuyerTPINSource=@BuyerTPINSource," +
                        "BuyerInvoiceType=@BuyerInvoiceType," +
                        "BuyerProjectName=@BuyerProjectName," +
                        "BuyerCertificateNumber=@BuyerCertificateNumber" +
                        " WHERE ContactID = @ContactID";
            }

            // A negative TitleID is replaced by the active venue's default title. This runs after
            // the SQL text is built but before binding, so the default is what gets stored and
            // what the caller sees afterwards. Example: -1 becomes DefaultTitleID, while 0 is left
            // for SQLSetIdParm to handle.
            if (pModel.TitleID < 0)
            {
                pModel.TitleID = GarletorCache.ActiveVenue.DefaultTitleID;
            }


            // Covers handler creation, every parameter step, execution and activity logging. Any
            // exception from these is logged and rethrown, and a locally created handler is
            // disposed in every outcome.
            try
            {
                if (doDispose)
                {
                    // Only in the self-owned case is a handler created here. It is disposed in the
                    // finally block.
                    DB = DatabaseHandler.GetDatabaseHandler();
                }

                // The command must exist before any AddParameter call, since the parameters attach
                // to it. When pDBTran is given, the statement runs within the caller's
                // transaction.
                DB.CreateCommand(sql, pDBTran);

                // Int32 ID-style values are passed through DBUtils.SQLSetIdParm before binding.
                // The same helper is used for every such value below, including CCardExpMonth,
                // CCardExpYear and the Buyer type fields.
                DB.AddParameter("@ContactTypeID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.ContactTypeID), ParameterDirection.Input);

                DB.AddParameter("@CountryID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.CountryID), ParameterDirection.Input);

                DB.AddParameter("@MarketCategoryID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.MarketCategoryID), ParameterDirection.Input);

                DB.AddParameter("@CCardID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.CCardID), ParameterDirection.Input);

                DB.AddParameter("@BankID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.BankID), ParameterDirection.Input);

                DB.AddParameter("@TitleID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.TitleID), ParameterDirection.Input);

                // ContactFlag is bound as a single byte, so its value must fit the Byte range of 0
                // to 255.
                DB.AddParameter("@ContactFlag", System.Data.DbType.Byte, pModel.ContactFlag, ParameterDirection.Input);

                // A birth date is written only when BirthDateKnown is true. Otherwise NULL is
                // stored, even if Birthdate holds a value.
                if (pModel.BirthDateKnown)
                {
                    DB.AddParameter("@Birthdate", System.Data.DbType.DateTime, pModel.Birthdate, ParameterDirection.Input);
                }
                else
                {
                    DB.AddParameter("@Birthdate", System.Data.DbType.DateTime, DBNull.Value, ParameterDirection.Input);
                }

                // Each text value goes through Tables.SQLStringParm with the table and column name
                // before binding. Lastname and Firstname pass false as the extra argument, while
                // the other text columns use that argument's default.
                string sterm = await Tables.SQLStringParm("SdContacts", "Lastname", pModel.Lastname, false);

                DB.AddParameter("@Lastname", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "Firstname", pModel.Firstname, false);

                DB.AddParameter("@Firstname", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "Nickname", pModel.Nickname);

                DB.AddParameter("@Nickname", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "IDNo", pModel.IDNo);

                DB.AddParameter("@IDNo", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "PassportNo", pModel.PassportNo);

                DB.AddParameter("@PassportNo", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "CarRegistration1", pModel.CarRegistration1);

                DB.AddParameter("@CarRegistration1", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "CarRegistration2", pModel.CarRegistration2);

                DB.AddParameter("@CarRegistration2", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "Comment", pModel.Comment);

                DB.AddParameter("@Comment", System.Data.DbType.String, sterm, ParameterDirection.Input);

                // Flags such as IsMale, RedFlag, IsCRSContact and IsActive are bound as plain
                // booleans with no conversion.
                DB.AddParameter("@IsMale", System.Data.DbType.Boolean, pModel.IsMale, ParameterDirection.Input);

                DB.AddParameter("@RedFlag", System.Data.DbType.Boolean, pModel.RedFlag, ParameterDirection.Input);

                // VenueID comes from the model, not from the active venue used for logging and for
                // the comparison contact.
                DB.AddParameter("@VenueID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.VenueID), ParameterDirection.Input);

                DB.AddParameter("@IsCRSContact", System.Data.DbType.Boolean, pModel.IsCRSContact, ParameterDirection.Input);

                DB.AddParameter("@IsActive", System.Data.DbType.Boolean, pModel.IsActive, ParameterDirection.Input);

                DB.AddParameter("@AccountID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.AccountID), ParameterDirection.Input);

                DB.AddParameter("@RelationshipTypeID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.RelationshipTypeID), ParameterDirection.Input);

                DB.AddParameter("@ReligionID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.ReligionID), ParameterDirection.Input);

                DB.AddParameter("@StatusID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.StatusID), ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "StatusComment", pModel.StatusComment);

                DB.AddParameter("@StatusComment", System.Data.DbType.String, sterm, ParameterDirection.Input);

                DB.AddParameter("@EthnicityID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.EthnicityID), ParameterDirection.Input);

                // Uses the same rule as Birthdate: the anniversary is stored only when
                // AnniversaryKnown is true, otherwise NULL.
                if (pModel.AnniversaryKnown)
                {
                    DB.AddParameter("@AnniversaryDate", System.Data.DbType.DateTime, pModel.Anniversary, ParameterDirection.Input);
                }
                else
                {
                    DB.AddParameter("@AnniversaryDate", System.Data.DbType.DateTime, DBNull.Value, ParameterDirection.Input);
                }

                // An ImageID of 0 is changed to -1 on the model itself before SQLSetIdParm sees
                // it. As a result, 0 and -1 are bound the same way, and the caller gets -1 back.
                if (pModel.ImageID == 0)
                {
                    pModel.ImageID = -1;
                }

                DB.AddParameter("@ImageID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.ImageID), ParameterDirection.Input);

                // The model property is named SecondLanguageID, while the column and parameter
                // keep the underscore in Second_LanguageID.
                DB.AddParameter("@Second_LanguageID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.SecondLanguageID), ParameterDirection.Input);

                DB.AddParameter("@LanguageID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.LanguageID), ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "CompanyName", pModel.CompanyName);

                DB.AddParameter("@CompanyName", System.Data.DbType.String, sterm, ParameterDirection.Input);

                // WebGUID is bound as a Guid with no conversion. It fills the WebGUIDno column.
                DB.AddParameter("@WebGUIDno", System.Data.DbType.Guid, pModel.WebGUID, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "TelNumberCell", pModel.TelNumberCell);

                DB.AddParameter("@TelNumberCell", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "TelNumberHome", pModel.TelNumberHome);

                DB.AddParameter("@TelNumberHome", System.Data.DbType.String, sterm, ParameterDirection.Input);

                // At this point TelNumberWork may already hold the account's TelNo from the fill
                // step above.
                sterm = await Tables.SQLStringParm("SdContacts", "TelNumberWork", pModel.TelNumberWork);

                DB.AddParameter("@TelNumberWork", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "FaxNumberHome", pModel.FaxNumberHome);

                DB.AddParameter("@FaxNumberHome", System.Data.DbType.String, sterm, ParameterDirection.Input);

                // At this point FaxNumberWork may likewise hold the account's FaxNo.
                sterm = await Tables.SQLStringParm("SdContacts", "FaxNumberWork", pModel.FaxNumberWork);

                DB.AddParameter("@FaxNumberWork", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressHomeAddress", pModel.AddressHomeAddress);

                DB.AddParameter("@AddressHomeAddress", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressHomeProv", pModel.AddressHomeProv);

                DB.AddParameter("@AddressHomeProv", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressHomeCode", pModel.AddressHomeCode);

                DB.AddParameter("@AddressHomeCode", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressHomeCity", pModel.AddressHomeCity);

                DB.AddParameter("@AddressHomeCity", System.Data.DbType.String, sterm, ParameterDirection.Input);

                DB.AddParameter("@AddressHomeCntryID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.AddressHomeCntryID), ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressPostalAddress", pModel.AddressPostalAddress);

                DB.AddParameter("@AddressPostalAddress", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressPostalProv", pModel.AddressPostalProv);

                DB.AddParameter("@AddressPostalProv", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressPostalCode", pModel.AddressPostalCode);

                DB.AddParameter("@AddressPostalCode", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressPostalCity", pModel.AddressPostalCity);

                DB.AddParameter("@AddressPostalCity", System.Data.DbType.String, sterm, ParameterDirection.Input);

                DB.AddParameter("@AddressPostalCntryID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.AddressPostalCntryID), ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressWorkAddress", pModel.AddressWorkAddress);

                DB.AddParameter("@AddressWorkAddress", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressWorkProv", pModel.AddressWorkProv);

                DB.AddParameter("@AddressWorkProv", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressWorkCode", pModel.AddressWorkCode);

                DB.AddParameter("@AddressWorkCode", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "AddressWorkCity", pModel.AddressWorkCity);

                DB.AddParameter("@AddressWorkCity", System.Data.DbType.String, sterm, ParameterDirection.Input);

                DB.AddParameter("@AddressWorkCntryID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.AddressWorkCntryID), ParameterDirection.Input);

                DB.AddParameter("@ContactText1ID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.ContactText1ID), ParameterDirection.Input);

                DB.AddParameter("@ContactText2ID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.ContactText2ID), ParameterDirection.Input);

                DB.AddParameter("@CCardTypeID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.CCardTypeID), ParameterDirection.Input);

                // Card number, holder name and CVV code are stored as text through the same
                // SQLStringParm step as every other string column.
                sterm = await Tables.SQLStringParm("SdContacts", "CCardNumber", pModel.CCardNumber);

                DB.AddParameter("@CCardNumber", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "CCardHolderName", pModel.CCardHolderName);

                DB.AddParameter("@CCardHolderName", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "CCardCVVCode", pModel.CCardCVVCode);

                DB.AddParameter("@CCardCVVCode", System.Data.DbType.String, sterm, ParameterDirection.Input);

                // The card expiry month and year are passed through SQLSetIdParm like the ID
                // columns, rather than bound directly.
                DB.AddParameter("@CCardExpMonth", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.CCardExpMonth), ParameterDirection.Input);

                DB.AddParameter("@CCardExpYear", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.CCardExpYear), ParameterDirection.Input);

                DB.AddParameter("@BankAccountTypeID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.BankAccountTypeID), ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BankName", pModel.BankName);

                DB.AddParameter("@BankName", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BankBranchName", pModel.BankBranchName);

                DB.AddParameter("@BankBranchName", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BankBranchCode", pModel.BankBranchCode);

                DB.AddParameter("@BankBranchCode", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BankAccountHolder", pModel.BankAccountHolder);

                DB.AddParameter("@BankAccountHolder", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BankAccountNumber", pModel.BankAccountNumber);

                DB.AddParameter("@BankAccountNumber", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BankSwiftCode", pModel.BankSwiftCode);

                DB.AddParameter("@BankSwiftCode", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "EmailAddress", pModel.EmailAddress);

                DB.AddParameter("@EmailAddress", System.Data.DbType.String, sterm, ParameterDirection.Input);

                // @ContactID is the inserted key for a new row and the WHERE key for an update.
                // For a new contact it holds the sequence value assigned above.
                DB.AddParameter("@ContactID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.ContactID), ParameterDirection.Input);

                DB.AddParameter("@BlockFromPOS", System.Data.DbType.Boolean, pModel.BlockFromPOS, ParameterDirection.Input);

                DB.AddParameter("@CRSContactID", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.CRSContactID), ParameterDirection.Input);

                // ResidentialStatus is nullable. A null value is written as NULL rather than
                // false, which the cast to object allows the ?? operator to express.
                DB.AddParameter("@ResidentialStatus", System.Data.DbType.Boolean, pModel.ResidentialStatus ?? (object)DBNull.Value, ParameterDirection.Input);

                DB.AddParameter("@PersonalAuth", System.Data.DbType.Boolean, pModel.PersonalAuth, ParameterDirection.Input);

                // GPS coordinates are bound directly as doubles, with no null or range handling
                // here.
                DB.AddParameter("@GPSLatitude", System.Data.DbType.Double, pModel.GPSLatitude, ParameterDirection.Input);

                DB.AddParameter("@GPSLongitude", System.Data.DbType.Double, pModel.GPSLongitude, ParameterDirection.Input);

                DB.AddParameter("@GuestConsent", System.Data.DbType.Boolean, pModel.GuestConsent, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BuyerLPONumber", pModel.BuyerLPONumber);

                DB.AddParameter("@BuyerLPONumber", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BuyerTPIN", pModel.BuyerTPIN);

                DB.AddParameter("@BuyerTPIN", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BuyerRegName", pModel.BuyerRegName);

                DB.AddParameter("@BuyerRegName", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BuyerTaxAccName", pModel.BuyerTaxAccName);

                DB.AddParameter("@BuyerTaxAccName", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BuyerAddress", pModel.BuyerAddress);

                DB.AddParameter("@BuyerAddress", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "ChannelEmailAddress", pModel.ChannelEmailAddress);

                DB.AddParameter("@ChannelEmailAddress", System.Data.DbType.String, sterm, ParameterDirection.Input);

                // BuyerType, BuyerTPINSource and BuyerInvoiceType are bound as Int32 through
                // SQLSetIdParm.
                DB.AddParameter("@BuyerType", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.BuyerType), ParameterDirection.Input);

                DB.AddParameter("@BuyerTPINSource", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.BuyerTPINSource), ParameterDirection.Input);

                DB.AddParameter("@BuyerInvoiceType", System.Data.DbType.Int32, DBUtils.SQLSetIdParm(pModel.BuyerInvoiceType), ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BuyerProjectName", pModel.BuyerProjectName);

                DB.AddParameter("@BuyerProjectName", System.Data.DbType.String, sterm, ParameterDirection.Input);

                sterm = await Tables.SQLStringParm("SdContacts", "BuyerCertificateNumber", pModel.BuyerCertificateNumber);

                DB.AddParameter("@BuyerCertificateNumber", System.Data.DbType.String, sterm, ParameterDirection.Input);

                // ESDExported is always bound as false. Only the INSERT text uses it, so a new row
                // starts with false and an update leaves the stored value unchanged.
                DB.AddParameter("@ESDExported", System.Data.DbType.Boolean, false, ParameterDirection.Input);

                // DateCreated is bound only for inserts, since the UPDATE text has no @DateCreated
                // placeholder. The value comes from the model as set by the caller.
                if (insert)
                {
                    DB.AddParameter("@DateCreated", System.Data.DbType.DateTime, pModel.DateCreated, ParameterDirection.Input);
                }

                // Saved becomes true only when at least one row was affected. Updating a ContactID
                // that has no matching row affects 0 rows, so Saved is false and no activity log
                // is written.
                pModel.Saved = await DB.ExecuteNonQuery() > 0;

                // Activity logging runs only after a successful update, never for an insert. It
                // receives the same handler and transaction as the save itself.
                if (!insert && pModel.Saved)
                {
                    await doActivityLogs(pModel, oldContact, pActiveUserID, DB, pDBTran);
                }
            }
            catch (Exception e)
            {
                // The original exception is logged under the active venue before being wrapped.
                // The new exception keeps it as the inner exception and names the ContactID, which
                // for an insert is the newly assigned one.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.DebugError, "", e);
                throw new Exception("Error saving GarletorContact ID " + pModel.ContactID, e);
            }
            finally
            {
                // Disposes only a handler created by this call. A caller-supplied handler stays
                // open for the caller's later work and transaction.
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            // Reached on every successful path after the write. The same model instance is
            // returned with Saved reflecting the affected-row count.
            return pModel;
        }
    }
}
