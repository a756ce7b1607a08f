/*
 * A result flag with a list of message strings. The list is null in a default value.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct MessagesResponseStruct
    {
        public List<string> Messages { get; set; }
        public bool Result { get; set; }
    }
}
