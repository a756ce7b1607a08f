namespace Infrastructure.Common.OnlinePortal.Models
{
    using System;

    public class PriceDetailsModel
    {
        /// <summary>
        /// Gets or sets the single.
        /// </summary>
        /// <value>
        /// The single.
        /// </value>
        public decimal Single { get; set; }

        /// <summary>
        /// Gets or sets the sharing.
        /// </summary>
        /// <value>
        /// The sharing.
        /// </value>
        public decimal Sharing { get; set; }

        /// <summary>
        /// Gets or sets the extra adult.
        /// </summary>
        /// <value>
        /// The extra adult.
        /// </value>
        public decimal ExtraAdult { get; set; }

        /// <summary>
        /// Gets or sets the adult4.
        /// </summary>
        /// <value>
        /// The adult4.
        /// </value>
        public decimal Adult4 { get; set; }

        /// <summary>
        /// Gets or sets the adult5.
        /// </summary>
        /// <value>
        /// The adult5.
        /// </value>
        public decimal Adult5 { get; set; }

        /// <summary>
        /// Gets or sets the adult6.
        /// </summary>
        /// <value>
        /// The adult6.
        /// </value>
        public decimal Adult6 { get; set; }

        /// <summary>
        /// Gets or sets the adult7.
        /// </summary>
        /// <value>
        /// The adult7.
        /// </value>
        public decimal Adult7 { get; set; }

        /// <summary>
        /// Gets or sets the adult8.
        /// </summary>
        /// <value>
        /// The adult8.
        /// </value>
        public decimal Adult8 { get; set; }

        /// <summary>
        /// Gets or sets the adult9p.
        /// </summary>
        /// <value>
        /// The adult9p.
        /// </value>
        public decimal Adult9p { get; set; }

        /// <summary>
        /// Gets or sets the per adult.
        /// </summary>
        /// <value>
        /// The per adult.
        /// </value>
        public decimal PerAdult { get; set; }

        /// <summary>
        /// Gets or sets the child1.
        /// </summary>
        /// <value>
        /// The child1.
        /// </value>
        public decimal Child1 { get; set; }

        /// <summary>
        /// Gets or sets the child2.
        /// </summary>
        /// <value>
        /// The child2.
        /// </value>
        public decimal Child2 { get; set; }

        /// <summary>
        /// Gets or sets the child3.
        /// </summary>
        /// <value>
        /// The child3.
        /// </value>
        public decimal Child3 { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public decimal Unit { get; set; }

        /// <summary>
        /// Gets or sets the product per unit.
        /// </summary>
        /// <value>
        /// The product per unit.
        /// </value>
        public decimal ProductPerUnit { get; set; }

        /// <summary>
        /// Gets or sets the product per adult.
        /// </summary>
        /// <value>
        /// The product per adult.
        /// </value>
        public decimal ProductPerAdult { get; set; }

        /// <summary>
        /// Gets or sets the product per day child1.
        /// </summary>
        /// <value>
        /// The product per day child1.
        /// </value>
        public decimal ProductPerDayChild1 { get; set; }

        /// <summary>
        /// Gets or sets the product per day child2.
        /// </summary>
        /// <value>
        /// The product per day child2.
        /// </value>
        public decimal ProductPerDayChild2 { get; set; }

        /// <summary>
        /// Gets or sets the product per day child3.
        /// </summary>
        /// <value>
        /// The product per day child3.
        /// </value>
        public decimal ProductPerDayChild3 { get; set; }
    }
}
