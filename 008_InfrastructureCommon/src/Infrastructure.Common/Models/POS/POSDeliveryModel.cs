/*
 * Links a POS tab to a delivery contact, with special requirements and a saved flag. IDs start at
 * -1 and DateCreated at DateTime.MinValue rather than the current date; Contact has no default.
 */
using System;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

namespace Infrastructure.Common.Models
{
    public class PosDeliveryModel
    {
        public int DeliveryID { get; set; } = -1;

        public int PosTabID { get; set; } = -1;

        public int ContactID { get; set; } = -1;

        public DateTime DateCreated { get; set; } = DateTime.MinValue;

        public string SpecialRequirements { get; set; } = string.Empty;

        public DeliveryContact Contact { get; set; }

        public bool Saved { get; set; }
    }
}
