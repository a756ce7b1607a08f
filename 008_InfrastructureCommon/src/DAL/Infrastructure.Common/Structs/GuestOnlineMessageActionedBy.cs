/*
 * Records the user, by ID and name, who actioned a guest online message, and when.
 */
using System;

namespace Infrastructure.Common.Structs
{
    public class GuestOnlineMessageActionedBy
    {
        public int UserID { get; set; }

        public string UserName { get; set; }

        public DateTime DateActioned { get; set; }
    }
}
