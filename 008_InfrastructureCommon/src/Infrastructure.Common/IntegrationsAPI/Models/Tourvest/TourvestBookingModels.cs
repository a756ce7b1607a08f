namespace Infrastructure.Common.IntegrationsAPI.Models.Tourvest
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// More Data
    /// </summary>
    public class Extra
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the nights.
        /// </summary>
        /// <value>
        /// The nights.
        /// </value>
        public int Nights { get; set; }

        /// <summary>
        /// Gets or sets the price per unit.
        /// </summary>
        /// <value>
        /// The price per unit.
        /// </value>
        public decimal PricePerUnit { get; set; }

        /// <summary>
        /// Gets or sets the price mode.
        /// </summary>
        /// <value>
        /// The price mode.
        /// </value>
        public int PriceMode { get; set; }

        /// <summary>
        /// Gets or sets the price.
        /// </summary>
        /// <value>
        /// The price.
        /// </value>
        public string Price { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public DateTime Date { get; set; }
    }

    public class Price
    {
        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the rate id.
        /// </summary>
        /// <value>
        /// The rate id.
        /// </value>
        public string RateID { get; set; }

        /// <summary>
        /// Gets or sets the tax.
        /// </summary>
        /// <value>
        /// The tax.
        /// </value>
        public decimal Tax { get; set; }

        /// <summary>
        /// Gets or sets the amount before tax.
        /// </summary>
        /// <value>
        /// The amount before tax.
        /// </value>
        public decimal AmountBeforeTax { get; set; }

        /// <summary>
        /// Gets or sets the amount after tax.
        /// </summary>
        /// <value>
        /// The amount after tax.
        /// </value>
        public decimal AmountAfterTax { get; set; }
    }

    public class OnlineReservation
    {
        /// <summary>
        /// Gets or sets the commission amount.
        /// </summary>
        /// <value>
        /// The commission amount.
        /// </value>
        public decimal CommissionAmount { get; set; }

        /// <summary>
        /// Gets or sets the hotel id.
        /// </summary>
        /// <value>
        /// The hotel id.
        /// </value>
        public string HotelID { get; set; }

        /// <summary>
        /// Gets or sets the rooms.
        /// </summary>
        /// <value>
        /// The rooms.
        /// </value>
        public List<Room> Rooms { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the total price.
        /// </summary>
        /// <value>
        /// The total price.
        /// </value>
        public decimal TotalPrice { get; set; }

        /// <summary>
        /// Gets or sets the total tax.
        /// </summary>
        /// <value>
        /// The total tax.
        /// </value>
        public decimal TotalTax { get; set; }

        /// <summary>
        /// Gets or sets the remarks.
        /// </summary>
        /// <value>
        /// The remarks.
        /// </value>
        public string Remarks { get; set; }
    }

    public class PaymentCard
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is virtual card.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is virtual card; otherwise, <c>false</c>.
        /// </value>
        public bool IsVirtualCard { get; set; }

        /// <summary>
        /// Gets or sets the card code.
        /// </summary>
        /// <value>
        /// The card code.
        /// </value>
        public string CardCode { get; set; }

        /// <summary>
        /// Gets or sets the card number.
        /// </summary>
        /// <value>
        /// The card number.
        /// </value>
        public string CardNumber { get; set; }

        /// <summary>
        /// Gets or sets the expire date.
        /// </summary>
        /// <value>
        /// The expire date.
        /// </value>
        public string ExpireDate { get; set; }

        /// <summary>
        /// Gets or sets the series code.
        /// </summary>
        /// <value>
        /// The series code.
        /// </value>
        public string SeriesCode { get; set; }

        /// <summary>
        /// Gets or sets the VCC effective date.
        /// </summary>
        /// <value>
        /// The VCC effective date.
        /// </value>
        public DateTime VCCEffectiveDate { get; set; }

        /// <summary>
        /// Gets or sets the current balance.
        /// </summary>
        /// <value>
        /// The current balance.
        /// </value>
        public decimal CurrentBalance { get; set; }

        /// <summary>
        /// Gets or sets the VCC expiration date.
        /// </summary>
        /// <value>
        /// The VCC expiration date.
        /// </value>
        public DateTime VCCExpirationDate { get; set; }

        /// <summary>
        /// Gets or sets the currency.
        /// </summary>
        /// <value>
        /// The currency.
        /// </value>
        public string Currency { get; set; }
    }

    public class OnlineBooking
    {
        /// <summary>
        /// Gets or sets the reservations.
        /// </summary>
        /// <value>
        /// The reservations.
        /// </value>
        public List<OnlineReservation> Reservations { get; set; }
    }
}
