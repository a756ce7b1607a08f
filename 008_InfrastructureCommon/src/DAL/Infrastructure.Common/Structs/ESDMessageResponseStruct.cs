/*
 * Pairs a message string with a boolean result flag.
 */
namespace Infrastructure.Common.Structs
{
    public struct ESDMessageResponseStruct
    {
        public string Message { get; set; }

        public bool Result { get; set; }
    }
}
