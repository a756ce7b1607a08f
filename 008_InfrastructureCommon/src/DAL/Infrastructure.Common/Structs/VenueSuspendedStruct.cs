/*
 * Reports whether a venue is suspended, with a message.
 */
namespace Infrastructure.Common.Structs
{
    public struct VenueSuspendedStruct
    {
        public bool IsSuspended { get; set; }

        public string Message { get; set; }
    }
}
