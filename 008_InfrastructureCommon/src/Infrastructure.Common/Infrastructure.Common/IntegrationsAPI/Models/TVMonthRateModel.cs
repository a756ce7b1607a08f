/*
 * Defines the JSON shapes for rates. TVMonthRateModel wraps a list of TVkRateValsModel entries,
 * each describing one rate for a product type, venue, month and year. TVAccountRatesModel lists
 * the rate names attached to an account, each with a default flag and a commission. Every key
 * equals its member name, m prefix included.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    /// <summary>
    /// Uses public fields instead of properties. Newtonsoft serializes fields marked with
    /// JsonProperty the same way, so the JSON keys match the field names.
    /// </summary>
    public class TVkRateValsModel
    {   
        [JsonProperty("mMonthRateID")]
        public int mMonthRateID;
        [JsonProperty("mProductTypeID")]
        public int mProductTypeID;
        [JsonProperty("mVenueID")]
        public int mVenueID;
        [JsonProperty("mMonth")]
        public int mMonth;
        [JsonProperty("mYear")]
        public int mYear;
        [JsonProperty("mRateType")]
        public int mRateType;
        [JsonProperty("mRateNameID")]
        public int mRateNameID;
        [JsonProperty("mIsActive")]
        public bool mIsActive;
        [JsonProperty("mIsPackage")]
        public bool mIsPackage;

        /// <summary>
        /// Each price column is a list of decimals, alongside this integer mQuantity list. The
        /// model does not require the lists to share a length, and an absent key leaves a list
        /// null.
        /// </summary>
        [JsonProperty("mQuantity")]
        public List<int> mQuantity;
        [JsonProperty("mAdult1")]
        public List<decimal> mAdult1;
        [JsonProperty("mAdult2")]
        public List<decimal> mAdult2;
        [JsonProperty("mAdult3")]
        public List<decimal> mAdult3;
        [JsonProperty("mAdult4")]
        public List<decimal> mAdult4;
        [JsonProperty("mAdult5")]
        public List<decimal> mAdult5;
        [JsonProperty("mAdult6")]
        public List<decimal> mAdult6;
        [JsonProperty("mAdult7")]
        public List<decimal> mAdult7;
        [JsonProperty("mAdult8")]
        public List<decimal> mAdult8;
        [JsonProperty("mAdult9p")]
        public List<decimal> mAdult9p;
        [JsonProperty("mChild1")]
        public List<decimal> mChild1;
        [JsonProperty("mChild2")]
        public List<decimal> mChild2;
        [JsonProperty("mChild3")]
        public List<decimal> mChild3;
        [JsonProperty("mUnit")]
        public List<decimal> mUnit;
        [JsonProperty("mAdultpp")]
        public List<decimal> mAdultpp;
        [JsonProperty("mChild1pp")]
        public List<decimal> mChild1pp;
        [JsonProperty("mChild2pp")]
        public List<decimal> mChild2pp;
        [JsonProperty("mChild3pp")]
        public List<decimal> mChild3pp;

    }

    public class TVAccountRatesModel
    {
        [JsonProperty("AccountID")]
        public int AccountID { get; set; }
        [JsonProperty("AgentRates")]
        public List<TVRateNameModel> AgentRates { get; set; }
    }

    public class TVRateNameModel
    {
        [JsonProperty("mAccountID")]
        public int mAccountID { get; set; }
        [JsonProperty("mRateNameID")]
        public int mRateNameID { get; set; }
        [JsonProperty("mIsDefaultRate")]
        public bool mIsDefaultRate { get; set; }
        [JsonProperty("mName")]
        public string mName { get; set; }
        /// <summary>
        /// Commission is a double, unlike the decimal amounts elsewhere in these models.
        /// </summary>
        [JsonProperty("mCommission")]
        public double mCommission { get; set; }
    }

    public class TVMonthRateModel
    {
        [JsonProperty("mRateVals")]
        public List<TVkRateValsModel> mRateVals { get; set; }

    }
}
