/*
 * Collects the inputs for one generate call: conference, quote and group flags, with the quote,
 * group reservations or single reservation they apply to, a charge-master flag, a custom tax
 * switch and amount, a rate name, the acting user and the override items.
 */
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct GenerateInfo
    {
        public bool IsConference { get; set; }
        public bool IsQuote { get; set; }
        public SdhQuoteModel Quote { get; set; }
        public bool IsGroup { get; set; }
        public bool ChargeMaster { get; set; }
        public List<SdhReservationModel> Group { get; set; }
        public SdhReservationModel Res { get; set; }
        public bool UseCustomTax { get; set; }
        public decimal CustomTaxAmount { get; set; }
        public int RateNameID { get; set; }
        public int ActiveUserID { get; set; }
        public List<OverrideItem> DataTableItems { get; set; }
    }
}
