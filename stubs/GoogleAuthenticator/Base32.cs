// Stands in for the GoogleAuthenticator package (not served here): RFC 4648 base32, the key form authenticator apps read.
using System;
using System.Text;

namespace Google.Authenticator
{
    internal static class Base32
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string Encode(byte[] pData)
        {
            if (pData == null || pData.Length == 0)
                return string.Empty;
            StringBuilder sb = new StringBuilder((pData.Length + 4) / 5 * 8);
            int buffer = 0, bits = 0;
            foreach (byte b in pData)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    sb.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
                sb.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            while (sb.Length % 8 != 0)
                sb.Append('=');
            return sb.ToString();
        }

        public static byte[] Decode(string pText)
        {
            string text = (pText ?? string.Empty).Trim().TrimEnd('=').Replace(" ", "").ToUpperInvariant();
            byte[] result = new byte[text.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (char c in text)
            {
                int value = Alphabet.IndexOf(c);
                if (value < 0)
                    throw new FormatException("Not a base32 character: " + c);
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    result[index++] = (byte)((buffer >> (bits - 8)) & 0xFF);
                    bits -= 8;
                }
            }
            return result;
        }
    }
}
