/*
 * Settings for laying out a reservation's transactions: the transaction view, the reservation and
 * its transaction list, the HTML document type, and flags for sorting, quote mode and leaving the
 * levy out of PDF amounts.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct LoadTranLayoutStruct
    {
        public TransactionViewConsts TransView { get; set; }
        public SdhReservationModel Reservation { get; set; }
        public List<SdhTransactionModel> Transactions { get; set; }
        public HTMLDocType DocType { get; set; }
        public bool DoSort { get; set; }
        public bool IsQuote { get; set; }
        public bool ExcludeLevyFromPDFAmount { get; set; }
    }
}
