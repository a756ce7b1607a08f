/*
 * Keeps one venue's token set and the tenants it reaches. The access and refresh tokens start
 * empty, but IdToken starts null. ExpiresAtUtc holds DateTime.MinValue until a real expiry is set.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    public class OnlineXeroTokenModel
    {
        public int VenueID { get; set; } = -1;
        public string IdToken { get; set; }
        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        public DateTime ExpiresAtUtc { get; set; }
        public List<OnlineXeroTenantModel> Tenants { get; set; } = new List<OnlineXeroTenantModel>();
    }

    /// <summary>
    /// Each tenant has a Guid ID, which is Guid.Empty until set, and a name that starts empty.
    /// </summary>
    public class OnlineXeroTenantModel
    {
        public Guid XeroTenantID { get; set; }
        public string TenantName { get; set; } = string.Empty;
    }
}
