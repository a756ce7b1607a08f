/*
 * Carries a result flag, message text and a job ID string.
 */
namespace Infrastructure.Common.Structs
{
    public struct GRVUploadResultData
    {
        public bool Result { get; set; }

        public string Message { get; set; }

        public string JobId { get; set; }
    }
}
