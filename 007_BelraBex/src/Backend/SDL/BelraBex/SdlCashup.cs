/*
 * Reads and writes cashup payment figures: per-payment-type amounts in SdCashupPayments, and four
 * summary amounts held as columns of SXCashUps. Both load methods fetch payment rows for a set of
 * cashup IDs and then append the four summary entries built by getValuesOnCashup, each marked with
 * PaymentTypeID -1. SaveCashupPayments takes such a list back. It inserts positive type IDs as new
 * SdCashupPayments rows and routes negative ones through updateCashup, which maps the entry's Name
 * to an SXCashUps column with getColumnName. The summary names produced on load are exactly those
 * getColumnName recognises, so a loaded list can be saved unchanged.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System.Collections.Generic;
using DatabaseHandlers;
using Logging;
using System.Data;
using DatabaseHandlers.DatabaseInterface;
using System.Globalization;
using System.Linq;

namespace BelraBex
{
    public partial class CashupPayments
    {

        /// <summary>
        /// Returns one entry per payment type, with amounts summed over all given cashups and
        /// ordered by PaymentTypeID, followed by the four summary entries. Any exception is logged,
        /// not rethrown, and the entries gathered up to that point are returned.
        /// </summary>
        public static async Task<List<UserCashupPayments>> LoadCashupManagementPayments(List<int> pCashupIDs)
        {
            List<UserCashupPayments> cashupPayments = new List<UserCashupPayments>();

            // Builds the IN list by appending each ID plus " ," and then dropping the final comma;
            // IDs 3 and 7 give "3 ,7 ", and the trailing space is harmless in SQL. An empty list
            // leaves the string empty.
            string lstr_CashUpIDs = "";

            if (pCashupIDs.Count > 0)
            {
                for (int i = 0; i < pCashupIDs.Count; i++)
                {
                    lstr_CashUpIDs = lstr_CashUpIDs + pCashupIDs[i].ToString() + " ,";
                }

                lstr_CashUpIDs = lstr_CashUpIDs.Remove(lstr_CashUpIDs.Length - 1, 1);
            }
            try
            {
                DataTable dt = new DataTable();
                DataSet dataSet = new DataSet();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The subquery puts the payment type's name in column 1, so the loop below
                    // reads ID, name and summed amount by position 0, 1 and 2.
                    string sql = "SELECT PaymentTypeID, (SELECT Name FROM SdlPaymentTypes PT WITH (NOLOCK) WHERE CP.PaymentTypeID = PT.PaymentTypeID), SUM(Amount) FROM SdCashupPayments CP WITH (NOLOCK) WHERE CashUpID in (" + lstr_CashUpIDs + ") GROUP BY PaymentTypeID ORDER BY PaymentTypeID";
                    DB.CreateCommand(sql, null);
                    using (System.Data.Common.DbDataAdapter adapter = await DB.CreateAdapter())
                    {
                        adapter.Fill(dataSet);
                    }

                    if (dataSet != null && dataSet.Tables != null)
                    {
                        dt = dataSet.Tables[0];
                    }
                }

                foreach (DataRow dr in dt.Rows)
                {
                    UserCashupPayments payment = new UserCashupPayments();
                    payment.PaymentTypeID = Convert.ToInt32(dr[0]);
                    payment.Name = Convert.ToString(dr[1]);
                    payment.Amount = Convert.ToDecimal(dr[2]);
                    cashupPayments.Add(payment);
                }

                // The summary entries come from a separate query on a separate handle and are
                // appended after the per-type entries.
                cashupPayments.AddRange(await getValuesOnCashup(pCashupIDs));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.None);
            }

            return cashupPayments;
        }

        /// <summary>
        /// Returns false for a null or empty list without touching the database. Otherwise okay
        /// holds the result of the most recent INSERT that completed, true only if it affected
        /// exactly one row; earlier inserts are overwritten and summary updates never change it.
        /// </summary>
        public static async Task<bool> SaveCashupPayments(int pCashUpID, List<UserCashupPayments> pUserCashOnHand)
        {
            bool okay = false;
            if (pUserCashOnHand != null && pUserCashOnHand.Count > 0)
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    foreach (UserCashupPayments payment in pUserCashOnHand)
                    {
                        // Entries with a type ID of zero match neither branch and are skipped.
                        if (payment.PaymentTypeID > 0)
                        {
                            try
                            {
                                // The new CashUpPaymentID is one more than the current maximum, or
                                // 1 on an empty table via ISNULL; a maximum of 41 gives 42. The
                                // invariant culture writes 12.5 as "12.5" whatever the machine's
                                // decimal separator.
                                string sql = "INSERT INTO SdCashupPayments (CashUpPaymentID, CashUpID, PaymentTypeID, Amount) VALUES ((SELECT ISNULL(MAX(CP.CashUpPaymentID + 1), 1) FROM SdCashupPayments CP WITH (NOLOCK)), " + pCashUpID.ToString() + ", " + payment.PaymentTypeID.ToString() + ", " + payment.Amount.ToString(CultureInfo.InvariantCulture) + ");";
                                DB.CreateCommand(sql, null);
                                int result = await DB.ExecuteNonQuery();
                                okay = result == 1;
                            }
                            catch (Exception ex)
                            {
                                // A failed insert is logged and the loop continues, leaving okay
                                // at its previous value.
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.None);
                            }
                        }
                        else if (payment.PaymentTypeID < 0)
                        {
                            // Negative IDs mark summary entries; their amount overwrites an
                            // SXCashUps column on the same handle instead of adding a row.
                            await updateCashup(pCashUpID, payment.Amount, payment.Name, DB);
                        }
                    }
                }
            }

            return okay;
        }

        /// <summary>
        /// Writes one summary amount into the SXCashUps row whose CashUpNumber equals the cashup
        /// ID. Errors are logged and swallowed, so the caller's loop goes on to the next entry.
        /// </summary>
        private static async Task updateCashup(int cashUpID, decimal amount, string name, IDatabase DB)
        {
            try
            {
                string column = getColumnName(name);
                // The two closed-to amounts are stored unsigned; -150.00 is written as 150.00.
                if (column == "ClosedToResAmount" || column == "ClosedToAccAmount")
                {
                    amount = Math.Abs(amount);
                }
                string sql = "UPDATE SXCashUps SET " + column + " = " + amount.ToString(CultureInfo.InvariantCulture) + " WHERE CashUpNumber = " + cashUpID.ToString();
                DB.CreateCommand(sql, null);
                await DB.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.None);
            }
        }

        /// <summary>
        /// Maps a summary entry's display name to its SXCashUps column by exact, case-sensitive
        /// comparison; any other name yields null.
        /// </summary>
        private static string getColumnName(string pName)
        {
            if (pName == "Float Amount")
            {
                return "UserFloatAmount";
            }
            else if (pName == "Closed to Reservation")
            {
                return "ClosedToResAmount";
            }
            else if (pName == "Closed to Account")
            {
                return "ClosedToAccAmount";
            }
            else if (pName == "Total Cash on Hand")
            {
                return "UserCashOnHand";
            }

            return null;

        }

        /// <summary>
        /// Like LoadCashupManagementPayments but without grouping or ordering: each stored payment
        /// row for the given cashups becomes its own entry, followed by the four summary entries.
        /// Errors are logged and the entries gathered so far are returned.
        /// </summary>
        public static async Task<List<UserCashupPayments>> LoadUserCashPayments(List<int> pCashupIDs)
        {
            List<UserCashupPayments> cashupPayments = new List<UserCashupPayments>();

            try
            {
                DataSet dataSet = new DataSet();
                DataTable dt = new DataTable();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // string.Join leaves no trailing separator; IDs 3 and 7 give "3,7".
                    string sql = " SELECT PaymentTypeID, (SELECT Name FROM SdlPaymentTypes PT WITH (NOLOCK) WHERE CP.PaymentTypeID = PT.PaymentTypeID), Amount FROM SdCashupPayments CP WITH (NOLOCK) WHERE CashUpID IN (" + string.Join(",", pCashupIDs.Select(x => x.ToString())) + ")";
                    DB.CreateCommand(sql, null);

                    using (System.Data.Common.DbDataAdapter adapter = await DB.CreateAdapter())
                    {
                        adapter.Fill(dataSet);
                    }

                    if (dataSet != null && dataSet.Tables != null)
                    {
                        dt = dataSet.Tables[0];
                    }
                }

                foreach (DataRow dr in dt.Rows)
                {
                    UserCashupPayments payment = new UserCashupPayments();
                    payment.PaymentTypeID = Convert.ToInt32(dr[0]);
                    payment.Name = Convert.ToString(dr[1]);
                    payment.Amount = Convert.ToDecimal(dr[2]);
                    cashupPayments.Add(payment);
                }

                cashupPayments.AddRange(await getValuesOnCashup(pCashupIDs));
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.None);
            }

            return cashupPayments;
        }

        /// <summary>
        /// Returns the four summary amounts summed across the given cashups. Each is an entry with
        /// PaymentTypeID -1 and a Name that getColumnName maps back to its column.
        /// </summary>
        private static async Task<List<UserCashupPayments>> getValuesOnCashup(List<int> pCashupIDs)
        {
            string lstr_CashUpIDs = "";

            if (pCashupIDs.Count > 0)
            {
                for (int i = 0; i < pCashupIDs.Count; i++)
                {
                    lstr_CashUpIDs = lstr_CashUpIDs + pCashupIDs[i].ToString() + " ,";
                }

                lstr_CashUpIDs = lstr_CashUpIDs.Remove(lstr_CashUpIDs.Length - 1, 1);
            }
            List<UserCashupPayments> cashupPayments = new List<UserCashupPayments>();
            try
            {
                DataSet dataSet = new DataSet();
                // An aggregate with no GROUP BY returns one row even when no cashup matches, and
                // ISNULL turns those empty sums into 0, so the loop below yields four entries.
                string sql = " SELECT ISNULL(SUM(UserFloatAmount), 0), ISNULL(SUM(ClosedToAccAmount), 0), ISNULL(SUM(ClosedToResAmount), 0), ISNULL(SUM(UserCashOnHand), 0) FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber in ( " + lstr_CashUpIDs + " )";
                DataTable dt = new DataTable();
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql, null);
                    using (System.Data.Common.DbDataAdapter adapter = await DB.CreateAdapter())
                    {
                        adapter.Fill(dataSet);
                    }

                    if (dataSet != null && dataSet.Tables != null)
                    {
                        dt = dataSet.Tables[0];
                    }
                }
                foreach (DataRow dr in dt.Rows)
                {
                    UserCashupPayments payment = new UserCashupPayments();
                    payment.PaymentTypeID = -1;
                    payment.Name = "Float Amount";
                    payment.Amount = Convert.ToDecimal(dr[0]);
                    cashupPayments.Add(payment);

                    payment = new UserCashupPayments();
                    payment.PaymentTypeID = -1;
                    // The query's column order is float, closed to account, closed to reservation,
                    // cash on hand, so dr[1] is the account amount and dr[2] the reservation
                    // amount.
                    payment.Name = "Closed to Account";
                    payment.Amount = Convert.ToDecimal(dr[1]);
                    cashupPayments.Add(payment);

                    payment = new UserCashupPayments();
                    payment.PaymentTypeID = -1;
                    payment.Name = "Closed to Reservation";
                    payment.Amount = Convert.ToDecimal(dr[2]);
                    cashupPayments.Add(payment);

                    payment = new UserCashupPayments();
                    payment.PaymentTypeID = -1;
                    payment.Name = "Total Cash on Hand";
                    payment.Amount = Convert.ToDecimal(dr[3]);
                    cashupPayments.Add(payment);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.None);
            }

            return cashupPayments;
        }
    }
}
