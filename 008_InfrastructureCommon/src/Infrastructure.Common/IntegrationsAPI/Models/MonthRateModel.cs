/*
 * Wraps a JSON list of kRateValsModel entries under the mRateVals key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class MonthRateModel
    {
        [JsonProperty("mRateVals")]
        public List<kRateValsModel> mRateVals { get; set; }
    }
}
