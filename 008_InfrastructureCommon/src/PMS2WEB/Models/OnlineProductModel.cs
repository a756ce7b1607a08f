/*
 * Describes a product a venue sells on a channel, with type, code, description, price, tax and
 * levy flags, sales categories, and web display and quantity settings. ToString gives a one-line
 * label. The nested PackageProduct struct carries the description, tax, levy and category fields
 * for a product inside a package.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineProductModel
    {
        public int ProductID { get; set; } = -1;
        public string Type { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int ChannelID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public bool Levy1Applied { get; set; }
        public bool Levy2Applied { get; set; }
        /// <summary>
        /// PMSProductID has no initialiser and starts at 0, unlike the other IDs here, which start
        /// at -1.
        /// </summary>
        public int PMSProductID { get; set; }
        public decimal Price { get; set; }
        public int SalesCategoryID { get; set; } = -1;
        public int SalesSubCategoryID { get; set; } = -1;
        
        #region From Spa/Wellness
        public bool DisplayOnWeb { get; set; } = true;
        public int ProductTypeID { get; set; } = -1;
        public bool Taxed { get; set; } = true;
        /// <summary>
        /// Starts as an empty list of image numbers.
        /// </summary>
        public List<int> ImagesLoaded { get; set; } = new List<int>();
        public int MaxQuantity { get; set; } = 1;
        public bool ChargeOnArrival { get; set; }
        #endregion

        public bool Saved { get; set; }

        public override string ToString()
        {
            // Joins the parts without any checks. Type "Spa", Code "M1" and Description "Massage"
            // give "Spa - M1 Massage", and empty parts leave their separators behind, so three
            // empty parts give " -  ".
            return Type+" - " + Code + " " + Description;
        }

        //package
        public struct PackageProduct
        {
            /// <summary>
            /// As a struct, its fields default to null and 0, so SalesCategoryID starts at 0 here
            /// but at -1 in OnlineProductModel.
            /// </summary>
            public string Description { get; set; }
            public bool Taxed { get; set; }
            public bool Levy1Applied { get; set; }
            public bool Levy2Applied { get; set; }
            public int SalesCategoryID { get; set; }
            public int SalesSubCategoryID { get; set; }
        }
    }
}
