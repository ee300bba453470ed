// Stand-in for the maker's library TalvoVik2017, which can't be had here: only StringHelper.decrypt,
// with which the site reads the member portal's "profile" cookie.
// Algorithm: the text is Base64 of a 16-byte IV followed by the AES-256-CBC (PKCS7 padding)
// ciphertext of the UTF-8 plain text; the key is the SHA-256 hash of the UTF-8 password (the
// EncryptPwd setting). The sign-in stand-in (stubs/ActivityApi) encrypts the same way.
using System;
using System.Security.Cryptography;
using System.Text;

namespace TalvoVik2017
{
    public static class StringHelper
    {
        /// <summary>
        /// Item1 tells whether the text decrypted; Item2 is the plain text, or "" when it did not.
        /// </summary>
        public static Tuple<bool, string> decrypt(string text, string password)
        {
            try
            {
                byte[] data = Convert.FromBase64String(text);
                byte[] iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                using (var sha = SHA256.Create())
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(sha.ComputeHash(Encoding.UTF8.GetBytes(password)), iv))
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Tuple.Create(true, Encoding.UTF8.GetString(plain));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is CryptographicException)
            {
                return Tuple.Create(false, "");
            }
        }
    }
}
