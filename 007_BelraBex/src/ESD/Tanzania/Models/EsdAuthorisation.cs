/*
 * Holds the username, password, licence and signature that EsdXmlMapping writes into the request's
 * Auth element.
 */
namespace BelraBex.ESD.Tanzania.Models
{
    public sealed class EsdAuthorisation
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string License { get; set; }

        public string Signature { get; set; }
    }
}
