// Stands in for the GoogleAuthenticator package (not served here): the setup code 018 hands to the user.
namespace Google.Authenticator
{
    /// <summary>What an authenticator app scans to add the account.</summary>
    public class SetupCode
    {
        /// <summary>The QR code of the otpauth://totp/ URI (issuer, account, key in base32) as a PNG data URI (data:image/png;base64,...).</summary>
        public string QrCodeSetupImageUrl { get; internal set; }
    }
}
