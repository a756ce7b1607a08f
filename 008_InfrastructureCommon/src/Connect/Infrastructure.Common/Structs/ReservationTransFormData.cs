/*
 * Transactions form data for a reservation: both reservation models, invoice count, interface
 * settings, a default foreign currency, billing accounts, the transactions with display info,
 * balances, and the hold state.
 */
using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public partial struct ReservationTransFormData
    {
        public SdhReservationModel BackEndReservation { get; set; }
        public StructuredReservationModel Reservation { get; set; }
        public CountInvoicesOnReservationDataStruct ResInvoicesCount { get; set; }
        public SdlInterfacesModel ApiSettings { get; set; }
        public SdhCurrencyModel DefaultForeignCurrency { get; set; }
        public List<BillAccount> BillingAccounts { get; set; }
        public List<SdhTransactionModel> Transactions { get; set; }
        /// <summary>
        /// A separate list beside Transactions; nothing here makes the two match in length or
        /// order.
        /// </summary>
        public List<sTransDispInfo> TransDisplayInfo { get; set; }
        public ReservationBalances ResBalances { get; set; }
        public int UserHoldingID { get; set; }
        public string UserHoldingName { get; set; }
        public bool IsHeld { get; set; }
    }
}
