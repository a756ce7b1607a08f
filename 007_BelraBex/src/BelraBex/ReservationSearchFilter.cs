/*
 * Builds and runs one reservation search for the active venue and turns each returned row into a
 * SearchResultsModel. Search assembles a fixed SELECT, appends the WHERE clause built by
 * getFilterString from the same SearchFields, then binds the @ parameters that this clause names.
 * The filter builder and the parameter binding must therefore test the same flags and split the
 * person text the same way, or the SQL will reference unbound parameters. Each row is then read by
 * column position and enriched from SdlCache lists and per-row lookups.
 */
using System;
using System.Collections.Generic;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Threading.Tasks;
using System.Linq;

namespace BelraBex
{
    /// <summary>
    /// Stateless entry point for reservation searches; it reads shared cached data from SdlCache
    /// but holds no state of its own.
    /// </summary>
    public class ReservationSearchFilter
    {
        /// <summary>
        /// Returns one model per distinct row, in reader order, and returns an empty list when
        /// nothing matches. A reservation joined to several contacts can yield one row per contact,
        /// because the first and last names come from each contact. Any failure is rethrown
        /// wrapped, with the original as the inner exception.
        /// </summary>
        public static async Task<List<SearchResultsModel>> Search(SearchFields pSearchFields)
        {
            List<SearchResultsModel> searchResults = new List<SearchResultsModel>();
            try
            {
                string lSQL = "SELECT DISTINCT(A.ReservationID),A.ProductID," +
                                "(SELECT CAST(IV.InvoiceID AS nvarchar) + ', ' as [text()] FROM SdInvoices IV WITH (NOLOCK)" +
                                " WHERE ((IV.ContactID = X.ContactID AND IV.ReservationID = A.ReservationID) OR (IV.AccountID = A.Other_AccountID AND IV.ReservationID = A.ReservationID))" +
                                " FOR XML PATH('')) AS Invoices,A.DateArrival,A.DateDepart,C.Firstname,C.Lastname,A.GroupName,A.Group_ReservationID," +
                                "A.DateCreated,A.DepositAmount,C.CarRegistration1,C.CarRegistration2,A.UserID,A.IsActive," +
                                "ISNULL((SELECT Name FROM SdAccounts Ac WITH (NOLOCK) WHERE Ac.AccountID=A.Other_AccountID),'<Guest>'),A.ReservationStatusID," +
                                "A.WebResNumber,A.CRSFolio,A.Conf_ReservationID,A.IsConference,A.IsConfRoom " +
                                "FROM SdReservations A WITH (NOLOCK) " +
                                " INNER JOIN SxReservationContacts X WITH (NOLOCK) ON A.ReservationID = X.ReservationID " +
                                " INNER JOIN SdContacts C WITH (NOLOCK) ON X.ContactID = C.ContactID " +
                                "LEFT JOIN SdInvoices I WITH (NOLOCK) ON (X.ContactID = I.ContactID AND I.ReservationID = A.ReservationID) OR (I.AccountID = A.Other_AccountID AND I.ReservationID = A.ReservationID)" +
                                "" + getFilterString(pSearchFields);

                // The handler is disposed when the block ends, after the reader below has been
                // fully consumed.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(lSQL);
                    // These branches mirror the date branches in getFilterString, so each
                    // placeholder the filter emits gets exactly one bound value; only the date
                    // part is passed.
                    if ((pSearchFields.AddArrival) && (pSearchFields.AddDeparture))
                    {
                        DB.AddParameter("@DateArrival", System.Data.DbType.Date, pSearchFields.ArrivalDate.Date, System.Data.ParameterDirection.Input);
                        DB.AddParameter("@DateDepart", System.Data.DbType.Date, pSearchFields.DepartureDate.Date, System.Data.ParameterDirection.Input);
                    }
                    else
                    {
                        if (pSearchFields.AddArrival)
                        {
                            DB.AddParameter("@DateArrival", System.Data.DbType.Date, pSearchFields.ArrivalDate.Date, System.Data.ParameterDirection.Input);
                        }
                        else if (pSearchFields.AddDeparture)
                        {
                            DB.AddParameter("@DateDepart", System.Data.DbType.Date, pSearchFields.DepartureDate.Date, System.Data.ParameterDirection.Input);
                        }
                    }
                    // Binds the start of the chosen day and the start of the next day, giving the
                    // half-open range the created-date filter expects.
                    if (pSearchFields.AddCreated)
                    {
                        DB.AddParameter("@DateCreated1", System.Data.DbType.Date, pSearchFields.CreatedDate.Date, System.Data.ParameterDirection.Input);
                        DB.AddParameter("@DateCreated2", System.Data.DbType.Date, pSearchFields.CreatedDate.Date.AddDays(1), System.Data.ParameterDirection.Input);
                    }
                    // search text parameters used by the filter
                    if (!string.IsNullOrEmpty(pSearchFields.ReservationText))
                    {
                        DB.AddParameter("@ResText", System.Data.DbType.String, pSearchFields.ReservationText, System.Data.ParameterDirection.Input);
                        DB.AddParameter("@ResTextTrim", System.Data.DbType.String, pSearchFields.ReservationText.Trim(), System.Data.ParameterDirection.Input);
                    }
                    if (!string.IsNullOrEmpty(pSearchFields.PersonText))
                    {
                        // The split here must match the split in getFilterString so that
                        // @Word0..@WordN-1 line up with the placeholders there. For example, "Anna
                        // Smith" yields @Word0 = "Anna" and @Word1 = "Smith".
                        string[] words = pSearchFields.PersonText.Replace("'", "’").Trim().Split(' ');
                        for (int i = 0; i < words.Length; i++)
                        {
                            DB.AddParameter("@Word" + i, System.Data.DbType.String, words[i], System.Data.ParameterDirection.Input);
                            DB.AddParameter("@WordTrim" + i, System.Data.DbType.String, words[i].Trim(), System.Data.ParameterDirection.Input);
                        }
                        // All spaces are removed so the phone match compares digits against phone
                        // columns that the filter also strips of spaces.
                        DB.AddParameter("@PersonPhone", System.Data.DbType.String, pSearchFields.PersonText.Replace(" ", "").Trim(), System.Data.ParameterDirection.Input);
                    }
                    // Each row is processed fully, including awaited lookups, before the next
                    // ReadAsync.
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {                          
                            // UserName starts empty and stays empty when the user ID in column 13
                            // is not in the cached user list.
                            SearchResultsModel displayTable = new SearchResultsModel() { UserName = "" };

                            // USERID
                            int lUserID = await DB.SQLGetId(SQLdta, 13);
                            foreach (var user in SdlCache.Users)
                            {
                                if (user.UserID == lUserID)
                                {
                                    displayTable.UserName = SdlUser.UserDisplayName(user);
                                    break;
                                }
                            }

                            // RESERVATIONID
                            int lReservationID = await DB.SQLGetId(SQLdta, 0);
                            displayTable.ReservationID = lReservationID;

                            // PRODUCT
                            displayTable.ProductDescription = "";
                            int lProductID = await DB.SQLGetId(SQLdta, 1);
                            foreach (var product in SdlCache.Products)
                            {
                                // A product description is shown only for an accommodation product
                                // of the active venue; any other product leaves the description
                                // empty.
                                if (product.ProductID == lProductID && product.VenueID == SdlCache.ActiveVenue.VenueID && SdhProduct.IsAccommodation(product.ProductID))
                                {
                                    displayTable.ProductDescription = product.Name + " - " + product.Description;
                                    break;
                                }
                            }

                            // INVOICE
                            string lInvoice = (await DB.SQLGetString(SQLdta, 2)).Trim();
                            // The Invoices column is built by FOR XML PATH as "id, " pieces, so
                            // the trailing space is trimmed above and the trailing comma removed
                            // here. For example, "101, 205, " becomes "101, 205,", then "101,
                            // 205". A reservation without invoices gives an empty string and skips
                            // the Remove.
                            if (!string.IsNullOrEmpty(lInvoice))
                            {
                                lInvoice = lInvoice.Remove(lInvoice.Length - 1);
                            }
                            displayTable.Invoice = lInvoice;

                            // ARRIVAL DATE
                            DateTime lDate = await DB.SQLGetDateTime(SQLdta, 3);
                            displayTable.ArrivalDate = lDate;

                            // DEPART DATE
                            lDate = await DB.SQLGetDateTime(SQLdta, 4);
                            displayTable.DepartureDate = lDate;

                            // FIRSTNAME
                            string lString = await DB.SQLGetString(SQLdta, 5);
                            displayTable.FirstName = lString;

                            // LASTNAME
                            lString = await DB.SQLGetString(SQLdta, 6);
                            displayTable.LastName = lString;

                            // GROUP NAME
                            lString = await DB.SQLGetString(SQLdta, 7);
                            displayTable.GroupName = lString;

                            // GROUP FOLIO
                            int lRes = await DB.SQLGetId(SQLdta, 8);
                            // A group ID of zero or less is normalised to -1; otherwise column 8
                            // is read a second time and stored.
                            if (lRes <= 0)
                            {
                                lReservationID = -1;
                            }
                            else
                            {
                                lReservationID = await DB.SQLGetId(SQLdta, 8);
                            }
                            displayTable.GroupFolio = lReservationID;

                            // DATE CREATED
                            lDate = await DB.SQLGetDateTime(SQLdta, 9);
                            displayTable.DateCreated = lDate;

                            // DEPOSIT
                            decimal bDecimal = await DB.SQLGetDecimal(SQLdta, 10);
                            displayTable.DepositDueAmount = bDecimal;

                            // VEHICLE 1 REG. No
                            lString = await DB.SQLGetString(SQLdta, 11);
                            displayTable.Vehicle1RegNo = lString;

                            // VEHICLE 2 REG. No
                            lString = await DB.SQLGetString(SQLdta, 12);
                            displayTable.Vehicle2RegNo = lString;

                            // RECORD STATUS
                            bool bBoolean = await DB.SQLGetBoolean(SQLdta, 14);
                            displayTable.IsActive = bBoolean;

                            // BOOK BY
                            lString = await DB.SQLGetString(SQLdta, 15);
                            displayTable.Bookby = lString;

                            // PAY RESPONSIBILITY
                            string payerName = await SdhReservation.GetPayRespName(displayTable.ReservationID);
                            // The payer name comes from a separate awaited lookup per row, and an
                            // empty result falls back to the same "<Guest>" label the SQL uses for
                            // Bookby.
                            displayTable.PayResponsibility = string.IsNullOrEmpty(payerName) ? "<Guest>" : payerName;

                            // RESERVATION STATUS
                            var resStatus = SdlReservationStatus.GetReservationStatus(await DB.SQLGetId(SQLdta, 16));
                            // An unknown status ID gives a null status, which is shown as an empty
                            // description.
                            displayTable.ReservationStatus = resStatus != null ? resStatus.Description : "";

                            // WEB REFERENCE
                            lString = await DB.SQLGetString(SQLdta, 17);
                            displayTable.WebReference = lString;

                            // CRS FOLIO
                            int crsId = await DB.SQLGetId(SQLdta, 18);
                            // Only positive CRS IDs are shown; zero or negative becomes an empty
                            // string.
                            displayTable.CRSFolio = crsId > 0 ? crsId.ToString() : "";

                            // CONFERENCE FOLIO
                            lReservationID = await DB.SQLGetId(SQLdta, 19);
                            displayTable.ConfReservationID = lReservationID;

                            // IS CONFERENCE
                            bBoolean = await DB.SQLGetBoolean(SQLdta, 20);
                            displayTable.IsConference = bBoolean;

                            // IS CONFERENCE ROOM
                            bBoolean = await DB.SQLGetBoolean(SQLdta, 21);
                            displayTable.IsConfRoom = bBoolean;

                            // add the bookings to the list
                            searchResults.Add(displayTable);
                        }
                    }
                }
                return searchResults;
            }
            catch (Exception ex)
            {
                // Wrapping hides the exception type from callers; the database error stays
                // available through InnerException.
                throw new Exception("Could not load Search data", ex);
            }
        }

        /// <summary>
        /// Returns " WHERE A.VenueID=&lt;active venue&gt;" followed by zero or more " AND ..."
        /// clauses. Because every clause starts with AND, their order does not change the result,
        /// and with no filters set the search covers the whole venue subject to the IsActive
        /// clause.
        /// </summary>
        private static string getFilterString(SearchFields pSearchFields)
        {
            string BookingFilter = "";
            try
            {
                int reservationID = -1;
                // add the filter for reservation status
                if (pSearchFields.ResStatus)
                {
                    // A negative status ID disables the status filter even when ResStatus is set.
                    int iConf = pSearchFields.ReserStatusID;
                    if (iConf >= 0)
                    {
                        BookingFilter = BookingFilter + " AND A.ReservationStatusID=" + iConf;
                    }
                }

                // add the filter for reservation folio
                if ((pSearchFields.ReservationText != "" || pSearchFields.ReservationText.Length > 0) &&
                    ((pSearchFields.PersonText != "") || (pSearchFields.PersonText.Length > 0)))
                {
                    // When both reservation text and person text are given, the reservation clause
                    // is left open and the person clause is joined to it with OR, so a row matches
                    // either group. A numeric reservation text is written into the SQL directly
                    // and compared against IDs, the invoice, group, CRS folio and text columns.
                    if (Int32.TryParse(pSearchFields.ReservationText, out reservationID))
                    {
                        BookingFilter = BookingFilter + " AND((A.ReservationID=" + pSearchFields.ReservationText +
                                                        " OR I.InvoiceID=" + pSearchFields.ReservationText +
                                                        " OR A.Group_ReservationID=" + pSearchFields.ReservationText +
                                                        " OR A.WebResNumber LIKE '%" + pSearchFields.ReservationText.Trim() + "%'" +
                                                        " OR A.Voucher LIKE '%" + pSearchFields.ReservationText.Trim() + "%'" +
                                                        " OR A.CRSFolio=" + pSearchFields.ReservationText +
                                                        " OR A.GroupName= '" + pSearchFields.ReservationText.Trim() + "')";
                    }
                    else
                    {
                        // Non-numeric text goes through the @ResText/@ResTextTrim parameters bound
                        // in Search; this clause has no closing bracket because the "))" after the
                        // person loop closes it.
                        BookingFilter = BookingFilter + " AND (A.GroupName LIKE '%' + @ResText + '%'" +
                            " OR A.WebResNumber LIKE '%' + @ResTextTrim + '%'" +
                            " OR A.Voucher LIKE '%' + @ResTextTrim + '%'";
                    }
                    // Same apostrophe replacement and split as in Search, which keeps the word
                    // indices equal.
                    string[] words = pSearchFields.PersonText.Replace("'", "’").Trim().Split(' ');
                    // Each word contributes its own name, email, ID or passport, phone and car
                    // registration matches, joined with OR. Names and email match by prefix, car
                    // registrations anywhere in the text, and ID or passport only by exact
                    // equality.
                    BookingFilter += " OR ("; // open the bracket
                    for (int i = 0; i < words.Length; i++)
                    {
                        BookingFilter += ((i == 0) ? "" : " OR") + " C.Firstname LIKE @Word" + i + " + '%'" +
                            " OR C.Lastname LIKE @Word" + i + " + '%'" +
                            " OR C.EmailAddress LIKE @WordTrim" + i + " + '%'" +
                            " OR (C.IDno=@Word" + i + " OR C.PassportNo=@Word" + i + ")" +
                            " OR REPLACE(C.TelNumberWork, ' ', '') LIKE @PersonPhone + '%'" +
                            " OR REPLACE(C.TelNumberHome, ' ', '') LIKE @PersonPhone + '%'" +
                            " OR REPLACE(C.TelNumberCell, ' ', '') LIKE @PersonPhone + '%'" +
                            " OR C.CarRegistration1 LIKE '%' + @Word" + i + " + '%' OR C.CarRegistration2 LIKE '%' + @Word" + i + " + '%'";
                    }
                    // The first bracket closes the person group and the second closes the
                    // reservation group opened above, balancing the brackets in both the numeric
                    // and the text form.
                    BookingFilter += "))"; // close both brackets
                }
                else
                {
                    // Only reservation text is given, so its clause is closed right away.
                    if ((pSearchFields.ReservationText != "") || (pSearchFields.ReservationText.Length > 0))
                    {
                        if (Int32.TryParse(pSearchFields.ReservationText, out reservationID))
                        {
                            BookingFilter = BookingFilter + " AND (A.ReservationID=" + pSearchFields.ReservationText +
                                " OR I.InvoiceID=" + pSearchFields.ReservationText +
                                " OR A.Group_ReservationID=" + pSearchFields.ReservationText +
                                " OR A.WebResNumber LIKE '%" + pSearchFields.ReservationText.Trim() + "%'" +
                                " OR A.Voucher LIKE '%" + pSearchFields.ReservationText.Trim() + "%'" +
                                " OR A.CRSFolio=" + pSearchFields.ReservationText +
                                " OR A.GroupName= '" + pSearchFields.ReservationText.Trim() + "')";
                        }
                        else
                        {
                            BookingFilter = BookingFilter + " AND (A.GroupName LIKE '%' + @ResText + '%'" +
                                " OR A.WebResNumber LIKE '%' + @ResTextTrim + '%'" +
                                " OR A.Voucher LIKE '%' + @ResTextTrim + '%')";
                        }
                    }
                    else
                    {
                        // Person-only search uses the same per-word clause, this time wrapped in a
                        // single AND bracket.
                        if ((pSearchFields.PersonText != "") || (pSearchFields.PersonText.Length > 0))
                        {
                            string[] words = pSearchFields.PersonText.Replace("\'", "\u2019").Trim().Split(' ');
                            BookingFilter += " AND ("; // open the bracket
                            for (int i = 0; i < words.Length; i++)
                            {
                                BookingFilter += ((i == 0) ? "" : " OR") + " C.Firstname LIKE @Word" + i + " + '%'" +
                                    " OR C.Lastname LIKE @Word" + i + " + '%'" +
                                    " OR C.EmailAddress LIKE @WordTrim" + i + " + '%'" +
                                    " OR (C.IDno=@Word" + i + " OR C.PassportNo=@Word" + i + ")" +
                                    " OR REPLACE(C.TelNumberWork, ' ', '') LIKE @PersonPhone + '%'" +
                                    " OR REPLACE(C.TelNumberHome, ' ', '') LIKE @PersonPhone + '%'" +
                                    " OR REPLACE(C.TelNumberCell, ' ', '') LIKE @PersonPhone + '%'" +
                                    " OR C.CarRegistration1 LIKE '%' + @Word" + i + " + '%' OR C.CarRegistration2 LIKE '%' + @Word" + i + " + '%'";
                            }
                            BookingFilter += ")"; // close the bracket
                        }
                    }
                }

                #region Load deposit, Amount

                // A positive deposit filter requires an exact DepositAmount match; zero or less
                // adds no filter.
                if (pSearchFields.DepositDueAmount > 0)
                {
                    BookingFilter = BookingFilter + " AND A.DepositAmount=" + pSearchFields.DepositDueAmount;
                }

                // Matches reservations that have at least one transaction with exactly this
                // amount.
                if (pSearchFields.AmountText > 0)
                {
                    BookingFilter = BookingFilter + " AND A.ReservationID IN (SELECT ReservationID FROM SdTransactions" +
                        " WITH (NOLOCK) WHERE Amount=" + pSearchFields.AmountText + ")";
                }

                #endregion

                #region Date filter section

                // add the filter for arrival and departure
                if ((pSearchFields.AddArrival) && (pSearchFields.AddDeparture))
                {
                    // With both dates this is an overlap test, not an exact match. For example, a
                    // stay arriving day 3 and departing day 5 is excluded for a window of day 5 to
                    // day 7, since 5 > 5 is false, but included for a window of day 4 to day 7.
                    BookingFilter += " AND A.DateDepart>@DateArrival AND A.DateArrival<@DateDepart";
                    pSearchFields.AddArrival = pSearchFields.AddDeparture = true;
                }
                else
                {
                    // add the filter for arrival only
                    if (pSearchFields.AddArrival)
                    {
                        // With a single date set, the match on that date is exact.
                        BookingFilter += " AND A.DateArrival=@DateArrival";
                        pSearchFields.AddArrival = true;
                    }
                    else
                    {
                        // add the departure only
                        if (pSearchFields.AddDeparture)
                        {
                            BookingFilter += " AND A.DateDepart=@DateDepart";
                            pSearchFields.AddDeparture = true;
                        }
                    }
                }
                // add the filter for created date... get from 12:00 am on the selected date
                if (pSearchFields.AddCreated)
                {
                    // The half-open range [day, next day) covers any time of day on the chosen
                    // created date, using the two values bound in Search.
                    BookingFilter += " AND (A.DateCreated>=@DateCreated1";
                    BookingFilter += " AND A.DateCreated<@DateCreated2)";
                    pSearchFields.AddCreated = true;
                }
                #endregion

                #region Product

                //Get the Product
                if (pSearchFields.ProductID >= 0)
                {
                    BookingFilter = BookingFilter + " AND A.ProductID=" + pSearchFields.ProductID;
                }

                #endregion

                #region User

                //Get the associated User
                if (pSearchFields.UserID >= 0)
                {
                    // Zero counts as a valid user ID here, unlike the account filter, which needs
                    // a positive ID.
                    BookingFilter = BookingFilter + " and a.userid=" + pSearchFields.UserID;
                }

                #endregion

                // add the filter for account
                if (pSearchFields.AccountID > 0)
                {
                    BookingFilter = BookingFilter + " AND A.Other_AccountID=" + pSearchFields.AccountID;
                }
                // add the filter for within all bookings or only the active bookings
                if (pSearchFields.ExcludeCancelledBookings)
                {
                    // Set to keep only active bookings; otherwise the >= comparison with the false
                    // value is the branch used to keep cancelled bookings as well.
                    BookingFilter = BookingFilter + " AND A.IsActive=" + DatabaseHandler.SQLBoolean(true);
                }
                else
                {
                    BookingFilter = BookingFilter + " AND A.IsActive >=" + DatabaseHandler.SQLBoolean(false);
                }
                // The venue restriction is always applied first, taken from the cached active
                // venue at the time of the call.
                return " WHERE A.VenueID=" + SdlCache.ActiveVenue.VenueID + BookingFilter;
            }
            catch (Exception ex)
            {
                // Errors while building the filter are wrapped here and then wrapped again by
                // Search, so the root cause sits two InnerException levels down.
                throw new Exception("Could not load data", ex);
            }
        }


    }
}
