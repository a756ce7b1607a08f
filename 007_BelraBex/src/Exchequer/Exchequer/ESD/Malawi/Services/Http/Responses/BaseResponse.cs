/*
 * JSON envelope shapes for Fiscal Edge replies. Every reply carries success and message. The
 * success form adds a typed data payload, and the error form adds HTTP and error codes.
 * StockAdapter parses each body as BaseResponse to prove it is JSON.
 */
using Newtonsoft.Json;

namespace BelraBex.ESD.Malawi.Stock
{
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
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
    }
}
