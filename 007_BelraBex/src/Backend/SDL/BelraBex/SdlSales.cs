/*
 * Builds lists of options a casual sale can be charged to: in-house reservations with their guest,
 * product and agent account, or debtor accounts on their own. GetCasualSalesOptions picks the
 * query by sales type. Each query is assembled as SQL text and read row by row into
 * CasualSaleOption objects, and any failure is rethrown wrapped with a message naming the list.
 * Account-only options carry -1 or empty values in the reservation, contact and product fields.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public class CasualSales
    {
        public static async Task<List<CasualSaleOption>> GetCasualSalesOptions(CasualSalesType pType)
        {
            // Types other than InHouseGuests and Account get an empty list rather than an error.
            switch (pType)
            {
                case CasualSalesType.InHouseGuests:
                    return await getInHouseReservationItems();
                case CasualSalesType.Account:
                    return await getAccountItems();
                default:
                    return new List<CasualSaleOption>();
            }
        }

        private static async Task<List<CasualSaleOption>> getInHouseReservationItems()
        {
            List<CasualSaleOption> saleOptions = new List<CasualSaleOption>();
            StringBuilder sql = new StringBuilder();
            // The contacts table name comes from SdlCache, so the query is spliced together with
            // Append rather than written as one literal.
            var contactsTableName = SdlCache.GetSharedTableName("SdContacts");

            try
            {
                // What information do we need?
                sql.Append("SELECT");
                // AppendLine ends each fragment with a newline, so a table name appended right
                // after it, as after the comma or INNER JOIN below, starts on the next line, which
                // SQL reads as ordinary whitespace.
                sql.AppendLine(" ReservationID");
                sql.AppendLine(",").Append(contactsTableName).Append(".ContactID");
                sql.AppendLine(",Firstname");
                sql.AppendLine(",Lastname");
                sql.AppendLine(",ProductID");
                sql.AppendLine(",Agent_AccountID");
                sql.AppendLine(",SdReservations.RateNameID");
                // The CASE expressions give a null account name and number when the reservation
                // has no agent account.
                sql.AppendLine(",CASE WHEN Agent_AccountID IS NOT NULL THEN SdAccounts.Name ELSE NULL END AS AccountName");
                sql.AppendLine(",CASE WHEN Agent_AccountID IS NOT NULL THEN SdAccounts.AccountNumber ELSE NULL END AS AccountNumber");
                sql.AppendLine(" FROM SdReservations WITH (NOLOCK)");
                sql.AppendLine(" INNER JOIN " ).Append(contactsTableName);
                sql.AppendLine(" WITH (NOLOCK) ON SdReservations.ContactID=" ).Append(contactsTableName).Append(".ContactID");
                // The WHERE conditions test SdReservations columns, so account rows with no
                // matching reservation are filtered out and each result row is a reservation.
                sql.AppendLine(" FULL OUTER JOIN SdAccounts WITH (NOLOCK) ON SdReservations.Agent_AccountID = SdAccounts.AccountID");
                sql.AppendLine(" WHERE SdReservations.IsActive=").Append(DatabaseHandler.SQLBoolean(true));
                sql.AppendLine(" AND SdReservations.IsConfRoom=").Append(DatabaseHandler.SQLBoolean(false));
                // When the venue's ActiveOutsInPOS setting is on, confirmed reservations are
                // offered as well as active ones.
                if (SdlCache.ActiveVenueFromDB.ActiveOutsInPOS)
                {
                    sql.AppendLine(" AND (SdReservations.ReservationStatusID=" + ((int)ReservationStatus.Active) + " OR SdReservations.ReservationStatusID=" + ((int)ReservationStatus.Confirmed) + ")");
                }
                else
                {
                    sql.AppendLine(" AND SdReservations.ReservationStatusID=" + ((int)ReservationStatus.Active) + "");
                }
                sql.AppendLine(" ORDER BY Lastname");

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql.ToString(), null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Column indexes follow the SELECT order: 0 ReservationID, 1
                            // ContactID, 2 and 3 the names, 4 ProductID, 5 agent account, 6 rate
                            // name, 7 and 8 account name and number. The contact name is trimmed,
                            // so an empty first name and "Smith" give "Smith".
                            saleOptions.Add(new CasualSaleOption
                            {
                                ReservationID = await DB.SQLGetId(SQLdta, 0),
                                ContactID = await DB.SQLGetId(SQLdta, 1),
                                ContactName = (await DB.SQLGetString(SQLdta, 2) + " " + await DB.SQLGetString(SQLdta, 3)).Trim(),
                                ProductID = await DB.SQLGetId(SQLdta, 4),
                                ProductName = SdhProduct.GetProductName(await DB.SQLGetId(SQLdta, 4)) + " - " + SdhProduct.GetProductDescription(await DB.SQLGetId(SQLdta, 4)),
                                AccountID = await DB.SQLGetId(SQLdta, 5),
                                ReservationRateNameID = await DB.SQLGetId(SQLdta, 6),
                                AccountName = await DB.SQLGetString(SQLdta, 7),
                                AccountNumber = await DB.SQLGetString(SQLdta, 8),
                            });
                        }
                    } //using
                }
            }
            catch (Exception ex)
            {
                // Unlike the cashup loaders, failures here are not logged but rethrown to the
                // caller, with the original exception kept as the inner exception.
                throw new Exception("Casual Sales : Could not load in house options", ex);
            }

            return saleOptions;
        }

        /// <summary>
        /// Returns active debtor accounts whose BlockPos flag is false, ordered by name, each as an
        /// option with no reservation attached.
        /// </summary>
        private static async Task<List<CasualSaleOption>> getAccountItems()
        {
            List<CasualSaleOption> saleOptions = new List<CasualSaleOption>();
            StringBuilder sql = new StringBuilder();
            var accountsTableName = SdlCache.GetSharedTableName("SdAccounts");

            try
            {
                sql.Append("SELECT");
                sql.AppendLine(" AccountID");
                sql.AppendLine(",AccountNumber");
                sql.AppendLine(",Name");
                // The newline from AppendLine separates FROM from the appended table name, so no
                // trailing space is needed.
                sql.AppendLine(" FROM" ).Append(accountsTableName);
                sql.AppendLine(" WITH (NOLOCK) WHERE BlockPos=").Append(DatabaseHandler.SQLBoolean(false));
                sql.AppendLine(" AND IsDebtor=").Append(DatabaseHandler.SQLBoolean(true));
                sql.AppendLine(" AND IsActive=").Append(DatabaseHandler.SQLBoolean(true));
                sql.AppendLine(" ORDER BY Name");

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql.ToString(), null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            saleOptions.Add(new CasualSaleOption
                            {
                                ReservationID = -1,
                                AccountID = await DB.SQLGetId(SQLdta, 0),
                                AccountNumber = await DB.SQLGetString(SQLdta, 1),
                                AccountName = await DB.SQLGetString(SQLdta, 2),

                                ContactID = -1,
                                ContactName = string.Empty,
                                ProductID = -1,
                                ProductName = string.Empty,
                                ReservationRateNameID = -1,
                            });
                        }
                    } //using
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Casual Sales : Could not load account options", ex);
            }

            return saleOptions;
        }


    }
}
