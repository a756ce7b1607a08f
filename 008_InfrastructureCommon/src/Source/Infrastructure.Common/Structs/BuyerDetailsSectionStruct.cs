/*
 * Six boolean flags for the buyer details section. Every flag is false in a new instance.
 */
namespace Infrastructure.Common.Structs
{
    public struct BuyerDetailsSectionStruct
    {
        public bool BuyerDetails;
        public bool BuyerRegName;
        public bool BuyerTPIN;
        public bool BuyerLPONumber;
        public bool BuyerTaxAccName;
        public bool BuyerAddress;
    }
}
