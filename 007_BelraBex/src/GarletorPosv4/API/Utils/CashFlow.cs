/*
 * Reads payment data for the dashboard's cash flow view, filtered by a day-end ID and a date
 * range. GetCashFlowDetails lists individual payments for one payment-type bucket.
 * GetCashFlowChartData totals payments for a chart: one query batch returns cash, card and EFTPOS
 * totals as separate result sets, and a second query over every other type is folded into a single
 * Other slice. The SQL comes from getPaymentDetailsSQL or getPaymentAmountSQL, each given an extra
 * PaymentTypeID filter. Every command binds @StartDate to the start date's midnight and @EndDate
 * to the end date passed through ToEndOfDay.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class Dashboard
    {
        public partial class CashFlow
        {
            /// <summary>
            /// The literal IDs 1, 2 and 4 select the CASH, CARD and EFTPOS filters. Any other
            /// value, such as 0 or 3, selects payments that are none of those three types.
            /// </summary>
            public static async Task<List<CashFlowPayemnt>> GetCashFlowDetails(int pDayEndID, int pPaymentTypeID, DateTime pStartDate, DateTime pEndDate)
            {
                string sqlStr = string.Empty;
                List<CashFlowPayemnt> payments = new List<CashFlowPayemnt>();

                switch (pPaymentTypeID)
                {
                    case 1:
                        sqlStr += getPaymentDetailsSQL("AND PaymentTypeID=" + ((int)PaymentType.PaymentTypes.CASH).ToString(), pDayEndID);
                        break;
                    case 2:
                        sqlStr += getPaymentDetailsSQL("AND PaymentTypeID=" + ((int)PaymentType.PaymentTypes.CARD).ToString(), pDayEndID);
                        break;
                    case 4:
                        sqlStr += getPaymentDetailsSQL("AND PaymentTypeID=" + ((int)PaymentType.PaymentTypes.EFTPOS).ToString(), pDayEndID);
                        break;
                    default:
                        sqlStr += getPaymentDetailsSQL(
                            " AND PaymentTypeID<>" + ((int)PaymentType.PaymentTypes.CASH).ToString() +
                            " AND PaymentTypeID<>" + ((int)PaymentType.PaymentTypes.CARD).ToString() +
                            " AND PaymentTypeID<>" + ((int)PaymentType.PaymentTypes.EFTPOS).ToString()
                        , pDayEndID);

                        break;
                }

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr, null);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // Columns are read by ordinals 0 to 8, so this order must match the select
                        // list built by getPaymentDetailsSQL.
                        while (await SQLdta.ReadAsync())
                        {
                            CashFlowPayemnt payment = new CashFlowPayemnt();

                            payment.TransactionID = await DB.SQLGetId(SQLdta, 0);
                            payment.PaymentTypeID = await DB.SQLGetId(SQLdta, 1);
                            payment.ReservationID = await DB.SQLGetId(SQLdta, 2);
                            payment.GuestContactID = await DB.SQLGetId(SQLdta, 3);
                            payment.GuestName = await DB.SQLGetString(SQLdta, 4);
                            payment.CompanyAccountID = await DB.SQLGetId(SQLdta, 5);
                            payment.CompanyName = await DB.SQLGetString(SQLdta, 6);
                            payment.Amount = await DB.SQLGetDecimal(SQLdta, 7);
                            payment.IsDeposit = await DB.SQLGetBoolean(SQLdta, 8);

                            // A payment with neither a positive guest contact nor a positive
                            // company account is shown as Casual Sale.
                            if (payment.GuestContactID <= 0 && payment.CompanyAccountID <= 0)
                            {
                                payment.GuestName = "Casual Sale";
                            }
                            payments.Add(payment);

                            payment = new CashFlowPayemnt();
                        }
                    }
                }

                return payments;
            }

            /// <summary>
            /// Returns up to four slices: one per row from the cash, card and EFTPOS queries, then
            /// at most one combined Other slice with ID -1.
            /// </summary>
            public static async Task<List<CashFlowChartData>> GetCashFlowChartData(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
            {
                List<CashFlowChartData> cashflow = new List<CashFlowChartData>();

                string sqlStr = string.Empty;

                // The three queries are concatenated into one batch, so the reader returns one
                // result set per type in this order.
                sqlStr += getPaymentAmountSQL("AND PaymentTypeID=" + ((int)PaymentType.PaymentTypes.CASH).ToString(), pDayEndID);
                sqlStr += getPaymentAmountSQL("AND PaymentTypeID=" + ((int)PaymentType.PaymentTypes.CARD).ToString(), pDayEndID);
                sqlStr += getPaymentAmountSQL("AND PaymentTypeID=" + ((int)PaymentType.PaymentTypes.EFTPOS).ToString(), pDayEndID);

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlStr, null);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // The do-while reads the current result set before moving on. Each row
                        // becomes its own slice, with its colour from getPaymentTypeColor.
                        do
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                int PaymentTypeID = await DB.SQLGetId(SQLdta, 0);

                                CashFlowChartData data = new CashFlowChartData();
                                data.PaymentTypeID = PaymentTypeID;
                                data.Total = await DB.SQLGetDecimal(SQLdta, 1);
                                data.PaymentName = await DB.SQLGetString(SQLdta, 2);
                                data.Color = getPaymentTypeColor(PaymentTypeID);

                                cashflow.Add(data);
                            }
                        } while (await SQLdta.NextResultAsync());
                    }

                    // The same handler is reused after the first reader is disposed. CreateCommand
                    // comes before the parameters, which are added again for the new command.
                    sqlStr = getPaymentAmountSQL(

                        " AND PaymentTypeID<>" + ((int)PaymentType.PaymentTypes.CASH).ToString() +
                        " AND PaymentTypeID<>" + ((int)PaymentType.PaymentTypes.CARD).ToString() +
                        " AND PaymentTypeID<>" + ((int)PaymentType.PaymentTypes.EFTPOS).ToString()
                        , pDayEndID);

                    DB.CreateCommand(sqlStr, null);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);

                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // All rows of the other-types query accumulate into this one entry. For
                        // example, rows of 50 and 25 give an Other total of 75.
                        bool onePayment = false;
                        CashFlowChartData data = new CashFlowChartData();
                        data.PaymentTypeID = -1;
                        data.Total = 0;
                        data.PaymentName = "Other";
                        data.Color = getPaymentTypeColor(-1);

                        do
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                onePayment = true;

                                decimal Depsit = data.Total;
                                data.Total = Depsit + await DB.SQLGetDecimal(SQLdta, 1);
                            }
                        } while (await SQLdta.NextResultAsync());

                        // The Other slice is added only if at least one row was read, so a query
                        // returning no rows adds nothing.
                        if (onePayment)
                        {
                            cashflow.Add(data);
                        }
                    }
                }

                return cashflow;
            }

        }

    }
}
