/*
 * Converts text to Base64 DES ciphertext and back, with one fixed key used as both key and IV, so
 * stored passwords are checked by comparing Encrypt outputs.
 */
using System;
using System.Security.Cryptography;
using System.Text;
namespace AutoPass
{
    /// <summary>
    /// DES 加密解密，相同的输入得到相同的密文
    /// </summary>
    public static class MyEncrypt
    {
        private static readonly byte[] key = Encoding.ASCII.GetBytes("tbkey#pw");

        private static string Transform(byte[] data, bool encrypt)
        {
            DES des = DES.Create();
            ICryptoTransform transform = encrypt ? des.CreateEncryptor(key, key) : des.CreateDecryptor(key, key);
            byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
            return encrypt ? Convert.ToBase64String(result) : Encoding.UTF8.GetString(result);
        }

        public static string Encrypt(string text)
        {
            // Null is treated as the empty string.
            return Transform(Encoding.UTF8.GetBytes(text ?? ""), true);
        }

        public static string unEncrypt(string text)
        {
            // Text must be Base64 produced by Encrypt; other input usually throws from
            // FromBase64String or from the final block.
            return Transform(Convert.FromBase64String(text), false);
        }
    }
}
