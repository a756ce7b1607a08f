/*
 * Inputs for generation from a quote, one reservation or a group of reservations. It also carries
 * optional custom tax, a rate name, the active user, and per-product override values for adult and
 * three child categories.
 */
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    public struct GenerateTempInfo
    {
        /// <summary>
        /// IsConference, IsQuote, IsGroup and ChargeMaster are separate flags, and the struct does
        /// not tie them to which of Quote, Res and Group is filled.
        /// </summary>
        public bool IsConference { get; set; }
        public bool IsQuote { get; set; }
        public SdhQuoteModel Quote { get; set; }
        public bool IsGroup { get; set; }
        public bool ChargeMaster { get; set; }
        public List<StructuredReservationModel> Group { get; set; }
        public StructuredReservationModel Res { get; set; }
        public bool UseCustomTax { get; set; }
        public decimal CustomTaxAmount { get; set; }

        public int RateNameID { get; set; }
        public int ActiveUserID { get; set; }
        public List<OverrideItem> DataTableItems { get; set; }
    }

    public struct OverrideItem
    {
        public int ProductID { get; set; }
        public int ReservationID { get; set; }
        public int ConfResID { get; set; }
        public string Description { get; set; }
        public decimal Adult { get; set; }
        public decimal Child1 { get; set; }
        public decimal Child2 { get; set; }
        public decimal Child3 { get; set; }
    }
}
