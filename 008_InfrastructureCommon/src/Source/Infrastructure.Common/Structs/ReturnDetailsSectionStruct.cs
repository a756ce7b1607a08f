/*
 * Four boolean flags for the return details section, all false by default.
 */
namespace Infrastructure.Common.Structs
{
    public struct ReturnDetailsSectionStruct
    {
        public bool ReturnDetails;
        public bool OrigInvCode;
        public bool OrigInvNumber;
        public bool Reason;

    }
}
