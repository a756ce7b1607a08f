/*
 * Copy result: a success flag, caption and message text, and a list of IDs that is null until
 * assigned.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ReserCopyResponseStruct
    {
        public List<int> IDs { get; set; }
        public bool Result { get; set; }
        public string CaptionText { get; set; }
        public string MessageText { get; set; }
    }
}
