using System.Security.Claims;
using System.Security.Principal;

namespace Lordalia.Domain.DTOs.Other
{
    /// <summary>
    /// Represents a login session for a user, including session-related properties and authentication details.
    /// </summary>
    public class LoginSession : System.Security.Principal.IPrincipal
    {
        /// <summary>
        /// Gets or sets the SingIn UserID.
        /// </summary>
        public int SessionLordaliaUserID { get; set; }

        /// <summary>
        /// Gets or sets the Venue ID.
        /// </summary>
        public int SessionLordaliaVenueID { get; set; }

        /// <summary>
        /// Gets or sets the role of the user in the session.
        /// </summary>
        public string? Role { get; set; }

        /// <summary>
        /// Gets or sets the name of the SessionToken.
        /// </summary>
        public string? SessionTokenName { get; set; }

        /// <summary>
        /// Gets or sets the Session Token.
        /// </summary>
        public string? SessionToken { get; set; }

        /// <summary>
        /// Gets or sets the session status.
        /// </summary>
        public string? SessionStatus { get; set; }

        /// <summary>
        /// Gets or sets the date and time of the session.
        /// </summary>
        public DateTime SessionDateTime { get; set; }

        /// <summary>
        /// Gets or sets the identity information for the user session.
        /// </summary>
        public IIdentity? Identity { get; set; }

        /// <summary>
        /// Determines whether the session role matches the specified role.
        /// </summary>
        public bool IsInRole(string role)
        {
            return Role != null && string.Equals(Role, role, StringComparison.Ordinal);
        }

        public LoginSession()
        {

        }

        public LoginSession(ClaimsPrincipal Session)
        {
            SessionLordaliaUserID = Convert.ToInt32(Session.FindFirst("SessionLordaliaUserID")?.Value);
            SessionLordaliaVenueID = Convert.ToInt32(Session.FindFirst("SessionLordaliaVenueID")?.Value);
            Role = Session.FindFirst("Role")?.Value;
            SessionTokenName = Session.FindFirst("SessionTokenName")?.Value;
            SessionToken = Session.FindFirst("SessionToken")?.Value;
            SessionStatus = Session.FindFirst("SessionStatus")?.Value;
            SessionDateTime = Convert.ToDateTime(Session.FindFirst("SessionDateTime")?.Value);
            Identity = Session.Identity;
        }
    }
}
