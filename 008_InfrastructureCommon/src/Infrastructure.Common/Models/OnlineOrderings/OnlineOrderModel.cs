/*
 * Holds one online order as an in-memory record: totals and flags, its product lines, the
 * customer's contact details and a nested delivery address. Identifiers start at -1, the creation
 * date is stamped from Methods.GetCurrentDate when the object is built, and the product list and
 * address are created up front so callers can add to them without null checks.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public class OnlineOrderModel
    {
        public int OrderID { get; set; } = -1;

        public bool Delivery { get; set; }

        public decimal DeliveryFee { get; set; }

        public decimal TipAmount { get; set; }

        public decimal Total { get; set; }

        public OnlineOrderPaymentOption PaymentOption { get; set; } = OnlineOrderPaymentOption.Online;

        public List<OnlineOrderProductModel> Products { get; set; } = new List<OnlineOrderProductModel>();

        public DateTime DateCreated { get; set; } = Methods.GetCurrentDate();

        // Contact Details
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EmailAddress { get; set; }

        public string CellNumber { get; set; }

        public int ContactID { get; set; }

        // Delivery Details
        public class DeliveryAddressClass
        {
            public string Building { get; set; }
            public string Number { get; set; }
            public string Street { get; set; }
            public string Suburb { get; set; }
            public string City { get; set; }
            public string Province { get; set; }
            public string Code { get; set; }
            public string Country { get; set; }
            public string Instructions { get; set; }

            public string GetAddress()
            {
                // Joins only building, number, street and suburb; e.g. Building "B", Number "12",
                // Street "S", Suburb "T" gives "B, 12 S, T", and an empty Building drops the "B, "
                // prefix to give "12 S, T".
                return (string.IsNullOrEmpty(Building) ? "" : $"{Building}, ") + $"{Number} {Street}, {Suburb}";
            }
        }

        public DeliveryAddressClass DeliveryAddress { get; set; } = new DeliveryAddressClass();

        public string SpecialInstruction { get; set; } = string.Empty;

        public bool Saved { get; set; }
    }
}
