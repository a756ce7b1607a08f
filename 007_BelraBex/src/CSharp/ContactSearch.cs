/*
 * Searches, edits and audits contact records stored in the contacts table and its linked
 * reservation and survey tables. SearchContact turns up to four search fields (first name,
 * surname, cell number and email) into a parameterised SQL query. Its WHERE clause depends on
 * which fields are filled and on whether matching is exact, and each result row is mapped into a
 * SearchContactResultModel. LoadPersonSearchDetails fills a ContactSearchFields from a stored
 * contact, and SaveContactInfo writes such an object back through SdlContact, logging any change
 * to the comment. DoContactActivityLogs compares two contact models field by field and writes one
 * reservation activity entry per difference. The class holds no state, and all work goes through
 * SdlContact, SdlActivityLog and DatabaseHandler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share nothing except the database and
    /// caches they reach through other classes, and they can be made in any order.
    /// </summary>
    public class ContactSearch
    {
        /// <summary>
        /// Builds and runs the contact search. The fifteen flags computed first cover each
        /// combination of the four search fields, and the block for the set flag appends its clause
        /// to a fixed base filter. Every parameter is then bound, whether or not the chosen clause
        /// uses it. With pMatchExact true, each filled field must equal its column and all of them
        /// are ANDed. With false, fields are prefix-matched (email is a contains match), and most
        /// multi-field cases OR the fields together. Rows come back ordered by ContactID.
        /// </summary>
        public static async Task<List<SearchContactResultModel>> SearchContact(ContactSearchFields pContactSearchFields, bool pMatchExact)
        {
            // Stays empty when no row matches, so callers get an empty list rather than null.
            List<SearchContactResultModel> results = new List<SearchContactResultModel>();
            // The flags are computed outside the try block, so a null field in
            // pContactSearchFields throws NullReferenceException here rather than the wrapped
            // "Could not load Search data" exception. A single-field flag needs that field
            // non-blank after Trim and the other three blank after Trim; for example, FirstName
            // "Ann" with the rest empty sets only firstNameOnly.
            bool firstNameOnly = ((pContactSearchFields.FirstName.Trim() != "") && (pContactSearchFields.Surname.Trim() == "") && (pContactSearchFields.EmailAddress.Trim() == "") && (pContactSearchFields.TelNumberCell.Trim() == ""));
            bool lastNameOnly = ((pContactSearchFields.Surname.Trim() != "") && (pContactSearchFields.FirstName.Trim() == "") && (pContactSearchFields.EmailAddress.Trim() == "") && (pContactSearchFields.TelNumberCell.Trim() == ""));
            bool telNumberCellOnly = ((pContactSearchFields.TelNumberCell.Trim() != "") && (pContactSearchFields.Surname.Trim() == "") && (pContactSearchFields.FirstName.Trim() == "") && (pContactSearchFields.EmailAddress.Trim() == ""));
            bool emailAddressOnly = ((pContactSearchFields.EmailAddress.Trim() != "") && (pContactSearchFields.TelNumberCell.Trim() == "") && (pContactSearchFields.Surname.Trim() == "") && (pContactSearchFields.FirstName.Trim() == ""));
            // The combination flags are tested in four separate if chains below. If more than one
            // flag is ever set, each of their clauses is appended and joined to the others with
            // AND.
            bool fistNameAndLastName = ((pContactSearchFields.FirstName.Trim() != "") && (pContactSearchFields.Surname.Trim() != "") && (pContactSearchFields.TelNumberCell == "") && (pContactSearchFields.EmailAddress == ""));
            bool fistNameAndTel = ((pContactSearchFields.FirstName.Trim() != "") && (pContactSearchFields.TelNumberCell != "") && (pContactSearchFields.Surname == "") && (pContactSearchFields.EmailAddress == ""));
            bool fistNameAndLastNameAndTel = ((pContactSearchFields.FirstName.Trim() != "") && (pContactSearchFields.Surname != "") && (pContactSearchFields.TelNumberCell != "") && (pContactSearchFields.EmailAddress == ""));
            bool fistNameAndEmail = ((pContactSearchFields.FirstName.Trim() != "") && (pContactSearchFields.EmailAddress != "") && (pContactSearchFields.Surname == "") && (pContactSearchFields.TelNumberCell == ""));
            bool fistNameAndLastNameAndEmail = ((pContactSearchFields.FirstName.Trim() != "") && (pContactSearchFields.Surname != "") && (pContactSearchFields.EmailAddress != "") && (pContactSearchFields.TelNumberCell == ""));
            bool fistNameAndEmailAndTel = ((pContactSearchFields.FirstName.Trim() != "") && (pContactSearchFields.Surname == "") && (pContactSearchFields.EmailAddress != "") && (pContactSearchFields.TelNumberCell != ""));
            bool fistNameAndLastNameAndEmailAndTel = ((pContactSearchFields.FirstName.Trim() != "") && (pContactSearchFields.Surname != "") && (pContactSearchFields.EmailAddress != "") && (pContactSearchFields.TelNumberCell != ""));
            bool lastNameAndTel = ((pContactSearchFields.Surname.Trim() != "") && (pContactSearchFields.TelNumberCell != "") && (pContactSearchFields.EmailAddress == "") && (pContactSearchFields.FirstName == ""));
            bool lastNameAndEmail = ((pContactSearchFields.Surname.Trim() != "") && (pContactSearchFields.EmailAddress != "") && (pContactSearchFields.TelNumberCell == "") && (pContactSearchFields.FirstName == ""));
            bool lastNameAndEmailAndTel = ((pContactSearchFields.Surname.Trim() != "") && (pContactSearchFields.EmailAddress != "") && (pContactSearchFields.TelNumberCell != "") && (pContactSearchFields.FirstName == ""));
            bool TelAndEmail = ((pContactSearchFields.TelNumberCell.Trim() != "") && (pContactSearchFields.EmailAddress != "") && (pContactSearchFields.Surname == "") && (pContactSearchFields.FirstName == ""));

            // Collects only the WHERE conditions. It is appended to lsSQL once every search block
            // has run, and the IsActive filter and ORDER BY are added after it.
            var queryResults = "";

            try
            {
                // The column order is fixed because the reader loop reads by ordinal: 0 ContactID,
                // 1 title name, 2 first name, 3 last name, 4 IDNo, 5 cell, 6 survey count, 7
                // RedFlag, 8 latest arrival date of an active linked reservation, 9 count of links
                // to active reservations not marked NoShow, 10 email, 11 passport. Moving or
                // adding a column means changing those indexes too. WITH (NOLOCK) lets SQL Server
                // read without shared locks, so uncommitted rows from other transactions can
                // appear. The text ends in "WHERE ", so a filter must always follow.
                string lsSQL = "SELECT DISTINCT " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID," + SdlCache.GetSharedTableName("SdlTitles") + ".Name," + SdlCache.GetSharedTableName("SdContacts") + ".Firstname," + SdlCache.GetSharedTableName("SdContacts") + ".Lastname," + SdlCache.GetSharedTableName("SdContacts") + ".IDNo," + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell,(SELECT COUNT(*) FROM SdSurveys WITH (NOLOCK) WHERE SdSurveys.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID)," + SdlCache.GetSharedTableName("SdContacts") + ".RedFlag,(SELECT TOP 1 R.DateArrival FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive =" + DatabaseHandler.SQLBoolean(true) + "AND R.ReservationID in (select X.ReservationID from SxReservationContacts X WITH (NOLOCK) where X.ContactID = " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID) ORDER BY R.DateArrival Desc) AS LastVisited,(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID AND SxReservationContacts.ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + "))," + SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress," + SdlCache.GetSharedTableName("SdContacts") + ".PassportNo " +
                            "FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) " +
                            " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdlTitles") + ".TitleID=" + SdlCache.GetSharedTableName("SdContacts") + ".TitleID " +
                            "LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID=" + SdlCache.GetSharedTableName("SdContacts") + ".CountryID " +
                            "LEFT OUTER JOIN  " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdContacts") + ".AccountID= " + SdlCache.GetSharedTableName("SdContacts") + ".AccountID WHERE ";

                queryResults = "";
                // This base filter applies to every search, even when no field is filled. It drops
                // rows whose first name is 'Blocked', whose last name is 'Out of Service', or
                // whose ContactID is 1. It makes queryResults non-empty, so every Length check
                // below adds " AND ". With all four fields blank, no flag is set and the search
                // returns every active contact that passes this filter.
                queryResults += SdlCache.GetSharedTableName("SdContacts") + ".Firstname <> 'Blocked' AND " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname <> 'Out of Service' AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID != " + 1;
                // Single-field cases; at most one is set, since each needs the other three fields
                // blank. Non-exact mode accepts a column that starts with the typed value, or one
                // that, with spaces removed, starts with the typed value stripped of spaces. So
                // "Jo Ann" also finds "JoAnn".
                if (firstNameOnly)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";

                    // The exact test compares the trimmed, apostrophe-converted value with the
                    // stored first name using =, so case handling follows the database collation.
                    if (pMatchExact)
                    {
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".Firstname = @Firstname";
                    }
                    else
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname LIKE @FirstnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname, ' ', '') LIKE @FirstnameNoSpaceLike" + ")";
                    }
                }
                else if (lastNameOnly)
                {
                    // Uses the same two forms as the first-name case, applied to Lastname with
                    // @LastnameLike and @LastnameNoSpaceLike.
                    if (queryResults.Length > 0) queryResults += " AND ";

                    if (pMatchExact)
                    {
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".Lastname = @Lastname";
                    }
                    else
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname LIKE @LastnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname, ' ', '') LIKE @LastnameNoSpaceLike" + ")";
                    }
                }
                else if (telNumberCellOnly)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";

                    if (pMatchExact)
                    {
                        // The exact cell test compares the stored text as it is, so "082 123" and
                        // "082123" count as different values here.
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell = @TelNumberCell";
                    }
                    else
                    {
                        // A non-exact cell search tries two forms. The first compares the stored
                        // number without spaces against the typed number without spaces. The
                        // second compares the stored number with '+' turned into '00' against the
                        // typed number with the same swap. For a typed "+27 82",
                        // @TelNumberCellNoSpaceLike is "+2782%" and @TelNumberCellPlusLike is
                        // "0027 82%", so a stored "+27 82 123" matches through both forms.
                        queryResults += "( REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, ' ', '') LIKE @TelNumberCellNoSpaceLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, '+', '00') LIKE @TelNumberCellPlusLike" + ")";
                    }
                }
                else if (emailAddressOnly)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";

                    if (pMatchExact)
                    {
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress = @EmailAddress";
                    }
                    else
                    {
                        // Email uses a contains match: @EmailAddressLike has '%' on both sides, so
                        // typing "mail" finds any address holding that text.
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress LIKE @EmailAddressLike";
                    }
                }
                // Cases with a first name and at least one other field. Exact mode requires every
                // given field to be equal. In non-exact mode, first and last name are usually
                // ANDed, while cell and email are ORed with the name part. A row matching only the
                // typed email or number is then returned even if its names differ.
                if (fistNameAndLastName)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";
                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname = @Firstname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".Lastname = @Lastname" + " )";
                    }

                    else
                    {
                        // Non-exact first plus last name: both name groups must match, each by the
                        // plain prefix or the space-stripped prefix. For example, "Ann" and "Van
                        // Wyk" find a row with first name "Anna" and last name "VanWyk".
                        queryResults += "(";
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname LIKE @FirstnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname, ' ', '') LIKE @FirstnameNoSpaceLike" + ")";
                        queryResults += " AND ";
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname LIKE @LastnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname, ' ', '') LIKE @LastnameNoSpaceLike" + ")";
                        queryResults += ")";
                    }
                }
                else if (fistNameAndLastNameAndTel)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";

                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname = @Firstname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".Lastname = @Lastname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell = @TelNumberCell" + " )";
                    }
                    else
                    {
                        // Produces ((first name) AND (last name)) OR cell-without-spaces OR
                        // cell-with-'+'-as-'00', so a cell number match alone is enough.
                        queryResults += "(";
                        queryResults += " ( ( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname LIKE @FirstnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname, ' ', '') LIKE @FirstnameNoSpaceLike" + ")";
                        queryResults += " AND ";
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname LIKE @LastnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname, ' ', '') LIKE @LastnameNoSpaceLike" + ")";

                        queryResults += ")";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, ' ', '') LIKE @TelNumberCellNoSpaceLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, '+', '00') LIKE @TelNumberCellPlusLike)";
                    }
                }
                else if (fistNameAndTel)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";
                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname = @Firstname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell = @TelNumberCell" + " )";
                    }
                    else
                    {
                        // Produces (first name) OR either cell form; any one of them is enough to
                        // return the row.
                        queryResults += "( ( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname LIKE @FirstnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname, ' ', '') LIKE @FirstnameNoSpaceLike" + ")";

                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, ' ', '') LIKE @TelNumberCellNoSpaceLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, '+', '00') LIKE @TelNumberCellPlusLike" + ")";
                    }
                }
                else if (fistNameAndEmail)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";
                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname = @Firstname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress = @EmailAddress" + " )";
                    }
                    else
                    {
                        // Produces (first name) OR the email contains match.
                        queryResults += "( ( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname LIKE @FirstnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname, ' ', '') LIKE @FirstnameNoSpaceLike" + ")";

                        queryResults += " OR ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress LIKE @EmailAddressLike)";
                    }
                }
                else if (fistNameAndLastNameAndEmail)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";
                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname = @Firstname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress = @EmailAddress";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".Lastname = @Lastname" + " )";
                    }
                    else
                    {
                        // This case ORs the two names instead of ANDing them: ((first) OR (last))
                        // OR email. A match on any one of the three returns the row.
                        queryResults += "(";

                        queryResults += "( ( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname LIKE @FirstnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname, ' ', '') LIKE @FirstnameNoSpaceLike" + ")";
                        queryResults += " OR ";
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname LIKE @LastnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname, ' ', '') LIKE @LastnameNoSpaceLike" + ")";

                        queryResults += ")";
                        queryResults += " OR ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress LIKE @EmailAddressLike" + ")";
                    }
                }
                else if (fistNameAndEmailAndTel)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";
                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname = @Firstname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress = @EmailAddress";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell = @TelNumberCell" + " )";
                    }
                    else
                    {
                        // Produces (first name) OR either cell form OR email; any one match is
                        // enough.
                        queryResults += "( ( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname LIKE @FirstnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname, ' ', '') LIKE @FirstnameNoSpaceLike" + ")";

                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, ' ', '') LIKE @TelNumberCellNoSpaceLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, '+', '00') LIKE @TelNumberCellPlusLike";
                        queryResults += " OR ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress LIKE @EmailAddressLike" + ")";
                    }
                }
                else if (fistNameAndLastNameAndEmailAndTel)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";

                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname = @Firstname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress = @EmailAddress";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".Lastname = @Lastname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell = @TelNumberCell" + " )";
                    }
                    else
                    {
                        // Produces ((first) AND (last)) OR email OR either cell form.
                        queryResults += "(";

                        queryResults += "( ( " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname LIKE @FirstnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname, ' ', '') LIKE @FirstnameNoSpaceLike" + ")";
                        queryResults += " AND ";
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname LIKE @LastnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname, ' ', '') LIKE @LastnameNoSpaceLike" + ")";

                        queryResults += ")";
                        queryResults += " OR ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress LIKE @EmailAddressLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, ' ', '') LIKE @TelNumberCellNoSpaceLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, '+', '00') LIKE @TelNumberCellPlusLike" + ")";
                    }
                }
                // Cases with a last name but no first name. Each needs FirstName to be empty, so
                // none of the first-name cases above can be set alongside them.
                if (lastNameAndTel)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";
                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname = @Lastname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell = @TelNumberCell" + " )";
                    }
                    else
                    {
                        // Produces (last name) OR either cell form.
                        queryResults += "( ( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname LIKE @LastnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname, ' ', '') LIKE @LastnameNoSpaceLike" + ")";

                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, ' ', '') LIKE @TelNumberCellNoSpaceLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, '+', '00') LIKE @TelNumberCellPlusLike" + ")";
                    }
                }
                else if (lastNameAndEmail)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";

                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname = @Lastname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress = @EmailAddress" + " )";
                    }
                    else
                    {
                        // Produces (last name) OR email.
                        queryResults += "( ( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname LIKE @LastnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname, ' ', '') LIKE @LastnameNoSpaceLike" + ")";

                        queryResults += " OR ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress LIKE @EmailAddressLike" + ")";
                    }
                }
                else if (lastNameAndEmailAndTel)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";
                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname = @Lastname";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress = @EmailAddress";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell = @TelNumberCell" + " )";
                    }
                    else
                    {
                        // Produces last-name prefix OR either cell form OR email. For the last
                        // name, only the plain prefix form is tested here, without the
                        // space-stripped form.
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname LIKE @LastnameLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, ' ', '') LIKE @TelNumberCellNoSpaceLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, '+', '00') LIKE @TelNumberCellPlusLike";
                        queryResults += " OR ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress LIKE @EmailAddressLike" + ")";
                    }
                }
                // Cell and email with no names: exact mode needs both to be equal; otherwise the
                // email contains match OR either cell form is enough.
                if (TelAndEmail)
                {
                    if (queryResults.Length > 0) queryResults += " AND ";
                    if (pMatchExact)
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress = @EmailAddress";
                        queryResults += " AND ";
                        queryResults += SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell = @TelNumberCell" + " )";
                    }
                    else
                    {
                        queryResults += "( " + SdlCache.GetSharedTableName("SdContacts") + ".EmailAddress LIKE @EmailAddressLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, ' ', '') LIKE @TelNumberCellNoSpaceLike";
                        queryResults += " OR ";
                        queryResults += " REPLACE(" + SdlCache.GetSharedTableName("SdContacts") + ".TelNumberCell, '+', '00') LIKE @TelNumberCellPlusLike)";
                    }
                }

                // Finishes the statement: the IsActive check is ANDed after all search clauses,
                // and results are sorted by ContactID ascending.
                lsSQL += queryResults + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".IsActive=" + DatabaseHandler.SQLBoolean(true) + " ORDER BY " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID";

                // An empty name goes to GetDatabaseHandler unless
                // SdlVenueInfo.ShareContactDatabase returns true for the active venue's contact
                // database name; in that case, that name is used.
                var database = "";
                if (SdlVenueInfo.ShareContactDatabase(SdlCache.ActiveVenue.ContactDatabaseName)) database = SdlCache.ActiveVenue.ContactDatabaseName;

                // The using block disposes the handler after the reader has been consumed.
                // Parameters must be added after CreateCommand and before ExecuteReader.
                using (var db = DatabaseHandler.GetDatabaseHandler(database))
                {
                    // All eleven parameters are bound every time. Values are trimmed, and straight
                    // apostrophes are replaced with the typographic ’. For example, "O'Neil" is
                    // sent as "O’Neil" and so only matches columns stored in that form.
                    db.CreateCommand(lsSQL);
                    db.AddParameter("@Firstname", DbType.String,
                        pContactSearchFields.FirstName.Trim().Replace("'", "’"), ParameterDirection.Input);
                    db.AddParameter("@Lastname", DbType.String,
                        pContactSearchFields.Surname.Trim().Replace("'", "’"), ParameterDirection.Input);
                    db.AddParameter("@TelNumberCell", DbType.String,
                        pContactSearchFields.TelNumberCell.Trim().Replace("'", "’"), ParameterDirection.Input);
                    db.AddParameter("@EmailAddress", DbType.String,
                        pContactSearchFields.EmailAddress.Trim().Replace("'", "’"), ParameterDirection.Input);
                    db.AddParameter("@FirstnameLike", DbType.String,
                        pContactSearchFields.FirstName.Trim().Replace("'", "’") + "%", ParameterDirection.Input);
                    // Spaces are removed before Trim here, so " Jo Ann " becomes "JoAnn%".
                    db.AddParameter("@FirstnameNoSpaceLike", DbType.String,
                        pContactSearchFields.FirstName.Replace(" ", "").Replace("'", "’").Trim() + "%", ParameterDirection.Input);
                    db.AddParameter("@LastnameLike", DbType.String,
                        pContactSearchFields.Surname.Trim().Replace("'", "’") + "%", ParameterDirection.Input);
                    db.AddParameter("@LastnameNoSpaceLike", DbType.String,
                        pContactSearchFields.Surname.Replace(" ", "").Replace("'", "’").Trim() + "%", ParameterDirection.Input);
                    db.AddParameter("@TelNumberCellNoSpaceLike", DbType.String,
                        pContactSearchFields.TelNumberCell.Replace(" ", "").Replace("'", "’").Trim() + "%", ParameterDirection.Input);
                    // Only '+' is swapped for "00" here, and spaces are kept; the SQL side also
                    // keeps spaces for this form.
                    db.AddParameter("@TelNumberCellPlusLike", DbType.String,
                        pContactSearchFields.TelNumberCell.Replace("+", "00").Trim() + "%", ParameterDirection.Input);
                    db.AddParameter("@EmailAddressLike", DbType.String,
                        "%" + pContactSearchFields.EmailAddress.Trim().Replace("'", "’") + "%", ParameterDirection.Input);
                    var sqlDataReader = await db.ExecuteReader(true);
                    // The reader has its own using block, so it is disposed when the loop ends,
                    // before the handler. Each column is fetched by the ordinal fixed in the
                    // SELECT list.
                    using (var tmpDataReader = sqlDataReader)
                    {
                        while (await tmpDataReader.ReadAsync())
                        {
                            // One model per row: ClientNo takes column 0 (ContactID) and Name
                            // takes column 2 (first name).
                            var lLocation = new SearchContactResultModel();
                            lLocation.ClientNo = await db.SQLGetId(tmpDataReader, 0);
                            lLocation.Title = await db.SQLGetString(tmpDataReader, 1);
                            lLocation.Name = await db.SQLGetString(tmpDataReader, 2);
                            lLocation.LastName = await db.SQLGetString(tmpDataReader, 3);
                            lLocation.IDNo = await db.SQLGetString(tmpDataReader, 4);
                            lLocation.CellNumber = await db.SQLGetString(tmpDataReader, 5);
                            // The survey count, and the visit count below, are read with SQLGetId
                            // and turned into strings for display.
                            lLocation.Surveys = (await db.SQLGetId(tmpDataReader, 6)).ToString();
                            var lCheck = await db.SQLGetBoolean(tmpDataReader, 7);
                            // RedFlag is shown in BlackListed as "Yes" or "No".
                            lLocation.BlackListed = lCheck ? "Yes" : "No";
                            // The LastVisited subquery yields NULL when the contact has no active
                            // linked reservation. A read value equal to SqlDateTime.MinValue
                            // leaves LastVisited empty. Otherwise the date is read a second time
                            // and formatted with ToShortDateString, which follows the current
                            // culture.
                            if (await db.SQLGetDateTime(tmpDataReader, 8) != SqlDateTime.MinValue)
                            {
                                var lVisitDate = await db.SQLGetDateTime(tmpDataReader, 8);
                                lLocation.LastVisited = lVisitDate.ToShortDateString();
                            }
                            else
                                lLocation.LastVisited = "";

                            // Counts rows in the reservation-contact link table whose reservation
                            // is active and not a no-show.
                            lLocation.Visits = (await db.SQLGetId(tmpDataReader, 9)).ToString();
                            lLocation.EmailAddress = await db.SQLGetString(tmpDataReader, 10);
                            lLocation.PassportNo = await db.SQLGetString(tmpDataReader, 11);
                            results.Add(lLocation);
                        }
                    }
                }
            }
            catch (Exception lEx)
            {
                // Any failure while building the query, running it or reading rows ends up as this
                // exception, with the original as InnerException, and the partly filled results
                // list is dropped.
                throw new Exception("Could not load Search data", lEx);
            }

            return results;
        }

        /// <summary>
        /// Loads the contact by pContactSearchFields.ContactID, overwrites its fields from the
        /// search fields, saves it and returns the saved ContactID. The comment is compared before
        /// and after, and a change triggers reservation remark updates and an activity log entry. A
        /// null string field in pContactSearchFields throws at its Trim call.
        /// </summary>
        public static async Task<int> SaveContactInfo(ContactSearchFields pContactSearchFields)
        {
            {
                // SdlContact.Load is called with the incoming ContactID, whatever its sign.
                var newContact = await SdlContact.Load(pContactSearchFields.ContactID);
                // The old comment is captured before the overwrite below. Without it, the check
                // after saving would compare the new comment with itself.
                var oldSpecRequirements = newContact.Comment;

                // These string fields are trimmed before storing; the postal address fields
                // further down are copied as given.
                newContact.Firstname = pContactSearchFields.FirstName.Trim();
                newContact.Lastname = pContactSearchFields.Surname.Trim();
                newContact.PassportNo = pContactSearchFields.PassportNo.Trim();
                newContact.TelNumberCell = pContactSearchFields.TelNumberCell.Trim();
                newContact.TelNumberWork = pContactSearchFields.TelNumberWork.Trim();
                newContact.FaxNumberWork = pContactSearchFields.FaxNumberWork.Trim();
                newContact.IDNo = pContactSearchFields.IDNo.Trim();
                newContact.CarRegistration1= pContactSearchFields.CarRegistration1.Trim();
                newContact.Comment = pContactSearchFields.Comment.Trim();
                // ContactFlag is set only when the loaded record's ContactID is zero or negative;
                // contacts with a positive ID keep their flag.
                if (newContact.ContactID <= 0) newContact.ContactFlag = (byte)ContactListType.FullyContacted;
                newContact.AddressPostalCntryID = pContactSearchFields.AddressPostalCntryID;
                newContact.AddressPostalProv = pContactSearchFields.AddressPostalProv;
                newContact.AddressPostalCity = pContactSearchFields.AddressPostalCity;
                newContact.AddressPostalAddress = pContactSearchFields.AddressPostalAddress;
                newContact.AddressPostalCode = pContactSearchFields.AddressPostalCode;
                newContact.EmailAddress = pContactSearchFields.EmailAddress.Trim();
                newContact.TitleID = pContactSearchFields.TitleID;

                // For these three IDs, -1 means "leave unchanged", so 0 is still copied. For
                // example, CountryID 0 overwrites the stored country, while -1 keeps it.
                if (pContactSearchFields.ContactText1ID > -1) newContact.ContactText1ID = pContactSearchFields.ContactText1ID;

                if (pContactSearchFields.ContactText2ID > -1) newContact.ContactText2ID = pContactSearchFields.ContactText2ID;

                if (pContactSearchFields.CountryID > -1) newContact.CountryID = pContactSearchFields.CountryID;

                // AccountID and ContactTypeID are copied only when positive, so 0 and -1 both keep
                // the stored value.
                if (pContactSearchFields.AccountID > 0) newContact.AccountID = pContactSearchFields.AccountID;

                if (pContactSearchFields.ContactTypeID > 0) newContact.ContactTypeID = pContactSearchFields.ContactTypeID;

                // The local object is replaced with Save's return value, so the ContactID checked
                // and returned below is the one Save produced.
                newContact = await SdlContact.Save(newContact, pContactSearchFields.ActiveUserID);

                // The old comment comes raw from the loaded record, while the new one is trimmed,
                // so a comment that differs only in surrounding spaces counts as changed.
                // Reservation remarks are updated before the log entry, and both calls are awaited
                // in order.
                if (newContact.ContactID > 0 && newContact.Comment != oldSpecRequirements)
                {
                    await SdhReservation.UpdateContactRemarks(newContact, oldSpecRequirements);
                    await SdlActivityLog.AddActivity("User changed contact special requirements from " + oldSpecRequirements + " to " + newContact.Comment, ActivityCategory.Contact,
                                                    newContact.ContactID, pContactSearchFields.ActiveUserID);
                }

                return newContact.ContactID;
            }
        }


        /// <summary>
        /// Compares the edited contact pContact with DBContact. For each of twenty name, email,
        /// phone and address fields that differ, it writes one Reservation-category activity entry
        /// against pResID. Returns true when the comparison ran, even if nothing differed, and
        /// false when it was skipped.
        /// </summary>
        public static async Task<bool> DoContactActivityLogs(SdlContactModel pContact, SdlContactModel DBContact,
                                                   int pResID, int pActiveUserID)
        {
            var result = false;
            // ContactID 1 is kept only for a contact whose last name is "UNKNOWN" in any letter
            // case. Otherwise pContact.ContactID becomes -1, which fails the check below, so
            // nothing is logged and false is returned. Lastname is read only when ContactID is 1,
            // so a null Lastname throws only in that case.
            if (pContact.ContactID == 1 && pContact.Lastname.ToUpper() != "UNKNOWN") pContact.ContactID = -1;
            // Logging needs both a positive contact ID and a positive reservation ID; for example,
            // pResID 0 returns false without comparing anything.
            if (pContact.ContactID > 0 && pResID > 0)
            {
                // The display name is built from the new values, so a rename is logged under the
                // new name.
                var contactDisplayName = pContact.Firstname + " " + pContact.Lastname;

                // Each check is independent and awaited in turn, so entries are written in this
                // fixed order. Values are compared with !=, so for string fields "smith" versus
                // "Smith" counts as a change.
                if (pContact.Firstname != DBContact.Firstname)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") firstname from " + DBContact.Firstname + " to " + pContact.Firstname,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.Lastname != DBContact.Lastname)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") lastname from " + DBContact.Lastname + " to " + pContact.Lastname,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.EmailAddress != DBContact.EmailAddress)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") email address from " + DBContact.EmailAddress + " to " + pContact.EmailAddress,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.TelNumberCell != DBContact.TelNumberCell)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") cell number from " + DBContact.TelNumberCell + " to " + pContact.TelNumberCell,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressPostalCode != DBContact.AddressPostalCode)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") postal code from " + DBContact.AddressPostalCode + " to " + pContact.AddressPostalCode,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.TelNumberHome != DBContact.TelNumberHome)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") home tel number from " + DBContact.TelNumberHome + " to " + pContact.TelNumberHome,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.TelNumberWork != DBContact.TelNumberWork)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") work tel number from " + DBContact.TelNumberWork + " to " + pContact.TelNumberWork,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressHomeAddress != DBContact.AddressHomeAddress)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") home address from " + DBContact.AddressHomeAddress + " to " + pContact.AddressHomeAddress,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressHomeCity != DBContact.AddressHomeCity)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") home city from " + DBContact.AddressHomeCity + " to " + pContact.AddressHomeCity,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressHomeCntry != DBContact.AddressHomeCntry)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") home country from " + DBContact.AddressHomeCntry + " to " + pContact.AddressHomeCntry,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressHomeProv != DBContact.AddressHomeProv)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") home province from " + DBContact.AddressHomeProv + " to " + pContact.AddressHomeProv,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressHomeCode != DBContact.AddressHomeCode)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") home code from " + DBContact.AddressHomeCode + " to " + pContact.AddressHomeCode,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressWorkAddress != DBContact.AddressWorkAddress)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") work address from " + DBContact.AddressWorkAddress + " to " + pContact.AddressWorkAddress,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressWorkCity != DBContact.AddressWorkCity)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") work city from " + DBContact.AddressWorkCity + " to " + pContact.AddressWorkCity,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressWorkCntry != DBContact.AddressWorkCntry)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") work country from " + DBContact.AddressWorkCntry + " to " + pContact.AddressWorkCntry,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressWorkProv != DBContact.AddressWorkProv)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") work province from " + DBContact.AddressWorkProv + " to " + pContact.AddressWorkProv,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                if (pContact.AddressWorkCode != DBContact.AddressWorkCode)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") work code from " + DBContact.AddressWorkCode + " to " + pContact.AddressWorkCode,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);

                // The postal address, city and country are checked here; the postal code is
                // checked earlier, alongside the phone numbers.
                if (pContact.AddressPostalAddress != DBContact.AddressPostalAddress)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") postal address from " + DBContact.AddressPostalAddress + " to " + pContact.AddressPostalAddress,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);

                if (pContact.AddressPostalCity != DBContact.AddressPostalCity)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") postal city from " + DBContact.AddressPostalCity + " to " + pContact.AddressPostalCity,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);

                if (pContact.AddressPostalCntry != DBContact.AddressPostalCntry)
                    await SdlActivityLog.AddActivity("User changed contact (" + contactDisplayName + ") postal country from " + DBContact.AddressPostalCntry + " to " + pContact.AddressPostalCntry,
                                                    ActivityCategory.Reservation, pResID, pActiveUserID);
                // Set after all comparisons, however many entries were written.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Builds a ContactSearchFields for pContactID. ContactID is always set, but contact data
        /// is copied only when pContactID is positive; for zero or negative IDs, the other fields
        /// keep ContactSearchFields' defaults.
        /// </summary>
        public static async Task<ContactSearchFields> LoadPersonSearchDetails(int pContactID)
        {

            ContactSearchFields lPersonSearchFields = new ContactSearchFields();
            lPersonSearchFields.ContactID = pContactID;

            // SdlContact.Load is called even when pContactID is not positive; the result is then
            // left unused.
            var lContact = await SdlContact.Load(pContactID);
            if (pContactID > 0)
            {
                lPersonSearchFields.FirstName = lContact.Firstname;
                lPersonSearchFields.Surname = lContact.Lastname;
                lPersonSearchFields.PassportNo = lContact.PassportNo;
                lPersonSearchFields.TelNumberCell = lContact.TelNumberCell;
                lPersonSearchFields.TelNumberWork = lContact.TelNumberWork;
                lPersonSearchFields.FaxNumberWork = lContact.FaxNumberWork;
                lPersonSearchFields.IDNo = lContact.IDNo;
                lPersonSearchFields.CarRegistration1 = lContact.CarRegistration1;
                lPersonSearchFields.Comment = lContact.Comment;
                // AccountID and ContactTypeID are not copied here; SaveContactInfo applies those
                // two only when they are positive.
                lPersonSearchFields.TitleID = lContact.TitleID;
                lPersonSearchFields.AddressPostalCntryID = lContact.AddressPostalCntryID;
                lPersonSearchFields.AddressPostalProv = lContact.AddressPostalProv;
                lPersonSearchFields.AddressPostalCity = lContact.AddressPostalCity;
                lPersonSearchFields.AddressPostalCode = lContact.AddressPostalCode;
                lPersonSearchFields.AddressPostalAddress = lContact.AddressPostalAddress;
                lPersonSearchFields.CountryID = lContact.CountryID;
                lPersonSearchFields.EmailAddress = lContact.EmailAddress;
                lPersonSearchFields.ContactText1ID = lContact.ContactText1ID;
                lPersonSearchFields.ContactText2ID = lContact.ContactText2ID;
                // NationalityID gets the same value as CountryID; no separate nationality is read
                // here.
                lPersonSearchFields.NationalityID = lContact.CountryID;
            }
            return lPersonSearchFields;
        }
    }
}
