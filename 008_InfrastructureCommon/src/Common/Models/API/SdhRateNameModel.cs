/*
 * Describes a named rate for a venue, with package, internet, monthly and conference-only flags, a
 * linked rate and rule, and the products and product types it covers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Infrastructure.Common.Models
{
    public class SdhRateNameModel
    {
        [Required]public int VenueID { get; set; }
        public int RateNameID { get; set; }
        public int LinkedRateID { get; set; }
        public int LinkedWithRuleID { get; set; }
        public bool ConfOnlyRate { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public bool IsPackage { get; set; }
        public bool IsInternet { get; set; }
        public bool HasChanged { get; set; }
        public bool IsMonthRate { get; set; }
        public Guid WebGUID { get; set; }
        public DateTime LastDate { get; set; }
        public string PackageDetails { get; set; }
        /// <summary>
        /// PackageItems starts as null, while ProductIDs and ProductTypeIDs start as empty lists,
        /// so only PackageItems needs a null check before use.
        /// </summary>
        public List<Structs.ProductInfo> PackageItems { get; set; }

        public bool IsPackageInclusive { get; set; }

        public List<int> ProductIDs { get; set; } = new List<int>();

        public List<int> ProductTypeIDs { get; set; } = new List<int>();

        public bool IsChargeMonthlyRate { get; set; }

        public bool Saved { get; set; }

        public SdhRateNameModel()
        {
        }
    }
}
