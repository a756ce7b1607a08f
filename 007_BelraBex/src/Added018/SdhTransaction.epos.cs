using System;
using System.Collections.Generic;
using System.Data;
using Infrastructure.Common.Constants;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class SdhTransaction
    {
        /// <summary>
        /// The transactions of the reservation as at <paramref name="pValueDate"/> (018 LoadConferenceTransFormData): those
        /// effective up to and including that day, cancelled ones included (callers test CancelTransactionID).
        /// </summary>
        public static List<SdhTransactionModel> LoadReservationTransactionsOfReservationAtDate(int pReservationID, DateTime pValueDate)
        {
            if (pReservationID <= 0)
                return new List<SdhTransactionModel>();

            List<DBParam> parms = resIDParam(pReservationID);
            parms.Add(new DBParam
            {
                Name = "@NextDay",
                DBType = DbType.DateTime,
                Value = pValueDate.Date.AddDays(1)
            });

            return GetTransactions(" WHERE SdTransactions.ReservationID=@ResID AND SdTransactions.DateEffective<@NextDay",
                SdlConstants.TRANSACTIONSSQLORDERCLAUSE, 0, parms).GetAwaiter().GetResult() ?? new List<SdhTransactionModel>();
        }
    }
}
