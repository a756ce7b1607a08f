/*
 * Saves and reads delivery records that link a POS tab to a contact, and looks up and searches
 * contacts for deliveries. Save2 first writes the contact through SaveDeliveryContact, which puts
 * the stored ContactID into the model. Save then inserts or updates the delivery row, renames the
 * tab after the contact, logs the activity and, on update, re-saves the tab's transactions with a
 * contact-change note. Every reader fetches columns by position, so each reading sequence must
 * match its SELECT list. GetPreviousPOSDeliveryTexts and printModifiers turn a tab's transactions
 * into an order summary, with modifiers nested recursively.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Utilities;
using Logging;

namespace BelraBex
{
    public class PosDelivery
    {
        /// <summary>
        /// The contact save runs first because Save rejects a model whose ContactID is &lt;= 0, and
        /// SaveDeliveryContact is what fills that ID in. A failed contact save skips Save entirely.
        /// The result is the delivery's ID on success and -1 if either step fails.
        /// </summary>
        public static async Task<int> Save2(PosDeliveryModel pPOSDelivery, Int32 pActiveUserID)
        {
            pPOSDelivery = await SaveDeliveryContact(pPOSDelivery, pActiveUserID);

            if (pPOSDelivery.Saved)
               pPOSDelivery = await Save(pPOSDelivery, pActiveUserID);

            return pPOSDelivery.Saved ? pPOSDelivery.DeliveryID : -1;
        }

        /// <summary>
        /// Inserts a new delivery when DeliveryID &lt;= 0; otherwise it updates only ContactID and
        /// SpecialRequirements of the existing row, because PosTabID is written only on insert.
        /// Saved is reset to false first, so an early return or an exception before the write
        /// reports failure. Exceptions are logged, not rethrown, and the model is returned in every
        /// case.
        /// </summary>
        public static async Task<PosDeliveryModel> Save(PosDeliveryModel pModel, Int32 pActiveUserID)
        {
            pModel.Saved = false;
            PosDeliveryModel previousDelivery = null;

            // A missing tab, contact or user means nothing is written and Saved stays false.
            if (pModel.PosTabID <= 0 || pModel.ContactID <= 0 || pActiveUserID <= 0)
                return pModel;

            bool isUpdate = pModel.DeliveryID > 0;
            string sqlStr;

            if (isUpdate)
            {
                // The UPDATE's WHERE uses the DeliveryID read back from the stored row, not the
                // one passed in.
                previousDelivery = await LoadByDeliveryID(pModel.DeliveryID);
                sqlStr = "UPDATE SdPosDeliveries SET ContactID=" + DBUtils.SQLSetIdStr(pModel.ContactID) +
                        " ,SpecialRequirements=" + DBUtils.SQLString(pModel.SpecialRequirements) +
                        " WHERE DeliveryID=" + previousDelivery.DeliveryID;
            }
            else
            {
                // The ID comes from SdlSequence and is written into the model before the INSERT
                // runs, so pModel.DeliveryID is set even if the insert later fails.
                pModel.DeliveryID = await SdlSequence.GetNextValue("SdPosDeliveries");
                sqlStr = "INSERT INTO SdPosDeliveries (DeliveryID, PosTabID, ContactID, DateCreated, SpecialRequirements) VALUES ( " +
                            DBUtils.SQLSetIdStr(pModel.DeliveryID) + " ," +
                            DBUtils.SQLSetIdStr(pModel.PosTabID) + " ," +
                            DBUtils.SQLSetIdStr(pModel.ContactID) + " ," +
                        "@CurrentDate" + " ," +
                        DBUtils.SQLString(pModel.SpecialRequirements) + ")";
            }

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);
                    // DateCreated is taken from Methods.GetCurrentDate and bound as a parameter,
                    // not written into the SQL text.
                    DB.AddParameter("@CurrentDate", System.Data.DbType.DateTime, Methods.GetCurrentDate());
                    // A write counts as saved only if it reports at least one affected row. An
                    // UPDATE that matches no row leaves Saved false and skips all tab changes
                    // below.
                    pModel.Saved = await DB.ExecuteNonQuery() > 0;
                }

                if (pModel.Saved)
                {
                    // After a successful write the tab is reloaded and pointed at the delivery
                    // contact. That change is persisted only if one of the branches below saves
                    // the tab.
                    var posTab = await SdhPosTab.Load(pModel.PosTabID);
                    var contact = await SdlContact.getContact(pModel.ContactID);
                    posTab.ContactID = contact.ContactID;

                    if (isUpdate)
                    {
                        if (previousDelivery != null)
                        {
                            // On update, the tab name keeps everything up to and including the
                            // first '-', and the new contact's name replaces the rest. For
                            // example, 'Delivery 12 - Ann Lee' with contact Bob Ray becomes
                            // 'Delivery 12 - Bob Ray'. A name with no '-', or with '-' at index 0,
                            // is left as it is.
                            if(posTab.Name.IndexOf('-') > 0)
                                posTab.Name = posTab.Name.Substring(0, posTab.Name.IndexOf('-')+ 1)+" "+(contact.Firstname + " " + contact.Lastname).Trim();

                            posTab = await SdhPosTab.Save(posTab);

                            if (posTab.Saved)
                            {
                                string posTabName = await SdhPosTab.GetName(pModel.PosTabID);
                                await SdlActivityLog.AddActivity("POS Delivery Table was updated: " + posTabName, ActivityCategory.POS, pModel.PosTabID, pActiveUserID);

                                // The tab's existing transactions are re-saved with a
                                // contact-change note only after the tab save succeeded.
                                await transferContactTransactions(pActiveUserID, pModel.ContactID, pModel.PosTabID);
                            }
                        }
                    }
                    else
                    {
                        // On insert the contact name is appended after ' - ', which gives the form
                        // the update branch later splits on. For example, 'Delivery 12' becomes
                        // 'Delivery 12 - Ann Lee'. Trim removes the stray space when the first or
                        // last name is empty.
                        posTab.Name += " - " + (contact.Firstname + " " + contact.Lastname).Trim();
                        posTab = await SdhPosTab.Save(posTab);

                        if (posTab.Saved)
                        {
                            string posTabName = await SdhPosTab.GetName(pModel.PosTabID);
                            await SdlActivityLog.AddActivity("User created a new Delivery: " + posTabName, ActivityCategory.POS, pModel.PosTabID, pActiveUserID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The model is still returned. Saved can already be true here if the tab update or
                // the logging after the row write threw.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CategoryFatalError, "", e, false);
            }

            return pModel;
        }

        /// <summary>
        /// For each transaction on the tab, it builds a comment from the transaction's current
        /// contact name and the new contact's name. It then calls SdhTransaction.EditTransaction
        /// with ContactID set to -1 and stores the returned transaction back in the list.
        /// </summary>
        private static async Task transferContactTransactions(Int32 pActiveUserID, int pNewContactID, int pPosTabID)
        {
            var trans = await SdhTransaction.LoadPosTableTransactions(pPosTabID);

            if (trans.Count > 0)
            {
                for (int i = 0; i < trans.Count; i++)
                {
                    // The old name must be read before ContactID is overwritten a few lines below,
                    // because it is looked up from the transaction's own ContactID.
                    string previousContact = await SdlContact.GetNameSurname(trans[i].ContactID);
                    string newContact = await SdlContact.GetNameSurname(pNewContactID);
                    string transactionComment = "Contact changed from " + previousContact + " to " + newContact;
                    trans[i].ContactID = -1;
                    trans[i] = await SdhTransaction.EditTransaction(trans[i], transactionComment, pActiveUserID);
                }
            }
        }

        /// <summary>
        /// Returns the deliveries of one contact, or of all contacts when pContactID &lt;= 0, with
        /// the highest DeliveryID first. Only tabs that are closed, not deleted and have at least
        /// one printed, uncancelled transaction are included. pCount &gt; 0 limits the result with
        /// TOP; otherwise every matching row comes back. On error, the rows read so far are
        /// returned.
        /// </summary>
        public static async Task<List<PosDeliveryModel>> LoadContactDeliveries(int pContactID, int pCount)
        {
            List<PosDeliveryModel> deliveries = new List<PosDeliveryModel>();

            try
            {
                string sqlStr = (pCount > 0 ? "SELECT TOP " + pCount.ToString() : "SELECT") +
                                " D.DeliveryID, D.PosTabID, D.ContactID, D.DateCreated, D.SpecialRequirements FROM SdPosDeliveries D WITH (NOLOCK) INNER JOIN SdPosTabs WITH (NOLOCK) ON D.PosTabID=SdPosTabs.PosTabID";

                // Both branches leave the text ready for the next condition: a trailing 'AND'
                // after the contact filter, or a bare 'WHERE', so the next line can start with a
                // column test.
                if (pContactID > 0)
                    sqlStr += " WHERE D.ContactID=" + pContactID.ToString() + " AND";
                else
                    sqlStr += " WHERE ";

                sqlStr += " SdPosTabs.IsDeleted=" + DatabaseHandler.SQLBoolean(false) + " AND SdPosTabs.Closed=" + DatabaseHandler.SQLBoolean(true);
                // With no matching transaction the SUM is NULL, which is not > 0, so that tab is
                // dropped.
                sqlStr += " AND ((SELECT SUM(T.TransactionID) FROM SdTransactions AS T WITH (NOLOCK) WHERE T.PosTabID=SdPosTabs.PosTabID AND T.Cancel_TransactionID IS NULL AND T.IsPOSPrinted=" + DatabaseHandler.SQLBoolean(true) + ") > 0) ";
                sqlStr += " ORDER BY DeliveryID DESC";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // colIndx is pre-incremented for each property and initializers run
                            // left to right, so the property order must follow the SELECT column
                            // order.
                            int colIndx = 0;

                            deliveries.Add(new PosDeliveryModel()
                            {
                                DeliveryID = await DB.SQLGetId(SQLdta, colIndx),
                                PosTabID = await DB.SQLGetId(SQLdta, ++colIndx),
                                ContactID = await DB.SQLGetId(SQLdta, ++colIndx),
                                DateCreated = await DB.SQLGetDateTime(SQLdta, ++colIndx),
                                SpecialRequirements = await DB.SQLGetString(SQLdta, ++colIndx)
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CategoryConnectionError, "", e, false);
            }

            return deliveries;
        }

        /// <summary>
        /// Finds the delivery for a tab and contact pair, then reloads the full row by that ID.
        /// Only the first row read is used. When nothing matches or an error occurs, an empty model
        /// is returned rather than null.
        /// </summary>
        public static async Task<PosDeliveryModel> Load(int pPosTabID, int pContactID)
        {
            try
            {
                string sqlStr = "SELECT DeliveryID FROM SdPosDeliveries WITH (NOLOCK) WHERE PosTabID=" + pPosTabID.ToString() +
                                " AND ContactID=" + pContactID.ToString();

                int deliveryID = -1;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                            deliveryID = await DB.SQLGetId(SQLdta, 0);
                    }
                }
                // deliveryID stays -1 when no row was read, so the full load is skipped.
                if (deliveryID >= 0)
                    return await LoadByDeliveryID(deliveryID);
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CategoryConnectionError, "", e, false);
            }

            return new PosDeliveryModel();
        }

        /// <summary>
        /// Only the first row the database returns for this tab is read.
        /// </summary>
        public static async Task<PosDeliveryModel> LoadByPosTabID(int pPosTabID)
        {
            return await loadByWhereStr("WHERE PosTabID=" + pPosTabID.ToString());
        }

        public static async Task<PosDeliveryModel> LoadByDeliveryID(int pDeliveryID)
        {
            return await loadByWhereStr("WHERE DeliveryID=" + pDeliveryID.ToString());
        }

        /// <summary>
        /// pWhereStr is appended as is after the table name, so callers must include the 'WHERE'
        /// keyword. Only the first row is read. With no row, or on error, the model keeps its
        /// default values.
        /// </summary>
        private static async Task<PosDeliveryModel> loadByWhereStr(string pWhereStr)
        {
            PosDeliveryModel delivery = new PosDeliveryModel();

            try
            {
                string strSQL = "SELECT DeliveryID, PosTabID, ContactID, DateCreated, SpecialRequirements FROM SdPosDeliveries WITH (NOLOCK) " + pWhereStr;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            int colIndx = 0;

                            delivery.DeliveryID = await DB.SQLGetId(SQLdta, colIndx);
                            delivery.PosTabID = await DB.SQLGetId(SQLdta, ++colIndx);
                            delivery.ContactID = await DB.SQLGetId(SQLdta, ++colIndx);
                            delivery.DateCreated = await DB.SQLGetDateTime(SQLdta, ++colIndx);
                            delivery.SpecialRequirements = await DB.SQLGetString(SQLdta, ++colIndx);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CategoryConnectionError, "", e, false);
            }

            return delivery;
        }

        /// <summary>
        /// Trims the term and replaces each straight apostrophe with a typographic one, so the term
        /// can sit inside the single-quoted LIKE literals. For example, " O'Neil " becomes
        /// "O’Neil". Callers pass only non-empty values.
        /// </summary>
        private static string cleanSearchStr(string pStr)
        {
            return pStr.Trim().Replace("'", "’");
        }

        /// <summary>
        /// Copies the delivery contact's fields onto the stored contact loaded by its ID, saves it,
        /// and writes the resulting ContactID into the model for Save to use. A blank LastName
        /// stops before anything is loaded or written. Saved becomes true only after the contact
        /// save succeeded and the activity was logged.
        /// </summary>
        public static async Task<PosDeliveryModel> SaveDeliveryContact(PosDeliveryModel pModel, Int32 pActiveUserID)
        {
            pModel.Saved = false;

            try
            {
                var contact = pModel.Contact;

                if (string.IsNullOrEmpty(contact.LastName))
                    return pModel;

                var dbContact = await SdlContact.Load(contact.ContactID);

                // A missing title falls back to the active venue's default title.
                if (contact.TitleID > 0)
                    dbContact.TitleID = contact.TitleID;
                else
                    dbContact.TitleID = GarletorCache.ActiveVenue.DefaultTitleID;

                dbContact.Firstname = contact.FirstName;
                dbContact.Lastname = contact.LastName;
                dbContact.TelNumberCell = contact.CellNo;
                dbContact.TelNumberHome = contact.TelNo;
                dbContact.EmailAddress = contact.Email;

                // A contact without a stored ID gets ContactFlag 17 before its first save.
                // Existing contacts keep their flag.
                if (dbContact.ContactID <= 0)
                    dbContact.ContactFlag = 17;

                dbContact.AddressHomeCntryID = contact.AddressCntryID;
                dbContact.AddressHomeProv = contact.AddressProv;
                dbContact.AddressHomeCity = contact.AddressCity;
                dbContact.AddressHomeAddress = contact.StreetAddress;
                dbContact.AddressHomeCode = contact.AddresseCode;

                dbContact.PersonalAuth = contact.PersonalAuth;

                dbContact = await SdlContact.Save(dbContact, pActiveUserID);

                if (dbContact.Saved)
                {
                    pModel.ContactID = dbContact.ContactID;
                    // The log says 'updated' or 'added' based on the incoming ContactID, not the
                    // saved one.
                    await SdlActivityLog.AddActivity("User " + (contact.ContactID > 0 ? "updated a" : "added a new") + " contact: " + dbContact.Firstname + " " + dbContact.Lastname, ActivityCategory.Contacts, dbContact.ContactID, pActiveUserID);
                    pModel.Saved = true;
                    return pModel;
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CategoryConnectionError, "", e, false);
            }

            return pModel;
        }

        /// <summary>
        /// Builds the shared SELECT used by GetDeliveryContact and PosDeliverySearchContact. Its
        /// seventeen columns are read by position, so both readers must change together with this
        /// list. The tenth column is the contact's latest delivery date and the last is the country
        /// name, each from a subquery. The contact, title and country tables are named through
        /// GarletorCache.GetSharedTableName.
        /// </summary>
        private static string getDeliveryContactSQL()
        {
            var sqlStr = "SELECT DISTINCT  C.ContactID,T.Name,C.Firstname,C.Lastname,C.TelNumberCell,C.TelNumberHome,C.EmailAddress,C.AddressHomeAddress,C.RedFlag," +
                            "(SELECT TOP 1 DateCreated FROM SdPosDeliveries WITH (NOLOCK) WHERE SdPosDeliveries.ContactID=C.ContactID ORDER BY SdPosDeliveries.DateCreated DESC),C.AddressHomeProv,C.AddressHomeCity,C.AddressHomeCntryID,C.AddressHomeCode,T.TitleID,C.PersonalAuth," +
                            "(SELECT CNT.Name FROM " + GarletorCache.GetSharedTableName("SlCountries") + " CNT WITH (NOLOCK) WHERE CNT.CountryID=C.AddressHomeCntryID AND C.AddressHomeCntryID IS NOT NULL)" +
                            " FROM " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK)  LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("GarletorTitles") + " T WITH (NOLOCK) ON T.TitleID=C.TitleID";

            return sqlStr;
        }

        /// <summary>
        /// Reads one contact by ID. An unknown ID, or an error, gives an empty DeliveryContact
        /// rather than null.
        /// </summary>
        public static async Task<DeliveryContact> GetDeliveryContact(int pContactID)
        {
            var contact = new DeliveryContact();

            string strSQL = getDeliveryContactSQL() + " WHERE C.ContactID=" + pContactID.ToString();
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            int colIndx = 0;

                            contact.ContactID = await DB.SQLGetId(SQLdta, colIndx);
                            contact.Title = await DB.SQLGetString(SQLdta, ++colIndx);
                            contact.FirstName = await DB.SQLGetString(SQLdta, ++colIndx);
                            contact.LastName = await DB.SQLGetString(SQLdta, ++colIndx);
                            contact.CellNo = await DB.SQLGetString(SQLdta, ++colIndx);
                            contact.TelNo = await DB.SQLGetString(SQLdta, ++colIndx);
                            contact.Email = await DB.SQLGetString(SQLdta, ++colIndx);
                            contact.StreetAddress = await DB.SQLGetString(SQLdta, ++colIndx);
                            // The RedFlag column is read into BlackListed.
                            contact.BlackListed = await DB.SQLGetBoolean(SQLdta, ++colIndx);
                            contact.PreviousOrder = await DB.SQLGetDateTime(SQLdta, ++colIndx);
                            contact.AddressProv = await DB.SQLGetString(SQLdta, ++colIndx);
                            contact.AddressCity = await DB.SQLGetString(SQLdta, ++colIndx);
                            contact.AddressCntryID = await DB.SQLGetId(SQLdta, ++colIndx);
                            contact.AddresseCode = await DB.SQLGetString(SQLdta, ++colIndx);
                            contact.TitleID = await DB.SQLGetId(SQLdta, ++colIndx);
                            contact.PersonalAuth = await DB.SQLGetBoolean(SQLdta, ++colIndx);
                            contact.AddressCntry = await DB.SQLGetString(SQLdta, ++colIndx);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CategoryConnectionError, "", e, false);
            }

            return contact;
        }

        /// <summary>
        /// Returns active contacts that match any filled search criterion, ordered by ContactID. If
        /// the WHERE builder reports a message, the query is not run and an empty list is returned.
        /// </summary>
        public static async Task<List<DeliveryContact>> PosDeliverySearchContact(ContactSearchCriteria pCriteria)
        {
            List<DeliveryContact> contacts = new List<DeliveryContact>();

            string outMessage;
            string strSQL = getDeliveryContactSQL() + " " + contactSearchWhereStr(pCriteria, out outMessage);

            if (!string.IsNullOrEmpty(outMessage))
                return contacts;

            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSQL);

                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int colIndx = 0;
                            var data = new DeliveryContact();

                            data.ContactID = await DB.SQLGetId(SQLdta, colIndx);
                            data.Title = await DB.SQLGetString(SQLdta, ++colIndx);
                            data.FirstName = await DB.SQLGetString(SQLdta, ++colIndx);
                            data.LastName = await DB.SQLGetString(SQLdta, ++colIndx);
                            data.CellNo = await DB.SQLGetString(SQLdta, ++colIndx);
                            data.TelNo = await DB.SQLGetString(SQLdta, ++colIndx);
                            data.Email = await DB.SQLGetString(SQLdta, ++colIndx);
                            data.StreetAddress = await DB.SQLGetString(SQLdta, ++colIndx);
                            data.BlackListed = await DB.SQLGetBoolean(SQLdta, ++colIndx);
                            data.PreviousOrder = await DB.SQLGetDateTime(SQLdta, ++colIndx);
                            data.AddressProv = await DB.SQLGetString(SQLdta, ++colIndx);
                            data.AddressCity = await DB.SQLGetString(SQLdta, ++colIndx);
                            data.AddressCntryID = await DB.SQLGetId(SQLdta, ++colIndx);
                            data.AddresseCode = await DB.SQLGetString(SQLdta, ++colIndx);
                            data.TitleID = await DB.SQLGetId(SQLdta, ++colIndx);
                            data.PersonalAuth = await DB.SQLGetBoolean(SQLdta, ++colIndx);
                            data.AddressCntry = await DB.SQLGetString(SQLdta, ++colIndx);

                            contacts.Add(data);
                            data = new DeliveryContact();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.CategoryConnectionError, "", e, false);
            }

            return contacts;
        }

        /// <summary>
        /// Builds a WHERE clause that excludes inactive contacts, ContactID 1, and contacts whose
        /// first name is 'Blocked' or last name is 'Out of Service'. It then ORs together a
        /// substring LIKE for each non-empty criterion. For example, FirstName 'an' and CellNumber
        /// '082' give (C.Firstname LIKE '%an%' OR C.TelNumberCell LIKE '%082%'). whereAdded decides
        /// whether an OR goes before the next term. ORDER BY is appended here, so nothing can be
        /// added after this string.
        /// </summary>
        private static string contactSearchWhereStr(ContactSearchCriteria pCriteria, out string pOutMessage)
        {
            string whereStr = string.Empty;
            pOutMessage = string.Empty;

            bool whereAdded = false;

            whereStr = " WHERE Firstname <> 'Blocked'  AND Lastname <> 'Out of Service'  AND C.ContactID != " + 1 +
                       " AND C.IsActive=" + DatabaseHandler.SQLBoolean(true);
            whereStr += " AND (";

            if (!string.IsNullOrEmpty(pCriteria.FirstName))
            {
                whereStr += "C.Firstname LIKE '%" + cleanSearchStr(pCriteria.FirstName) + "%'";
                whereAdded = true;
            }

            if (!string.IsNullOrEmpty(pCriteria.LastName))
            {
                whereStr += (whereAdded ? " OR " : "") + "C.Lastname LIKE '%" + cleanSearchStr(pCriteria.LastName) + "%'";
                whereAdded = true;
            }

            if (!string.IsNullOrEmpty(pCriteria.CellNumber))
            {
                whereStr += (whereAdded ? " OR " : "") + "C.TelNumberCell LIKE '%" + cleanSearchStr(pCriteria.CellNumber) + "%'";
                whereAdded = true;
            }

            if (!string.IsNullOrEmpty(pCriteria.TelNumber))
            {
                whereStr += (whereAdded ? " OR " : "") + "C.TelNumberHome LIKE '%" + cleanSearchStr(pCriteria.TelNumber) + "%'";
                // A phone term is matched against both home and work numbers. This second OR needs
                // no check because the home term was just added.
                whereStr += " OR " + "C.TelNumberWork LIKE '%" + cleanSearchStr(pCriteria.TelNumber) + "%'";
                whereAdded = true;
            }

            if (!string.IsNullOrEmpty(pCriteria.EmailAddress))
            {
                whereStr += (whereAdded ? " OR " : "") + "C.EmailAddress LIKE '%" + cleanSearchStr(pCriteria.EmailAddress) + "%'";
                whereAdded = true;
            }

            // Address is dereferenced without a null check, so the criteria must carry an Address
            // object.
            if (!string.IsNullOrEmpty(pCriteria.Address.Province))
            {
                whereStr += (whereAdded ? " OR " : "") + "C.AddressHomeProv LIKE '%" + cleanSearchStr(pCriteria.Address.Province) + "%'";
                whereAdded = true;
            }

            if (!string.IsNullOrEmpty(pCriteria.Address.City))
            {
                whereStr += (whereAdded ? " OR " : "") + "C.AddressHomeCity LIKE '%" + cleanSearchStr(pCriteria.Address.City) + "%'";
                whereAdded = true;
            }

            if (!string.IsNullOrEmpty(pCriteria.Address.StreetAddress))
            {
                whereStr += (whereAdded ? " OR " : "") + "C.AddressHomeAddress LIKE '%" + cleanSearchStr(pCriteria.Address.StreetAddress) + "%'";
                whereAdded = true;
            }

            if (!string.IsNullOrEmpty(pCriteria.Address.Code))
            {
                whereStr += (whereAdded ? " OR " : "") + "C.AddressHomeCode LIKE '%" + cleanSearchStr(pCriteria.Address.Code) + "%'";
                whereAdded = true;
            }

            whereStr += ")";

            whereStr += " ORDER BY C.ContactID";

            return whereStr;
        }

        /// <summary>
        /// Returns a two-item list: the delivery's special requirements, then a text of the tab's
        /// uncancelled product lines. Each line reads 'quantity x comments' (for example, Quantity
        /// 2 with 'Burger' gives '2 x Burger'), followed by its POS comment lines and nested
        /// modifiers. Lines whose Comments start with '*' are not listed at the top level.
        /// </summary>
        public static async Task<List<string>> GetPreviousPOSDeliveryTexts(int pDeliveryID)
        {
            string specialRequirements = string.Empty;
            string previousOrderText = string.Empty;

            var delivery = await LoadByDeliveryID(pDeliveryID);
            specialRequirements = delivery.SpecialRequirements;

            var prevposorder = await SdhTransaction.LoadTransactions("WHERE PosTabID="
                                                                     + delivery.PosTabID + " AND ProductID IS NOT NULL AND Cancel_TransactionID IS NULL");

            if (prevposorder != null)
            {
                foreach (var pr in prevposorder)
                {
                    if (!pr.Comments.StartsWith("*"))
                    {
                        // A newline is added only between entries, so the text never starts with
                        // one.
                        previousOrderText += (previousOrderText.Length <= 0 ? "" : "\n") + pr.Quantity + " x " + pr.Comments;

                        if (!string.IsNullOrEmpty(pr.POSComment))
                        {
                            var posCom = pr.POSComment.Split('\n');
                            foreach (var po in posCom)
                                previousOrderText += "\n" + po;
                        }

                        previousOrderText += printModifiers(prevposorder, pr.TransactionID);
                    }
                }
            }

            return new List<string> {specialRequirements, previousOrderText};
        }

        /// <summary>
        /// Collects every transaction whose Modifier_TransactionID equals pTranID, scanning the
        /// whole list for each call. Each match adds one line with its quantity, followed by its
        /// POS comment lines, each trimmed and cut to 37 characters. Returns an empty string for a
        /// null list or when nothing matches.
        /// </summary>
        private static string printModifiers(List<SdhTransactionModel> pTrans, int pTranID)
        {
            string modifiers = string.Empty;

            if (pTrans != null)
            {
                string mod;
                string quan = "";

                for (int i = 0; i < pTrans.Count; i++)
                {
                    SdhTransactionModel o = pTrans[i];

                    if (o.Modifier_TransactionID == pTranID)
                    {
                        mod = o.Comments.Trim();
                        quan = o.Quantity + " X ";
                        int starIndex = 0;

                        // The quantity goes right after the first '*' if there is one, otherwise
                        // at the start. For example, '*No onion' with quantity 1 becomes '*1 X No
                        // onion', and 'Extra cheese' becomes '1 X Extra cheese'.
                        if (mod.Contains("*")) starIndex = mod.IndexOf("*") + 1;

                        // Comments are cut to 34 characters before the quantity is inserted, so
                        // the printed line can be longer than 34.
                        if (mod.Length > 34)
                        {
                            mod = mod.Substring(0, 34);
                            modifiers += "\n" + mod.Insert(starIndex, quan);
                        }
                        else
                        {
                            modifiers += "\n" + mod.Insert(starIndex, quan);
                        }

                        // Only an empty string skips the POS comment block.
                        if (o.POSComment != "")
                        {
                            var poscont = o.POSComment.Split('\n');

                            foreach (var pos in poscont)
                            {
                                if (pos.Trim().Length > 37)
                                {
                                    modifiers += "\n" + pos.Trim().Substring(0, 37);
                                }
                                else
                                {
                                    modifiers += "\n" + pos.Trim();
                                }
                            }
                        }

                        // The recursion runs inside the match, so a modifier's own modifiers print
                        // directly after its lines, one level deeper each time.
                        modifiers += printModifiers(pTrans, o.TransactionID);
                    }
                }
            }

            return modifiers;
        }
    }
}
