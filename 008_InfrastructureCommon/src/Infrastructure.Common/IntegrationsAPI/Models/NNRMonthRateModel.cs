/*
 * Wraps the list of monthly rate rows, NNRkRateValsModel, read from the JSON key mRateVals.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class NNRMonthRateModel
    {
        [JsonProperty("mRateVals")]
        public List<NNRkRateValsModel> mRateVals { get; set; }
    }
}
