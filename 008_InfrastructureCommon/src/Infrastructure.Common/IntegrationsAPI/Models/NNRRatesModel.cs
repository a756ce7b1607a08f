/*
 * Models rate data read as JSON: per-month price rows for a venue and product type, and the rate
 * names linked to an account together with their commission. NNRAccountRatesModel groups
 * NNRRateNameModel entries under one AccountID, while NNRMonthRateModel collects the
 * NNRkRateValsModel rows.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// One row per venue, product type, month and year. mMonth and mYear are plain ints, and
    /// nothing here checks their range.
    /// </summary>
    public class NNRkRateValsModel
    {
        [JsonProperty("mMonthRateID")]
        public int mMonthRateID { get; set; }

        [JsonProperty("mProductTypeID")]
        public int mProductTypeID { get; set; }

        [JsonProperty("mVenueID")]
        public int mVenueID { get; set; }

        [JsonProperty("mMonth")]
        public int mMonth { get; set; }

        [JsonProperty("mYear")]
        public int mYear { get; set; }

        [JsonProperty("mRateType")]
        public int mRateType { get; set; }

        [JsonProperty("mRateNameID")]
        public int mRateNameID { get; set; }

        [JsonProperty("mIsActive")]
        public bool mIsActive { get; set; }

        [JsonProperty("mIsPackage")]
        public bool mIsPackage { get; set; }

        /// <summary>
        /// Every column from here down is a separate list, and nothing ties their lengths together.
        /// Code that reads index i of one list must check the count of each other list it reads at
        /// that index.
        /// </summary>
        [JsonProperty("mQuantity")]
        public List<int> mQuantity { get; set; }

        /// <summary>
        /// A missing column arrives as null, not as an empty list, so each list needs a null check
        /// before indexing.
        /// </summary>
        [JsonProperty("mAdult1")]
        public List<decimal> mAdult1 { get; set; }

        [JsonProperty("mAdult2")]
        public List<decimal> mAdult2 { get; set; }

        [JsonProperty("mAdult3")]
        public List<decimal> mAdult3 { get; set; }

        [JsonProperty("mAdult4")]
        public List<decimal> mAdult4 { get; set; }

        [JsonProperty("mAdult5")]
        public List<decimal> mAdult5 { get; set; }

        [JsonProperty("mAdult6")]
        public List<decimal> mAdult6 { get; set; }

        [JsonProperty("mAdult7")]
        public List<decimal> mAdult7 { get; set; }

        [JsonProperty("mAdult8")]
        public List<decimal> mAdult8 { get; set; }

        [JsonProperty("mAdult9p")]
        public List<decimal> mAdult9p { get; set; }

        [JsonProperty("mChild1")]
        public List<decimal> mChild1 { get; set; }

        [JsonProperty("mChild2")]
        public List<decimal> mChild2 { get; set; }

        [JsonProperty("mChild3")]
        public List<decimal> mChild3 { get; set; }

        [JsonProperty("mUnit")]
        public List<decimal> mUnit { get; set; }

        [JsonProperty("mAdultpp")]
        public List<decimal> mAdultpp { get; set; }

        [JsonProperty("mChild1pp")]
        public List<decimal> mChild1pp { get; set; }

        [JsonProperty("mChild2pp")]
        public List<decimal> mChild2pp { get; set; }

        [JsonProperty("mChild3pp")]
        public List<decimal> mChild3pp { get; set; }


    }

    public class NNRAccountRatesModel
    {
        [JsonProperty("AccountID")]
        public int AccountID { get; set; }

        /// <summary>
        /// Null when AgentRates is absent from the JSON.
        /// </summary>
        [JsonProperty("AgentRates")]
        public List<NNRRateNameModel> AgentRates { get; set; }

    }

    public class NNRRateNameModel
    {
        [JsonProperty("mAccountID")]
        public int mAccountID { get; set; }

        [JsonProperty("mRateNameID")]
        public int mRateNameID { get; set; }

        /// <summary>
        /// Nothing here limits how many entries in one AgentRates list have mIsDefaultRate set.
        /// </summary>
        [JsonProperty("mIsDefaultRate")]
        public bool mIsDefaultRate { get; set; }

        [JsonProperty("mName")]
        public string mName { get; set; }

        /// <summary>
        /// mCommission is a double while the booking amounts are decimal, so combining them needs
        /// an explicit cast in C#.
        /// </summary>
        [JsonProperty("mCommission")]
        public double mCommission { get; set; }
    }
}
