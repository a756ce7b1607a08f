/*
 * Bundles the values for an ESD invoice post: a view constant, a reservation model, its
 * transaction list, a document type and a sort flag.
 */
namespace Infrastructure.Common.Structs
{
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Models;
    using System.Collections.Generic;

    public struct ESDInvoiceTransPostStruct
    {
        public TransactionViewConsts TransView { get; set; }
        public SdhReservationModel Res { get; set; }
        public List<SdhTransactionModel> Trans { get; set; }
        public HTMLDocType DocType { get; set; }
        public bool DoSort { get; set; }
    }
}
