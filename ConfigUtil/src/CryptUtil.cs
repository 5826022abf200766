/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding, using the UTF-8 bytes of
 * a constant string as the key. AES_encrypt turns UTF-8 text into Base64 ciphertext, and
 * AES_decrypt reverses it. Both build the cipher with identical settings, which is what lets the
 * output of one feed the other. Each returns string.Empty for empty input and null when any step
 * throws.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ConfigUtil
{
    public class CryptUtil
    {
        /// <summary>
        /// Its UTF-8 byte length must be 16, 24 or 32 for the Key setter to accept it; any other
        /// length makes both methods throw internally and return null.
        /// </summary>
        private static readonly string KEY = "REPLACE_WITH_KEY";


        public static string AES_encrypt(string Input)
        {
            RijndaelManaged aes = null;
            string result = null;

            try
            {
                // A null Input throws here and is caught, so the method returns null; an empty
                // Input returns before any cipher is built.
                if (Input.Equals(""))
                {
                    return string.Empty;
                }

                aes = new RijndaelManaged();
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Encoding.UTF8.GetBytes(KEY);
                aes.IV = new byte[16];

                // The encryptor writes into a CryptoStream over a MemoryStream, so the ciphertext
                // builds up in memory as the plaintext bytes are written.
                ICryptoTransform encrypt = aes.CreateEncryptor(aes.Key, aes.IV);
                byte[] xBuff = null;
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encrypt, CryptoStreamMode.Write))
                    {
                        byte[] xXml = Encoding.UTF8.GetBytes(Input);
                        cs.Write(xXml, 0, xXml.Length);
                    }
                    // Leaving the inner using disposes the CryptoStream, which writes the final
                    // padded block; reading ms before that point would miss it.
                    xBuff = ms.ToArray();
                }
                result = Convert.ToBase64String(xBuff);
            }
            catch (Exception ex)
            {
                // Any failure, such as a wrong key length, reaches the caller only as null.
                return null;
            }
            finally
            {
                if (aes != null)
                {
                    aes.Dispose();
                    aes = null;
                }
            }

            return result;
        }

        public static string AES_decrypt(string Input)
        {
            
            RijndaelManaged aes = null;
            string result = null;

            try
            {
                if (Input.Equals(""))
                {
                    return string.Empty;
                }

                aes = new RijndaelManaged();
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Encoding.UTF8.GetBytes(KEY);
                aes.IV = new byte[16];

                // With no arguments, CreateDecryptor uses the Key and IV set just above, the same
                // values AES_encrypt passes explicitly.
                ICryptoTransform decrypt = aes.CreateDecryptor();
                byte[] xBuff = null;
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, decrypt, CryptoStreamMode.Write))
                    {
                        // Input must be Base64 text produced by AES_encrypt. Malformed Base64
                        // throws here, and a wrong key makes the padding check fail when the
                        // stream is disposed; in both cases the catch returns null.
                        byte[] xXml = Convert.FromBase64String(Input);
                        cs.Write(xXml, 0, xXml.Length);
                    }

                    xBuff = ms.ToArray();
                }

                result = Encoding.UTF8.GetString(xBuff);

            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                if (aes != null)
                {
                    aes.Dispose();
                    aes = null;
                }
            }

            return result;
        }


    }
}
