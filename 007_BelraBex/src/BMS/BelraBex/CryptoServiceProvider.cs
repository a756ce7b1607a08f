/*
 * Encrypts and decrypts strings with AES. Both directions derive the same 32-byte key and 16-byte
 * IV from one fixed passphrase and one fixed salt through Rfc2898DeriveBytes (PBKDF2), so Decrypt
 * can only read a value produced with that same passphrase, salt and text encoding. Encrypt goes
 * from UTF-16 text to AES ciphertext to Base64, and Decrypt runs those steps in reverse order.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BelraBex
{
    public class CryptoServiceProvider
    {
        public class Encryption
        {
            public static String Encrypt(String unencryptedValue)
            {
                String key = "<ENCRYPTION_KEY>";    //Hard Coded Key - This needs to never change!!!!

                // Encoding.Unicode is UTF-16LE, so each char becomes two bytes. Decrypt must
                // decode with the same encoding or the text comes back garbled.
                byte[] unencryptedBytes = Encoding.Unicode.GetBytes(unencryptedValue);

                using (Aes encryptor = Aes.Create())
                {
                    Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(key, Encoding.ASCII.GetBytes("<ENCRYPTION_SALT>"));
                    // The key and IV come one after the other from one derivation stream: the
                    // first 32 bytes are the AES-256 key and the next 16 are the IV. Swapping
                    // these calls or changing either size gives different material, and existing
                    // ciphertext would no longer decrypt.
                    encryptor.Key = pdb.GetBytes(32);
                    encryptor.IV = pdb.GetBytes(16);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(unencryptedBytes, 0, unencryptedBytes.Length);
                            // Closing the CryptoStream flushes the final padded block into ms.
                            // ToArray still works on the MemoryStream after it has been closed
                            // along with the CryptoStream.
                            cs.Close();
                        }
                        unencryptedValue = Convert.ToBase64String(ms.ToArray());
                    }
                }
                return unencryptedValue;
            }

            public static String Decrypt(String encryptedValue)
            {
                String key = "<ENCRYPTION_KEY>";    //Hard Coded Key - This needs to never change!!!!

                // Input that is not valid Base64 throws FormatException here, and nothing in this
                // method catches it.
                byte[] encryptedBytes = Convert.FromBase64String(encryptedValue);

                using (Aes encryptor = Aes.Create())
                {
                    Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(key, Encoding.ASCII.GetBytes("<ENCRYPTION_SALT>"));
                    encryptor.Key = pdb.GetBytes(32);
                    encryptor.IV = pdb.GetBytes(16);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(encryptedBytes, 0, encryptedBytes.Length);
                            // Closing flushes the last block and removes its padding. A wrong key
                            // or damaged ciphertext normally surfaces at this point as a
                            // CryptographicException.
                            cs.Close();
                        }
                        encryptedValue = Encoding.Unicode.GetString(ms.ToArray());
                    }
                }
                return encryptedValue;
            }
        }
    }
}
