// Stands in for the GoogleAuthenticator package (not served here): time-based one-time PINs (RFC 6238, HMAC-SHA1, 6 digits, 30 s).
using System;
using System.Security.Cryptography;
using System.Text;
using QRCoder;

namespace Google.Authenticator
{
    public class MultiFactorAuthenticator
    {
        private const int TimeStepSeconds = 30;
        private const int PinDigits = 6;
        // time steps accepted either side of now, for clock drift between the phone and the server
        private const int DriftSteps = 1;

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The setup code for an account: the otpauth:// URI (issuer, account, key in base32) and its QR code as a PNG data URI.
        /// pSecretIsBase32: the key is given in base32; otherwise its UTF-8 bytes are the key.
        /// </summary>
        public SetupCode GenerateSetupCode(string pIssuer, string pAccountName, string pAccountSecretKey, int pQRPixelsPerModule, bool pSecretIsBase32)
        {
            if (string.IsNullOrEmpty(pAccountSecretKey))
                throw new ArgumentException("The account's secret key is empty", nameof(pAccountSecretKey));

            string key = Base32.Encode(KeyBytes(pAccountSecretKey, pSecretIsBase32)).TrimEnd('=');
            string account = Uri.EscapeDataString((pAccountName ?? string.Empty).Replace(" ", ""));
            string uri;
            if (string.IsNullOrEmpty(pIssuer))
            {
                uri = $"otpauth://totp/{account}?secret={key}";
            }
            else
            {
                string issuer = Uri.EscapeDataString(pIssuer);
                uri = $"otpauth://totp/{issuer}:{account}?secret={key}&issuer={issuer}";
            }

            byte[] png;
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(uri, QRCodeGenerator.ECCLevel.M))
            {
                png = new PngByteQRCode(data).GetGraphic(pQRPixelsPerModule > 0 ? pQRPixelsPerModule : 3);
            }

            return new SetupCode
            {
                QrCodeSetupImageUrl = "data:image/png;base64," + Convert.ToBase64String(png)
            };
        }

        /// <summary>True when pPin is the current PIN (or one a step either side) for the account key (its UTF-8 bytes).</summary>
        public bool ValidateTwoFactorPIN(string pAccountSecretKey, string pPin)
        {
            if (string.IsNullOrEmpty(pAccountSecretKey) || string.IsNullOrEmpty(pPin))
                return false;
            string pin = pPin.Replace(" ", "").Trim();
            byte[] key = KeyBytes(pAccountSecretKey, false);
            long step = CurrentStep();
            for (long s = step - DriftSteps; s <= step + DriftSteps; s++)
            {
                if (FixedTimeEquals(GeneratePin(key, s), pin))
                    return true;
            }
            return false;
        }

        private static long CurrentStep()
        {
            return (long)Math.Floor((DateTime.UtcNow - UnixEpoch).TotalSeconds / TimeStepSeconds);
        }

        private static byte[] KeyBytes(string pSecret, bool pIsBase32)
        {
            return pIsBase32 ? Base32.Decode(pSecret) : Encoding.UTF8.GetBytes(pSecret);
        }

        // RFC 4226 HOTP over the time step counter (RFC 6238)
        private static string GeneratePin(byte[] pKey, long pCounter)
        {
            byte[] counter = BitConverter.GetBytes(pCounter);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(counter);

            byte[] hash;
            using (HMACSHA1 hmac = new HMACSHA1(pKey))
            {
                hash = hmac.ComputeHash(counter);
            }

            int offset = hash[hash.Length - 1] & 0x0F;
            int binary = ((hash[offset] & 0x7F) << 24)
                         | ((hash[offset + 1] & 0xFF) << 16)
                         | ((hash[offset + 2] & 0xFF) << 8)
                         | (hash[offset + 3] & 0xFF);
            int modulo = 1;
            for (int i = 0; i < PinDigits; i++) modulo *= 10;
            return (binary % modulo).ToString().PadLeft(PinDigits, '0');
        }

        private static bool FixedTimeEquals(string a, string b)
        {
            if (a.Length != b.Length)
                return false;
            int diff = 0;
            for (int i = 0; i < a.Length; i++)
                diff |= a[i] ^ b[i];
            return diff == 0;
        }
    }
}
