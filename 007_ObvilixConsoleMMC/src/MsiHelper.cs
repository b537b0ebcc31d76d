using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Encrypts the licence keys and the customization code that the load-in's server settings
    /// keep, and decrypts them again, on the console and on the Core Server alike: AES with a key
    /// drawn from the product id, a fresh IV before each cipher text, all in Base64.
    /// </summary>
    internal static class MsiHelper
    {
        #region Fields

        private static readonly byte[] s_key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(DeepFreezeLoadIn.ProductId.ToString()));

        #endregion

        #region Methods

        /// <summary>
        /// The cipher text of a non-empty text; false (o_strEncrypted untouched) otherwise.
        /// </summary>
        public static bool EncryptString(string i_strPlain, ref string o_strEncrypted)
        {
            if (String.IsNullOrEmpty(i_strPlain))
            {
                return false;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                using (MemoryStream stream = new MemoryStream())
                {
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(i_strPlain);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    o_strEncrypted = Convert.ToBase64String(stream.ToArray());
                }
            }
            return true;
        }

        /// <summary>
        /// The text of a cipher text that EncryptString made; false (o_strPlain untouched) for an
        /// empty or foreign one.
        /// </summary>
        public static bool DecryptString(string i_strEncrypted, ref string o_strPlain)
        {
            if (String.IsNullOrEmpty(i_strEncrypted))
            {
                return false;
            }
            try
            {
                byte[] data = Convert.FromBase64String(i_strEncrypted);
                using (Aes aes = Aes.Create())
                {
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(data, iv, iv.Length);
                    using (ICryptoTransform decryptor = aes.CreateDecryptor(s_key, iv))
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                        o_strPlain = Encoding.UTF8.GetString(plain);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                DeepFreezeLoadIn.Tracer.Trace("Cannot decrypt a stored value: " + e.Message);
                return false;
            }
        }

        #endregion
    }
}
