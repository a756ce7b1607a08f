using System;

namespace Infrastructure.Common.OnlinePortal.Models
{
    /// <summary>
    /// Model responsible for holding Room Type Rate
    /// </summary>
    public class RoomTypeRateModel
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the type of the product.
        /// </summary>
        /// <value>
        /// The type of the product.
        /// </value>
        public int ProductTypeID { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public int Type { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the rate rule text.
        /// </summary>
        /// <value>
        /// The rate rule text.
        /// </value>
        public string RateRuleText { get; set; }

        /// <summary>
        /// Gets or sets the included in text.
        /// </summary>
        /// <value>
        /// The included in text.
        /// </value>
        public string IncludedInText { get; set; }

        /// <summary>
        /// Gets or sets the commission percentage.
        /// </summary>
        /// <value>
        /// The commission percentage.
        /// </value>
        public float CommissionPercentage { get; set; }

        /// <summary>
        /// Gets or sets the deposit percentage.
        /// </summary>
        /// <value>
        /// The deposit percentage.
        /// </value>
        public float DepositPercentage { get; set; }

        /// <summary>
        /// Gets or sets the price details.
        /// </summary>
        /// <value>
        /// The price details.
        /// </value>
        public PriceDetailsModel PriceDetails { get; set; }

        public decimal GetPriceValue(int pAdults, int pChild1, int pChild2, int pChild3)
        {
            decimal ret = 0;

            if (this.PriceDetails != null)
            {
                switch (this.Type)
                {
                    // Per Unit
                    case 0:
                        ret += this.getPerUnitPrice(pAdults, pChild1, pChild2, pChild3);
                        break;
                    // Per Person
                    case 1:
                        ret += this.getPerPersonPrice(pAdults, pChild1, pChild2, pChild3);
                        break;
                    // Sliding Price
                    case 2:
                        ret += this.getSlidingPrice(pAdults, pChild1, pChild2, pChild3);
                        break;
                }
            }

            return ret;
        }

        #region Private Methods

        private decimal getSlidingPrice(int pAdults, int pChild1, int pChild2, int pChild3)
        {
            decimal ret = 0;

            switch (pAdults)
            {
                case 0:
                 ret = 0;
                 break;
                case 1:
                 ret = this.PriceDetails.Single;
                 break;
                case 2:
                 ret = this.PriceDetails.Sharing;
                 break;
                case 3:
                 ret = this.PriceDetails.ExtraAdult;
                 break;
                case 4:
                 ret = this.PriceDetails.Adult4;
                 break;
                case 5:
                 ret = this.PriceDetails.Adult5;
                 break;
                case 6:
                 ret = this.PriceDetails.Adult6;
                 break;
                case 7:
                 ret = this.PriceDetails.Adult7;
                 break;
                case 8:
                 ret = this.PriceDetails.Adult8;
                 break;
                default:
                 ret = this.PriceDetails.Adult9p;
                 break;
            }

            // add per adult
            ret = ret * pAdults;

            ret += this.PriceDetails.Child1 * pChild1;
            ret += this.PriceDetails.Child2 * pChild2;
            ret += this.PriceDetails.Child3 * pChild3;

            if (ret > 0)
            {
                //per unit
                ret += this.PriceDetails.Unit;

                ret += this.PriceDetails.PerAdult * pAdults;

                // products
                ret += this.PriceDetails.ProductPerUnit;
                ret += this.PriceDetails.ProductPerAdult * pAdults;
                ret += this.PriceDetails.ProductPerDayChild1 * pChild1;
                ret += this.PriceDetails.ProductPerDayChild2 * pChild2;
                ret += this.PriceDetails.ProductPerDayChild3 * pChild3;
            }

            return ret;
        }

        private decimal getPerPersonPrice(int pAdults, int pChild1, int pChild2, int pChild3)
        {
            decimal ret = 0;

            // price per person ...
            ret += this.PriceDetails.PerAdult * pAdults;
            ret += this.PriceDetails.Child1 * pChild1;
            ret += this.PriceDetails.Child2 * pChild2;
            ret += this.PriceDetails.Child3 * pChild3;

            if (ret > 0)
            {
                // per unit ...
                ret += this.PriceDetails.Unit;

                // products ..
                ret += this.PriceDetails.ProductPerUnit;
            }

            return ret;
        }

        private decimal getPerUnitPrice(int pAdults, int pChild1, int pChild2, int pChild3)
        {
            decimal ret = 0;

            //per unit
            ret += this.PriceDetails.Unit;

            if (ret > 0)
            {
                // per adult ...
                ret += this.PriceDetails.PerAdult * pAdults;

                // per product ...
                ret += this.PriceDetails.ProductPerAdult * pAdults;
                ret += this.PriceDetails.ProductPerDayChild1 * pChild1;
                ret += this.PriceDetails.ProductPerDayChild2 * pChild2;
                ret += this.PriceDetails.ProductPerDayChild3 * pChild3;
            }

            return ret;
        }

        #endregion

    }
}
