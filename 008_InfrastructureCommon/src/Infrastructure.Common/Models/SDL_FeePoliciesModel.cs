using System;

namespace Infrastructure.Common.Models
{
    public class SdlFeePoliciesModel
    {
        public int VenueID { get; set; }

        public string Name { get; set; } = string.Empty;

        public int Code { get; set; } = -1;

        public int ChannelPropertyID { get; set; }

        public string ChargeFrequency { get; set; } = string.Empty;

        public string Type { get; set; } = string.Empty;

        public string Condition { get; set; } = string.Empty;

        public decimal Amount { get; set; } = 0.00M;

        public string AmountType { get; set; }

        public string PolicyType { get; set; } = string.Empty;

        public string Coverage { get; set; } = string.Empty;

        public string Reserve { get; set; } = string.Empty;

        public string Unit { get; set; }

        public bool Saved { get; set; }
        public SdlFeePoliciesModel() { }
    }
}
