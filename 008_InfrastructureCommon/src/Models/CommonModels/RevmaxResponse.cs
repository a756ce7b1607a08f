/*
 * Holds a fiscal device response: a code and message, verification data, device details, the
 * fiscal day and an untyped Data payload.
 */
namespace Infrastructure.Common.Models
{
    public class RevmaxResponse
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string QRCode { get; set; }
        public string VerificationCode { get; set; }
        public string VerificationLink { get; set; }
        public string DeviceID { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string FiscalDay { get; set; }
        public object Data { get; set; }
    }
}
