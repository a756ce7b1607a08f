/*
 * Loads every transaction recorded against one day-end number, turns each row into a
 * DayEndTransactionModel and returns them as a list. The query reads the transaction table named
 * by GarletorCache, adding the venue's currency symbol, the product's name and its product type
 * through subqueries. Each row's amounts are split into tax and the amount excluding tax, and one
 * transaction type is picked from whichever linked ID is set. Any exception is logged and the rows
 * gathered so far are still returned.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class GarletorMonthEnds
    {
        #region Public methods

        /// <summary>
        /// Returns an empty list when no rows match or when the query fails before the first row is
        /// read.
        /// </summary>
        public static async Task<List<DayEndTransactionModel>> CreateDayEndTransactionData(int pDayEndNo)
        {
            var tDayEndTransactionList = new List<DayEndTransactionModel>();
            var tDayEndTransaction = new DayEndTransactionModel();
            try
            {
                // A zero day-end number is swapped for -2 before the query, so rows whose
                // SalesReconID is 0 are not selected; rows with -2 are selected instead.
                if (pDayEndNo == 0)
                {
                    pDayEndNo = -2;
                }
                // The reader ordinals used below (0 to 15) follow the order of this select list,
                // so adding or reordering columns means updating every index.
                var tCmdText = "SELECT T.TransactionID," +
                       "T.DateCreated," +
                       "T.Comments," +
                       "T.DateEffective," +
                       "T.ReservationID," +
                       "T.ContactID," +
                       "(SELECT CurrencySymbol FROM SdVenues" +
                            " WITH (NOLOCK) WHERE VenueID > 0)," +
                       "T.Amount," +
                       "T.Tax1," +
                       "T.PaymentTypeID," +
                       "T.ExpenseTypeID," +
                       "T.LevyID," +
                       "T.ProductID," +
                       "T.Cancel_TransactionID," +
                       "(SELECT P.Name FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductID=T.ProductID)," +
                       "(SELECT PT.ProductTypeType FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID=(SELECT P.ProductTypeID FROM GarletorProducts P WHERE P.ProductID=T.ProductID))" +
                    " FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.SalesReconID=" + pDayEndNo;
                using (var tDatabase = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The command must be created on the handler before ExecuteReader is called.
                    tDatabase.CreateCommand(tCmdText);
                    using (var tReader = await tDatabase.ExecuteReader(true))
                    {
                        while (await tReader.ReadAsync())
                        {
                            // Resetting the model for each row keeps values set for an earlier
                            // row, such as TransactionType, from carrying into this one.
                            tDayEndTransaction = default(DayEndTransactionModel);

                            tDayEndTransaction.TransactionID = await tDatabase.SQLGetId(tReader, 0);
                            tDayEndTransaction.Created = await tDatabase.SQLGetDateTime(tReader, 1);
                            tDayEndTransaction.Code = await tDatabase.SQLGetString(tReader, 2);
                            tDayEndTransaction.Effective = await tDatabase.SQLGetDateTime(tReader, 3);
                            // The venue comes from the cached active venue, not from the row.
                            tDayEndTransaction.VenueID = GarletorCache.ActiveVenue.VenueID;
                            tDayEndTransaction.ReservationID = await tDatabase.SQLGetId(tReader, 4);
                            tDayEndTransaction.GuestID = await tDatabase.SQLGetId(tReader, 5);
                            tDayEndTransaction.Currency = (await tDatabase.SQLGetString(tReader, 6)).Trim();
                            var Amount = await tDatabase.SQLGetDecimal(tReader, 7);
                            var Tax = await tDatabase.SQLGetDecimal(tReader, 8);

                            // Amount already includes tax, so Amount 115 with Tax1 15 gives
                            // AmountExcl 100.
                            tDayEndTransaction.AmountExcl = Amount - Tax;
                            tDayEndTransaction.Tax = Tax;
                            tDayEndTransaction.Amount = Amount;

                            var tId = await tDatabase.SQLGetId(tReader, 9);
                            // The payment type is set from column 9 for every row, whether or not
                            // the row counts as a payment.
                            tDayEndTransaction.PaymentType = getPaymentType(tId);
                            // Checks run in a fixed priority: a payment type above zero wins, then
                            // expense, levy, product, and reversal, so a row with several IDs set
                            // takes the first match.
                            if (tId > 0)
                            {
                                tDayEndTransaction.TransactionType = "Payment";
                            }
                            else
                            {
                                //Expense
                                if (await tDatabase.SQLGetId(tReader, 10) > 0)
                                {
                                    tDayEndTransaction.TransactionType = "Expense";
                                }
                                //Levy
                                else if (await tDatabase.SQLGetId(tReader, 11) > 0)
                                {
                                    tDayEndTransaction.TransactionType = "Levy";
                                }
                                //Product
                                else if (await tDatabase.SQLGetId(tReader, 12) > 0)
                                {
                                    // Column 15 is the product type read from
                                    // GarletorProductTypes; a value other than the three cases
                                    // leaves TransactionType at its default.
                                    switch ((ProductTypeTypes)tReader.GetByte(15))
                                    {
                                        case (ProductTypeTypes.Accommodation):
                                            tDayEndTransaction.TransactionType = "Accommodation";
                                            break;
                                        case (ProductTypeTypes.Conference):
                                            tDayEndTransaction.TransactionType = "Conference";
                                            break;
                                        case (ProductTypeTypes.Other):
                                            tDayEndTransaction.TransactionType = "Charge";
                                            break;
                                    }
                                }
                                //Reversed Transaction
                                else if (await tDatabase.SQLGetId(tReader, 13) > 0)
                                {
                                    tDayEndTransaction.TransactionType = "Reversal";
                                }
                                else
                                {
                                    // No linked ID set means the type is an empty string rather
                                    // than left unset.
                                    tDayEndTransaction.TransactionType = "";
                                }
                            }
                            // Column 14 is the product name from the subquery; the string it
                            // yields for rows with no product comes from SQLGetString.
                            tDayEndTransaction.ProductName = await tDatabase.SQLGetString(tReader, 14);

                            tDayEndTransactionList.Add(tDayEndTransaction);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under the active venue and swallowed, so callers cannot
                // tell a failure from a day end with fewer transactions.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Normal, "", ex);
            }
            return tDayEndTransactionList;
        }
        #endregion
    }
}
