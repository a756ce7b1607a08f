/*
 * An extra product line with type, code, description, charge number, price, product ID, quantity
 * and effective date.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineExtraProductModel
    {
        public string Type { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int CRSChargeNo { get; set; } = 1;
        public decimal Price { get; set; }
        public int ProductID { get; set; } = -1;
        
        public int Quantity { get; set; } = 1;
        /// <summary>
        /// DateTime.Now includes the time of day, unlike the DateTime.Today defaults used in other
        /// models.
        /// </summary>
        public DateTime EffectiveDate { get; set; } = System.DateTime.Now;
    }
}
