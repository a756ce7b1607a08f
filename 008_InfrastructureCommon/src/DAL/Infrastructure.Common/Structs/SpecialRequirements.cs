/*
 * Ten separate string slots for special requirements, numbered one to ten. There is no collection,
 * so code handling all of them must name each property. A default instance has all ten null.
 */
namespace Infrastructure.Common.Structs
{
    public struct SpecialRequirements
    {
        public string SpecialReq1 { get; set; }

        public string SpecialReq2 { get; set; }

        public string SpecialReq3 { get; set; }

        public string SpecialReq4 { get; set; }

        public string SpecialReq5 { get; set; }

        public string SpecialReq6 { get; set; }

        public string SpecialReq7 { get; set; }

        public string SpecialReq8 { get; set; }

        public string SpecialReq9 { get; set; }

        public string SpecialReq10 { get; set; }
    }
}
