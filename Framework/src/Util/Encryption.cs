/*
 * Encrypts and decrypts stored text with AES, using a 32-byte key derived with Rfc2898DeriveBytes
 * from the EncryptionKey app setting, and also computes SHA-256 hashes. Encrypt puts a fresh IV in
 * front of the ciphertext and returns Base64. Decrypt reads that IV back from the front of the
 * decoded bytes. Null input gives null in both directions.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Renlaza.Common.Util
{
    /// <summary>
    /// Cifrado simétrico (AES) de textos guardados, con la llave del parámetro EncryptionKey.
    /// </summary>
    public static class Encryption
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("Renlaza.Common.Util.Encryption");

        /// <summary>
        /// Calcula el resumen SHA-256 de los datos.
        /// </summary>
        public static byte[] Hash(byte[] data)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        /// <summary>
        /// Cifra el texto; devuelve Base64.
        /// </summary>
        public static string Encrypt(string value)
        {
            if (value == null)
            {
                return null;
            }

            using (var aes = CreateAes())
            using (var output = new MemoryStream())
            {
                // The IV is written first and unencrypted so that Decrypt can recover it. With
                // AES's 128-bit block, this is 16 bytes.
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var data = Encoding.UTF8.GetBytes(value);
                    crypto.Write(data, 0, data.Length);
                }
                // ToArray is read after the CryptoStream is disposed, because disposing it flushes
                // the final padded block.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Descifra un texto cifrado con <see cref="Encrypt"/>.
        /// </summary>
        public static string Decrypt(string value)
        {
            if (value == null)
            {
                return null;
            }

            var data = Convert.FromBase64String(value);
            using (var aes = CreateAes())
            {
                // AES's BlockSize is 128 bits, so the first 16 bytes are the IV and the rest is
                // ciphertext.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                // Replaces the random IV that CreateAes generated with the IV stored in the data.
                aes.IV = iv;
                using (var crypto = new CryptoStream(new MemoryStream(data, iv.Length, data.Length - iv.Length), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            var key = ConfigurationManager.AppSettings["EncryptionKey"];
            // The same setting, salt and 1000 iterations always give the same 32 bytes, so text
            // encrypted in one call decrypts in another.
            using (var derive = new Rfc2898DeriveBytes(key, Salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
            }
            // Each call gets a new random IV, so encrypting the same text twice gives different
            // output.
            aes.GenerateIV();
            return aes;
        }
    }
}
