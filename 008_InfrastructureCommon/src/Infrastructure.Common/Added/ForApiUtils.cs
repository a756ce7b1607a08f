using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Infrastructure.Common.Structs
{
    public static class PaymentStructs
    {
        /// <summary>
        /// The query-string parameters that utils/EncryptString takes as they come (name = value) and hands back
        /// encrypted, serialized as one JSON object.
        /// </summary>
        public class TransferPayload : Dictionary<string, string>
        {
            public TransferPayload() : base(StringComparer.OrdinalIgnoreCase) { }
        }
    }

    /// <summary>
    /// An enquiry form of a panel user; utils/SubmitEnquiryForm passes it on, field for field, to the SHD API's
    /// Promotion/SubmitEnquiryForm.
    /// </summary>
    public class EnquiryForm : Dictionary<string, object>
    {
        public EnquiryForm() : base(StringComparer.OrdinalIgnoreCase) { }
    }
}

namespace Infrastructure.Common.Utilities
{
    /// <summary>
    /// The keys this API presents to other Lordalia services. They are settings of the host (environment), never
    /// values in the code: empty when the setting is not there.
    /// </summary>
    public static partial class Keys
    {
        /// <summary>The x-api-key of the SHD API (environment variable SHDAPIKEY).</summary>
        public static string _SHDApiKey
        {
            get { return Environment.GetEnvironmentVariable("SHDAPIKEY") ?? string.Empty; }
        }
    }
}

namespace Infrastructure.Common
{
    /// <summary>
    /// AES encryption of text handed to other Lordalia web pages (utils/EncryptString): the key and salt are the
    /// host's settings ENCRYPTIONKEY and ENCRYPTIONSALT; the result is base64.
    /// </summary>
    public static class Encryption
    {
        public static string EncryptString(string pPlainText)
        {
            byte[] plainBytes = Encoding.Unicode.GetBytes(pPlainText ?? string.Empty);
            using (Aes encryptor = Aes.Create())
            {
                setKey(encryptor);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(plainBytes, 0, plainBytes.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string DecryptString(string pEncryptedText)
        {
            byte[] cipherBytes = Convert.FromBase64String(pEncryptedText ?? string.Empty);
            using (Aes encryptor = Aes.Create())
            {
                setKey(encryptor);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                    }
                    return Encoding.Unicode.GetString(ms.ToArray());
                }
            }
        }

        private static void setKey(Aes pEncryptor)
        {
            string key = Environment.GetEnvironmentVariable("ENCRYPTIONKEY");
            string salt = Environment.GetEnvironmentVariable("ENCRYPTIONSALT");
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(salt) || Encoding.ASCII.GetByteCount(salt) < 8)
                throw new InvalidOperationException("The encryption key is not set (ENCRYPTIONKEY, ENCRYPTIONSALT of at least 8 characters)");

            using (Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(key, Encoding.ASCII.GetBytes(salt)))
            {
                pEncryptor.Key = pdb.GetBytes(32);
                pEncryptor.IV = pdb.GetBytes(16);
            }
        }
    }
}
