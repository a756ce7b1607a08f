/*
 * Loads uploaded Excel workbooks into the venue database: contacts (with optional reservations,
 * extra guests and payments), company accounts, products, and general-ledger code mappings. Each
 * entry point wraps the uploaded bytes in a MemoryStream, opens the first worksheet with
 * ClosedXML, and flattens a fixed-width cell range into a DataTable of strings through import. It
 * then walks that table row by row, reading cells by fixed column index through getValue. Each row
 * sits in its own try/catch, so a failing row is logged and the loop goes on to the next one. The
 * static workbook, worksheet and product-list fields are reassigned by every call and hold
 * whatever the most recent import left there, while reference data such as titles, countries and
 * payment types comes from SdlCache for the active venue.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Database_Imports
{
    /// <summary>
    /// Static-only class: callers use PostImportedFile for contact and company sheets,
    /// ImportProducts for product sheets and ImportGLCodes for ledger mappings; the private helpers
    /// getValue, import and getDateValue are shared by all of them and hold no state of their own.
    /// </summary>
    public class ImportDatabaseActivities
    {
        /// <summary>
        /// Workbook opened by the latest import call; every entry point replaces it before reading,
        /// so its value between calls is whatever the last import loaded.
        /// </summary>
        private static XLWorkbook mWorkBook;
        /// <summary>
        /// First worksheet of mWorkBook; ClosedXML numbers worksheets from 1, so Worksheet(1) is
        /// the leftmost sheet, and it is the only sheet any import reads.
        /// </summary>
        private static IXLWorksheet mWorkSheet;
        /// <summary>
        /// Result holder for ImportProducts; both of its lists are replaced with new empty lists at
        /// the start of each call and then filled with products that were created and products
        /// whose names already existed.
        /// </summary>
        private static ImportedProductsStruct mProductList;

        /// <summary>
        /// Routes an uploaded spreadsheet to the contact or company importer based on pImportDocID
        /// and returns that importer's success flag. Files whose name does not end in ".xlsx" or
        /// ".xls", and document types other than the two handled cases, return false without
        /// reading any cells. The importers catch and log their own errors, so the catch here
        /// mostly sees failures from building the stream or checking the name.
        /// </summary>
        public static async Task<bool> PostImportedFile(PostedFile pFile, ImportedDocTypes pImportDocID, int pActiveUserID)
        {
            // Stays false for rejected file names and unhandled document types, so the caller
            // cannot tell those cases apart from an import in which no row succeeded.
            var lReturn = false;

            try
            {
                // The stream is built from the raw upload bytes before the extension test, so a
                // null Data array fails here and lands in the catch below rather than being
                // rejected quietly.
                Stream lStream = new MemoryStream(pFile.Data);
                // EndsWith with a plain string is case-sensitive, so a name such as "REPORT.XLSX"
                // fails this test and the method returns false with nothing imported.
                if (pFile.FileName.EndsWith(".xlsx") || pFile.FileName.EndsWith(".xls"))
                {
                    // Only the two master-data types have a branch; any other enum value falls to
                    // default and leaves lReturn false.
                    switch (pImportDocID)
                    {
                        case ImportedDocTypes.MasterContactData:
                            //contact
                            lReturn = await importContacts(lStream, pActiveUserID);
                            break;

                        case ImportedDocTypes.MasterCompanyData:
                            // Company rows become new accounts; there is no lookup for an existing
                            // account with the same name before saving.
                            lReturn = await importCompanies(lStream, pActiveUserID);
                            //company
                            break;
                        // Other document types are accepted silently and reported as an
                        // unsuccessful import.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The file name goes into the log text so failed uploads can be matched to their
                // source; the bare throw then rethrows the same exception with its stack trace
                // intact.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Error importing file: " + pFile.FileName, ex);
                throw;
            }

            return lReturn;
        }

        /// <summary>
        /// Imports contacts from up to 83 columns, one sheet row per contact. A row with neither
        /// first nor last name is skipped; otherwise the contact is looked up by first name, last
        /// name and email, and only when none is found is a new contact built from columns 0–19 and
        /// saved. When the contact exists or saves, and arrival, departure and room-type cells are
        /// filled, a reservation is built from columns 20–82 with booker, payer, rate, status,
        /// lookups, up to four extra guests and up to two payments. Returns true when at least one
        /// success was recorded for any row.
        /// </summary>
        private static async Task<bool> importContacts(Stream pStream, int pActiveUserID)
        {
            try
            {
                // Opening the workbook reads the whole stream; a corrupt or non-Excel payload
                // throws here and the outer catch turns that into a false result.
                mWorkBook = new XLWorkbook(pStream);
                mWorkSheet = mWorkBook.Worksheets.Worksheet(1);

                // LastRowUsed returns null on a sheet with no used cells, so an empty sheet throws
                // at RowNumber and the outer catch returns false.
                var rowUsed = mWorkSheet.LastRowUsed().RowNumber();

                // The range spans columns 1 to 83, giving ItemArray indexes 0 to 82; the highest
                // index read below is 82, so every fixed index in the loop exists even when
                // trailing cells are blank.
                var dt = import(mWorkSheet.Range(1, 1, rowUsed, 83));
                // Collects one flag per outcome rather than one per row: a row can add a true for
                // the main contact and another true for each extra guest, or a single false when
                // it is rejected.
                List<bool> successList = new List<bool>();

                if (dt != null)
                {
                    Methods.GetCurrentDate();

                    // Starts at index 0, so the first sheet row is treated as data exactly like
                    // every other row; a header row passes through the same name check and
                    // lookups.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        try
                        {
                            // Column 1 is first name and column 2 is last name; a row is rejected
                            // only when both are empty, so either one alone is enough to continue.
                            if (string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[1])) &&
                                string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[2])))
                            {
                                // The number in this message is dt.Rows.Count, the total number of
                                // rows in the sheet, not the position of the rejected row.
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Guest,
                                    "Could not import contact of " +
                                    dt.Rows.Count.ToString() +
                                    " -  No First and Last name specified");
                                successList.Add(false);
                                continue;
                            }

                            SdlContactModel contact = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                            string title = "";
                            // GuestExists gets -1, first name, last name, an empty string and the
                            // email from column 6; its result replaces the freshly built model, so
                            // everything after this works on the returned contact.
                            contact = await SdlContact.GuestExists(-1, getValue(dt.Rows[i].ItemArray[1]), getValue(dt.Rows[i].ItemArray[2]), "", getValue(dt.Rows[i].ItemArray[6]));
                            //Check for an existing Title or add a new one:
                            if (contact == null || contact.ContactID <= 0)
                            {
                                //new contact
                                contact.ContactID = -1;
                                // Column 0 holds the title text. A title found by exact name in
                                // the active-titles cache supplies its ID; an unknown title gets
                                // the next value of the SdlTitles sequence and is inserted as an
                                // active title; an empty cell uses the venue's default title.
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[0])))
                                {
                                    title = getValue(dt.Rows[i].ItemArray[0]);
                                    // Matching uses ==, so it is case-sensitive and exact: "Mr"
                                    // and "mr" are different titles, and the second would be
                                    // inserted as a new one.
                                    var cl = SdlCache.LuLookupTitlesActive.List.Find(T => T.name == title);
                                    if (cl != null)
                                    {
                                        contact.TitleID = cl.ID;
                                    }
                                    if (cl == null)
                                    {
                                        // if the Title does not exists, insert a new one
                                        contact.TitleID = await SdlSequence.GetNextValue("SdlTitles");
                                        // A database handle is opened only for this insert and
                                        // released by the using block as soon as the insert
                                        // finishes.
                                        using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                                        {
                                            // The title ID and name are formatted through DBUtils
                                            // helpers into the SQL text; the name has already had
                                            // apostrophes replaced by getValue before it reaches
                                            // SQLString.
                                            string sql = "INSERT INTO SdlTitles (TitleID,Name,IsActive) VALUES ("
                                                             + DBUtils.SQLSetIdStr(contact.TitleID)
                                                             + ", " + DBUtils.SQLString(title)
                                                             + ", " + DatabaseHandler.SQLBoolean(true) + ")";

                                            DB.CreateCommand(sql);
                                            DB.SetCommandTimeout(0);
                                            // A negative row count from ExecuteNonQuery counts as
                                            // a failed insert: the row records a false and
                                            // continue moves straight to the next sheet row, so
                                            // this contact is never saved. The sequence value
                                            // fetched above is used up either way.
                                            if (await DB.ExecuteNonQuery() < 0)
                                            {
                                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID,
                                                    LordaliaLogType.Guest,
                                                    "Could not insert title " + title + " of " +
                                                    dt.Rows.Count.ToString());
                                                successList.Add(false);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With no title in the row the venue default is used, so every
                                    // new contact leaves this block with a TitleID set.
                                    contact.TitleID = SdlCache.ActiveVenue.DefaultTitleID;
                                }
                                // Each of the following fields is copied only when its cell is
                                // non-empty; an empty cell leaves whatever value the contact model
                                // already held rather than clearing it.
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[1])))
                                {
                                    contact.Firstname = getValue(dt.Rows[i].ItemArray[1]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[2])))
                                {
                                    contact.Lastname = getValue(dt.Rows[i].ItemArray[2]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[3])))
                                {
                                    contact.TelNumberCell = getValue(dt.Rows[i].ItemArray[3]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[4])))
                                {
                                    contact.TelNumberHome = getValue(dt.Rows[i].ItemArray[4]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[5])))
                                {
                                    contact.TelNumberWork = getValue(dt.Rows[i].ItemArray[5]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[6])))
                                {
                                    contact.EmailAddress = getValue(dt.Rows[i].ItemArray[6]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[7])))
                                {
                                    // The country name in column 7 is resolved through
                                    // SdlCountry.CountryGet and its ID is read directly from the
                                    // result.
                                    contact.CountryID = SdlCountry.CountryGet(getValue(dt.Rows[i].ItemArray[7])).ID;
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[8])))
                                {
                                    contact.Comment = getValue(dt.Rows[i].ItemArray[8]);
                                }
                                // postalOk records whether the postal country in column 10
                                // resolved to a country with a non-zero ID. Country name,
                                // province, city and postal code are only written when it did; the
                                // street address in column 13 is written regardless.
                                var postalOk = false;
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[10])))
                                {
                                    var postAdd = SdlCountry.CountryGet(getValue(dt.Rows[i].ItemArray[10]));
                                    if (postAdd != null && postAdd.ID != 0)
                                    {
                                        contact.AddressPostalCntryID = postAdd.ID;
                                        postalOk = true;
                                    }
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[10])) && postalOk)
                                {
                                    contact.AddressPostalCntry = getValue(dt.Rows[i].ItemArray[10]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[11])) && postalOk)
                                {
                                    contact.AddressPostalProv = getValue(dt.Rows[i].ItemArray[11]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[12])) && postalOk)
                                {
                                    contact.AddressPostalCity = getValue(dt.Rows[i].ItemArray[12]);
                                }
                                // Unlike its neighbours this field does not test postalOk, so the
                                // street address is kept even when the postal country name did not
                                // resolve.
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[13])))
                                {
                                    contact.AddressPostalAddress = getValue(dt.Rows[i].ItemArray[13]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[14])) && postalOk)
                                {
                                    contact.AddressPostalCode = getValue(dt.Rows[i].ItemArray[14]);
                                }

                                // Same rule for the home address: column 15 must resolve to a
                                // country with a non-zero ID before country, province, city and
                                // code (columns 15–17 and 19) are stored, while the street in
                                // column 18 is stored either way.
                                bool homeOk = false;
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[15])))
                                {
                                    var logAdd = SdlCountry.CountryGet(getValue(dt.Rows[i].ItemArray[15]));
                                    if (logAdd != null && logAdd.ID != 0)
                                    {
                                        contact.AddressHomeCntryID = logAdd.ID;
                                        homeOk = true;
                                    }
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[15])) && homeOk)
                                {
                                    contact.AddressHomeCntry = getValue(dt.Rows[i].ItemArray[15]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[16])) && homeOk)
                                {
                                    contact.AddressHomeProv = getValue(dt.Rows[i].ItemArray[16]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[17])) && homeOk)
                                {
                                    contact.AddressHomeCity = getValue(dt.Rows[i].ItemArray[17]);
                                }
                                // Home street address is not gated on homeOk, matching how the
                                // postal street is handled.
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[18])))
                                {
                                    contact.AddressHomeAddress = getValue(dt.Rows[i].ItemArray[18]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[19])) && homeOk)
                                {
                                    contact.AddressHomeCode = getValue(dt.Rows[i].ItemArray[19]);
                                }

                                // Save returns the model that is used afterwards, so Saved and
                                // ContactID below come from the save result for new contacts and
                                // from the lookup result for existing ones.
                                contact = await SdlContact.Save(contact, pActiveUserID);
                                //create new reservation only if any arrivals/depatures-room type included 
                            };

                            // A contact counts as a success either when Save reported Saved or
                            // when it already has a positive ID, so a contact that was only found
                            // by GuestExists also counts and can get a reservation.
                            if (contact.Saved || contact.ContactID > 0)
                            {
                                successList.Add(true);

                                // A reservation is attempted only when arrival (column 20),
                                // departure (column 21) and room type (column 22) are all filled;
                                // any one of them empty leaves the row as a contact-only import.
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[20])) &&
                                    !string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[21])) &&
                                    !string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[22])))
                                {
                                    // Reservation failures are caught by this inner block and
                                    // logged without adding a false, because the contact itself
                                    // has already been counted as a success.
                                    try
                                    {
                                        var res = new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
                                        // Keeps the model's responsible user when it is above -1;
                                        // otherwise uses the venue interface user when that ID is
                                        // above 1, else -1. For example, a starting value of -1
                                        // with an interface user of 5 gives 5, and with an
                                        // interface user of 1 gives -1.
                                        res.ResponsibleUserID = res.ResponsibleUserID > -1 ? res.ResponsibleUserID : SdlCache.ActiveVenue.InterfaceUserID > 1 ? SdlCache.ActiveVenue.InterfaceUserID : -1;
                                        // Dates go through getDateValue, which reads day-first
                                        // text at fixed positions when the third character is a
                                        // slash or dash and falls back to DateTime.Parse
                                        // otherwise.
                                        res.DateArrival = getDateValue(dt.Rows[i].ItemArray[20]);
                                        res.DateDeparture = getDateValue(dt.Rows[i].ItemArray[21]);
                                        res.AgentAsked = true;
                                        // Column 9 supplies the reservation remarks; it sits in
                                        // the contact block of columns but is only used here.
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[9])))
                                        {
                                            res.Remarks = getValue(dt.Rows[i].ItemArray[9]);
                                        }

                                        // Only calendar dates are compared, so departure must be
                                        // at least one day after arrival; arrival and departure on
                                        // the same day, or reversed, logs and skips the
                                        // reservation. This continue moves the outer row loop on,
                                        // leaving the contact saved. It also guarantees at least
                                        // one night for the rate calculation further on.
                                        if (res.DateDeparture.Date <= res.DateArrival.Date)
                                        {
                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not import contact " + contact.Firstname + " " + contact.Lastname + " - Incorrect date format ");
                                            continue;
                                        }

                                        var roomtype = getValue(dt.Rows[i].ItemArray[22]);
                                        // The room type text in column 22 is mapped to a product
                                        // ID; no match (zero or negative) logs the guest's name
                                        // and the room text and skips the reservation.
                                        res.ProductID = SdhProduct.GetProductID(roomtype);
                                        if (res.ProductID <= 0)
                                        {
                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not import reservation for contact : " + contact.Firstname + " " + contact.Lastname + "\n could not find room :" + roomtype);
                                            continue;
                                        }

                                        // IsTempStorage is set true when
                                        // CountReservationsOnProduct finds one or more
                                        // reservations on the same product for the
                                        // arrival-to-departure span; the new model's own
                                        // ReservationID is passed along with two empty strings.
                                        res.IsTempStorage = await SdlVenueInfo.CountReservationsOnProduct(res.DateArrival, res.DateDeparture, "", "", res.ProductID, res.ReservationID) > 0;

                                        // Adults come from column 23 and default to 1 when empty;
                                        // Int16.Parse throws on text such as "two", which the
                                        // inner catch logs, abandoning the reservation for this
                                        // row.
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[23])))
                                        {
                                            res.Adults = Int16.Parse(getValue(dt.Rows[i].ItemArray[23]));
                                        }
                                        else
                                        {
                                            res.Adults = 1;
                                        }

                                        // Child counts in columns 24–26 are only set when present,
                                        // and parse with the same Int16 rules as adults.
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[24])))
                                        {
                                            res.Child1 = Int16.Parse(getValue(dt.Rows[i].ItemArray[24]));
                                        }

                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[25])))
                                        {
                                            res.Child2 = Int16.Parse(getValue(dt.Rows[i].ItemArray[25]));
                                        }

                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[26])))
                                        {
                                            res.Child3 = Int16.Parse(getValue(dt.Rows[i].ItemArray[26]));
                                        }

                                        // Booker details: column 27 is the booked-by account name
                                        // and columns 28–29 the booker's first and last name.
                                        // Nothing here runs when column 27 is empty, so names
                                        // without an account are ignored.
                                        SdlContactModel bookedBy = null;
                                        var bookedByFirstName = getValue(dt.Rows[i].ItemArray[28]);
                                        var bookedByLastName = getValue(dt.Rows[i].ItemArray[29]);
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[27])))
                                        {
                                            // AccountExists looks the account up by name; an
                                            // mAccountID above zero means it already exists.
                                            AccountsStruct poBookedByAccount = await GarletorAccount.AccountExists(getValue(dt.Rows[i].ItemArray[27]));
                                            if (poBookedByAccount.mAccountID > 0)
                                            {
                                                if (!string.IsNullOrEmpty(bookedByFirstName) && !string.IsNullOrEmpty(bookedByLastName))
                                                {
                                                    // The booker is looked up by name only, with empty
                                                    // strings for the other match arguments, and only
                                                    // when both names are present.
                                                    bookedBy = await SdlContact.GuestExists(-1, bookedByFirstName, bookedByLastName, "", "");
                                                }

                                                // OtherAccID is set to the existing account even
                                                // when no booker contact ends up linked.
                                                res.OtherAccID = poBookedByAccount.mAccountID;
                                                // A found contact is linked only if it belongs to
                                                // the same account; a contact with the same names
                                                // under a different account leads to a new contact
                                                // being created for this account instead.
                                                if (bookedBy != null && bookedBy.ContactID > 0 && bookedBy.AccountID == poBookedByAccount.mAccountID)
                                                {
                                                    res.BookedByContactID = bookedBy.ContactID;
                                                }
                                                else if (!string.IsNullOrEmpty(bookedByFirstName) && !string.IsNullOrEmpty(bookedByLastName))
                                                {
                                                    bookedBy = new SdlContactModel
                                                    {
                                                        Firstname = bookedByFirstName,
                                                        Lastname = bookedByLastName,
                                                        AccountID = poBookedByAccount.mAccountID,
                                                        VenueID = SdlCache.ActiveVenue.VenueID,
                                                        ContactTypeID = 3,
                                                    };
                                                    // The new booker contact is saved under the
                                                    // interface user, and its ID is taken from the model
                                                    // that Save returns.
                                                    res.BookedByContactID = (await SdlContact.Save(bookedBy, SdlCache.ActiveVenue.InterfaceUserID)).ContactID;
                                                }
                                            }
                                            else
                                            {
                                                //generate account
                                                var account = new SdlAccountModel()
                                                {
                                                    AccountTypeID = 3,
                                                    Name = getValue(dt.Rows[i].ItemArray[27]),
                                                    AccountContacts = new List<SdlContactModel>
                                                    {
                                                        bookedBy
                                                    }
                                                };
                                                // The return value of Save is not used; AccountID is
                                                // read from the same model object that was passed to
                                                // Save.
                                                await GarletorAccount.Save(account, SdlCache.ActiveVenue.InterfaceUserID);
                                                res.OtherAccID = account.AccountID;
                                                if (!string.IsNullOrEmpty(bookedByFirstName) && !string.IsNullOrEmpty(bookedByLastName))
                                                {
                                                    bookedBy = await SdlContact.GuestExists(-1, bookedByFirstName, bookedByLastName, "", "");
                                                    // Only when no contact with the booker's names
                                                    // exists is one created and linked; if a contact
                                                    // with those names is found, BookedByContactID is
                                                    // not assigned in this branch.
                                                    if (bookedBy.ContactID <= 0)
                                                    {
                                                        bookedBy = new SdlContactModel
                                                        {
                                                            Firstname = bookedByFirstName,
                                                            Lastname = bookedByLastName,
                                                            AccountID = account.AccountID,
                                                            ContactTypeID = 3,
                                                            VenueID = SdlCache.ActiveVenue.VenueID,
                                                        };
                                                        await SdlContact.Save(bookedBy, SdlCache.ActiveVenue.InterfaceUserID);
                                                        // BookedByContactID is read from the bookedBy object
                                                        // after Save rather than from Save's return value.
                                                        res.BookedByContactID = bookedBy.ContactID;
                                                    }
                                                }
                                            }
                                        }

                                        // The accommodation total in column 31 is parsed with
                                        // Decimal.Parse; zero and negative amounts are ignored,
                                        // and text that does not parse throws into the inner
                                        // catch.
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[31])))
                                        {
                                            var amt = Decimal.Parse(getValue(dt.Rows[i].ItemArray[31]));
                                            if (amt > 0)
                                            {
                                                res.AccommodationTotal = amt;
                                            }
                                        }

                                        // Column 30 names a rate. A known rate name supplies its
                                        // RateNameID; an unknown one sets RateNameID to 1 and
                                        // saves a custom rate whose per-adult amount is the total
                                        // divided by nights. For example, a total of 900 over 3
                                        // nights gives 300. The earlier date check means nights is
                                        // at least 1.
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[30])))
                                        {
                                            if (await SdhRateName.NameExists(getValue(dt.Rows[i].ItemArray[30])))
                                            {
                                                res.RateNameID = SdhRateName.LoadRateByName(getValue(dt.Rows[i].ItemArray[30])).RateNameID;
                                            }
                                            else
                                            {
                                                int noNights = (res.DateDeparture.Date - res.DateArrival.Date).Days;
                                                res.RateNameID = 1;
                                                var rateModel = new SdhCustomRateModel()
                                                {
                                                    RateType = 1,
                                                    Adultpp = res.AccommodationTotal / noNights,
                                                    CustomRateID = -1
                                                };
                                                // The saved custom rate's ID is linked to the
                                                // reservation alongside RateNameID.
                                                res.CustomRateID = (await SdhCustomRate.Save(rateModel)).CustomRateID;
                                            }
                                        }

                                        // Payer details follow the same rules as the booker:
                                        // column 32 is the payment account name and columns 33–34
                                        // the payer's names, but the results go to AgentID and
                                        // PaymentContactID.
                                        SdlContactModel payContact = null;
                                        string payByFirstName;
                                        string payByLastName;
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[32])))//Add Payment Account AccountName
                                        {
                                            AccountsStruct poPaymentAccount = await GarletorAccount.AccountExists(getValue(dt.Rows[i].ItemArray[32]));
                                            // payContact starts as a new, non-null model, so the
                                            // checks below are safe even when the names are
                                            // missing and GuestExists is never called.
                                            payContact = new SdlContactModel();
                                            payByFirstName = getValue(dt.Rows[i].ItemArray[33]);
                                            payByLastName = getValue(dt.Rows[i].ItemArray[34]);
                                            if (poPaymentAccount.mAccountID > 0)
                                            {
                                                if (!string.IsNullOrEmpty(payByFirstName) && !string.IsNullOrEmpty(payByLastName))
                                                {
                                                    payContact = await SdlContact.GuestExists(-1, payByFirstName, payByLastName, "", "");
                                                }

                                                res.AgentID = poPaymentAccount.mAccountID;
                                                // As with the booker, a found payer is reused only
                                                // when it belongs to the same payment account;
                                                // otherwise a new contact is created under that
                                                // account when both names are given.
                                                if (payContact != null && payContact.ContactID > 0 && payContact.AccountID == poPaymentAccount.mAccountID)
                                                {
                                                    res.PaymentContactID = payContact.ContactID;
                                                }
                                                else if (!string.IsNullOrEmpty(payByFirstName) && !string.IsNullOrEmpty(payByLastName))
                                                {
                                                    payContact = new SdlContactModel
                                                    {
                                                        Firstname = payByFirstName,
                                                        Lastname = payByLastName,
                                                        AccountID = poPaymentAccount.mAccountID,
                                                        VenueID = SdlCache.ActiveVenue.VenueID,
                                                        ContactTypeID = 3,
                                                    };
                                                    // The save result is discarded and PaymentContactID
                                                    // is read from payContact.
                                                    await SdlContact.Save(payContact, SdlCache.ActiveVenue.InterfaceUserID);
                                                    res.PaymentContactID = payContact.ContactID;
                                                }
                                            }
                                            else
                                            {
                                                //generate account
                                                var account = new SdlAccountModel()
                                                {
                                                    AccountTypeID = 3,
                                                    Name = getValue(dt.Rows[i].ItemArray[32]),
                                                    AccountContacts = new List<SdlContactModel>
                                                    {
                                                        bookedBy
                                                    }
                                                };
                                                // The new payment account's ID is read from the
                                                // object passed to Save and becomes the
                                                // reservation's AgentID.
                                                await GarletorAccount.Save(account, SdlCache.ActiveVenue.InterfaceUserID);
                                                res.AgentID = account.AccountID;
                                                if (!string.IsNullOrEmpty(payByFirstName) && !string.IsNullOrEmpty(payByLastName))
                                                {
                                                    payContact = await SdlContact.GuestExists(-1, payByFirstName, payByLastName, "", "");
                                                    // A new payer contact is created only when none
                                                    // exists with these names; a found contact is not
                                                    // linked as PaymentContactID in this branch.
                                                    if (payContact.ContactID <= 0)
                                                    {
                                                        payContact = new SdlContactModel
                                                        {
                                                            Firstname = payByFirstName,
                                                            Lastname = payByLastName,
                                                            AccountID = account.AccountID,
                                                            VenueID = SdlCache.ActiveVenue.VenueID,
                                                            ContactTypeID = 3,
                                                        };
                                                        await SdlContact.Save(payContact, SdlCache.ActiveVenue.InterfaceUserID);
                                                        res.PaymentContactID = payContact.ContactID;
                                                    }
                                                }
                                            }
                                        }

                                        // Column 41 is the business source, matched by exact name
                                        // against active referrals; an unknown name sets ReferalID
                                        // to 0, while an empty cell leaves the model's value
                                        // unchanged.
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[41])))
                                        {
                                            var businessSource = getValue(dt.Rows[i].ItemArray[41]);
                                            var referalModel = SdlCache.Referals.Find(referal => referal.IsActive && referal.Name == businessSource);
                                            if (referalModel != null)
                                            {
                                                res.ReferalID = referalModel.ReferalID;
                                            }
                                            else
                                            {
                                                res.ReferalID = 0;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[42])))
                                        {
                                            // Column 42 is converted with Convert.ToInt32; values
                                            // 0 to 4 are kept as they are and any other integer
                                            // becomes 0. Non-numeric text throws into the inner
                                            // catch, and an empty cell also gives 0.
                                            var ID = Convert.ToInt32(getValue(dt.Rows[i].ItemArray[42]));
                                            switch (ID)
                                            {
                                                case 0: res.ReservationStatusID = 0; break;
                                                case 1: res.ReservationStatusID = 1; break;
                                                case 2: res.ReservationStatusID = 2; break;
                                                case 3: res.ReservationStatusID = 3; break;
                                                case 4: res.ReservationStatusID = 4; break;
                                                default: res.ReservationStatusID = 0; break;
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationStatusID = 0;
                                        }
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[43])))
                                        {
                                            // Column 43 is matched by exact name against active
                                            // market categories; no match stores 0. The filtered
                                            // list is rebuilt for every row that has a value.
                                            var mar_cat = SdlCache.MarketCategories.Where(R => R.IsActive).ToList()
                                                .Find(C => C.Name == getValue(dt.Rows[i].ItemArray[43]));
                                            if (mar_cat != null)
                                            {
                                                res.MarketCatID = mar_cat.MarketCategoryID;
                                            }
                                            else
                                            {
                                                res.MarketCatID = 0;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[44])))
                                        {
                                            // Columns 44 and 46 are copied as free text, while
                                            // column 45 must match an active reservation-text
                                            // entry by name and otherwise stores 0.
                                            res.UserText1 = getValue(dt.Rows[i].ItemArray[44]);
                                        }
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[45])))
                                        {
                                            var res_3 = SdlCache.ReservationText3s.Where(R => R.IsActive).ToList()
                                                .Find(C => C.Name == getValue(dt.Rows[i].ItemArray[45]));
                                            if (res_3 != null)
                                            {
                                                res.ReservationText3ID = res_3.ReservationText3ID;
                                            }
                                            else
                                            {
                                                res.ReservationText3ID = 0;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[46])))
                                        {
                                            res.UserText3 = getValue(dt.Rows[i].ItemArray[46]);
                                        }

                                        // The main contact is attached before the extra guests, so
                                        // it is the first contact added to the reservation.
                                        await SdhReservation.AddContact(res, contact.ContactID);

                                        //add guest 2
                                        SdlContactModel guestContact1 = await SdlContact.GuestExists(-1, getValue(dt.Rows[i].ItemArray[48]), getValue(dt.Rows[i].ItemArray[49]), "", getValue(dt.Rows[i].ItemArray[53]));
                                        // The second guest uses columns 47–55: title, first name,
                                        // last name, cell, home and work phone, email, country and
                                        // comment. The lookup uses the names in 48–49 and the
                                        // email in 53, and only a guest not found this way is
                                        // built from the row and saved.
                                        if (guestContact1 == null || guestContact1.ContactID <= 0)
                                        {
                                            string title2 = "";
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[47])))
                                            {
                                                title2 = getValue(dt.Rows[i].ItemArray[47]);
                                                var cl = SdlCache.LuLookupTitlesActive.List.Find(T => T.name == title2);
                                                if (cl != null)
                                                {
                                                    // A found title's ID is written straight onto the
                                                    // model returned by GuestExists; the title rules are
                                                    // the same as for the main contact, including
                                                    // inserting unknown titles into SdlTitles.
                                                    guestContact1.TitleID = cl.ID;
                                                }
                                                if (cl == null)
                                                {
                                                    // if the Title does not exists, insert a new one
                                                    guestContact1.TitleID = await SdlSequence.GetNextValue("SdlTitles");
                                                    using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                                                    {
                                                        string sql = "INSERT INTO SdlTitles (TitleID,Name,IsActive) VALUES ("
                                                         + DBUtils.SQLSetIdStr(guestContact1.TitleID)
                                                         + ", " + DBUtils.SQLString(title2)
                                                         + ", " + DatabaseHandler.SQLBoolean(true) + ")";

                                                        DB.CreateCommand(sql);
                                                        DB.SetCommandTimeout(0);
                                                        if (await DB.ExecuteNonQuery() < 0)
                                                        {
                                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Guest, "Could not insert title 2 " + title2 + " of " + dt.Rows.Count.ToString());
                                                            successList.Add(false);
                                                            // This continue leaves the outer row loop entirely,
                                                            // so a failed title insert here also skips the
                                                            // remaining guests and the reservation save for this
                                                            // row.
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                guestContact1.TitleID = SdlCache.ActiveVenue.DefaultTitleID;
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[48])))
                                            {
                                                guestContact1.Firstname = getValue(dt.Rows[i].ItemArray[48]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[49])))
                                            {
                                                guestContact1.Lastname = getValue(dt.Rows[i].ItemArray[49]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[50])))
                                            {
                                                guestContact1.TelNumberCell = getValue(dt.Rows[i].ItemArray[50]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[51])))
                                            {
                                                guestContact1.TelNumberHome = getValue(dt.Rows[i].ItemArray[51]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[52])))
                                                guestContact1.TelNumberWork = getValue(dt.Rows[i].ItemArray[52]);
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[53])))
                                            {
                                                guestContact1.EmailAddress = getValue(dt.Rows[i].ItemArray[53]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[54])))
                                            {
                                                guestContact1.CountryID = SdlCountry.CountryGet(getValue(dt.Rows[i].ItemArray[54])).ID;
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[55])))
                                            {
                                                guestContact1.Comment = getValue(dt.Rows[i].ItemArray[55]);
                                            }
                                            guestContact1 = await SdlContact.Save(guestContact1, pActiveUserID);
                                        }
                                        // A guest that is found or saved adds a true to
                                        // successList and is attached to the reservation; a guest
                                        // that fails to save is left out without a false being
                                        // recorded.
                                        if (guestContact1.Saved || guestContact1.ContactID > 0)
                                        {
                                            successList.Add(true);
                                            await SdhReservation.AddContact(res, guestContact1.ContactID);
                                        }

                                        //add guest 3
                                        SdlContactModel guestContact2 = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                                        // The third guest reads columns 56–64 in the same order as
                                        // the second guest, matched on the names in 57–58 and the
                                        // email in 62.
                                        guestContact2 = await SdlContact.GuestExists(-1, getValue(dt.Rows[i].ItemArray[57]), getValue(dt.Rows[i].ItemArray[58]), "", getValue(dt.Rows[i].ItemArray[62]));
                                        if (guestContact2 == null || guestContact2.ContactID <= 0)
                                        {
                                            string title3 = "";
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[56])))
                                            {
                                                title3 = getValue(dt.Rows[i].ItemArray[56]);
                                                var cl = SdlCache.LuLookupTitlesActive.List.Find(T => T.name == title3);
                                                if (cl != null)
                                                {
                                                    guestContact2.TitleID = cl.ID;
                                                }
                                                if (cl == null)
                                                {
                                                    // if the Title does not exists, insert a new one
                                                    guestContact2.TitleID = await SdlSequence.GetNextValue("SdlTitles");
                                                    using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                                                    {
                                                        string sql = "INSERT INTO SdlTitles (TitleID,Name,IsActive) VALUES ("
                                                         + DBUtils.SQLSetIdStr(guestContact2.TitleID)
                                                         + ", " + DBUtils.SQLString(title3)
                                                         + ", " + DatabaseHandler.SQLBoolean(true) + ")";
                                                        DB.CreateCommand(sql);
                                                        DB.SetCommandTimeout(0);

                                                        if (await DB.ExecuteNonQuery() < 0)
                                                        {
                                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Guest, "Could not insert title 2 " + title3 + " of " + dt.Rows.Count.ToString());
                                                            successList.Add(false);
                                                            // As with the second guest, a failed title insert
                                                            // ends processing of the whole row, including the
                                                            // reservation save.
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                guestContact2.TitleID = SdlCache.ActiveVenue.DefaultTitleID;
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[57])))
                                            {
                                                guestContact2.Firstname = getValue(dt.Rows[i].ItemArray[57]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[58])))
                                            {
                                                guestContact2.Lastname = getValue(dt.Rows[i].ItemArray[58]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[59])))
                                            {
                                                guestContact2.TelNumberCell = getValue(dt.Rows[i].ItemArray[59]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[60])))
                                            {
                                                guestContact2.TelNumberHome = getValue(dt.Rows[i].ItemArray[60]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[61])))
                                                guestContact2.TelNumberWork = getValue(dt.Rows[i].ItemArray[61]);
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[62])))
                                            {
                                                guestContact2.EmailAddress = getValue(dt.Rows[i].ItemArray[62]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[63])))
                                            {
                                                guestContact2.CountryID = SdlCountry.CountryGet(getValue(dt.Rows[i].ItemArray[63])).ID;
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[64])))
                                            {
                                                guestContact2.Comment = getValue(dt.Rows[i].ItemArray[64]);
                                            }
                                            guestContact2 = await SdlContact.Save(guestContact2, pActiveUserID);
                                        }
                                        if (guestContact2.Saved || guestContact2.ContactID > 0)
                                        {
                                            successList.Add(true);
                                            await SdhReservation.AddContact(res, guestContact2.ContactID);
                                        }

                                        //add guest 4 
                                        SdlContactModel guestContact3 = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                                        // The fourth guest reads columns 65–73 in the same layout,
                                        // matched on the names in 66–67 and the email in 71.
                                        guestContact3 = await SdlContact.GuestExists(-1, getValue(dt.Rows[i].ItemArray[66]), getValue(dt.Rows[i].ItemArray[67]), "", getValue(dt.Rows[i].ItemArray[71]));
                                        if (guestContact3 == null || guestContact3.ContactID <= 0)
                                        {
                                            string title4 = "";
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[65])))
                                            {
                                                title4 = getValue(dt.Rows[i].ItemArray[65]);
                                                var cl = SdlCache.LuLookupTitlesActive.List.Find(T => T.name == title4);
                                                if (cl != null)
                                                {
                                                    guestContact3.TitleID = cl.ID;
                                                }
                                                if (cl == null)
                                                {
                                                    // if the Title does not exists, insert a new one
                                                    guestContact3.TitleID = await SdlSequence.GetNextValue("SdlTitles");
                                                    using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                                                    {
                                                        string sql = "INSERT INTO SdlTitles (TitleID,Name,IsActive) VALUES ("
                                                         + DBUtils.SQLSetIdStr(guestContact3.TitleID)
                                                         + ", " + DBUtils.SQLString(title4)
                                                         + ", " + DatabaseHandler.SQLBoolean(true) + ")";

                                                        DB.CreateCommand(sql);
                                                        DB.SetCommandTimeout(0);
                                                        if (await DB.ExecuteNonQuery() < 0)
                                                        {
                                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not insert title 4 " + title4 + " of " + dt.Rows.Count.ToString());
                                                            successList.Add(false);
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                guestContact3.TitleID = SdlCache.ActiveVenue.DefaultTitleID;
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[66])))
                                            {
                                                guestContact3.Firstname = getValue(dt.Rows[i].ItemArray[66]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[67])))
                                            {
                                                guestContact3.Lastname = getValue(dt.Rows[i].ItemArray[67]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[68])))
                                            {
                                                guestContact3.TelNumberCell = getValue(dt.Rows[i].ItemArray[68]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[69])))
                                            {
                                                guestContact3.TelNumberHome = getValue(dt.Rows[i].ItemArray[69]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[70])))
                                                guestContact3.TelNumberWork = getValue(dt.Rows[i].ItemArray[70]);
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[71])))
                                            {
                                                guestContact3.EmailAddress = getValue(dt.Rows[i].ItemArray[71]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[72])))
                                            {
                                                guestContact3.CountryID = SdlCountry.CountryGet(getValue(dt.Rows[i].ItemArray[72])).ID;
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[73])))
                                            {
                                                guestContact3.Comment = getValue(dt.Rows[i].ItemArray[73]);
                                            }
                                            guestContact3 = await SdlContact.Save(guestContact3, pActiveUserID);
                                        }
                                        if (guestContact3.Saved || guestContact3.ContactID > 0)
                                        {
                                            successList.Add(true);
                                            await SdhReservation.AddContact(res, guestContact3.ContactID);
                                        }

                                        //add guest 5
                                        SdlContactModel payContact2 = new SdlContactModel(SdlCache.ActiveVenue.VenueID);
                                        // The last extra guest reads columns 74–82 in the same
                                        // layout as the other guests, matched on the names in
                                        // 75–76 and the email in 80; it is attached as an ordinary
                                        // guest.
                                        payContact2 = await SdlContact.GuestExists(-1, getValue(dt.Rows[i].ItemArray[75]), getValue(dt.Rows[i].ItemArray[76]), "", getValue(dt.Rows[i].ItemArray[80]));
                                        if (payContact2 == null || payContact2.ContactID <= 0)
                                        {
                                            string title5 = "";
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[74])))
                                            {
                                                title5 = getValue(dt.Rows[i].ItemArray[74]);
                                                var cl = SdlCache.LuLookupTitlesActive.List.Find(T => T.name == title5);
                                                if (cl != null)
                                                {
                                                    payContact2.TitleID = cl.ID;
                                                }
                                                if (cl == null)
                                                {
                                                    // if the Title does not exists, insert a new one
                                                    payContact2.TitleID = await SdlSequence.GetNextValue("SdlTitles");
                                                    using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                                                    {
                                                        string sql = "INSERT INTO SdlTitles (TitleID,Name,IsActive) VALUES ("
                                                         + DBUtils.SQLSetIdStr(payContact2.TitleID)
                                                         + ", " + DBUtils.SQLString(title5)
                                                         + ", " + DatabaseHandler.SQLBoolean(true) + ")";

                                                        DB.CreateCommand(sql);
                                                        DB.SetCommandTimeout(0);
                                                        if (await DB.ExecuteNonQuery() < 0)
                                                        {
                                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not insert title 2 " + title5 + " of " + dt.Rows.Count.ToString());
                                                            successList.Add(false);
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                payContact2.TitleID = SdlCache.ActiveVenue.DefaultTitleID;
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[75])))
                                            {
                                                payContact2.Firstname = getValue(dt.Rows[i].ItemArray[75]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[76])))
                                            {
                                                payContact2.Lastname = getValue(dt.Rows[i].ItemArray[76]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[77])))
                                            {
                                                payContact2.TelNumberCell = getValue(dt.Rows[i].ItemArray[77]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[78])))
                                            {
                                                payContact2.TelNumberHome = getValue(dt.Rows[i].ItemArray[78]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[79])))
                                                payContact2.TelNumberWork = getValue(dt.Rows[i].ItemArray[79]);
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[80])))
                                            {
                                                payContact2.EmailAddress = getValue(dt.Rows[i].ItemArray[80]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[81])))
                                            {
                                                payContact2.CountryID = SdlCountry.CountryGet(getValue(dt.Rows[i].ItemArray[81])).ID;
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[82])))
                                            {
                                                payContact2.Comment = getValue(dt.Rows[i].ItemArray[82]);
                                            }
                                            payContact2 = await SdlContact.Save(payContact2, pActiveUserID);
                                        }
                                        if (payContact2.Saved || payContact2.ContactID > 0)
                                        {
                                            successList.Add(true);
                                            await SdhReservation.AddContact(res, payContact2.ContactID);
                                        }

                                        //Add Deposit Date Type Default 
                                        res.DepositDateType = SdlCache.ActiveVenue.DepositDateType;

                                        // The reservation is saved only after all contacts are
                                        // attached and the venue's default deposit date type is
                                        // applied; the payments that follow need the ReservationID
                                        // returned here, so they are only attempted when the save
                                        // reports Saved.
                                        var result = await SdhReservation.Save(res, pActiveUserID);
                                        if (result.Saved)
                                        {
                                            string paymentType = String.Empty;
                                            string paymentDate = String.Empty;
                                            decimal paymentAmount = 0.0M;
                                            SdlPaymentTypeModel paymentTypeResult = null;
                                            // First payment: column 35 is the payment type name,
                                            // 36 the payment date text and 37 the amount. An
                                            // unknown type name is matched exactly against the
                                            // cached payment types and, when missing, a new
                                            // payment type is saved with user ID -1.
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[35])))
                                            {
                                                paymentType = getValue(dt.Rows[i].ItemArray[35]);
                                                paymentTypeResult = SdlCache.PaymentTypes.Find(pt => pt.Name == paymentType);
                                                if (paymentTypeResult == null)
                                                {
                                                    paymentTypeResult = await SdlPaymentType.Save(new SdlPaymentTypeModel() { Name = paymentType, Description = paymentType }, -1);
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[36])))
                                            {
                                                paymentDate = getValue(dt.Rows[i].ItemArray[36]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[37])))
                                            {
                                                // A comma in the amount is turned into a dot before
                                                // parsing, so "12,50" is parsed from "12.50"; text
                                                // without a comma is parsed as it stands.
                                                if (getValue(dt.Rows[i].ItemArray[37]).Contains(","))
                                                {
                                                    var newVal = getValue(dt.Rows[i].ItemArray[37]);
                                                    paymentAmount = Decimal.Parse(newVal.Replace(",", "."));
                                                }
                                                else
                                                {
                                                    paymentAmount = Decimal.Parse(getValue(dt.Rows[i].ItemArray[37]));
                                                }
                                            }

                                            // A transaction is written only when the payment type
                                            // resolved, the date is non-empty and the amount is
                                            // non-zero. The stored amount is always negative: 250
                                            // and -250 both become -250. The creation date is
                                            // parsed from the date text, the effective date is the
                                            // arrival, and AccountID is the payer account when
                                            // AgentID is positive, else -1.
                                            if (paymentTypeResult != null && !string.IsNullOrEmpty(paymentDate) && paymentAmount != 0)
                                            {
                                                await SdhTransaction.SaveResTran(new SdhTransactionModel()
                                                {
                                                    PaymentTypeID = paymentTypeResult.PaymentTypeID,
                                                    DateCreated = DateTime.Parse(paymentDate),
                                                    DateEffective = res.DateArrival,
                                                    Amount = -Math.Abs(Convert.ToDecimal(paymentAmount)),
                                                    ReservationID = result.ReservationID,
                                                    AccountID = res.AgentID > 0 ? res.AgentID : -1
                                                }, SdlCache.ActiveVenue.InterfaceUserID, DateTime.Parse(paymentDate));
                                            };
                                            // Second payment uses columns 38 (type), 39 (date) and
                                            // 40 (amount) with exactly the same matching, parsing
                                            // and sign rules as the first.
                                            string paymentType2 = String.Empty;
                                            string paymentDate2 = String.Empty;
                                            decimal paymentAmount2 = 0.0M;
                                            SdlPaymentTypeModel paymentTypeResult2 = null;
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[38])))
                                            {
                                                paymentType2 = getValue(dt.Rows[i].ItemArray[38]);
                                                paymentTypeResult2 = SdlCache.PaymentTypes.Find(pt => pt.Name == paymentType2);
                                                if (paymentTypeResult2 == null)
                                                {
                                                    paymentTypeResult2 = await SdlPaymentType.Save(new SdlPaymentTypeModel() { Name = paymentType2, Description = paymentType2 }, -1);
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[39])))
                                            {
                                                paymentDate2 = getValue(dt.Rows[i].ItemArray[39]);
                                            }
                                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[40])))
                                            {
                                                if (getValue(dt.Rows[i].ItemArray[40]).Contains(","))
                                                {
                                                    var newVal = getValue(dt.Rows[i].ItemArray[40]);
                                                    paymentAmount2 = Decimal.Parse(newVal.Replace(",", "."));
                                                }
                                                else
                                                {
                                                    paymentAmount2 = Decimal.Parse(getValue(dt.Rows[i].ItemArray[40]));
                                                }
                                            }
                                            if (paymentTypeResult2 != null && !string.IsNullOrEmpty(paymentDate2) && paymentAmount2 != 0)
                                            {
                                                await SdhTransaction.SaveResTran(new SdhTransactionModel()
                                                {
                                                    PaymentTypeID = paymentTypeResult2.PaymentTypeID,
                                                    DateCreated = DateTime.Parse(paymentDate2),
                                                    DateEffective = res.DateArrival,
                                                    Amount = -Math.Abs(Convert.ToDecimal(paymentAmount2)),
                                                    ReservationID = result.ReservationID,
                                                    AccountID = res.AgentID > 0 ? res.AgentID : -1
                                                }, SdlCache.ActiveVenue.InterfaceUserID, DateTime.Parse(paymentDate2));
                                            };

                                        }
                                        else
                                        {
                                            // A reservation that fails to save is logged with the
                                            // guest's name, but no false is recorded, since the
                                            // contact already counted as a success.
                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not import reservation for contact : " + contact.Firstname + " " + contact.Lastname);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any exception while building or saving the reservation
                                        // ends up here with an empty message; the contact and any
                                        // guests already saved stay in the database.
                                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                                    }
                                }
                            }
                            else
                            {
                                // Reached when the contact neither saved nor had a positive ID;
                                // this is the only path after the lookup that records a false for
                                // the row.
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not import contact : " + contact.Firstname + " " + contact.Lastname);
                                successList.Add(false);
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception anywhere else in the row, including a failed country
                            // lookup or a title insert error, is logged here and the row
                            // contributes no flag.
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                        }
                    }

                    // Find returns the first element equal to true, or default(bool), which is
                    // false, when there is none; so [false, true, false] gives true, and an empty
                    // list or all-false list gives false.
                    return successList.Find(a => a == true);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                {
                    // Errors while opening the workbook or reading the range end the import with
                    // false, even if nothing had been written yet.
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Imports company accounts from 17 columns. Every row with a name in column 0 becomes a
        /// new account with AccountTypeID 3; other columns add country, account number, VAT number,
        /// phone, fax, email, and postal and work addresses. Returns true when at least one account
        /// saved, counting saves rather than keeping per-row flags.
        /// </summary>
        private static async Task<bool> importCompanies(Stream pStream, int pActiveUserID)
        {
            // Counts accounts whose save reported Saved; the final result only tests whether it is
            // above zero.
            int saved = 0;
            try
            {
                // The same workbook, worksheet and range steps as the contact import, limited to
                // 17 columns so ItemArray indexes 0 to 16 exist.
                mWorkBook = new XLWorkbook(pStream);
                mWorkSheet = mWorkBook.Worksheets.Worksheet(1);

                var rowUsed = mWorkSheet.LastRowUsed().RowNumber();

                var dt = import(mWorkSheet.Range(1, 1, rowUsed, 17));
                var rows = dt.Rows.Count;

                if (dt != null)
                {
                    // Starts at row index 0, so the first sheet row is imported like the others
                    // when its first cell is filled.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        try
                        {
                            // Column 0 is the account name; rows without one are skipped with no
                            // log entry.
                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[0])))
                            {
                                SdlAccountModel AccountModel = new SdlAccountModel();
                                AccountModel.AccountTypeID = 3;
                                AccountModel.Name = getValue(dt.Rows[i].ItemArray[0]);
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[1])))
                                {
                                    // The country in column 1 is found by scanning the cached
                                    // countries for an exact, case-sensitive name match; the first
                                    // match wins and no match leaves CountryID unset.
                                    foreach (SdlCountryModel country in SdlCache.Countries)
                                    {
                                        if (country.Name == getValue(dt.Rows[i].ItemArray[1]))
                                        {
                                            AccountModel.CountryID = country.ID;
                                            break;
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[2])))
                                {
                                    AccountModel.AccountNumber = getValue(dt.Rows[i].ItemArray[2]);
                                }
                                // A VAT number in column 3 also marks the account as taxed;
                                // without one, Taxed keeps the model's default.
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[3])))
                                {
                                    AccountModel.VATRegNumber = getValue(dt.Rows[i].ItemArray[3]);
                                    AccountModel.Taxed = true;
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[4])))
                                {
                                    AccountModel.TelNo = getValue(dt.Rows[i].ItemArray[4]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[5])))
                                {
                                    AccountModel.FaxNo = getValue(dt.Rows[i].ItemArray[5]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[6])))
                                {
                                    AccountModel.EmailAddress = getValue(dt.Rows[i].ItemArray[6]);
                                }
                                // Postal country in column 7 uses the same exact-name scan; postal
                                // province, city, address and code (columns 8–11) are copied
                                // whether or not the country matched.
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[7])))
                                {
                                    foreach (SdlCountryModel country in SdlCache.Countries)
                                    {
                                        if (country.Name == getValue(dt.Rows[i].ItemArray[7]))
                                        {
                                            AccountModel.AddressPostalCntryID = country.ID;
                                            break;
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[8])))
                                {
                                    AccountModel.AddressPostalProv = getValue(dt.Rows[i].ItemArray[8]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[9])))
                                {
                                    AccountModel.AddressPostalCity = getValue(dt.Rows[i].ItemArray[9]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[10])))
                                {
                                    AccountModel.AddressPostalAddress = getValue(dt.Rows[i].ItemArray[10]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[11])))
                                {
                                    AccountModel.AddressPostalCode = getValue(dt.Rows[i].ItemArray[11]);
                                }

                                // Work address uses columns 12 to 16 with the same country scan
                                // and unconditional copying of the other parts.
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[12])))
                                {
                                    foreach (SdlCountryModel country in SdlCache.Countries)
                                    {
                                        if (country.Name == getValue(dt.Rows[i].ItemArray[12]))
                                        {
                                            AccountModel.AddressWorkCntryID = country.ID;
                                            break;
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[13])))
                                {
                                    AccountModel.AddressWorkProv = getValue(dt.Rows[i].ItemArray[13]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[14])))
                                {
                                    AccountModel.AddressWorkCity = getValue(dt.Rows[i].ItemArray[14]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[15])))
                                {
                                    AccountModel.AddressWorkAddress = getValue(dt.Rows[i].ItemArray[15]);
                                }
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[16])))
                                {
                                    AccountModel.AddressWorkCode = getValue(dt.Rows[i].ItemArray[16]);
                                }

                                // Save returns the account model that is checked for Saved; there
                                // is no lookup first, so importing the same sheet twice creates
                                // the accounts twice.
                                AccountModel = await GarletorAccount.Save(AccountModel, pActiveUserID);
                                if (AccountModel.Saved)
                                {
                                    saved += 1;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one company is logged and the loop moves on; that row
                            // simply does not add to the saved count.
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
            }
            // Any single saved account makes the import report success, even if most rows failed.
            return saved > 0;
        }

        /// <summary>
        /// Imports products from 15 columns. Each row needs a product type in column 0 and a
        /// product name in column 2; the type and the optional subcategory in column 1 are found by
        /// trimmed, case-insensitive name or created. A product whose name already exists goes to
        /// ExistingProducts; a new one gets its flags, prices, measurement and barcode from columns
        /// 3–14, is saved, linked to rates when sellable, and goes to AddedProducts.
        /// </summary>
        public static async Task<ImportedProductsStruct> ImportProducts(PostedFile pFile, ImportedDocTypes pImportDocID, int pActiveUserID)
        {
            // Both result lists are replaced rather than cleared, so lists returned by an earlier
            // call keep their contents.
            mProductList.AddedProducts = new List<SdhProductModel>();
            mProductList.ExistingProducts = new List<SdhProductModel>();

            // A non-Excel name returns the two freshly emptied lists without reading anything; the
            // extension test is case-sensitive.
            if (!pFile.FileName.EndsWith(".xlsx") && !pFile.FileName.EndsWith(".xls"))
            {
                return mProductList;
            }

            Stream lStream = new MemoryStream(pFile.Data);

            try
            {
                mWorkBook = new XLWorkbook(lStream);
                mWorkSheet = mWorkBook.Worksheets.Worksheet(1);

                var rowUsed = mWorkSheet.LastRowUsed().RowNumber();

                // The range covers columns 1 to 15, giving ItemArray indexes 0 to 14; all of them
                // are read for new products.
                var dt = import(mWorkSheet.Range(1, 1, rowUsed, 15));

                // Taken once per import, so every product type created in this run gets the same
                // creation date.
                var now = Methods.GetCurrentDate();

                if (dt != null)
                {
                    // Starts at row index 0, so the first sheet row is read as data; a header row
                    // with text in columns 0 and 2 would be treated as a product.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        try
                        {
                            // Rows without a product type or a product name are skipped silently,
                            // without being added to either result list.
                            if (string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[0])) || string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[2])))
                            {
                                continue;
                            }

                            SubCategoryModel subCategory = new SubCategoryModel();
                            SdhProductModel product = new SdhProductModel(SdlCache.ActiveVenue.VenueID);
                            SdhProductTypeModel productType = new SdhProductTypeModel();

                            // The creation time is fixed at 06:00:00 on the current date, whatever
                            // time the import runs; an import at 14:35 still stamps 06:00 of that
                            // day.
                            productType.DateCreated = new DateTime(now.Year, now.Month, now.Day, 6, 0, 0);
                            if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[0])))
                            {
                                productType.Name = getValue(dt.Rows[i].ItemArray[0]);
                                productType.Description = productType.Name;
                                bool exists = false;
                                if (SdlCache.ProductTypes != null)
                                {
                                    foreach (SdhProductTypeModel existingType in SdlCache.ProductTypes)
                                    {
                                        // Names are trimmed and compared ignoring case, so "
                                        // drinks " matches an existing "Drinks"; only the ID is
                                        // copied, and the name keeps the row's text.
                                        if (string.Compare(existingType.Name.Trim(), productType.Name.Trim(), true) == 0)
                                        {
                                            exists = true;
                                            productType.ProductTypeID = existingType.ProductTypeID;
                                            break;
                                        }
                                    }
                                }
                                if (!exists)
                                {
                                    productType.ProductTypeID = -1;
                                    productType.VenueID = SdlCache.ActiveVenue.VenueID;
                                    // A new product type is saved for the active venue; if the
                                    // save returns no positive ID the whole row is skipped without
                                    // being reported in either list.
                                    productType = await SdhProductType.Save(productType);
                                    if (productType.ProductTypeID <= 0)
                                    {
                                        continue;
                                    }
                                }
                                // The subcategory in column 1 is optional; when it is empty, the
                                // product receives the SubCategoryID that a new SubCategoryModel
                                // starts with.
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[1])))
                                {
                                    subCategory.Name = getValue(dt.Rows[i].ItemArray[1]);
                                    subCategory.Description = subCategory.Name;
                                    exists = false;
                                    if (SdlCache.SubCategories != null)
                                    {
                                        foreach (SubCategoryModel existingSubCategory in SdlCache.SubCategories)
                                        {
                                            // A subcategory only counts as existing when its
                                            // trimmed, case-insensitive name matches and it
                                            // belongs to the same product type, so the same
                                            // subcategory name under another type creates a new
                                            // one.
                                            if ((string.Compare(existingSubCategory.Name.Trim(), subCategory.Name.Trim(), true) == 0) && (existingSubCategory.ProductTypeID == productType.ProductTypeID))
                                            {
                                                exists = true;
                                                if (existingSubCategory.ProductTypeID == productType.ProductTypeID)
                                                {
                                                    subCategory.SubCategoryID = existingSubCategory.SubCategoryID;
                                                    break;
                                                }
                                                subCategory.SubCategoryID = -1;
                                                break;
                                            }
                                        }
                                    }
                                    if (!exists)
                                    {
                                        subCategory.SubCategoryID = -1;
                                        subCategory.ProductTypeID = productType.ProductTypeID;
                                        // A new subcategory is created under the resolved product
                                        // type, and the ID from the saved result is what the
                                        // product receives.
                                        subCategory = await SubCategory.Save(subCategory);
                                    }
                                }
                                product.SubCategoryID = subCategory.SubCategoryID;
                                product.ProductTypeID = productType.ProductTypeID;
                                if (!string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[2])))
                                {
                                    // Column 3 is the description; when it is empty the product
                                    // name is used as the description.
                                    product.Name = getValue(dt.Rows[i].ItemArray[2]);
                                    if (string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[3])))
                                    {
                                        product.Description = product.Name;
                                    }
                                    else
                                    {
                                        product.Description = getValue(dt.Rows[i].ItemArray[3]);
                                    }
                                    exists = false;
                                    if (SdlCache.Products != null)
                                    {
                                        foreach (SdhProductModel existingProduct in SdlCache.Products)
                                        {
                                            // Product existence is checked by trimmed,
                                            // case-insensitive name across all cached products,
                                            // regardless of type or subcategory, so a name reused
                                            // under a different type still lands in
                                            // ExistingProducts.
                                            if (string.Compare(existingProduct.Name.Trim(), product.Name.Trim(), true) == 0)
                                            {
                                                exists = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!exists)
                                    {
                                        bool isSold = false;
                                        bool isIssued = false;
                                        bool isStock = false;
                                        bool isRecipe = false;
                                        bool isBulk = false;
                                        string measurementType = string.Empty;
                                        string measurementName = string.Empty;
                                        string barCode = string.Empty;
                                        decimal price;
                                        // TryParse sets the out value to 0 when parsing fails, so
                                        // an empty or non-numeric price or cost price becomes 0
                                        // rather than throwing.
                                        Decimal.TryParse(getValue(dt.Rows[i].ItemArray[4]), out price);
                                        decimal costPrice;
                                        Decimal.TryParse(getValue(dt.Rows[i].ItemArray[5]), out costPrice);
                                        // Columns 6 to 11 are flags: any non-blank text counts as
                                        // yes, so a cell holding "no" or "0" still sets the flag,
                                        // and only an empty or all-space cell means no.
                                        isSold = !string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[6]).Trim());
                                        bool isPurchased = !string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[7]).Trim());
                                        isIssued = !string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[8]).Trim());
                                        isStock = !string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[9]).Trim());
                                        isRecipe = !string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[10]).Trim());
                                        isBulk = !string.IsNullOrEmpty(getValue(dt.Rows[i].ItemArray[11]).Trim());
                                        // The measurement type is trimmed and upper-cased before
                                        // the letter tests, so "v", "Vol" and "VOLUME" all read as
                                        // volume.
                                        measurementType = getValue(dt.Rows[i].ItemArray[12]).Trim().ToUpper();
                                        measurementName = getValue(dt.Rows[i].ItemArray[13]).Trim();
                                        barCode = getValue(dt.Rows[i].ItemArray[14]);
                                        // A product not flagged as sold is marked NeverSold and
                                        // keeps the model's default price; the sale price from
                                        // column 4 is applied only to sold products.
                                        product.NeverSold = !isSold;
                                        if (isSold)
                                        {
                                            product.Price = price;
                                        }
                                        if (isPurchased)
                                        {
                                            product.CanBePurchased = true;
                                            product.CostPrice = costPrice;
                                        }
                                        if (isIssued)
                                        {
                                            product.NeverIssued = false;
                                        }
                                        // The stock flag wins over the recipe flag: a row marked
                                        // as both becomes a stock item with IsRecipe false,
                                        // because the recipe branch requires that stock is not
                                        // set. A stock item also starts with a reorder level of 0.
                                        if (isStock)
                                        {
                                            product.IsStockItem = true;
                                            product.ReOrderLevel = 0;
                                            product.IsRecipe = false;
                                        }
                                        // A recipe product cannot be a stock item, purchasable or
                                        // bulk, even if those flags were set in the row.
                                        if (isRecipe && !isStock)
                                        {
                                            product.IsRecipe = true;
                                            product.IsStockItem = false;
                                            product.CanBePurchased = false;
                                            product.IsBulkProduct = false;
                                        }
                                        // Bulk needs the bulk flag, a measurement type, and
                                        // neither the sold nor the recipe flag. It then forces the
                                        // product to be purchasable and never sold, and issued
                                        // only when it is a stock item.
                                        if (isBulk && !string.IsNullOrEmpty(measurementType) && (!isSold && !isRecipe))
                                        {
                                            product.IsBulkProduct = true;
                                            product.CanBePurchased = true;
                                            product.NeverSold = true;
                                            product.NeverIssued = !isStock;
                                        }
                                        if (!string.IsNullOrEmpty(measurementType))
                                        {
                                            // amountInML holds millilitres for volumes and the
                                            // AmountInMG value for weights, since the same
                                            // variable is used for both lists and ends up as
                                            // SalesQuantity.
                                            int measType = -1;
                                            int measID = -1;
                                            int amountInML = 0;
                                            // "V" is tested before "W", so a type containing both
                                            // letters is treated as volume; a type containing
                                            // neither leaves measType at -1 and no measurement is
                                            // applied.
                                            if (measurementType.Contains("V"))
                                            {
                                                measType = 1;
                                                foreach (SdlProductVolumeModel volume in SdlCache.ProductVolumes)
                                                {
                                                    // Bulk products take the entry named "Unspecified"
                                                    // and ignore every other entry. Non-bulk products
                                                    // with no measurement name in column 13 take the
                                                    // first entry in the list, otherwise the entry whose
                                                    // name matches exactly.
                                                    if (isBulk && (volume.Name == "Unspecified"))
                                                    {
                                                        measID = volume.VolumeID;
                                                        amountInML = volume.AmountInML;
                                                        break;
                                                    }
                                                    if (!isBulk)
                                                    {
                                                        if (string.IsNullOrEmpty(measurementName))
                                                        {
                                                            measID = volume.VolumeID;
                                                            amountInML = volume.AmountInML;
                                                            break;
                                                        }
                                                        if (volume.Name == measurementName)
                                                        {
                                                            measID = volume.VolumeID;
                                                            amountInML = volume.AmountInML;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (measurementType.Contains("W"))
                                            {
                                                measType = 2;
                                                foreach (SdlProductWeightModel weight in SdlCache.ProductWeights)
                                                {
                                                    // Weights follow the same selection rules as
                                                    // volumes, using the cached weight list and its
                                                    // WeightID and AmountInMG.
                                                    if (isBulk && (weight.Name == "Unspecified"))
                                                    {
                                                        measID = weight.WeightID;
                                                        amountInML = weight.AmountInMG;
                                                        break;
                                                    }
                                                    if (!isBulk)
                                                    {
                                                        if (string.IsNullOrEmpty(measurementName))
                                                        {
                                                            measID = weight.WeightID;
                                                            amountInML = weight.AmountInMG;
                                                            break;
                                                        }
                                                        if (weight.Name == measurementName)
                                                        {
                                                            measID = weight.WeightID;
                                                            amountInML = weight.AmountInMG;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            // The measurement is applied only when both a type and
                                            // a positive ID were found; otherwise the product is
                                            // saved without one.
                                            if ((measType > 0) && (measID > 0))
                                            {
                                                product.SalesQuantity = amountInML;
                                                product.MeasurementTypeID = measType;
                                                product.MeasurementID = measID;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(barCode))
                                        {
                                            product.BarCode = barCode;
                                        }
                                        // The saved product replaces the local model; a failed
                                        // save or a non-positive ID skips the row without adding
                                        // it to either list.
                                        product = await SdhProduct.Save(product);
                                        if (!product.Saved || (product.ProductID <= 0))
                                        {
                                            continue;
                                        }

                                        if (!product.NeverSold)
                                        {
                                            if (SdlCache.RateNames != null)
                                            {
                                                // Sellable products are added to the venue's default
                                                // rate name or, when that ID is not in the list, to
                                                // the first rate name; First throws on an empty
                                                // list, and the row's catch then logs it after the
                                                // product has already been saved. The rate name is
                                                // saved only when the product was not already in it.
                                                SdhRateNameModel ratename = SdlCache.RateNames.Find(a => a.RateNameID == SdlCache.ActiveVenue.DefaultRateNameID) ?? SdlCache.RateNames.First();
                                                if (!ratename.ProductIDs.Contains(product.ProductID))
                                                {
                                                    ratename.ProductIDs.Add(product.ProductID);
                                                    ratename = await SdhRateName.Save(ratename);
                                                }
                                            }
                                            // Month rates are created with the product's sale
                                            // price and the venue's DefaultRateNameID, even when
                                            // the rate-name step above fell back to the first rate
                                            // name.
                                            await SdhMonthRates.AddNewProductRates(new SdhMonthRatesModel(), product.ProductID, -1, SdlCache.ActiveVenue.DefaultRateNameID, 12, product.Price);
                                        }

                                        // The product cache is reloaded after every new product,
                                        // so a later row in the same sheet with the same name
                                        // finds it in the existence check and goes to
                                        // ExistingProducts instead of being created twice.
                                        SdlCache.Products = await SdhProduct.LoadAll(false);
                                        mProductList.AddedProducts.Add(product);
                                        continue;
                                    }
                                    // ExistingProducts receives the model built from this row, not
                                    // the product already stored, so its IDs and flags reflect
                                    // only the sheet data.
                                    mProductList.ExistingProducts.Add(product);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged and left out of both lists; work already
                            // saved for it, such as a new product type or subcategory, stays.
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
            }

            // Returns the shared struct even after a failure while opening the workbook, in which
            // case both lists are empty.
            return mProductList;
        }

        /// <summary>
        /// Maps general-ledger accounts onto products, levies, payment types, expense types,
        /// product types and subcategories from a 14-column sheet whose first row is skipped. Each
        /// row names an item in column 0 and gives its GL account, description, numeric type,
        /// account type and an optional refund bank control payment type. Matched rows take the
        /// existing entry from GarletorGLCodesWeb, overwrite its GL fields and are kept once per
        /// key; afterwards, current entries not covered by the sheet are appended and the list is
        /// sorted.
        /// </summary>
        public static async Task<GarletorGLCodesWeb> ImportGLCodes(PostedFile pFile)
        {
            // The table model is built with a null argument and its TableData supplies both the
            // per-item entries that GetCodeInfo returns and the rows merged in after the loop.
            GarletorGLCodesWeb codesWeb = new GarletorGLCodesWeb(null);
            var glcodes = new List<SdlGLCodesWebModel.GLCodesTableRow>();

            try
            {
                // The stream is disposed as soon as the workbook constructor returns; everything
                // after that reads from the loaded workbook.
                using (var lStream = new MemoryStream(pFile.Data))
                {
                    mWorkBook = new XLWorkbook(lStream);
                }
                mWorkSheet = mWorkBook.Worksheets.Worksheet(1);

                var rowUsed = mWorkSheet.LastRowUsed().RowNumber();

                // The range covers 14 columns, although only indexes 0 to 5 are read below.
                var dt = import(mWorkSheet.Range(1, 1, rowUsed, 14));
                if (dt != null)
                {
                    // codeInfo is reused across rows; every case assigns it from GetCodeInfo
                    // before setting fields, so no values carry over from the previous row.
                    SdlGLCodesWebModel.GLCodesTableRow codeInfo = default;
                    // Products, levies, expense types and payment types are loaded once before the
                    // loop, so every row matches against the same snapshot.
                    var products = await SdhProduct.LoadAll(true);
                    var levies = await SdhLevies.LoadAll(true);
                    var expenses = await SdlExpenseType.LoadAll(true);
                    var payModels = await SdlPaymentType.LoadAll(true);

                    // Starting at 1 skips the first sheet row as a header; log messages therefore
                    // show the row index against Count - 1 data rows.
                    for (var rw = 1; rw < dt.Rows.Count; rw++)
                    {
                        try
                        {
                            var code = dt.Rows[rw].ItemArray[0] == null ? "" : dt.Rows[rw].ItemArray[0].ToString();
                            if (string.IsNullOrEmpty(code))
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not import GlCode " + rw.ToString() + " of " + (dt.Rows.Count - 1).ToString() + " -  No Lordalia Code specified");
                                continue;
                            }
                            var glAcc = (dt.Rows[rw].ItemArray[1] == null ? "" : dt.Rows[rw].ItemArray[1].ToString()).Trim();
                            var glAccDesc = (dt.Rows[rw].ItemArray[2] == null ? "" : dt.Rows[rw].ItemArray[2].ToString()).Trim();
                            // Column 3 is the mapping type; an empty cell becomes -1 and falls to
                            // the default case, while non-numeric text makes Convert.ToInt32 throw
                            // into the row's catch.
                            var glType = dt.Rows[rw].ItemArray[3] == null || string.IsNullOrEmpty(dt.Rows[rw].ItemArray[3].ToString()) ? -1 : Convert.ToInt32(dt.Rows[rw].ItemArray[3]);
                            var glAccType = (dt.Rows[rw].ItemArray[4] == null ? string.Empty : dt.Rows[rw].ItemArray[4].ToString()).Trim();
                            // The refund bank control name in column 5 is not trimmed, unlike the
                            // account fields read before it.
                            var refundBankCtrl = dt.Rows[rw].ItemArray[5] == null ? "" : dt.Rows[rw].ItemArray[5].ToString();
                            switch (glType)
                            {
                                // A code containing "(Purchases)" maps the purchase side of a
                                // product: the marker is removed and the rest trimmed for lookup,
                                // while Name keeps the full text. "Wine (Purchases)" looks up
                                // "Wine" as a purchase, and "Wine" alone maps its revenue.
                                case 1: // product revenue or purchases
                                    {
                                        var lordaliaCode = code;
                                        if (code.Contains("(Purchases)"))
                                        {
                                            code = code.Replace("(Purchases)", string.Empty).Trim();
                                        }
                                        var isPurchases = lordaliaCode.Contains("(Purchases)");
                                        // Purchase matches need a ProductID of at least 1000 and
                                        // either a purchase history or an active purchasable
                                        // product; revenue matches need existing transactions or
                                        // an active product that is sold.
                                        var product = products.Find(P => P.Name == code.Trim() && (isPurchases
                                            ? P.ProductID >= 1000 && (P.Purchased || P.IsActive && P.CanBePurchased)
                                            : P.TransExist || P.IsActive && !P.NeverSold));
                                        // Unlike the other types, an unmatched product is skipped
                                        // without a log entry.
                                        if (product == null || product.ProductID <= 0)
                                        {
                                            continue;
                                        }
                                        if (isPurchases)
                                        {
                                            // GetCodeInfo takes nine IDs with -1 for unused
                                            // positions; the product ID goes in the fifth position
                                            // for purchases and the first position for revenue.
                                            codeInfo = codesWeb.GetCodeInfo(-1, -1, -1, -1, product.ProductID, -1, -1, -1, -1);
                                        }
                                        else
                                        {
                                            codeInfo = codesWeb.GetCodeInfo(product.ProductID, -1, -1, -1, -1, -1, -1, -1, -1);
                                        }
                                        codeInfo.GLAccount = glAcc;
                                        codeInfo.GLAccountDescription = glAccDesc;
                                        codeInfo.GLAccountType = glAccType;
                                        codeInfo.Name = lordaliaCode;
                                        codeInfo.GLType = glType;
                                        codeInfo.ID = product.ProductID;
                                        codeInfo.ProductTypeName = SdhProduct.GetProductTypeName(product.ProductID);
                                        // RowFilter is 5 for purchases, 1 for a product that
                                        // SdhProduct.IsNonAccommodation reports as not
                                        // non-accommodation, and 2 otherwise; together with GLType
                                        // and ID it forms the duplicate key used below.
                                        if (isPurchases)
                                        {
                                            codeInfo.RowFilter = 5;
                                        }
                                        else if (!SdhProduct.IsNonAccommodation(product.ProductID))
                                        {
                                            codeInfo.RowFilter = 1;
                                        }
                                        else
                                        {
                                            codeInfo.RowFilter = 2;
                                        }
                                        // The first row for a given GLType, RowFilter and ID is
                                        // kept and later rows for the same key are ignored, so the
                                        // earliest mapping in the sheet wins.
                                        if (!glcodes.Any(G => G.GLType == codeInfo.GLType && G.RowFilter == codeInfo.RowFilter && G.ID == codeInfo.ID))
                                        {
                                            glcodes.Add(codeInfo);
                                        }
                                        continue;
                                    }

                                case 2: // levy
                                    {
                                        // Levies match by exact name among those that are active
                                        // or have transactions; a levy with no positive ID is
                                        // logged and skipped.
                                        var levy = levies.Find(L => L.mName == code && (L.mIsActive || L.mTransExist));
                                        if (levy.mLevyID <= 0)
                                        {
                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not import GlCode " + rw.ToString() + " of " + (dt.Rows.Count - 1).ToString() + " -  No Levy found matching name - " + code);
                                            continue;
                                        }
                                        codeInfo = codesWeb.GetCodeInfo(-1, -1, -1, levy.mLevyID, -1, -1, -1, -1, -1);
                                        codeInfo.GLAccount = glAcc;
                                        codeInfo.GLAccountDescription = glAccDesc;
                                        codeInfo.GLAccountType = glAccType;
                                        codeInfo.Name = code;
                                        codeInfo.GLType = glType;
                                        codeInfo.ID = levy.mLevyID;
                                        // Levies always use RowFilter 2, and their duplicate check
                                        // ignores RowFilter, keying on GLType and ID only.
                                        codeInfo.RowFilter = 2;
                                        if (!glcodes.Any(G => G.GLType == codeInfo.GLType && G.ID == codeInfo.ID))
                                        {
                                            glcodes.Add(codeInfo);
                                        }
                                        continue;
                                    }

                                case 3: // payment type
                                    {
                                        // Payment types match by exact name among active ones or
                                        // those with transactions.
                                        var periodPaymentModel = payModels.Find(P => P.Name == code && (P.IsActive || P.TransExist));
                                        if (periodPaymentModel == null || periodPaymentModel.PaymentTypeID <= 0)
                                        {
                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not import GlCode " + rw.ToString() + " of " + (dt.Rows.Count - 1).ToString() + " -  No PaymentType found matching name - " + code);
                                            continue;
                                        }
                                        codeInfo = codesWeb.GetCodeInfo(-1, periodPaymentModel.PaymentTypeID, -1, -1, -1, -1, -1, -1, -1);
                                        codeInfo.GLAccount = glAcc;
                                        codeInfo.GLAccountDescription = glAccDesc;
                                        codeInfo.GLAccountType = glAccType;
                                        codeInfo.Name = code;
                                        codeInfo.GLType = glType;
                                        codeInfo.ID = periodPaymentModel.PaymentTypeID;
                                        // Payment types shown as refunds get RowFilter 11, others
                                        // 3.
                                        codeInfo.RowFilter = periodPaymentModel.ShowAsRefund ? 11 : 3;
                                        // When column 5 names another payment type, its name and
                                        // ID are stored as the refund bank control, but only when
                                        // that name matches an active payment type or one with
                                        // transactions.
                                        if (!string.IsNullOrEmpty(refundBankCtrl))
                                        {
                                            // The variable is reused for the second lookup; the
                                            // mapped ID was already copied into codeInfo, so
                                            // replacing it here does not change the entry's own
                                            // ID.
                                            periodPaymentModel = payModels.Find(P => P.Name == refundBankCtrl && (P.IsActive || P.TransExist));
                                            if (periodPaymentModel != null && periodPaymentModel.PaymentTypeID > 0)
                                            {
                                                codeInfo.RefundBankCtrl = refundBankCtrl;
                                                codeInfo.RefundBankCtrlID = periodPaymentModel.PaymentTypeID;
                                            }
                                        }
                                        if (!glcodes.Any(G => G.GLType == codeInfo.GLType && G.ID == codeInfo.ID))
                                        {
                                            glcodes.Add(codeInfo);
                                        }
                                        continue;
                                    }

                                case 4: // expense type
                                    {
                                        var expenseName = code;
                                        // Expense types match by exact name among active ones or
                                        // those with transactions and always get RowFilter 4.
                                        var periodExpenseModel = expenses.Find(E => E.Name == code && (E.IsActive || E.TransExist));
                                        if (periodExpenseModel == null || periodExpenseModel.ExpenseTypeID <= 0)
                                        {
                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not import GlCode " + rw.ToString() + " of " + (dt.Rows.Count - 1).ToString() + " -  No ExpenseType found matching name - " + code);
                                            continue;
                                        }
                                        codeInfo = codesWeb.GetCodeInfo(-1, -1, periodExpenseModel.ExpenseTypeID, -1, -1, -1, -1, -1, -1);
                                        codeInfo.GLAccount = glAcc;
                                        codeInfo.GLAccountDescription = glAccDesc;
                                        codeInfo.GLAccountType = glAccType;
                                        codeInfo.Name = expenseName;
                                        codeInfo.GLType = glType;
                                        codeInfo.ID = periodExpenseModel.ExpenseTypeID;
                                        codeInfo.RowFilter = 4;
                                        if (!glcodes.Any(G => G.GLType == codeInfo.GLType && G.ID == codeInfo.ID))
                                        {
                                            glcodes.Add(codeInfo);
                                        }
                                        continue;
                                    }

                                // Product-type codes follow the same "(Purchases)" rule as
                                // products; the type is matched by exact name from
                                // SdlCache.ProductTypes and must have at least one loaded product
                                // meeting the purchase or revenue condition.
                                case 5: // product type
                                    {
                                        var lordaliaCode = code;
                                        if (code.Contains("(Purchases)"))
                                        {
                                            code = code.Replace("(Purchases)", string.Empty).Trim();
                                        }
                                        var isPurchases = lordaliaCode.Contains("(Purchases)");
                                        var prodType = SdlCache.ProductTypes.Find(E => E.Name == code && (isPurchases
                                            ? products.Any(P => P.ProductTypeID == E.ProductTypeID && P.ProductID >= 1000 && (P.Purchased || E.IsActive && P.IsActive && P.CanBePurchased))
                                            : products.Any(P => P.ProductTypeID == E.ProductTypeID && (P.TransExist || E.IsActive && P.IsActive && !P.NeverSold))));
                                        if (prodType == null || prodType.ProductTypeID <= 0)
                                        {
                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not import GlCode " + rw.ToString() + " of " + (dt.Rows.Count - 1).ToString() + " -  No ProductType found matching name - " + code);
                                            continue;
                                        }
                                        if (isPurchases)
                                        {
                                            // The product type ID goes in the eighth GetCodeInfo
                                            // position for purchases and the sixth for revenue.
                                            codeInfo = codesWeb.GetCodeInfo(-1, -1, -1, -1, -1, -1, -1, prodType.ProductTypeID, -1);
                                        }
                                        else
                                        {
                                            codeInfo = codesWeb.GetCodeInfo(-1, -1, -1, -1, -1, prodType.ProductTypeID, -1, -1, -1);
                                        }
                                        codeInfo.GLAccount = glAcc;
                                        codeInfo.GLAccountDescription = glAccDesc;
                                        codeInfo.GLAccountType = glAccType;
                                        codeInfo.Name = lordaliaCode;
                                        codeInfo.GLType = glType;
                                        codeInfo.ID = prodType.ProductTypeID;
                                        // RowFilter is 8 for purchases, 7 when
                                        // SdhProductType.IsTypeNonAccommodation reports the type
                                        // as not non-accommodation, and 6 otherwise.
                                        if (isPurchases)
                                        {
                                            codeInfo.RowFilter = 8;
                                        }
                                        else if (!SdhProductType.IsTypeNonAccommodation(prodType.ProductTypeID))
                                        {
                                            codeInfo.RowFilter = 7;
                                        }
                                        else
                                        {
                                            codeInfo.RowFilter = 6;
                                        }
                                        if (!glcodes.Any(G => G.GLType == codeInfo.GLType && G.RowFilter == codeInfo.RowFilter && G.ID == codeInfo.ID))
                                        {
                                            glcodes.Add(codeInfo);
                                        }
                                        continue;
                                    }

                                // Subcategory codes follow the same "(Purchases)" rule, and the
                                // remaining name is trimmed once more before the lookup in
                                // SdlCache.SubCategories, which requires at least one qualifying
                                // product in that subcategory.
                                case 6: // sub category
                                    {
                                        var lordaliaCode = code;
                                        if (code.Contains("(Purchases)"))
                                        {
                                            code = code.Replace("(Purchases)", string.Empty).Trim();
                                        }
                                        code = code.Trim();
                                        var isPurchases = lordaliaCode.Contains("(Purchases)");
                                        var subCat = SdlCache.SubCategories.Find(E => E.Name == code && (isPurchases
                                            ? products.Any(P => P.SubCategoryID == E.SubCategoryID && P.ProductID >= 1000 && (P.Purchased || E.IsActive && P.IsActive && P.CanBePurchased))
                                            : products.Any(P => P.SubCategoryID == E.SubCategoryID && (P.TransExist || E.IsActive && P.IsActive && !P.NeverSold))));
                                        if (subCat == null || subCat.SubCategoryID <= 0)
                                        {
                                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "Could not import GlCode " + rw.ToString() + " of " + (dt.Rows.Count - 1).ToString() + " -  No SubCategory found matching name - " + code);
                                            continue;
                                        }
                                        if (isPurchases)
                                        {
                                            // The subcategory ID goes in the ninth GetCodeInfo
                                            // position for purchases and the seventh for revenue.
                                            codeInfo = codesWeb.GetCodeInfo(-1, -1, -1, -1, -1, -1, -1, -1, subCat.SubCategoryID);
                                        }
                                        else
                                        {
                                            codeInfo = codesWeb.GetCodeInfo(-1, -1, -1, -1, -1, -1, subCat.SubCategoryID, -1, -1);
                                        }
                                        codeInfo.GLAccount = glAcc;
                                        codeInfo.GLAccountDescription = glAccDesc;
                                        codeInfo.GLAccountType = glAccType;
                                        codeInfo.Name = lordaliaCode;
                                        codeInfo.GLType = glType;
                                        // CategoryID records the subcategory's product type so the
                                        // entry can be shown under its parent type; RowFilter is
                                        // 10 for purchases and 9 otherwise.
                                        codeInfo.CategoryID = subCat.ProductTypeID;
                                        codeInfo.ID = subCat.SubCategoryID;
                                        if (isPurchases)
                                        {
                                            codeInfo.RowFilter = 10;
                                        }
                                        else
                                        {
                                            codeInfo.RowFilter = 9;
                                        }
                                        if (!glcodes.Any(G => G.GLType == codeInfo.GLType && G.RowFilter == codeInfo.RowFilter && G.ID == codeInfo.ID))
                                        {
                                            glcodes.Add(codeInfo);
                                        }
                                        continue;
                                    }

                                // Any other type number, including the -1 used for an empty cell,
                                // skips the row without a log entry.
                                default:
                                    continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
                        }
                    }
                }

                // Current table entries whose GLType, RowFilter and ID were not imported are
                // appended, so imported rows take the place of their old entries and everything
                // else is kept; the combined list is then sorted with DoSort.
                if (!SdlCache.ListIsNullOrEmpty(glcodes))
                {
                    for (var cw = 0; cw < codesWeb.TableData.Count; cw++)
                    {
                        if (!glcodes.Any(G => G.GLType == codesWeb.TableData[cw].GLType && G.RowFilter == codesWeb.TableData[cw].RowFilter &&
                            G.ID == codesWeb.TableData[cw].ID))
                        {
                            glcodes.Add(codesWeb.TableData[cw]);
                        }
                    }
                    glcodes = GarletorGLCodesWeb.DoSort(glcodes);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.General, "", ex);
            }

            // When no row was imported, glcodes is still empty here, so the returned table has no
            // entries at all rather than the current ones.
            codesWeb.TableData = glcodes;
            return codesWeb;
        }

        /// <summary>
        /// Turns a DataTable cell into text for every importer: null becomes an empty string, and
        /// each straight apostrophe is replaced with a right single quotation mark, so "O'Brien" is
        /// stored and looked up as "O’Brien".
        /// </summary>
        private static string getValue(object pObject)
        {
            if (pObject != null)
            {
                return pObject.ToString().Replace("'", "’");
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Copies a ClosedXML range into a DataTable with one text column per range column, named
        /// "1", "2" and so on, and one row per range row, including the first. Cells are written by
        /// zero-based position and stored as cell.Value.ToString(), so numbers and dates arrive as
        /// their string forms rather than typed values.
        /// </summary>
        private static DataTable import(IXLRange pRange)
        {
            DataTable dynamicDataTable = new DataTable();

            int i = 1;
            //Add Columns
            foreach (var col in pRange.Columns())
            {
                dynamicDataTable.Columns.Add(i.ToString());
                i++;
            }
            //Load Data
            foreach (var row in pRange.Rows())
            {
                // Rows.Add with no values appends an empty row, which is then filled by reading it
                // back as the last row of the table.
                dynamicDataTable.Rows.Add();
                i = 0;
                foreach (var cell in row.Cells())
                {
                    // Each cell is written to the column at its position within the row, so the
                    // table keeps the range's column order exactly.
                    dynamicDataTable.Rows[dynamicDataTable.Rows.Count - 1][i] = cell.Value.ToString();
                    i++;
                }
            }

            return dynamicDataTable;
        }

        /// <summary>
        /// Turns a cell value into a DateTime: null gives DateTime.MinValue. When the third
        /// character is a slash or dash, the text is read as a two-digit day, a two-digit month and
        /// a four-digit year at fixed positions 0–1, 3–4 and 6–9, ignoring any time that follows.
        /// Anything else goes to DateTime.Parse with the current culture.
        /// </summary>
        private static DateTime getDateValue(object pObject)
        {
            if (pObject == null)
                return DateTime.MinValue;

            string ls_value = pObject.ToString();

            // Text shorter than three characters makes Substring throw, and a day-first string
            // shorter than ten characters fails when the year is read; the contact import's
            // reservation catch then logs it.
            if (ls_value.Substring(2, 1) == "/" || ls_value.Substring(2, 1) == "-")
            {
                int li = Convert.ToInt32(ls_value.Substring(0, 2));
                int lm = Convert.ToInt32(ls_value.Substring(3, 2));
                return new DateTime(Convert.ToInt32(ls_value.Substring(6, 4)), lm, li);
            }

            return DateTime.Parse(ls_value);
        }

        private struct RevenueStruct
        {
            public System.Int32 RevenueID;
            public System.DateTime RevenueDate;
            public System.Decimal[] ConfirmedAmounts;
            public System.Decimal[] ProvisionalAmounts;
        }
    }
}
