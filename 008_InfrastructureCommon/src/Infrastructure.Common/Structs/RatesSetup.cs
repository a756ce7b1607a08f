/*
 * Links a rate name id and text to a public rate id and name, with included-price text.
 */
namespace Infrastructure.Common.Structs
{
    public struct RatesSetup
    {
        public int RateNameID { get; set; }
        public string RateName { get; set; }
        public int PublictRateID { get; set; }
        public string PublicRateName { get; set; }
        public string IncludedPriceText { get; set; }
    }
}
