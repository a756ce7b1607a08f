using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class SdlCache
    {
        /// <summary>
        /// The nights from arrival up to the day before departure (a room, not a conference room).
        /// </summary>
        public static List<DateTime> GetDates(DateTime pArrivalDate, DateTime pDepartDate)
        {
            return GetDates(pArrivalDate, pDepartDate, false);
        }

        /// <summary>
        /// The system expense types that allocation leaves alone (SdlExpenseTypes.ExpenseTypeID).
        /// </summary>
        public enum ExpenseTypeEnum
        {
            WriteOff = ExpenseTypeConsts.WriteOff,
            CreditNote = ExpenseTypeConsts.CreditNoteSales
        }
    }
}
