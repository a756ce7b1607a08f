/*
 * Defines the JSON envelope shapes returned by the ESD service: a base with success and message, a
 * generic success form that adds data, and an error form that adds HTTP and error codes. The
 * subclasses reuse the base keys, so the BaseResponse parse in doWebRequest accepts either form.
 */
using Newtonsoft.Json;

namespace BelraBex.ESD.Malawi.Invoicing
{
    /// <summary>
    /// Generic Base response.
    /// Mapped from "Base : Response.pdf"
    /// </summary>
    internal class BaseResponse
    {
        [JsonProperty("success")]
        public bool IsSuccess { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    internal class SuccessResponse<T> : BaseResponse
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }

    internal class ErrorResponse : BaseResponse
    {
        [JsonProperty("httpCode")]
        public int HttpCode { get; set; }

        /// <summary>
        /// Mapped from "Error Codes.pdf"
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
    }

    public class TaxCodeDto
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Of this DTO, only Code and Rate are copied into Tax by InvoiceAdapter.GetTaxCodes.
        /// </summary>
        [JsonProperty("rate")]
        public double Rate { get; set; }

        [JsonProperty("chargeMode")]
        public string ChargeMode { get; set; }

        [JsonProperty("ordinal")]
        public double Ordinal { get; set; }
    }
}
