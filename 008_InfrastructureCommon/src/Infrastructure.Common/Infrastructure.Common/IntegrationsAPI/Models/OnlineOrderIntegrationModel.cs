/*
 * Defines the JSON contracts, written and read with Newtonsoft.Json, for an online order exchanged
 * through the integrations API. An order carries totals, a payment option, customer contact
 * details, an optional delivery address and a list of product lines. Each product line points back
 * to its order by OrderID and lists its modifiers as plain integer IDs. The two order classes have
 * the same members except the contact email. One keys it "EmailAddress" and the other "Email", so
 * the class chosen decides which key is read or written.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;

using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// Each JsonProperty name here equals its property name, so renaming a property in code leaves
    /// the wire key unchanged while the attribute stays. If a key is absent when reading, value
    /// types keep their defaults (0, false, DateTime.MinValue). Reference types, including Products
    /// and DeliveryAddress, stay null.
    /// </summary>
    public class OnlineOrderIntegrationModel
    {
        [JsonProperty("OrderID")]
        public int OrderID { get; set; }
        [JsonProperty("Delivery")]
        public bool Delivery { get; set; }
        [JsonProperty("DeliveryFee")]
        public decimal DeliveryFee { get; set; }
        [JsonProperty("TipAmount")]
        public decimal TipAmount { get; set; }
        [JsonProperty("Total")]
        public decimal Total { get; set; }
        [JsonProperty("PaymentOption")]
        public OnlineOrderPaymentOption PaymentOption { get; set; }
        [JsonProperty("Products")]
        public List<OnlineOrderIntegrationProductModel> Products { get; set; }
        [JsonProperty("DateCreated")]
        public DateTime DateCreated { get; set; }
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }
        [JsonProperty("LastName")]
        public string LastName { get; set; }
        [JsonProperty("EmailAddress")]
        public string EmailAddress { get; set; }
        [JsonProperty("CellNumber")]
        public string CellNumber { get; set; }
        [JsonProperty("DeliveryAddress")]
        public DeliveryAddressDetailsModel DeliveryAddress { get; set; }
        [JsonProperty("SpecialInstruction")]
        public string SpecialInstruction { get; set; }
        [JsonProperty("Saved")]
        public bool Saved { get; set; }
    }

    public class OnlineOrderModelV2
    {
        [JsonProperty("OrderID")]
        public int OrderID { get; set; }
        [JsonProperty("Delivery")]
        public bool Delivery { get; set; }
        [JsonProperty("DeliveryFee")]
        public decimal DeliveryFee { get; set; }
        [JsonProperty("TipAmount")]
        public decimal TipAmount { get; set; }
        [JsonProperty("Total")]
        public decimal Total { get; set; }
        [JsonProperty("PaymentOption")]
        public OnlineOrderPaymentOption PaymentOption { get; set; }
        [JsonProperty("Products")]
        public List<OnlineOrderIntegrationProductModel> Products { get; set; }
        [JsonProperty("DateCreated")]
        public DateTime DateCreated { get; set; }
        [JsonProperty("FirstName")]
        public string FirstName { get; set; }
        [JsonProperty("LastName")]
        public string LastName { get; set; }
        /// <summary>
        /// This is the only key that differs from OnlineOrderIntegrationModel: the class reads and
        /// writes "Email" rather than "EmailAddress". A payload carrying the other key therefore
        /// deserializes with the address left null.
        /// </summary>
        [JsonProperty("Email")]
        public string Email { get; set; }
        [JsonProperty("CellNumber")]
        public string CellNumber { get; set; }
        [JsonProperty("DeliveryAddress")]
        public DeliveryAddressDetailsModel DeliveryAddress { get; set; }
        [JsonProperty("SpecialInstruction")]
        public string SpecialInstruction { get; set; }
        [JsonProperty("Saved")]
        public bool Saved { get; set; }
    }

    public class OnlineOrderIntegrationProductModel
    {
        [JsonProperty("OnlineOrderProductID")]
        public int OnlineOrderProductID { get; set; }
        [JsonProperty("OrderID")]
        public int OrderID { get; set; }
        [JsonProperty("ProductID")]
        public int ProductID { get; set; }
        [JsonProperty("Price")]
        public decimal Price { get; set; }
        [JsonProperty("Quantity")]
        public int Quantity { get; set; }
        /// <summary>
        /// Holds modifier IDs only, with no price or quantity per modifier. An absent key leaves
        /// the list null rather than empty, so readers see both cases.
        /// </summary>
        [JsonProperty("Modifiers")]
        public List<int> Modifiers { get; set; }
        [JsonProperty("SpecialInstruction")]
        public string SpecialInstruction { get; set; }
        [JsonProperty("Saved")]
        public bool Saved { get; set; }
    }

    public class DeliveryAddressDetailsModel
    {
        [JsonProperty("Building")]
        public string Building { get; set; }
        [JsonProperty("Number")]
        public string Number { get; set; }
        [JsonProperty("Street")]
        public string Street { get; set; }
        [JsonProperty("Suburb")]
        public string Suburb { get; set; }
        [JsonProperty("City")]
        public string City { get; set; }
        [JsonProperty("Province")]
        public string Province { get; set; }
        [JsonProperty("Code")]
        public string Code { get; set; }
        [JsonProperty("Country")]
        public string Country { get; set; }
        [JsonProperty("Instructions")]
        public string Instructions { get; set; }
    }
}
