/*
 * Wraps a conference venue lookup with a success flag, the venue rows as ConferenceVenuesStruct,
 * and a message.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct ConferenceVenueResponse
    {
        public bool Success { get; set; }
        public IEnumerable<ConferenceVenuesStruct> TableData { get; set; }
        public String Message { get; set; }
    }
}
