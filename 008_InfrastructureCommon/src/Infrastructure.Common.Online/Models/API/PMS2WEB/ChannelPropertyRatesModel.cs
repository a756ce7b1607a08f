/*
 * Links a rate name and its rate code to a channel property, venue, channel and product type, with
 * no defaults set.
 */
namespace Infrastructure.Common.PMS2WEB.Models
{
    public class ChannelPropertyRatesModel
    {
        public int VenueID { get; set; }

        public int ChannelID { get; set; }

        public string RateName { get; set; }

        public int RateNameID { get; set; }

        public int ChannelPropertyID { get; set; }

        public string RateCode { get; set; }

        public int ProductTypeID { get; set; }
    }
}
