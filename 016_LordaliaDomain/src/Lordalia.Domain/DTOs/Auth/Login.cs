namespace Lordalia.Domain.DTOs.Auth
{
    /// <summary>
    /// Represents the credentials a user signs in with for a venue (company).
    /// </summary>
    public class Login
    {
        /// <summary>
        /// Gets or sets the venue (company) code the user signs in to.
        /// </summary>
        public int CompanyCode { get; set; }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public string Password { get; set; }
    }
}
