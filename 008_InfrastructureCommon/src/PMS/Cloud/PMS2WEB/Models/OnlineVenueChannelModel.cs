/*
 * Holds one venue's settings for one channel as plain properties, including commission, deposit,
 * notification and theme values. Up to four rates use parallel numbered properties. The first slot
 * has no suffix (RateNameID, RateName, IncludedPriceText, SpecialsApply, MinimumStay,
 * CloseOnArrival, CloseOnDeparture), and the others end in 2, 3 or 4, so changing a slot means
 * keeping its whole group in step. IDs default to -1, and Rates starts as an empty list.
 */
using Infrastructure.Common.Structs;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineVenueChannelModel
    {
        public int RateNameID { get; set; } = -1;
        public int VenueID { get; set; } = -1;
        public int ChannelID { get; set; } = -1;
        public int IntegratorID { get; set; } = -1;
        public bool SaveComms { get; set; }
        public bool AcceptedContract { get; set; }
        /// <summary>
        /// Defaults to the literal "R", set independently of CurrencyNumber, which starts at -1.
        /// </summary>
        public string CurrencySymbol { get; set; } = "R";
        public int CurrencyNumber { get; set; } = -1;
        /// <summary>
        /// Percentages are float, while the fixed and monthly commission amounts use decimal, so
        /// mixing them in arithmetic needs an explicit cast.
        /// </summary>
        public float CommissionPerc { get; set; }
        public decimal CommAmount { get; set; }
        public decimal CommMonthly { get; set; }
        public float DepositPerc { get; set; }
        public bool SpecialsApply { get; set; }
        public bool SpecialsApply2 { get; set; }
        public bool SpecialsApply3 { get; set; }
        public bool SpecialsApply4 { get; set; }
        public string RateName { get; set; } = string.Empty;
        public string FacebookPageID { get; set; } = string.Empty;
        public string IncludedPriceText { get; set; } = string.Empty;
        public string RateName2 { get; set; } = string.Empty;
        public string IncludedPriceText2 { get; set; } = string.Empty;
        public int RateNameID2 { get; set; } = -1;
        public string RateName3 { get; set; } = string.Empty;
        public string IncludedPriceText3 { get; set; } = string.Empty;
        public int RateNameID3 { get; set; } = -1;
        public string RateName4 { get; set; } = string.Empty;
        public string IncludedPriceText4 { get; set; } = string.Empty;
        public int RateNameID4 { get; set; } = -1;
        /// <summary>
        /// SMS notifications start off for both venue and guest, while email notifications start
        /// on.
        /// </summary>
        public bool SMSVenue { get; set; }
        public bool SMSGuest { get; set; }
        public List<VenueChannelRatesStruct> Rates { get; set; } = new List<VenueChannelRatesStruct>();
        public bool EmailVenue { get; set; } = true;
        public bool EmailGuest { get; set; } = true;
        public bool OpenAPIChannel { get; set; }
        public string MobileNo { get; set; } = string.Empty;
        /// <summary>
        /// A single string; this class does not split or validate multiple addresses.
        /// </summary>
        public string Emails { get; set; } = string.Empty;
        public bool Saved { get; set; }
        public int MinimumStay { get; set; }
        public int MinimumStay2 { get; set; }
        public int MinimumStay3 { get; set; }
        public int MinimumStay4 { get; set; }
        public bool CloseOnArrival { get; set; }
        public bool CloseOnArrival2 { get; set; }
        public bool CloseOnArrival3 { get; set; }
        public bool CloseOnArrival4 { get; set; }
        public bool CloseOnDeparture { get; set; }
        public bool CloseOnDeparture2 { get; set; }
        public bool CloseOnDeparture3 { get; set; }
        public bool CloseOnDeparture4 { get; set; }
        public string GoogleTagID { get; set; } = string.Empty;
        public string ThemeCSS { get; set; } = string.Empty;
        public string ThemeMetadata { get; set; } = string.Empty;

        /// <summary>
        /// Instantiates a new OnlineVenueChannel
        /// </summary>
        public OnlineVenueChannelModel()
        {
        }
    }
}
