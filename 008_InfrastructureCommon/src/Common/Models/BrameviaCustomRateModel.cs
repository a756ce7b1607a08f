/*
 * Holds a custom rate as decimal prices per adult count, per child band, per unit and per person,
 * plus a list of extra products.
 */
using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhCustomRateModel
    {
        public int CustomRateID { get; set; } = -1;
        /// <summary>
        /// Defaults to 2, while the other numeric fields start at 0.
        /// </summary>
        public short RateType { get; set; } = 2;
        public string PackageName { get; set; } = string.Empty;
        public bool IsPackage { get; set; }
        public int Quantity { get; set; }
        public decimal Adult1 { get; set; }
        public decimal Adult2 { get; set; }
        public decimal Adult3 { get; set; }
        public decimal Adult4 { get; set; }
        public decimal Adult5 { get; set; }
        public decimal Adult6 { get; set; }
        public decimal Adult7 { get; set; }
        public decimal Adult8 { get; set; }
        /// <summary>
        /// Every price starts at 0, so by value alone an unset price looks the same as a free one.
        /// </summary>
        public decimal Adult9p { get; set; }
        public decimal Child1 { get; set; }
        public decimal Child2 { get; set; }
        public decimal Child3 { get; set; }
        public decimal Unit { get; set; }
        public decimal Adultpp {get; set;}
        public decimal Child1pp { get; set; }
        public decimal Child2pp { get; set; }
        public decimal Child3pp { get; set; }

        /// <summary>
        /// Created empty, so products can be added without a null check unless the list is
        /// reassigned.
        /// </summary>
        public List<ExtraProduct> ExtraProducts { get; set; } = new List<ExtraProduct>();
        public bool Saved { get; set; }
     }
}
