/*
 * Login credentials: a company code, a user name and a password.
 */
namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// Because this is a struct, a default instance has company code 0 and null strings.
    /// </summary>
    public struct AuthLoginParamModel
    {
        public int CompanyCode { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
