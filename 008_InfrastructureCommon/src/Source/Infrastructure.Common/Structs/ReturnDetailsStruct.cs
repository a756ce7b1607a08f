/*
 * Original invoice code, number and reason as strings, each null when unset.
 */
namespace Infrastructure.Common.Structs
{
    public struct ReturnDetailsStruct
    {
        public string OrigInvCode;
        public string OrigInvNumber;
        public string Reason;
        
    }
}
