/*
 * Cash-up result: a success flag, caption and message text, and a list of user IDs.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct CashUpMessageResponseStruct
    {
        public int ID { get; set; }
        public List<int> UserIDs { get; set; }
        public bool Result { get; set; }
        public string CaptionText { get; set; }
        public string MessageText { get; set; }
    }
}
